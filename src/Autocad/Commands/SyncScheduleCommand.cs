/*
 * Inserts a CODE REVIEW table for the project linked to the active drawing file. Execute runs a
 * fixed chain of checks: active document, active file ID, authorization, project controller,
 * active project, paper layout and placement prompt. The first check that fails returns early and
 * reports its own reason through TrackSyncScheduleFailed. Only after ProjectCodeTableInserter has
 * placed the table is completion tracked. A catch-all turns any exception into a failure event
 * named by its type, plus an editor message.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using MiteRix.Autocad.Services;
using MiteRix.Core.Domain;
using MiteRix.Core.Logging;
using MiteRix.Core.Observability;
using MiteRix.Core.Providers;
using MiteRix.Core.Services.Contracts;
using MiteRix.Core.Shared.Domain;
using MiteRix.UIComponents.Controllers.Contracts;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace MiteRix.Autocad.Commands
{
    public class SyncScheduleCommand : HostCommandBase
    {
        [Autodesk.AutoCAD.Runtime.CommandMethod("MITERIX_SYNCSCHEDULE")]
        public void Execute()
        {
            BeginHostLogging();

            try
            {
                Logger.LogInformation("SyncScheduleCommand executed");

                // The service is resolved once here and reused for every failure report, so it is
                // passed along even if it is null.
                var observability = AppHostProvider.GetService<IObservabilityService>();
                ObservabilityTelemetry.TrackRibbonCommand(
                    observability,
                    TelemetryEvents.SyncScheduleCommand,
                    State.VersionInfo);

                var doc = Application.DocumentManager.MdiActiveDocument;
                if (doc == null)
                {
                    // With no document there is no editor to write to, so this failure is only
                    // logged and tracked.
                    Logger.LogWarning("No active document");
                    ObservabilityTelemetry.TrackSyncScheduleFailed(
                        observability,
                        "no_active_document",
                        "autocad",
                        null,
                        null,
                        State.VersionInfo);
                    return;
                }

                var stateService = AppHostProvider.GetService<IStateService>();
                // A missing state service also leaves fileId null and ends up in this branch.
                var fileId = stateService?.ActiveFileId;
                if (string.IsNullOrEmpty(fileId))
                {
                    Logger.LogWarning("No active file ID found");
                    doc.Editor.WriteMessage("\nNo active document found. Please open a drawing first.\n");
                    ObservabilityTelemetry.TrackSyncScheduleFailed(
                        observability,
                        "no_active_file",
                        "autocad",
                        null,
                        null,
                        State.VersionInfo);
                    return;
                }

                // Authorization is checked after the file ID, so this failure report and all later
                // ones carry the fileId.
                if (stateService?.ActiveUser?.AuthState != AuthState.AUTHORIZED)
                {
                    doc.Editor.WriteMessage("\nYou are not currently logged in. Please login and try again.\n");
                    ObservabilityTelemetry.TrackSyncScheduleFailed(
                        observability,
                        "unauthorized",
                        "autocad",
                        fileId,
                        null,
                        State.VersionInfo);
                    return;
                }

                var projectController = AppHostProvider.GetService<IProjectSelectorController>();
                if (projectController == null)
                {
                    Logger.LogError("IProjectSelectorController not registered");
                    doc.Editor.WriteMessage("\nInternal error: project services are not available.\n");
                    ObservabilityTelemetry.TrackSyncScheduleFailed(
                        observability,
                        "project_controller_unavailable",
                        "autocad",
                        fileId,
                        null,
                        State.VersionInfo);
                    return;
                }

                // The async lookup runs on a thread-pool thread and the command thread blocks for
                // its result. This keeps the lookup's continuations off the caller's
                // synchronization context. GetResult rethrows the task's own exception, which
                // reaches the catch below.
                Project project = Task.Run(() => projectController.GetActiveProjectAsync(fileId))
                    .GetAwaiter()
                    .GetResult();

                if (project == null)
                {
                    ObservabilityTelemetry.TrackSyncScheduleFailed(
                        observability,
                        "no_project_selected",
                        "autocad",
                        fileId,
                        null,
                        State.VersionInfo);
                    // This case uses a modal message box rather than an editor line, because the
                    // user has to go to the browser to pick a project.
                    MessageBox.Show(
                        "To use the Code Schedule feature, please select a project first. Use the Code Element Browser to choose an active project, then try again.",
                        "No Project Selected");
                    return;
                }

                if (!PaperLayoutInsertionHelper.TryActivatePaperLayoutForInsertion(doc, out var activateError))
                {
                    // From here on, failure reports include project.Id because the project is
                    // known.
                    ObservabilityTelemetry.TrackSyncScheduleFailed(
                        observability,
                        "paper_layout_unavailable",
                        "autocad",
                        fileId,
                        project.Id,
                        State.VersionInfo);
                    doc.Editor.WriteMessage("\n" + activateError + "\n");
                    return;
                }

                if (!CodeReviewTablePlacementPrompt.TryPrompt(
                        doc.Editor,
                        out var placement,
                        "\nSpecify top-left corner of CODE REVIEW table area: ",
                        "\nSpecify bottom-right corner: "))
                {
                    doc.Editor.WriteMessage("\nInsert cancelled.\n");
                    ObservabilityTelemetry.TrackSyncScheduleFailed(
                        observability,
                        "insert_cancelled",
                        "autocad",
                        fileId,
                        project.Id,
                        State.VersionInfo);
                    return;
                }

                ProjectCodeTableInserter.InsertCodeReviewTable(doc, placement, project);
                // Only CodeSet entries with a non-null Value are counted. For example, three
                // entries with one null Value give 2, and a null CodeSet gives 0.
                var rowCount = project.CodeSet?.Count(p => p.Value != null) ?? 0;
                doc.Editor.WriteMessage(rowCount == 0
                    ? "\nCODE REVIEW table inserted (no applicable code rows on this project).\n"
                    : $"\nCODE REVIEW table inserted ({rowCount} applicable code(s)).\n");
                // Completion is tracked only after the table insert returns without throwing.
                ObservabilityTelemetry.TrackSyncScheduleCompleted(
                    observability,
                    "autocad",
                    fileId,
                    project.Id,
                    State.VersionInfo);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error in SyncScheduleCommand");
                // The failure reason is the exception type's name, such as
                // "InvalidOperationException". The services are resolved again because the locals
                // from the try block are out of scope here. The project ID is reported as null
                // even if a project had already been resolved.
                ObservabilityTelemetry.TrackSyncScheduleFailed(
                    AppHostProvider.GetService<IObservabilityService>(),
                    ex.GetType().Name,
                    "autocad",
                    AppHostProvider.GetService<IStateService>()?.ActiveFileId,
                    null,
                    State.VersionInfo);
                LogCommandFailure(ex, "Sync schedule command failed");
                Application.DocumentManager.MdiActiveDocument?.Editor.WriteMessage($"\nError: {ex.Message}\n");
            }
        }
    }
}

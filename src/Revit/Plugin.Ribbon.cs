/*
 * Builds the Revit ribbon for the add-in: one tab, one panel, and twelve push buttons in the order
 * written here. Each button runs the command class given by its type.
 */
using System;
using Autodesk.Revit.UI;
using MiteRix.Revit.Commands;
using UIText = MiteRix.Core.Constants.UITextValues;

namespace MiteRix.Revit
{
  public partial class Plugin
  {
    /// <summary>
    /// One ribbon tab and panel with a push button per command. The buttons kept in State are the
    /// ones SetButtons switches on sign-in and sign-out; the idle tick sets them first.
    /// </summary>
    internal void CreateUI(UIControlledApplication application)
    {
      // The tab must exist before a panel can be created in it under the same name.
      application.CreateRibbonTab(UIText.RibbonTabName);
      var panel = application.CreateRibbonPanel(UIText.RibbonTabName, UIText.RibbonPanelName);

      // The auth button starts with the log-in text and tooltip.
      State.AuthButton = _addButton(panel, typeof(ShowAuthCommand), UIText.AuthButtonLogInLabel, UIText.AuthButtonLogInToolTip);
      State.ProjectInfoButton = _addButton(panel, typeof(ShowProjectInfoCommand), UIText.ProjectInfoButtonLabel, UIText.ProjectInfoButtonToolTip);
      State.CodesLibraryButton = _addButton(panel, typeof(ShowCodesLibraryCommand), UIText.CodesLibraryButtonLabel, UIText.CodesLibraryButtonToolTip);
      // This button's return is dropped, so nothing later can reach it through State.
      _addButton(panel, typeof(ShowAiCommand), UIText.AiNavigatorLabel, UIText.AiNavigatorToolTip);
      State.AttachmentBrowserButton = _addButton(panel, typeof(ShowAttachmentBrowserCommand), UIText.AttachmentBrowserButtonLabel, UIText.AttachmentBrowserButtonToolTip);
      _addButton(panel, typeof(ShowProjectSelectorCommand), UIText.ProjectSelectorButtonLabel, UIText.ProjectSelectorButtonToolTip);
      State.SyncScheduleButton = _addButton(panel, typeof(SyncScheduleCommand), UIText.SyncScheduleButtonLabel, UIText.SyncScheduleButtonTooltip);
      _addButton(panel, typeof(ShowConsultationCommand), UIText.ConsultLabel, UIText.ConsultToolTip);
      _addButton(panel, typeof(ShowPlanReviewCommand), UIText.PlanReviewButtonLabel, UIText.PlanReviewButtonTooltip);
      _addButton(panel, typeof(ShowCommunityCommand), UIText.CommunityButtonLabel, UIText.CommunityButtonTooltip);
      _addButton(panel, typeof(ShowSupportCommand), UIText.SupportLabel, UIText.SupportToolTip);
      _addButton(panel, typeof(ShowAboutCommand), UIText.AboutButtonLabel, UIText.AboutButtonToolTip);
    }

    private static PushButton _addButton(RibbonPanel panel, Type command, string text, string toolTip)
    {
      // The short type name is the button's internal name, so it must be unique in the panel.
      // Revit runs the button by loading the full class name from the add-in assembly at
      // _assemblyPath.
      var data = new PushButtonData(command.Name, text, _assemblyPath, command.FullName) { ToolTip = toolTip };
      // AddItem returns a RibbonItem. Push-button data yields a PushButton, so the cast holds.
      return (PushButton)panel.AddItem(data);
    }
  }
}

/*
 * Prepares a drawing so that inserted code lands on a paper layout tab.
 * TryActivatePaperLayoutForInsertion must run first. It keeps the current layout if it is neither
 * Model nor Work; otherwise it switches to the lowest-numbered SheetN tab, then to any other
 * usable layout, and as a last resort creates one. GetCurrentLayoutSpaceBlock then opens the
 * current layout's block for writing inside the caller's transaction. Switching and lookup go
 * through LayoutManager.Current, which acts on the active document, while layout names are read
 * from the given document's database.
 */
using System.Collections.Generic;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace MiteRix.Autocad;

/// <summary>
/// Ensures code insertion targets a paper (Sheet) layout, never the Model tab or the internal Work layout.
/// </summary>
internal static class PaperLayoutInsertionHelper
{
    private const string DefaultSheetLayoutName = "Sheet1";
    private const string WorkLayoutName = "Work";

    /// <summary>
    /// Makes an existing Sheet tab current, or creates Sheet1 when none exists.
    /// </summary>
    public static bool TryActivatePaperLayoutForInsertion(Document doc, out string? failureMessage)
    {
        failureMessage = null;

        if (doc is null)
        {
            throw new ArgumentNullException(nameof(doc));
        }

        // The manager acts on whichever document is active, so doc is expected to be the active
        // one.
        var lm = LayoutManager.Current;
        if (lm is null)
        {
            failureMessage = "Layout manager is not available.";
            return false;
        }

        // If a paper tab such as Layout3 is already current, nothing is switched.
        if (IsUsableInsertionLayout(lm.CurrentLayout))
        {
            return true;
        }

        // The result is null only when the drawing has no SheetN tab and no layout other than
        // Model and Work; only then is a new layout created.
        var preferredName = TryGetPreferredPaperLayoutName(doc.Database, lm);
        if (preferredName is null && !TryCreateDefaultPaperLayout(lm, out preferredName, out failureMessage))
        {
            return false;
        }

        lm.CurrentLayout = preferredName;
        return true;
    }

    /// <summary>
    /// Gets the paper-space block for the current layout (Sheet tab).
    /// </summary>
    public static BlockTableRecord GetCurrentLayoutSpaceBlock(Transaction tr, Database db)
    {
        if (tr is null)
        {
            throw new ArgumentNullException(nameof(tr));
        }

        if (db is null)
        {
            throw new ArgumentNullException(nameof(db));
        }

        var lm = LayoutManager.Current;
        // This reads whatever layout is current. If activation has not run and Model is current,
        // the block returned is the model space block.
        var layoutId = lm.GetLayoutId(lm.CurrentLayout);
        var layout = (Layout)tr.GetObject(layoutId, OpenMode.ForRead);
        // The block is opened for write so callers can append entities in the same transaction;
        // committing stays with the caller.
        return (BlockTableRecord)tr.GetObject(layout.BlockTableRecordId, OpenMode.ForWrite);
    }

    private static bool IsUsableInsertionLayout(string? layoutName)
    {
        if (string.IsNullOrEmpty(layoutName))
        {
            return false;
        }

        if (string.Equals(layoutName, "Model", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (string.Equals(layoutName, WorkLayoutName, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return true;
    }

    private static string? TryGetPreferredPaperLayoutName(Database db, LayoutManager lm)
    {
        var layoutNames = GetLayoutNames(db);
        // Sheet1 through Sheet999 are checked in order against a case-insensitive set. For
        // example, with tabs Model, Sheet3 and Sheet2, Sheet2 is chosen.
        for (var index = 1; index < 1000; index++)
        {
            var candidate = "Sheet" + index.ToString();
            if (layoutNames.Contains(candidate))
            {
                return candidate;
            }
        }

        // HashSet enumeration has no defined order, so with several usable non-Sheet layouts,
        // which one is returned is not fixed.
        foreach (var name in layoutNames)
        {
            if (IsUsableInsertionLayout(name))
            {
                return name;
            }
        }

        return null;
    }

    private static HashSet<string> GetLayoutNames(Database db)
    {
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var dict = (DBDictionary)tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead);
            foreach (DBDictionaryEntry entry in dict)
            {
                names.Add(entry.Key);
            }

            // Nothing was modified; the commit only closes the read transaction.
            tr.Commit();
        }

        return names;
    }

    private static bool TryCreateDefaultPaperLayout(LayoutManager lm, out string? layoutName, out string? failureMessage)
    {
        layoutName = null;
        failureMessage = null;

        var candidate = DefaultSheetLayoutName;
        var existingId = lm.GetLayoutId(candidate);
        // If Sheet1 is taken, the first free SheetN is used instead.
        if (existingId.IsValid)
        {
            candidate = GetUniqueLayoutName(lm);
        }

        try
        {
            var newLayoutId = lm.CreateLayout(candidate);
            // A null id is handled like an exception: the caller gets a message and no layout is
            // switched.
            if (newLayoutId.IsNull)
            {
                failureMessage = "Could not create a sheet layout for code insertion.";
                return false;
            }

            layoutName = candidate;
            return true;
        }
        catch (Exception ex)
        {
            failureMessage = "Could not create a sheet layout: " + ex.Message;
            return false;
        }
    }

    private static string GetUniqueLayoutName(LayoutManager lm)
    {
        for (var index = 1; index < 1000; index++)
        {
            var name = "Sheet" + index.ToString();
            if (!lm.GetLayoutId(name).IsValid)
            {
                return name;
            }
        }

        // This is reached only when Sheet1 to Sheet999 all exist. It appends the first eight hex
        // characters of a new GUID.
        return "Sheet" + Guid.NewGuid().ToString("N")[..8];
    }
}

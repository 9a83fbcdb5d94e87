/*
 * Builds a two-column code review table for a project and adds it to the current layout space of
 * an AutoCAD drawing, sized to fill a placement rectangle. InsertCodeReviewTable first lays the
 * content out as LayoutRow values in unscaled inches, estimating each row's height from wrapped
 * text. It then derives one factor for column widths from the placement width and another for text
 * and row heights from the placement height. PopulateTableRows writes the scaled values into a new
 * Table within one transaction, merging full-span rows across both columns. Empty project fields
 * appear as a dash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using MiteRix.Core.Domain;
using MiteRix.Core.Logging;

namespace MiteRix.Autocad.Services;

/// <summary>
/// Generates and inserts a Code Review table into an AutoCAD drawing.
/// </summary>
public static class ProjectCodeTableInserter
{
    // Per-row-type text heights (inches).
    private const double TitleTextHeight   = 0.18;
    private const double SectionTextHeight = 0.13;
    private const double BodyTextHeight    = 0.11;

    /// <summary>
    /// Serves twice: as the fixed height of blank spacer rows, and as the padding added in
    /// RowHeightForText.
    /// </summary>
    private const double SpacerRowHeight = 0.08;

    // Two-column layout: column 0 (labels) narrow, column 1 (values) wide.
    private const double LabelColumnWidth = 1.75;
    /// <summary>
    /// Scaled with the label column by the same factor, so a placement narrower than
    /// NaturalTableWidth also makes this column narrower than 6.0.
    /// </summary>
    private const double MinValueColumnWidth = 6.0;

    /// <summary>Preferred table style for the code review table.</summary>
    private const string CodeReviewTableStyleName = "Standard";

    /// <summary>
    /// Row height in inches available for cell text of the given height.
    /// 1.5× the text height plus the spacer height.
    /// </summary>
    private static double RowHeightForText(double textHeight) => textHeight * 1.5 + SpacerRowHeight;

    /// <summary>
    /// 1.75 + 6.0 = 7.75 inches, the width at which columns keep their listed sizes.
    /// </summary>
    private static double NaturalTableWidth => LabelColumnWidth + MinValueColumnWidth;

    #region Code Review Table
    
    /// <summary>
    /// Insert a Code Review table at specified location.
    /// </summary>
    public static void InsertCodeReviewTable(
        Document doc,
        CodeReviewTablePlacement placement,
        Project project)
    {
        if (doc == null)
            throw new ArgumentNullException(nameof(doc));

        if (project == null)
            throw new ArgumentNullException(nameof(project));

        // Both dimensions divide later computations, so zero or negative values are rejected
        // before any drawing work starts.
        if (placement.Width <= 0 || placement.Height <= 0)
            throw new ArgumentException("Table placement must have positive width and height.", nameof(placement));

        // Scale table column widths proportionally to placement.Width.
        var colScale = placement.Width / NaturalTableWidth;
        var labelColWidth = LabelColumnWidth * colScale;
        var valueColWidth = MinValueColumnWidth * colScale;

        var layoutRows = BuildLayoutRows(project, labelColWidth, valueColWidth);
        var naturalHeight = layoutRows.Sum(r => r.RowHeight);

        if (naturalHeight <= 0)
            naturalHeight = 1.0;

        // Every row height is later multiplied by this factor, so the scaled rows add up exactly
        // to placement.Height.
        var heightScale = placement.Height / naturalHeight;

        // Enlarged text wraps sooner, so the rows are sized again against the widths as the
        // unscaled text sees them. The factor that follows is no larger, so the text fits.
        if (heightScale > 1)
        {
            // For example, with heightScale 2 the rows are re-estimated against half-width
            // columns; longer wrapped text raises their sum, so the recomputed factor can only
            // fall or stay the same.
            layoutRows = BuildLayoutRows(project, labelColWidth / heightScale, valueColWidth / heightScale);
            heightScale = placement.Height / layoutRows.Sum(r => r.RowHeight);
        }
        var rows = layoutRows.Count;

        var database = doc.Database;

        using (var transaction = database.TransactionManager.StartTransaction())
        {
            var layoutSpace = PaperLayoutInsertionHelper.GetCurrentLayoutSpaceBlock(
                transaction,
                database);

            using (var table = new Table())
            {
                table.SetDatabaseDefaults(database);
                // The style is assigned before SetSize and the per-cell settings, so the explicit
                // heights and alignments written later take effect on top of it.
                AssignTableStyle(transaction, database, table);
                table.SetSize(rows, 2);

                table.Position = placement.TopLeft;
                table.Columns[0].Width = labelColWidth;
                table.Columns[1].Width = valueColWidth;

                // Text and row heights use heightScale while the column widths above use colScale,
                // so the two directions scale independently.
                PopulateTableRows(table, layoutRows, rows, heightScale);

                layoutSpace.AppendEntity(table);
                // The table must be added to the transaction after it is appended to the layout;
                // without Commit the transaction is aborted on disposal and no table remains in
                // the drawing.
                transaction.AddNewlyCreatedDBObject(table, true);
            }

            transaction.Commit();
        }
    }

    private static void AssignTableStyle(
        Transaction tr,
        Database db,
        Table table)
    {
        // When no style can be found the call below is skipped, leaving the style set by
        // SetDatabaseDefaults.
        var tableStyleId = ResolveCodeReviewTableStyleId(tr, db);
        if (!tableStyleId.IsNull)
        {
            table.TableStyle = tableStyleId;
        }
    }

    /// <summary>
    /// The lookup falls back in order: the dictionary entry named "Standard", then the database's
    /// current table style, then the first entry in the dictionary, and finally ObjectId.Null when
    /// the dictionary is empty.
    /// </summary>
    private static ObjectId ResolveCodeReviewTableStyleId(
        Transaction tr,
        Database db)
    {
        var styleDictionary = (DBDictionary)tr.GetObject(
            db.TableStyleDictionaryId,
            OpenMode.ForRead);

        if (styleDictionary.Contains(CodeReviewTableStyleName))
        {
            return styleDictionary.GetAt(CodeReviewTableStyleName);
        }

        var current = db.Tablestyle;
        if (!current.IsNull)
        {
            return db.Tablestyle;
        }

        // The loop returns on its first iteration, so it yields the first entry only.
        foreach (DBDictionaryEntry entry in styleDictionary)
        {
            return entry.Value;
        }

        return ObjectId.Null;
    }

    private static void PopulateTableRows(
        Table table,
        List<LayoutRow> layoutRows,
        int tableRows,
        double heightScale)
    {
        for (var i = 0; i < tableRows; i++)
        {
            var row = layoutRows[i];
            var scaledTextHeight = row.TextHeight * heightScale;
            var scaledRowHeight = row.RowHeight * heightScale;

            // A full-span row puts its text in column 0 and blanks column 1, giving both cells the
            // same height and alignment before they are merged.
            if (row.Kind == LayoutRowKind.FullSpan)
            {
                table.Cells[i, 0].TextString = EscapeCellText(row.FullText);
                table.Cells[i, 0].TextHeight = scaledTextHeight;
                table.Cells[i, 0].Alignment = CellAlignment.MiddleLeft;

                table.Cells[i, 1].TextString = string.Empty;
                table.Cells[i, 1].TextHeight = scaledTextHeight;
                table.Cells[i, 1].Alignment = CellAlignment.MiddleLeft;
            }
            else
            {
                table.Cells[i, 0].TextString = EscapeCellText(row.Label);
                table.Cells[i, 0].TextHeight = scaledTextHeight;
                table.Cells[i, 0].Alignment = CellAlignment.MiddleLeft;

                table.Cells[i, 1].TextString = EscapeCellText(row.Value);
                table.Cells[i, 1].TextHeight = scaledTextHeight;
                table.Cells[i, 1].Alignment = CellAlignment.MiddleLeft;
            }

            table.Rows[i].Height = scaledRowHeight;
        }

        // Merging is done in a separate pass, after every row's text and height have been written.
        for (var i = 0; i < tableRows; i++)
        {
            if (layoutRows[i].Kind == LayoutRowKind.FullSpan)
            {
                table.MergeCells(CellRange.Create(table, i, 0, i, 1));
            }
        }
    }

    private static List<LayoutRow> BuildLayoutRows(
        Project project,
        double labelColWidth,
        double valueColWidth)
    {
        var rows = new List<LayoutRow>();
        var totalTableWidth = labelColWidth + valueColWidth;

        // Header rows pass the text height as the height hint, which makes Full fall back to
        // RowHeightForText; the title gets max(0.18 × 1.5 + 0.08, 0.18 × 1.3 + 0.1), which is
        // 0.35.
        rows.Add(Full(
            "CODE REVIEW",
            TitleTextHeight,
            TitleTextHeight,
            totalTableWidth));

        rows.Add(Spacer());

        rows.Add(Full(
            "PROJECT NAME AND LOCATION",
            SectionTextHeight,
            SectionTextHeight,
            totalTableWidth));

        var nameValue = FieldDisplay(project.Name);
        var addressValue = FieldDisplay(AddressLine(project));
        var jurisdictionValue = FieldDisplay(project.Jurisdiction);

        // Only the value is wrapped against its column; the label's height comes from
        // RowHeightForText alone.
        rows.Add(LabelValue("NAME:", nameValue, BodyTextHeight, valueColWidth));
        rows.Add(LabelValue("ADDRESS:", addressValue, BodyTextHeight, valueColWidth));
        rows.Add(LabelValue("JURISDICTION:", jurisdictionValue, BodyTextHeight, valueColWidth));

        rows.Add(Spacer());

        rows.Add(Full(
            "PROJECT DESCRIPTION:",
            SectionTextHeight,
            SectionTextHeight,
            totalTableWidth));

        // Each description line becomes its own full-span row, and blank lines become a dash, so
        // paragraph breaks still show in the cells.
        foreach (var line in SplitDescription(project.Description))
        {
            var descText = string.IsNullOrWhiteSpace(line) ? "—" : line.Trim();
            const double descTextHeight = BodyTextHeight;
            // The wrapped estimate is passed as the hint, so Full keeps it whenever it exceeds the
            // text height.
            var descRowHeight = RowHeightForWrapped(descText, descTextHeight, totalTableWidth);
            rows.Add(Full(descText, descTextHeight, descRowHeight, totalTableWidth));
        }

        rows.Add(Spacer());

        rows.Add(Full(
            "APPLICABLE CODES",
            SectionTextHeight,
            SectionTextHeight,
            totalTableWidth));

        var orderedCodes = GetOrderedCodes(project);

        // A project without codes still gets one dash row, so the section heading never stands
        // alone.
        if (orderedCodes.Count == 0)
        {
            rows.Add(Full(
                "—",
                BodyTextHeight,
                BodyTextHeight,
                totalTableWidth));
        }
        else
        {
            foreach (var (key, fullName) in orderedCodes)
            {
                var disciplineLabel = DisciplineLabel(key) + ":";
                var safeFullName = Safe(fullName);

                rows.Add(LabelValue(
                    disciplineLabel,
                    safeFullName,
                    BodyTextHeight,
                    valueColWidth));
            }
        }

        return rows;
    }

    private static LayoutRow Full(
        string text,
        double textHeight,
        double heightHint,
        double spanWidth)
    {
        // A hint larger than the text height is taken as the row height; otherwise the single-line
        // height from RowHeightForText is used.
        var naturalForCell = heightHint > textHeight
            ? heightHint
            : RowHeightForText(textHeight);

        // The result is then raised to the wrapped estimate over the full span, so long text never
        // gets a row shorter than its estimated lines need.
        naturalForCell = Math.Max(
            naturalForCell,
            RowHeightForWrapped(text, textHeight, spanWidth));

        return LayoutRow.FullWidth(textHeight, naturalForCell, text);
    }

    private static LayoutRow LabelValue(
        string label,
        string value,
        double textHeight,
        double valueColWidth)
    {
        var labelHeight = RowHeightForText(textHeight);
        var valueHeight = RowHeightForWrapped(value, textHeight, valueColWidth);
        var rowHeight = Math.Max(labelHeight, valueHeight);

        return LayoutRow.TwoColumn(textHeight, rowHeight, label, value);
    }

    private static LayoutRow Spacer()
    {
        // The tiny text height and the single space keep the row nearly empty; the height is fixed
        // at SpacerRowHeight and is not checked against wrapping.
        return LayoutRow.FullWidth(
            BodyTextHeight * 0.2,
            SpacerRowHeight,
            " ");
    }

    #endregion

    #region Helper Methods

    private static List<(string Key, string Name)> GetOrderedCodes(Project project)
    {
        if (project.CodeSet == null || project.CodeSet.Count == 0)
            return new List<(string, string)>();

        // Entries with a null value are dropped; OrderBy is stable, so codes with equal Order keep
        // the set's enumeration order. Null keys and names become empty strings, which later turn
        // into "CODE" and a dash.
        return project.CodeSet
            .Where(pair => pair.Value != null)
            .OrderBy(pair => pair.Value.Order)
            .Select(pair => (pair.Key ?? string.Empty, pair.Value.Name ?? string.Empty))
            .ToList();
    }

    private static string DisciplineLabel(string key)
    {
        if (string.IsNullOrWhiteSpace(key))
            return "CODE";

        // For example, " mep " becomes "MEP".
        return key.Trim().ToUpperInvariant();
    }

    private static string AddressLine(Project project)
    {
        var loc = project.Location?.Trim();

        if (string.IsNullOrEmpty(loc))
            return "—";

        // Text after the last comma is dropped only when the comma is neither first nor last: "12
        // Main St, Springfield, IL" becomes "12 Main St, Springfield", while "Springfield," is
        // returned whole.
        var comma = loc.LastIndexOf(',');
        if (comma > 0 && comma < loc.Length - 1)
            return loc[..comma].Trim();

        return loc;
    }

    /// <summary>
    /// Hard-break each paragraph so full description text stays in the table (TextString on cells
    /// can ignore embedded \n). Keeps semantic line breaks; no arbitrary word wrap.
    /// </summary>
    private static IEnumerable<string> SplitDescription(string description)
    {
        if (string.IsNullOrWhiteSpace(description))
            return new[] { "—" };

        // Only CRLF pairs are normalized; a lone '\r' stays inside the line it belongs to.
        var normalized = description.Replace("\r\n", "\n");
        var lines = normalized.Split('\n');

        return lines.Length > 0 ? lines : new[] { "—" };
    }

    private static string FieldDisplay(string? value)
    {
        // Whitespace-only values count as empty here, whereas Safe below keeps them and replaces
        // only null or empty strings.
        if (!string.IsNullOrWhiteSpace(value))
            return value!;

        return "—";
    }

    private static string Safe(string? value)
    {
        if (!string.IsNullOrEmpty(value))
            return value;

        return "—";
    }

    /// <summary>
    /// AutoCAD tables wrap text inside cells but have no grow-to-fit option.
    /// To avoid overlapping rows when descriptions are long or multi-line, we
    /// estimate how many display lines the cell text consumes and bump the row
    /// height proportionally.
    /// </summary>
    private static int EstimateWrappedLineCount(
        string text,
        double columnWidth,
        double textHeight)
    {
        if (string.IsNullOrEmpty(text))
            return 1;

        var normalized = text.Replace("\r\n", "\n");

        // Estimated average character width, with a lower bound.
        var avgCharWidth = Math.Max(textHeight * 0.48, 0.045);
        // At least 12 characters per line are assumed, however narrow the column.
        var charsPerLine = Math.Max(12, (int)(columnWidth / avgCharWidth));

        var lines = 0;
        var logicalLines = normalized.Split('\n');
        foreach (var ln in logicalLines)
        {
            if (ln.Length == 0)
            {
                lines += 1;
                continue;
            }

            // This is a ceiling division: a 500-character line at 227 characters per line counts
            // as 3 lines.
            lines += Math.Max(1, (ln.Length + charsPerLine - 1) / charsPerLine);
        }

        return Math.Max(1, lines);
    }

    /// <summary>
    /// Approximates the row height needed to display wrapped text at the given
    /// font size, with vertical padding so adjacent lines don't touch.
    /// </summary>
    private static double RowHeightForWrapped(
        string text,
        double textHeight,
        double columnWidth,
        double lineFactor = 1.3)
    {
        // For example, 3 lines at height 0.11 give 3 × 0.11 × 1.3 + 0.1 = 0.529.
        var lines = EstimateWrappedLineCount(text, columnWidth, textHeight);
        const double verticalPadding = 0.1;

        return lines * textHeight * lineFactor + verticalPadding;
    }

    /// <summary>
    /// AutoCAD's table cell TextString accepts MText markup. Backslash sequences
    /// are consumed as formatting commands, so escape the markup-significant
    /// characters before writing.
    /// </summary>
    private static string EscapeCellText(string? text)
    {
        if (string.IsNullOrEmpty(text))
            return string.Empty;

        // Backslashes are doubled first so the backslashes added before the braces are not doubled
        // again.
        return text
            .Replace("\\", "\\\\")
            .Replace("{", "\\{")
            .Replace("}", "\\}");
    }

    #endregion

    private enum LayoutRowKind
    {
        FullSpan,
        TwoColumn,
    }

    /// <summary>
    /// Holds one row's content and unscaled sizes; PopulateTableRows multiplies TextHeight and
    /// RowHeight by the height factor when writing cells.
    /// </summary>
    private readonly struct LayoutRow
    {
        public readonly LayoutRowKind Kind;
        public readonly string FullText;
        public readonly string Label;
        public readonly string Value;
        public readonly double TextHeight;
        public readonly double RowHeight;

        private LayoutRow(
            LayoutRowKind kind,
            double textHeight,
            double rowHeight,
            string? fullText,
            string? label,
            string? value)
        {
            Kind = kind;
            TextHeight = textHeight;
            RowHeight = rowHeight;
            // Null strings are stored as empty strings, so readers of these fields need no null
            // checks.
            FullText = fullText ?? string.Empty;
            Label = label ?? string.Empty;
            Value = value ?? string.Empty;
        }

        public static LayoutRow FullWidth(
            double textHeight,
            double rowHeight,
            string? text) =>
            new(
                LayoutRowKind.FullSpan,
                textHeight,
                rowHeight,
                text,
                string.Empty,
                string.Empty);

        /// <summary>
        /// Two-column rows keep FullText empty, and full-span rows keep Label and Value empty, so
        /// Kind alone decides which fields PopulateTableRows reads.
        /// </summary>
        public static LayoutRow TwoColumn(
            double textHeight,
            double rowHeight,
            string label,
            string? value) =>
            new(
                LayoutRowKind.TwoColumn,
                textHeight,
                rowHeight,
                string.Empty,
                label,
                value);
    }
}

using Autodesk.Revit.DB;
using MiteRix.Core.Domain;
using MiteRix.Core.Logging;
using Microsoft.Extensions.Logging;

namespace MiteRix.Revit.Services
{
    /// <summary>
    /// Writes the project's discipline-to-code pairs into a key schedule, creating the schedule on
    /// first use and rebuilding its fields and rows on every call.
    /// </summary>
    public static class ScheduleService
    {
        private static ILogger? _logger;
        static ILogger Logger => _logger ??= HostLogging.GetLogger(typeof(ScheduleService));

        /// <summary>
        /// Column widths are a character count times this factor, e.g. a 10-character key gives 10
        /// * 0.0047 = 0.047.
        /// </summary>
        private const double _characterWidth = 0.0047;
        // after setting the keyname column width, setting the comments seems to cause 
        //   an exception even though it works
        // before going back to try to debug this, the keyname column has been set to a wider value

        private static double _getFieldDisciplineWidth(Project projectInfo)
        {
            // With no codes, a default of 24 characters wide is used, 24 * 0.0047 = 0.1128.
            if (projectInfo.CodeSet == null || projectInfo.CodeSet.Count == 0) return 24 * _characterWidth; // shouldn't happen, but avoid lint error

            // The width follows the longest discipline key and not the discipline's full name.
            var maxWidth = projectInfo.CodeSet.Keys
                .Where(c => c != null)
                .Max(c => c!.Length);

            // we could just calculate with the full discipline name, but that was not the way the generated schedule worked
            return maxWidth * _characterWidth;
        }

        /// <summary>
        /// Sizes the code column by the longest code Name among the non-null values.
        /// </summary>
        private static double _getFieldTitleWidth(Project projectInfo)
        {
            if (projectInfo.CodeSet == null || projectInfo.CodeSet.Count == 0) return 24 * _characterWidth; // shouldn't happen, but avoid lint error

            // Max throws on an empty sequence, so if every value is null this fails even though
            // the set is not empty.
            var maxWidth = projectInfo.CodeSet.Values
                .Where(c => c != null)
                .Max(c => c!.Name.Length);

            return maxWidth * _characterWidth;
        }

        /// <summary>
        /// Finds a schedule by exact, case-sensitive name and returns null if there is none; if
        /// several share the name, the first one found is used.
        /// </summary>
        private static ViewSchedule? _getCodeSchedule(Document doc, string scheduleName)
        {
            var schedules = new FilteredElementCollector(doc)
                .WherePasses(new ElementClassFilter(typeof(ViewSchedule)))
                .Cast<ViewSchedule>();

            return schedules.Where(v => v.Name == scheduleName).FirstOrDefault();
        }

        /// <summary>
        /// Collects the categories that already have a key schedule, so a new key schedule is never
        /// put on one of them.
        /// </summary>
        private static IList<ElementId> _getExistingViewScheduleCategoryIds(Document doc)
        {
            var schedules = new FilteredElementCollector(doc)
                .WherePasses(new ElementClassFilter(typeof(ViewSchedule)))
                .Cast<ViewSchedule>();

            return schedules
                .Where(s => s.Definition.IsKeySchedule)
                .Select(s => s.Definition.CategoryId)
                .ToList<ElementId>();
        }

        /// <summary>
        /// Picks the first model category that has material quantities and no key schedule yet, in
        /// the enum's order; it throws when none is left.
        /// </summary>
        private static Category _getFirstAvailableCategory(Document doc)
        {
            var avail = new List<Category>();
            var existingBuiltInIds = _getExistingViewScheduleCategoryIds(doc);

            var allCategories = Enum.GetValues(typeof(BuiltInCategory))
                .Cast<BuiltInCategory>();

            foreach (BuiltInCategory bic in allCategories)
            {
                // Some enum values have no category in the document, so each failure is logged and
                // skipped instead of ending the search.
                try
                {
                    Category category = Category.GetCategory(doc, bic);
                    if (category != null    // not sure it can ever be null...
                        && category.CategoryType == CategoryType.Model
                        && category.HasMaterialQuantities
                        && !existingBuiltInIds.Contains(category.Id)
                        )
                    {
                        avail.Add(category);
                    }
                }
                catch (Exception ex)
                {
                    // ignore exceptions
                    Logger.LogWarning($"Failed to get category for {bic} - {ex.Message}");
                }
            }

            var cat = avail.FirstOrDefault();
            if (cat == null)
            {
                throw new Exception("No available categories for schedule creation");
            }
            return cat;
        }

        /// <summary>
        /// Runs as a SubTransaction, so the caller must already have an open Transaction on the
        /// document.
        /// </summary>
        public static void WriteCodeSummaryAsSchedule(Document document, Project projectInfo, string scheduleName)
        {
            using var t = new SubTransaction(document);
            t.Start();

            ViewSchedule? schedule = _getCodeSchedule(document, scheduleName);

            if (schedule == null)
            {
                Logger.LogInformation("Creating new schedule");
                Category category = _getFirstAvailableCategory(document);
                // The category is used only to host the key schedule; the rows are key elements,
                // not model elements.
                schedule = ViewSchedule.CreateKeySchedule(document, category.Id);
                schedule.Name = scheduleName;
            }

            // clean out existing 
            // start with a clean slate
            schedule.Definition.ClearFields();

            // create new fields for the two columns
            // DO NOT reverse the order of the fields added
            // doing a reverse results in the replaced header names
            // also, it puts the two names before the generated 'Comments'
            //   column
            schedule.Definition
                .GetSchedulableFields()
                .Take(2)    // weird - but if we add the second first, then it comes out in the schedule first, even though it is in position 1
                .ToList()
                .ForEach(f => schedule.Definition.AddField(f));

            // Index 0 and 1 depend on the two fields added just above, in that order.
            ScheduleField? firstColumn = schedule.Definition.GetField(0);
            firstColumn.ColumnHeading = "Discipline";
            firstColumn.GridColumnWidth = _getFieldDisciplineWidth(projectInfo);
            Logger.LogInformation($"First column parameter ID: {firstColumn.ParameterId} || parameter Type: {firstColumn.FieldType}");

            ScheduleField? secondColumn = schedule.Definition.GetField(1);
            secondColumn.ColumnHeading = "Code";
            secondColumn.GridColumnWidth = _getFieldTitleWidth(projectInfo);
            Logger.LogInformation($"Second column parameter ID: {secondColumn.ParameterId} || parameter Type: {secondColumn.FieldType}");

            Logger.LogInformation($"Set column headers");

            TableSectionData sectionData = schedule.GetTableData().GetSectionData(SectionType.Body);

            Logger.LogInformation("Clearing Existing Rows");
            // Deletes from the bottom up so the remaining indexes stay valid, and keeps rows 0 and
            // 1.
            for (int rowIndex = sectionData.NumberOfRows - 1; rowIndex > 1; rowIndex--)
            {
                sectionData.RemoveRow(rowIndex);
            }

            // When there are no codes, the schedule is left with its headers and no data rows.
            if (projectInfo.CodeSet == null || projectInfo.CodeSet.Count == 0) // shouldn't happen, but avoid lint error
            {
                t.Commit();
                return;
            }

            var codePairs = projectInfo.CodeSet.ToList()
                .Where(pair => pair.Value != null)
                .OrderBy(pair => pair.Value.Order)
                .ToList();

            Logger.LogInformation("Inserting new empty Rows");
            for (int i = 0; i < codePairs.Count; i++)
            {
                // Each new row goes in just below the first body row; the values are written later
                // through the row elements, so where a row lands in the table does not matter.
                sectionData.InsertRow(sectionData.FirstRowNumber + 1); // Inserts row of standard height
            }

            // now go back and populate the data by selecting the rows
            var elemsInsertedRows = new FilteredElementCollector(document, schedule.Id)
            .WhereElementIsNotElementType()
            .ToList();
            Logger.LogInformation($"Got newly created rows for value population");

            // This pairs the elements with codePairs by position. A key row that the clearing above
            // kept makes one row too many, and the rows past the last pair are deleted.
            for (int i = 0; i < elemsInsertedRows.Count; i++)
            {
                var row = elemsInsertedRows[i];
                if (i >= codePairs.Count)
                {
                    document.Delete(row.Id);
                    continue;
                }

                Logger.LogInformation($"Row elem {i} id {row.Id} category {row.Category?.Name} name {row.Name}");
                _logOutParameters(row);

                var keyPair = codePairs[i];
                Title? c = keyPair.Value;

                Logger.LogInformation($"Populating {i} of {elemsInsertedRows.Count - 1} {keyPair.Key} {keyPair.Value}");

                var keyNameParams = row.GetParameters("Key Name");
                if (keyNameParams.Count > 0)
                {
                    keyNameParams[0].Set(keyPair.Key);
                }
                else
                {
                    Logger.LogWarning($"No Key Name parameter found");
                }

                if (c != null)
                {
                    var commentParams = row.GetParameters("Comments");
                    if (commentParams.Count > 0)
                    {
                        commentParams[0].Set(c.Name ?? "");
                    }
                    else
                    {
                        Logger.LogWarning($"No Comment parameter found");
                    }
                }
            }

            t.Commit();
        }

        private static void _logOutParameters(Element elem)
        {
            foreach (Parameter p in elem.Parameters)
            {
                Logger.LogInformation($"{p.Id} - {p.Definition.Name} : {p.AsValueString()}");
            }
        }
    }
}

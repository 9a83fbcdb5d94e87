using System;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Microsoft.Extensions.Logging;

using MiteRix.Core.Logging;

namespace MiteRix.Autocad.Repos
{
    /// <summary>
    /// Repository for managing drawing attachment metadata in the AutoCAD DWG named objects dictionary.
    /// Stores the attached file ID in a per-drawing dictionary.
    /// </summary>
    public class AttachmentDictionaryRepo
    {
        private readonly Database _database;

        private const string DictionaryName = "MiteRixAttachment";
        private const string FileIdKey = "FileId";

        private ILogger? _loggerInstance;
        /// <summary>
        /// Logger is looked up on first use, not in the constructor, so creating the repo does not
        /// touch host logging.
        /// </summary>
        private ILogger Logger => _loggerInstance ?? (_loggerInstance = HostLogging.GetLogger(GetType()));

        public AttachmentDictionaryRepo(Database database)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
        }

        /// <summary>
        /// Gets the attached file ID from the drawing's dictionary, if one exists.
        /// </summary>
        public string? GetAttachedFileId()
        {
            using (var tr = _database.TransactionManager.StartTransaction())
            {
                try
                {
                    // Every missing step in the path named dictionary, then "MiteRixAttachment",
                    // then Xrecord "FileId", returns null instead of throwing.
                    if (tr.GetObject(_database.NamedObjectsDictionaryId, OpenMode.ForRead) is not DBDictionary namedDict)
                        return null;

                    if (!namedDict.Contains(DictionaryName))
                        return null;

                    if (tr.GetObject(namedDict.GetAt(DictionaryName), OpenMode.ForRead) is not DBDictionary attachmentDict)
                        return null;

                    if (!attachmentDict.Contains(FileIdKey))
                        return null;

                    if (tr.GetObject(attachmentDict.GetAt(FileIdKey), OpenMode.ForRead) is not Xrecord xrec)
                        return null;

                    // Each read of Data gives a new buffer, so it is read once and disposed.
                    using var data = xrec.Data;
                    if (data == null)
                        return null;

                    // Extract the string value from the result buffer
                    var enumerator = data.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        // Returns the first Text value; other values in the buffer are ignored.
                        if (enumerator.Current.TypeCode == (int)DxfCode.Text)
                        {
                            var value = enumerator.Current.Value as string;
                            if (value != null)
                            {
                                Logger.LogInformation("Attached File Id: " + value);
                                return value;
                            }
                        }
                    }

                    return null;
                }
                finally
                {
                    // The commit runs on every return path, including the early nulls.
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Stores the file ID in the drawing's dictionary.
        /// Creates the dictionary entry if it doesn't exist.
        /// </summary>
        public void SetAttachedFileId(string fileId)
        {
            // Empty and null are both rejected, so a stored id is never empty.
            if (string.IsNullOrEmpty(fileId))
                throw new ArgumentNullException(nameof(fileId));

            using (var tr = _database.TransactionManager.StartTransaction())
            {
                try
                {
                    // Write mode is needed because the attachment dictionary may have to be added
                    // here.
                    if (tr.GetObject(_database.NamedObjectsDictionaryId, OpenMode.ForWrite) is not DBDictionary namedDict)
                        return;

                    DBDictionary? attachmentDict;

                    // Create or get the attachment dictionary
                    if (namedDict.Contains(DictionaryName))
                    {
                        attachmentDict = tr.GetObject(namedDict.GetAt(DictionaryName), OpenMode.ForWrite) as DBDictionary;
                    }
                    else
                    {
                        attachmentDict = new DBDictionary();
                        namedDict.SetAt(DictionaryName, attachmentDict);
                        // A new object must be added to the transaction after SetAt, or it is not
                        // saved with the drawing.
                        tr.AddNewlyCreatedDBObject(attachmentDict, true);
                    }

                    if (attachmentDict == null)
                        return;

                    Xrecord? xrec;

                    // Create or update the Xrecord with the file ID
                    if (attachmentDict.Contains(FileIdKey))
                    {
                        xrec = tr.GetObject(attachmentDict.GetAt(FileIdKey), OpenMode.ForWrite) as Xrecord;
                    }
                    else
                    {
                        xrec = new Xrecord();
                        attachmentDict.SetAt(FileIdKey, xrec);
                        tr.AddNewlyCreatedDBObject(xrec, true);
                    }

                    if (xrec != null)
                    {
                        // Replaces the whole buffer, so an existing record ends up with only this
                        // one Text value.
                        xrec.Data = new ResultBuffer(new TypedValue((int)DxfCode.Text, fileId));
                        Logger.LogInformation("Set File ID: " + fileId);
                    }
                }
                finally
                {
                    // The commit also runs after the early returns, and it saves whatever was
                    // created before them.
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Removes the attached file ID from the drawing's dictionary.
        /// </summary>
        public void DeleteAttachedFileId()
        {
            Logger.LogInformation("Deleting attached fileId");
            using (var tr = _database.TransactionManager.StartTransaction())
            {
                try
                {
                    if (tr.GetObject(_database.NamedObjectsDictionaryId, OpenMode.ForWrite) is not DBDictionary namedDict)
                        return;

                    if (!namedDict.Contains(DictionaryName))
                        return;

                    if (tr.GetObject(namedDict.GetAt(DictionaryName), OpenMode.ForWrite) is not DBDictionary attachmentDict)
                        return;

                    if (attachmentDict.Contains(FileIdKey))
                    {
                        // The key is removed from the dictionary, but the attachment dictionary
                        // itself stays, even when it is empty.
                        tr.GetObject(attachmentDict.GetAt(FileIdKey), OpenMode.ForWrite)?.Erase();
                        Logger.LogInformation("Erased FileId Xrecord");
                    }
                }
                finally
                {
                    tr.Commit();
                }
            }
        }
    }
}

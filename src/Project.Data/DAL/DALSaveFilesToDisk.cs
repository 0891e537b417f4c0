/*
 * Keeps document content for an id in a local LiteDB file under the application base directory,
 * with one logical entry per id and document type ("pdf" or "word"). The constructor creates the
 * folder and builds a shared-mode connection string. Each public save or read first rejects a zero
 * id, then ensures the index, then opens a fresh connection for a single lookup or upsert. Saving
 * an id and type that is already stored overwrites that record in place.
 */
namespace Project.Data.DAL
{
    // in here i intent to store all eng files to disk
    // this is to improve performance & less bandwidth usage
    // do not want to retrieve data from sqlserver.
    // decided to use litedb over other filedb, because
    // of smaller footprint & minimal setup.
    // note: working concurrency with new app domain / another
    // running app is yet be tested.

    using System;
    using System.IO;
    using LiteDB;

    public class DALSaveFilesToDisk
    {
        private const string folderName = "DoNotDeleteThisFolder";
        private const string dbName = "EngData.db";
        private const string collectionName = "engFiles";

        /// <summary>
        /// Absolute path made of the application base directory, the folder and the file name, so
        /// it does not depend on the current working directory.
        /// </summary>
        private readonly string dbPath;
        private readonly string dbConnectionString;

        public DALSaveFilesToDisk()
        {
            CreateDirectoryIfNotExists(folderName);

            // Uses the same base directory as CreateDirectoryIfNotExists, so the file lands inside
            // the folder created just above.
            dbPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folderName, dbName);
            // litedb connectionstring
            // note: setting mode as shared to avoid exception if there are more than 1 instance running.
            dbConnectionString = "Filename=" + dbPath + ";Mode=Shared";
        }

        private void CreateDirectoryIfNotExists(string path)
        {
            // The relative folder name is resolved against the base directory, not the process
            // working directory.
            path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        // ensure there is a composite key index(nonunique)
        private void EnsureEngFilesIndex()
        {
            // Opens and disposes its own connection, separate from the one the following save or
            // read opens.
            using (var db = new LiteDatabase(dbConnectionString))
            {
                var table = db.GetCollection<EngagementLetterFilesData>(collectionName);
                // Runs before every save and read; when an index on this expression already
                // exists, LiteDB keeps it.
                table.EnsureIndex(x => new { x.elID, x.docType });
            }
        }

        private void ValidateElId(long elID)
        {
            // Only zero is rejected; negative ids pass through.
            if (elID == 0)
                throw new ArgumentException("elID should not be zero.", nameof(elID));
        }

        public void savePdfFile(long elID, string docName, string docData)
        {
            ValidateElId(elID);

            EnsureEngFilesIndex();

            var data = new EngagementLetterFilesData
            {
                elID = elID,
                docType = "pdf",
                docName = docName,
                docData = docData
            };
            SaveEngFilesData(data);
        }

        public void saveWordFile(long elID, string docName, string docData)
        {
            ValidateElId(elID);

            EnsureEngFilesIndex();

            var data = new EngagementLetterFilesData
            {
                elID = elID,
                docType = "word",
                docName = docName,
                docData = docData
            };
            SaveEngFilesData(data);
        }

        private void SaveEngFilesData(EngagementLetterFilesData data)
        {
            using (var db = new LiteDatabase(dbConnectionString))
            {
                var table = db.GetCollection<EngagementLetterFilesData>(collectionName);

                // Upsert step: looks for an existing record with the same id and document type
                // before writing.
                var record = table.FindOne(x => x.elID == data.elID && x.docType == data.docType);
                if (record != null)
                {
                    // Copying the stored Id makes Update target the existing record; with the
                    // default Id of 0 it would match nothing.
                    data.Id = record.Id;
                    table.Update(data);
                    return;
                }

                // Id is still 0 here, so LiteDB assigns a new integer Id on insert.
                table.Insert(data);
            }
        }

        public string GetPdfFilesData(long elID)
        {
            ValidateElId(elID);

            EnsureEngFilesIndex();

            return GetEngFilesData(elID, "pdf");
        }

        public string GetWordFilesData(long elID)
        {
            ValidateElId(elID);

            EnsureEngFilesIndex();

            return GetEngFilesData(elID, "word");
        }

        private string GetEngFilesData(long elID, string docType)
        {
            using (var db = new LiteDatabase(dbConnectionString))
            {
                var record = db.GetCollection<EngagementLetterFilesData>(collectionName).
                    FindOne(x => x.elID == elID && x.docType == docType);

                // Returns null when no record exists for the id and type; the stored document name
                // is not returned.
                return record?.docData;
            }
        }
    }

    /// <summary>
    /// Stored record: Id is the LiteDB key, elID with docType identify the file, and docData holds
    /// its content as a string.
    /// </summary>
    public class EngagementLetterFilesData
    {
        public int Id { get; set; }
        public long elID { get; set; }
        public string docType { get; set; }
        public string docName { get; set; }
        public string docData { get; set; }
    }
}

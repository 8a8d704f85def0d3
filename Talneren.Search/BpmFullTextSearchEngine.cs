/*
 * Builds and queries a database-side full-text index over section file tables, choosing SQL Server
 * or PostgreSQL statements from the connection's engine type. ApplySettings creates or removes the
 * objects for one table. On SQL Server these are a stop list, a catalog, a key index, a full-text
 * index over Data typed by an Extention column, and an insert trigger. On PostgreSQL they are
 * Extention and Text columns, a trigger, a search configuration, a dictionary and a GIN index over
 * Text, which FillTextColumn fills from txt, docx, xlsx or pdf bytes. Search runs SearchInSection
 * for every enabled setting from SearchSettingStorage and merges the hits. Each DDL step has its
 * own try block, so one failing step does not stop the rest.
 */
namespace Talneren.Search
{
    #region Using Directives

    using BPMSoft.Core;
    using BPMSoft.Core.DB;
    using BPMSoft.Core.Entities;
    using iTextSharp.text.pdf;
    using iTextSharp.text.pdf.parser;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Text;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Spreadsheet;
    using DocumentFormat.OpenXml.Wordprocessing;
    using Column = BPMSoft.Core.DB.Column;

    #endregion


    public class BpmFullTextSearchEngine : ISearchEngine
    {
        /// <summary>
        /// Stores the connection that every query, update and DDL statement in this class runs on;
        /// no other state is kept between calls.
        /// </summary>
        public BpmFullTextSearchEngine(UserConnection userConnection) => _userConnection = userConnection;

        private readonly UserConnection _userConnection;

        /// <summary>
        /// Массив допустимых форматов файлов
        /// </summary>
        private object[] Formats = new object[] { "txt", "docx", "xlsx", "pdf" };
        #region Methods: Private

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. O'Brien
        /// becomes O''Brien; null stays null.
        /// </summary>
        private static string EscapeSqlLiteral(string value) => value?.Replace("'", "''");

        /// <summary>
        /// Creates the index objects for one file table. The language code must resolve through
        /// GetLangName, or nothing is done. On SQL Server the code itself goes into the LANGUAGE
        /// clauses and the stop words go into a table stop list. On PostgreSQL the lower-cased name
        /// is used and stopList is not read; stop words come from the snowball dictionary instead.
        /// </summary>
        private void AddFullTextIndex(string tableName, string language, string[] stopList)
        {
            string langName = GetLangName(language);
            if (string.IsNullOrEmpty(langName))
                return;
            // Any engine type whose name is not exactly PostgreSql gets the SQL Server statements.
            if (_userConnection.DBEngine.DBEngineType.ToString() != "PostgreSql")
            {
                var customQuery = new CustomQuery(_userConnection);
                string ExtentionColumn = "ALTER TABLE " + tableName + " ADD Extention varchar(10);";
                // Takes the text after the last dot of Name. For report.docx, REVERSE gives
                // xcod.troper and CHARINDEX finds the dot at 5. SUBSTRING from 0 for 5 then yields
                // xcod, and REVERSE gives docx. A Name with no dot gives a length of 0 and an
                // empty extension.
                string UpdateExtentionColumn = "update " + tableName +
                                               " set Extention = REVERSE(SUBSTRING(REVERSE(Name),0,CHARINDEX('.',REVERSE(Name)))) where Id = Id;";
                string catalog = tableName + "FTCatalog";
                string stopListName = tableName + "StopList";
                string stopListText = $"CREATE FULLTEXT STOPLIST {stopListName};";
                string catalogText = $"CREATE FULLTEXT CATALOG {catalog};";
                // The full-text index needs a unique single-column key index, so fts_index on Id
                // is created in the same batch. TYPE COLUMN Extention tells SQL Server which
                // document filter to apply to each row's binary Data.
                string indexText = $@"CREATE UNIQUE INDEX fts_index ON {tableName}(Id);
	                                            CREATE FULLTEXT INDEX ON {tableName}
	                                              (
	                                              Data
	                                                TYPE COLUMN Extention
                                                    Language {language}
	                                              )
                                                  
	                                             KEY INDEX fts_index
	                                             ON {catalog}
                                                 WITH STOPLIST = {stopListName};";
                // With automatic change tracking SQL Server updates the index itself as rows are
                // inserted or changed, so no code here repopulates it.
                string AutoChangeTracking = $"ALTER FULLTEXT INDEX ON {tableName} SET CHANGE_TRACKING AUTO;";
                // Rows inserted after setup get Extention from this trigger, each from its own
                // Name in inserted, so a multi-row insert gives every new row its own extension.
                string TriggerExtention = @"create trigger AddSearchIndex" + tableName + @"Trig
                                        ON " + tableName + @" AFTER INSERT
                                        as
                                        BEGIN
                                        Update " + tableName + @" Set Extention = REVERSE(SUBSTRING(REVERSE(inserted.Name),0,CHARINDEX('.',REVERSE(inserted.Name)))) From " + tableName +
                                          @" join inserted on " + tableName + @".Id = inserted.Id;
                                        END";

                // The steps run in dependency order. Extention must exist and be filled before the
                // full-text index names it as its type column, and the stop list and catalog must
                // exist before the index refers to them.
                try
                {
                    customQuery.SqlText = ExtentionColumn;
                    customQuery.Execute();
                }
                catch (Exception) { }

                try
                {
                    customQuery.SqlText = UpdateExtentionColumn;
                    customQuery.Execute();
                }
                catch (Exception) { }

                try
                {
                    customQuery.SqlText = stopListText;
                    customQuery.Execute();
                }
                catch (Exception) { }

                // Each word goes in its own statement and try block, so one word that fails to add
                // does not keep the others out; ApplySettings has already removed duplicates.
                foreach (var stWord in stopList)
                {
                    try
                    {
                        customQuery.SqlText = $"ALTER FULLTEXT STOPLIST {stopListName} ADD '{EscapeSqlLiteral(stWord)}' LANGUAGE {language};";
                        customQuery.Execute();
                    }
                    catch (Exception) { }
                }


                try
                {
                    customQuery.SqlText = catalogText;
                    customQuery.Execute();
                }
                catch (Exception) { }

                try
                {
                    customQuery.SqlText = indexText;
                    customQuery.Execute();
                }
                catch (Exception) { }

                try
                {
                    customQuery.SqlText = AutoChangeTracking;
                    customQuery.Execute();
                }
                catch (Exception) { }

                // The trigger is created last and only covers later inserts; existing rows were
                // filled by the update above.
                try
                {
                    customQuery.SqlText = TriggerExtention;
                    customQuery.Execute();
                }
                catch (Exception) { }
            }
            else
            {
                // The lookup name is lower-cased to serve as the snowball language, the stop-word
                // set and the search configuration name, e.g. a name of Russian gives russian.
                string lang = langName.ToLower();
                CustomQuery customQuery = new CustomQuery(_userConnection);
                string ExtentionColumn = $"ALTER TABLE \"{tableName}\" ADD COLUMN \"Extention\" varchar(10);";
                // Uses the same last-dot extraction as the SQL Server branch, with STRPOS in place
                // of CHARINDEX, but only rows with the fixed TypeId value are updated.
                string UpdateExtentionColumn = $"UPDATE \"{tableName}\" SET \"Extention\" = REVERSE(SUBSTRING(REVERSE(\"Name\"),0,STRPOS(REVERSE(\"Name\"),'.'))) where \"TypeId\" = '529bc2f8-0ee0-df11-971b-001d60e938c6'";
                // The function runs after each inserted row and recomputes Extention for every row
                // with that TypeId, not only the new one. RETURN NULL is allowed because the
                // return value of an AFTER trigger is ignored.
                string TriggerFunctionExtention = $"CREATE FUNCTION Smr{tableName}_create_trig() RETURNS trigger AS $Smr{tableName}_create_trig$ BEGIN UPDATE \"{tableName}\" SET \"Extention\" = REVERSE(SUBSTRING(REVERSE(\"Name\"), 0, STRPOS(REVERSE(\"Name\"), '.'))) WHERE \"TypeId\" = '529bc2f8-0ee0-df11-971b-001d60e938c6'; RETURN NULL; END; $Smr{tableName}_create_trig$ LANGUAGE plpgsql; ";
                string TriggerExtention = $"CREATE TRIGGER \"AddSearchIndex{tableName}\"  AFTER INSERT ON \"{tableName}\" FOR EACH ROW  EXECUTE PROCEDURE Smr{tableName}_create_trig();";
                // The table's own configuration starts as a copy of the built-in simple
                // configuration.
                string createConfiguration = $"CREATE TEXT SEARCH CONFIGURATION \"{tableName}FTConfiguration\" (COPY = simple);";
                string TextColumn = $"ALTER TABLE \"{tableName}\" ADD COLUMN \"Text\" text;";
                string dictionaryName = $"{tableName}FTDictionary";
                string createDictionary = $"CREATE TEXT SEARCH DICTIONARY \"{tableName}FTDictionary\" (TEMPLATE = snowball, Language = {lang}, StopWords = {lang})";

                // The mapping is altered on the configuration named by lang, the same one the
                // index and SearchInSection use, so asciiword tokens there pass through this
                // table's dictionary.
                string alterMapping = $"ALTER TEXT SEARCH CONFIGURATION {lang} ALTER MAPPING FOR asciiword WITH {dictionaryName}";
                // A partial GIN index over to_tsvector with the same language. PostgreSQL only
                // uses an expression index when a query repeats that expression, and rows with
                // null Text are left out.
                string createIndex = $"CREATE INDEX \"{tableName}FTIndex\" ON \"{tableName}\" USING GIN (to_tsvector('{lang}', \"Text\")) where \"Text\" IS NOT NULL";
                try
                {
                    customQuery.SqlText = ExtentionColumn;
                    customQuery.Execute();
                }
                catch (Exception) { }

                try
                {
                    customQuery.SqlText = UpdateExtentionColumn;
                    customQuery.Execute();
                }
                catch (Exception) { }

                try
                {
                    customQuery.SqlText = TriggerFunctionExtention;
                    customQuery.Execute();
                }
                catch (Exception) { }

                try
                {
                    customQuery.SqlText = TriggerExtention;
                    customQuery.Execute();
                }
                catch (Exception) { }

                try
                {
                    customQuery.SqlText = createConfiguration;
                    customQuery.Execute();
                }
                catch (Exception) { } // конфигурация поиска
                try
                {
                    customQuery.SqlText = TextColumn;
                    customQuery.Execute();
                }
                catch (Exception) { } // Колонка индекса
                try
                {
                    customQuery.SqlText = createDictionary;
                    customQuery.Execute();
                }
                catch (Exception) { }
                try
                {
                    customQuery.SqlText = alterMapping;
                    customQuery.Execute();
                }
                catch (Exception) { } // Сопоставление конфигурации поиска и словаря
                // Text is filled after Extention and Text exist and before the index is built,
                // because FillAllFilesInSection selects by Extention and writes Text.
                FillAllFilesInSection(tableName);
                try
                {
                    customQuery.SqlText = createIndex;
                    customQuery.Execute();
                }
                catch (Exception) { } // создание индекса   

            }
        }
        /// <summary>
        /// Looks up the display name for a language code in SmrSearchLanguage. If several rows
        /// match, the last one read wins. If none match, an empty string is returned, which makes
        /// AddFullTextIndex do nothing.
        /// </summary>
        private string GetLangName(string language)
        {
            string langName = "";
            var select = new Select(_userConnection)
            .Column("Name")
            .From("SmrSearchLanguage")
            .Where("Code")
            .IsEqual(Column.Parameter(language)) as Select;
            using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection())
            {
                using (IDataReader reader = select.ExecuteReader(dbExecutor))
                {
                    while (reader.Read())
                    {
                        langName = reader.GetString(0);
                    }
                }
            }
            return langName;
        }
        /// <summary>
        /// Fills Text for every row whose Extention is one of Formats. FillTextColumn checks the
        /// same array, so editing it changes both which rows are chosen here and which are parsed
        /// there.
        /// </summary>
        private void FillAllFilesInSection(string tableName)
        {
            List<Guid> ids = new List<Guid>();

            var select = new Select(_userConnection)
            .Column("Id")
            .From(tableName)
            .Where("Extention")
            .In(Column.Parameters(Formats)) as Select;
            using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection())
            {
                using (IDataReader reader = select.ExecuteReader(dbExecutor))
                {
                    while (reader.Read())
                    {
                        ids.Add(reader.GetGuid(0));
                    }
                }
            }
            // All ids are read, and the reader and connection disposed, before this loop, so each
            // FillTextColumn call runs its own select and update outside that reader.
            foreach (Guid fId in ids)
            {
                FillTextColumn(fId, tableName);
            }

        }

        /// <summary>
        /// Extracts plain text from one file row and writes it to Text. Only a row with this Id and
        /// a nonzero Size is read. If there is none, or its SysFileStorageId is set, data stays
        /// empty and Text is set to an empty string. Any exception, from parsing or from the
        /// update, is discarded and leaves Text as it was.
        /// </summary>
        public void FillTextColumn(Guid fileId, string tableName)
        {
            string data = "";
            var select = new Select(_userConnection)
            .Column("Data")
            .Column("Extention")
            .Column("SysFileStorageId")
            .From(tableName)
            .Where("Id")
            .IsEqual(Column.Parameter(fileId))
            .And("Size")
            .IsNotEqual(Column.Parameter(0)) as Select;
            select.BuildParametersAsValue = true;
            try
            {
                using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection())
                {
                    using (IDataReader reader = select.ExecuteReader(dbExecutor))
                    {
                        while (reader.Read())
                        {
                            // Only rows with a null SysFileStorageId are parsed from Data; for
                            // others data stays empty.
                            if (reader.IsDBNull(2))
                            {
                                // An extension outside Formats returns before the update, so Text
                                // keeps whatever it held.
                                if (!Formats.Contains(reader.GetString(1)))
                                    return;
                                switch (reader.GetString(1))
                                {
                                    case "txt":
                                        // StreamReader without an encoding argument reads UTF-8,
                                        // and switches to another Unicode encoding only when the
                                        // bytes start with a byte order mark.
                                        using (var stream = new MemoryStream((byte[])reader.GetValue(0)))
                                        {
                                            using (var streamReader = new System.IO.StreamReader(stream))
                                            {
                                                data = streamReader.ReadToEnd();
                                            }
                                        }
                                        break;
                                    case "docx":
                                        using (var stream = new MemoryStream((byte[])reader.GetValue(0)))
                                        {
                                            // Open the document as read only.
                                            using (WordprocessingDocument document = WordprocessingDocument.Open(stream, false))
                                            {
                                                Body body = document.MainDocumentPart.Document.Body;
                                                // InnerText joins the text of all descendants of the
                                                // body without separators, so the last word of one
                                                // paragraph and the first of the next run together.
                                                data = body.InnerText;
                                            }
                                        }
                                        break;
                                    case "xlsx":
                                        using (var stream = new MemoryStream((byte[])reader.GetValue(0)))
                                        {
                                            // The spreadsheet is opened read only and disposed
                                            // at the end of this block. A workbook without a
                                            // shared-string part causes a null reference, which
                                            // the outer catch swallows, and no update is made.
                                            using SpreadsheetDocument spreadSheetDocument = SpreadsheetDocument.Open(stream, false);
                                            // Cells of shared-string type hold an index into this
                                            // table rather than the text itself.
                                            SharedStringTable stringTable = spreadSheetDocument.WorkbookPart.SharedStringTablePart.SharedStringTable;
                                            string value = null;
                                            foreach (WorksheetPart worksheetPart in spreadSheetDocument.WorkbookPart.WorksheetParts)
                                            {
                                                    foreach (SheetData sheetData in worksheetPart.Worksheet.Elements<SheetData>())
                                            {
                                                if (sheetData.HasChildren)
                                                {
                                                    foreach (Row row in sheetData.Elements<Row>())
                                                    {
                                                        foreach (Cell cell in row.Elements<Cell>())
                                                        {
                                                            // Only shared-string cells add text; numbers,
                                                            // formulas and inline strings are skipped. For a
                                                            // cell whose InnerText is 3, the fourth shared item
                                                            // is appended with a leading space. A bad index or a
                                                            // missing DataType skips only that cell.
                                                            value = cell.InnerText;
                                                            try
                                                            {
                                                                if (cell.DataType.HasValue)
                                                                {
                                                                    if (cell.DataType == CellValues.SharedString)
                                                                    {
                                                                        data += " " + stringTable.ElementAt(int.Parse(value)).InnerText;
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception) { }
                                                        }
                                                    }
                                                }
                                            }
                                            }
                                        }
                                        break;
                                    case "pdf":

                                        PdfReader pdfReader = new PdfReader((byte[])reader.GetValue(0));
                                        StringBuilder text = new StringBuilder();
                                        // PDF pages are numbered from 1, so the loop runs from 1
                                        // to NumberOfPages inclusive and appends each page's text
                                        // with no separator.
                                        for (int i = 1; i <= pdfReader.NumberOfPages; i++)
                                        {
                                            ITextExtractionStrategy strategy = new SimpleTextExtractionStrategy();
                                            string thePage = PdfTextExtractor.GetTextFromPage(pdfReader, i, strategy);
                                            text.Append(thePage);
                                        }
                                        pdfReader.Close();
                                        data = text.ToString();
                                        break;
                                }
                            }
                        }
                    }
                }
                // The update runs after the reader and its connection have been disposed, and it
                // writes whatever data holds, including an empty string.
                var update = new Update(_userConnection, tableName) //какая таблица
                .Set("Text", Column.Parameter(data)).Where("Id").IsEqual(Column.Parameter(fileId));
                update.Execute();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Drops the objects AddFullTextIndex created for one table, each in its own try block, so
        /// an object that is missing does not stop the rest.
        /// </summary>
        private void RemoveFullTextIndex(string tableName)
        {
            if (_userConnection.DBEngine.DBEngineType.ToString() != "PostgreSql")
            {
                var customQuery = new CustomQuery(_userConnection);
                string removeIndexText = $"DROP FULLTEXT INDEX ON {tableName};";
                string removeKeyIndexText = $"DROP INDEX fts_index ON {tableName};";
                string stopListName = tableName + "StopList";
                string removeStopListText = $"DROP FULLTEXT STOPLIST {stopListName};";
                string catalog = tableName + "FTCatalog";
                string removeCatalogText = $"DROP FULLTEXT CATALOG {catalog};";
                string ExtentionColumn = "ALTER TABLE " + tableName + " DROP COLUMN Extention;";
                string TriggerExtention = @"DROP TRIGGER AddSearchIndex" + tableName + @"Trig;";
                // The full-text index is dropped first because the key index, stop list and
                // catalog are in use while it exists.
                try
                {
                    customQuery.SqlText = removeIndexText;
                    customQuery.Execute();
                }
                catch (Exception) { }

                try
                {
                    customQuery.SqlText = removeKeyIndexText;
                    customQuery.Execute();
                }
                catch (Exception) { }

                try
                {
                    customQuery.SqlText = removeStopListText;
                    customQuery.Execute();
                }
                catch (Exception) { }

                try
                {
                    customQuery.SqlText = removeCatalogText;
                    customQuery.Execute();
                }
                catch (Exception) { }

                try
                {
                    customQuery.SqlText = ExtentionColumn;
                    customQuery.Execute();
                }
                catch (Exception) { }

                try
                {
                    customQuery.SqlText = TriggerExtention;
                    customQuery.Execute();
                }
                catch (Exception) { }
            }
            else
            {
                CustomQuery customQuery = new CustomQuery(_userConnection);
                string dropDictionary = $"DROP TEXT SEARCH DICTIONARY \"{tableName}FTDictionary\";";
                string dropConfiguration = $"DROP TEXT SEARCH CONFIGURATION \"{tableName}FTConfiguration\";";
                string dropTriggerExtention = $"DROP TRIGGER \"AddSearchIndex{tableName}\" on \"{tableName}\";";
                string dropTriggerFunctionExtention = $"DROP FUNCTION Smr{tableName}_create_trig();";
                string dropExtentionColumn = $"ALTER TABLE \"{tableName}\" DROP COLUMN \"Extention\";";
                string txtColumn = $"ALTER TABLE \"{tableName}\" DROP COLUMN \"Text\";";

                // No DROP INDEX is issued for the GIN index. PostgreSQL drops an index when a
                // column it uses is dropped, which happens with Text at the end.
                try
                {
                    customQuery.SqlText = dropDictionary;
                    customQuery.Execute();
                }
                catch (Exception) { }
                try
                {
                    customQuery.SqlText = dropConfiguration;
                    customQuery.Execute();
                }
                catch (Exception) { }
                try
                {
                    customQuery.SqlText = dropTriggerExtention;
                    customQuery.Execute();
                }
                catch (Exception) { }
                try
                {
                    customQuery.SqlText = dropTriggerFunctionExtention;
                    customQuery.Execute();
                }
                catch (Exception) { }
                try
                {
                    customQuery.SqlText = dropExtentionColumn;
                    customQuery.Execute();
                }
                catch (Exception) { }
                try
                {
                    customQuery.SqlText = txtColumn;
                    customQuery.Execute();
                }
                catch (Exception) { }

            }

        }

        /// <summary>
        /// Runs one section's search against its file table and returns at most recordCount hits.
        /// Each hit costs one more query for the parent's display value. Any error ends the read,
        /// and the hits gathered until then are returned.
        /// </summary>
        private List<Result> SearchInSection(string query, string sectionName, string language, int recordCount)
        {
            if (_userConnection.DBEngine.DBEngineType.ToString() != "PostgreSql")
            {
                var results = new List<Result>(16);

                EntitySchema currentSchema = _userConnection.EntitySchemaManager.GetInstanceByName(sectionName);
                string FileTableName = GetFileSchemaName(currentSchema.Name);
                // For recordCount 10 and query O'Brien in section Contact, this becomes select top
                // (10) Id, ContactId, Name from ContactFile where freetext(Data, '"O''Brien"').
                // The parent id column is taken as the section schema name plus Id.
                CustomQuery selectText = new CustomQuery(_userConnection, String.Format("select top ({0}) Id, {1}Id, Name from {2} where freetext(Data, '\"{3}\"')", recordCount, currentSchema.Name, FileTableName, EscapeSqlLiteral(query)));

                try
                {
                    using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection())
                    using (IDataReader reader = selectText.ExecuteReader(dbExecutor))
                    {
                        while (reader.Read())
                        {
                            Guid fileId = reader.GetGuid(0);
                            Guid parentId = reader.GetGuid(1);
                            string name = reader.GetString(2);

                            var result = new Result()
                            {
                                Id = fileId,
                                Parent = new LookupValue()
                                {
                                    Value = parentId,
                                    DisplayValue = GetDisplayValue(currentSchema, parentId)
                                },
                                Name = name,
                                SchemaName = sectionName
                            };
                            results.Add(result);
                        }
                    }
                }
                catch (Exception) { }
                return results;
            }
            else
            {
                var results = new List<Result>(16);

                EntitySchema currentSchema = _userConnection.EntitySchemaManager.GetInstanceByName(sectionName);
                string FileTableName = GetFileSchemaName(currentSchema.Name);
                // The match is tested in the section's language, the one its Text is indexed in,
                // before LIMIT, so up to recordCount matching files come back.
                CustomQuery selectText = new CustomQuery(_userConnection, String.Format("select \"Id\",\"{0}Id\",\"Name\",to_tsvector(@lang::regconfig, \"Text\") @@ plainto_tsquery(@lang::regconfig, '{1}{2}{3}') as match from \"{4}\" where \"Size\"!=0 and to_tsvector(@lang::regconfig, \"Text\") @@ plainto_tsquery(@lang::regconfig, '{1}{2}{3}') limit {5};", currentSchema.Name, "\"", EscapeSqlLiteral(query), "\"", FileTableName, recordCount));
                // The language parameter fills all four @lang casts with the lower-cased name from
                // GetLangName.
                selectText.Parameters.Add("lang", GetLangName(language).ToLower());
                selectText.BuildParametersAsValue = true;
                try
                {
                    using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection())
                    using (IDataReader reader = selectText.ExecuteReader(dbExecutor))
                    {
                        while (reader.Read())
                        {
                            Guid fileId = reader.GetGuid(0);
                            // Rows whose parent id is null are skipped after LIMIT has applied, so
                            // fewer than recordCount hits can come back.
                            Guid parentId = reader.IsDBNull(1) ? Guid.Empty : reader.GetGuid(1);
                            string name = reader.GetString(2);
                            bool match = !reader.IsDBNull(3) && reader.GetBoolean(3);
                            if (parentId != Guid.Empty)
                            {
                                if (match)
                                {
                                    var result = new Result()
                                    {
                                        Id = fileId,
                                        Parent = new LookupValue()
                                        {
                                            Value = parentId,
                                            DisplayValue = GetDisplayValue(currentSchema, parentId)
                                        },
                                        Name = name,
                                        SchemaName = sectionName
                                    };
                                    results.Add(result);
                                }
                            }
                        }
                    }
                }
                catch (Exception) { }
                return results;
            }
        }

        #endregion
        #region Methods: Public


        /// <summary>
        /// Searches every enabled section, not only sectionName. That section's hits come first
        /// because sorting by the boolean puts true before false. Each section can add up to
        /// recordCount hits, so three enabled sections with recordCount 10 give up to 30. Success
        /// is set to true and Error is never set here.
        /// </summary>
        public SearchResult Search(string query, string sectionName, int recordCount)
        {
            var finalResult = new SearchResult()
            {
                Success = true,
                Results = new List<Result>(16)
            };
            List<Result> sectionResult;
            foreach (SearchSettings settings in SearchSettingStorage.LoadSettings(_userConnection)
                .Where(s => s.IsEnabled).OrderByDescending(s => s.SchemaName == sectionName).ToList())
            {
                sectionResult = SearchInSection(query, settings.SchemaName, settings.LanguageCode, recordCount);
                finalResult.Results.AddRange(sectionResult);
            }
            return finalResult;
        }

        /// <summary>
        /// With isUpdate set, the existing objects are dropped before being created again, so new
        /// stop words and language replace the old ones. A disabled setting only drops them.
        /// </summary>
        public void ApplySettings(SearchSettings settings, bool isUpdate)
        {
            string FileTableName = GetFileSchemaName(settings.SchemaName);
            if (settings.IsEnabled)
            {
                if (isUpdate)
                {
                    try
                    {
                        RemoveFullTextIndex(FileTableName);
                    }
                    catch (Exception) { }

                }

                // Stop words are split on spaces and commas with empty pieces dropped, then
                // deduplicated: "a, b,,a" gives a and b.
                string[] stopWords = settings.StopList.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                AddFullTextIndex(FileTableName, settings.LanguageCode, stopWords.Distinct().ToArray());
            }
            else
                RemoveFullTextIndex(FileTableName);
        }

        /// <summary>
        /// Lead maps to FileLead; any other section name gets File appended, e.g. Contact gives
        /// ContactFile.
        /// </summary>
        private string GetFileTableName(string sectionName) =>
            sectionName == "Lead"
                ? "FileLead"
                : sectionName + "File";

        /// <summary>
        /// Resolves the section through the schema manager first and then the file schema,
        /// returning the registered schema names rather than the raw input.
        /// </summary>
        private string GetFileSchemaName(string sectionName)
        {
            string sectionSchemaName = _userConnection.EntitySchemaManager.GetInstanceByName(sectionName).Name;
            return _userConnection.EntitySchemaManager.GetInstanceByName(GetFileTableName(sectionSchemaName)).Name;
        }

        /// <summary>
        /// Reads the parent's primary display column for that Id; each call is one query.
        /// </summary>
        private string GetDisplayValue(EntitySchema schema, Guid id)
        {
            string primaryColumnName = schema.PrimaryDisplayColumn.Name;
            return new Select(_userConnection).From(schema.Name).Column(primaryColumnName).Where("Id")
                .IsEqual(Column.Parameter(id)).ExecuteScalar<String>();
        }

        #endregion
    }
}

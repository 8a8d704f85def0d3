/*
 * Recognizes details in an uploaded file by loading reference lists from the BPMSoft database and
 * passing them, as matching rules, to the core recognition pipeline. Each GetInfo call reads all
 * accounts with a plain Select and all document types with an entity query. It wraps the two lists
 * in AccountRule and DocumentTypeRule, builds a TextProcessor and InfoExtractor, and returns
 * InfoExtractor's dictionary. Only the ".docx" extension has a text extractor registered here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Talneren.Recognizer.Core;
using Talneren.Recognizer.Core.Extractors;
using Talneren.Recognizer.Core.Rules;
using BPMSoft.Core;
using BPMSoft.Core.DB;
using BPMSoft.Core.Entities;

namespace Talneren.Recognizer.Bpm
{
    public class FileInfoExtractor
    {
        private readonly UserConnection _userConnection;

        /// <summary>
        /// Keyed by file extension and shared by every GetInfo call on this instance, so all calls
        /// reuse the single WordExtractor.
        /// </summary>
        private readonly IDictionary<string, ITextExtractor> _extractors =
            new Dictionary<string, ITextExtractor> {{".docx", new WordExtractor()}};

        public FileInfoExtractor(UserConnection userConnection)
        {
            _userConnection = userConnection;
        }

        public IDictionary<string, object> GetInfo(string fileName, Stream stream)
        {
            // Both lists are reloaded on every call, so database changes show up at once, at the
            // cost of two queries per file.
            var accounts = GetAccounts();
            var documentTypes = GetDocumentTypes();
            var rules = new List<IRule>
            {
                new AccountRule(accounts),
                new DocumentTypeRule(documentTypes)
            };
            var textProcessor = new TextProcessor(rules);
            var infoExtractor = new InfoExtractor(_extractors, textProcessor);

            return infoExtractor.GetInfo(new Talneren.Recognizer.Core.File(fileName, stream));
        }

        private IList<LookupValue> GetDocumentTypes()
        {
            var documentTypes = new List<LookupValue>();
            var entitySchema = _userConnection.EntitySchemaManager.GetInstanceByName("DocumentType");
            // With UseAdminRights false the query honours the current user's access rights, so
            // only document types this user may read become rules. UseLocalization returns names
            // in the user's culture.
            var esq = new EntitySchemaQuery(entitySchema)
            {
                UseLocalization = true,
                UseAdminRights = false
            };
            // Id and name column names come from the schema's primary and display columns rather
            // than fixed strings.
            var idColumn = esq.AddColumn(entitySchema.PrimaryColumn.Name);
            var nameColumn = esq.AddColumn(entitySchema.PrimaryDisplayColumn.Name);
            var entityCollection = esq.GetEntityCollection(_userConnection);
            foreach (var entity in entityCollection)
            {
                var id = entity.GetTypedColumnValue<Guid>(idColumn.Name);
                var type = entity.GetTypedColumnValue<string>(nameColumn.Name);
                documentTypes.Add(new LookupValue
                {
                    Id = id,
                    Name = type
                });
            }
            return documentTypes;
        }

        private IList<LookupValue> GetAccounts()
        {
            var accounts = new List<LookupValue>();
            // Reads every Account row with no filter.
            var select = new Select(_userConnection)
                .From("Account")
                .Column("Id")
                .Column("Name");
            using (var dbExecutor = _userConnection.EnsureDBConnection())
            {
                using (var reader = select.ExecuteReader(dbExecutor))
                {
                    while (reader.Read())
                    {
                        // GetGuid(0) and GetString(1) depend on Id being added before Name in the
                        // Select.
                        accounts.Add(
                            new LookupValue
                            {
                                Id = reader.GetGuid(0),
                                Name = reader.GetString(1)
                            }
                        );
                    }
                }
            }

            return accounts;
        }
    }
}

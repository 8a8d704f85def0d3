/*
 * Adapts a platform entity to the numerator's IEntity, reading column values by path and turning
 * lookup columns into display text. A lookup's text comes first from a replacement table keyed by
 * the lookup's value. Only when that is missing does it come from the referenced record's primary
 * display column. Both are fetched with direct queries on the entity's connection.
 */
using System;
using System.Data;
using Talneren.Numerator.Core;
using BPMSoft.Core;
using BPMSoft.Core.DB;
using BPMSoft.Core.Entities;

namespace Talneren.Numerator.BpmOnline
{
    public class Entity : IEntity
    {
        private readonly BPMSoft.Core.Entities.Entity _bpmEntity;

        public Entity(BPMSoft.Core.Entities.Entity bpmEntity)
        {
            _bpmEntity = bpmEntity;
        }

        /// <summary>
        /// Resolves the column by path against the entity's schema and returns the typed value
        /// boxed as object, so callers cast it back.
        /// </summary>
        public object Get<T>(string column)
        {
            EntitySchemaColumn schemaColumn = _bpmEntity.Schema.GetSchemaColumnByPath(column);
            return _bpmEntity.GetTypedColumnValue<T>(schemaColumn);
        }

        public string GetDisplayColumnValue(string column)
        {
            EntitySchemaColumn schemaColumn = _bpmEntity.Schema.GetSchemaColumnByPath(column);
            if (schemaColumn.DataValueType.IsLookup)
            {
                Guid value = _bpmEntity.GetTypedColumnValue<Guid>(schemaColumn);
                // An unset lookup gives an empty string without any query.
                if (value == Guid.Empty)
                {
                    return "";
                }

                return GetEntityDisplayColumn(schemaColumn, value);
            }
            else
            {
                // Non-lookup values are rendered with their own ToString.
                return _bpmEntity.GetColumnValue(schemaColumn).ToString();
            }
        }
        
        private string GetEntityDisplayColumn(EntitySchemaColumn column, Guid value)
        {
            var literSelect = new Select(_bpmEntity.UserConnection)
                    .Top(1).Column("ReplaceValue")
                    .From("SmrNumeratorLiter")
                    .Where("Value").IsEqual(Column.Parameter(value));
            string result = literSelect.ExecuteScalar<string>();
            // A missing or empty replacement falls through to the referenced record's display
            // value, read without lock hints.
            if (string.IsNullOrEmpty(result))
            {
                Select referenceSelect = new Select(_bpmEntity.UserConnection)
                        .Top(1).Column(column.ReferenceSchema.PrimaryDisplayColumn.Name)
                        .From(column.ReferenceSchema.Name)
                        .Where("Id").IsEqual(Column.Parameter(value));
                referenceSelect.SpecifyNoLockHints();
                return referenceSelect.ExecuteScalar<string>();
            }
            else
            {
                return result;
            }
        }
    }
}

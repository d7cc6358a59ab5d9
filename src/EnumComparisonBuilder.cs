/*
 * Compares enum types between two catalogs. GetEnums selects enum types for each side, across all
 * schemas or one schema per side. Build then hands both lists to a comparer whose one
 * sub-comparison matches enum labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using Catalogs;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace Comparing.ComparableDatabaseObjects.Postgres
{
    public class EnumComparisonBuilder : IFullComparisonBuilder
    {
        public EnumComparisonBuilder(PgCatalog x, PgCatalog y, string xSchema = "", string ySchema = "")
        {
            X = x;
            Y = y;
            XSchema = xSchema;
            YSchema = ySchema;
            // A blank schema on either side switches both sides to all schemas. Named schemas are
            // used only when both are given.
            CompareAllSchemas = string.IsNullOrWhiteSpace(xSchema) || string.IsNullOrWhiteSpace(ySchema);
        }

        private PgCatalog X { get; }
        private PgCatalog Y { get; }
        public string XSchema { get; }
        public string YSchema { get; }
        public bool CompareAllSchemas { get; }
        public string Description => "enums";

        /// <inheritdoc />
        public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison,
            Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
        {
            GetEnumComparer(comparisonOptions).Compare(GetEnums(X, XSchema),
                GetEnums(Y, YSchema), progressReporter, saveComparison, CompareAllSchemas, shouldCancel);
        }

        private Comparer<IEnum> GetEnumComparer(ComparisonOptions comparisonOptions)
        {
            // The label sub-comparison is always added and does not depend on IgnorePrivileges.
            // Labels have no further sub-comparisons beneath them.
            var subComparisonPreparers = new List<IComparisonPreparer<IEnum>>
            {
                new
                    SubComparisonPreparer<IEnum, IEnumLabel>(
                        ComparisonObjectType.EnumLabel, comparisonOptions, Array.Empty<IComparisonPreparer<IEnumLabel>>())
            };

            return new Comparer<IEnum>(ComparisonObjectType.Enum, new ComparisonPreparer<IEnum>(comparisonOptions,
                subComparisonPreparers.ToArray()));
        }

        private List<DatabaseObjectCreator<IEnum>> GetEnums(PgCatalog catalog, string schemaName)
        {
            var comparableObjectCreators = new List<DatabaseObjectCreator<IEnum>>();
            IEnumerable<KeyValuePair<Oid, PgType>> types;

            if (CompareAllSchemas)
            {
                types = catalog.PgTypes;
            }
            else
            {
                // Types are kept when the name of their namespace, looked up by oid, equals
                // schemaName. The filter is evaluated lazily in the foreach.
                types = catalog.PgTypes
                    .Where(t => catalog.PgNamespaces[t.Value.TypNamespace].NspName == schemaName);
            }

            // Only the enum type check applies. Unlike domains and conversions, no system or
            // information_schema namespace is excluded here, so those enums are listed in
            // all-schema mode.
            foreach (var pgEnumType in types.Where(t => t.Value.TypeType == TypeType.Enum))
            {
                // The creator defers EnumFactory.Create to the comparer and sets its key fields
                // from the type row now.
                comparableObjectCreators.Add(new DatabaseObjectCreator<IEnum>(() =>
                    EnumFactory.Create(catalog, pgEnumType.Value))
                {
                    Name = pgEnumType.Value.TypName,
                    SchemaName = catalog.PgNamespaces[pgEnumType.Value.TypNamespace].NspName,
                });
            }

            return comparableObjectCreators;
        }
    }
}

/*
 * Compares text search configurations from two PostgreSQL catalogs, optionally limited to one
 * schema per side. Build collects lazy creators from X and Y, builds a comparer with no
 * sub-comparisons, and runs it. Scoping follows CompareAllSchemas: if either schema is blank, both
 * sides take configurations from all schemas except pg_catalog and information_schema.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Catalogs;
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace Comparing.ComparableDatabaseObjects.Postgres
{
    public class TextSearchConfigurationComparisonBuilder : IFullComparisonBuilder
    {
        public string Description => "text search configurations";

        private PgCatalog X { get; }
        private PgCatalog Y { get; }

        public string XSchema { get; }
        public string YSchema { get; }
        /// <summary>
        /// True when either schema is blank. For example, xSchema = "public" and ySchema = " "
        /// gives true, so "public" is not used for filtering. Unlike the table builder, XSchema and
        /// YSchema keep the values exactly as passed.
        /// </summary>
        public bool CompareAllSchemas { get; }

        public TextSearchConfigurationComparisonBuilder(PgCatalog x, PgCatalog y, string xSchema = "", string ySchema = "")
        {
            X = x;
            Y = y;
            XSchema = xSchema;
            YSchema = ySchema;
            CompareAllSchemas = string.IsNullOrWhiteSpace(xSchema) || string.IsNullOrWhiteSpace(ySchema);
        }

        public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison, Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
        {
            IEnumerable<DatabaseObjectCreator<ITextSearchConfiguration>> xConfigurations = GetTextSearchConfigurations(X, XSchema);
            IEnumerable<DatabaseObjectCreator<ITextSearchConfiguration>> yConfigurations = GetTextSearchConfigurations(Y, YSchema);
            var configurationComparer = GetComparer(comparisonOptions);
            configurationComparer.Compare(xConfigurations, yConfigurations, progressReporter, saveComparison, CompareAllSchemas, shouldCancel);
        }

        private Comparer<ITextSearchConfiguration> GetComparer(ComparisonOptions comparisonOptions)
        {
            // With no sub-preparers, each configuration is compared only as a whole object under
            // the given options.
            return new Comparer<ITextSearchConfiguration>(ComparisonObjectType.TextSearchConfiguration, new ComparisonPreparer<ITextSearchConfiguration>(comparisonOptions));
        }

        private List<DatabaseObjectCreator<ITextSearchConfiguration>> GetTextSearchConfigurations(PgCatalog catalog, string schemaName)
        {
            List<DatabaseObjectCreator<ITextSearchConfiguration>> configurations = new List<DatabaseObjectCreator<ITextSearchConfiguration>>();
            var schemasToIgnore = new List<string> { "pg_catalog", "information_schema" };
            // Only when a schema is named on both sides are configurations filtered by the name of
            // their namespace.
            var pgConfigs = CompareAllSchemas ? catalog.PgTsConfigs : catalog.PgTsConfigs.Where(t => catalog.PgNamespaces[t.Value.CfgNamespace].NspName == schemaName);

            foreach (var pgTsConfig in pgConfigs)
            {
                // System schemas are skipped even when named explicitly. For example, a schemaName
                // of "pg_catalog" yields an empty list.
                if (!schemasToIgnore.Contains(catalog.PgNamespaces[pgTsConfig.Value.CfgNamespace].NspName))
                {
                    // TextSearchConfigurationFactory runs only when CreateObject is called, while
                    // the name and schema are set now.
                    configurations.Add(new DatabaseObjectCreator<ITextSearchConfiguration>(() => TextSearchConfigurationFactory.Create(catalog, pgTsConfig.Value))
                    {
                        Name = pgTsConfig.Value.CfgName,
                        SchemaName = catalog.PgNamespaces[pgTsConfig.Value.CfgNamespace].NspName
                    });
                }
            }

            return configurations;
        }
    }
}

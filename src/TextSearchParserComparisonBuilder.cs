/*
 * Gathers the user-defined text search parsers of two catalogs and compares them with a generic
 * comparer for text search parsers. The constructor fixes the schema mode, and Build lists each
 * side through GetTextSearchParsers using its own schema name before passing both lists to the
 * comparer. Every entry holds its name and schema immediately. The parser object itself is made by
 * TextSearchParserFactory only when the comparer calls the entry's delegate.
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
    public class TextSearchParserComparisonBuilder : IFullComparisonBuilder
    {
        public TextSearchParserComparisonBuilder(PgCatalog x, PgCatalog y, string xSchema = "", string ySchema = "")
        {
            X = x;
            Y = y;
            XSchema = xSchema;
            YSchema = ySchema;
            // A blank or whitespace schema on either side switches both sides to all schemas;
            // "public" paired with "sales" filters each side by its own name.
            CompareAllSchemas = string.IsNullOrWhiteSpace(xSchema) || string.IsNullOrWhiteSpace(ySchema);
        }

        public string Description { get { return "text search parsers"; } }

        private PgCatalog X { get; }
        public string XSchema { get; }
        public string YSchema { get; }
        public bool CompareAllSchemas { get; }
        private PgCatalog Y { get; }

        public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison, Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
        {
            // The left list is filtered by XSchema and the right one by YSchema, so parsers in
            // differently named schemas can still be paired.
            GetComparer(comparisonOptions).Compare(GetTextSearchParsers(X, XSchema), GetTextSearchParsers(Y, YSchema), progressReporter, saveComparison, CompareAllSchemas, shouldCancel);
        }

        private Comparer<ITextSearchParser> GetComparer(ComparisonOptions comparisonOptions)
        {
            var textSearchParserComparisonPreparer 
                        = new ComparisonPreparer<ITextSearchParser>(comparisonOptions);

            return new Comparer<ITextSearchParser>(ComparisonObjectType.TextSearchParser
                , textSearchParserComparisonPreparer);
        }

        private List<DatabaseObjectCreator<ITextSearchParser>> GetTextSearchParsers(PgCatalog catalog, string schemaName)
        {
            var textSearchParserDatabaseObjectCreators = new List<DatabaseObjectCreator<ITextSearchParser>>();

            IEnumerable<KeyValuePair<Oid, PgTsParser>> filteredTextSearchParsers;
            // Only schema mode narrows the parsers here; the system-schema exclusion below applies
            // in either mode.
            if (!CompareAllSchemas)
                filteredTextSearchParsers = catalog.PgTsParsers.Where(t => catalog.PgNamespaces[t.Value.PrsNamespace].NspName == schemaName);
            else
                filteredTextSearchParsers = catalog.PgTsParsers;

            // Parsers in pg_catalog or information_schema are never listed, even when one of them
            // is the requested schema.
            var schemasToIgnore = new List<string> { "pg_catalog", "information_schema" };
            foreach (var pgTsParser in filteredTextSearchParsers)
            {
                if (schemasToIgnore.Contains(catalog.PgNamespaces[pgTsParser.Value.PrsNamespace].NspName))
                {
                    continue;
                }

                // The lambda postpones building the parser until the comparer asks for it; the
                // name and schema set here are what entries are matched on.
                textSearchParserDatabaseObjectCreators.Add(new DatabaseObjectCreator<ITextSearchParser>(
                    () => TextSearchParserFactory.Create(catalog, pgTsParser.Value))
                {
                    Name = pgTsParser.Value.PrsName,
                    SchemaName = catalog.PgNamespaces[pgTsParser.Value.PrsNamespace].NspName,
                });
            }
            
            return textSearchParserDatabaseObjectCreators;
        }
    }
}

/*
 * Collects the user-defined text search dictionaries of two catalogs and hands them to a generic
 * comparer for text search dictionaries. The constructor decides once whether schema filtering
 * applies. Build then calls GetTextSearchDictionaries for each side with that side's schema and
 * passes both lists to the comparer that GetComparer builds. Each list entry carries only a name
 * and a schema up front. The full dictionary object is made by TextSearchDictionaryFactory only
 * when the comparer invokes that entry's delegate.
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
    public class TextSearchDictionaryComparisonBuilder : IFullComparisonBuilder
    {
        public TextSearchDictionaryComparisonBuilder(PgCatalog x, PgCatalog y, string xSchema = "", string ySchema = "")
        {
            X = x;
            Y = y;
            XSchema = xSchema;
            YSchema = ySchema;
            // Filtering needs both schema names: if either one is blank or whitespace, both sides
            // are compared across all schemas. For example, xSchema "public" with ySchema "" gives
            // true, so XSchema then filters nothing.
            CompareAllSchemas = string.IsNullOrWhiteSpace(xSchema) || string.IsNullOrWhiteSpace(ySchema);
        }

        public string Description { get { return "text search dictionaries"; } }

        private PgCatalog X { get; }
        private PgCatalog Y { get; }
        public string XSchema { get; }
        public string YSchema { get; }
        public bool CompareAllSchemas { get; }

        public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison, Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
        {
            // The one CompareAllSchemas flag filters both lists and is also handed to the
            // comparer, so the two sides are always treated alike.
            GetComparer(comparisonOptions).Compare(GetTextSearchDictionaries(X, XSchema), GetTextSearchDictionaries(Y, YSchema), progressReporter, saveComparison, CompareAllSchemas, shouldCancel);
        }

        private Comparer<ITextSearchDictionary> GetComparer(ComparisonOptions comparisonOptions)
        {
            var textSearchDictionaryComparisonPreparer 
                        = new ComparisonPreparer<ITextSearchDictionary>(comparisonOptions);

            return new Comparer<ITextSearchDictionary>(ComparisonObjectType.TextSearchDictionary
                , textSearchDictionaryComparisonPreparer);
        }

        private List<DatabaseObjectCreator<ITextSearchDictionary>> GetTextSearchDictionaries(PgCatalog catalog, string schemaName)
        {
            var textSearchDictionaryDatabaseObjectCreators = new List<DatabaseObjectCreator<ITextSearchDictionary>>();

            IEnumerable<KeyValuePair<Oid, PgTsDict>> filteredTextSearchDictionaries;
            // Where is deferred, so the namespace name is looked up for each dictionary only when
            // the foreach below enumerates it.
            if (!CompareAllSchemas)
                filteredTextSearchDictionaries = catalog.PgTsDictionaries.Where(t => catalog.PgNamespaces[t.Value.DictNamespace].NspName == schemaName);
            else
                filteredTextSearchDictionaries = catalog.PgTsDictionaries;

            // System schemas are skipped in both modes, so a schemaName of pg_catalog or
            // information_schema yields an empty list.
            var schemasToIgnore = new List<string> { "pg_catalog", "information_schema" };
            foreach (var pgTsDictionary in filteredTextSearchDictionaries)
            {
                if (schemasToIgnore.Contains(catalog.PgNamespaces[pgTsDictionary.Value.DictNamespace].NspName))
                {
                    continue;
                }

                // Name and SchemaName are set now so the comparer can pair entries across
                // catalogs; the factory call inside the lambda runs only when the object itself is
                // needed.
                textSearchDictionaryDatabaseObjectCreators.Add(new DatabaseObjectCreator<ITextSearchDictionary>(
                    () => TextSearchDictionaryFactory.Create(catalog, pgTsDictionary.Value))
                {
                    Name = pgTsDictionary.Value.DictName,
                    SchemaName = catalog.PgNamespaces[pgTsDictionary.Value.DictNamespace].NspName,
                });
            }
            
            return textSearchDictionaryDatabaseObjectCreators;
        }
    }
}

/*
 * Lists the user-defined text search templates of two catalogs and hands them to a generic
 * comparer for text search templates. Build calls GetTextSearchTemplates once per catalog with
 * that catalog's schema name and uses the schema mode fixed in the constructor for both the
 * filtering and the comparer call. Entries carry a name and schema at once. Each template object
 * is created by TextSearchTemplateFactory only when the comparer runs the entry's delegate.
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
    public class TextSearchTemplateComparisonBuilder : IFullComparisonBuilder
    {
        public TextSearchTemplateComparisonBuilder(PgCatalog x, PgCatalog y, string xSchema = "", string ySchema = "")
        {
            X = x;
            Y = y;
            XSchema = xSchema;
            YSchema = ySchema;
            // Both schema names must be non-blank to filter; "" on either side means every schema
            // is compared on both sides.
            CompareAllSchemas = string.IsNullOrWhiteSpace(xSchema) || string.IsNullOrWhiteSpace(ySchema);
        }

        public string Description { get { return "text search templates"; } }

        private PgCatalog X { get; }
        private PgCatalog Y { get; }
        public string XSchema { get; }
        public string YSchema { get; }
        public bool CompareAllSchemas { get; }

        public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison, Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
        {
            // Both lists are built before Compare runs, but no template object is created at this
            // point.
            GetComparer(comparisonOptions).Compare(GetTextSearchTemplates(X, XSchema), GetTextSearchTemplates(Y, YSchema), progressReporter, saveComparison, CompareAllSchemas, shouldCancel);
        }

        private Comparer<ITextSearchTemplate> GetComparer(ComparisonOptions comparisonOptions)
        {
            var textSearchTemplateComparisonPreparer 
                        = new ComparisonPreparer<ITextSearchTemplate>(comparisonOptions);

            return new Comparer<ITextSearchTemplate>(ComparisonObjectType.TextSearchTemplate
                , textSearchTemplateComparisonPreparer);
        }

        private List<DatabaseObjectCreator<ITextSearchTemplate>> GetTextSearchTemplates(PgCatalog catalog, string schemaName)
        {
            var textSearchTemplateDatabaseObjectCreators = new List<DatabaseObjectCreator<ITextSearchTemplate>>();

            IEnumerable<KeyValuePair<Oid, PgTsTemplate>> filteredTextSearchTemplates;
            // In schema mode, a template is kept only if its namespace name equals schemaName
            // exactly.
            if (!CompareAllSchemas)
                filteredTextSearchTemplates = catalog.PgTsTemplates.Where(t => catalog.PgNamespaces[t.Value.TmplNamespace].NspName == schemaName);
            else
                filteredTextSearchTemplates = catalog.PgTsTemplates;

            // The system schemas are excluded after the schema filter, so templates from
            // pg_catalog and information_schema never take part in the comparison.
            var schemasToIgnore = new List<string> { "pg_catalog", "information_schema" };
            foreach (var pgTsTemplate in filteredTextSearchTemplates)
            {
                if (schemasToIgnore.Contains(catalog.PgNamespaces[pgTsTemplate.Value.TmplNamespace].NspName))
                {
                    continue;
                }

                // Only Name and SchemaName are filled in now; TextSearchTemplateFactory.Create
                // runs later through the lambda, with the catalog this list was built from.
                textSearchTemplateDatabaseObjectCreators.Add(new DatabaseObjectCreator<ITextSearchTemplate>(
                    () => TextSearchTemplateFactory.Create(catalog, pgTsTemplate.Value))
                {
                    Name = pgTsTemplate.Value.TmplName,
                    SchemaName = catalog.PgNamespaces[pgTsTemplate.Value.TmplNamespace].NspName,
                });
            }
            
            return textSearchTemplateDatabaseObjectCreators;
        }
    }
}

/*
 * Compares the PostgreSQL conversions of two catalogs. Build collects, for each side, a list of
 * creators from GetConversions and passes both lists, with the callbacks and the schema mode, to a
 * comparer that has no sub-comparisons. Each creator carries its name and schema up front and
 * calls ConversionFactory only when the comparer invokes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using ConversionFactory = DatabaseObjects.Postgres.ConversionFactory;
using IConversion = DatabaseObjects.IConversion;

namespace Comparing.ComparableDatabaseObjects.Postgres
{
    public class ConversionComparisonBuilder : IFullComparisonBuilder
    {
        public ConversionComparisonBuilder(Catalogs.PgCatalog x, Catalogs.PgCatalog y, string xSchema = "",
            string ySchema = "")
        {
            X = x;
            Y = y;
            XSchema = xSchema;
            YSchema = ySchema;
            // If either schema is blank, both sides are read in full. For example, xSchema
            // "public" with ySchema "" gives true, so "public" is ignored for X as well.
            CompareAllSchemas = string.IsNullOrWhiteSpace(xSchema) || string.IsNullOrWhiteSpace(ySchema);
        }

        private Catalogs.PgCatalog X { get; }
        private Catalogs.PgCatalog Y { get; }
        public string XSchema { get; }
        public string YSchema { get; }
        public bool CompareAllSchemas { get; }
        public string Description => "conversions";


        public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison,
            Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
        {
            GetConversionComparer(comparisonOptions).Compare(GetConversions(X, XSchema),
                GetConversions(Y, YSchema), progressReporter, saveComparison, CompareAllSchemas, shouldCancel);
        }

        private Comparer<IConversion> GetConversionComparer(ComparisonOptions comparisonOptions)
        {
            // The empty preparer array means conversions are compared as whole objects, with no
            // nested items.
            return new Comparer<IConversion>(ComparisonObjectType.Conversion,
                new ComparisonPreparer<IConversion>(comparisonOptions, Array.Empty<IComparisonPreparer<IConversion>>()));
        }

        private List<DatabaseObjectCreator<IConversion>> GetConversions(Catalogs.PgCatalog catalog, string schemaName)
        {
            var comparableObjectCreators = new List<DatabaseObjectCreator<IConversion>>();
            IEnumerable<KeyValuePair<Catalogs.Oid, Catalogs.PgConversion>> conversions;

            if (CompareAllSchemas)
            {
                conversions = catalog.PgConversions;
            }
            else
            {
                // This filter is lazy and runs during the foreach below. It resolves each
                // conversion's namespace oid through PgNamespaces and compares that namespace's
                // name with schemaName.
                conversions = catalog
                    .PgConversions
                    .Where(c => catalog.PgNamespaces[c.Value.ConNamespace].NspName == schemaName);
            }

            // pg_catalog is excluded in both modes. Asking for schemaName "pg_catalog" therefore
            // yields an empty list.
            foreach (var pgConversion in conversions
                .Where(c => catalog.PgNamespaces[c.Value.ConNamespace].NspName !=
                            "pg_catalog"))
            {
                // The lambda captures catalog and this conversion, so the factory runs later,
                // against the same catalog. Name and SchemaName are available without building the
                // object.
                comparableObjectCreators.Add(new DatabaseObjectCreator<IConversion>(() =>
                    ConversionFactory.Create(catalog, pgConversion.Value))
                {
                    Name = pgConversion.Value.ConName,
                    SchemaName = catalog.PgNamespaces[pgConversion.Value.ConNamespace].NspName
                });
            }

            return comparableObjectCreators;
        }
    }
}

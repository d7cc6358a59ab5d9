/*
 * Compares the operator families of two PostgreSQL catalogs. Build creates a Comparer whose
 * preparer has no sub-preparers and passes it lazy creators for each family outside pg_catalog
 * that no extension owns. Unlike operators, a family's schema name is resolved through
 * PgNamespaces from its namespace oid.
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
    public class OperatorFamilyComparisonBuilder : IFullComparisonBuilder
    {
        public OperatorFamilyComparisonBuilder(PgCatalog x, PgCatalog y, string xSchema = "", string ySchema = "")
        {
            this.X = x;
            this.Y = y;
            XSchema = xSchema;
            YSchema = ySchema;
            // A blank schema on either side turns the schema filter off for both catalogs.
            CompareAllSchemas = string.IsNullOrWhiteSpace(xSchema) || string.IsNullOrWhiteSpace(ySchema);
        }
        public string Description { get { return "operator families"; } }
        PgCatalog X { get; }
        PgCatalog Y { get; }
        public string XSchema { get; }
        public string YSchema { get; }
        public bool CompareAllSchemas { get; }
        public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison,
            Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
        {
            this.GetComparer(comparisonOptions).Compare(
                this.GetOperatorFamilies(X, XSchema),
                this.GetOperatorFamilies(Y, YSchema),
                progressReporter: progressReporter,
                saveComparison: saveComparison,
                compareAllSchemas: CompareAllSchemas,
                shouldCancel: shouldCancel);
        }

        private Comparer<IOperatorFamily> GetComparer(ComparisonOptions comparisonOptions)
        {
            // Only the options are passed, so families are prepared without any sub-comparison.
            return new Comparer<IOperatorFamily>(
                ComparisonObjectType.OperatorFamily,
                new ComparisonPreparer<IOperatorFamily>(
                    comparisonOptions));
        }

        private List<DatabaseObjectCreator<IOperatorFamily>> GetOperatorFamilies(PgCatalog catalog, string schemaName)
        {
            var creators = new List<DatabaseObjectCreator<IOperatorFamily>>();

            IEnumerable<KeyValuePair<Oid, PgOpFamily>> operFamilies;
            if (!CompareAllSchemas)
            {
                // The filter is lazy, so each family's namespace is looked up only when the loop
                // below enumerates it.
                operFamilies = catalog.PgOpFamilies.Where(o =>
                    catalog.PgNamespaces[o.Value.OpfNamespace].NspName == schemaName);
            }
            else
            {
                operFamilies = catalog.PgOpFamilies;
            }

            // pg_depend rows with pg_extension as the referenced class and pg_opfamily as the
            // dependent class identify families owned by an extension; First throws if either
            // catalog table is missing from PgClasses.
            var pgExtensionCatalogOid = catalog.PgClasses.First(c => c.Value.RelName == "pg_extension").Key;
            var pgOperFamilyOid = catalog.PgClasses.First(c => c.Value.RelName == "pg_opfamily").Key;
            // Without ToList, this query is re-run over PgDepends for every family that Any tests.
            var pgOperatorFamilyDependents = catalog.PgDepends.Where(d =>
                d.RefClassId == pgExtensionCatalogOid && d.ClassId == pgOperFamilyOid);

            // The namespace name is resolved here for the filter and again for SchemaName; a
            // family in pg_catalog or owned by an extension gets no creator.
            foreach (var pgOpFamily in operFamilies.Where(p => catalog.PgNamespaces[p.Value.OpfNamespace].NspName != "pg_catalog"))
            {
                if (!pgOperatorFamilyDependents.Any(e => e.ObjId == pgOpFamily.Value.Oid))
                {
                    // OperatorFamilyFactory.Create runs only when the creator is invoked; Name and
                    // SchemaName are set right away.
                    creators.Add(new DatabaseObjectCreator<IOperatorFamily>(() =>
                        OperatorFamilyFactory.Create(catalog, pgOpFamily.Value))
                    {
                        Name = pgOpFamily.Value.OpfName,
                        SchemaName = catalog.PgNamespaces[pgOpFamily.Value.OpfNamespace].NspName
                    });
                }
            }
            return creators;
        }
    }
}

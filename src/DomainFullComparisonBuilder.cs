/*
 * Compares domain types between two catalogs. Build gets creators for each side from GetDomains,
 * filtered to one schema per side unless either schema is blank. It compares them with a comparer
 * that adds ACL and privilege sub-comparisons unless privileges are ignored. Domains in
 * information_schema are always left out, and each creator calls DomainFactory only when invoked.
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
    public class DomainFullComparisonBuilder : IFullComparisonBuilder
    {
        public DomainFullComparisonBuilder(PgCatalog x, PgCatalog y, string xSchema = "", string ySchema = "")
        {
            X = x;
            Y = y;
            XSchema = xSchema;
            YSchema = ySchema;
            // True when either schema name is blank, for example "sales" and " ". Both catalogs
            // are then read across all schemas.
            CompareAllSchemas = string.IsNullOrWhiteSpace(xSchema) || string.IsNullOrWhiteSpace(ySchema);
        }

        private PgCatalog X { get; }
        private PgCatalog Y { get; }
        public string XSchema { get; }
        public string YSchema { get; }
        public bool CompareAllSchemas { get; }
        public string Description => "domains";

        /// <inheritdoc />
        public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison,
            Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
        {
            GetComparer(comparisonOptions).Compare(GetDomains(X, XSchema),
                GetDomains(Y, YSchema), progressReporter, saveComparison, CompareAllSchemas, shouldCancel);
        }

        private Comparer<IDomain> GetComparer(ComparisonOptions comparisonOptions)
        {
            var subComparisonPreparers = new List<IComparisonPreparer<IDomain>>();
            if (!comparisonOptions.IgnorePrivileges)
            {
                // An ACL-item preparer that holds a privilege preparer, so differences are
                // reported per ACL entry and then per privilege.
                subComparisonPreparers.Add(new SubComparisonPreparer<IDomain, ObjectAcl>(
                    ComparisonObjectType.AclItem, comparisonOptions,
                    new SubComparisonPreparer<ObjectAcl, Privilege>(
                        ComparisonObjectType.Privilege
                    )));
            }

            return new Comparer<IDomain>(ComparisonObjectType.Domain,
                new ComparisonPreparer<IDomain>(comparisonOptions, subComparisonPreparers.ToArray()));
        }

        private List<DatabaseObjectCreator<IDomain>> GetDomains(PgCatalog catalog, string schemaName)
        {
            var comparableObjectCreators = new List<DatabaseObjectCreator<IDomain>>();
            // The information_schema namespace must exist in the catalog. First throws
            // InvalidOperationException if no namespace has that name.
            var informationSchemaOid = catalog.PgNamespaces.First(n => n.Value.NspName == "information_schema").Value.Oid;
            IEnumerable<KeyValuePair<Oid, PgType>> types;

            if (CompareAllSchemas)
            {
                types = catalog.PgTypes;
            }
            else
            {
                // The schema filter matches by namespace name, looked up from each type's
                // namespace oid. Building the list is deferred until the foreach.
                types = catalog.PgTypes
                    .Where(t => catalog.PgNamespaces[t.Value.TypNamespace].NspName == schemaName);
            }

            // From PgTypes, only domains are kept, and information_schema is excluded by oid in
            // both modes. pg_catalog is not filtered here.
            foreach (var pgDomain in types.Where(t =>
                t.Value.TypeType == TypeType.Domain && t.Value.TypNamespace != informationSchemaOid))
            {
                // Name and schema come from the type row now, while building the domain waits
                // until the comparer calls the lambda.
                comparableObjectCreators.Add(new DatabaseObjectCreator<IDomain>(() =>
                    DomainFactory.CreateDomain(catalog, pgDomain.Value))
                {
                    SchemaName = catalog.PgNamespaces[pgDomain.Value.TypNamespace].NspName,
                    Name = pgDomain.Value.TypName,
                });
            }

            return comparableObjectCreators;
        }
    }
}

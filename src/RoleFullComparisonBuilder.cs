/*
 * Compares roles between two PostgreSQL catalogs. Build pairs a role Comparer with one lazily
 * created entry per role in each catalog, keyed by role name with an empty schema name. Role
 * membership is always compared as a nested sub-comparison, whatever the options say about
 * privileges.
 */
using System;
using System.Collections.Generic;
using Catalogs;
using Comparison;
using Comparison.Comparers;
using DatabaseObjects.Postgres;
using Cluster = Comparison.Comparers.Cluster;

namespace Comparing.ComparableDatabaseObjects.Postgres
{
    public class RoleFullComparisonBuilder : IFullComparisonBuilder
    {
        public RoleFullComparisonBuilder(PgCatalog x, PgCatalog y)
        {
            X = x;
            Y = y;
        }

        public string Description => "roles";
        PgCatalog X { get; }
        PgCatalog Y { get; }

        public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison,
            Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
        {
            var roleComparer = GetComparer(comparisonOptions);
            // True is passed because roles sit outside any schema and take no schema filter.
            roleComparer.Compare(GetRoles(X), GetRoles(Y), progressReporter, saveComparison, true, shouldCancel);
        }

        Comparer<DatabaseObjects.IRole> GetComparer(ComparisonOptions comparisonOptions)
        {
            return new Comparer<DatabaseObjects.IRole>(Cluster.ComparisonObjectType.Role,
                new ComparisonPreparer<DatabaseObjects.IRole>(comparisonOptions,
                            new SubComparisonPreparer<DatabaseObjects.IRole, DatabaseObjects.RoleMember>(Cluster.ComparisonObjectType.RoleMember, comparisonOptions)
                            ));
        }

        List<DatabaseObjectCreator<DatabaseObjects.IRole>> GetRoles(PgCatalog catalog)
        {
            var result = new List<DatabaseObjectCreator<DatabaseObjects.IRole>>();
            // A single factory instance is shared by all the deferred creators in this list.
            var roleFactory = new RoleFactory();
            foreach (var pgRole in catalog.PgRoles)
            {
                // CreateRole runs only when the comparer invokes the delegate. Until then only
                // RolName is read, and it serves as the match key.
                result.Add(new DatabaseObjectCreator<DatabaseObjects.IRole>(() => roleFactory.CreateRole(catalog, pgRole.Value))
                {
                    SchemaName = string.Empty,
                    Name = pgRole.Value.RolName
                });
            }

            return result;
        }
    }
}

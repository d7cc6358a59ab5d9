/*
 * Compares the user mappings of two catalogs; these belong to no schema. Build always tells the
 * comparer to compare across all schemas. GetUserMappings turns every mapping in a catalog into a
 * lazily built entry, with no filtering.
 */
using System;
using System.Collections.Generic;
using Catalogs;
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace Comparing.ComparableDatabaseObjects.Postgres
{
    public class UserMappingComparisonBuilder : IFullComparisonBuilder
    {
        public UserMappingComparisonBuilder(PgCatalog x, PgCatalog y)
        {
            X = x;
            Y = y;
        }

        public string Description { get { return "user mappings"; } }

        private PgCatalog X { get; }
        private PgCatalog Y { get; }

        public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison, Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
        {
            // The literal true takes the place of a CompareAllSchemas flag, because this builder
            // is given no schema names.
            GetComparer(comparisonOptions).Compare(GetUserMappings(X), GetUserMappings(Y), progressReporter, saveComparison, true, shouldCancel);
        }

        private Comparer<IUserMapping> GetComparer(ComparisonOptions comparisonOptions)
        {
            var userMappingComparisonPreparer 
                        = new ComparisonPreparer<IUserMapping>(comparisonOptions);

            return new Comparer<IUserMapping>(ComparisonObjectType.UserMapping, userMappingComparisonPreparer);
        }

        private List<DatabaseObjectCreator<IUserMapping>> GetUserMappings(PgCatalog catalog)
        {
            var userMappingDatabaseObjectCreators = new List<DatabaseObjectCreator<IUserMapping>>();

            // Every mapping is listed; there is no schema filter and no list of ignored schemas.
            foreach (var pgUserMapping in catalog.PgUserMappings)
            {
                // Entries are keyed by user and server, so user u1 on server s1 becomes u1@s1.
                // SchemaName is empty for every entry, and the mapping object is built only when
                // the lambda runs.
                userMappingDatabaseObjectCreators.Add(new DatabaseObjectCreator<IUserMapping>(
                    () => UserMappingFactory.Create(pgUserMapping.Value))
                {
                    Name = pgUserMapping.Value.UseName + "@" + pgUserMapping.Value.SrvName,
                    SchemaName = String.Empty
                });
            }
            
            return userMappingDatabaseObjectCreators;
        }
    }
}

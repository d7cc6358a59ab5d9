/*
 * Compares publications between two PostgreSQL catalogs. Build creates a publication Comparer that
 * has no nested preparers. It feeds the Comparer one lazily created entry per publication in each
 * catalog, matched by publication name under an empty schema name.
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
    public class PublicationComparisonBuilder : IFullComparisonBuilder
    {
        public PublicationComparisonBuilder(PgCatalog x, PgCatalog y)
        {
            X = x;
            Y = y;
        }

        public string Description => "publications";
        PgCatalog X { get; }
        PgCatalog Y { get; }

        public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison,
            Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
        {
            var publicationComparer = GetComparer(comparisonOptions);
            // True fills the same argument that the procedure builder fills with
            // CompareAllSchemas. Publications take no schema filter.
            publicationComparer.Compare(GetPublications(X), GetPublications(Y), progressReporter, saveComparison, true,
                shouldCancel);
        }

        Comparer<DatabaseObjects.IPublication> GetComparer(ComparisonOptions comparisonOptions)
        {
            // The preparer array is empty, so no ACL, member or other sub-comparisons are attached
            // to publications.
            return new Comparer<DatabaseObjects.IPublication>(Cluster.ComparisonObjectType.Publication,
                new ComparisonPreparer<DatabaseObjects.IPublication>(comparisonOptions,
                    Array.Empty<IComparisonPreparer<DatabaseObjects.IPublication>>()));
        }


        List<DatabaseObjectCreator<DatabaseObjects.IPublication>> GetPublications(PgCatalog catalog)
        {
            var result = new List<DatabaseObjectCreator<DatabaseObjects.IPublication>>();

            foreach (var pgPublication in catalog.PgPublications)
            {
                // The static factory runs only when the comparer calls the delegate. The empty
                // SchemaName means matching depends on the publication name alone.
                result.Add(new DatabaseObjectCreator<DatabaseObjects.IPublication>(() =>
                        PublicationFactory.Create(catalog, pgPublication.Value))
                    {Name = pgPublication.Value.PubName, SchemaName = string.Empty});
            }

            return result;
        }
    }
}

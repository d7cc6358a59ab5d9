/*
 * Supplies the subscription part of a comparison between two PostgreSQL catalogs. Build turns
 * every pg_subscription entry of each catalog into a lazily built creator. It then compares the
 * two lists with a comparer that has no sub-comparisons.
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
    public class SubscriptionComparisonBuilder : IFullComparisonBuilder
    {
        public SubscriptionComparisonBuilder(PgCatalog x, PgCatalog y)
        {
            X = x;
            Y = y;
        }

        public string Description => "subscriptions";

        private PgCatalog X { get; }

        private PgCatalog Y { get; }

        public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison, Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
        {
            // True is passed as the compare-all-schemas flag because subscriptions are not
            // filtered by schema here, and this builder takes no schema arguments.
            GetComparer(comparisonOptions).Compare(
                GetSubscriptions(X),
                GetSubscriptions(Y),
                progressReporter, saveComparison, true, shouldCancel);
        }

        private Comparer<ISubscription> GetComparer(ComparisonOptions comparisonOptions)
        {
            return new Comparer<ISubscription>(
                ComparisonObjectType.Subscription,
                new ComparisonPreparer<ISubscription>(comparisonOptions));
        }

        private List<DatabaseObjectCreator<ISubscription>> GetSubscriptions(PgCatalog catalog)
        {
            var subscriptionsDatabaseObjects = new List<DatabaseObjectCreator<ISubscription>>();
            foreach (var pgSubscription in catalog.PgSubscriptions)
            {
                // Subscriptions belong to no schema, so every entry gets an empty SchemaName and
                // is told apart by SubName alone.
                subscriptionsDatabaseObjects.Add(new DatabaseObjectCreator<ISubscription>(()
                    => SubscriptionFactory.Create(catalog, pgSubscription.Value))
                {
                    Name = pgSubscription.Value.SubName, SchemaName = string.Empty
                });
            }

            return subscriptionsDatabaseObjects;
        }
    }
}

/*
 * Compares event triggers between two catalogs. Event triggers have no schema, so every trigger of
 * each catalog is wrapped in a creator with an empty schema name. Compare always receives true for
 * all-schema mode. The comparer has no sub-comparisons, and each creator calls EventTriggerFactory
 * only when the comparer invokes it.
 */
using System;
using System.Collections.Generic;
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using Catalogs;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace Comparing.ComparableDatabaseObjects.Postgres
{
    public class EventTriggerComparisonBuilder : IFullComparisonBuilder
    {
        public EventTriggerComparisonBuilder(PgCatalog x, PgCatalog y)
        {
            X = x;
            Y = y;
        }

        private PgCatalog X { get; }
        private PgCatalog Y { get; }
        public string Description => "event triggers";

        /// <inheritdoc />
        public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison,
            Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
        {
            // The literal true stands in for CompareAllSchemas, since triggers have no schema name
            // to filter or match on.
            GetComparer(comparisonOptions).Compare(GetEventTriggers(X),
                GetEventTriggers(Y), progressReporter, saveComparison, true, shouldCancel);
        }

        private Comparer<IEventTrigger> GetComparer(ComparisonOptions comparisonOptions)
        {
            return new Comparer<IEventTrigger>(ComparisonObjectType.EventTrigger,
                new ComparisonPreparer<IEventTrigger>(comparisonOptions,
                    Array.Empty<IComparisonPreparer<IEventTrigger>>()));
        }

        private List<DatabaseObjectCreator<IEventTrigger>> GetEventTriggers(PgCatalog catalog)
        {
            var comparableObjectCreators = new List<DatabaseObjectCreator<IEventTrigger>>();

            // PgEventTriggers is enumerated as plain trigger rows, not as oid-keyed pairs like the
            // other catalog collections.
            foreach (var pgEventTrigger in catalog.PgEventTriggers)
            {
                // SchemaName is empty for every trigger, so matching between the two sides can
                // rely on EvtName alone.
                comparableObjectCreators.Add(new DatabaseObjectCreator<IEventTrigger>(() =>
                    EventTriggerFactory.Create(catalog, pgEventTrigger))
                {
                    Name = pgEventTrigger.EvtName,
                    SchemaName = string.Empty
                });
            }

            return comparableObjectCreators;
        }
    }
}

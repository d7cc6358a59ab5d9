/*
 * Gathers the non-internal triggers of two catalogs and compares them with a trigger comparer that
 * also compares each trigger's events as sub-objects. Build makes that comparer through
 * GetComparer, builds one list per side with GetTriggers, and passes on the CompareAllSchemas flag
 * fixed in the constructor. A trigger's schema comes from its own RelationNspName. No system
 * schemas are excluded here.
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
    public class TriggerFullComparisonBuilder : IFullComparisonBuilder
    {
        public TriggerFullComparisonBuilder(PgCatalog x, PgCatalog y, string xSchema = "", string ySchema = "")
        {
            X = x;
            Y = y;
            XSchema = xSchema;
            YSchema = ySchema;
            // If either schema name is blank or whitespace, both sides take triggers from all
            // schemas.
            CompareAllSchemas = string.IsNullOrWhiteSpace(xSchema) || string.IsNullOrWhiteSpace(ySchema);
        }

        public string Description { get { return "triggers"; } }

        private PgCatalog X { get; }
        private PgCatalog Y { get; }
        public string XSchema { get; }
        public string YSchema { get; }
        public bool CompareAllSchemas { get; }

        public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison, Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
        {
            GetComparer(comparisonOptions).Compare(GetTriggers(X, XSchema), GetTriggers(Y, YSchema), progressReporter, saveComparison, CompareAllSchemas, shouldCancel);
        }

        private Comparer<ITrigger> GetComparer(ComparisonOptions comparisonOptions)
        {
            // The event sub-preparer is passed into the trigger preparer, so events are compared
            // as part of each trigger rather than as separate top-level objects.
            var triggerEventComparisonPreparer
                        = new SubComparisonPreparer<ITrigger, ITriggerEvent>(ComparisonObjectType.TriggerEvent,
                            comparisonOptions);
            

            var triggerComparisonPreparer 
                        = new ComparisonPreparer<ITrigger>(comparisonOptions, triggerEventComparisonPreparer);

            return new Comparer<ITrigger>(ComparisonObjectType.Trigger
                , triggerComparisonPreparer);
        }

        private List<DatabaseObjectCreator<ITrigger>> GetTriggers(PgCatalog catalog, string schemaName)
        {
            var objectCreators = new List<DatabaseObjectCreator<ITrigger>>();
            // A single factory instance is shared by every creator in this list.
            var triggerFactory = new TriggerFactory();

            IEnumerable<KeyValuePair<Oid, PgTrigger>> filteredTriggers;

            // Internal triggers are dropped in both branches; the schema test applies only when
            // filtering by schema.
            if (CompareAllSchemas)
                filteredTriggers = catalog.PgTriggers.Where(t => !t.Value.TgIsInternal);
            else
                filteredTriggers = catalog.PgTriggers.Where(t => !t.Value.TgIsInternal && t.Value.RelationNspName == schemaName);
            

            foreach (var pgTrigger in filteredTriggers)
            {
                objectCreators.Add(new DatabaseObjectCreator<ITrigger>(() => triggerFactory.CreateTrigger(pgTrigger.Value))
                {
                    Name = pgTrigger.Value.TgName + "." + pgTrigger.Value.RelationName,
                    SchemaName = pgTrigger.Value.RelationNspName
                });
            }
            
            return objectCreators;
        }
    }
}

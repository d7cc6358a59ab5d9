/*
 * Compares aggregates between two catalogs, either across all schemas or limited to one named
 * schema on each side. The constructor works out the mode once. Build then makes a plain aggregate
 * comparer, collects the X and Y lists through GetAggregates and passes the mode on to Compare
 * with the callbacks. Each list entry carries its name and schema up front and defers the
 * AggregateFactory call to a delegate.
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
   public class AggregateComparisonBuilder : IFullComparisonBuilder
   {
      private Comparer<IAggregate> GetComparer(ComparisonOptions comparisonOptions)
      {
         var comparisonPreparer = new ComparisonPreparer<IAggregate>(comparisonOptions);

         return new Comparer<IAggregate>(ComparisonObjectType.Aggregate, comparisonPreparer);
      }

      public AggregateComparisonBuilder(PgCatalog x, PgCatalog y, string xSchema = "", string ySchema = "")
      {
         X = x;
         Y = y;

         XSchema = xSchema;
         YSchema = ySchema;

         // Filtering needs both schema names. With xSchema set to public and ySchema left at its
         // default, the flag is true and every aggregate on both sides is compared.
         CompareAllSchemas = string.IsNullOrWhiteSpace(xSchema) || string.IsNullOrWhiteSpace(ySchema);
      }

      public string Description => "aggregates";

      private PgCatalog X { get; }

      private PgCatalog Y { get; }

      public string XSchema { get; }

      public string YSchema { get; }

      public bool CompareAllSchemas { get; }

      public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison, Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
      {
         var comparer = GetComparer(comparisonOptions);

         var xAggregates = GetAggregates(X, XSchema);
         var yAggregates = GetAggregates(Y, YSchema);

         comparer.Compare(xAggregates, yAggregates, progressReporter, saveComparison, CompareAllSchemas, shouldCancel);
      }

      private List<DatabaseObjectCreator<IAggregate>> GetAggregates(PgCatalog catalog, string schemaName)
      {
         var aggregates = new List<DatabaseObjectCreator<IAggregate>>();

         // The filter reads the flag set in the constructor, so both catalogs are collected in the
         // same mode. AggSchema must equal the schema name exactly, including case.
         var pgAggregates = !CompareAllSchemas
                    ? catalog.PgAggregates.Where(a => a.AggSchema == schemaName)
                    : catalog.PgAggregates;

         // Name and SchemaName are copied from the catalog row now, while AggregateFactory.Create
         // runs only when the creator's delegate is invoked.
         foreach (var pgAggregate in pgAggregates)
            aggregates.Add(new DatabaseObjectCreator<IAggregate>(() => AggregateFactory.Create(pgAggregate)) { Name = pgAggregate.AggName, SchemaName = pgAggregate.AggSchema });

         return aggregates;
      }
   }
}

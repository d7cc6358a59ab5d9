/*
 * Builds a list of non-system access methods from each of two catalogs, X and Y, and hands both
 * lists to an access-method Comparer. That Comparer reports progress, saves results and polls for
 * cancellation through the callbacks given to Build. Each list entry is a creator that holds the
 * access method's name and a delegate calling AccessMethodFactory, so the object itself is built
 * from its catalog row only when that delegate runs.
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
   public class AccessMethodComparisonBuilder : IFullComparisonBuilder
   {
      private Comparer<IAccessMethod> GetAccessMethodComparer(ComparisonOptions comparisonOptions)
      {
         var comparisonPreparer = new ComparisonPreparer<IAccessMethod>(comparisonOptions);

         return new Comparer<IAccessMethod>(ComparisonObjectType.AccessMethod, comparisonPreparer);
      }

      public AccessMethodComparisonBuilder(PgCatalog x, PgCatalog y)
      {
         X = x;
         Y = y;
      }

      public string Description => "access methods";

      private PgCatalog X { get; }

      private PgCatalog Y { get; }

      public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison, Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
      {
         var comparer = GetAccessMethodComparer(comparisonOptions);

         var xAccessMethods = GetAccessMethods(X);
         var yAccessMethods = GetAccessMethods(Y);

         // The literal true sits where the schema-aware builders pass CompareAllSchemas, because
         // this builder takes no schema arguments.
         comparer.Compare(xAccessMethods, yAccessMethods, progressReporter, saveComparison, true, shouldCancel);
      }

      private List<DatabaseObjectCreator<IAccessMethod>> GetAccessMethods(PgCatalog catalog)
      {
         var creators = new List<DatabaseObjectCreator<IAccessMethod>>();

         foreach (var pgAccessMethod in catalog.PgAccessMethods)
         {
            // Rows whose NspName is pg_catalog are skipped, so built-in access methods never enter
            // either list.
            if (pgAccessMethod.Value.NspName == "pg_catalog") continue;
            creators.Add(new DatabaseObjectCreator<IAccessMethod>(() => AccessMethodFactory.Create(pgAccessMethod.Value)) { Name = pgAccessMethod.Value.AmName });
         }

         return creators;
      }
   }
}

/*
 * Collects casts from each catalog and compares them as a single set with no schema split.
 * GetCasts finds the OIDs of the pg_extension and pg_cast relations in PgClasses and uses
 * PgDepends to pick out casts that depend on an extension. It drops those casts, along with casts
 * whose source and target are both base types. Each remaining cast is named from its type names
 * and built later by CastFactory, which is given the whole catalog.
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
   public class CastComparisonBuilder : IFullComparisonBuilder
   {
      private Comparer<ICast> GetCastComparer(ComparisonOptions comparisonOptions)
      {
         var comparisonPreparer = new ComparisonPreparer<ICast>(comparisonOptions);

         return new Comparer<ICast>(ComparisonObjectType.Cast, comparisonPreparer);
      }

      public CastComparisonBuilder(PgCatalog x, PgCatalog y)
      {
         X = x;
         Y = y;
      }

      public string Description => "casts";

      private PgCatalog X { get; }

      private PgCatalog Y { get; }

      public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison, Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
      {
         var comparer = GetCastComparer(comparisonOptions);

         var xCasts = GetCasts(X);
         var yCasts = GetCasts(Y);

         comparer.Compare(xCasts, yCasts, progressReporter, saveComparison, true, shouldCancel);
      }

      private List<DatabaseObjectCreator<ICast>> GetCasts(PgCatalog catalog)
      {
         var casts = new List<DatabaseObjectCreator<ICast>>();

         // First throws InvalidOperationException when PgClasses has no relation with either name,
         // so every snapshot passed in must contain both pg_extension and pg_cast.
         var pgExtensionCatalogOid = catalog.PgClasses.First(c => c.Value.RelName == "pg_extension").Key;
         var pgCastOid = catalog.PgClasses.First(c => c.Value.RelName == "pg_cast").Key;

         // Only dependencies that point at a pg_extension row and whose dependent row lives in
         // pg_cast count. The list is materialised once and then scanned for every cast.
         var extensionCasts = catalog.PgDepends.Where(d => d.RefClassId == pgExtensionCatalogOid && d.ClassId == pgCastOid).ToList();
         var pgCasts = catalog.PgCasts.Where(p =>
         {
            // Keeps a cast only if at least one side is not a base type; a cast from int4 to
            // int8, both base types, is dropped. The PgTypes indexer requires both source and
            // target types to be in the snapshot.
            return (catalog.PgTypes[p.Value.CastSource].TypeType != TypeType.Base || catalog.PgTypes[p.Value.CastTarget].TypeType != TypeType.Base) &&
                   !extensionCasts.Any(e => e.ObjId == p.Value.Oid);
         });

         // The name takes the form (source AS target) built from TypName, for example (mytype AS
         // text), and like the filter it requires both type OIDs to be in PgTypes.
         foreach (var pgCast in pgCasts)
            casts.Add(new DatabaseObjectCreator<ICast>(() => CastFactory.Create(catalog, pgCast.Value)) { Name = $"({catalog.PgTypes[pgCast.Value.CastSource].TypName} AS {catalog.PgTypes[pgCast.Value.CastTarget].TypName})" });

         return casts;
      }
   }
}

/*
 * Compares collations between two catalogs, either across all schemas or within one named schema
 * per side. GetCollations resolves each collation's namespace through PgNamespaces, both to apply
 * the schema filter and to set the creator's SchemaName. Build then hands the X and Y lists and
 * the mode to a plain collation comparer. Creation of the actual collation object waits until the
 * creator calls CollationFactory with the catalog.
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
   public class CollationComparisonBuilder : IFullComparisonBuilder
   {
      private Comparer<ICollation> GetCollationsComparer(ComparisonOptions comparisonOptions)
      {
         var comparisonPreparer = new ComparisonPreparer<ICollation>(comparisonOptions);

         return new Comparer<ICollation>(ComparisonObjectType.Collation, comparisonPreparer);
      }

      public CollationComparisonBuilder(PgCatalog x, PgCatalog y, string xSchema = "", string ySchema = "")
      {
         X = x;
         Y = y;

         XSchema = xSchema;
         YSchema = ySchema;

         // CompareAllSchemas is true as soon as either schema name is null, empty or whitespace;
         // in that case the given name on the other side is ignored.
         CompareAllSchemas = string.IsNullOrWhiteSpace(xSchema) || string.IsNullOrWhiteSpace(ySchema);
      }

      public string Description => "collations";

      private PgCatalog X { get; }

      private PgCatalog Y { get; }

      public string XSchema { get; }

      public string YSchema { get; }

      public bool CompareAllSchemas { get; }

      public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison, Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
      {
         var comparer = GetCollationsComparer(comparisonOptions);

         var xCollations = GetCollations(X, XSchema);
         var yCollations = GetCollations(Y, YSchema);

         comparer.Compare(xCollations, yCollations, progressReporter, saveComparison, CompareAllSchemas, shouldCancel);
      }

      private List<DatabaseObjectCreator<ICollation>> GetCollations(PgCatalog catalog, string schemaName)
      {
         var creators = new List<DatabaseObjectCreator<ICollation>>();

         // The PgNamespaces indexer needs every CollNamespace OID to be present, or the lookup
         // fails while the query is enumerated.
         var pgCollations = !CompareAllSchemas ? catalog.PgCollations.Where(p => catalog.PgNamespaces[p.Value.CollNamespace].NspName == schemaName) : catalog.PgCollations;

         // pg_catalog collations are removed after the schema filter and in both modes. Passing
         // pg_catalog as the schema therefore yields an empty list.
         foreach (var pgCollation in pgCollations.Where(c => catalog.PgNamespaces[c.Value.CollNamespace].NspName != "pg_catalog"))
            creators.Add(new DatabaseObjectCreator<ICollation>(() => CollationFactory.Create(catalog, pgCollation.Value))
            { Name = pgCollation.Value.CollName, SchemaName = catalog.PgNamespaces[pgCollation.Value.CollNamespace].NspName });

         return creators;
      }
   }
}

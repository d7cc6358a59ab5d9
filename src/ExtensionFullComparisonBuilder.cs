/*
 * Collects the extensions of two PostgreSQL catalogs and passes both lists to a generic comparer,
 * along with the progress, save and cancellation callbacks. Schema scope is fixed in the
 * constructor and reused for both sides. Each extension becomes a creator holding its name and
 * schema plus a lambda that builds the full object from the catalog.
 */
using Comparison;
using System;
using System.Collections.Generic;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using DatabaseObjects.Postgres;
using Catalogs;
using System.Linq;

namespace Comparing.ComparableDatabaseObjects.Postgres
{
  public class ExtensionFullComparisonBuilder : IFullComparisonBuilder
  {
    public ExtensionFullComparisonBuilder(PgCatalog x, PgCatalog y, string xSchema = "", string ySchema = "")
    {
      X = x;
      Y = y;
      XSchema = xSchema;
      YSchema = ySchema;
      // A blank schema on either side widens both sides: xSchema "public" with ySchema "" gives
      // true, and neither list is filtered.
      CompareAllSchemas = string.IsNullOrWhiteSpace(xSchema) || string.IsNullOrWhiteSpace(ySchema);
    }
    
    public string Description => "extensions";

    private PgCatalog X { get; }
    private PgCatalog Y { get; }
    public string XSchema { get; }
    public string YSchema { get; }
    public bool CompareAllSchemas { get; }

    public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison, Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
    {
      GetComparer(comparisonOptions).Compare(GetExtensions(X, XSchema), GetExtensions(Y, YSchema), progressReporter, saveComparison, CompareAllSchemas, shouldCancel);
    }

    private Comparer<IExtension> GetComparer(ComparisonOptions comparisonOptions)
    {
      // Only the options are passed, with no sub-preparers, so IgnorePrivileges plays no part in
      // building this comparer.
      return new Comparer<IExtension>(ComparisonObjectType.Extension, new ComparisonPreparer<IExtension>(comparisonOptions));
    }

    private List<DatabaseObjectCreator<IExtension>> GetExtensions(PgCatalog catalog, string schemaName)
    {
      var extensions = new List<DatabaseObjectCreator<IExtension>>();
      foreach (var pgExtension in CompareAllSchemas ? catalog.PgExtensions : catalog.PgExtensions.Where(e => catalog.PgNamespaces[e.Value.ExtNamespace].NspName == schemaName))
      {
        // Extensions in pg_catalog are dropped here even when a schema filter naming pg_catalog
        // matched them above.
        if(catalog.PgNamespaces[pgExtension.Value.ExtNamespace].NspName != "pg_catalog")
          extensions.Add(new DatabaseObjectCreator<IExtension>(() => ExtensionFactory.Create(catalog, pgExtension.Value)) { Name = pgExtension.Value.ExtName, SchemaName = catalog.PgNamespaces[pgExtension.Value.ExtNamespace].NspName });
      }
      return extensions;
    }
  }
}

/*
 * Compares the foreign data wrappers of two PostgreSQL catalogs by turning each into a deferred
 * creator and handing both lists to a generic comparer. Wrappers are not schema-scoped, so every
 * wrapper in each catalog is included. Each one's SchemaName is set to an empty string, and the
 * comparer's schema flag is passed as a constant true.
 */
using Catalogs;
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using DatabaseObjects.Postgres;
using System;
using System.Collections.Generic;

namespace Comparing.ComparableDatabaseObjects.Postgres
{
  public class ForeignDataWrapperComparisonBuilder: IFullComparisonBuilder
  {
    public ForeignDataWrapperComparisonBuilder(PgCatalog x, PgCatalog y)
    {
      X = x;
      Y = y;
    }

    public string Description => "foreign data wrappers";

    private PgCatalog X { get; }
    private PgCatalog Y { get; }

    public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison, Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
    {
      GetComparer(comparisonOptions)
        .Compare(GetForeignDataWrappers(X), GetForeignDataWrappers(Y), progressReporter, saveComparison, true, shouldCancel);
    }

    private Comparer<IForeignDataWrapper> GetComparer(ComparisonOptions comparisonOptions)
    {
      var preparers = new List<IComparisonPreparer<IForeignDataWrapper>>();
      // Access-list comparison is added only when privileges are not ignored, and each ACL item is
      // then compared further by its individual privileges.
      if (!comparisonOptions.IgnorePrivileges)
      {
        preparers.Add(new SubComparisonPreparer<IForeignDataWrapper, ObjectAcl>(ComparisonObjectType.AclItem, comparisonOptions, new SubComparisonPreparer<ObjectAcl, Privilege>(ComparisonObjectType.Privilege)));
      }
      return new Comparer<IForeignDataWrapper>(ComparisonObjectType.ForeignDataWrapper, new ComparisonPreparer<IForeignDataWrapper>(comparisonOptions, preparers.ToArray()));
    }

    private List<DatabaseObjectCreator<IForeignDataWrapper>> GetForeignDataWrappers(PgCatalog catalog)
    {
      var foreignDataWrappers = new List<DatabaseObjectCreator<IForeignDataWrapper>>();
      foreach (var pgForeignDataWrapper in catalog.PgForeignDataWrappers)
      {
        // The lambda captures the catalog and this iteration's wrapper, so the factory call waits
        // until the creator invokes it.
        foreignDataWrappers.Add(new DatabaseObjectCreator<IForeignDataWrapper>(() => ForeignDataWrapperFactory.Create(catalog, pgForeignDataWrapper.Value)) { Name = pgForeignDataWrapper.Value.FdwName, SchemaName = string.Empty });
      }
      return foreignDataWrappers;
    }
  }
}

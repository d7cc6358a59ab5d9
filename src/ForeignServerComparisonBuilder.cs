/*
 * Compares the foreign servers of two PostgreSQL catalogs the same way the wrapper builder does.
 * Every server in each catalog becomes a creator holding its name, an empty schema name and a
 * lambda that builds the server object. Both lists then go to a comparer with the schema flag
 * fixed at true.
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
  public class ForeignServerComparisonBuilder : IFullComparisonBuilder
  {
    public ForeignServerComparisonBuilder(PgCatalog x, PgCatalog y)
    {
      X = x;
      Y = y;
    }

    public string Description => "servers";

    private PgCatalog X { get; }
    private PgCatalog Y { get; }

    public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison, Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
    {
      GetComparer(comparisonOptions)
        .Compare(GetServers(X), GetServers(Y), progressReporter, saveComparison, true, shouldCancel);
    }

    private Comparer<IForeignServer> GetComparer(ComparisonOptions comparisonOptions)
    {
      var preparers = new List<IComparisonPreparer<IForeignServer>>();
      // With IgnorePrivileges set, the preparer array passed below is empty; otherwise it holds
      // one ACL preparer with a nested privilege preparer.
      if (!comparisonOptions.IgnorePrivileges)
      {
        preparers.Add(new SubComparisonPreparer<IForeignServer, ObjectAcl>(ComparisonObjectType.AclItem, comparisonOptions, new SubComparisonPreparer<ObjectAcl, Privilege>(ComparisonObjectType.Privilege)));
      }
      return new Comparer<IForeignServer>(ComparisonObjectType.ForeignServer, new ComparisonPreparer<IForeignServer>(comparisonOptions, preparers.ToArray()));
    }

    private List<DatabaseObjectCreator<IForeignServer>> GetServers(PgCatalog catalog)
    {
      var servers = new List<DatabaseObjectCreator<IForeignServer>>();
      foreach (var pgServer in catalog.PgForeignServers)
      {
        // Each foreach iteration gets its own pgServer variable, so every lambda builds its own
        // server rather than the last one enumerated.
        servers.Add(new DatabaseObjectCreator<IForeignServer>(() => ForeignServerFactory.Create(catalog, pgServer.Value)) { Name = pgServer.Value.SrvName, SchemaName = string.Empty });
      }
      return servers;
    }
  }
}

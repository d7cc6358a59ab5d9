/*
 * Compares the foreign tables of two PostgreSQL catalogs, optionally limited to one schema per
 * side, through a comparer whose preparers descend into each table's parts. Foreign-table rows
 * carry only a relation id, so names and schemas are resolved through the catalog's class and
 * namespace entries. Build first assembles the preparer tree from the options. It then builds one
 * deferred creator per foreign table on each side and passes both lists, the callbacks and the
 * schema flag to the comparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Catalogs;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using Comparison;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace Comparing.ComparableDatabaseObjects.Postgres
{
  public class ForeignTableComparisonBuilder : IFullComparisonBuilder
  {
    public ForeignTableComparisonBuilder(PgCatalog x, PgCatalog y, string xSchema = "", string ySchema = "")
    {
      X = x;
      Y = y;
      XSchema = xSchema;
      YSchema = ySchema;
      // Leaving either schema blank makes both sides unfiltered; only two non-blank names restrict
      // each side to its own schema.
      CompareAllSchemas = string.IsNullOrWhiteSpace(xSchema) || string.IsNullOrWhiteSpace(ySchema);
    }
    public string Description => "foreign tables";
    private PgCatalog X { get; }
    private PgCatalog Y { get; }
    public string XSchema { get; }
    public string YSchema { get; }
    public bool CompareAllSchemas { get; }

    public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison, Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
    {
      GetForeignTableComparer(comparisonOptions)
        .Compare(GetForeignTables(X, XSchema), GetForeignTables(Y, YSchema), progressReporter, saveComparison, CompareAllSchemas, shouldCancel);
    }

    private Comparer<IForeignTable> GetForeignTableComparer(ComparisonOptions comparisonOptions)
    {
      // The tree always covers the foreign server name and the underlying table. Under the table
      // it covers parent tables, triggers, rules, check and unique constraints and columns, plus
      // each column's attribute options. Only the ACL branch below depends on the options.
      var preparers = new List<IComparisonPreparer<IForeignTable>>
      {
        new SubComparisonPreparer<IForeignTable, IForeignServerName>(ComparisonObjectType.ForeignServerName, comparisonOptions),
        new SubComparisonPreparer<IForeignTable, ITable>(ComparisonObjectType.Table, comparisonOptions,
          new SubComparisonPreparer<ITable, IParentTableName>(ComparisonObjectType.ParentTable, comparisonOptions),
          new SubComparisonPreparer<ITable, Comparing.ComparableDatabaseObjects.Interfaces.ITableTrigger>(ComparisonObjectType.Trigger, comparisonOptions),
          new SubComparisonPreparer<ITable, IRuleName>(ComparisonObjectType.Rule, comparisonOptions),
          new SubComparisonPreparer<ITable, IColumn>(ComparisonObjectType.Column, comparisonOptions,
            new SubComparisonPreparer<IColumn, IAttributeOption>(ComparisonObjectType.AttributeOption, comparisonOptions)),
          new SubComparisonPreparer<ITable, ICheckConstraint>(ComparisonObjectType.CheckConstraint, comparisonOptions),
          new SubComparisonPreparer<ITable, IUniqueConstraint>(ComparisonObjectType.UniqueConstraint, comparisonOptions))
      };
      if (!comparisonOptions.IgnorePrivileges)
      {
        preparers.Add(new SubComparisonPreparer<IForeignTable, ObjectAcl>(ComparisonObjectType.AclItem, comparisonOptions, new SubComparisonPreparer<ObjectAcl, Privilege>(ComparisonObjectType.Privilege)));
      }
      return new Comparer<IForeignTable>(ComparisonObjectType.ForeignTable, new ComparisonPreparer<IForeignTable>(comparisonOptions, preparers.ToArray()));
    }

    private List<DatabaseObjectCreator<IForeignTable>> GetForeignTables(PgCatalog catalog, string schemaName)
    {
      var foreignTables = new List<DatabaseObjectCreator<IForeignTable>>();
      // PgForeignTables is enumerated directly rather than as key-value pairs. The filter maps
      // FtRelId to its class entry, then maps that entry's namespace to a name to match the
      // schema.
      var pgForeignTables = 
        CompareAllSchemas 
          ? catalog.PgForeignTables 
          : catalog.PgForeignTables
              .Where(p => catalog.PgNamespaces[catalog.PgClasses[p.FtRelId].RelNamespace].NspName == schemaName);
      foreach (var pgForeignTable in pgForeignTables)
      {
        // The same class lookup supplies the relation name and namespace that identify the table
        // to the comparer, while the factory receives the foreign-table row itself.
        var pgRelation = catalog.PgClasses[pgForeignTable.FtRelId];
        foreignTables.Add(new DatabaseObjectCreator<IForeignTable>(()=>ForeignTableFactory.Create(catalog, pgForeignTable)) { Name = pgRelation.RelName, SchemaName = catalog.PgNamespaces[pgRelation.RelNamespace].NspName });
      }
      return foreignTables;
    }
  }
}

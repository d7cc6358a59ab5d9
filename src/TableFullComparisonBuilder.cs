/*
 * Gathers the tables of two PostgreSQL catalogs, optionally limited to one schema per side, and
 * compares them with a generic Comparer. Build collects lazy table creators from X and Y through
 * GetTables and builds a comparer with nested sub-comparisons through GetTableComparer. It also
 * passes PairRemainingTables to the comparer as a callback. That callback uses the optional models
 * querier to join an unmatched X table to the unmatched Y table it was recorded as renamed to.
 * CompareAllSchemas is fixed in the constructor and drives both table filtering and the flag
 * handed to Compare.
 */
using Comparison.Comparers;
using System;
using System.Collections.Generic;
using Catalogs;
using Comparison;
using DatabaseObjects.Postgres;
using System.Linq;
using DatabaseObjects;
using ScriptPlanning;
using Comparison.Comparers.Cluster;

namespace Comparing.ComparableDatabaseObjects.Postgres
{
    public class TableFullComparisonBuilder : IFullComparisonBuilder
    {
        public string Description => "tables";

        private PgCatalog X { get; }
        private PgCatalog Y { get; }
        private IComparisonModelsQuerier ComparisonModelsQuerier { get; }

        public string XSchemaToCompare { get; }
        public string YSchemaToCompare { get; }
        /// <summary>
        /// True when either schema argument is blank. For example, x = "sales" and y = "" gives
        /// true, so GetTables takes tables from every schema on both sides and "sales" is not used.
        /// </summary>
        private bool CompareAllSchemas { get; }

        public TableFullComparisonBuilder(PgCatalog x, PgCatalog y, string xSchemaToCompare = "", string ySchemaToCompare = "", 
            IComparisonModelsQuerier comparisonModelsQuerier = null)
        {
            X = x;
            Y = y;
            ComparisonModelsQuerier = comparisonModelsQuerier;
            // Null or whitespace-only schema names are stored as the empty string.
            XSchemaToCompare = string.IsNullOrWhiteSpace(xSchemaToCompare) ? string.Empty : xSchemaToCompare;
            YSchemaToCompare = string.IsNullOrWhiteSpace(ySchemaToCompare) ? string.Empty : ySchemaToCompare;
            CompareAllSchemas = string.IsNullOrWhiteSpace(xSchemaToCompare) || string.IsNullOrWhiteSpace(ySchemaToCompare);
        }

        public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison, Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
        {
            IEnumerable<DatabaseObjectCreator<ITable>> xTables = GetTables(X, XSchemaToCompare);
            IEnumerable<DatabaseObjectCreator<ITable>> yTables = GetTables(Y, YSchemaToCompare);
            Comparer<ITable> tableComparer = GetTableComparer(comparisonOptions);
            // PairRemainingTables is the hook the comparer gets for rewriting its list of X/Y
            // pairs.
            tableComparer.Compare(xTables, yTables, progressReporter, saveComparison, CompareAllSchemas, shouldCancel, PairRemainingTables);
        }

        /// <summary>
        /// A pair with a null Item2 holds a table found only in X, and a null Item1 one found only
        /// in Y. The list passed in is changed in place.
        /// </summary>
        private void PairRemainingTables(List<Tuple<DatabaseObjectCreator<ITable>, DatabaseObjectCreator<ITable>>> pairs, bool considerSchemaName)
        {
            // Without a querier there is no rename information, so the pairs stay as given.
            if (ComparisonModelsQuerier == null)
            {
                return;
            }
            
            // ToList snapshots both sets, so removing and adding entries in pairs below does not
            // disturb these loops.
            var xToReview = pairs.Where(p => p.Item2 == null).ToList();
            var yToReview = pairs.Where(p => p.Item1 == null).ToList();

            foreach (var pair in xToReview)
            {
                var xTable = pair.Item1.CreateObject();
                
                // The lookup uses the X table's name, schema and oid. A null result means no
                // rename is recorded, and the table stays unmatched.
                var renamedInfo = ComparisonModelsQuerier.GetRenamedInfo(xTable.Name, xTable.SchemaName, new Oid(xTable.Oid));
                if (renamedInfo == null)
                {
                    continue;
                }

                // A Y-only entry matches only when its name, schema and oid all equal the recorded
                // target. Each candidate is built with CreateObject to read these values.
                var yPair = yToReview.FirstOrDefault(yObj =>
                {
                    var yTable = yObj.Item2.CreateObject();
                    return yTable.Name == renamedInfo.YName && yTable.SchemaName == renamedInfo.YSchema &&
                           yTable.Oid == renamedInfo.YOid.Value;
                });
                
                if (yPair == null)
                {
                    continue;
                }
                
                // Two one-sided entries become one joined pair. For example, orders in X and
                // orders_v2 in Y are then compared as a single table rather than as two unmatched
                // ones.
                pairs.Remove(pair);
                pairs.Remove(yPair);
                pairs.Add(new Tuple<DatabaseObjectCreator<ITable>, DatabaseObjectCreator<ITable>>(pair.Item1, yPair.Item2));
            }
        }

        /// <summary>
        /// The table-level preparer gets a copy of the options with IgnoreName forced to false. The
        /// sub-comparisons that take options receive the caller's options unchanged.
        /// </summary>
        private Comparer<ITable> GetTableComparer(ComparisonOptions comparisonOptions)
        {
            var copy = comparisonOptions.ShallowCopy();
            copy.IgnoreName = false;
            
            // Each entry compares one kind of child of a table. Trailing preparer arguments nest
            // further levels, so key, unique and partitioning entries are compared down to their
            // column names.
            List<IComparisonPreparer<ITable>> comparisons = new List<IComparisonPreparer<ITable>>
            {
                new SubComparisonPreparer<ITable, IStorageParameter>(ComparisonObjectType.StorageParameter, 
                    comparisonOptions),
                new SubComparisonPreparer<ITable, IParentTableName>(ComparisonObjectType.ParentTable, 
                    comparisonOptions),
                new SubComparisonPreparer<ITable, IRuleName>(ComparisonObjectType.Rule, 
                    comparisonOptions),
                new SubComparisonPreparer<ITable, ICheckConstraint>(ComparisonObjectType.CheckConstraint, 
                    comparisonOptions),
                new SubComparisonPreparer<ITable, IPrimaryKeyConstraint>(ComparisonObjectType.PrimaryKeyConstraint, 
                    comparisonOptions, new SubComparisonPreparer<IPrimaryKeyConstraint, IColumnName>(ComparisonObjectType.ColumnName)),
                new SubComparisonPreparer<ITable, IUniqueConstraint>(ComparisonObjectType.UniqueConstraint, 
                    comparisonOptions, new SubComparisonPreparer<IUniqueConstraint, IColumnName>(ComparisonObjectType.ColumnName)),
                new SubComparisonPreparer<ITable, IForeignKeyConstraint>(ComparisonObjectType.ForeignKeyConstraint, 
                    comparisonOptions),
                new SubComparisonPreparer<ITable, IPartitionedTableOptions>(ComparisonObjectType.PartitionedTableOptions, 
                    comparisonOptions, new SubComparisonPreparer<IPartitionedTableOptions, IColumnName>(ComparisonObjectType.ColumnName)),
            };

            // Columns and their attribute options are compared in both branches. Only when
            // privileges are included are ACL items compared, both on the table and inside each
            // column, down to single privileges.
            if (!comparisonOptions.IgnorePrivileges)
            {
                comparisons.Add(new SubComparisonPreparer<ITable, ObjectAcl>(ComparisonObjectType.AclItem, comparisonOptions,
                    new SubComparisonPreparer<ObjectAcl, Privilege>(ComparisonObjectType.Privilege)));
                comparisons.Add(new SubComparisonPreparer<ITable, IColumn>(ComparisonObjectType.Column, comparisonOptions,
                    new SubComparisonPreparer<IColumn, IAttributeOption>(ComparisonObjectType.AttributeOption, comparisonOptions),
                    new SubComparisonPreparer<IColumn, ObjectAcl>(ComparisonObjectType.AclItem, comparisonOptions,
                        new SubComparisonPreparer<ObjectAcl, Privilege>(ComparisonObjectType.Privilege))));
            }
            else
            {
                comparisons.Add(new SubComparisonPreparer<ITable, IColumn>(ComparisonObjectType.Column, comparisonOptions,
                    new SubComparisonPreparer<IColumn, IAttributeOption>(ComparisonObjectType.AttributeOption, comparisonOptions)));
            }

            return new Comparer<ITable>(ComparisonObjectType.Table, new ComparisonPreparer<ITable>(copy, comparisons.ToArray()));
        }

        /// <summary>
        /// Keeps ordinary and partitioned tables that are not in pg_catalog or information_schema
        /// and have no pg_depend link to an extension other than citus. schemaName filters only
        /// when CompareAllSchemas is false.
        /// </summary>
        private List<DatabaseObjectCreator<ITable>> GetTables(PgCatalog catalog, string schemaName = null)
        {
            var schemasToIgnore = new List<string> { "pg_catalog", "information_schema" };
            List<DatabaseObjectCreator<ITable>> tables = new List<DatabaseObjectCreator<ITable>>();
            
            TableFactory tableFactory = new TableFactory();

            // First throws InvalidOperationException if the catalog lists no pg_extension or
            // pg_class relation.
            Oid pgExtensionCatalogOid = catalog.PgClasses.First(c => c.Value.RelName == "pg_extension").Key;
            Oid pgClassOid = catalog.PgClasses.First(c => c.Value.RelName == "pg_class").Key;
            var citusExtension = catalog.PgExtensions.FirstOrDefault(e => e.Value.ExtName == "citus");

            // These pg_depend rows link a relation (classid is pg_class) to an extension
            // (refclassid is pg_extension), which is how PostgreSQL records extension-owned
            // tables.
            List<PgDepend> dependencies = catalog.PgDepends.Where(d => d.RefClassId == pgExtensionCatalogOid
                                                                      && d.ClassId == pgClassOid).ToList();

            var tablesToConsider = CompareAllSchemas
                ? catalog.NonSystemClasses
                : catalog.NonSystemClasses.Where(c => catalog.PgNamespaces[c.Value.RelNamespace].NspName == schemaName);

            RelationKind[] tableKinds = {RelationKind.Table, RelationKind.PartitionedTable};
            foreach(var pair in tablesToConsider)
            {
                var pgClass = pair.Value;
                // A table with any such link to an extension other than citus is skipped, so
                // tables whose extension links are only to citus stay in the comparison.
                if (tableKinds.Contains(pgClass.RelationKind)
                    && !dependencies.Any(e => e.ObjId == pgClass.Oid && e.RefObjId != citusExtension.Key))
                {
                    if (!schemasToIgnore.Contains(catalog.PgNamespaces[pgClass.RelNamespace].NspName))
                    {
                        // The factory call waits until CreateObject, while Name and SchemaName are
                        // set now and can be read without building the table.
                        tables.Add(new DatabaseObjectCreator<ITable>(() => tableFactory.CreateTable(catalog, pgClass))
                        {
                            SchemaName = catalog.PgNamespaces[pgClass.RelNamespace].NspName,
                            Name = pgClass.RelName
                        });
                    }
                }
            }

            return tables;
        }
    }
}

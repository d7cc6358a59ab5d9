/*
 * Builds table models from a pg_class row, gathering columns, storage parameters, parent tables,
 * rules, constraints, partitioning, privileges and triggers from the other PgCatalog collections.
 * CreateTable filters the catalog's constraint, attribute and trigger rows by the table's OID. It
 * then hands the constraints to CreateConstraints once per constraint type. CreateColumns is
 * public and static, and composite types call it to build their attribute lists in the same way.
 */
using System.Collections.Generic;
using System.Linq;
using Catalogs;
using Comparing.ComparableDatabaseObjects.Interfaces;

namespace DatabaseObjects.Postgres
{
    public class Table : DatabaseObject, ITable
    {
        public uint Oid { get; set; }
        public IEnumerable<IColumn> Columns { get; set; }
        public IEnumerable<IStorageParameter> StorageParameters { get; set; }
        public IEnumerable<IParentTableName> ParentTables { get; set; }
        public IEnumerable<IRuleName> Rules { get; set; }
        public IEnumerable<ICheckConstraint> CheckConstraints { get; set; }
        public IEnumerable<IPrimaryKeyConstraint> PrimaryKeyConstraints { get; set; }
        public IEnumerable<IUniqueConstraint> UniqueConstraints { get; set; }
        public IEnumerable<IForeignKeyConstraint> ForeignKeyConstraints { get; set; }

        /// <summary>
        /// Null unless the table is partitioned.
        /// </summary>
        public IPartitionedTableOptions PartitionedTableOptions { get; set; }

        public List<ObjectAcl> Acl { get; set; }
        public IEnumerable<ITableTrigger> Triggers { get; set; }
    }

    public class Column : DatabaseObject, IColumn
    {
        public string DataType { get; set; }
        public bool NotNull { get; set; }
        public string Default { get; set; }
        public IEnumerable<IAttributeOption> AttributeOptions { get; set; }
        public List<ObjectAcl> Acl { get; set; }
    }

    /// <summary>
    /// A check, primary key, unique or foreign key constraint; Columns are the constrained ones.
    /// </summary>
    public class Constraint : DatabaseObject, ICheckConstraint, IPrimaryKeyConstraint, IUniqueConstraint, IForeignKeyConstraint
    {
        public string Definition { get; set; }
        public IEnumerable<IColumnName> Columns { get; set; }
    }

    public class PartitionedTableOptions : DatabaseObject, IPartitionedTableOptions
    {
        public char Strategy { get; set; }
        public string Key { get; set; }
        public IEnumerable<IColumnName> Columns { get; set; }
    }

    public class TableFactory
    {
        public Table CreateTable(PgCatalog catalog, PgClass pgClass)
        {
            // The table's constraints are filtered from all of PgConstraints once and
            // materialized. The four CreateConstraints calls below then split this short list
            // instead of rescanning the catalog.
            var constraints = catalog.PgConstraints.Where(c => c.ConRelId == pgClass.Oid).ToList();
            // One TriggerFactory serves every trigger of this table; its CreateTrigger is passed
            // below as a method group.
            var triggerFactory = new TriggerFactory();
            return new Table
            {
                Oid = pgClass.Oid.Value,
                Name = pgClass.RelName,
                SchemaName = catalog.PgNamespaces[pgClass.RelNamespace].NspName,
                Columns = CreateColumns(catalog, pgClass.Oid),
                StorageParameters = Option.Parse(pgClass.RelOptions),
                ParentTables = NamedObject.From(pgClass.ParentTables),
                Rules = NamedObject.From(pgClass.Rules),
                CheckConstraints = CreateConstraints(constraints, 'c'),
                PrimaryKeyConstraints = CreateConstraints(constraints, 'p'),
                UniqueConstraints = CreateConstraints(constraints, 'u'),
                ForeignKeyConstraints = CreateConstraints(constraints, 'f'),
                PartitionedTableOptions = pgClass.PartitionKey == null
                    ? null
                    : new PartitionedTableOptions
                    {
                        Name = pgClass.RelName,
                        Strategy = pgClass.PartStrat,
                        Key = pgClass.PartitionKey,
                        Columns = NamedObject.From(pgClass.PartitionColumns)
                    },
                Acl = ObjectAcl.Parse(pgClass.RelAcl),
                Triggers = catalog.PgTriggers.Values.Where(t => t.TgRelId == pgClass.Oid && !t.TgIsInternal).Select(triggerFactory.CreateTrigger).ToList()
            };
        }

        /// <summary>
        /// The columns of a table or composite type.
        /// </summary>
        public static List<Column> CreateColumns(PgCatalog catalog, Oid relationOid)
        {
            // Columns come out in the order PgAttributes yields them, with no sorting. Each
            // column's options and privileges are parsed from its own row.
            return catalog.PgAttributes.Where(a => a.AttRelId == relationOid).Select(a => new Column
            {
                Name = a.AttName,
                DataType = a.DataType,
                NotNull = a.AttNotNull,
                Default = a.Default,
                AttributeOptions = Option.Parse(a.AttOptions),
                Acl = ObjectAcl.Parse(a.AttAcl)
            }).ToList();
        }

        private static List<Constraint> CreateConstraints(IEnumerable<PgConstraint> constraints, char type)
        {
            // Keeps the constraints whose ConType equals the given letter. A table with no such
            // constraint gets an empty list rather than null. Types other than c, p, u and f, such
            // as exclusion constraints, land in none of the table's lists.
            return constraints.Where(c => c.ConType == type)
                .Select(c => new Constraint { Name = c.ConName, Definition = c.Definition, Columns = NamedObject.From(c.Columns) }).ToList();
        }
    }
}

/*
 * Turns pg_class, pg_index, pg_sequence, pg_statistic_ext and pg_policy rows into model objects
 * for indexes, materialized views, sequences, extended statistics and row security policies. Each
 * factory copies values from its row and resolves referenced objects through the PgCatalog
 * dictionaries: namespace OIDs give schema names, class OIDs give table names and access method
 * OIDs give method names. Referenced tables are kept by bare name, without their schema.
 */
using System.Collections.Generic;
using System.Linq;
using Catalogs;

namespace DatabaseObjects.Postgres
{
    public class Index : DatabaseObject, IIndex
    {
        public string TableName { get; set; }
        public string Method { get; set; }
        public bool IsUnique { get; set; }
        public string Predicate { get; set; }

        /// <summary>
        /// The key columns, or their expressions.
        /// </summary>
        public IEnumerable<IColumnName> Columns { get; set; }
    }

    public static class IndexFactory
    {
        /// <summary>
        /// Takes the pg_class row of the index itself. Its OID keys PgIndexes, and that pg_index
        /// row's IndRelId leads back to the indexed table's pg_class row for TableName. The access
        /// method comes from the index's own RelAm, not from the table.
        /// </summary>
        public static Index CreateIndex(PgCatalog catalog, PgClass pgClass)
        {
            var pgIndex = catalog.PgIndexes[pgClass.Oid];
            return new Index
            {
                Name = pgClass.RelName,
                SchemaName = catalog.PgNamespaces[pgClass.RelNamespace].NspName,
                TableName = catalog.PgClasses[pgIndex.IndRelId].RelName,
                Method = catalog.PgAccessMethods[pgClass.RelAm].AmName,
                IsUnique = pgIndex.IndIsUnique,
                Predicate = pgIndex.Predicate,
                Columns = NamedObject.From(pgIndex.Columns)
            };
        }
    }

    public class MaterializedView : DatabaseObject, IMaterializedView
    {
        public string Definition { get; set; }
    }

    public class MaterializedViewFactory
    {
        /// <summary>
        /// Unlike the static factories beside it, Create is an instance method, so a caller
        /// constructs a MaterializedViewFactory first. The definition text is copied as stored.
        /// </summary>
        public MaterializedView Create(PgCatalog catalog, PgClass pgClass)
        {
            return new MaterializedView
            {
                Name = pgClass.RelName,
                SchemaName = catalog.PgNamespaces[pgClass.RelNamespace].NspName,
                Definition = pgClass.ViewDefinition
            };
        }
    }

    public class Sequence : DatabaseObject, ISequence
    {
        public string DataType { get; set; }
        public long Start { get; set; }
        public long Increment { get; set; }
        public long Min { get; set; }
        public long Max { get; set; }
        public long Cache { get; set; }
        public bool Cycle { get; set; }
        public List<ObjectAcl> Acl { get; set; }
    }

    public static class SequenceFactory
    {
        public static Sequence Create(PgCatalog catalog, PgSequence pgSequence)
        {
            // A pg_sequence row holds only the numeric settings. The name, schema and privileges
            // live on the sequence's pg_class row, which is reached through SeqRelId.
            var pgClass = catalog.PgClasses[pgSequence.SeqRelId];
            return new Sequence
            {
                Name = pgClass.RelName,
                SchemaName = catalog.PgNamespaces[pgClass.RelNamespace].NspName,
                DataType = pgSequence.DataType,
                Start = pgSequence.SeqStart,
                Increment = pgSequence.SeqIncrement,
                Min = pgSequence.SeqMin,
                Max = pgSequence.SeqMax,
                Cache = pgSequence.SeqCache,
                Cycle = pgSequence.SeqCycle,
                Acl = ObjectAcl.Parse(pgClass.RelAcl)
            };
        }
    }

    public class Statistics : DatabaseObject, IStatistics
    {
        /// <summary>
        /// pg_statistic_ext.stxkind: d (ndistinct), f (dependencies), m (mcv), e (expressions).
        /// </summary>
        public string[] Kinds { get; set; }

        public ITableName Table { get; set; }
        public IEnumerable<IColumnName> Columns { get; set; }
    }

    public static class StatisticsFactory
    {
        /// <summary>
        /// Kinds is the stxkind letter array as stored, so statistics declared with ndistinct and
        /// mcv carry {"d", "m"}. The table is resolved through StxRelId to its bare name.
        /// </summary>
        public static Statistics Create(PgCatalog catalog, PgStatisticExt pgStatisticExt)
        {
            return new Statistics
            {
                Name = pgStatisticExt.StxName,
                SchemaName = catalog.PgNamespaces[pgStatisticExt.StxNamespace].NspName,
                Kinds = pgStatisticExt.StxKind,
                Table = new NamedObject { Name = catalog.PgClasses[pgStatisticExt.StxRelId].RelName },
                Columns = NamedObject.From(pgStatisticExt.Columns)
            };
        }
    }

    public class Policy : DatabaseObject, IPolicy
    {
        /// <summary>
        /// pg_policy.polcmd: r (SELECT), a (INSERT), w (UPDATE), d (DELETE) or * (ALL).
        /// </summary>
        public char Command { get; set; }

        public bool Permissive { get; set; }
        public string Using { get; set; }
        public string WithCheck { get; set; }
        public ITableName Table { get; set; }
        public IEnumerable<IRoleName> Roles { get; set; }
    }

    public static class PolicyFactory
    {
        /// <summary>
        /// pg_policy has no namespace column, so the schema is taken from the table the policy is
        /// on, found through PolRelId; the same row gives the Table name. Using and WithCheck hold
        /// the USING and WITH CHECK expressions as stored, and Roles is built from PolRoles.
        /// </summary>
        public static Policy Create(PgCatalog catalog, PgPolicy pgPolicy)
        {
            var table = catalog.PgClasses[pgPolicy.PolRelId];
            return new Policy
            {
                Name = pgPolicy.PolName,
                SchemaName = catalog.PgNamespaces[table.RelNamespace].NspName,
                Command = pgPolicy.PolCmd,
                Permissive = pgPolicy.PolPermissive,
                Using = pgPolicy.PolQual,
                WithCheck = pgPolicy.PolWithCheck,
                Table = new NamedObject { Name = table.RelName },
                Roles = NamedObject.From(pgPolicy.PolRoles)
            };
        }
    }
}

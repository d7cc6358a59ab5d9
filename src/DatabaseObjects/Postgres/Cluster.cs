/*
 * Builds the database, roles, schemas, tablespaces, publications, subscriptions and extensions
 * from rows of a PgCatalog snapshot. Each factory copies catalog columns into plain properties and
 * resolves oid references, such as owners, through the catalog's lookups. The compared values are
 * therefore names, which can match across clusters. Objects that belong to no schema get an empty
 * SchemaName, so both sides carry the same empty schema when pairing keys on schema and name.
 * Access lists are parsed into ObjectAcl entries.
 */
using System.Collections.Generic;
using System.Linq;
using Catalogs;

namespace DatabaseObjects.Postgres
{
    /// <summary>
    /// A database; the parameterless constructor and the setters let Newtonsoft.Json read a saved
    /// one back.
    /// </summary>
    public class Database : DatabaseObject
    {
        public Database()
        {
        }

        public Database(PgDatabase pgDatabase, PgCatalog pgCatalog)
        {
            Name = pgDatabase.DatName;
            SchemaName = string.Empty;
            // The owner oid is resolved to a role name, so two databases owned by same-named roles
            // compare equal even when the role oids differ.
            Owner = pgCatalog.PgRoles[pgDatabase.DatDba].RolName;
            Encoding = pgDatabase.Encoding;
            Collate = pgDatabase.DatCollate;
            Ctype = pgDatabase.DatCtype;
            ConnectionLimit = pgDatabase.DatConnLimit;
            // A null DatAcl gives an empty list, not null.
            Acl = ObjectAcl.Parse(pgDatabase.DatAcl);
        }

        public string Owner { get; set; }
        public string Encoding { get; set; }
        public string Collate { get; set; }
        public string Ctype { get; set; }
        public int ConnectionLimit { get; set; }
        /// <summary>
        /// As a list, Acl is skipped by ComparisonPreparer; its entries are compared only when a
        /// SubComparisonPreparer for ObjectAcl is attached to the Database comparison.
        /// </summary>
        public List<ObjectAcl> Acl { get; set; }
    }

    public class Role : DatabaseObject, IRole
    {
        public bool Superuser { get; set; }
        public bool Inherit { get; set; }
        public bool CreateRole { get; set; }
        public bool CreateDb { get; set; }
        public bool CanLogin { get; set; }
        public bool Replication { get; set; }
        public bool BypassRls { get; set; }
        public int ConnectionLimit { get; set; }
        /// <summary>
        /// Members holds role names only, so as children they compare by Name.
        /// </summary>
        public List<RoleMember> Members { get; set; }
    }

    public class RoleFactory
    {
        public Role CreateRole(PgCatalog catalog, PgRole pgRole)
        {
            // pgRole.Members must not be null, since Select is called on it directly; each member
            // name becomes a RoleMember with no SchemaName.
            return new Role
            {
                Name = pgRole.RolName,
                SchemaName = string.Empty,
                Superuser = pgRole.RolSuper,
                Inherit = pgRole.RolInherit,
                CreateRole = pgRole.RolCreateRole,
                CreateDb = pgRole.RolCreateDb,
                CanLogin = pgRole.RolCanLogin,
                Replication = pgRole.RolReplication,
                BypassRls = pgRole.RolBypassRls,
                ConnectionLimit = pgRole.RolConnLimit,
                Members = pgRole.Members.Select(m => new RoleMember { Name = m }).ToList()
            };
        }
    }

    public class Schema : DatabaseObject, ISchema
    {
        public string Owner { get; set; }
        public List<ObjectAcl> Acl { get; set; }
    }

    public class SchemaFactory
    {
        public Schema CreateSchema(PgCatalog catalog, PgNamespace pgNamespace)
        {
            return new Schema
            {
                Name = pgNamespace.NspName,
                SchemaName = string.Empty,
                Owner = catalog.PgRoles[pgNamespace.NspOwner].RolName,
                Acl = ObjectAcl.Parse(pgNamespace.NspAcl)
            };
        }
    }

    public class TableSpace : DatabaseObject, ITableSpace
    {
        public string Owner { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// The options array is compared as a whole and in order, so the same options listed in
        /// another order count as a difference.
        /// </summary>
        public string[] Options { get; set; }
        public List<ObjectAcl> Acl { get; set; }
    }

    public static class TableSpaceFactory
    {
        public static TableSpace Create(PgCatalog catalog, PgTablespace pgTablespace)
        {
            return new TableSpace
            {
                Name = pgTablespace.SpcName,
                SchemaName = string.Empty,
                Owner = catalog.PgRoles[pgTablespace.SpcOwner].RolName,
                Location = pgTablespace.Location,
                Options = pgTablespace.SpcOptions,
                Acl = ObjectAcl.Parse(pgTablespace.SpcAcl)
            };
        }
    }

    public class Publication : DatabaseObject, IPublication
    {
        public bool AllTables { get; set; }
        public bool Insert { get; set; }
        public bool Update { get; set; }
        public bool Delete { get; set; }
        public bool Truncate { get; set; }

        /// <summary>
        /// The published tables, as schema.table.
        /// </summary>
        public string[] Tables { get; set; }
    }

    public static class PublicationFactory
    {
        public static Publication Create(PgCatalog catalog, PgPublication pgPublication)
        {
            return new Publication
            {
                Name = pgPublication.PubName,
                SchemaName = string.Empty,
                AllTables = pgPublication.PubAllTables,
                Insert = pgPublication.PubInsert,
                Update = pgPublication.PubUpdate,
                Delete = pgPublication.PubDelete,
                Truncate = pgPublication.PubTruncate,
                Tables = pgPublication.Tables
            };
        }
    }

    public class Subscription : DatabaseObject, ISubscription
    {
        public bool Enabled { get; set; }
        public string ConnectionInfo { get; set; }
        public string SlotName { get; set; }
        /// <summary>
        /// The publication names are compared in order, so a reordered list reports a difference.
        /// </summary>
        public string[] Publications { get; set; }
    }

    public static class SubscriptionFactory
    {
        public static Subscription Create(PgCatalog catalog, PgSubscription pgSubscription)
        {
            return new Subscription
            {
                Name = pgSubscription.SubName,
                SchemaName = string.Empty,
                Enabled = pgSubscription.SubEnabled,
                ConnectionInfo = pgSubscription.SubConnInfo,
                SlotName = pgSubscription.SubSlotName,
                Publications = pgSubscription.SubPublications
            };
        }
    }

    public class Extension : DatabaseObject, IExtension
    {
        public string Version { get; set; }
    }

    public static class ExtensionFactory
    {
        public static Extension Create(PgCatalog catalog, PgExtension pgExtension)
        {
            // Unlike the other objects here, an extension takes its schema's name, so when all
            // schemas are compared extensions pair on schema and name.
            return new Extension
            {
                Name = pgExtension.ExtName,
                SchemaName = catalog.PgNamespaces[pgExtension.ExtNamespace].NspName,
                Version = pgExtension.ExtVersion
            };
        }
    }
}

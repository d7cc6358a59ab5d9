/*
 * Builds foreign data wrappers, servers, foreign tables and user mappings from a PgCatalog
 * snapshot, resolving oid references to names. A foreign table is built from its pg_class row,
 * which gives its name, schema and ACL. Its server becomes a NamedObject child, and the same
 * relation is also built as an ITable child through TableFactory. A user mapping is built from its
 * own row alone and needs no catalog lookups.
 */
using System.Collections.Generic;
using Catalogs;

namespace DatabaseObjects.Postgres
{
    public class ForeignDataWrapper : DatabaseObject, IForeignDataWrapper
    {
        public string Handler { get; set; }
        public string Validator { get; set; }
        public string[] Options { get; set; }
        public List<ObjectAcl> Acl { get; set; }
    }

    public static class ForeignDataWrapperFactory
    {
        public static ForeignDataWrapper Create(PgCatalog catalog, PgForeignDataWrapper pgForeignDataWrapper)
        {
            return new ForeignDataWrapper
            {
                Name = pgForeignDataWrapper.FdwName,
                SchemaName = string.Empty,
                Handler = pgForeignDataWrapper.FdwHandler,
                Validator = pgForeignDataWrapper.FdwValidator,
                Options = pgForeignDataWrapper.FdwOptions,
                Acl = ObjectAcl.Parse(pgForeignDataWrapper.FdwAcl)
            };
        }
    }

    public class ForeignServer : DatabaseObject, IForeignServer
    {
        public string Type { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// Holds the wrapper's name looked up by SrvFdw, so servers compare by wrapper name rather
        /// than by oid.
        /// </summary>
        public string Wrapper { get; set; }
        public string[] Options { get; set; }
        public List<ObjectAcl> Acl { get; set; }
    }

    public static class ForeignServerFactory
    {
        public static ForeignServer Create(PgCatalog catalog, PgForeignServer pgForeignServer)
        {
            return new ForeignServer
            {
                Name = pgForeignServer.SrvName,
                SchemaName = string.Empty,
                Type = pgForeignServer.SrvType,
                Version = pgForeignServer.SrvVersion,
                Wrapper = catalog.PgForeignDataWrappers[pgForeignServer.SrvFdw].FdwName,
                Options = pgForeignServer.SrvOptions,
                Acl = ObjectAcl.Parse(pgForeignServer.SrvAcl)
            };
        }
    }

    public class ForeignTable : DatabaseObject, IForeignTable
    {
        public string[] Options { get; set; }
        /// <summary>
        /// The server is held as a NamedObject, so a foreign table's server is compared as a child
        /// by name only.
        /// </summary>
        public IForeignServerName Server { get; set; }

        /// <summary>
        /// The foreign table's relation, read as a table.
        /// </summary>
        public ITable Table { get; set; }

        public List<ObjectAcl> Acl { get; set; }
    }

    public static class ForeignTableFactory
    {
        public static ForeignTable Create(PgCatalog catalog, PgForeignTable pgForeignTable)
        {
            // The one pg_class row found by FtRelId feeds the name, schema, Table child and ACL,
            // so all four describe the same relation.
            var pgClass = catalog.PgClasses[pgForeignTable.FtRelId];
            return new ForeignTable
            {
                Name = pgClass.RelName,
                SchemaName = catalog.PgNamespaces[pgClass.RelNamespace].NspName,
                Options = pgForeignTable.FtOptions,
                Server = new NamedObject { Name = catalog.PgForeignServers[pgForeignTable.FtServer].SrvName },
                Table = new TableFactory().CreateTable(catalog, pgClass),
                Acl = ObjectAcl.Parse(pgClass.RelAcl)
            };
        }
    }

    public class UserMapping : DatabaseObject, IUserMapping
    {
        public string[] Options { get; set; }
    }

    public static class UserMappingFactory
    {
        public static UserMapping Create(PgUserMapping pgUserMapping)
        {
            return new UserMapping
            {
                Name = pgUserMapping.UseName + "@" + pgUserMapping.SrvName,
                SchemaName = string.Empty,
                Options = pgUserMapping.UmOptions
            };
        }
    }
}

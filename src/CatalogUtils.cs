/*
 * Builds the list of table entries for a schema comparison from a loaded PostgreSQL catalog.
 * GetTables walks the non-system relations and keeps ordinary and partitioned tables. It drops
 * tables in pg_catalog or information_schema and tables with a matching pg_depend row. Each
 * remaining table is wrapped in a creator that builds the ITable only when invoked, and all
 * creators share one TableFactory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Catalogs;
using DatabaseObjects;
using DatabaseObjects.Postgres;
using Comparison.Comparers;

namespace Comparing.ComparableDatabaseObjects.Postgres
{
    public static class CatalogUtils
    {
        public static List<DatabaseObjectCreator<ITable>> GetTables(PgCatalog catalog, string schemaName = null)
        {
            var defaultSchemaNames =
                new List<string>
                {
                    "pg_catalog",
                    "information_schema"
                };
            var objectCreators = new List<DatabaseObjectCreator<ITable>>();
            var tableFactory = new TableFactory();

            var pgClassOid = catalog.PgClasses.First(c => c.Value.RelName == "pg_class").Key;
            // pg_depend object ids are unique only within their owning catalog, so rows are
            // narrowed to those whose ClassId is pg_class before being matched against relation
            // oids.
            var pgDepends = catalog.PgDepends.Where(d => d.ClassId == pgClassOid).ToList();
            IEnumerable<KeyValuePair<Oid, PgClass>> pgClasses;
            // A null or empty schemaName keeps relations from every schema.
            if (!string.IsNullOrEmpty(schemaName))
                pgClasses = catalog.NonSystemClasses.Where(c => catalog.PgNamespaces[c.Value.RelNamespace].NspName == schemaName);
            else
                pgClasses = catalog.NonSystemClasses;
            var relationKinds = new[] { RelationKind.Table, RelationKind.PartitionedTable };
            foreach (var kvp in pgClasses)
            {
                var pgClass = kvp.Value;
                // Tables with any pg_depend entry whose ObjId matches are skipped, so relations
                // that belong to an extension (PgDepends holds only extension membership) are left out.
                if (!relationKinds.Contains(pgClass.RelationKind) ||
                    pgDepends.Any(e => e.ObjId == pgClass.Oid)) continue;
                if (defaultSchemaNames.Contains(catalog.PgNamespaces[pgClass.RelNamespace].NspName)) continue;

                // The lambda captures this iteration's pgClass, so each creator builds its own
                // table when it runs.
                objectCreators.Add(new DatabaseObjectCreator<ITable>(() => tableFactory.CreateTable(catalog, pgClass))
                {
                    SchemaName = catalog.PgNamespaces[pgClass.RelNamespace].NspName,
                    Name = pgClass.RelName
                });
            }

            return objectCreators;
        }
    }
}

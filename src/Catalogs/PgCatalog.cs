/*
 * Reads the PostgreSQL system catalogs of one database into in-memory lists and dictionaries, so
 * that comparison code can inspect a database without querying it again. Load opens a connection,
 * starts one repeatable-read transaction and runs one SQL query per catalog through the generic
 * Read, which fills a row class per result row by matching column names to property names with
 * reflection. Most results are then keyed by their oid or by the oid column that identifies the
 * row, and policies are grouped by their table. The setters are private, so only Load fills a
 * PgCatalog, and NonSystemClasses is derived last from PgClasses.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Npgsql;

namespace Catalogs
{
    /// <summary>
    /// A snapshot of the system catalogs of one database.
    /// </summary>
    public class PgCatalog
    {
        /// <summary>
        /// Every pg_class row, system relations included, keyed by oid. A null relacl becomes the
        /// default privileges for a sequence ('s') or for a table ('r'), by relkind. ViewDefinition
        /// is set only for materialized views, and rules leave out the '_RETURN' rule.
        /// </summary>
        public Dictionary<Oid, PgClass> PgClasses { get; private set; }

        /// <summary>
        /// The classes with an oid of at least 16384, the first oid given to a user object.
        /// </summary>
        public Dictionary<Oid, PgClass> NonSystemClasses { get; private set; }

        /// <summary>
        /// Every schema, keyed by oid; a null nspacl becomes the owner's default schema privileges
        /// ('n').
        /// </summary>
        public Dictionary<Oid, PgNamespace> PgNamespaces { get; private set; }
        /// <summary>
        /// Every type, keyed by oid; BaseType is filled only for domains ('d'), and EnumLabels
        /// lists the labels in enumsortorder and is empty for any type that is not an enum.
        /// </summary>
        public Dictionary<Oid, PgType> PgTypes { get; private set; }

        /// <summary>
        /// Only the rows that make an object a member of an extension.
        /// </summary>
        public List<PgDepend> PgDepends { get; private set; }

        /// <summary>
        /// The current database only.
        /// </summary>
        public Dictionary<Oid, PgDatabase> PgDatabases { get; private set; }

        /// <summary>
        /// Keyed by oid; the joins through pg_proc to pg_namespace give each method the schema of
        /// its handler function.
        /// </summary>
        public Dictionary<Oid, PgAccessMethod> PgAccessMethods { get; private set; }
        /// <summary>
        /// A list in aggfnoid order rather than a dictionary; the query casts aggfnoid to oid, the
        /// type that Read turns into an Oid. An aggregate without a final function reads '-', the
        /// text a zero regproc prints.
        /// </summary>
        public List<PgAggregate> PgAggregates { get; private set; }
        /// <summary>
        /// Keyed by oid; castfunc reads '-' for a cast with no function, because a zero regproc
        /// prints as '-'.
        /// </summary>
        public Dictionary<Oid, PgCast> PgCasts { get; private set; }
        public Dictionary<Oid, PgCollation> PgCollations { get; private set; }
        /// <summary>
        /// Keyed by oid; both encodings are read as names through pg_encoding_to_char instead of as
        /// encoding numbers.
        /// </summary>
        public Dictionary<Oid, PgConversion> PgConversions { get; private set; }
        /// <summary>
        /// A list in oid order; EvtTags stays null for a trigger without a tag filter, because Read
        /// skips nulls.
        /// </summary>
        public List<PgEventTrigger> PgEventTriggers { get; private set; }
        public Dictionary<Oid, PgExtension> PgExtensions { get; private set; }
        /// <summary>
        /// Keyed by oid; a null fdwacl becomes the owner's default foreign-data-wrapper privileges
        /// ('F'), and an unset handler or validator reads '-'.
        /// </summary>
        public Dictionary<Oid, PgForeignDataWrapper> PgForeignDataWrappers { get; private set; }
        /// <summary>
        /// Keyed by oid; SrvFdw is a key of PgForeignDataWrappers, and a null srvacl becomes the
        /// owner's default server privileges ('S').
        /// </summary>
        public Dictionary<Oid, PgForeignServer> PgForeignServers { get; private set; }
        /// <summary>
        /// A list in ftrelid order; FtRelId is the foreign table's pg_class oid and FtServer a key
        /// of PgForeignServers.
        /// </summary>
        public List<PgForeignTable> PgForeignTables { get; private set; }

        /// <summary>
        /// Keyed by indexrelid.
        /// </summary>
        public Dictionary<Oid, PgIndex> PgIndexes { get; private set; }

        /// <summary>
        /// Keyed by oid; a zero oprleft or oprright becomes null instead of a type name, and NULLIF
        /// makes OprCom and OprNegate null when there is no commutator or negator, otherwise the
        /// regoperator text with its argument types.
        /// </summary>
        public Dictionary<Oid, PgOperator> PgOperators { get; private set; }
        public Dictionary<Oid, PgOpFamily> PgOpFamilies { get; private set; }

        /// <summary>
        /// Keyed by the oid of the table that the policies belong to.
        /// </summary>
        public Dictionary<Oid, List<PgPolicy>> PgPolicies { get; private set; }

        /// <summary>
        /// Keyed by oid and covering every pg_proc row, aggregates included; ArgumentTypes uses
        /// proallargtypes when it is set, so OUT arguments appear, and otherwise the input types
        /// alone, in argument order.
        /// </summary>
        public Dictionary<Oid, PgProc> PgProcs { get; private set; }
        /// <summary>
        /// Keyed by oid; Tables holds sorted "schema.table" names from the pg_publication_tables
        /// view.
        /// </summary>
        public Dictionary<Oid, PgPublication> PgPublications { get; private set; }
        /// <summary>
        /// Keyed by oid and read from the pg_roles view; Members holds the regrole names of each
        /// role's members, sorted.
        /// </summary>
        public Dictionary<Oid, PgRole> PgRoles { get; private set; }

        /// <summary>
        /// Keyed by seqrelid.
        /// </summary>
        public Dictionary<Oid, PgSequence> PgSequences { get; private set; }

        /// <summary>
        /// A list in oid order; Columns resolves each number in stxkeys to a column name of the
        /// table StxRelId.
        /// </summary>
        public List<PgStatisticExt> PgStatisticsEx { get; private set; }

        /// <summary>
        /// The subscriptions of the current database.
        /// </summary>
        public Dictionary<Oid, PgSubscription> PgSubscriptions { get; private set; }

        /// <summary>
        /// Keyed by oid; Location comes from pg_tablespace_location, and a null spcacl becomes the
        /// owner's default tablespace privileges ('t').
        /// </summary>
        public Dictionary<Oid, PgTablespace> PgTablespaces { get; private set; }
        /// <summary>
        /// Keyed by oid; internal triggers are kept and marked by TgIsInternal. Condition is the
        /// text that the regular expression captures between " WHEN (" and ") EXECUTE " in
        /// pg_get_triggerdef, and it is null when tgqual is null.
        /// </summary>
        public Dictionary<Oid, PgTrigger> PgTriggers { get; private set; }
        /// <summary>
        /// Keyed by oid; each mapping line joins one token type's dictionaries in mapseqno order,
        /// and the lines are sorted by alias, e.g. "word: a, b" for a token mapped first to a and
        /// then to b.
        /// </summary>
        public Dictionary<Oid, PgTsConfig> PgTsConfigs { get; private set; }
        public Dictionary<Oid, PgTsDict> PgTsDictionaries { get; private set; }
        /// <summary>
        /// Keyed by oid; the parser's support functions are read as regproc names, so an unset
        /// optional one reads '-'.
        /// </summary>
        public Dictionary<Oid, PgTsParser> PgTsParsers { get; private set; }
        public Dictionary<Oid, PgTsTemplate> PgTsTemplates { get; private set; }
        /// <summary>
        /// Keyed by umid and read from the pg_user_mappings view, which already gives server and
        /// user names as text.
        /// </summary>
        public Dictionary<Oid, PgUserMapping> PgUserMappings { get; private set; }

        /// <summary>
        /// The columns of tables, foreign tables and composite types.
        /// </summary>
        public List<PgAttribute> PgAttributes { get; private set; }

        /// <summary>
        /// Every constraint in oid order, of tables and of domains alike; Columns resolves conkey
        /// to names and is empty where conkey is null, because unnesting a null array yields no
        /// rows.
        /// </summary>
        public List<PgConstraint> PgConstraints { get; private set; }

        /// <summary>
        /// Reads one snapshot of the database that the connection string names; all queries run
        /// in one repeatable-read transaction. A null ACL, which means the default privileges, is read
        /// as those privileges (acldefault).
        /// </summary>
        public static PgCatalog Load(string connectionString)
        {
            // Both the connection and the transaction are disposed when Load returns; the
            // transaction is never committed, as it serves only to give every query one snapshot.
            using var connection = new NpgsqlConnection(connectionString);
            connection.Open();
            // Repeatable read takes its snapshot at the first query and keeps it for the rest of
            // the transaction, so all catalogs agree even if the database changes while Load runs.
            using var transaction = connection.BeginTransaction(IsolationLevel.RepeatableRead);

            // The initializer's queries run one after another in the order written, all on this
            // one connection. Read disposes its reader before returning, which the next query
            // relies on because one connection serves only one open reader at a time. ToDictionary
            // throws on a repeated key; every key used here is a unique oid in its catalog.
            var catalog = new PgCatalog
            {
                PgClasses = Read<PgClass>(connection, @"
                    SELECT c.oid, c.relname, c.relnamespace, c.relkind::text AS relkind, c.relam, coalesce(c.relacl, acldefault(CASE WHEN c.relkind = 'S' THEN 's' ELSE 'r' END::""char"", c.relowner))::text[] AS relacl, c.reloptions,
                           CASE WHEN c.relkind = 'm' THEN pg_get_viewdef(c.oid) END AS viewdefinition,
                           ARRAY(SELECT i.inhparent::regclass::text FROM pg_inherits i WHERE i.inhrelid = c.oid ORDER BY i.inhseqno) AS parenttables,
                           ARRAY(SELECT r.rulename::text FROM pg_rewrite r WHERE r.ev_class = c.oid AND r.rulename <> '_RETURN') AS rules,
                           p.partstrat, pg_get_partkeydef(c.oid) AS partitionkey,
                           ARRAY(SELECT a.attname::text FROM unnest(p.partattrs::int2[]) k JOIN pg_attribute a ON a.attrelid = c.oid AND a.attnum = k) AS partitioncolumns
                    FROM pg_class c LEFT JOIN pg_partitioned_table p ON p.partrelid = c.oid ORDER BY c.oid").ToDictionary(r => r.Oid),
                PgNamespaces = Read<PgNamespace>(connection,
                    "SELECT oid, nspname, nspowner, coalesce(nspacl, acldefault('n', nspowner))::text[] AS nspacl FROM pg_namespace ORDER BY oid").ToDictionary(r => r.Oid),
                PgTypes = Read<PgType>(connection, @"
                    SELECT t.oid, t.typname, t.typnamespace, t.typtype::text AS typtype, t.typrelid, t.typnotnull, t.typdefault, coalesce(t.typacl, acldefault('T', t.typowner))::text[] AS typacl,
                           CASE WHEN t.typtype = 'd' THEN format_type(t.typbasetype, t.typtypmod) END AS basetype,
                           ARRAY(SELECT e.enumlabel::text FROM pg_enum e WHERE e.enumtypid = t.oid ORDER BY e.enumsortorder) AS enumlabels
                    FROM pg_type t ORDER BY t.oid").ToDictionary(r => r.Oid),
                PgDepends = Read<PgDepend>(connection,
                    "SELECT classid, objid, refclassid, refobjid FROM pg_depend WHERE deptype = 'e'"),
                PgDatabases = Read<PgDatabase>(connection, @"
                    SELECT oid, datname, datdba, pg_encoding_to_char(encoding) AS encoding, datcollate, datctype, datconnlimit, coalesce(datacl, acldefault('d', datdba))::text[] AS datacl
                    FROM pg_database WHERE datname = current_database()").ToDictionary(r => r.Oid),
                PgAccessMethods = Read<PgAccessMethod>(connection, @"
                    SELECT a.oid, a.amname, a.amtype, a.amhandler::regproc::text AS amhandler, n.nspname
                    FROM pg_am a JOIN pg_proc p ON p.oid = a.amhandler JOIN pg_namespace n ON n.oid = p.pronamespace ORDER BY a.oid").ToDictionary(r => r.Oid),
                PgAggregates = Read<PgAggregate>(connection, @"
                    SELECT a.aggfnoid::oid AS aggfnoid, p.proname AS aggname, n.nspname AS aggschema, pg_get_function_arguments(a.aggfnoid) AS arguments,
                           a.aggtransfn::regproc::text AS aggtransfn, format_type(a.aggtranstype, NULL) AS statetype,
                           a.aggfinalfn::regproc::text AS aggfinalfn, a.agginitval
                    FROM pg_aggregate a JOIN pg_proc p ON p.oid = a.aggfnoid JOIN pg_namespace n ON n.oid = p.pronamespace ORDER BY 1"),
                PgCasts = Read<PgCast>(connection,
                    "SELECT oid, castsource, casttarget, castfunc::regproc::text AS castfunc, castcontext, castmethod FROM pg_cast ORDER BY oid").ToDictionary(r => r.Oid),
                PgCollations = Read<PgCollation>(connection,
                    "SELECT oid, collname, collnamespace, collprovider, collisdeterministic, collcollate, collctype FROM pg_collation ORDER BY oid").ToDictionary(r => r.Oid),
                PgConversions = Read<PgConversion>(connection, @"
                    SELECT oid, conname, connamespace, pg_encoding_to_char(conforencoding) AS conforencoding,
                           pg_encoding_to_char(contoencoding) AS contoencoding, conproc::regproc::text AS conproc, condefault
                    FROM pg_conversion ORDER BY oid").ToDictionary(r => r.Oid),
                PgEventTriggers = Read<PgEventTrigger>(connection,
                    "SELECT oid, evtname, evtevent, evtfoid::regproc::text AS evtfoid, evtenabled, evttags FROM pg_event_trigger ORDER BY oid"),
                PgExtensions = Read<PgExtension>(connection,
                    "SELECT oid, extname, extnamespace, extversion FROM pg_extension ORDER BY oid").ToDictionary(r => r.Oid),
                PgForeignDataWrappers = Read<PgForeignDataWrapper>(connection, @"
                    SELECT oid, fdwname, fdwhandler::regproc::text AS fdwhandler, fdwvalidator::regproc::text AS fdwvalidator, coalesce(fdwacl, acldefault('F', fdwowner))::text[] AS fdwacl, fdwoptions
                    FROM pg_foreign_data_wrapper ORDER BY oid").ToDictionary(r => r.Oid),
                PgForeignServers = Read<PgForeignServer>(connection,
                    "SELECT oid, srvname, srvfdw, srvtype, srvversion, coalesce(srvacl, acldefault('S', srvowner))::text[] AS srvacl, srvoptions FROM pg_foreign_server ORDER BY oid").ToDictionary(r => r.Oid),
                PgForeignTables = Read<PgForeignTable>(connection,
                    "SELECT ftrelid, ftserver, ftoptions FROM pg_foreign_table ORDER BY ftrelid"),
                // The indexes of TOAST tables are left out: they are named after their table's oid,
                // which differs between databases.
                PgIndexes = Read<PgIndex>(connection, @"
                    SELECT i.indexrelid, i.indrelid, i.indisunique, pg_get_expr(i.indpred, i.indrelid) AS predicate,
                           EXISTS (SELECT 1 FROM pg_constraint k WHERE k.conindid = i.indexrelid AND k.contype IN ('p', 'u', 'x')) AS indisconstraint,
                           ARRAY(SELECT pg_get_indexdef(i.indexrelid, k, true) FROM generate_series(1, i.indnkeyatts) k) AS columns
                    FROM pg_index i JOIN pg_class c ON c.oid = i.indexrelid
                    WHERE c.relnamespace <> 'pg_toast'::regnamespace ORDER BY 1").ToDictionary(r => r.IndexRelId),
                PgOperators = Read<PgOperator>(connection, @"
                    SELECT o.oid, o.oprname, n.nspname AS oprnamespace, o.oprcode::regproc::text AS oprcode,
                           CASE WHEN o.oprleft <> 0 THEN format_type(o.oprleft, NULL) END AS oprleft,
                           CASE WHEN o.oprright <> 0 THEN format_type(o.oprright, NULL) END AS oprright,
                           format_type(o.oprresult, NULL) AS oprresult,
                           NULLIF(o.oprcom, 0)::regoperator::text AS oprcom, NULLIF(o.oprnegate, 0)::regoperator::text AS oprnegate
                    FROM pg_operator o JOIN pg_namespace n ON n.oid = o.oprnamespace ORDER BY o.oid").ToDictionary(r => r.Oid),
                PgOpFamilies = Read<PgOpFamily>(connection,
                    "SELECT oid, opfname, opfnamespace, opfmethod FROM pg_opfamily ORDER BY oid").ToDictionary(r => r.Oid),
                PgPolicies = Read<PgPolicy>(connection, @"
                    SELECT p.oid, p.polname, p.polrelid, p.polcmd, p.polpermissive,
                           ARRAY(SELECT CASE WHEN r = 0 THEN 'PUBLIC' ELSE r::regrole::text END FROM unnest(p.polroles) r) AS polroles,
                           pg_get_expr(p.polqual, p.polrelid) AS polqual, pg_get_expr(p.polwithcheck, p.polrelid) AS polwithcheck
                    FROM pg_policy p ORDER BY p.oid").GroupBy(r => r.PolRelId).ToDictionary(g => g.Key, g => g.ToList()),
                PgProcs = Read<PgProc>(connection, @"
                    SELECT p.oid, p.proname, p.pronamespace, p.prokind, p.proargtypes::text AS proargtypes, format_type(p.prorettype, NULL) AS prorettype,
                           l.lanname, p.prosrc, p.provolatile, p.proargnames, p.proargmodes::text[] AS proargmodes, coalesce(p.proacl, acldefault('f', p.proowner))::text[] AS proacl,
                           ARRAY(SELECT format_type(t, NULL) FROM unnest(coalesce(p.proallargtypes, p.proargtypes::oid[])) WITH ORDINALITY u(t, n) ORDER BY n) AS argumenttypes
                    FROM pg_proc p JOIN pg_language l ON l.oid = p.prolang ORDER BY p.oid").ToDictionary(r => r.Oid),
                PgPublications = Read<PgPublication>(connection, @"
                    SELECT p.oid, p.pubname, p.puballtables, p.pubinsert, p.pubupdate, p.pubdelete, p.pubtruncate,
                           ARRAY(SELECT t.schemaname || '.' || t.tablename FROM pg_publication_tables t WHERE t.pubname = p.pubname ORDER BY 1) AS tables
                    FROM pg_publication p ORDER BY p.oid").ToDictionary(r => r.Oid),
                PgRoles = Read<PgRole>(connection, @"
                    SELECT r.oid, r.rolname, r.rolsuper, r.rolinherit, r.rolcreaterole, r.rolcreatedb, r.rolcanlogin, r.rolreplication, r.rolbypassrls, r.rolconnlimit,
                           ARRAY(SELECT m.member::regrole::text FROM pg_auth_members m WHERE m.roleid = r.oid ORDER BY 1) AS members
                    FROM pg_roles r ORDER BY r.oid").ToDictionary(r => r.Oid),
                PgSequences = Read<PgSequence>(connection, @"
                    SELECT seqrelid, format_type(seqtypid, NULL) AS datatype, seqstart, seqincrement, seqmax, seqmin, seqcache, seqcycle
                    FROM pg_sequence ORDER BY seqrelid").ToDictionary(r => r.SeqRelId),
                PgStatisticsEx = Read<PgStatisticExt>(connection, @"
                    SELECT s.oid, s.stxname, s.stxnamespace, s.stxrelid, s.stxkind::text[] AS stxkind,
                           ARRAY(SELECT a.attname::text FROM unnest(s.stxkeys::int2[]) k JOIN pg_attribute a ON a.attrelid = s.stxrelid AND a.attnum = k) AS columns
                    FROM pg_statistic_ext s ORDER BY s.oid"),
                PgSubscriptions = Read<PgSubscription>(connection, @"
                    SELECT s.oid, s.subname, s.subenabled, s.subconninfo, s.subslotname, s.subpublications
                    FROM pg_subscription s JOIN pg_database d ON d.oid = s.subdbid WHERE d.datname = current_database() ORDER BY s.oid").ToDictionary(r => r.Oid),
                PgTablespaces = Read<PgTablespace>(connection,
                    "SELECT oid, spcname, spcowner, pg_tablespace_location(oid) AS location, coalesce(spcacl, acldefault('t', spcowner))::text[] AS spcacl, spcoptions FROM pg_tablespace ORDER BY oid").ToDictionary(r => r.Oid),
                PgTriggers = Read<PgTrigger>(connection, @"
                    SELECT t.oid, t.tgname, t.tgrelid, t.tgtype, t.tgenabled, t.tgisinternal, t.tgfoid::regproc::text AS tgfoid,
                           CASE WHEN t.tgqual IS NOT NULL THEN (regexp_match(pg_get_triggerdef(t.oid), ' WHEN \((.*)\) EXECUTE '))[1] END AS condition,
                           c.relname AS relationname, n.nspname AS relationnspname
                    FROM pg_trigger t JOIN pg_class c ON c.oid = t.tgrelid JOIN pg_namespace n ON n.oid = c.relnamespace ORDER BY t.oid").ToDictionary(r => r.Oid),
                PgTsConfigs = Read<PgTsConfig>(connection, @"
                    SELECT c.oid, c.cfgname, c.cfgnamespace, c.cfgparser,
                           ARRAY(SELECT t.alias || ': ' || string_agg(m.mapdict::regdictionary::text, ', ' ORDER BY m.mapseqno)
                                 FROM pg_ts_config_map m JOIN ts_token_type(c.cfgparser) t ON t.tokid = m.maptokentype
                                 WHERE m.mapcfg = c.oid GROUP BY t.alias ORDER BY t.alias) AS mappings
                    FROM pg_ts_config c ORDER BY c.oid").ToDictionary(r => r.Oid),
                PgTsDictionaries = Read<PgTsDict>(connection,
                    "SELECT oid, dictname, dictnamespace, dicttemplate, dictinitoption FROM pg_ts_dict ORDER BY oid").ToDictionary(r => r.Oid),
                PgTsParsers = Read<PgTsParser>(connection, @"
                    SELECT oid, prsname, prsnamespace, prsstart::regproc::text AS prsstart, prstoken::regproc::text AS prstoken, prsend::regproc::text AS prsend,
                           prsheadline::regproc::text AS prsheadline, prslextype::regproc::text AS prslextype
                    FROM pg_ts_parser ORDER BY oid").ToDictionary(r => r.Oid),
                PgTsTemplates = Read<PgTsTemplate>(connection,
                    "SELECT oid, tmplname, tmplnamespace, tmplinit::regproc::text AS tmplinit, tmpllexize::regproc::text AS tmpllexize FROM pg_ts_template ORDER BY oid").ToDictionary(r => r.Oid),
                PgUserMappings = Read<PgUserMapping>(connection,
                    "SELECT umid, srvname, usename, umoptions FROM pg_user_mappings ORDER BY umid").ToDictionary(r => r.UmId),
                PgAttributes = Read<PgAttribute>(connection, @"
                    SELECT a.attrelid, a.attname, format_type(a.atttypid, a.atttypmod) AS datatype, a.attnotnull,
                           pg_get_expr(d.adbin, d.adrelid) AS ""default"", a.attoptions, a.attacl::text[] AS attacl
                    FROM pg_attribute a JOIN pg_class c ON c.oid = a.attrelid LEFT JOIN pg_attrdef d ON d.adrelid = a.attrelid AND d.adnum = a.attnum
                    WHERE a.attnum > 0 AND NOT a.attisdropped AND c.relkind IN ('r', 'p', 'f', 'c') ORDER BY a.attrelid, a.attnum"),
                PgConstraints = Read<PgConstraint>(connection, @"
                    SELECT c.oid, c.conname, c.contype, c.conrelid, c.contypid, pg_get_constraintdef(c.oid) AS definition,
                           ARRAY(SELECT a.attname::text FROM unnest(c.conkey) k JOIN pg_attribute a ON a.attrelid = c.conrelid AND a.attnum = k) AS columns
                    FROM pg_constraint c ORDER BY c.oid")
            };
            // This is a filtered copy of the dictionary, but the PgClass objects are shared with
            // PgClasses; e.g. a class with oid 16384 is kept and one with 16383 is left out.
            catalog.NonSystemClasses = catalog.PgClasses.Where(c => c.Key.Value >= 16384).ToDictionary(c => c.Key, c => c.Value);
            return catalog;
        }

        /// <summary>
        /// Reads each row into a T, setting the property named like each column (case ignored);
        /// oid values become Oid and nulls leave the property at its default.
        /// </summary>
        private static List<T> Read<T>(NpgsqlConnection connection, string sql) where T : new()
        {
            // The command and its reader are disposed when Read returns, after every row has been
            // read.
            using var command = new NpgsqlCommand(sql, connection);
            using var reader = command.ExecuteReader();
            // Columns are matched to properties once per query, not once per row, e.g. column
            // relname fills PgClass.RelName; a column with no such property throws before any row
            // is read.
            var properties = Enumerable.Range(0, reader.FieldCount)
                .Select(i => typeof(T).GetProperty(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                             ?? throw new InvalidOperationException($"{typeof(T).Name} has no property for column {reader.GetName(i)}"))
                .ToArray();
            var rows = new List<T>();
            // Rows are added in result order, so the lists keep the query's ORDER BY.
            while (reader.Read())
            {
                var row = new T();
                for (var i = 0; i < properties.Length; i++)
                {
                    // A null leaves the property at its default: null for strings and arrays, Oid
                    // 0 for Oid, '\0' for char and false for bool.
                    if (reader.IsDBNull(i))
                        continue;
                    var value = reader.GetValue(i);
                    // Only Oid properties are converted, and the unboxing cast needs the value to
                    // be a uint, which Npgsql returns for an oid column. Any other value is
                    // assigned as returned, so its runtime type must fit the property, e.g. a
                    // text[] column into string[].
                    properties[i].SetValue(row, properties[i].PropertyType == typeof(Oid) ? new Oid((uint)value) : value);
                }

                rows.Add(row);
            }

            return rows;
        }
    }
}

/*
 * Row classes for the catalogs that PgCatalog loads. Each one is a plain mutable class, filled
 * through its setters by PgCatalog's reflection-based Read, and holds no logic apart from the
 * RelationKind and TypeType conversions. Oid properties refer to rows in other catalogs of the
 * same PgCatalog. Columns read as text, such as regproc names, formatted types and schema names,
 * hold names instead of oids. A column that was null in the database leaves its property at its C#
 * default.
 */
namespace Catalogs
{
    // One row class per catalog; each property is named after the column (or the computed
    // column) that PgCatalog.Load reads into it.

    public class PgClass
    {
        public Oid Oid { get; set; }
        public string RelName { get; set; }
        /// <summary>
        /// Key into PgNamespaces.
        /// </summary>
        public Oid RelNamespace { get; set; }
        /// <summary>
        /// The one-character relkind, read as text.
        /// </summary>
        public string RelKind { get; set; }
        /// <summary>
        /// Oid 0 for relations that have no access method.
        /// </summary>
        public Oid RelAm { get; set; }
        /// <summary>
        /// Never null after Load, because a null relacl is replaced by the default privileges.
        /// </summary>
        public string[] RelAcl { get; set; }
        public string[] RelOptions { get; set; }
        public string ViewDefinition { get; set; }
        /// <summary>
        /// Parent tables as regclass text, in inhseqno order.
        /// </summary>
        public string[] ParentTables { get; set; }
        public string[] Rules { get; set; }
        /// <summary>
        /// '\0' when the relation is not partitioned, because the left join then yields a null
        /// partstrat that Read skips.
        /// </summary>
        public char PartStrat { get; set; }
        public string PartitionKey { get; set; }
        /// <summary>
        /// Names of the plain key columns; an expression key part has attnum 0, matches no column
        /// and is left out.
        /// </summary>
        public string[] PartitionColumns { get; set; }
        /// <summary>
        /// Casts the first character of RelKind to RelationKind by its character code, e.g. "r"
        /// gives 114; RelKind must be set and non-empty, as it is for every row Load reads, since
        /// relkind is never null.
        /// </summary>
        public RelationKind RelationKind => (RelationKind)RelKind[0];
    }

    public class PgNamespace
    {
        public Oid Oid { get; set; }
        public string NspName { get; set; }
        public Oid NspOwner { get; set; }
        public string[] NspAcl { get; set; }
    }

    public class PgType
    {
        public Oid Oid { get; set; }
        public string TypName { get; set; }
        public Oid TypNamespace { get; set; }
        public string TypType { get; set; }
        /// <summary>
        /// Oid 0 unless the type is the composite row type of a relation.
        /// </summary>
        public Oid TypRelId { get; set; }
        /// <summary>
        /// Domain base type with its modifier as format_type prints it, e.g. character varying(10);
        /// null for types other than domains.
        /// </summary>
        public string BaseType { get; set; }
        public bool TypNotNull { get; set; }
        public string TypDefault { get; set; }
        public string[] TypAcl { get; set; }
        public string[] EnumLabels { get; set; }
        /// <summary>
        /// Casts the first character of TypType to TypeType by its character code, so TypType must
        /// be set and non-empty.
        /// </summary>
        public TypeType TypeType => (TypeType)TypType[0];
    }

    /// <summary>
    /// A pg_depend row of type 'e': the object belongs to an extension.
    /// </summary>
    public class PgDepend
    {
        /// <summary>
        /// Oid of the catalog that holds the member object.
        /// </summary>
        public Oid ClassId { get; set; }
        public Oid ObjId { get; set; }
        /// <summary>
        /// Oid of pg_extension, since an 'e' dependency always points at an extension.
        /// </summary>
        public Oid RefClassId { get; set; }
        /// <summary>
        /// Key into PgExtensions.
        /// </summary>
        public Oid RefObjId { get; set; }
    }

    public class PgDatabase
    {
        public Oid Oid { get; set; }
        public string DatName { get; set; }
        /// <summary>
        /// Owner role oid, a key into PgRoles.
        /// </summary>
        public Oid DatDba { get; set; }
        public string Encoding { get; set; }
        public string DatCollate { get; set; }
        public string DatCtype { get; set; }
        /// <summary>
        /// -1 means no connection limit.
        /// </summary>
        public int DatConnLimit { get; set; }
        public string[] DatAcl { get; set; }
    }

    public class PgAccessMethod
    {
        public Oid Oid { get; set; }
        public string AmName { get; set; }
        /// <summary>
        /// 'i' for an index access method, 't' for a table access method.
        /// </summary>
        public char AmType { get; set; }
        /// <summary>
        /// Handler function as regproc text.
        /// </summary>
        public string AmHandler { get; set; }

        /// <summary>
        /// The schema of the handler function.
        /// </summary>
        public string NspName { get; set; }
    }

    public class PgAggregate
    {
        public Oid AggFnOid { get; set; }
        public string AggName { get; set; }
        public string AggSchema { get; set; }
        /// <summary>
        /// Argument list as pg_get_function_arguments prints it.
        /// </summary>
        public string Arguments { get; set; }
        public string AggTransFn { get; set; }
        /// <summary>
        /// Transition state type as format_type prints it.
        /// </summary>
        public string StateType { get; set; }
        /// <summary>
        /// '-' when the aggregate has no final function.
        /// </summary>
        public string AggFinalFn { get; set; }
        /// <summary>
        /// Null when the aggregate has no initial value.
        /// </summary>
        public string AggInitVal { get; set; }
    }

    public class PgCast
    {
        public Oid Oid { get; set; }
        /// <summary>
        /// Type oid, a key into PgTypes, as is CastTarget.
        /// </summary>
        public Oid CastSource { get; set; }
        public Oid CastTarget { get; set; }
        /// <summary>
        /// '-' when the cast has no function.
        /// </summary>
        public string CastFunc { get; set; }
        /// <summary>
        /// 'e' explicit, 'a' assignment or 'i' implicit.
        /// </summary>
        public char CastContext { get; set; }
        /// <summary>
        /// 'f' function, 'i' input/output conversion or 'b' binary-coercible.
        /// </summary>
        public char CastMethod { get; set; }
    }

    public class PgCollation
    {
        public Oid Oid { get; set; }
        public string CollName { get; set; }
        public Oid CollNamespace { get; set; }
        /// <summary>
        /// 'd' default, 'c' libc or 'i' ICU.
        /// </summary>
        public char CollProvider { get; set; }
        public bool CollIsDeterministic { get; set; }
        public string CollCollate { get; set; }
        public string CollCtype { get; set; }
    }

    public class PgConversion
    {
        public Oid Oid { get; set; }
        public string ConName { get; set; }
        public Oid ConNamespace { get; set; }
        /// <summary>
        /// Encoding names, not numbers.
        /// </summary>
        public string ConForEncoding { get; set; }
        public string ConToEncoding { get; set; }
        public string ConProc { get; set; }
        public bool ConDefault { get; set; }
    }

    public class PgEventTrigger
    {
        public Oid Oid { get; set; }
        public string EvtName { get; set; }
        public string EvtEvent { get; set; }
        public string EvtFoid { get; set; }
        public char EvtEnabled { get; set; }
        /// <summary>
        /// Null when the trigger fires for every command tag.
        /// </summary>
        public string[] EvtTags { get; set; }
    }

    public class PgExtension
    {
        public Oid Oid { get; set; }
        public string ExtName { get; set; }
        public Oid ExtNamespace { get; set; }
        public string ExtVersion { get; set; }
    }

    public class PgForeignDataWrapper
    {
        public Oid Oid { get; set; }
        public string FdwName { get; set; }
        /// <summary>
        /// '-' when no handler is set; the same holds for FdwValidator.
        /// </summary>
        public string FdwHandler { get; set; }
        public string FdwValidator { get; set; }
        public string[] FdwAcl { get; set; }
        public string[] FdwOptions { get; set; }
    }

    public class PgForeignServer
    {
        public Oid Oid { get; set; }
        public string SrvName { get; set; }
        /// <summary>
        /// Key into PgForeignDataWrappers.
        /// </summary>
        public Oid SrvFdw { get; set; }
        public string SrvType { get; set; }
        public string SrvVersion { get; set; }
        public string[] SrvAcl { get; set; }
        public string[] SrvOptions { get; set; }
    }

    public class PgForeignTable
    {
        /// <summary>
        /// The foreign table's pg_class oid, a key into PgClasses.
        /// </summary>
        public Oid FtRelId { get; set; }
        /// <summary>
        /// Key into PgForeignServers.
        /// </summary>
        public Oid FtServer { get; set; }
        public string[] FtOptions { get; set; }
    }

    public class PgIndex
    {
        /// <summary>
        /// The index's own pg_class oid, which keys PgCatalog.PgIndexes.
        /// </summary>
        public Oid IndexRelId { get; set; }
        /// <summary>
        /// Oid of the table that is indexed.
        /// </summary>
        public Oid IndRelId { get; set; }
        public bool IndIsUnique { get; set; }

        /// <summary>
        /// True when the index backs a primary key, unique or exclusion constraint.
        /// </summary>
        public bool IndIsConstraint { get; set; }

        /// <summary>
        /// Deparsed WHERE clause of a partial index, null for a full index.
        /// </summary>
        public string Predicate { get; set; }
        /// <summary>
        /// One pretty-printed definition for each key column from 1 to indnkeyatts, so included
        /// non-key columns are not listed; an expression column shows its expression.
        /// </summary>
        public string[] Columns { get; set; }
    }

    public class PgOperator
    {
        public Oid Oid { get; set; }
        public string OprName { get; set; }

        /// <summary>
        /// The name of the operator's schema.
        /// </summary>
        public string OprNamespace { get; set; }

        public string OprCode { get; set; }
        /// <summary>
        /// Null for a prefix operator, whose oprleft is zero.
        /// </summary>
        public string OprLeft { get; set; }
        public string OprRight { get; set; }
        public string OprResult { get; set; }
        /// <summary>
        /// Null when there is no commutator, otherwise regoperator text with argument types;
        /// OprNegate works the same way.
        /// </summary>
        public string OprCom { get; set; }
        public string OprNegate { get; set; }
    }

    public class PgOpFamily
    {
        public Oid Oid { get; set; }
        public string OpfName { get; set; }
        public Oid OpfNamespace { get; set; }
        /// <summary>
        /// Key into PgAccessMethods.
        /// </summary>
        public Oid OpfMethod { get; set; }
    }

    public class PgPolicy
    {
        public Oid Oid { get; set; }
        public string PolName { get; set; }
        /// <summary>
        /// Oid of the table, which PgCatalog.PgPolicies groups by.
        /// </summary>
        public Oid PolRelId { get; set; }
        /// <summary>
        /// '*' for all commands, or 'r' SELECT, 'a' INSERT, 'w' UPDATE, 'd' DELETE.
        /// </summary>
        public char PolCmd { get; set; }
        public bool PolPermissive { get; set; }
        /// <summary>
        /// Role names, with a zero oid shown as "PUBLIC".
        /// </summary>
        public string[] PolRoles { get; set; }
        /// <summary>
        /// Deparsed USING expression, null when there is none; PolWithCheck holds the WITH CHECK
        /// expression in the same way.
        /// </summary>
        public string PolQual { get; set; }
        public string PolWithCheck { get; set; }
    }

    public class PgProc
    {
        public Oid Oid { get; set; }
        public string ProName { get; set; }
        public Oid ProNamespace { get; set; }
        /// <summary>
        /// 'f' function, 'p' procedure, 'a' aggregate or 'w' window function.
        /// </summary>
        public char ProKind { get; set; }

        /// <summary>
        /// The input argument type oids, separated by spaces.
        /// </summary>
        public string ProArgTypes { get; set; }

        /// <summary>
        /// Return type as format_type prints it.
        /// </summary>
        public string ProRetType { get; set; }
        public string LanName { get; set; }
        public string ProSrc { get; set; }
        /// <summary>
        /// 'i' immutable, 's' stable or 'v' volatile.
        /// </summary>
        public char ProVolatile { get; set; }
        public string[] ProArgNames { get; set; }
        /// <summary>
        /// Null when every argument is IN, because proargmodes is then null.
        /// </summary>
        public string[] ProArgModes { get; set; }
        /// <summary>
        /// Includes OUT arguments whenever proallargtypes is set.
        /// </summary>
        public string[] ArgumentTypes { get; set; }
        public string[] ProAcl { get; set; }
    }

    public class PgPublication
    {
        public Oid Oid { get; set; }
        public string PubName { get; set; }
        public bool PubAllTables { get; set; }
        public bool PubInsert { get; set; }
        public bool PubUpdate { get; set; }
        public bool PubDelete { get; set; }
        public bool PubTruncate { get; set; }
        /// <summary>
        /// Sorted "schema.table" names.
        /// </summary>
        public string[] Tables { get; set; }
    }

    public class PgRole
    {
        public Oid Oid { get; set; }
        public string RolName { get; set; }
        public bool RolSuper { get; set; }
        public bool RolInherit { get; set; }
        public bool RolCreateRole { get; set; }
        public bool RolCreateDb { get; set; }
        public bool RolCanLogin { get; set; }
        public bool RolReplication { get; set; }
        public bool RolBypassRls { get; set; }
        /// <summary>
        /// -1 means no connection limit.
        /// </summary>
        public int RolConnLimit { get; set; }
        /// <summary>
        /// Names of the member roles, sorted.
        /// </summary>
        public string[] Members { get; set; }
    }

    public class PgSequence
    {
        public Oid SeqRelId { get; set; }
        /// <summary>
        /// Sequence type as format_type prints it.
        /// </summary>
        public string DataType { get; set; }
        /// <summary>
        /// The pg_sequence values are int8, hence long.
        /// </summary>
        public long SeqStart { get; set; }
        public long SeqIncrement { get; set; }
        public long SeqMax { get; set; }
        public long SeqMin { get; set; }
        public long SeqCache { get; set; }
        public bool SeqCycle { get; set; }
    }

    public class PgStatisticExt
    {
        public Oid Oid { get; set; }
        public string StxName { get; set; }
        public Oid StxNamespace { get; set; }
        public Oid StxRelId { get; set; }
        /// <summary>
        /// Kind letters as stored in stxkind.
        /// </summary>
        public string[] StxKind { get; set; }
        /// <summary>
        /// Column names resolved from stxkeys.
        /// </summary>
        public string[] Columns { get; set; }
    }

    public class PgSubscription
    {
        public Oid Oid { get; set; }
        public string SubName { get; set; }
        public bool SubEnabled { get; set; }
        public string SubConnInfo { get; set; }
        /// <summary>
        /// Null when the subscription has no replication slot.
        /// </summary>
        public string SubSlotName { get; set; }
        public string[] SubPublications { get; set; }
    }

    public class PgTablespace
    {
        public Oid Oid { get; set; }
        public string SpcName { get; set; }
        public Oid SpcOwner { get; set; }
        public string Location { get; set; }
        public string[] SpcAcl { get; set; }
        public string[] SpcOptions { get; set; }
    }

    public class PgTsConfig
    {
        public Oid Oid { get; set; }
        public string CfgName { get; set; }
        public Oid CfgNamespace { get; set; }
        /// <summary>
        /// Key into PgTsParsers.
        /// </summary>
        public Oid CfgParser { get; set; }

        /// <summary>
        /// One "token: dictionaries" entry per mapped token type.
        /// </summary>
        public string[] Mappings { get; set; }
    }

    public class PgTsDict
    {
        public Oid Oid { get; set; }
        public string DictName { get; set; }
        public Oid DictNamespace { get; set; }
        /// <summary>
        /// Key into PgTsTemplates.
        /// </summary>
        public Oid DictTemplate { get; set; }
        /// <summary>
        /// Null when the dictionary has no options.
        /// </summary>
        public string DictInitOption { get; set; }
    }

    public class PgTsParser
    {
        public Oid Oid { get; set; }
        public string PrsName { get; set; }
        public Oid PrsNamespace { get; set; }
        public string PrsStart { get; set; }
        public string PrsToken { get; set; }
        public string PrsEnd { get; set; }
        /// <summary>
        /// '-' when the parser has no headline function.
        /// </summary>
        public string PrsHeadline { get; set; }
        public string PrsLexType { get; set; }
    }

    public class PgTsTemplate
    {
        public Oid Oid { get; set; }
        public string TmplName { get; set; }
        public Oid TmplNamespace { get; set; }
        public string TmplInit { get; set; }
        public string TmplLexize { get; set; }
    }

    public class PgTrigger
    {
        public Oid Oid { get; set; }
        public string TgName { get; set; }
        public Oid TgRelId { get; set; }
        /// <summary>
        /// Bit mask of timing, level and events as pg_trigger stores it.
        /// </summary>
        public short TgType { get; set; }
        public char TgEnabled { get; set; }
        public bool TgIsInternal { get; set; }
        public string TgFoid { get; set; }
        /// <summary>
        /// Text of the WHEN condition without its outer parentheses, null when there is none.
        /// </summary>
        public string Condition { get; set; }
        /// <summary>
        /// Name of the trigger's table; RelationNspName is that table's schema name.
        /// </summary>
        public string RelationName { get; set; }
        public string RelationNspName { get; set; }
    }

    public class PgUserMapping
    {
        public Oid UmId { get; set; }
        public string SrvName { get; set; }
        /// <summary>
        /// "public" for a mapping that applies to PUBLIC.
        /// </summary>
        public string UseName { get; set; }
        public string[] UmOptions { get; set; }
    }

    public class PgAttribute
    {
        /// <summary>
        /// Key into PgClasses.
        /// </summary>
        public Oid AttRelId { get; set; }
        public string AttName { get; set; }
        /// <summary>
        /// Column type with its modifier as format_type prints it, e.g. numeric(10,2).
        /// </summary>
        public string DataType { get; set; }
        public bool AttNotNull { get; set; }
        /// <summary>
        /// Deparsed default expression, null when the column has no default.
        /// </summary>
        public string Default { get; set; }
        public string[] AttOptions { get; set; }
        /// <summary>
        /// Read without a default, so unlike the other ACL properties it stays null for a column
        /// without column privileges.
        /// </summary>
        public string[] AttAcl { get; set; }
    }

    public class PgConstraint
    {
        public Oid Oid { get; set; }
        public string ConName { get; set; }
        /// <summary>
        /// 'c' check, 'f' foreign key, 'p' primary key, 'u' unique, 't' constraint trigger or 'x'
        /// exclusion.
        /// </summary>
        public char ConType { get; set; }
        /// <summary>
        /// Oid 0 for a domain constraint.
        /// </summary>
        public Oid ConRelId { get; set; }
        /// <summary>
        /// Oid 0 for a table constraint.
        /// </summary>
        public Oid ConTypId { get; set; }
        /// <summary>
        /// Constraint definition as pg_get_constraintdef prints it.
        /// </summary>
        public string Definition { get; set; }
        /// <summary>
        /// Empty for a domain constraint.
        /// </summary>
        public string[] Columns { get; set; }
    }
}

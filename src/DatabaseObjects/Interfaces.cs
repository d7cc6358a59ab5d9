// One interface per kind of compared object. They hold only what the builders call; the compared
// properties live on the classes in DatabaseObjects.Postgres.
namespace DatabaseObjects
{
    /// <summary>
    /// These marker interfaces add nothing to IDatabaseObject. One class can implement several of
    /// them and be used as a child of each kind.
    /// </summary>
    public interface IAccessMethod : IDatabaseObject { }
    public interface IAggregate : IDatabaseObject { }
    public interface ICast : IDatabaseObject { }
    public interface ICollation : IDatabaseObject { }
    public interface IColumn : IDatabaseObject { }
    public interface ICompositeType : IDatabaseObject { }
    public interface IConversion : IDatabaseObject { }
    public interface IDomain : IDatabaseObject { }
    public interface IEnum : IDatabaseObject { }
    public interface IEnumLabel : IDatabaseObject { }
    public interface IEventTrigger : IDatabaseObject { }
    public interface IExtension : IDatabaseObject { }
    public interface IForeignDataWrapper : IDatabaseObject { }
    public interface IForeignServer : IDatabaseObject { }
    public interface IForeignTable : IDatabaseObject { }
    public interface IFunctionArgument : IDatabaseObject { }
    public interface IIndex : IDatabaseObject { }
    public interface IMaterializedView : IDatabaseObject { }
    public interface IOperator : IDatabaseObject { }
    public interface IOperatorFamily : IDatabaseObject { }
    public interface IPolicy : IDatabaseObject { }
    public interface IPublication : IDatabaseObject { }
    public interface IRole : IDatabaseObject { }
    public interface ISchema : IDatabaseObject { }
    public interface ISequence : IDatabaseObject { }
    public interface IStatistics : IDatabaseObject { }
    public interface ISubscription : IDatabaseObject { }
    public interface ITableSpace : IDatabaseObject { }
    public interface ITextSearchConfiguration : IDatabaseObject { }
    public interface ITextSearchDictionary : IDatabaseObject { }
    public interface ITextSearchParser : IDatabaseObject { }
    public interface ITextSearchTemplate : IDatabaseObject { }
    public interface ITrigger : IDatabaseObject { }
    public interface IUserMapping : IDatabaseObject { }

    /// <summary>
    /// Option implements IStorageParameter and IAttributeOption, so storage parameters and column
    /// options compare as name/value children.
    /// </summary>
    public interface ICheckConstraint : IDatabaseObject { }
    public interface IPrimaryKeyConstraint : IDatabaseObject { }
    public interface IUniqueConstraint : IDatabaseObject { }
    public interface IForeignKeyConstraint : IDatabaseObject { }
    public interface IPartitionedTableOptions : IDatabaseObject { }
    public interface IStorageParameter : IDatabaseObject { }
    public interface IAttributeOption : IDatabaseObject { }

    // Objects that are compared by name alone.
    public interface IColumnName : IDatabaseObject { }
    /// <summary>
    /// NamedObject implements these name-only interfaces. Its SchemaName is never compared, so Name
    /// is its only compared property, and a renamed reference shows up as an OnlyInX child and an
    /// OnlyInY child.
    /// </summary>
    public interface IDataTypeName : IDatabaseObject { }
    public interface IForeignServerName : IDatabaseObject { }
    public interface IFunctionName : IDatabaseObject { }
    public interface IOperatorName : IDatabaseObject { }
    public interface IParentTableName : IDatabaseObject { }
    public interface IRoleName : IDatabaseObject { }
    public interface IRuleName : IDatabaseObject { }
    public interface ITableName : IDatabaseObject { }
    public interface ITriggerEvent : IDatabaseObject { }

    /// <summary>
    /// Oid is a uint, and ComparisonPreparer never compares that type, so tables that differ only
    /// in Oid still compare Equal.
    /// </summary>
    public interface ITable : IDatabaseObject
    {
        uint Oid { get; }
    }

    /// <summary>
    /// BaseName is a string, so ComparisonPreparer compares it on any class that exposes it
    /// publicly.
    /// </summary>
    public interface IFunction : IDatabaseObject
    {
        /// <summary>
        /// The function's name without its argument types.
        /// </summary>
        string BaseName { get; }
    }
}

namespace Comparing.ComparableDatabaseObjects.Interfaces
{
    /// <summary>
    /// These two interfaces live in another namespace but still extend
    /// DatabaseObjects.IDatabaseObject, so their objects pair by Name and SchemaName like the rest.
    /// </summary>
    public interface IDatabase : DatabaseObjects.IDatabaseObject { }
    public interface ITableTrigger : DatabaseObjects.IDatabaseObject { }
}

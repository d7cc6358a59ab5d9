using System.Collections.Generic;
using System.Linq;

namespace DatabaseObjects.Postgres
{
    public class DatabaseObject : IDatabaseObject
    {
        public string Name { get; set; }
        public string SchemaName { get; set; }
    }

    /// <summary>
    /// An object that is compared by its name alone.
    /// </summary>
    public class NamedObject : DatabaseObject, IColumnName, ITableName, IRoleName, IRuleName, IParentTableName, IFunctionName,
        IDataTypeName, IOperatorName, IForeignServerName, ITriggerEvent
    {
        public static List<NamedObject> From(IEnumerable<string> names)
        {
            return (names ?? Enumerable.Empty<string>()).Select(n => new NamedObject { Name = n }).ToList();
        }
    }

    /// <summary>
    /// A name=value option: a storage parameter of a table or an option of a column.
    /// </summary>
    public class Option : DatabaseObject, IStorageParameter, IAttributeOption
    {
        public string Value { get; set; }

        public static List<Option> Parse(string[] options)
        {
            return (options ?? Enumerable.Empty<string>()).Select(o => o.Split('=', 2)).Select(p => new Option { Name = p[0], Value = p.ElementAtOrDefault(1) }).ToList();
        }
    }
}

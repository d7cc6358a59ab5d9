/*
 * Builds the model objects for PostgreSQL operators, operator families and access methods from
 * catalog rows, with one static factory per type. Each Create copies a row's fields into a new
 * object. Operator families resolve their schema and access method names by key lookups in the
 * PgCatalog dictionaries. Operators and access methods take their names straight from the row.
 */
using System.Collections.Generic;
using System.Linq;
using Catalogs;

namespace DatabaseObjects.Postgres
{
    public class Operator : DatabaseObject, IOperator
    {
        public IFunctionName Function { get; set; }

        /// <summary>
        /// Named "left type", "right type" and "result type".
        /// </summary>
        public IEnumerable<IDataTypeName> DataTypes { get; set; }

        /// <summary>
        /// Named "commutator operator" and "negator operator".
        /// </summary>
        public IEnumerable<IOperatorName> Operators { get; set; }
    }

    public static class OperatorFactory
    {
        public static Operator Create(PgCatalog catalog, PgOperator pgOperator)
        {
            // Each pair is a label and a type that may be null. Null entries are dropped below,
            // and the rest become "label type" strings. For a row with OprLeft null, OprRight int4
            // and OprResult bool, DataTypes holds "right int4" and "result bool".
            var dataTypes = new[] { ("left", pgOperator.OprLeft), ("right", pgOperator.OprRight), ("result", pgOperator.OprResult) };
            // The linked operators follow the same scheme: with no negator, only the commutator
            // entry is kept, and with neither, Operators is built from an empty sequence.
            var operators = new[] { ("commutator", pgOperator.OprCom), ("negator", pgOperator.OprNegate) };
            return new Operator
            {
                Name = pgOperator.OprName,
                SchemaName = pgOperator.OprNamespace,
                Function = new NamedObject { Name = pgOperator.OprCode },
                DataTypes = NamedObject.From(dataTypes.Where(t => t.Item2 != null).Select(t => $"{t.Item1} {t.Item2}")),
                Operators = NamedObject.From(operators.Where(o => o.Item2 != null).Select(o => $"{o.Item1} {o.Item2}"))
            };
        }
    }

    public class OperatorFamily : DatabaseObject, IOperatorFamily
    {
        public string Method { get; set; }
    }

    public static class OperatorFamilyFactory
    {
        public static OperatorFamily Create(PgCatalog catalog, PgOpFamily pgOpFamily)
        {
            return new OperatorFamily
            {
                Name = pgOpFamily.OpfName,
                SchemaName = catalog.PgNamespaces[pgOpFamily.OpfNamespace].NspName,
                Method = catalog.PgAccessMethods[pgOpFamily.OpfMethod].AmName
            };
        }
    }

    public class AccessMethod : DatabaseObject, IAccessMethod
    {
        /// <summary>
        /// pg_am.amtype: t for a table, i for an index access method.
        /// </summary>
        public char Type { get; set; }

        public string Handler { get; set; }
    }

    public static class AccessMethodFactory
    {
        public static AccessMethod Create(PgAccessMethod pgAccessMethod)
        {
            return new AccessMethod
            {
                Name = pgAccessMethod.AmName,
                SchemaName = string.Empty,
                Type = pgAccessMethod.AmType,
                Handler = pgAccessMethod.AmHandler
            };
        }
    }
}

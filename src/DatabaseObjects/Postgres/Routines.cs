/*
 * Maps pg_proc, aggregate and pg_event_trigger rows into models for functions and procedures,
 * aggregates and event triggers. A function's name carries its input argument types, so overloads
 * end up with distinct names. Each argument becomes a FunctionArgument with a name and a mode.
 * Aggregates and event triggers are straight copies of their rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Catalogs;

namespace DatabaseObjects.Postgres
{
    /// <summary>
    /// A function or procedure; Name is BaseName followed by the input argument types.
    /// </summary>
    public class Function : DatabaseObject, IFunction
    {
        public string BaseName { get; set; }
        public string ReturnType { get; set; }
        public string Language { get; set; }
        public string Source { get; set; }
        public char Volatility { get; set; }
        public IEnumerable<IFunctionArgument> Arguments { get; set; }
        public List<ObjectAcl> Acl { get; set; }
    }

    /// <summary>
    /// Named by the argument's name, or $n for an unnamed n-th argument.
    /// </summary>
    public class FunctionArgument : DatabaseObject, IFunctionArgument
    {
        public string DataType { get; set; }

        /// <summary>
        /// pg_proc.proargmodes: i, o, b (INOUT), v (VARIADIC) or t (TABLE).
        /// </summary>
        public string Mode { get; set; }
    }

    public class FunctionFactory
    {
        public Function CreateFunction(PgCatalog catalog, PgProc pgProc)
        {
            // ProArgTypes is read as OIDs separated by single spaces. Each token is parsed with
            // uint.Parse, looked up in PgTypes, and turned into a common type name. A blank value
            // means there are no input arguments, so the empty array is used and no lookup runs.
            var inputTypes = string.IsNullOrWhiteSpace(pgProc.ProArgTypes)
                ? Array.Empty<string>()
                : pgProc.ProArgTypes.Split(' ').Select(oid => DataType.GetDataTypeCommonName(catalog.PgTypes[new Oid(uint.Parse(oid))].TypName));
            return new Function
            {
                Name = $"{pgProc.ProName} {string.Join(',', inputTypes)}",
                SchemaName = catalog.PgNamespaces[pgProc.ProNamespace].NspName,
                BaseName = pgProc.ProName,
                ReturnType = pgProc.ProRetType,
                Language = pgProc.LanName,
                Source = pgProc.ProSrc,
                Volatility = pgProc.ProVolatile,
                Arguments = pgProc.ArgumentTypes.Select((type, i) => new FunctionArgument
                {
                    Name = string.IsNullOrEmpty(pgProc.ProArgNames?.ElementAtOrDefault(i)) ? $"${i + 1}" : pgProc.ProArgNames[i],
                    DataType = type,
                    Mode = pgProc.ProArgModes?[i] ?? "i"
                }).ToList(),
                Acl = ObjectAcl.Parse(pgProc.ProAcl)
            };
        }
    }

    public class Aggregate : DatabaseObject, IAggregate
    {
        public string Arguments { get; set; }
        public string TransitionFunction { get; set; }
        public string StateType { get; set; }
        public string FinalFunction { get; set; }
        public string InitialValue { get; set; }
    }

    public static class AggregateFactory
    {
        public static Aggregate Create(PgAggregate pgAggregate)
        {
            return new Aggregate
            {
                Name = pgAggregate.AggName,
                SchemaName = pgAggregate.AggSchema,
                Arguments = pgAggregate.Arguments,
                TransitionFunction = pgAggregate.AggTransFn,
                StateType = pgAggregate.StateType,
                FinalFunction = pgAggregate.AggFinalFn,
                InitialValue = pgAggregate.AggInitVal
            };
        }
    }

    public class EventTrigger : DatabaseObject, IEventTrigger
    {
        public string Event { get; set; }
        public string Function { get; set; }
        public char Enabled { get; set; }
        public string[] Tags { get; set; }
    }

    public static class EventTriggerFactory
    {
        public static EventTrigger Create(PgCatalog catalog, PgEventTrigger pgEventTrigger)
        {
            return new EventTrigger
            {
                Name = pgEventTrigger.EvtName,
                SchemaName = string.Empty,
                Event = pgEventTrigger.EvtEvent,
                Function = pgEventTrigger.EvtFoid,
                Enabled = pgEventTrigger.EvtEnabled,
                Tags = pgEventTrigger.EvtTags
            };
        }
    }
}

/*
 * Decodes the pg_trigger type bitmask into the timing, level and event set of a trigger model, and
 * copies the remaining fields from the row.
 */
using System.Collections.Generic;
using System.Linq;
using Catalogs;
using Comparing.ComparableDatabaseObjects.Interfaces;

namespace DatabaseObjects.Postgres
{
    public class Trigger : DatabaseObject, ITrigger, ITableTrigger
    {
        public string Timing { get; set; }
        public string Level { get; set; }
        public string Function { get; set; }
        public char Enabled { get; set; }
        public string Condition { get; set; }
        public IEnumerable<ITriggerEvent> Events { get; set; }
    }

    public class TriggerFactory
    {
        // The bits of pg_trigger.tgtype.
        private const int Row = 1, Before = 2, Insert = 4, Delete = 8, Update = 16, Truncate = 32, InsteadOf = 64;

        /// <summary>
        /// SchemaName is the schema of the table the trigger is on, taken from RelationNspName.
        /// </summary>
        public Trigger CreateTrigger(PgTrigger pgTrigger)
        {
            var type = pgTrigger.TgType;
            // Events keep this fixed order whatever order the bits come in. For example, tgtype 23
            // (1+2+4+16) gives Timing BEFORE, Level ROW and Events INSERT, UPDATE. Before is
            // tested ahead of InsteadOf, and a type with neither bit is AFTER.
            var events = new[] { (Insert, "INSERT"), (Update, "UPDATE"), (Delete, "DELETE"), (Truncate, "TRUNCATE") };
            return new Trigger
            {
                Name = pgTrigger.TgName,
                SchemaName = pgTrigger.RelationNspName,
                Timing = (type & Before) != 0 ? "BEFORE" : (type & InsteadOf) != 0 ? "INSTEAD OF" : "AFTER",
                Level = (type & Row) != 0 ? "ROW" : "STATEMENT",
                Function = pgTrigger.TgFoid,
                Enabled = pgTrigger.TgEnabled,
                Condition = pgTrigger.Condition,
                Events = NamedObject.From(events.Where(e => (type & e.Item1) != 0).Select(e => e.Item2))
            };
        }
    }
}

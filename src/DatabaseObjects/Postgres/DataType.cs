using System.Collections.Generic;

namespace DatabaseObjects.Postgres
{
    public static class DataType
    {
        private static readonly Dictionary<string, string> CommonNames = new Dictionary<string, string>
        {
            ["int2"] = "smallint", ["int4"] = "integer", ["int8"] = "bigint", ["float4"] = "real", ["float8"] = "double precision",
            ["bool"] = "boolean", ["varchar"] = "character varying", ["bpchar"] = "character", ["varbit"] = "bit varying",
            ["timestamp"] = "timestamp without time zone", ["timestamptz"] = "timestamp with time zone",
            ["time"] = "time without time zone", ["timetz"] = "time with time zone"
        };

        /// <summary>
        /// The SQL name of a type named by its pg_type.typname, such as integer for int4; other
        /// names are returned unchanged.
        /// </summary>
        public static string GetDataTypeCommonName(string typName)
        {
            return CommonNames.TryGetValue(typName, out var commonName) ? commonName : typName;
        }
    }
}

/*
 * Test fixture that rebuilds two PostgreSQL databases and takes a catalog snapshot of each. Every
 * step opens a fresh unpooled connection via Open and hands it to Execute, which runs the
 * statements and then disposes it. The order matters: X is loaded before carol and ts_y exist, so
 * only Y's snapshot contains them.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Catalogs;
using Npgsql;

namespace Backend.Tests
{
    /// <summary>
    /// Makes databases backend_x and backend_y from x.sql and y.sql on the server that
    /// BACKEND_TEST_CONNECTION names, loads X, makes the cluster-wide differences (role carol,
    /// tablespace ts_y), then loads Y. What an earlier run left is dropped first.
    /// </summary>
    public class Databases
    {
        private static readonly string Server = Environment.GetEnvironmentVariable("BACKEND_TEST_CONNECTION");

        public Databases()
        {
            foreach (var name in new[] { "backend_x", "backend_y" })
            {
                var connection = Open("postgres");
                // A database can hold subscription sub1, which is dropped over a connection to
                // that database before DROP DATABASE runs.
                var exists = new NpgsqlCommand("SELECT 1 FROM pg_database WHERE datname = $1", connection) { Parameters = { new NpgsqlParameter { Value = name } } };
                if (exists.ExecuteScalar() != null)
                    Execute(Open(name), "DROP SUBSCRIPTION IF EXISTS sub1");
                Execute(connection, $"DROP DATABASE IF EXISTS {name}");
            }

            Execute(Open("postgres"), "DROP TABLESPACE IF EXISTS ts_y", "DROP ROLE IF EXISTS alice, bob, carol", "CREATE ROLE alice", "CREATE ROLE bob",
                "CREATE DATABASE backend_x", "CREATE DATABASE backend_y");
            // Splits on a semicolon followed by optional whitespace and a newline, so "A;\nB;\n"
            // gives "A", "B" and "", and Execute skips the empty piece.
            Execute(Open("backend_x"), Regex.Split(File.ReadAllText("x.sql"), @";\s*\n"));
            Execute(Open("backend_y"), Regex.Split(File.ReadAllText("y.sql"), @";\s*\n"));
            X = PgCatalog.Load($"{Server};Database=backend_x");
            // The SET holds only for this session, so it runs on the same connection before CREATE
            // TABLESPACE.
            Execute(Open("postgres"), "CREATE ROLE carol", "SET allow_in_place_tablespaces = on", "CREATE TABLESPACE ts_y LOCATION ''");
            Y = PgCatalog.Load($"{Server};Database=backend_y");
        }

        public PgCatalog X { get; }
        public PgCatalog Y { get; }

        private static NpgsqlConnection Open(string database)
        {
            // Pooling is off so disposing really ends the session, because DROP DATABASE fails
            // while sessions remain connected.
            var connection = new NpgsqlConnection($"{Server};Database={database};Pooling=false");
            connection.Open();
            return connection;
        }

        private static void Execute(NpgsqlConnection connection, params string[] statements)
        {
            // Execute takes ownership of the connection and always closes it.
            using (connection)
            {
                foreach (var statement in statements)
                    if (!string.IsNullOrWhiteSpace(statement))
                        new NpgsqlCommand(statement, connection).ExecuteNonQuery();
            }
        }
    }
}

/*
 * Runs the comparison builders over two catalogs, X and Y, read from the databases set up by the
 * shared Databases fixture, and checks the differences planted between them. Small helpers wrap a
 * builder's Build call and narrow its output to the unequal comparisons, their difference strings,
 * or a single child comparison. The later tests pin down behaviour the builders share: schema
 * filters, the privilege and name options, rename lookups through IComparisonModelsQuerier,
 * overload matching, objects left out, and cancellation.
 */
using System.Collections.Generic;
using System.Linq;
using Catalogs;
using Comparing.ComparableDatabaseObjects.Postgres;
using Comparison;
using Comparison.Comparers;
using ScriptPlanning;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// One test per builder, asserting the difference that x.sql and y.sql plant, then the rules
    /// that the builders rest on.
    /// </summary>
    public class ComparisonTests : IClassFixture<Databases>
    {
        /// <summary>
        /// Both catalogs are shared by every test through the class fixture, and the tests only
        /// read them.
        /// </summary>
        private readonly PgCatalog X;
        private readonly PgCatalog Y;

        public ComparisonTests(Databases databases)
        {
            X = databases.X;
            Y = databases.Y;
        }

        /// <summary>
        /// Build takes a report callback, a save callback, a cancellation check and the options.
        /// Here reports are ignored, every comparison is saved, and cancellation never fires. Null
        /// options become the defaults.
        /// </summary>
        private static List<Comparison.Comparison> Run(IFullComparisonBuilder builder, ComparisonOptions options = null)
        {
            var comparisons = new List<Comparison.Comparison>();
            builder.Build(_ => { }, comparisons.Add, () => false, options ?? new ComparisonOptions());
            return comparisons;
        }

        /// <summary>
        /// An object that exists only in Y has no XName, so its Y name is used.
        /// </summary>
        private static string Name(Comparison.Comparison comparison) => comparison.XName ?? comparison.YName;

        /// <summary>
        /// Checks that exactly the named objects are not Equal, and returns the first one.
        /// </summary>
        private static Comparison.Comparison Unequal(IFullComparisonBuilder builder, params string[] names)
        {
            // Both sides are sorted before comparing, so order doesn't matter but counts do. A
            // name passed twice must belong to two unequal comparisons, as "same" does in Tables.
            // The returned comparison is the first one named names[0].
            var unequal = Run(builder).Where(c => c.Result != ComparisonResult.Equal).ToList();
            Assert.Equal(names.OrderBy(n => n), unequal.Select(Name).OrderBy(n => n));
            return unequal.First(c => Name(c) == names[0]);
        }

        private static void AssertDifferent(IFullComparisonBuilder builder, string name, params string[] differences)
        {
            var comparison = Unequal(builder, name);
            Assert.Equal(ComparisonResult.Different, comparison.Result);
            // Differences must match in content and in order, so each expected string is written
            // exactly as the builder formats it, "Field: x -> y".
            Assert.Equal(differences, comparison.Differences);
        }

        private static Comparison.Comparison Sub(Comparison.Comparison comparison, string name)
        {
            // Fails unless exactly one child comparison has the name.
            return Assert.Single(comparison.SubComparisons, s => Name(s) == name);
        }

        private static void AssertNames(IFullComparisonBuilder builder, params string[] names)
        {
            // Unlike Unequal, every comparison counts here, Equal ones included, so this fixes the
            // full set of objects a builder reports.
            Assert.Equal(names.OrderBy(n => n), Run(builder).Select(Name).OrderBy(n => n));
        }

        [Fact]
        public void AccessMethods() => AssertDifferent(new AccessMethodComparisonBuilder(X, Y), "am1", "Type: t -> i");

        [Fact]
        public void Aggregates() => AssertDifferent(new AggregateComparisonBuilder(X, Y), "agg1", "InitialValue: 0 -> 1");

        [Fact]
        public void Casts() => AssertDifferent(new CastComparisonBuilder(X, Y), "(text AS mood)", "Context: a -> i");

        [Fact]
        public void Collations() => AssertDifferent(new CollationComparisonBuilder(X, Y), "coll1", "Collate: C -> POSIX", "Ctype: C -> POSIX");

        [Fact]
        public void CompositeTypes()
        {
            var comparison = Unequal(new CompositeTypeComparisonBuilder(X, Y), "comp1");
            Assert.Equal(new[] { "DataType: text -> character varying(10)" }, Sub(comparison, "b").Differences);
        }

        [Fact]
        public void Conversions() => AssertDifferent(new ConversionComparisonBuilder(X, Y), "conv1", "IsDefault: False -> True");

        /// <summary>
        /// Only one of the database differences is checked here; the names also differ, as
        /// IgnoreName shows.
        /// </summary>
        [Fact]
        public void Databases() => Assert.Contains("ConnectionLimit: -1 -> 10", Unequal(new DatabaseFullComparisonBuilder(X, Y), "backend_x").Differences);

        [Fact]
        public void Domains() => AssertDifferent(new DomainFullComparisonBuilder(X, Y), "dom1", "Constraints: CHECK ((VALUE > 0)) -> CHECK ((VALUE > 1))");

        /// <summary>
        /// A label added in Y shows up as a child of the enum that exists only in Y.
        /// </summary>
        [Fact]
        public void Enums() => Assert.Equal(ComparisonResult.OnlyInY, Sub(Unequal(new EnumComparisonBuilder(X, Y), "mood"), "great").Result);

        [Fact]
        public void EventTriggers() => AssertDifferent(new EventTriggerComparisonBuilder(X, Y), "et1", "Event: ddl_command_start -> ddl_command_end");

        [Fact]
        public void Extensions() => AssertDifferent(new ExtensionFullComparisonBuilder(X, Y), "hstore", "Version: 1.4 -> 1.8");

        [Fact]
        public void ForeignDataWrappers() => AssertDifferent(new ForeignDataWrapperComparisonBuilder(X, Y), "fdw1", "Options: a=1 -> a=2");

        [Fact]
        public void ForeignServers() => AssertDifferent(new ForeignServerComparisonBuilder(X, Y), "srv1", "Version: 1 -> 2");

        [Fact]
        public void ForeignTables() => AssertDifferent(new ForeignTableComparisonBuilder(X, Y), "ft1", "Options: t=x -> t=y");

        [Fact]
        public void Functions()
        {
            // The overloads h integer and h text compare Equal and are absent here. g integer is
            // unequal because it is paired with g bigint.
            var comparison = Unequal(new FunctionFullComparisonBuilder(X, Y), "f1 integer", "am_handler internal", "g integer");
            Assert.Equal(new[] { "Source: SELECT a + 1 -> SELECT a + 2" }, comparison.Differences);
        }

        [Fact]
        public void Indexes() => AssertDifferent(new IndexFullComparisonBuilder(X, Y), "idx1", "IsUnique: True -> False");

        [Fact]
        public void MaterializedViews() => AssertDifferent(new MaterializedViewComparisonBuilder(X, Y), "mv1", "Definition:  SELECT 1 AS a; ->  SELECT 2 AS a;");

        [Fact]
        public void Operators()
        {
            // Two of the operator's child comparisons differ: int4eq exists only in X and int4ne
            // only in Y.
            var comparison = Unequal(new OperatorComparisonBuilder(X, Y), "===");
            Assert.Equal(ComparisonResult.OnlyInX, Sub(comparison, "int4eq").Result);
            Assert.Equal(ComparisonResult.OnlyInY, Sub(comparison, "int4ne").Result);
        }

        [Fact]
        public void OperatorFamilies() => AssertDifferent(new OperatorFamilyComparisonBuilder(X, Y), "opf1", "Method: btree -> hash");

        /// <summary>
        /// Policies are named table first, as t1.p1, while triggers are named trigger first, as
        /// trg1.t1.
        /// </summary>
        [Fact]
        public void Policies() => AssertDifferent(new PolicyComparisonBuilder(X, Y), "t1.p1", "Using: true -> false");

        /// <summary>
        /// The trailing space in "p1 " is part of the name of a routine with no arguments.
        /// </summary>
        [Fact]
        public void Procedures() => AssertDifferent(new ProcedureFullComparisonBuilder(X, Y), "p1 ", "Source: SELECT 1 -> SELECT 2");

        [Fact]
        public void Publications() => AssertDifferent(new PublicationComparisonBuilder(X, Y), "pub1", "Update: True -> False", "Delete: True -> False", "Truncate: True -> False");

        [Fact]
        public void Roles() => Assert.Equal(ComparisonResult.OnlyInY, Unequal(new RoleFullComparisonBuilder(X, Y), "carol").Result);

        [Fact]
        public void Schemas()
        {
            var comparison = Unequal(new SchemaFullComparisonBuilder(X, Y), "s2", "app", "sx", "sy");
            Assert.Equal(new[] { "Owner: alice -> bob" }, comparison.Differences);
        }

        [Fact]
        public void Sequences() => AssertDifferent(new SequenceComparisonBuilder(X, Y), "seq1", "Increment: 1 -> 2");

        [Fact]
        public void Statistics() => AssertDifferent(new StatisticsComparisonBuilder(X, Y), "st1", "Kinds: d -> f");

        [Fact]
        public void Subscriptions() => AssertDifferent(new SubscriptionComparisonBuilder(X, Y), "sub1", "Publications: pub1 -> pub2");

        [Fact]
        public void Tables()
        {
            // "same" is listed twice because two unequal comparisons carry that name. Without a
            // rename querier, old_name and new_name are reported separately.
            var comparison = Unequal(new TableFullComparisonBuilder(X, Y), "t1", "pt", "old_name", "new_name", "same", "same");
            Assert.Equal(new[] { "DataType: text -> character varying(50)" }, Sub(comparison, "name").Differences);
        }

        [Fact]
        public void Tablespaces() => Assert.Equal(ComparisonResult.OnlyInY, Unequal(new TablespaceComparisonBuilder(X, Y), "ts_y").Result);

        [Fact]
        public void TextSearchConfigurations() => AssertDifferent(new TextSearchConfigurationComparisonBuilder(X, Y), "tsc1", "Mappings: word: simple -> word: english_stem");

        /// <summary>
        /// An option dropped in Y leaves an empty right side after the arrow.
        /// </summary>
        [Fact]
        public void TextSearchDictionaries() => AssertDifferent(new TextSearchDictionaryComparisonBuilder(X, Y), "tsd1", "InitOption: stopwords = 'english' -> ");

        [Fact]
        public void TextSearchParsers() => AssertDifferent(new TextSearchParserComparisonBuilder(X, Y), "tsp1", "Headline: prsd_headline -> -");

        [Fact]
        public void TextSearchTemplates() => AssertDifferent(new TextSearchTemplateComparisonBuilder(X, Y), "tst1", "Init: dsimple_init -> -");

        /// <summary>
        /// The trigger's events are child comparisons, so UPDATE added on the Y side shows as a
        /// child that exists only in Y.
        /// </summary>
        [Fact]
        public void Triggers() => Assert.Equal(ComparisonResult.OnlyInY, Sub(Unequal(new TriggerFullComparisonBuilder(X, Y), "trg1.t1"), "UPDATE").Result);

        [Fact]
        public void UserMappings() => AssertDifferent(new UserMappingComparisonBuilder(X, Y), "alice@srv1", "Options: user=a -> user=b");

        [Fact]
        public void CatalogUtilsListsTables()
        {
            // Without a schema, GetTables lists X's five tables across its schemas; with "sx" it
            // returns only that schema's table.
            Assert.Equal(new[] { "old_name", "pt", "same", "t1", "t2" }, CatalogUtils.GetTables(X).Select(t => t.Name).OrderBy(n => n));
            Assert.Equal("same", Assert.Single(CatalogUtils.GetTables(X, "sx")).Name);
        }

        [Fact]
        public void OneSchemaOnEachSide()
        {
            // Passing sx for X and sy for Y compares just those schemas, pairing the two tables
            // named same, which then compare Equal.
            var comparison = Assert.Single(Run(new TableFullComparisonBuilder(X, Y, "sx", "sy")));
            Assert.Equal(("same", "same", ComparisonResult.Equal), (comparison.XName, comparison.YName, comparison.Result));
        }

        [Fact]
        public void Privileges()
        {
            // Privileges nest: schema app, then grantee alice, then one child per privilege. USAGE
            // gained the grant option, and CREATE exists only in Y. With IgnorePrivileges the
            // whole schema compares Equal.
            var alice = Sub(Run(new SchemaFullComparisonBuilder(X, Y)).Single(c => Name(c) == "app"), "alice");
            Assert.Equal(new[] { "WithGrantOption: False -> True" }, Sub(alice, "USAGE").Differences);
            Assert.Equal(ComparisonResult.OnlyInY, Sub(alice, "CREATE").Result);
            var ignored = Run(new SchemaFullComparisonBuilder(X, Y), new ComparisonOptions { IgnorePrivileges = true });
            Assert.Equal(ComparisonResult.Equal, ignored.Single(c => Name(c) == "app").Result);
        }

        [Fact]
        public void IgnoreName()
        {
            Assert.Contains("Name: backend_x -> backend_y", Assert.Single(Run(new DatabaseFullComparisonBuilder(X, Y))).Differences);
            var options = new ComparisonOptions { IgnoreName = true };
            Assert.Equal(new[] { "ConnectionLimit: -1 -> 10" }, Assert.Single(Run(new DatabaseFullComparisonBuilder(X, Y), options)).Differences);

            // The table builder compares names all the same, on a copy of the options.
            var comparisons = Run(new TableFullComparisonBuilder(X, Y, comparisonModelsQuerier: new Renames(Y)), options);
            Assert.True(options.IgnoreName);
            // The querier pairs old_name with new_name, so the table appears once with a Name
            // difference. new_name is not also reported as existing only in Y.
            var renamed = Assert.Single(comparisons, c => c.XName == "old_name");
            Assert.Equal(("new_name", "Name: old_name -> new_name"), (renamed.YName, Assert.Single(renamed.Differences)));
            Assert.DoesNotContain(comparisons, c => c.YName == "new_name" && c.XName == null);
        }

        private class Renames : IComparisonModelsQuerier
        {
            private readonly PgCatalog y;

            public Renames(PgCatalog y)
            {
                this.y = y;
            }

            public RenamedInfo GetRenamedInfo(string name, string schemaName, Oid oid)
            {
                // Only old_name is known as renamed, and every other name gets null. YOid is the
                // key of Y's single class named new_name; Single throws if Y holds none or
                // several.
                return name != "old_name" ? null : new RenamedInfo { YName = "new_name", YSchema = "app", YOid = y.PgClasses.Single(c => c.Value.RelName == "new_name").Key };
            }
        }

        [Fact]
        public void FunctionOverloads()
        {
            var comparisons = Run(new FunctionFullComparisonBuilder(X, Y));
            // Overloads are paired across argument type changes: g integer in X meets g bigint in
            // Y, and the change shows on argument a.
            var g = Assert.Single(comparisons, c => c.XName == "g integer");
            Assert.Equal("g bigint", g.YName);
            Assert.Equal(new[] { "DataType: integer -> bigint" }, Sub(g, "a").Differences);
            Assert.All(comparisons.Where(c => c.XName is "h integer" or "h text"), c => Assert.Equal(ComparisonResult.Equal, c.Result));
        }

        [Fact]
        public void LeftOutObjects()
        {
            // Objects of the extensions citext and hstore, in schema app on both sides.
            AssertNames(new FunctionFullComparisonBuilder(X, Y), "am_handler internal", "evt_fn ", "f1 integer", "g integer", "h integer", "h text", "trg_fn ");
            AssertNames(new OperatorComparisonBuilder(X, Y), "===");
            // Constraint and TOAST indexes, serial sequences, internal triggers, built-in tablespaces.
            AssertNames(new IndexFullComparisonBuilder(X, Y), "idx1");
            AssertNames(new SequenceComparisonBuilder(X, Y), "seq1");
            AssertNames(new TriggerFullComparisonBuilder(X, Y), "trg1.t1");
            AssertNames(new TablespaceComparisonBuilder(X, Y), "ts_y");
        }

        [Fact]
        public void ShouldCancelStopsTheRun()
        {
            var saved = new List<Comparison.Comparison>();
            var reported = 0;
            // Cancellation is checked as the run goes. Once two comparisons are saved it returns
            // true, and the run stops with exactly two saved and two reported.
            new AggregateComparisonBuilder(X, Y).Build(_ => reported++, saved.Add, () => saved.Count == 2, new ComparisonOptions());
            Assert.Equal((2, 2), (saved.Count, reported));
        }
    }
}

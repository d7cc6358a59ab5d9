/*
 * Loads a catalog snapshot from each of two PostgreSQL connection strings, runs every comparison
 * builder over the pair and prints one report section per builder. Both catalogs are loaded once,
 * before any builder runs, and the same two objects go to every builder. Each section has the
 * builder's description, then each non-equal top-level comparison with its differences and its
 * non-equal sub-comparisons indented beneath it, and ends with a count of the equal top-level
 * comparisons.
 */
using System;
using Catalogs;
using Comparison;
using Comparison.Comparers;
using Comparing.ComparableDatabaseObjects.Postgres;

// Compares two databases with every builder: Compare "<X connection string>" "<Y connection string>" [xSchema ySchema]
var x = PgCatalog.Load(args[0]);
// Each Load opens its own connection and reads its whole snapshot before returning, so the two
// databases are read one after the other rather than at one moment.
var y = PgCatalog.Load(args[1]);
// The schema names are taken only when at least four arguments are given; with two or three
// arguments both stay empty strings.
var xSchema = args.Length > 3 ? args[2] : "";
var ySchema = args.Length > 3 ? args[3] : "";

IFullComparisonBuilder[] builders =
{
    new AccessMethodComparisonBuilder(x, y),
    new AggregateComparisonBuilder(x, y, xSchema, ySchema),
    new CastComparisonBuilder(x, y),
    new CollationComparisonBuilder(x, y, xSchema, ySchema),
    new CompositeTypeComparisonBuilder(x, y, xSchema, ySchema),
    new ConversionComparisonBuilder(x, y, xSchema, ySchema),
    new DatabaseFullComparisonBuilder(x, y),
    new DomainFullComparisonBuilder(x, y, xSchema, ySchema),
    new EnumComparisonBuilder(x, y, xSchema, ySchema),
    new EventTriggerComparisonBuilder(x, y),
    new ExtensionFullComparisonBuilder(x, y, xSchema, ySchema),
    new ForeignDataWrapperComparisonBuilder(x, y),
    new ForeignServerComparisonBuilder(x, y),
    new ForeignTableComparisonBuilder(x, y, xSchema, ySchema),
    new FunctionFullComparisonBuilder(x, y, xSchema, ySchema),
    new IndexFullComparisonBuilder(x, y, xSchema, ySchema),
    new MaterializedViewComparisonBuilder(x, y, xSchema, ySchema),
    new OperatorComparisonBuilder(x, y, xSchema, ySchema),
    new OperatorFamilyComparisonBuilder(x, y, xSchema, ySchema),
    new PolicyComparisonBuilder(x, y, xSchema, ySchema),
    new ProcedureFullComparisonBuilder(x, y, xSchema, ySchema),
    new PublicationComparisonBuilder(x, y),
    new RoleFullComparisonBuilder(x, y),
    new SchemaFullComparisonBuilder(x, y),
    new SequenceComparisonBuilder(x, y, xSchema, ySchema),
    new StatisticsComparisonBuilder(x, y, xSchema, ySchema),
    new SubscriptionComparisonBuilder(x, y),
    new TableFullComparisonBuilder(x, y, xSchema, ySchema),
    new TablespaceComparisonBuilder(x, y),
    new TextSearchConfigurationComparisonBuilder(x, y, xSchema, ySchema),
    new TextSearchDictionaryComparisonBuilder(x, y, xSchema, ySchema),
    new TextSearchParserComparisonBuilder(x, y, xSchema, ySchema),
    new TextSearchTemplateComparisonBuilder(x, y, xSchema, ySchema),
    new TriggerFullComparisonBuilder(x, y, xSchema, ySchema),
    new UserMappingComparisonBuilder(x, y)
};

foreach (var builder in builders)
{
    // The counter is reset for each builder, so every "equal" line counts only that builder's
    // equal top-level comparisons.
    var equal = 0;
    Console.WriteLine(builder.Description);
    // The first callback ignores its argument and the third argument always returns false; only
    // the second callback, which receives comparisons, produces output.
    builder.Build(_ => { }, c =>
    {
        // Equal comparisons are only counted, never printed, e.g. ten comparisons of which eight
        // are equal print two entries and then "8 equal".
        if (c.Result == ComparisonResult.Equal)
            equal++;
        else
            Print(c, "  ");
    }, () => false, new ComparisonOptions());
    Console.WriteLine($"  {equal} equal");
}

static void Print(Comparison.Comparison comparison, string indent)
{
    // One name is printed when a side is missing or both names match, e.g. XName "a" and YName
    // null give "a"; differing names "a" and "b" give "a -> b".
    var name = comparison.XName == null || comparison.YName == null || comparison.XName == comparison.YName
        ? comparison.XName ?? comparison.YName
        : $"{comparison.XName} -> {comparison.YName}";
    // A null or empty SchemaName leaves the name after a bare dot.
    Console.WriteLine($"{indent}{comparison.Result} {comparison.ObjectType} {comparison.SchemaName}.{name}");
    foreach (var difference in comparison.Differences)
        Console.WriteLine($"{indent}    {difference}");
    // Each level of recursion indents two more spaces, and differences sit four spaces under their
    // comparison; an equal sub-comparison is skipped together with everything beneath it.
    foreach (var subComparison in comparison.SubComparisons)
        if (subComparison.Result != ComparisonResult.Equal)
            Print(subComparison, indent + "  ");
}

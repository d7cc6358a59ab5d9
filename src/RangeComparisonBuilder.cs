/*
 * Compares range objects between two schema sources, optionally limiting each side to one named
 * schema. The constructor fixes the schema names and decides whether the comparison spans all
 * schemas. Build reads the ranges from each source, filtered through ToList, and passes both sets
 * to the Comparer from GetComparer, together with the caller's progress, save, cancel and
 * exception callbacks.
 */
using System;
using System.Collections.Generic;
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class RangeComparisonBuilder : IFullComparisonBuilder
{
    public RangeComparisonBuilder(ISchemaSource x, ISchemaSource y, string xSchema = "", string ySchema = "")
    {
        X = x;
        Y = y;
        XSchema = xSchema;
        YSchema = ySchema;
        // A blank name on either side turns on all-schema comparison; for example, xSchema
        // "public" with ySchema "" still sets this to true.
        CompareAllSchemas = string.IsNullOrWhiteSpace(xSchema) || string.IsNullOrWhiteSpace(ySchema);
    }

    private ISchemaSource X { get; }
    private ISchemaSource Y { get; }
    public string XSchema { get; }
    public string YSchema { get; }

    public bool CompareAllSchemas { get; }

    public string Description => "ranges";

    private static List<string>? ToList(string schema)
    {
        // A named schema becomes a one-element filter list, while a blank one passes null to
        // GetRanges instead.
        return string.IsNullOrWhiteSpace(schema) ? null : new List<string> { schema };
    }

    public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison, Func<bool> shouldCancel, Action<Exception> onException,
        ComparisonOptions comparisonOptions)
    {
        GetComparer(comparisonOptions).Compare(
            x: X.GetRanges(ToList(XSchema)),
            y: Y.GetRanges(ToList(YSchema)),
            progressReporter: progressReporter,
            saveComparison: saveComparison,
            compareAllSchemas: CompareAllSchemas,
            shouldCancel: shouldCancel,
            onException: onException);
    }

    public static Comparer<IRange> GetComparer(ComparisonOptions comparisonOptions)
    {
        return new Comparer<IRange>(ComparisonObjectType.Range, new ComparisonPreparer<IRange>(comparisonOptions));
    }
}

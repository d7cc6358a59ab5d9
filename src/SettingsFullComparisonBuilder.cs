/*
 * Compares configuration settings read from two schema sources. Build fetches the settings with no
 * schema filter, always passes compareAllSchemas as true, and forwards the caller's callbacks to
 * the Comparer built by GetComparer.
 */
using System;
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Postgres;

public class SettingsFullComparisonBuilder : IFullComparisonBuilder
{
    public SettingsFullComparisonBuilder(ISchemaSource x, ISchemaSource y)
    {
        X = x;
        Y = y;
    }

    private ISchemaSource X { get; }
    private ISchemaSource Y { get; }

    public string Description => "settings";

    public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison, Func<bool> shouldCancel, Action<Exception> onException,
        ComparisonOptions comparisonOptions)
    {
        GetComparer(comparisonOptions).Compare(
            x: X.GetSettings(),
            y: Y.GetSettings(),
            progressReporter: progressReporter,
            saveComparison: saveComparison,
            compareAllSchemas: true,
            shouldCancel: shouldCancel,
            onException: onException);
    }

    public static Comparer<IConfigurationParameters> GetComparer(ComparisonOptions comparisonOptions)
    {
        // The outer preparer covers the whole settings collection. A SubComparisonPreparer typed
        // on single IConfigurationParameter items adds ConfigurationParameter-level preparation,
        // and both preparers share the same options.
        return new Comparer<IConfigurationParameters>(ComparisonObjectType.ConfigurationParameters,
            new ComparisonPreparer<IConfigurationParameters>(comparisonOptions,
                new SubComparisonPreparer<IConfigurationParameters, IConfigurationParameter>(ComparisonObjectType.ConfigurationParameter, comparisonOptions)));
    }
}

using System;

namespace Comparison.Comparers
{
    /// <summary>
    /// Compares every object of one kind between two catalog snapshots.
    /// </summary>
    public interface IFullComparisonBuilder
    {
        string Description { get; }

        void Build(Action<string> progressReporter, Action<Comparison> saveComparison, Func<bool> shouldCancel, ComparisonOptions comparisonOptions);
    }
}

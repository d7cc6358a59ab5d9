using System;
using System.Collections.Generic;
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;

namespace Comparing
{
    /// <summary>
    /// Pairs the X and Y objects of one kind and hands one prepared comparison per pair on.
    /// </summary>
    public class Comparer<T>
    {
        private readonly ComparisonObjectType objectType;
        private readonly ComparisonPreparer<T> comparisonPreparer;

        public Comparer(ComparisonObjectType objectType, ComparisonPreparer<T> comparisonPreparer)
        {
            this.objectType = objectType;
            this.comparisonPreparer = comparisonPreparer;
        }

        /// <summary>
        /// Pairs by Name, and by SchemaName too when compareAllSchemas is true; otherwise each side
        /// holds one schema, which may be named differently. pairRemaining may then re-pair the
        /// pairs; a pair's Item2 is null for an object only in X, its Item1 for one only in Y.
        /// </summary>
        public void Compare(IEnumerable<DatabaseObjectCreator<T>> x, IEnumerable<DatabaseObjectCreator<T>> y, Action<string> progressReporter,
            Action<Comparison.Comparison> saveComparison, bool compareAllSchemas, Func<bool> shouldCancel,
            Action<List<Tuple<DatabaseObjectCreator<T>, DatabaseObjectCreator<T>>>, bool> pairRemaining = null)
        {
            var pairs = Pairing.Pair(x, y, c => (compareAllSchemas ? c.SchemaName : null, c.Name));
            pairRemaining?.Invoke(pairs, compareAllSchemas);

            foreach (var pair in pairs)
            {
                if (shouldCancel())
                    return;
                Compare(pair.Item1, pair.Item2, progressReporter, saveComparison, shouldCancel);
            }
        }

        public void Compare(DatabaseObjectCreator<T> xCreator, DatabaseObjectCreator<T> yCreator, Action<string> progressReporter,
            Action<Comparison.Comparison> saveComparison, Func<bool> shouldCancel)
        {
            if (shouldCancel())
                return;

            var creator = xCreator ?? yCreator;
            progressReporter?.Invoke($"{objectType} {creator.SchemaName}.{creator.Name}");
            var comparison = new Comparison.Comparison
            {
                ObjectType = objectType,
                SchemaName = creator.SchemaName,
                XName = xCreator?.Name,
                YName = yCreator?.Name
            };
            comparisonPreparer.Prepare(xCreator == null ? default : xCreator.CreateObject(), yCreator == null ? default : yCreator.CreateObject(), comparison);
            saveComparison(comparison);
        }
    }
}

/*
 * Compares two objects of one kind property by property through reflection and records each
 * differing value as text on a Comparison. Prepare reads the public instance properties of x's
 * runtime type and keeps those that IsCompared accepts. It tests each pair of values with AreEqual
 * and renders any difference with Format, then runs the sub-preparers, which may add
 * sub-comparisons. The result is Equal only when no difference was recorded and every
 * sub-comparison is Equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Comparison.Comparers
{
    /// <summary>
    /// Compares two objects by their public scalar properties, then runs its sub-preparers. Oids
    /// (Oid and uint) are never compared, since they differ between databases, nor is SchemaName.
    /// </summary>
    public class ComparisonPreparer<T> : IComparisonPreparer<T>
    {
        private static readonly Type[] ScalarTypes =
        {
            typeof(string), typeof(bool), typeof(char), typeof(string[]),
            typeof(sbyte), typeof(short), typeof(int), typeof(long), typeof(float), typeof(double), typeof(decimal)
        };

        private readonly ComparisonOptions comparisonOptions;
        private readonly IComparisonPreparer<T>[] preparers;

        public ComparisonPreparer(ComparisonOptions comparisonOptions, params IComparisonPreparer<T>[] preparers)
        {
            this.comparisonOptions = comparisonOptions;
            this.preparers = preparers;
        }

        public void Prepare(T x, T y, Comparison comparison)
        {
            // A missing side settles the result at once and the sub-preparers are not run, so a
            // one-sided object never gets sub-comparisons.
            if (x == null || y == null)
            {
                comparison.Result = x == null ? ComparisonResult.OnlyInY : ComparisonResult.OnlyInX;
                return;
            }

            foreach (var property in x.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(IsCompared))
            {
                var xValue = property.GetValue(x);
                var yValue = property.GetValue(y);
                if (!AreEqual(xValue, yValue))
                    comparison.Differences.Add($"{property.Name}: {Format(xValue)} -> {Format(yValue)}");
            }

            foreach (var preparer in preparers)
                preparer.Prepare(x, y, comparison);

            // This runs after the sub-preparers, so a single Different, OnlyInX or OnlyInY child
            // makes the parent Different even when all of its own properties match.
            comparison.Result = comparison.Differences.Count == 0 && comparison.SubComparisons.All(s => s.Result == ComparisonResult.Equal)
                ? ComparisonResult.Equal
                : ComparisonResult.Different;
        }

        private bool IsCompared(PropertyInfo property)
        {
            if (property.Name == "SchemaName" || property.GetIndexParameters().Length > 0)
                return false;
            if (property.Name == "Name" && comparisonOptions.IgnoreName)
                return false;
            // Lists, interface-typed properties and uint Oids are outside ScalarTypes and are
            // skipped; enums are compared by value.
            return property.PropertyType.IsEnum || ScalarTypes.Contains(property.PropertyType);
        }

        private static bool AreEqual(object x, object y)
        {
            // A null array counts as empty, so null equals an empty array; otherwise elements must
            // match in order, and {"a","b"} differs from {"b","a"}.
            if (x is string[] || y is string[])
                return ((string[])x ?? Array.Empty<string>()).SequenceEqual((string[])y ?? Array.Empty<string>());
            return Equals(x, y);
        }

        private static string Format(object value)
        {
            return value is string[] values ? string.Join(", ", values) : value?.ToString();
        }
    }
}

/*
 * Turns the child objects of two parents into sub-comparisons. GetChildren collects the TChild
 * values that each parent exposes through reflection, and Pairing.Pair matches them by Name. Each
 * pair is checked by one inner ComparisonPreparer, built in the constructor with the given options
 * and nested preparers. When this runs as a sub-preparer of a ComparisonPreparer, a non-Equal
 * child makes the parent Different.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Comparison.Comparers.Cluster;
using DatabaseObjects;

namespace Comparison.Comparers
{
    /// <summary>
    /// Compares the children of type TChild of two parents: the parents' public properties typed
    /// TChild or a sequence of TChild. Children are paired by Name and each pair becomes one
    /// sub-comparison of the parent's comparison.
    /// </summary>
    public class SubComparisonPreparer<TParent, TChild> : IComparisonPreparer<TParent> where TChild : class, IDatabaseObject
    {
        private readonly ComparisonObjectType objectType;
        private readonly ComparisonPreparer<TChild> preparer;

        public SubComparisonPreparer(ComparisonObjectType objectType, ComparisonOptions comparisonOptions = null, params IComparisonPreparer<TChild>[] preparers)
        {
            this.objectType = objectType;
            // Without options, a default ComparisonOptions is used, so children's names are
            // compared.
            preparer = new ComparisonPreparer<TChild>(comparisonOptions ?? new ComparisonOptions(), preparers);
        }

        public void Prepare(TParent x, TParent y, Comparison comparison)
        {
            // The key is Name only. Two children with the same Name are matched in the order
            // GetChildren returns them, and a child whose name has no match on the other side
            // becomes OnlyInX or OnlyInY.
            foreach (var (xChild, yChild) in Pairing.Pair(GetChildren(x), GetChildren(y), c => c.Name))
            {
                var child = xChild ?? yChild;
                var subComparison = new Comparison
                {
                    ObjectType = objectType,
                    SchemaName = child.SchemaName,
                    XName = xChild?.Name,
                    YName = yChild?.Name
                };
                preparer.Prepare(xChild, yChild, subComparison);
                comparison.SubComparisons.Add(subComparison);
            }
        }

        private static List<TChild> GetChildren(TParent parent)
        {
            var children = new List<TChild>();
            // A null parent gives no children, so every child of the other parent turns up as
            // one-sided.
            if (parent == null)
                return children;

            foreach (var property in parent.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (typeof(TChild).IsAssignableFrom(property.PropertyType))
                {
                    // A null single-valued property fails the is test and adds nothing.
                    if (property.GetValue(parent) is TChild child)
                        children.Add(child);
                }
                else if (typeof(IEnumerable<TChild>).IsAssignableFrom(property.PropertyType) && property.GetValue(parent) is IEnumerable<TChild> values)
                {
                    children.AddRange(values);
                }
            }

            return children;
        }
    }
}

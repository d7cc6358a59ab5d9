using System.Collections.Generic;
using Comparison.Comparers.Cluster;

namespace Comparison
{
    public enum ComparisonResult
    {
        Equal,
        Different,
        OnlyInX,
        OnlyInY
    }

    /// <summary>
    /// The outcome of comparing one X object with one Y object of the same kind; one side is null
    /// when the object exists only on the other.
    /// </summary>
    public class Comparison
    {
        public ComparisonObjectType ObjectType { get; set; }
        public string SchemaName { get; set; }
        public string XName { get; set; }
        public string YName { get; set; }
        public ComparisonResult Result { get; set; }

        /// <summary>
        /// One entry per differing property, such as "Owner: alice -> bob".
        /// </summary>
        public List<string> Differences { get; } = new List<string>();

        public List<Comparison> SubComparisons { get; } = new List<Comparison>();
    }
}

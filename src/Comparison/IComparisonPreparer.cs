namespace Comparison.Comparers
{
    public interface IComparisonPreparer<T>
    {
        /// <summary>
        /// Fills the comparison of x with y; either side may be null.
        /// </summary>
        void Prepare(T x, T y, Comparison comparison);
    }
}

namespace Comparison
{
    public class ComparisonOptions
    {
        public bool IgnorePrivileges { get; set; }

        /// <summary>
        /// When set, the Name property is left out of the compared properties; objects are still
        /// paired by name.
        /// </summary>
        public bool IgnoreName { get; set; }

        public ComparisonOptions ShallowCopy()
        {
            return (ComparisonOptions)MemberwiseClone();
        }
    }
}

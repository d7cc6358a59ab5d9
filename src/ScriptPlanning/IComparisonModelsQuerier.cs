using Catalogs;

namespace ScriptPlanning
{
    /// <summary>
    /// Tells where an X object went when it was renamed; a caller hands it in.
    /// </summary>
    public interface IComparisonModelsQuerier
    {
        /// <summary>
        /// Returns null when no rename of the object is known.
        /// </summary>
        RenamedInfo GetRenamedInfo(string name, string schemaName, Oid oid);
    }

    public class RenamedInfo
    {
        public string YName { get; set; }
        public string YSchema { get; set; }
        public Oid YOid { get; set; }
    }
}

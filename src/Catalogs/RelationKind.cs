/*
 * Maps the one-letter codes of pg_class.relkind and pg_type.typtype to named members. Each
 * member's value is the letter's char code, so a code read from the catalog can be cast straight
 * to the enum.
 */
namespace Catalogs
{
    /// <summary>
    /// pg_class.relkind.
    /// </summary>
    public enum RelationKind
    {
        Table = 'r',
        Index = 'i',
        Sequence = 'S',
        ToastTable = 't',
        View = 'v',
        MaterializedView = 'm',
        CompositeType = 'c',
        ForeignTable = 'f',
        PartitionedTable = 'p',
        PartitionedIndex = 'I'
    }

    /// <summary>
    /// pg_type.typtype.
    /// </summary>
    public enum TypeType
    {
        Base = 'b',
        Composite = 'c',
        Domain = 'd',
        Enum = 'e',
        Pseudo = 'p',
        Range = 'r',
        Multirange = 'm'
    }
}

/*
 * Gives every compared object the Name and SchemaName that pairing keys are built from.
 */
namespace DatabaseObjects
{
    public interface IDatabaseObject
    {
        string Name { get; }
        string SchemaName { get; }
    }
}

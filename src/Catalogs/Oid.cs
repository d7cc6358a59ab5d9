namespace Catalogs
{
    /// <summary>
    /// A PostgreSQL object identifier.
    /// </summary>
    public readonly record struct Oid(uint Value)
    {
        public override string ToString()
        {
            return Value.ToString();
        }
    }
}

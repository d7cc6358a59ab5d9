using System;

namespace Comparison.Comparers
{
    /// <summary>
    /// Holds what pairing needs (Name, SchemaName) and builds the object itself only when asked,
    /// once; later calls return the same object.
    /// </summary>
    public class DatabaseObjectCreator<T>
    {
        private readonly Func<T> factory;
        private T databaseObject;
        private bool created;

        public DatabaseObjectCreator(Func<T> factory)
        {
            this.factory = factory;
        }

        public string Name { get; set; }

        public string SchemaName { get; set; }

        public T CreateObject()
        {
            if (!created)
            {
                databaseObject = factory();
                created = true;
            }

            return databaseObject;
        }
    }
}

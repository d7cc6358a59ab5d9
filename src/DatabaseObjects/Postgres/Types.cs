/*
 * Builds models for types and type-related catalog objects: composite types, domains, enums,
 * casts, collations and conversions. Composite types reuse TableFactory.CreateColumns on the
 * relation behind the type. Domains gather their check constraints from PgConstraints, and enums
 * number their labels. Collations and conversions copy their rows and resolve the schema through
 * PgNamespaces, while a cast is named from its two type names in PgTypes.
 */
using System.Collections.Generic;
using System.Linq;
using Catalogs;

namespace DatabaseObjects.Postgres
{
    public class CompositeType : DatabaseObject, ICompositeType
    {
        public IEnumerable<IColumn> Columns { get; set; }
        public List<ObjectAcl> Acl { get; set; }
    }

    public class CompositeTypeFactory
    {
        /// <summary>
        /// A composite type is backed by a pg_class row, so TypRelId, not the type's own OID,
        /// selects its attributes.
        /// </summary>
        public CompositeType CreateCompositeType(PgCatalog catalog, PgType pgType)
        {
            return new CompositeType
            {
                Name = pgType.TypName,
                SchemaName = catalog.PgNamespaces[pgType.TypNamespace].NspName,
                Columns = TableFactory.CreateColumns(catalog, pgType.TypRelId),
                Acl = ObjectAcl.Parse(pgType.TypAcl)
            };
        }
    }

    public class Domain : DatabaseObject, IDomain
    {
        public string BaseType { get; set; }
        public bool NotNull { get; set; }
        public string Default { get; set; }

        /// <summary>
        /// The definitions of the check constraints, sorted.
        /// </summary>
        public string[] Constraints { get; set; }

        public List<ObjectAcl> Acl { get; set; }
    }

    public static class DomainFactory
    {
        public static Domain CreateDomain(PgCatalog catalog, PgType pgType)
        {
            return new Domain
            {
                Name = pgType.TypName,
                SchemaName = catalog.PgNamespaces[pgType.TypNamespace].NspName,
                BaseType = pgType.BaseType,
                NotNull = pgType.TypNotNull,
                Default = pgType.TypDefault,
                Constraints = catalog.PgConstraints.Where(c => c.ConTypId == pgType.Oid).Select(c => c.Definition).OrderBy(d => d).ToArray(),
                Acl = ObjectAcl.Parse(pgType.TypAcl)
            };
        }
    }

    public class EnumType : DatabaseObject, IEnum
    {
        public IEnumerable<IEnumLabel> Labels { get; set; }
    }

    public class EnumLabel : DatabaseObject, IEnumLabel
    {
        /// <summary>
        /// The label's place in the sort order, from 1.
        /// </summary>
        public int Position { get; set; }
    }

    public static class EnumFactory
    {
        public static EnumType Create(PgCatalog catalog, PgType pgType)
        {
            return new EnumType
            {
                Name = pgType.TypName,
                SchemaName = catalog.PgNamespaces[pgType.TypNamespace].NspName,
                Labels = pgType.EnumLabels.Select((label, i) => new EnumLabel { Name = label, Position = i + 1 }).ToList()
            };
        }
    }

    public class Cast : DatabaseObject, ICast
    {
        public string Function { get; set; }
        public char Context { get; set; }
        public char Method { get; set; }
    }

    public static class CastFactory
    {
        public static Cast Create(PgCatalog catalog, PgCast pgCast)
        {
            return new Cast
            {
                Name = $"({catalog.PgTypes[pgCast.CastSource].TypName} AS {catalog.PgTypes[pgCast.CastTarget].TypName})",
                Function = pgCast.CastFunc,
                Context = pgCast.CastContext,
                Method = pgCast.CastMethod
            };
        }
    }

    public class Collation : DatabaseObject, ICollation
    {
        public char Provider { get; set; }
        public string Collate { get; set; }
        public string Ctype { get; set; }
        public bool Deterministic { get; set; }
    }

    public static class CollationFactory
    {
        public static Collation Create(PgCatalog catalog, PgCollation pgCollation)
        {
            // Provider is the collprovider letter as stored, and Collate and Ctype are the locale
            // strings; Deterministic copies collisdeterministic.
            return new Collation
            {
                Name = pgCollation.CollName,
                SchemaName = catalog.PgNamespaces[pgCollation.CollNamespace].NspName,
                Provider = pgCollation.CollProvider,
                Collate = pgCollation.CollCollate,
                Ctype = pgCollation.CollCtype,
                Deterministic = pgCollation.CollIsDeterministic
            };
        }
    }

    public class Conversion : DatabaseObject, IConversion
    {
        public string ForEncoding { get; set; }
        public string ToEncoding { get; set; }
        public string Function { get; set; }
        public bool IsDefault { get; set; }
    }

    public static class ConversionFactory
    {
        public static Conversion Create(PgCatalog catalog, PgConversion pgConversion)
        {
            // ForEncoding and ToEncoding hold the encodings as the row gives them, and Function
            // holds the conversion procedure. IsDefault marks the default conversion for that pair
            // of encodings.
            return new Conversion
            {
                Name = pgConversion.ConName,
                SchemaName = catalog.PgNamespaces[pgConversion.ConNamespace].NspName,
                ForEncoding = pgConversion.ConForEncoding,
                ToEncoding = pgConversion.ConToEncoding,
                Function = pgConversion.ConProc,
                IsDefault = pgConversion.ConDefault
            };
        }
    }
}

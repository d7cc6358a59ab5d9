/*
 * Compares standalone composite types between two catalogs, either across all schemas or within
 * one named schema per side. The comparer always compares columns as sub-objects. Unless
 * privileges are ignored, it also compares ACL items, each of which nests its own privilege
 * comparison. GetCompositeTypes keeps Composite types whose backing relation is a CompositeType
 * relation, and leaves out information_schema types and any type whose OID is a dependent of a
 * pg_extension row. Each kept type becomes a creator that later calls one shared
 * CompositeTypeFactory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Catalogs;
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace Comparing.ComparableDatabaseObjects.Postgres
{
   public class CompositeTypeComparisonBuilder : IFullComparisonBuilder
   {
      private Comparer<ICompositeType> GetCompositeTypeComparer(ComparisonOptions comparisonOptions)
      {
         // Columns are compared for every composite type, whatever the options.
         var columnsPreparer = new SubComparisonPreparer<ICompositeType, IColumn>(ComparisonObjectType.Column, comparisonOptions);
         var preparers = new List<IComparisonPreparer<ICompositeType>>();

         preparers.Add(columnsPreparer);

         // When IgnorePrivileges is set, the ACL preparer and its nested privilege preparer are
         // never added, so grants play no part in the result.
         if (!comparisonOptions.IgnorePrivileges)
            preparers.Add(new SubComparisonPreparer<ICompositeType, ObjectAcl>(ComparisonObjectType.AclItem, comparisonOptions,
                                                                               new SubComparisonPreparer<ObjectAcl, Privilege>(ComparisonObjectType.Privilege)));

         var comparisonPreparer = new ComparisonPreparer<ICompositeType>(comparisonOptions, preparers.ToArray());

         return new Comparer<ICompositeType>(ComparisonObjectType.CompositeType, comparisonPreparer);
      }

      public CompositeTypeComparisonBuilder(PgCatalog x, PgCatalog y, string xSchema = "", string ySchema = "")
      {
         X = x;
         Y = y;

         XSchema = xSchema;
         YSchema = ySchema;

         // If either schema name is blank, all schemas on both sides are compared.
         CompareAllSchemas = string.IsNullOrWhiteSpace(xSchema) || string.IsNullOrWhiteSpace(ySchema);
      }

      public string Description => "composite types";

      private PgCatalog X { get; }

      private PgCatalog Y { get; }

      public string XSchema { get; }

      public string YSchema { get; }

      public bool CompareAllSchemas { get; }

      public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison, Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
      {
         var comparer = GetCompositeTypeComparer(comparisonOptions);

         var xCompositeTypes = GetCompositeTypes(X, XSchema);
         var yCompositeTypes = GetCompositeTypes(Y, YSchema);

         comparer.Compare(xCompositeTypes, yCompositeTypes, progressReporter, saveComparison, CompareAllSchemas, shouldCancel);
      }

      private List<DatabaseObjectCreator<ICompositeType>> GetCompositeTypes(PgCatalog catalog, string schemaName)
      {
         var creators = new List<DatabaseObjectCreator<ICompositeType>>();

         // A single factory instance is captured by every creator built in this call.
         var compositeTypeFactory = new CompositeTypeFactory();

         var pgExtensionCatalogOid = catalog.PgClasses.First(c => c.Value.RelName == "pg_extension").Key;

         // First throws when there is no information_schema namespace. Its OID is used only to
         // exclude the types declared there.
         var informationSchemaOid = catalog.PgNamespaces.First(n => n.Value.NspName == "information_schema").Value.Oid;

         // This query stays lazy, so it is run again over PgDepends for each candidate type in the
         // extension check below.
         var extensionDependencies = catalog.PgDepends.Where(d => d.RefClassId == pgExtensionCatalogOid);

         var pgTypes = !CompareAllSchemas ? catalog.PgTypes.Where(t => catalog.PgNamespaces[t.Value.TypNamespace].NspName == schemaName) : catalog.PgTypes;

         // ContainsKey guards the PgClasses indexer, so a type whose TypRelId has no row is
         // skipped instead of throwing. A type whose relation has any other RelationKind, such as
         // a table's row type, is left out.
         foreach (var pgType in
            pgTypes.Where(t => t.Value.TypNamespace != informationSchemaOid && t.Value.TypeType == TypeType.Composite && catalog.PgClasses.ContainsKey(t.Value.TypRelId) &&
                               catalog.PgClasses[t.Value.TypRelId].RelationKind == RelationKind.CompositeType)
                   .ToList()
                   .Where(t => !extensionDependencies.Any(d => d.ObjId == t.Key)).ToList())
            creators.Add(new DatabaseObjectCreator<ICompositeType>(() => compositeTypeFactory.CreateCompositeType(catalog, pgType.Value))
            { Name = pgType.Value.TypName, SchemaName = catalog.PgNamespaces[pgType.Value.TypNamespace].NspName });

         return creators;
      }
   }
}

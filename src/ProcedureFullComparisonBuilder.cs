/*
 * Compares stored procedures between two PostgreSQL catalogs. Build creates a procedure Comparer
 * and passes it one list of procedures per catalog. The Comparer's preparers always add a
 * sub-comparison of function arguments. Unless privileges are ignored, they also add ACL entries
 * with their privileges nested inside. Each list holds only procedure rows outside system schemas
 * and extensions. Each entry is keyed by schema name and by the name joined with its argument type
 * names, so overloads with the same name stay separate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Catalogs;
using Comparison;
using Comparison.Comparers;
using DatabaseObjects.Postgres;
using Cluster = Comparison.Comparers.Cluster;

namespace Comparing.ComparableDatabaseObjects.Postgres
{
    public class ProcedureFullComparisonBuilder : IFullComparisonBuilder
    {
        public ProcedureFullComparisonBuilder(PgCatalog x, PgCatalog y, string xSchema = "", string ySchema = "")
        {
            X = x;
            Y = y;
            XSchema = xSchema;
            YSchema = ySchema;
            // If either schema name is null, empty or whitespace, both sides are read across every
            // schema and the given names are ignored.
            CompareAllSchemas = string.IsNullOrWhiteSpace(xSchema) || string.IsNullOrWhiteSpace(ySchema);
        }

        public string Description => "procedures";
        PgCatalog X { get; }
        PgCatalog Y { get; }
        public string XSchema { get; }
        public string YSchema { get; }
        public bool CompareAllSchemas { get; }

        public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison,
            Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
        {
            var procComparer = GetProcComparer(comparisonOptions);
            // X is filtered by XSchema and Y by YSchema, so two schemas with different names can
            // be compared against each other.
            procComparer.Compare(GetFunctions(X, this.XSchema), GetFunctions(Y, this.YSchema), progressReporter, saveComparison, this.CompareAllSchemas, shouldCancel);
        }

        Comparer<DatabaseObjects.IFunction> GetProcComparer(ComparisonOptions comparisonOptions)
        {
            // The argument sub-comparison is added whatever the options are.
            var preparers = new List<IComparisonPreparer<DatabaseObjects.IFunction>>()
            {
                new SubComparisonPreparer<DatabaseObjects.IFunction, DatabaseObjects.IFunctionArgument>(
                    Cluster.ComparisonObjectType.FunctionArgument),
            };

            // With IgnorePrivileges set, no ACL or privilege sub-comparisons are built at all.
            if (!comparisonOptions.IgnorePrivileges)
            {
                preparers.Add(
                    new SubComparisonPreparer<DatabaseObjects.IFunction, DatabaseObjects.ObjectAcl>(
                        Cluster.ComparisonObjectType.AclItem, comparisonOptions,
                        new[]
                        {
                            new SubComparisonPreparer<DatabaseObjects.ObjectAcl, DatabaseObjects.Privilege>(
                                Cluster.ComparisonObjectType.Privilege),
                        }));
            }

            return new Comparer<DatabaseObjects.IFunction>(Cluster.ComparisonObjectType.Procedure,
                new ComparisonPreparer<DatabaseObjects.IFunction>(comparisonOptions, preparers.ToArray()));
        }

        List<DatabaseObjectCreator<DatabaseObjects.IFunction>> GetFunctions(PgCatalog catalog, string schemaName)
        {
            var result = new List<DatabaseObjectCreator<DatabaseObjects.IFunction>>();
            // This query is not materialized, so it is enumerated again on each Contains call in
            // the filter below.
            var systemNamespaces = catalog.PgNamespaces
                .Where(n => n.Value.NspName == "information_schema" || n.Value.NspName.StartsWith("pg_"))
                .Select(n => n.Value.Oid);
            var functionFactory = new FunctionFactory();
            // First throws if the catalog has no pg_extension relation. Its key is the class id
            // that extension dependencies point to.
            var pgExtensionCatalogOid = catalog.PgClasses.First(c => c.Value.RelName == "pg_extension").Key;
            // These are pg_depend rows whose referenced object is an extension. Any procedure
            // listed as a dependent object is treated as part of an extension and skipped.
            var extensionDependencies = catalog.PgDepends.Where(d => d.RefClassId == pgExtensionCatalogOid).ToList();
            var procedures = this.CompareAllSchemas
                ? catalog.PgProcs
                : catalog.PgProcs.Where(p => catalog.PgNamespaces[p.Value.ProNamespace].NspName == schemaName);
            // Only prokind 'p' (procedures, not functions or aggregates) is kept. Objects in
            // system schemas and any name starting with "pg_" are dropped as well.
            foreach (var pgProcedure in procedures.Where(p => p.Value.ProKind == 'p' &&
                                                            !systemNamespaces.Contains(p.Value.ProNamespace) &&
                                                            !p.Value.ProName.StartsWith("pg_") &&
                                                            !extensionDependencies.Any(d => d.ObjId == p.Key)))
            {
                // ProArgTypes is a space-separated list of type oids, each resolved through
                // PgTypes to a common type name. For example, a procedure "p" with two arguments
                // named A and B becomes "p A,B". With no arguments it becomes "p " with a trailing
                // space.
                var arguments = !string.IsNullOrWhiteSpace(pgProcedure.Value.ProArgTypes)
                    ? pgProcedure.Value.ProArgTypes?
                        .Split(" ", StringSplitOptions.None)
                        .Select(oid => DataType.GetDataTypeCommonName(catalog.PgTypes[new Oid(uint.Parse(oid))].TypName))
                    : Array.Empty<string>();
                // Only the names are computed now. The full function object is built by the
                // factory only when the comparer invokes the delegate.
                result.Add(new DatabaseObjectCreator<DatabaseObjects.IFunction>(() =>
                    functionFactory.CreateFunction(catalog, pgProcedure.Value))
                {
                    SchemaName = catalog.PgNamespaces[pgProcedure.Value.ProNamespace].NspName,
                    Name = pgProcedure.Value.ProName + " " + string.Join(',', arguments)
                });
            }

            return result;
        }
    }
}

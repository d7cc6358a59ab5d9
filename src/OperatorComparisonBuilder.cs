/*
 * Compares the operators of two PostgreSQL catalogs, X and Y. Build assembles a Comparer with
 * sub-preparers, then feeds it two lists of lazy creators that GetOperators collects from each
 * catalog, one for each operator outside pg_catalog that no extension owns. The comparer reports
 * progress, passes results to saveComparison and polls shouldCancel; this class decides which
 * operators take part and how they are prepared.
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
    public class OperatorComparisonBuilder : IFullComparisonBuilder
    {
        /// <summary>
        /// A blank or whitespace schema on either side switches both sides to all schemas: with
        /// xSchema "public" and ySchema "", CompareAllSchemas is true and GetOperators ignores
        /// "public" for X as well.
        /// </summary>
        public OperatorComparisonBuilder(PgCatalog x, PgCatalog y, string xSchema = "", string ySchema = "")
        {
            this.X = x;
            this.Y = y;
            XSchema = xSchema;
            YSchema = ySchema;
            CompareAllSchemas = string.IsNullOrWhiteSpace(xSchema) || string.IsNullOrWhiteSpace(ySchema);
        }

        public string Description { get { return "operators"; } }
        PgCatalog X { get; }
        PgCatalog Y { get; }
        public string XSchema { get; }
        public string YSchema { get; }
        public bool CompareAllSchemas { get; }
        public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison,
            Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
        {
            // Both operator lists are fully collected as arguments before Compare runs.
            this.GetOperatorComparer(comparisonOptions).Compare(
                this.GetOperators(X, XSchema),
                this.GetOperators(Y, YSchema),
                progressReporter: progressReporter,
                saveComparison: saveComparison,
                compareAllSchemas: CompareAllSchemas,
                shouldCancel: shouldCancel);
        }

        private Comparer<IOperator> GetOperatorComparer(ComparisonOptions comparisonOptions)
        {
            // The preparer gets sub-preparers typed for function names, data type names and
            // operator names, all sharing the same options.
            return new Comparer<IOperator>(
                ComparisonObjectType.Operator,
                new ComparisonPreparer<IOperator>(
                    comparisonOptions,
                    new SubComparisonPreparer<IOperator, IFunctionName>(
                        ComparisonObjectType.FunctionName,
                        comparisonOptions),
                        new SubComparisonPreparer<IOperator, IDataTypeName>(
                            ComparisonObjectType.DataTypeName,
                            comparisonOptions),
                            new SubComparisonPreparer<IOperator, IOperatorName>(
                                ComparisonObjectType.OperatorName,
                                comparisonOptions)));
        }
        private List<DatabaseObjectCreator<IOperator>> GetOperators(PgCatalog catalog, string schemaName)
        {
            var creators = new List<DatabaseObjectCreator<IOperator>>();

            IEnumerable<KeyValuePair<Oid, PgOperator>> operators;
            if (!CompareAllSchemas)
            {
                // Here the namespace field is matched directly against the schema name string.
                operators = catalog.PgOperators.Where(p => p.Value.OprNamespace == schemaName);
            }
            else
            {
                operators = catalog.PgOperators;
            }
            // First throws if PgClasses has no row with this name. The pg_depend rows whose
            // referenced class is pg_extension and whose dependent class is pg_operator mark
            // operators owned by an extension, and ToList runs that filter once rather than once
            // per operator.
            var pgExtensionCatalogOid = catalog.PgClasses.First(c => c.Value.RelName == "pg_extension").Key;
            var pgOperatorOid = catalog.PgClasses.First(c => c.Value.RelName == "pg_operator").Key;
            var pgOperatorDependents = catalog.PgDepends.Where(d => d.RefClassId == pgExtensionCatalogOid && d.ClassId == pgOperatorOid).ToList();

            // Operators in pg_catalog, and those found among the extension dependents, never reach
            // the comparer.
            foreach (var pgOperator in operators.Where(p => p.Value.OprNamespace != "pg_catalog"))
            {
                if (!pgOperatorDependents.Any(e => e.ObjId == pgOperator.Value.Oid))
                {
                    // The factory call is deferred in the lambda, while Name and SchemaName are
                    // available without running it.
                    creators.Add(new DatabaseObjectCreator<IOperator>(() => OperatorFactory.Create(catalog, pgOperator.Value))
                    {
                        Name = pgOperator.Value.OprName,
                        SchemaName = pgOperator.Value.OprNamespace
                    });
                }
            }
            return creators;
        }
    }
}

/*
 * Compares the user-defined Postgres functions of two catalogs, X and Y. Build makes a comparer
 * that also compares each function's arguments and, unless privileges are ignored, its ACL items
 * and their privileges. It then passes the comparer lazy creators for each side's functions. Each
 * creator is keyed by schema name and by the function name joined with its argument type names, so
 * overloads stay apart. PairRemainingFunctions goes to the comparer as a callback. It works on a
 * list of pairs in which a null item marks a function found on one side only.
 */
using Catalogs;
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using DatabaseObjects.Postgres;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Comparing.ComparableDatabaseObjects.Postgres
{
    public class FunctionFullComparisonBuilder : IFullComparisonBuilder
    {
        public FunctionFullComparisonBuilder(PgCatalog x, PgCatalog y, string xSchema = "", string ySchema = "")
        {
            X = x;
            Y = y;
            XSchema = xSchema;
            YSchema = ySchema;
            // If either schema is blank, both catalogs are read across all schemas, even if the
            // other schema was given, and the same flag is handed to the comparer.
            CompareAllSchemas = string.IsNullOrWhiteSpace(xSchema) || string.IsNullOrWhiteSpace(ySchema);
        }

        public string Description => "functions";

        private PgCatalog X { get; }
        private PgCatalog Y { get; }
        public string XSchema { get; }
        public string YSchema { get; }
        public bool CompareAllSchemas { get; }

        public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison, Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
        {
            var comparer = GetFunctionComparer(comparisonOptions);

            comparer.Compare(
                GetFunctions(X, XSchema),
                GetFunctions(Y, YSchema),
                progressReporter,
                saveComparison,
                CompareAllSchemas,
                shouldCancel,
                PairRemainingFunctions);
        }

        /// <summary>
        /// The name key includes argument types, so a function whose signature differs appears as
        /// an X-only and a Y-only entry. This joins such entries when the base name is unique among
        /// the leftovers on both sides.
        /// </summary>
        private void PairRemainingFunctions(List<Tuple<DatabaseObjectCreator<IFunction>, DatabaseObjectCreator<IFunction>>> pairs, bool considerSchemaName)
        {
            var nonPairedPairs = pairs.Where(p => p.Item2 == null).ToList();
            var allUnmatchedYPairs = pairs.Where(p => p.Item1 == null).ToList();

            foreach (var nonPairedPair in nonPairedPairs)
            {
                var xObj = nonPairedPair.Item1.CreateObject();

                // Overloads left unmatched on the X side make a base name ambiguous, so none of
                // them is re-paired.
                if (nonPairedPairs.Count(a => a.Item1.CreateObject().BaseName == xObj.BaseName) != 1)
                {
                    continue;
                }

                // The Y candidate must also be the only Y-only entry with that base name. For
                // example, X-only f(int) against Y-only f(text) and f(bigint) gives a count of 2
                // on the Y side, so no pair is made.
                var pair = allUnmatchedYPairs.FirstOrDefault(y =>
                {
                    var yObj = y.Item2.CreateObject();

                    if (allUnmatchedYPairs.Count(a => a.Item2.CreateObject().BaseName == yObj.BaseName) != 1)
                    {
                        return false;
                    }

                    // When schemas matter to the comparer, a match must also share the schema
                    // name.
                    if (considerSchemaName)
                    {
                        return yObj.BaseName == xObj.BaseName
                               && yObj.SchemaName == xObj.SchemaName;
                    }

                    return yObj.BaseName == xObj.BaseName;
                });

                // Two half-empty pairs are swapped for one full pair. nonPairedPairs is a separate
                // list, so changing pairs does not disturb the loop.
                if (pair != null)
                {
                    pairs.Remove(nonPairedPair);
                    pairs.Remove(pair);

                    pairs.Add(new Tuple<DatabaseObjectCreator<IFunction>, DatabaseObjectCreator<IFunction>>(
                        nonPairedPair.Item1,
                        pair.Item2));
                }
            }
        }

        private Comparer<IFunction> GetFunctionComparer(ComparisonOptions comparisonOptions)
        {
            var subComparisonPreparers = new List<IComparisonPreparer<IFunction>>
            {
                new SubComparisonPreparer<IFunction, IFunctionArgument>(ComparisonObjectType.FunctionArgument)
            };

            // The ACL preparer nests a privilege preparer, so the privileges inside each ACL item
            // are compared too.
            if (comparisonOptions.IgnorePrivileges == false)
            {
                subComparisonPreparers.Add(new SubComparisonPreparer<IFunction, ObjectAcl>(
                    ComparisonObjectType.AclItem,
                    comparisonOptions,
                    new SubComparisonPreparer<ObjectAcl, Privilege>(ComparisonObjectType.Privilege)));
            }

            return new Comparer<IFunction>(
                ComparisonObjectType.Function,
                new ComparisonPreparer<IFunction>(comparisonOptions, subComparisonPreparers.ToArray()));
        }

        private List<DatabaseObjectCreator<IFunction>> GetFunctions(PgCatalog catalog, string schemaName)
        {
            // Namespaces named information_schema or starting with pg_ count as system namespaces,
            // and functions in them are dropped.
            var systemNamespaces = catalog.PgNamespaces.Where(n => n.Value.NspName == "information_schema"
                                                                   || n.Value.NspName.StartsWith("pg_"))
                .Select(n => n.Value.Oid).ToList();

            var functionCreators = new List<DatabaseObjectCreator<IFunction>>();

            var functionFactory = new FunctionFactory();

            // Only entries with ProKind 'f' are kept. Any function whose name starts with pg_, or
            // whose key appears as ObjId in a PgDepends entry, is left out.
            var procs = (CompareAllSchemas
                ? catalog.PgProcs
                : catalog.PgProcs.Where(p => catalog.PgNamespaces[p.Value.ProNamespace].NspName == schemaName))
                .Where(p => p.Value.ProKind == 'f'
                         && !systemNamespaces.Contains(p.Value.ProNamespace)
                         && !p.Value.ProName.StartsWith("pg_")
                         && !catalog.PgDepends.Any(d => d.ObjId == p.Key));

            foreach (var pgFunction in procs)
            {
                // ProArgTypes holds space-separated type OIDs. Each is parsed and looked up in
                // PgTypes for a common type name. A blank value yields no arguments, giving a name
                // such as "add " with a trailing space.
                var argTypes = (!string.IsNullOrWhiteSpace(pgFunction.Value.ProArgTypes)
                    ? pgFunction.Value.ProArgTypes?.Split(" ").Select(oid => DataType.GetDataTypeCommonName(catalog.PgTypes[new Oid(uint.Parse(oid))].TypName))
                    : new string[0]);

                // The full function object is only built when the creator's CreateObject is
                // called.
                functionCreators.Add(new DatabaseObjectCreator<IFunction>(() => functionFactory.CreateFunction(catalog, pgFunction.Value))
                {
                    SchemaName = catalog.PgNamespaces[pgFunction.Value.ProNamespace].NspName,
                    Name = $"{pgFunction.Value.ProName} {string.Join(',', argTypes)}"
                });
            }

            return functionCreators;
        }
    }
}

/*
 * Supplies the sequence part of a comparison between two PostgreSQL catalogs. Build gathers
 * creator entries from both catalogs with GetSequences and hands them to a comparer from
 * GetComparer, along with the progress, save and cancel callbacks. The schema arguments set once
 * in the constructor decide whether each side is filtered to one schema or taken whole.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Catalogs;
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace Comparing.ComparableDatabaseObjects.Postgres
{
    public class SequenceComparisonBuilder : IFullComparisonBuilder
    {
        public SequenceComparisonBuilder(PgCatalog x, PgCatalog y, string xSchema = "", string ySchema = "")
        {
            X = x;
            Y = y;
            XSchema = xSchema;
            YSchema = ySchema;
            // If either schema is blank, both sides are compared whole: xSchema "public" with
            // ySchema "" still reads every schema of X as well as of Y.
            CompareAllSchemas = string.IsNullOrWhiteSpace(xSchema) || string.IsNullOrWhiteSpace(ySchema);
        }

        public string Description => "sequences";

        private PgCatalog X { get; }

        private PgCatalog Y { get; }

        public string XSchema { get; }

        public string YSchema { get; }

        public bool CompareAllSchemas { get; }

        public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison, Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
        {
            GetComparer(comparisonOptions).Compare(
                GetSequences(X, XSchema),
                GetSequences(Y, YSchema),
                progressReporter, saveComparison, CompareAllSchemas, shouldCancel);
        }

        private Comparer<ISequence> GetComparer(ComparisonOptions comparisonOptions)
        {
            var comparisonPreparers = new List<IComparisonPreparer<ISequence>>();
            // Privilege differences are examined through a nested preparer chain running from
            // sequence to ACL item to privilege, and the chain is left out entirely when
            // IgnorePrivileges is set.
            if (!comparisonOptions.IgnorePrivileges)
                comparisonPreparers.Add(
                    new SubComparisonPreparer<ISequence, ObjectAcl>(
                        ComparisonObjectType.AclItem,
                        comparisonOptions,
                        new SubComparisonPreparer<ObjectAcl, Privilege>(ComparisonObjectType.Privilege)));
            return new Comparer<ISequence>(
                ComparisonObjectType.Sequence,
                new ComparisonPreparer<ISequence>(comparisonOptions, comparisonPreparers.ToArray()));
        }

        private List<DatabaseObjectCreator<ISequence>> GetSequences(PgCatalog catalog, string schemaName)
        {
            var sequenceDatabaseObjects = new List<DatabaseObjectCreator<ISequence>>();
            IEnumerable<KeyValuePair<Oid, PgSequence>> sequences;
            if (!CompareAllSchemas)
                sequences = catalog.PgSequences.Where(s => catalog.PgNamespaces[catalog.PgClasses[s.Value.SeqRelId].RelNamespace].NspName == schemaName);
            else sequences = catalog.PgSequences;

            // Sequences whose name ends in "_seq", optionally followed by digits, are skipped:
            // "orders_id_seq" and "orders_id_seq2" are dropped, while "counter" or "seq_orders" is
            // kept.
            var pattern = new Regex(@"_seq\d*$");
            foreach (var pgSequence in sequences)
            {
                var pgClass = catalog.PgClasses[pgSequence.Value.SeqRelId];
                if (pattern.IsMatch(pgClass.RelName))
                    continue;
                // Name and schema are read from pg_class and pg_namespace right away, while
                // SequenceFactory runs only when the creator is invoked.
                sequenceDatabaseObjects.Add(new DatabaseObjectCreator<ISequence>(()
                    => SequenceFactory.Create(catalog, pgSequence.Value))
                {
                    Name = pgClass.RelName,
                    SchemaName = catalog.PgNamespaces[pgClass.RelNamespace].NspName
                });
            }

            return sequenceDatabaseObjects;
        }
    }
}

/*
 * Empties the staging tables that belong to one staging type. Purge checks its arguments and
 * resets the import flags. If the prefixed object type exists, it collects the names of the type's
 * staging classes, schema object class, cross references and relations. It then purges each name
 * that exists and is a Staging schema object, optionally rebuilding its indexes. Every reset,
 * purge and rebuild runs in its own simple transaction through RunAction.
 */
using System;
using System.Collections.Generic;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.DataLayer.Configuration;
using talnerex.SPS.DataLayer.Schema;

namespace talnerex.SPS.DataLayer.Staging
{
    public class StagingPurger
    {
        public void Purge(String typeName, String prefix)
        {
            // Null, empty and whitespace-only values throw ArgumentOutOfRangeException.
            if (String.IsNullOrWhiteSpace(typeName))
            {
                throw new ArgumentOutOfRangeException("typeName");
            }

            if (String.IsNullOrWhiteSpace(prefix))
            {
                throw new ArgumentOutOfRangeException("prefix");
            }

            SchemaManager manager = SPSDataEngine.Instance().BaseSchemaManager;
            // The flag reset happens before the type check, so it runs even when the type does not
            // exist.
            RunAction(q => ImportFlagManager.Reset(q, manager), manager);

            // The type name is the prefix, a hyphen and the type name, e.g. prefix "ST" with
            // typeName "Order" gives "ST-Order".
            if (!manager.ObjectTypes.Contains(prefix + "-" + typeName))
            {
                return;
            }

            List<String> classes = CollectStagingClasses(typeName, prefix);
			
            foreach (String staging in classes)
            {
                // Names with no matching class are skipped without error.
                if (!manager.ContainsClass(staging))
                {
                    continue;
                }
                ObjectClass st = manager.GetClass(staging);

                //VirtualFeature? Only execute Statements on Staging-Tables, not in Staging-Views 
                if (st.IsSchemaObject != InternalType.Staging)
                {
                    continue;
                }

                RunAction(q => q.PurgeClass(st), manager);

                if (DataLayerConfigurationManager.QueryOptimization.EnableRebuildStagingIndexes)
                {
                    RunAction(q => q.RebuildIndexesClass(st), manager);
                }
            }
        }

        private List<String> CollectStagingClasses(String typeName, String prefix)
        {
            // Names are collected in this order: classes, the type's schema object class, class
            // cross references, relation cross references, relations.
            StagingType type = new StagingType(typeName, prefix);
            List<String> classes = new List<String>();

            foreach (StagingClass classToPurge in type.Classes)
            {
                classes.Add(classToPurge.StagingObjectClass.Name);
            }

            classes.Add(type.StagingObjectType.SchemaObjectClass.Name);

            foreach (CrossReference crossRef in type.ClassCrossReferences)
            {
                classes.Add(crossRef.Name);
            }

            foreach (CrossReference relation in type.RelationCrossReferences)
            {
                classes.Add(relation.Name);
            }

            foreach (StagingRelation relation in type.Relations)
            {
                classes.Add(relation.Name);
            }

            return classes;
        }

        private void RunAction(Action<QueryCommandBuilder> action, SchemaManager manager)
        {
            using (SPSTransaction transaction = new SPSTransaction() { SimpleTransaction = true })
            {
                transaction.CommandTimeout = StagingType.CommandTimeOut;
                QueryCommandBuilder cmdb = new QueryCommandBuilder(manager, transaction);
                action.Invoke(cmdb);
                // Consistent is set only after the action returns, so an exception from the action
                // leaves it unset when the transaction is disposed.
                transaction.Consistent = true;
            }
        }
    }
}

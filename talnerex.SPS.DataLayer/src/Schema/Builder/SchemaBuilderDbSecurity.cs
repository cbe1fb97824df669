/*
 * Builds the database-side security objects for a security schema and mirrors the resulting views
 * in the schema's own model. Each method resolves the schema's base class, derives a security
 * structure from the schema and that class, and hands it to the connector for the store holding
 * that class's first table. CreateSecurityViews also rebuilds SecurityViews from the structure's
 * read and deny view maps. The two trigger methods add common triggers and constraints, then
 * initialise or update the performance columns.
 */
using JetBrains.Annotations;
using SequentialGuid;
using System.Collections.Generic;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;

namespace talnerex.SPS.DataLayer.Schema.Builder
{
	internal class SchemaBuilderDbSecurity : SchemaBuilderDbRules
	{
		public SchemaBuilderDbSecurity(SchemaBuilderSchemaClass classBuilder) : base(classBuilder)
		{
		}

		internal void CreateSecurityViews([NotNull] SecuritySchema securitySchema)
		{
			// Clearing first means a repeated call replaces the view records rather than adding to
			// them.
			securitySchema.SecurityViews.Clear();

			ObjectClass securityBaseClass = _schemaManager.GetClass(securitySchema.SecurityBaseClassId);

			SchemaDefinitionSecurityStructure viewDefinition = SecurityStructureBuilder.CreateSchemaSecurityStructure(securitySchema, securityBaseClass);

			// The views are created in the store before their in-memory records are built from the
			// same structure.
			ConnectorAction(securityBaseClass.FirstTable.StoredIn, c => c.CreateSecurityViews(viewDefinition));

			foreach (string viewName in viewDefinition.ReadViews.Keys)
			{
				List<string> coveredAttributes = viewDefinition.ReadViews[viewName];

				// Read views get Deny false, and every view and attribute link is keyed by a fresh
				// sequential GUID.
				SecurityView securityView = new SecurityView { Name = viewName, Deny = false, Id = SequentialGuid.NewSqlGuid() };

				foreach (string coveredAttributeName in coveredAttributes)
				{
					SecurityAttribute coveredAttribute = securitySchema.FindAttributeByName(coveredAttributeName);
					securityView.CoversAttribute.Add(SequentialGuid.NewSqlGuid(), coveredAttribute);
				}

				securitySchema.SecurityViews.Add(securityView.Id, securityView);
			}

			foreach (string viewName in viewDefinition.DenyViews.Keys)
			{
				List<string> coveredAttributes = viewDefinition.DenyViews[viewName];

				// Deny views are recorded the same way as read views but with Deny true.
				SecurityView securityView = new SecurityView { Name = viewName, Deny = true, Id = SequentialGuid.NewSqlGuid() };

				foreach (string coveredAttributeName in coveredAttributes)
				{
					SecurityAttribute coveredAttribute = securitySchema.FindAttributeByName(coveredAttributeName);
					securityView.CoversAttribute.Add(SequentialGuid.NewSqlGuid(), coveredAttribute);
				}

				securitySchema.SecurityViews.Add(securityView.Id, securityView);
			}
		}

		internal void CreateSecurityTrigger([NotNull] SecuritySchema securitySchema)
		{
			ObjectClass securityBaseClass = _schemaManager.GetClass(securitySchema.SecurityBaseClassId);

			AddCommonTriggersToDb(securityBaseClass, securitySchema, securityBaseClass.FirstTable.StoredIn);

			AddCommonConstraintsToDb(securityBaseClass, false, securityBaseClass.FirstTable.StoredIn);

			// The structure is rebuilt from the current schema on each call rather than reused.
			SchemaDefinitionSecurityStructure securityStructure = SecurityStructureBuilder.CreateSchemaSecurityStructure(securitySchema, securityBaseClass);
			ConnectorAction(securityBaseClass.FirstTable.StoredIn, c => c.InitializeSecurityPerformanceColumns(securityStructure));
		}

		/// <summary>
		/// This differs from CreateSecurityTrigger only in its final connector call, which updates
		/// the performance columns instead of initialising them.
		/// </summary>
		internal void UpdateSecurityTrigger([NotNull] SecuritySchema securitySchema)
		{
			ObjectClass securityBaseClass = _schemaManager.GetClass(securitySchema.SecurityBaseClassId);
			AddCommonTriggersToDb(securityBaseClass, securitySchema, securityBaseClass.FirstTable.StoredIn);
			AddCommonConstraintsToDb(securityBaseClass, false, securityBaseClass.FirstTable.StoredIn);

			SchemaDefinitionSecurityStructure securityStructure = SecurityStructureBuilder.CreateSchemaSecurityStructure(securitySchema, securityBaseClass);
			ConnectorAction(securityBaseClass.FirstTable.StoredIn, c => c.UpdateSecurityPerformanceColumns(securityStructure));
		}
	}
}

/*
 * Binds a staging attribute to the same-named attribute in both the staging class and its
 * production class. Construction throws SPSSchemaBuilderException naming the class and attribute
 * when either side lacks it.
 */
using System.Linq;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Staging
{
	public class StagingAttribute : StagingBase
	{
		/// <summary>
		/// Returns true at the first attribute whose ID carries the flag; an empty collection
		/// yields false.
		/// </summary>
		internal static bool ContainsFlag(ImportFlag flag, SchemaClassTable<ObjectAttribute> collection, ImportFlagManager flagManager)
		{
			foreach (ObjectAttribute o in collection)
			{
				if (flagManager.AttributeHasFlag(o.ID, flag))
					return true;
			}
			return false;
		}

		internal StagingAttribute(string prefix, string name, StagingClass containingClass)
			: base(prefix, containingClass.Container)
		{
			if (!containingClass.StagingObjectClass.AttributeTable.Contains(name))
			{
				throw new Schema.SPSSchemaBuilderException(typeof(StagingAttribute), "StagingClassNoAttributeName",
														   containingClass.Name, name);
			}
			this.StagingSchemaPublicClass = containingClass.StagingObjectClass.AttributeTable[name];
			if (!containingClass.ProductionObjectClass.AttributeTable.Contains(name))
			{
				throw new Schema.SPSSchemaBuilderException(typeof(StagingAttribute), "ProductionClassNoAttributeName",
														   containingClass.ProductionObjectClass.Name, name);
			}
			this.ProductionSchemaPublicClass = containingClass.ProductionObjectClass.AttributeTable[name];
		}


		/// <summary>
		/// The as-cast yields null when the schema entry is not an ObjectAttribute.
		/// </summary>
		internal ObjectAttribute ProductionObjectAttribute
		{
			get { return ProductionSchemaPublicClass as ObjectAttribute; }
		}

		internal ObjectAttribute       StagingObjectAttribute
		{
			get { return StagingSchemaPublicClass as ObjectAttribute; }
		}

		/// <summary>
		/// Flags are looked up by this attribute's staging schema ID.
		/// </summary>
		internal override bool HasMetaInfoFlag(ImportFlag flag, ImportFlagManager flagManager)
		{
			return flagManager.AttributeHasFlag(ID, flag);
		}

	}
}

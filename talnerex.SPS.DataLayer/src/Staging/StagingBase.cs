/*
 * Holds the state shared by staging classes and attributes: the paired staging and production
 * schema entries, the containing StagingType and the engine's base SchemaManager. Name, ID,
 * ProductionName and ProductionID read the schema entries, so a subclass must set those entries
 * first. SetIgnoreInfo derives the insert and update ignore flags, HasIgnoreFlagFor reads them
 * back per action, and AddToQueue chains commands built by subclasses.
 */
using System;
using System.Linq;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Staging
{
  // ReSharper disable UnusedMember.Global
	/// <summary>
	/// base class for a staging attribute or staging class.
	/// </summary>
	public abstract class StagingBase
	{
		internal BasicSchemaPublicClass     StagingSchemaPublicClass { get; set; }
		internal BasicSchemaPublicClass   ProductionSchemaPublicClass { get; set; }
		internal StagingType Container { get; }
		internal SchemaManager SchemaManager { get;  }
		private bool _ignoreOnUpdate;
		private bool _ignoreOnInsert;
		internal abstract bool HasMetaInfoFlag(ImportFlag flag, ImportFlagManager flagManager);
	

		internal StagingBase(string prefix, StagingType container)
		{
			this.SchemaManager = SPSDataEngine.Instance().BaseSchemaManager;
			this.Prefix = prefix;
			this.Container = container;
		}

		public string Name
		{
			get { return StagingSchemaPublicClass.Name; }
		}

		public string ProductionName
		{
			get { return ProductionSchemaPublicClass.Name; }
		}

		public Guid ID
		{
			get { return StagingSchemaPublicClass.ID; }
		}

		public Guid ProductionID
		{
			get { return ProductionSchemaPublicClass.ID; }
		}

		internal string Prefix { get; }

		internal bool IgnoreOnUpdate
		{
			get { return _ignoreOnUpdate; }
			set { _ignoreOnUpdate = value; }
		}

		internal bool IgnoreOnInsert
		{
			get { return _ignoreOnInsert; }
			set { _ignoreOnInsert = value; }
		}

		/// <summary>
		/// Each flag is settled in a fixed order. When the caller reports that explicit import
		/// flags exist, the item is ignored unless it carries the matching Import flag. Otherwise
		/// an Ignore flag sets it to true. Failing both, it inherits the container's value. For
		/// example, importOnInsertExists true without ImportOnInsert gives IgnoreOnInsert true.
		/// </summary>
		internal virtual void SetIgnoreInfo(bool importOnInsertExists, bool importOnUpdateExists, ImportFlagManager flagManager)
		{
			if (importOnInsertExists)
			{
				_ignoreOnInsert = !this.HasMetaInfoFlag(ImportFlag.ImportOnInsert, flagManager);
			}
			else if (HasMetaInfoFlag(ImportFlag.IgnoreOnInsert, flagManager))
			{
				_ignoreOnInsert = true;
			}
			else
			{
				_ignoreOnInsert = this.Container.IgnoreOnInsert;
			}

			if (importOnUpdateExists)
			{
				_ignoreOnUpdate = !this.HasMetaInfoFlag(ImportFlag.ImportOnUpdate, flagManager);
			}
			else if (HasMetaInfoFlag(ImportFlag.IgnoreOnUpdate, flagManager))
			{
				_ignoreOnUpdate = true;
			}
			else
			{
				_ignoreOnUpdate = this.Container.IgnoreOnUpdate;
			}
		}

		/// <summary>
		/// Any action other than Insert or Update, Delete included, returns false.
		/// </summary>
		public bool HasIgnoreFlagFor(ImportAction importAction)
		{
			if (importAction == ImportAction.Insert)
				return IgnoreOnInsert;
			if (importAction == ImportAction.Update)
				return IgnoreOnUpdate;
			return false;
		}

		internal virtual Guid ProductionTypeID
		{
			get { return this.Container.ProductionObjectType.ID; }
		}

       internal virtual string ProductionUsedInTypeColumnName
		{
			// The used-in-type column is looked up by the production entry's name; the staging
			// variant below uses the staging name.
			get { return this.Container.ProductionObjectType.GetUsedInTypeColumnName(this.ProductionSchemaPublicClass.Name); }
		}
         internal virtual string StagingUsedInTypeColumnName
		{
            get { return this.Container.StagingObjectType.GetUsedInTypeColumnName(this.StagingSchemaPublicClass.Name); }
		}

        internal virtual string ProductionTypeASQL
		{
                get { return "TypeContext([" + this.Container.ProductionObjectType.Name + "])"; }
		}
       
        internal string GetProductionTypeToClassAttribute(Guid classId)
		{
			// Returns the name of the first type-to-class attribute whose other side has classId.
			// Throws ArgumentException naming the type when none matches.
			ObjectAttribute attribute = Container.ProductionObjectType.ObjectTypeToClassAttributes.FirstOrDefault(a => a.RelationOtherSide.ID == classId);
			if(attribute == null)
				throw new ArgumentException(string.Format("classId {0} is not used in type {1}", classId, Container.ProductionObjectType.Name));
			return attribute.Name;
		}

	
		/// <summary>
		/// A null queue makes newCommand the head. Otherwise the command is added to the existing
		/// head, which is returned, so callers must keep the returned value.
		/// </summary>
		internal CommandBase AddToQueue(CommandBase commandQueue, CommandBase newCommand)
		{
			if (commandQueue != null)
			{
				commandQueue.Add(newCommand);
			}
			else
			{
				commandQueue = newCommand;
			}
			return commandQueue;
		}

	
	}
  // ReSharper restore UnusedMember.Global
}

namespace talnerex.SPS.DataLayer.Schema
{
	using System;
	using System.Collections;

	using talnerex.SPS.DataLayer.Schema.Command;
	using talnerex.SPS.DataLayer.Schema.Internal;
	using talnerex.SPS.DataLayer.Security;

	/// <summary>
	/// A typed synchronized collection to access schema objects by their ID or Name.
	/// </summary>
	public sealed class SPSSecurityTypeGroupCollection : DictionaryBase
	{
		private readonly SchemaManager manager;
		private readonly SchemaBuilder builder;
		/// <summary>
		/// isInitialize bypasses all checks and schema commands. isInternalUpdate bypasses only the
		/// name check. Unlike index collections, groups have no protection check.
		/// </summary>
		private bool isInitialize;
		private bool isInternalUpdate;

		internal SPSSecurityTypeGroupCollection(SchemaManager manager, SchemaBuilder builder)
		{
			this.manager = manager;
			this.builder = builder;
            isInitialize = false;
			isInternalUpdate = false;
        }

		internal bool IsInitialize
		{
			get => isInitialize;
            set => isInitialize = value;
		}

		internal bool IsInternalUpdate
		{
			get => isInternalUpdate;
            set => isInternalUpdate = value;
		}

		/// <summary>
		/// Gets the <b>SPSSecurityTypeGroup</b> by the specified ID.
		/// </summary>
		public SPSSecurityTypeGroup this[Guid key] => (SPSSecurityTypeGroup)Dictionary[key];

        /// <summary>
        /// Gets the <b>SPSSecurityTypeGroup</b> by the specified ID.
        /// </summary>
        public SPSSecurityTypeGroup FromKey(Guid key)
        {
            if (Contains(key))
            {
                return (SPSSecurityTypeGroup)Dictionary[key];
            }

            return null;
        }

		/// <summary>
		/// Gets <b>SPSSecurityTypeGroup</b> by the specified name.
		/// </summary>
		public SPSSecurityTypeGroup FromName(string name)
		{
			// Validate incoming parameter 
			if (name == null)
				throw new ArgumentNullException("name");

			foreach(SPSSecurityTypeGroup securityTypeGroup in Dictionary.Values)
			{
				// Names are compared case-insensitively with a linear scan.
				if (string.Compare(securityTypeGroup.Name, name, true) == 0)
					return securityTypeGroup;
			}

			return null;
		}

		/// <summary>
		/// Adds a <b>SPSSecurityTypeGroup</b> to the end of the collection.
		/// </summary>
		/// <param name="value">The <b>SPSSecurityTypeGroup</b> to add.</param>
		public void Add(SPSSecurityTypeGroup value)
		{
			// Validate incoming parameter 
			if (value == null)
				throw new ArgumentNullException("value");

			Dictionary.Add(value.ID, value);
		}

		internal void AddOnlyToCollection(SPSSecurityTypeGroup securityTypeGroup)
		{
			try
			{
				// This loads a group that already exists without running SecurityTypeGroupAdd. The
				// finally block resets the flag if Add throws.
				isInitialize = true;
				Dictionary.Add(securityTypeGroup.ID, securityTypeGroup);
			}
			finally
			{
				isInitialize = false;
			}
		}

		/// <summary>
		/// Returns a value indicating whether the collection contains <b>SPSSecurityTypeGroup</b> with the specified ID.
		/// </summary>
		/// <param name="key">The ID of <b>SPSSecurityTypeGroup</b> to search.</param>
		/// <returns><c>true</c> if the collection contains a <b>SPSSecurityTypeGroup</b> with the specified ID; otherwise <c>false</c>.</returns>
		public bool Contains(Guid key)
		{
			return Dictionary.Contains(key);
		}

		/// <summary>
		/// Returns a value indicating whether the collection contains <b>SPSSecurityTypeGroup</b> with the specified ID.
		/// </summary>
		/// <param name="key">The ID of <b>SPSSecurityTypeGroup</b> to search.</param>
		/// <returns><c>true</c> if the collection contains a <b>SPSSecurityTypeGroup</b> with the specified ID; otherwise <c>false</c>.</returns>
		public bool ContainsKey(Guid key)
		{
			return Dictionary.Contains(key);
		}

		/// <summary>
		/// Returns a value indicating whether the collection contains specified <b>SPSSecurityTypeGroup</b>.
		/// </summary>
		/// <param name="value">The <b>SPSSecurityTypeGroup</b> to search.</param>
		/// <returns><c>true</c> if the collection contains the specified <b>SPSSecurityTypeGroup</b>; otherwise <c>false</c>.</returns>
		public bool ContainsValue(SPSSecurityTypeGroup value)
		{
			foreach(SPSSecurityTypeGroup tempValue in Dictionary.Values)
			{
				if (object.ReferenceEquals(tempValue, value))
					return true;
			}

			return false;
		}

        /// <summary> 
        /// Removes the element with the specified key from the collection. 
        /// </summary> 
        /// <param name="key">The key of the element to remove.</param> 
        public void Remove(Guid key)
        {
            Dictionary.Remove(key);
        }

		internal void RemoveOnlyFromCollection(Guid key)
		{
			// There is no try/finally here. If Remove throws, isInitialize stays true and later
			// adds and removes skip validation and commands.
			isInitialize = true;
            Dictionary.Remove(key);
			isInitialize = false;
		}

		/// <summary>
		/// Gets an enumerator that can iterate through a collection, which is a collection of <b>SPSSecurityTypeGroup</b>.
		/// </summary>
		public new IEnumerator GetEnumerator()
		{
			return Dictionary.Values.GetEnumerator();
		}

		/// <summary>
		/// Performs additional custom processes when inserting a element into the collection instance.
		/// </summary>
		/// <param name="objectKey">The key of element.</param>
		/// <param name="objectValue">The value of element.</param> 
		protected override void OnInsert(Object objectKey, Object objectValue)
		{
			Guid id = (Guid)objectKey;
			SPSSecurityTypeGroup spsSecurityTypeGroup = (SPSSecurityTypeGroup)objectValue;

			// Skip check if internal sets the SPSSecurityTypeGroup into the collection.
			if (!isInitialize)
			{
				// Skip check if internal adds the SPSSecurityTypeGroup to inner collection.
				if (!isInternalUpdate)
				{
					if (!SchemaBuilder.IsValidName(spsSecurityTypeGroup.Name))
					{
						throw new SPSSchemaBuilderException(typeof(SPSSecurityTypeGroupCollection), "InvalidName", spsSecurityTypeGroup.Name);
					}
				}

				// A null DataRow means the group is not yet in the schema. Only such groups are
				// checked for uniqueness and written through SecurityTypeGroupAdd.
				if (spsSecurityTypeGroup.DataRow == null)
				{
					if (FromName(spsSecurityTypeGroup.Name) != null)
					{
						throw new SPSSchemaBuilderException(typeof(SPSSecurityTypeGroupCollection), "NameExists", spsSecurityTypeGroup.Name);
					}

					// The ID is checked only against this collection. The dictionary would also
					// reject a duplicate key after this hook runs.
					if (Contains(spsSecurityTypeGroup.ID))
					{
						throw new SPSSchemaBuilderException(typeof(SPSSecurityTypeGroupCollection), "IDExists", spsSecurityTypeGroup.ID);
					}

					// Only internally adds a SecurityTypeGroup to the schema.
					builder.ExecuteCommand(new SecurityTypeGroupAdd(manager, builder, spsSecurityTypeGroup));

					// These are bound only after the add command has succeeded. A throw leaves the
					// group unbound and outside the collection.
					spsSecurityTypeGroup.Builder = builder;
					spsSecurityTypeGroup.Manager = manager;
					spsSecurityTypeGroup.DataRow = manager.SchemaDataSet.Tables[SecurityConstants.SecurityTypeGroupClassName].Rows.Find(spsSecurityTypeGroup.ID);
				}
			}
		}

		/// <summary>
		/// Performs additional custom processes when removing a element from the collection instance.
		/// </summary>
		/// <param name="objectKey">The key of element.</param>
		/// <param name="objectValue">The value of element.</param> 
		protected override void OnRemove(Object objectKey, Object objectValue)
		{
			Guid id = (Guid)objectKey;
			SPSSecurityTypeGroup spsSecurityTypeGroup = (SPSSecurityTypeGroup)objectValue;

			// If didn't find any SPSSecurityTypeGroup then just don't execute the OnRemove.
			if (spsSecurityTypeGroup != null)
			{
				// Skip check if internal removes the SPSSecurityTypeGroup (return SPSSecurityTypeGroup) from the collection .
				if (!isInitialize)
				{
					// Only groups with a DataRow are removed from the schema. isInternalUpdate has
					// no effect on removal here.
					if (spsSecurityTypeGroup.DataRow != null)
					{
						// Only internally removes an SPSSecurityTypeGroup from (parent) the schema.
						builder.ExecuteCommand(new SecurityTypeGroupRemove(manager, builder, spsSecurityTypeGroup));
					}
				}
			}
		}
	}
}

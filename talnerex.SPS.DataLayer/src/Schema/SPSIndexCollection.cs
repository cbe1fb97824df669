namespace talnerex.SPS.DataLayer.Schema
{
    using System;
    using System.Collections;

    using talnerex.SPS.DataLayer.Schema.Command;
    using talnerex.SPS.DataLayer.Schema.Internal;

    /// <summary>
    /// A typed synchronized collection to access schema objects by their ID or Name.
    /// </summary>
    public sealed class SPSIndexCollection : DictionaryBase
	{
		private readonly talnerex.SPS.DataLayer.Schema.Internal.SchemaManager _schemaManager;
		private readonly SchemaBuilder _schemaBuilder;
        /// <summary>
        /// _isInitialize skips every check and every schema command in OnInsert and OnRemove, so
        /// only the collection changes. _isInternalUpdate skips only the name and protection
        /// checks.
        /// </summary>
        private bool _isInitialize;
        private bool _isInternalUpdate;
		
		internal SPSIndexCollection(
			talnerex.SPS.DataLayer.Schema.Internal.SchemaManager schemaManager,
			SchemaBuilder schemaBuilder)
		{
			_schemaManager = schemaManager;
			_schemaBuilder = schemaBuilder;
            _isInitialize = false;
		    _isInternalUpdate = false;
        }

		internal bool IsInitialize
		{
			get => _isInitialize;
            set => _isInitialize = value;
		}

		internal bool IsInternalUpdate
		{
			get => _isInternalUpdate;
            set => _isInternalUpdate = value;
		}

		/// <summary>
		/// Gets <b>SPSIndex</b> by the specified ID.
		/// </summary>
		public SPSIndex this[Guid key] => (SPSIndex)Dictionary[key];

        /// <summary>
        /// Gets <b>SPSIndex</b> by the specified ID.
        /// </summary>
        public SPSIndex FromKey(Guid key)
        {
            if (Contains(key))
            {
                return (SPSIndex)Dictionary[key];
            }

            return null;
        }

		/// <summary>
		/// Gets <b>SPSIndex</b> by the specified name.
		/// </summary>
		public SPSIndex FromName(string name)
		{
			// Validate incoming parameter 
			if (name == null)
				throw new ArgumentNullException("name");

			foreach(SPSIndex index in Dictionary.Values)
			{
				// Names match case-insensitively, so "Idx" and "IDX" count as the same name. This
				// is a linear scan over all indexes.
				if (string.Compare(index.Name, name, true) == 0)
					return index;
			}

			return null;
		}

		/// <summary>
		/// Adds a <b>SPSIndex</b> to the end of the collection.
		/// </summary>
		/// <param name="value">The <b>SPSIndex</b> to add.</param>
		public void Add(SPSIndex value)
		{
			// Validate incoming parameter 
			if (value == null)
				throw new ArgumentNullException("value");

			// Any OnInsert validation failure or command failure throws before DictionaryBase
			// stores the entry, so a rejected index is not added. A duplicate ID is also rejected
			// by the dictionary itself.
			Dictionary.Add(value.ID, value);
		}

		internal void AddOnlyToCollection(SPSIndex spsIndex)
		{
			try
			{
				// Setting this flag makes OnInsert skip validation and IndexAdd. It is used to
				// load indexes that already exist in the schema. The finally block resets the flag
				// even if Add throws.
				_isInitialize = true;
				Dictionary.Add(spsIndex.ID, spsIndex);
			}
			finally
			{
				_isInitialize = false;
			}
		}

		/// <summary>
		/// Returns a value indicating whether the collection contains <b>SPSIndex</b> with the specified ID.
		/// </summary>
		/// <param name="key">The ID of <b>SPSIndex</b> to search.</param>
		/// <returns><c>true</c> if the collection contains a <b>SPSIndex</b> with the specified ID; otherwise <c>false</c>.</returns>
		public bool Contains(Guid key)
		{
			return Dictionary.Contains(key);
		}

		/// <summary>
		/// Returns a value indicating whether the collection contains <b>SPSIndex</b> with the specified ID.
		/// </summary>
		/// <param name="key">The ID of <b>SPSIndex</b> to search.</param>
		/// <returns><c>true</c> if the collection contains a <b>SPSIndex</b> with the specified ID; otherwise <c>false</c>.</returns>
		public bool ContainsKey(Guid key)
		{
			return Dictionary.Contains(key);
		}

		/// <summary>
		/// Returns a value indicating whether the collection contains specified <b>SPSIndex</b>.
		/// </summary>
		/// <param name="value">The <b>SPSIndex</b> to search.</param>
		/// <returns><c>true</c> if the collection contains the specified <b>SPSIndex</b>; otherwise <c>false</c>.</returns>
		public bool ContainsValue(SPSIndex value)
		{
			foreach(SPSIndex tempValue in Dictionary.Values)
			{
				// This compares references, not IDs, so a separate object with the same ID is not
				// found.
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
			// Unlike AddOnlyToCollection, there is no try/finally here. If Remove throws, the flag
			// stays set and later changes skip all checks and commands.
			_isInitialize = true;
            Dictionary.Remove(key);
			_isInitialize = false;
		}

		/// <summary>
		/// Gets an enumerator that can iterate through a collection, which is a collection of <b>SPSIndex</b>.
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
			SPSIndex spsIndex = (SPSIndex)objectValue;

			// Skip check if internal sets the SPSIndex into the collection.
			if (!_isInitialize)
			{
				// Skip check if internal adds the SPSIndex to inner collection.
				if (!_isInternalUpdate)
				{
					if (!SchemaBuilder.IsValidName(spsIndex.Name))
					{
						throw new SPSSchemaBuilderException(typeof(SPSIndexCollection), "InvalidName", spsIndex.Name);
					}

					if (spsIndex.IsInternalSchema && SPSDataEngine.Instance().IsProtected)
					{	
						throw new SPSSchemaBuilderException(typeof(SPSIndexCollection), "SchemaIndexAdd");
					}
				}

				// A null DataIndex means the index is not yet in the schema. Only then are the
				// uniqueness checks run and IndexAdd executed. An index that already has a
				// DataIndex is only added to the collection.
				if (spsIndex.DataIndex == null)
				{
					if (FromName(spsIndex.Name) != null)
					{
						throw new SPSSchemaBuilderException(typeof(SPSIndexCollection), "IndexNameExists", spsIndex.Name);
					}

					// Uniqueness of the ID is checked against the schema manager's DataIndexTable,
					// not only this collection.
					if (_schemaManager.DataIndexTable.Contains(spsIndex.ID))
					{
						throw new SPSSchemaBuilderException(typeof(SPSIndexCollection), "IndexIDExists", spsIndex.ID);
					}

					// An index with zero attributes is rejected.
					if(spsIndex.Attributes.GetLength(0) == 0)
					{
						throw new SPSSchemaBuilderException(typeof(SPSIndexCollection), "IndexWithNoAttribute");
					}

					ObjectClass objectClass = null;
					System.Collections.Generic.Dictionary<Guid, Guid > attrIDs = new System.Collections.Generic.Dictionary<Guid, Guid >();

					for(int i = 0; i < spsIndex.Attributes.GetLength(0);i ++)
					{
						SPSAttribute attribute = spsIndex.Attributes[i];

						if (attribute.SchemaObjectAttribute == null)
						{
							throw new SPSSchemaBuilderException(typeof(SPSIndexCollection), "AttributeNotInLegalClass");
						}

						// All attributes must belong to one object class. The first attribute
						// fixes the class, and any later attribute from a different class throws.
						// Each attribute ID may appear only once, so [A, B, A] throws
						// AttributeDouble.
						if (objectClass == null)
						{
							objectClass = attribute.SchemaObjectAttribute.BelongsToSchemaObjectClass;
						}
						else
						{
							if (objectClass != attribute.SchemaObjectAttribute.BelongsToSchemaObjectClass)
							{
								throw new SPSSchemaBuilderException(typeof(SPSIndexCollection), "AttributeDifferentClasses");
							}
						}

						if (attrIDs.ContainsKey(attribute.ID))
						{
							throw new SPSSchemaBuilderException(typeof(SPSIndexCollection), "AttributeDouble");
						}

						attrIDs.Add(attribute.ID, attribute.ID);
					}

					// Only internally adds an index to the schema.
					_schemaBuilder.ExecuteCommand(new IndexAdd(_schemaManager, _schemaBuilder, spsIndex));

					// Builder and Manager are assigned only after the command has succeeded. If
					// ExecuteCommand throws, the index stays unbound and is not added.
					spsIndex.Builder = _schemaBuilder;
					spsIndex.Manager = _schemaManager;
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
			SPSIndex spsIndex = (SPSIndex)objectValue;

			// If didn't find any SPSIndex then just don't execute the OnRemove.
			if (spsIndex != null)
			{
				// Skip check if internal removes the SPSIndex (return SPSIndex) from the collection .
				if (!_isInitialize)
				{
					// Skip check if internal removes the PSIndex (return SPSIndex) from inner collection.
					if (!_isInternalUpdate)
					{
						// Removing an internal schema index is refused while the engine is
						// protected, unless the removal is an internal update.
						if (spsIndex.IsInternalSchema &&
							SPSDataEngine.Instance().IsProtected)
						{
							throw new SPSSchemaBuilderException(typeof(SPSIndexCollection), "SchemaIndexRemove");
						}
					}

					// Only an index that exists in the schema (has a DataIndex) produces
					// IndexRemove. Otherwise the entry leaves the collection only.
					if (spsIndex.DataIndex != null)
					{
						// Only internally removes an index from (parent) the schema.
						_schemaBuilder.ExecuteCommand(new IndexRemove(_schemaManager, _schemaBuilder, spsIndex));
					}
				}
			}
		}
	}
}

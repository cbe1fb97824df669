namespace talnerex.SPS.DataLayer.Schema
{
   #region Namespace Using Directives
   using System;
   using System.Collections.Generic;
   using talnerex.SPS.DataLayer.Schema.Internal;
   #endregion

   public class SPSIndex
   {
   #region Fields

      /// <summary> attribute internal sps schema name </summary>
      private readonly string _name;

      /// <summary> index id </summary>
      private readonly Guid _id;

      /// <summary> index type </summary>
      private readonly AttributeIndexType _indexType;

      /// <summary> is internal attribute </summary>
      private InternalType _isInternalType;

      /// <summary> available keys </summary>
      private SPSAttribute[] _keyAttributes;

      /// <summary> include keys </summary>
      private List<SPSAttribute> _includeAttributes;

      /// <summary> internal schema data index </summary>
      private SchemaDataIndex _dataIndex;

      /// <summary>
      /// The reference trough the whole program of the innner schema.
      /// </summary>
      private SchemaManager _manager;

      /// <summary> stores the reference to the schema builder </summary>
      private SchemaBuilder _builder;
   #endregion

   #region Init Methods
      #region Public init methods
      /// <summary>
      /// Creates a new user defined index.
      /// </summary>
      /// <param name="id">Index id</param>
      /// <param name="name">Index name</param>
      /// <param name="indexType">Index type</param>
      public SPSIndex(Guid id, string name, AttributeIndexType indexType)
         : this(id, name, InternalType.NotInternal, indexType)
      {
      }
      #endregion

      #region Internal init methods
      /// <summary>
      /// Creates a new index.
      /// </summary>
      /// <param name="id">Index id</param>
      /// <param name="name">Index name</param>
      /// <param name="isInternalType">Internal type</param>
      /// <param name="indexType">Index type</param>
      internal SPSIndex(Guid id, string name, InternalType isInternalType, AttributeIndexType indexType)
      {
         // Only user-defined indexes have their names validated; internal indexes may use names
         // that IsValidName rejects.
         if (isInternalType == InternalType.NotInternal)
         {
            if (!SchemaBuilder.IsValidName(name))
               throw new SPSSchemaBuilderException(typeof(SPSIndex), "InvalidName", name);
         }

         this._name = name;
         this._id = id;
         this._isInternalType = isInternalType;
         this._indexType = indexType;
         // The key attributes stay null until they are assigned through Attributes.
         _keyAttributes = null;
         this._includeAttributes = new List<SPSAttribute>();
      }

      /// <summary>
      /// Creates an index from an existing schema data index.
      /// </summary>
      /// <param name="dataIndex">Schema data index</param>
      /// <param name="builder">Schema builder</param>
      /// <param name="manager">Schema manager</param>
      internal SPSIndex(SchemaDataIndex dataIndex, SchemaBuilder builder, SchemaManager manager)
      {
         // An index loaded from the schema takes its ID, name, type and internal flag from the
         // schema data index.
         this._dataIndex = dataIndex;
         this._id = dataIndex.ID;
         this._name = dataIndex.Name;
         _isInternalType = dataIndex.IsSchemaObject;
         this._indexType = dataIndex.IndexType;
         this._builder = builder;
         this._manager = manager;
         this._keyAttributes = null;

         // This requires the builder's classes to be loaded already, because key attributes are
         // looked up there.
         FillAttributeCollection();
      }

      /// <summary>
      /// fills the attribute collection
      /// </summary>
      private void FillAttributeCollection()
      {
         // The array keeps the schema's attribute order and length; a slot stays null when its
         // class or attribute is not found in the builder.
         _keyAttributes = new SPSAttribute[_dataIndex.ObjectAttributes.Count];

         //iterate over the object/schema attributes from internal schem
         for (int i = 0; i < _dataIndex.ObjectAttributes.Count; i++)
         {
            ObjectAttribute attribute = _dataIndex.ObjectAttributes[i];
            // iterate over the SPSAttribute collection, and find the right one
            SPSClass spsClass = _builder.Classes[attribute.BelongsToSchemaObjectClass.ID];
            if (spsClass != null)
            {
               SPSAttribute spsAttribute = spsClass.AttributeCollection[attribute.ID];
               if (spsAttribute != null)
               {
                  _keyAttributes[i] = spsAttribute;
               }
            }
         }
         // Include attributes are not loaded from the schema data index, so this list always
         // starts empty here.
         _includeAttributes = new List<SPSAttribute>();
      }
      #endregion
   #endregion

   #region Public Methods

      public Guid ID
      {
         get
         {
            return _id;
         }
      }

      /// <summary>
      ///   Name property of schema index.
      /// </summary>
      public string Name
      {
         get
         {
            return _name;
         }
      }

      /// <summary>
      /// Returns whether this index is used to build on an internal or user defined attribute
      /// or a mixture of them.
      /// </summary>
      public bool IsInternalSchema
      {
         get
         {
            if (_dataIndex != null)
            {
               return this._dataIndex.IsInternalSchema;
            }

            // An index that is not yet linked to a schema data index counts as user-defined.
            return false;
         }
      }

      /// <summary>
      ///   Key attributes of the index.
      /// </summary>
      public SPSAttribute[] Attributes
      {
         get
         {
            return _keyAttributes;
         }
         set
         {
            _keyAttributes = value;
         }
      }

      /// <summary>
      ///   Included attributes of the index.
      /// </summary>
      public List<SPSAttribute> IncludeAttributes
      {
         get
         {
            return this._includeAttributes;
         }
      }

      public AttributeIndexType IndexType
      {
         get
         {
            return this._indexType;
         }
      }

   #endregion
      
   #region Internal Properties

      /// <summary>
      ///   Defining whether this instance is an internal or a user defined type.
      /// </summary>
      internal InternalType IsInternalType
      {
         get
         {
            return this._isInternalType;
         }
         set
         {
            this._isInternalType = value;
         }
      }
   
      /// <summary>
      /// The reference to the schema data index.
      /// </summary>
      internal SchemaDataIndex DataIndex
      {
         get
         {
            return this._dataIndex;
         }
         set
         {
            this._dataIndex = value;
         }
      }

      /// <summary>
      /// The references to the schema builder.
      /// </summary>
      internal SchemaBuilder Builder
      {
         get
         {
            return this._builder;
         }
         set
         {
            this._builder = value;
         }
      }

      /// <summary>
      /// The reference trough the whole program of the innner schema.
      /// </summary>
      internal SchemaManager Manager
      {
         get
         {
            return this._manager;
         }
         set
         {
            this._manager = value;
         }
      }
      #endregion
   };
}

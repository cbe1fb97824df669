using System;
using System.Globalization;

using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Schema.Internal.DataProtection;



namespace talnerex.SPS.DataLayer
{
  /// <summary>
  /// Provides methods for reading the schema definition, class and type informations.
  /// </summary>
  /// <remarks>
  /// This class must not be used inside of persistent classes, because the class schema is using the persistence layer.
  /// </remarks>
  /// <seealso cref="SPSDataEngineSchemaWriter"/>
  public class SPSDataEngineSchemaReader
  {
    /// <summary>
    /// Id of the type whose assigned classes are the classes for the schema
    /// </summary>
    public static readonly Guid SchemaTypeId = new Guid("aee8b132-4194-4444-b91f-f6ebd6b1541e");
    
    /// <summary>
    /// Date of the schema version
    /// </summary>
    public static DateTime SchemaVersionDate
    {
      get
      {
        // The schema manager is resolved again for the current context on every access. The value
        // follows whichever context is active at call time and is not cached here.
        return SPSDataEngine.Instance().GetSchemaManagerForActualContext().CustomVersionDate;
      }
    }

    /// <summary>
    /// The collection of all protected data items
    /// </summary>
    public static ProtectedDataItems ProtectedDataItems
    {
      get
      {
        // Every member of this class fetches the schema manager afresh. Holding a returned
        // collection keeps the one from the context that was active when it was fetched.
        SchemaManager sm = SPSDataEngine.Instance().GetSchemaManagerForActualContext();
        return sm.ProtectedDataItems;
      }
    }
    /// <summary>
    /// The collection of object classes.
    /// </summary>
    public static SchemaClassTable<ObjectClass> ObjectClasses
    {
      get
      {
        SchemaManager sm = SPSDataEngine.Instance().GetSchemaManagerForActualContext();
        return sm.ObjectClasses;
      }
    }
    /// <summary>
    /// The collection of object types.
    /// </summary>
    public static SchemaClassTable<ObjectType> ObjectTypes
    {
      get
      {
        SchemaManager sm = SPSDataEngine.Instance().GetSchemaManagerForActualContext();
        return sm.ObjectTypes;
      }
    }
    /// <summary>
    /// The collection of object relations.
    /// </summary>
    public static SchemaClassTable<ObjectRelation> ObjectRelations
    {
      get
      {
        SchemaManager sm = SPSDataEngine.Instance().GetSchemaManagerForActualContext();
        return sm.ObjectRelations;
      }
    }
    /// <summary>
    /// The common interface for the collection of object classes.
    /// </summary>
    public static IDictionarySchemaBase<IDataDefinition> DataDefinition
    {
      get
      {
        SchemaManager sm = SPSDataEngine.Instance().GetSchemaManagerForActualContext();
        // This is the same ObjectClasses table, exposed only through the common IDataDefinition
        // interface.
        return sm.ObjectClasses;
      }
    }
    /// <summary>
    /// The common interface for the collection of object types.
    /// </summary>
    public static IDictionarySchemaBase<IConfigurationItem> ConfigurationItems
    {
      get
      {
        SchemaManager sm = SPSDataEngine.Instance().GetSchemaManagerForActualContext();
        // This is the same ObjectTypes table, exposed through the IConfigurationItem interface.
        return sm.ObjectTypes;
      }
    }
    /// <summary>
    /// The common interface for the collection of object relations.
    /// </summary>
    public static IDictionarySchemaBase<IRelation> Relations
    {
      get
      {
        SchemaManager sm = SPSDataEngine.Instance().GetSchemaManagerForActualContext();
        // This is the same ObjectRelations table, exposed through the IRelation interface.
        return sm.ObjectRelations;
      }
    }

    #region Schema
    /// <summary>
    /// Gets all class identifiers.
    /// </summary>
    /// <returns>The class identifiers.</returns>
    public static Guid[] AllClassIds()
    {
      SchemaManager sm = SPSDataEngine.Instance().GetSchemaManagerForActualContext();
      // The array is sized from CountClass before Classes is enumerated, so the two must agree. If
      // more classes are enumerated than counted, the index overruns the array. If fewer are
      // enumerated, the trailing slots stay Guid.Empty.
      Guid[] result = new Guid[sm.CountClass];
      int j = 0;
      foreach (ObjectClass o in sm.Classes)
      {
        result[j++] = o.ID;
      }
      return result;
    }
    /// <summary>
    /// GetAll of all type identifiers.
    /// </summary>
    /// <returns>The type identifiers.</returns>
    public static Guid[] AllTypeIds()
    {
      SchemaClassTable<ObjectType> oTypes = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes;
      // The count and the enumeration come from the same table instance, so the array holds
      // exactly one id per type in enumeration order. An empty schema gives an empty array, not
      // null.
      Guid[] result = new Guid[oTypes.Count];
      int j = 0;
      foreach (ObjectType ot in oTypes)
      {
        result[j++] = ot.ID;
      }
      return result;
    }
    /// <summary>
    /// Gets the class type.
    /// </summary>
    /// <param name="name">The class name.</param>
    /// <returns>The class type if the class exists</returns>
    /// <exception cref="SPSDataEngineException">Class with this name not exists in current schema.</exception>
    public static ObjectClassType ClassType(string name)
    {
      // The null check comes first so that a null name gives ArgumentNullException, not a schema
      // "not exists" error.
      if (name == null) throw new ArgumentNullException("name");
      ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(name);
      // An unknown class is an error here, not a default value.
      if (oClass == null) throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "ClassWithNameNotExists", name);
      return oClass.ClassType;
    }
    /// <summary>
    /// Gets the class type.
    /// </summary>
    /// <param name="id">The class identifier.</param>
    /// <returns>The class type if the class exists</returns>
    /// <exception cref="SPSDataEngineException">Class with this ID not exists in current schema.</exception>
    public static ObjectClassType ClassType(Guid id)
    {
      // A Guid cannot be null, so only existence is checked.
      ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(id);
      if (oClass == null) throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "ClassWithIDNotExists", id);
      return oClass.ClassType;
    }
    /// <summary>
    /// Gets value whether the class with specified name exists or not.
    /// </summary>
    /// <param name="name">The class name.</param>
    /// <returns><b>True</b> if the class exists, else <b>false</b>.</returns>
    public static bool ClassExists(string name)
    {
      if (name == null) throw new ArgumentNullException("name");
      // The null check runs before ContainsClass, so null is reported as an argument error rather
      // than as false.
      return SPSDataEngine.Instance().GetSchemaManagerForActualContext().ContainsClass(name);
    }
    /// <summary>
    /// Gets value whether the class with specified id exists or not.
    /// </summary>
    /// <param name="id">The class id.</param>
    /// <returns><b>True</b> if the class exists, else <b>false</b>.</returns>
    public static bool ClassExists(Guid id)
    {
      return SPSDataEngine.Instance().GetSchemaManagerForActualContext().ContainsClass(id);
    }


    /// <summary>
    /// Gets the name of the main table of the class with specified name.
    /// </summary>
    /// <param name="name">The class name.</param>
    /// <returns>The class table name.</returns>
    /// <exception cref="SPSDataEngineException">Class with this name not exists in current schema.</exception>
    public static string ClassGetTableName(string name)
    {
      if (name == null) throw new ArgumentNullException("name");
      ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(name);
      if (oClass == null) throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "ClassWithNameNotExists", name );
      return oClass.FirstTable.Name;
    }
    /// <summary>
    /// Gets the name of the main table of the class with specified identifier.
    /// </summary>
    /// <param name="id">The class identifier.</param>
    /// <returns>The class table name.</returns>
    /// <exception cref="SPSDataEngineException">Class with this ID not exists in current schema.</exception>
    public static string ClassGetTableName(Guid id)
    {
      ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(id);
      if (oClass == null) throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "ClassWithIDNotExists", id);
      return oClass.FirstTable.Name;
    }

    /// <summary>
    /// Gets the id of the specified class.
    /// </summary>
    /// <param name="name">The class name.</param>
    /// <returns>The id of specified class.</returns>
    /// <exception cref="SPSDataEngineException">Class with this name not exists in current schema.</exception>
    public static Guid ClassGetIDFromName(string name)
    {
      if (name == null) throw new ArgumentNullException("name");
      ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(name);
      if (oClass == null) throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "ClassWithNameNotExists", name);
      return oClass.ID;
    }

    /// <summary>
    /// Gets the class name of the specified class.
    /// </summary>
    /// <param name="id">The class identifier.</param>
    /// <returns>The class name of the specified class.</returns>
    /// <exception cref="SPSDataEngineException">Class with this ID not exists in current schema.</exception>
    public static string ClassGetNameFromID(Guid id)
    {
      ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(id);
      if (oClass == null) throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "ClassWithIDNotExists", id);
      return oClass.Name;
    }

    /// <summary>
    /// Gets the name of the main table of the class.
    /// </summary>
    /// <param name="id">The class id.</param>
    /// <returns>The name of the main table or <B>null</B> if the class not exists.</returns>
    public static string  ClassGetMainTableName(Guid id)
    {
      ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(id);
      // Unlike ClassGetTableName, a missing class returns null instead of throwing.
      if (oClass != null)
      {
        return oClass.FirstTable.Name;
      }
      return null;
    }
    #region ClassUsedInTypes    
    /// <summary>
    /// Gets the identifiers of types which uses the class with the specified identifier.
    /// </summary>
    /// <param name="id">The id of the class to check.</param>
    /// <returns>An array of the identifiers of the object type which uses the class.</returns>
    /// <exception cref="SPSDataEngineException">Class with this ID not exists in current schema.</exception>
    public static Guid[] ClassUsedInTypes(Guid id)
    {
      ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(id);
      if (oClass == null) throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "ClassWithIDNotExists", id );
      SchemaClassTable<ObjectType> typeTable = oClass.UsedInTypeTable;
      // UsedInTypeTable is read once into a local, so Count and the loop see the same table. A
      // class used in no type gives an empty array.
      Guid[] result = new Guid[typeTable.Count];
      int j = 0;
      foreach(ObjectType o in typeTable)
      {
        result[j++] = o.ID;
      }
      return result;
    }
    /// <summary>
    /// Gets the identifiers of types which uses the class with the specified identifier.
    /// </summary>
    /// <param name="name">The name of the class to check.</param>
    /// <returns>An array of the identifiers of the object type which using the class.</returns>
    /// <exception cref="SPSDataEngineException">Class with this name not exists in current schema.</exception>
    public static Guid[] ClassUsedInTypes(string name)
    {
      if (name == null) throw new ArgumentNullException("name");
      ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(name);
      if (oClass == null) throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "ClassWithNameNotExists", name);
      SchemaClassTable<ObjectType> typeTable = oClass.UsedInTypeTable;
      Guid[] result = new Guid[typeTable.Count];
      int j = 0;
      foreach (ObjectType o in typeTable)
      {
        result[j++] = o.ID;
      }
      return result;
    }
    /// <summary>
    /// Gets value whether the specified class use (or contains) the type.
    /// </summary>
    /// <param name="classId">The id of the class.</param>
    /// <param name="typeId">The id of the type.</param>
    /// <returns><b>True</b> if the class exists and is used in the type. Else returns <b>False</b>.</returns>
    public static bool ClassUsedInType(Guid classId, Guid typeId)
    {
      if (SPSDataEngine.Instance().GetSchemaManagerForActualContext().ContainsClass(classId))
      {
        // The schema manager is fetched again after ContainsClass. Both calls are made in the same
        // context, so the class found above is the one read here.
        SchemaClassTable<ObjectType> typeTable = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(classId).UsedInTypeTable;
        return typeTable.Contains(typeId);
      }
      return false;
    }
    /// <summary>
    /// Gets value whether the specified class use (or contains) the type.
    /// </summary>
    /// <param name="className">The name of the class.</param>
    /// <param name="typeName">The name of the type.</param>
    /// <returns><b>True</b> if the class and the type exist and the class is used in the type. Else returns <b>False</b>.</returns>
    public static bool ClassUsedInType(string className, string typeName)
    {
      if (className == null) throw new ArgumentNullException("className");
      if (typeName == null) throw new ArgumentNullException("typeName");
      if (SPSDataEngine.Instance().GetSchemaManagerForActualContext().ContainsClass(className))
      {
        SchemaClassTable<ObjectType> typeTable = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(className).UsedInTypeTable;
        // The type name is checked before the indexer is used. A class that exists paired with an
        // unknown type gives false rather than an error.
        if(SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes.Contains(typeName))
          return typeTable.Contains(SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes[typeName].ID);
      }
      return false;
    }

    /// <summary>
    /// Gets the cardinality that defines how often a class can be assigned to the type.
    /// </summary>
    /// <param name="className">The name of the class.</param>
    /// <param name="typeName">The name of the type.</param>
    /// <returns>
    /// <list type="bullet">
    /// <item><c>Cardinality.ZeroToN</c>: Class can be assigned 0 or more times.</item>
    /// <item><c>Cardinality.One</c>: Class can be assigned only once.</item>
    /// <item><c>Cardinality.OneOrMore</c>: Class can be assigned more than once, but must be assigned.</item>
    /// </list>
    /// </returns>
    public static Cardinality ClassCardinalityUsedInType(string className, string typeName)
    {
      if (className == null) throw new ArgumentNullException("className");
      if (typeName == null) throw new ArgumentNullException("typeName");
      SchemaManager sm = SPSDataEngine.Instance().GetSchemaManagerForActualContext();
      // Both class and type must exist. If either is missing, the result is
      // Cardinality.NotDefined, and no exception is thrown for unknown names.
      if (sm.ContainsClass(className) && sm.ObjectTypes.Contains(typeName))
      {
        return sm.ObjectTypes[typeName].GetCardinality(sm.GetClass(className));
      }
      return Cardinality.NotDefined;
    }

    /// <summary>
    /// Gets the cardinality that defines how often a class can be assigned to the type.
    /// </summary>
    /// <param name="classId">The id of the class.</param>
    /// <param name="typeId">The id of the type.</param>
    /// <returns>
    /// <list type="bullet">
    /// <item><c>Cardinality.ZeroToN</c>: Class can be assigned 0 or more times.</item>
    /// <item><c>Cardinality.One</c>: Class can be assigned only once.</item>
    /// <item><c>Cardinality.OneOrMore</c>: Class can be assigned more than once, but must be assigned.</item>
    /// </list>
    /// </returns>
    public static Cardinality ClassCardinalityUsedInType(Guid classId, Guid typeId)
    {
      SchemaManager sm = SPSDataEngine.Instance().GetSchemaManagerForActualContext();
      // As with the name overload, an unknown class id or type id gives NotDefined instead of
      // throwing.
      if (sm.ContainsClass(classId) && sm.ObjectTypes.Contains(typeId))
      {
        return sm.ObjectTypes[typeId].GetCardinality(sm.GetClass(classId));
      }
      return Cardinality.NotDefined;
    }
    #endregion
    #region ClassGetMetaInfo
    ///<summary>
    /// Gets the meta information of the specified class.
    /// </summary>
    /// <param name="id">The id of the class which meta info to get.</param>
    /// <param name="metaInfoName">The name/key of the meta info value to get.</param>
    /// <returns>The meta info value or <b>null</b> if the meta info not exists.</returns>
    public static string ClassGetMetaInfo(Guid id, string metaInfoName)
    {
      if (metaInfoName == null) throw new ArgumentNullException("metaInfoName");
      ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(id);
      // Both a missing class and a missing key give null. An existing key is read through the
      // indexer only after ContainsKey.
      if (oClass != null && oClass.MetaInfo.ContainsKey(metaInfoName))
        return oClass.MetaInfo[metaInfoName].Value;
      return null;
    }
    ///<summary>
    /// Gets the meta information of the specified class.
    /// </summary>
    /// <param name="className">The name of the class which meta info to get.</param>
    /// <param name="metaInfoName">The name/key of the meta info value to get.</param>
    /// <returns>The meta info value or <b>null</b> if the meta info not exists.</returns>
    public static string ClassGetMetaInfo(string className, string metaInfoName)
    {
      if (className == null) throw new ArgumentNullException("className");
      if (metaInfoName == null) throw new ArgumentNullException("metaInfoName");
      ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(className);
      // A null result does not tell the caller whether the class or the meta info entry was
      // missing.
      if (oClass != null && oClass.MetaInfo.ContainsKey(metaInfoName))
        return oClass.MetaInfo[metaInfoName].Value;
      return null;
    }
    #endregion
    #region ClassGetDescription
    ///<summary>
    /// Gets the description of a specific language for the specified class.
    /// </summary>
    /// <param name="className">The name of the class which description to get.</param>
    /// <param name="key">A CultureInfo instance which represent the language of the description to get.</param>
    /// <returns>The description of the specified class or an empty String if there are no description set.</returns>
    public static string ClassGetDescription(string className, CultureInfo key)
    {
      if (className == null) throw new ArgumentNullException("className");
      if (key == null) throw new ArgumentNullException("key");

      ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(className);
      if (oClass == null) throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "ClassWithNameNotExists", className);
      // An unknown name raises the name-specific error here, before delegating. The id overload
      // then looks the class up a second time.
      return ClassGetDescription(oClass.ID, key);
    }
    ///<summary>
    /// Gets the description of the current language for the specified class.
    /// </summary>
    /// <param name="className">The name of the class which description to get.</param>
    /// <returns>The description of the specified class or an empty String if there are not description set.</returns>
    public static string ClassGetDescription(string className)
    {
      if (className == null) throw new ArgumentNullException("className");
      ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(className);
      if (oClass == null) throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "ClassWithNameNotExists", className);
      // The name is resolved here so that a missing class reports "ClassWithNameNotExists" rather
      // than the id-based error.
      return ClassGetDescription(oClass.ID);
    }
    ///<summary>
    /// Gets the description of a specific language for the specified class.
    /// </summary>
    /// <param name="id">The ID of the class which description to get.</param>
    /// <param name="key">A CultureInfo instance that represents the language of the description to get.</param>
    /// <returns>The description of the specified class or an empty String if there are no description set.</returns>
    public static string ClassGetDescription(Guid id, CultureInfo key)
    {
      if (key == null) throw new ArgumentNullException("key");
      ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(id);
      if (oClass == null) throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "ClassWithIDNotExists", id);
      return oClass.Description;
    }
    ///<summary>
    /// Gets the description of the current language for the specified class.
    /// </summary>
    /// <param name="id">The ID of the class which description to get.</param>
    /// <returns>The description of the specified class or an empty String if there are no description set.</returns>
    public static string ClassGetDescription(Guid id)
    {
      ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(id);
      if (oClass == null) throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "ClassWithIDNotExists", id);
      return oClass.Description;
    }
    #endregion
    #region ClassGetCultureInfo
    ///<summary>
    /// Gets the localized name of a specific language for the specified class.
    /// </summary>
    /// <param name="className">The name of the class which name to get.</param>
    /// <param name="key">A CultureInfo instance which represent the language of the display name to get.</param>
    /// <returns>The localized name of the specified class or an empty String if the name could not localized for the specified language.</returns>
    public static string ClassGetCultureInfo(string className, CultureInfo key)
    {
      if (className == null) throw new ArgumentNullException("className");
      if (key == null) throw new ArgumentNullException("key");

      ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(className);
      if (oClass == null) throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "ClassWithNameNotExists", className);
      // The name is resolved first so that the error names the class. The culture lookup itself
      // happens in the id overload.
      return ClassGetCultureInfo(oClass.ID, key);
    }
    
    ///<summary>
    /// Gets the localized name of the current language for the specified class.
    /// </summary>
    /// <param name="className">The name of the class which name to get.</param>
    /// <returns>The localized name of the specified class or an empty String if the name could not localized for the current language.</returns>
    public static string ClassGetCultureInfo(string className)
    {
      if (className == null) throw new ArgumentNullException("className");
      ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(className);
      if (oClass == null) throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "ClassWithNameNotExists", className);
      return ClassGetCultureInfo(oClass.ID);
    }

    ///<summary>
    /// Gets the localized name of a specific language for the specified class.
    /// </summary>
    /// <param name="id">The ID of the class which name to get.</param>
    /// <param name="key">A CultureInfo instance which represent the language of the display name to get.</param>
    /// <returns>The localized name of the specified class or an empty String if the name could not localized for the specified language.</returns>
    public static string ClassGetCultureInfo(Guid id, CultureInfo key)
    {
      if (key == null) throw new ArgumentNullException("key");
      ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(id);
      if (oClass == null) throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "ClassWithIDNotExists", id);
      // The culture's LCID is first mapped by GetLcidUsedToStore, and display names are looked up
      // under the mapped LCID. Two cultures can therefore yield the same name if they map to one
      // stored LCID.
      return oClass.GetDisplayName(SPSDataEngine.Instance().GetLcidUsedToStore(key.LCID));
    }

    ///<summary>
    /// Gets the localized name of the current language for the specified class.
    /// </summary>
    /// <param name="id">The ID of the class which name to get.</param>
    /// <returns>The localized name of the specified class or an empty String if the name could not localized for the current language.</returns>
    public static string ClassGetCultureInfo(Guid id)
    {
      ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(id);
      if (oClass == null) throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "ClassWithIDNotExists", id);
      // No culture is passed. The engine's current-culture display name is used, without the LCID
      // mapping done in the overload that takes a culture.
      return oClass.CurrentCultureDisplayName;
    }
    #endregion

    ///<summary>
    ///Gets the name of the specified NM class if the specified attribute is a NM attribute of the specified class.
    /// </summary>
    /// <param name="className">The class name</param>
    /// <param name="attributeName">The name of the attribute which NM Class name to get.</param>
    /// <returns>The name of the NM class if the specified attribute is a NM attribute</returns>
    /// <exception cref="ArgumentNullException">If one of the two parameter is null.</exception>
    /// <exception cref="SPSDataEngineException">If the specified class not exists or the attribute not exists in the class or the attribute is not a NM attribute.</exception>
    public static string ClassRelationGetNMTableName(string className, string attributeName)
    {
      if (className == null) throw new ArgumentNullException("className");
      if (attributeName == null) throw new ArgumentNullException("attributeName");
      // The checks run in a fixed order: class, then attribute, then relation, then relation kind.
      // That order decides which error key a caller sees when several things are missing. A
      // missing class always reports "ClassWithNameNotExists" first.
      if (SPSDataEngine.Instance().GetSchemaManagerForActualContext().ContainsClass(className))
      {
        ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(className);
        if (oClass.AttributeTable.Contains(attributeName))
        {
          ObjectAttribute attribute = oClass.AttributeTable[attributeName];
          if (attribute.ImplementedRelation != null)
          {
            // Only a many-to-many relation has an NM table. The name returned is the first table
            // of the class that owns the relation's left NM attribute. A one-to-many relation and
            // a plain attribute with no relation both raise the same "AttributeOfClassNoNM" error,
            // so callers cannot tell the two apart by error key.
            if (attribute.ImplementedRelation.RelationClass == ObjectRelationType.ManyToMany)
              return attribute.ImplementedRelation.LeftNMAttribute.BelongsToSchemaObjectClass.FirstTable.Name;
            else
              throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "AttributeOfClassNoNM", attributeName, className);
          }
          else
            throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "AttributeOfClassNoNM", attributeName, className);
        }
        else
          throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "ClassHasNoAttribute", className, attributeName);
      }
      else
        throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "ClassWithNameNotExists", className);
    }

    ///<summary>
    /// Gets the attribute of the specified id.
    /// </summary>
    /// <returns>The attribute or null if the attribute not exists.</returns>
    public static SPSReaderAttribute GetReaderAttribute(Guid attributeID)
    {
      // The attribute is looked up by id across the whole schema, not within a particular class.
      // An unknown id gives null.
      if (SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectAttributes.Contains(attributeID))
      {
        return SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectAttributes[attributeID].ReaderAttribute;
      }
      return null;
    }

    ///<summary>
    /// Gets the attribute of the specified class.
    /// </summary>
    /// <param name="attributeName">The name of the attribute.</param>
    /// <param name="className">The name of the class which attribute to get.</param>
    /// <returns>The attribute or null if the attribute not exists.</returns>
    public static SPSReaderAttribute ClassGetReaderAttribute(string className, string attributeName)
    {
      if (attributeName == null) throw new ArgumentNullException("attributeName");
      if (className == null) throw new ArgumentNullException("className");
      // An unknown class or an attribute not in that class both give null.
      if (SPSDataEngine.Instance().GetSchemaManagerForActualContext().ContainsClass(className))
      {
        ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(className);
        if (oClass.AttributeTable.Contains(attributeName))
          return oClass.AttributeTable[attributeName].ReaderAttribute;
      }
      return null;
    }

    #region ClassAttributeGetCultureInfo
    ///<summary>
    /// Gets the localized name of the current language of an specified attribute from a specified class.
    /// </summary>
    /// <param name="id">The ID of the class of the attribute to get the localized name.</param>
    /// <param name="attributeName">The name of the attribute which localized name to get.</param>
    /// <returns>The localized name of the specified attribute.</returns>
    public static string ClassAttributeGetCultureInfo(Guid id, string attributeName)
    {
      if (attributeName == null) throw new ArgumentNullException("attributeName");
      if (SPSDataEngine.Instance().GetSchemaManagerForActualContext().ContainsClass(id))
      {
        ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(id);
        if (oClass.AttributeTable.Contains(attributeName))
        {
          ObjectAttribute oAttribute = oClass.AttributeTable[attributeName];
          return oAttribute.CurrentCultureDisplayName;
        }
      }
      // An unknown class or unknown attribute returns null rather than throwing, unlike the
      // class-level localized name lookups.
      return null;
    }
    ///<summary>
    /// Gets the localized name of the current language of an specified attribute from a specified class.
    /// </summary>
    /// <param name="name">The name of the class of the attribute to get the localized name.</param>
    /// <param name="attributeName">The name of the attribute which localized name to get.</param>
    /// <returns>The localized name of the specified attribute.</returns>
    public static string ClassAttributeGetCultureInfo(string name, string attributeName)
    {
      if (name == null) throw new ArgumentNullException("name");
      if (attributeName == null) throw new ArgumentNullException("attributeName");

      ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(name);
      if (oClass != null)
      {
        // The name is resolved to an id, then the id overload is called. An unknown class name
        // returns null without an error.
        return ClassAttributeGetCultureInfo(oClass.ID, attributeName);
      }
      return null;
    }


    ///<summary>
    /// Gets the localized name of a specific language of an specified attribute from a specified class.
    /// </summary>
    /// <param name="id">The ID of the class of the attribute to get the localized name.</param>
    /// <param name="attributeName">The name of the attribute which localized name to get.</param>
    /// <param name="key">A CultureInfo instance which represent the language of the display name to get.</param>
    /// <returns>The localized name of the specified attribute.</returns>
    public static string ClassAttributeGetCultureInfo(Guid id, string attributeName, CultureInfo key)
    {
      if (attributeName == null) throw new ArgumentNullException("attributeName");
      if (key == null) throw new ArgumentNullException("key");

      if (SPSDataEngine.Instance().GetSchemaManagerForActualContext().ContainsClass(id))
      {
        ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(id);
        if (oClass.AttributeTable.Contains(attributeName))
        {
          ObjectAttribute oAttribute = oClass.AttributeTable[attributeName];
          // The LCID is mapped to the stored LCID before the lookup, as for class and type display
          // names.
          return oAttribute.GetDisplayName(SPSDataEngine.Instance().GetLcidUsedToStore(key.LCID));
        }
      }
      return null;
    }
    ///<summary>
    /// Gets the localized name of a specific language of an specified attribute from a specified class.
    /// </summary>
    /// <param name="name">The name of the class of the attribute to get the localized name.</param>
    /// <param name="attributeName">The name of the attribute which localized name to get.</param>
    /// <param name="key">A CultureInfo instance which represent the language of the display name to get.</param>
    /// <returns>The localized name of the specified attribute.</returns>
    public static string ClassAttributeGetCultureInfo(string name, string attributeName, CultureInfo key)
    {
      if (name == null) throw new ArgumentNullException("name");
      if (attributeName == null) throw new ArgumentNullException("attributeName");

      // The key is not checked here. With a null key and an unknown class name this returns null.
      // With a known class, the id overload throws ArgumentNullException.
      ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(name);
      if (oClass != null)
      {
        return ClassAttributeGetCultureInfo(oClass.ID, attributeName, key);
      }
      return null;
    }

    #endregion

    #region ClassAttributeGetMetaInfo
    ///<summary>
    /// Gets the meta information value of an specified attribute from a specified class.
    /// </summary>
    /// <param name="id">The ID of the class of the attribute to get the meta information value.</param>
    /// <param name="attributeName">The name of the attribute which meta information value to get.</param>
    /// <param name="metaInfoName">The name of the meta information value to get.</param>
    /// <returns>The meta information value of the specified attribute.</returns>
    public static string ClassAttributeGetMetaInfo(Guid id, string attributeName, string metaInfoName)
    {
      if (attributeName == null) throw new ArgumentNullException("attributeName");
      if (metaInfoName == null) throw new ArgumentNullException("metaInfoName");
      if (SPSDataEngine.Instance().GetSchemaManagerForActualContext().ContainsClass(id))
      {
        ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(id);
        if (oClass.AttributeTable.Contains(attributeName))
        {
          ObjectAttribute oAttribute = oClass.AttributeTable[attributeName];
          // A null result covers a missing class, a missing attribute or a missing meta info key
          // alike.
          if (oAttribute != null && oAttribute.MetaInfo.ContainsKey(metaInfoName))
            return oAttribute.MetaInfo[metaInfoName].Value;
        }
      }
      return null;
    }

    ///<summary>
    /// Gets the meta information value of an specified attribute from a specified class.
    /// </summary>
    /// <param name="className">The name of the class of the attribute to get the meta information value.</param>
    /// <param name="attributeName">The name of the attribute which meta information value to get.</param>
    /// <param name="metaInfoName">The name of the meta information value to get.</param>
    /// <returns>The meta information value of the specified attribute.</returns>
    public static string ClassAttributeGetMetaInfo(string className, string attributeName, string metaInfoName)
    {
      if (attributeName == null) throw new ArgumentNullException("attributeName");
      if (className == null) throw new ArgumentNullException("className");
      if (metaInfoName == null) throw new ArgumentNullException("metaInfoName");
      if (SPSDataEngine.Instance().GetSchemaManagerForActualContext().ContainsClass(className))
      {
        ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(className);
        if (oClass.AttributeTable.Contains(attributeName))
        {
          ObjectAttribute oAttribute = oClass.AttributeTable[attributeName];
          // The null test guards the MetaInfo access even after AttributeTable.Contains has
          // confirmed the attribute.
          if (oAttribute != null && oAttribute.MetaInfo.ContainsKey(metaInfoName))
            return oAttribute.MetaInfo[metaInfoName].Value;
        }
      }
      return null;
    }

    #endregion

    ///<summary>
    /// Gets a value whether the specified class contains an attribute with the specified name.
    /// </summary>
    /// <param name="className">The name of the class which attributes to check.</param>
    /// <param name="attributeName">The name of the attribute to check for.</param>
    /// <returns><b>True</b> if class contains the attribute, otherwise <b>false</b>.</returns>
    public static bool ClassHasAttribute(string className, string attributeName)
    {
      if (className == null) throw new ArgumentNullException("className");
      if (attributeName == null) throw new ArgumentNullException("attributeName");
      SchemaManager sm = SPSDataEngine.Instance().GetSchemaManagerForActualContext();
      if (sm.ContainsClass(className))
      {
        ObjectClass oClass = sm.GetClass(className);
        // This gives true only when both the class and its attribute exist. An unknown class gives
        // false, not an error.
        if (oClass.AttributeTable.Contains(attributeName))
          return true;
      }
      return false;
    }
    ///<summary>
    /// Gets a value whether the specified class contains an attribute with the specified name.
    /// </summary>
    /// <param name="classId">The ID of the class which attributes to check.</param>
    /// <param name="attributeId">The ID of the attribute to check for.</param>
    /// <returns><b>True</b> if class contains the attribute, otherwise <b>false</b>.</returns>
    public static bool ClassHasAttribute(Guid classId, Guid attributeId)
    {
      SchemaManager sm = SPSDataEngine.Instance().GetSchemaManagerForActualContext();
      if (sm.ContainsClass(classId))
      {
        ObjectClass oClass = sm.GetClass(classId);
        // The attribute id is matched only within this class's attribute table.
        if (oClass.AttributeTable.Contains(attributeId))
          return true;
      }
      return false;
    }

    ///<summary>
    /// Gets an attribute collection for all attributes of the specified class.
    /// </summary>
    /// <param name="className">The name of the class which attributes to get.</param>
    /// <returns>An attribute collection which contains all attributes of the specified class.</returns>
    public static SPSReaderAttributeCollection ClassAttributeCollection(string className)
    {
      if (className == null) throw new ArgumentNullException("className");
      ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(className);
      // An unknown class yields null here, not an exception. This differs from most name lookups
      // in this class.
      if (oClass != null)
        return new SPSReaderAttributeCollection(oClass.AttributeTable);

      return null;
    }
    ///<summary>
    /// Gets an attribute collection for all attributes of the specified class.
    /// </summary>
    /// <param name="id">The ID of the class which attributes to get.</param>
    /// <returns>An attribute collection which contains all attributes of the specified class.</returns>
    public static SPSReaderAttributeCollection ClassAttributeCollection(Guid id)
    {
      // This returns null for an unknown id. A new collection is built on each call, wrapping the
      // class's attribute table.
      ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(id);
      if (oClass != null)
        return new SPSReaderAttributeCollection(oClass.AttributeTable);

      return null;
    }

    #endregion

    #region Type
    /// <summary>
    /// Gets value whether the type with specified name exists or not.
    /// </summary>
    /// <param name="name">The type name.</param>
    /// <returns><b>True</b> if the type exists, else <b>false</b>.</returns>
    public static bool TypeExists(string name)
    {
      if (name == null) throw new ArgumentNullException("name");
      // Existence is decided by the type table's name lookup. Only a null name throws.
      return SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes.Contains(name);
    }
    /// <summary>
    /// Gets value whether the type with specified id exists or not.
    /// </summary>
    /// <param name="id">The type id.</param>
    /// <returns><b>True</b> if the type exists, else <b>false</b>.</returns>
    public static bool TypeExists(Guid id)
    {
      return SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes.Contains(id);
    }

    ///<summary>
    /// Gets the name of ObjectType with the specified ID.
    /// </summary>
    /// <param name="id">The id of the ObjectType to get the name.</param>
    /// <returns>The name of the ObjectType.</returns>
    /// <exception cref="SPSDataEngineException">If the ID not exists in current schema.</exception>
    public static string TypeGetNameFromID(Guid id)
    {
      // Existence is checked before the indexer so that an unknown id raises the engine's own
      // error.
      if (!SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes.Contains(id))
      {
          throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "TypeWithIDNotExists", id);
      }
      ObjectType oType = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes[id];
      return oType.Name;
    }
    ///<summary>
    /// Gets the name of the base class of the type with the specified ID.
    /// </summary>
    /// <param name="id">The id of the ObjectType which base class name to get.</param>
    /// <returns>The name of the base class of the ObjectType.</returns>
    /// <exception cref="SPSDataEngineException">If the ID not exists in current schema.</exception>
    public static string TypeGetBaseClassNameFromID(Guid id)
    {
      if (!SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes.Contains(id))
      {
        throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "TypeWithIDNotExists", id);
      }
      ObjectType oType = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes[id];
      // The base class is the type's SchemaObjectClass. The same class is returned by
      // TypeGetClassIDFromID as an id.
      return oType.SchemaObjectClass.Name;
    }
    ///<summary>
    /// Gets the ID of the ObjectType with the specified name.
    /// </summary>
    /// <param name="name">The name of the ObjectType which id to get.</param>
    /// <returns>The id of the ObjectType with specified name.</returns>
    /// <exception cref="SPSDataEngineException">If the specified name not exists in current schema.</exception>
    public static Guid TypeGetIDFromName(string name)
    {
      if (name == null) throw new ArgumentNullException("name");
      // The name is checked before the indexer, giving a consistent "TypeWithNameNotExists" error.
      if (!SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes.Contains(name))
        throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "TypeWithNameNotExists", name);
      ObjectType oType = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes[name];
      return oType.ID;
    }
    ///<summary>
    /// Gets the name of the base class of the ObjectType with the specified name.
    /// </summary>
    /// <param name="name">The name of the ObjectType which base class name to get.</param>
    /// <returns>The name of the base class of the ObjectType.</returns>
    /// <exception cref="SPSDataEngineException">If the specified name not exists in current schema.</exception>
    public static string TypeGetBaseClassNameFromName(string name)
    {
      if (name == null) throw new ArgumentNullException("name");
      if (!SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes.Contains(name))
        throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "TypeWithNameNotExists", name);
      ObjectType oType = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes[name];
      return oType.SchemaObjectClass.Name;
    }

    ///<summary>
    /// Gets the ID of the base class of the ObjectType with the specified ID.
    /// </summary>
    /// <param name="id">The ID of the ObjectType which base class ID to get.</param>
    /// <returns>The ID of the base class of the ObjectType.</returns>
    /// <exception cref="SPSDataEngineException">If the ID not exists in current schema.</exception>
    public static Guid TypeGetClassIDFromID(Guid id)
    {
      if (!SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes.Contains(id))
      {
        throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "TypeWithIDNotExists", id);
      }
      ObjectType oType = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes[id];
      return oType.SchemaObjectClass.ID;
    }
    ///<summary>
    /// Gets a value whether the object type with the specified ID is sinple ci.
    /// </summary>
    /// <param name="id">The ID of the ObjectType which simple ci value to get.</param>
    /// <returns><b>true</b> if the object type is a simple ci. Else <b>false</b>.</returns>
    /// <exception cref="SPSDataEngineException">If the ID not exists in current schema.</exception>
    public static bool TypeIsSimpleCi(Guid id)
    {
      if (!SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes.Contains(id))
      {
        throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "TypeWithIDNotExists", id);
      }
      ObjectType oType = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes[id];
      return oType.IsSimpleCi;
    }
    ///<summary>
    /// Gets a value whether the object type with the specified name is sinple ci.
    /// </summary>
    /// <param name="name">The name of the ObjectType which simple ci value to get.</param>
    /// <returns><b>true</b> if the object type is a simple ci. Else <b>false</b>.</returns>
    /// <exception cref="SPSDataEngineException">If the name not exists in current schema.</exception>
    public static bool TypeIsSimpleCi(string name)
    {
      if (name == null) throw new ArgumentNullException("name");
      if (!SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes.Contains(name))
        throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "TypeWithNameNotExists", name);
      ObjectType oType = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes[name];
      return oType.IsSimpleCi;
    }

    ///<summary>
    /// Gets the ID of the object type of the class with the specified ID.
    /// </summary>
    /// <param name="id">The ID of the class which object type ID to get.</param>
    /// <returns>The ID of the object type of the class.</returns>
    /// <exception cref="SPSDataEngineException">If the ID not exists in current schema or the specified class is not a type class</exception>
    public static Guid TypeGetIDFromClassID(Guid id)
    {
      if (!SPSDataEngine.Instance().GetSchemaManagerForActualContext().ContainsClass(id))
      {
        throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "ClassWithIDNotExists", id);
      }
      ObjectClass oClass = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(id);

      // Only classes with a DefinedObjectType are type classes. Any other existing class raises
      // "ClassIsNoTypeClass", which differs from the "not exists" error.
      if (oClass.DefinedObjectType == null)
        throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "ClassIsNoTypeClass", id);

      return oClass.DefinedObjectType.ID;
    }
    ///<summary>
    /// Gets the ID of the class of the ObjectType with the specified name.
    /// </summary>
    /// <param name="name">The name of the ObjectType which class ID to get.</param>
    /// <returns>The ID of the class of the ObjectType.</returns>
    /// <exception cref="SPSDataEngineException">If the specified ObjectType not exists in current schema.</exception>
    public static Guid TypeGetClassIDFromName(string name)
    {
      if (name == null) throw new ArgumentNullException("name");
      if (!SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes.Contains(name))
        throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "TypeWithNameNotExists", name);
      ObjectType ci = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes[name];
      // This returns the base class id of the type, the same as TypeGetClassIDFromID does for an
      // id.
      return ci.SchemaObjectClass.ID;
    }

    ///<summary>
    /// Gets all classes of the specified ObjectType.
    /// </summary>
    /// <param name="name">The name of the ObjectType which classes to get.</param>
    /// <returns>An Guid[] which includes all class id of the ObjectType.</returns>
    /// <exception cref="SPSDataEngineException">If the specified ObjectType not exists in current schema.</exception>
    public static Guid[] TypeGetClasses(string name)
    {
      if (name == null) throw new ArgumentNullException("name");
      if (!SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes.Contains(name))
        throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "TypeWithNameNotExists", name);
      ObjectType oType = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes[name];
      // All class ids assigned to the type are returned, mandatory or not.
      return oType.GetClasses();
    }
    ///<summary>
    /// Gets all classes of the specified ObjectType.
    /// </summary>
    /// <param name="id">The ID of the ObjectType which classes to get.</param>
    /// <returns>An Guid[] which includes all class id of the ObjectType.</returns>
    /// <exception cref="SPSDataEngineException">If the specified ObjectType not exists in current schema.</exception>
    public static Guid[] TypeGetClasses(Guid id)
    {
      if (!SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes.Contains(id))
      {
        throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "TypeWithIDNotExists", id);
      }
      ObjectType oType = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes[id];
      return oType.GetClasses();
    }
    ///<summary>
    /// Gets all mandatory classes of the specified ObjectType.
    /// </summary>
    /// <param name="name">The name of the ObjectType which mandatory classes to get.</param>
    /// <returns>An Guid[] which includes all mandatory class id of the ObjectType.</returns>
    /// <exception cref="SPSDataEngineException">If the specified ObjectType not exists in current schema.</exception>
    public static Guid[] TypeGetMandatoryClasses(string name)
    {
      if (name == null) throw new ArgumentNullException("name");
      if (!SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes.Contains(name))
        throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "TypeWithNameNotExists", name);
      ObjectType oType = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes[name];
      // Passing true limits the result to mandatory classes. The overload without an argument
      // returns all classes of the type.
      return oType.GetClasses(true);
    }
    ///<summary>
    /// Gets all mandatory classes of the specified ObjectType.
    /// </summary>
    /// <param name="id">The ID of the ObjectType which mandatory classes to get.</param>
    /// <returns>An Guid[] which includes all mandatory class id of the ObjectType.</returns>
    /// <exception cref="SPSDataEngineException">If the specified ObjectType not exists in current schema.</exception>
    public static Guid[] TypeGetMandatoryClasses(Guid id)
    {
      if (!SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes.Contains(id))
      {
        throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "TypeWithIDNotExists", id);
      }
      ObjectType oType = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes[id];
      // GetClasses(true) returns only the mandatory class ids.
      return oType.GetClasses(true);
    }

    ///<summary>
    /// Gets the meta information of specified ObjectType with the specified ID.
    /// </summary>
    /// <param name="id">The id of the ObjectType to get the meta inforamtion.</param>
    /// <param name="metaInfoName">The name of the meta information value to get.</param>
    /// <returns>The meta information value or <b>null</b> if no meta information value exists with the specified name.</returns>
    public static string TypeGetMetaInfo(Guid id, string metaInfoName)
    {
      if (metaInfoName == null) throw new ArgumentNullException("metaInfoName");
      if (SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes.Contains(id))
      {
        ObjectType oType = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes[id];
        // The type is found by id, then the key is checked before the indexer, so unknown entries
        // return null.
        if (oType != null && oType.MetaInfo.ContainsKey(metaInfoName))
          return oType.MetaInfo[metaInfoName].Value;
      }
      return null;
    }

    ///<summary>
    /// Gets the meta information of specified ObjectType with the specified name.
    /// </summary>
    /// <param name="name">The name of the ObjectType to get the meta inforamtion.</param>
    /// <param name="metaInfoName">The name of the meta information value to get.</param>
    /// <returns>The meta information value or <b>null</b> if no meta information value exists with the specified name.</returns>
    public static string TypeGetMetaInfo(string name, string metaInfoName)
    {
      if (name == null) throw new ArgumentNullException("name");
      if (metaInfoName == null) throw new ArgumentNullException("metaInfoName");
      if (SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes.Contains(name))
      {
        ObjectType oType = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes[name];
        // Unknown type names and unknown keys both give null. Only null arguments throw.
        if (oType != null && oType.MetaInfo.ContainsKey(metaInfoName))
          return oType.MetaInfo[metaInfoName].Value;
      }
      return null;
    }

    ///<summary>
    /// Gets the localized description of a specific language for the specified type.
    /// </summary>
    /// <param name="typeName">The name of the type which description to get.</param>
    /// <param name="key">A CultureInfo instance which represent the language of the description to get.</param>
    /// <returns>The description of the specified type or an empty String if there are no description set.</returns>
    public static string TypeGetDescription(string typeName, CultureInfo key)
    {
      if (typeName == null) throw new ArgumentNullException("typeName");
      if (key == null) throw new ArgumentNullException("key");

      if (!SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes.Contains(typeName))
        throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "TypeWithNameNotExists", typeName);
      ObjectType oType = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes[typeName];
      // The type's existence is checked by name first, so the id overload's own check always
      // passes.
      return TypeGetDescription(oType.ID, key);
    }

    ///<summary>
    /// Gets the localized description of the current language for the specified type.
    /// </summary>
    /// <param name="typeName">The name of the type which description to get.</param>
    /// <returns>The description of the specified type or an empty String if there are no description set.</returns>
    public static string TypeGetDescription(string typeName)
    {
      if (typeName == null) throw new ArgumentNullException("typeName");

      if (!SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes.Contains(typeName))
        throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "TypeWithNameNotExists", typeName);
      ObjectType oType = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes[typeName];
      return TypeGetDescription(oType.ID);
    }

    ///<summary>
    /// Gets the localized description of a specific language for the specified type.
    /// </summary>
    /// <param name="id">The ID of the type which description to get.</param>
    /// <param name="key">A CultureInfo instance that represents the language of the description to get.</param>
    /// <returns>The description of the specified type or an empty String if there are no description set.</returns>
    public static string TypeGetDescription(Guid id, CultureInfo key)
    {
      if (key == null) throw new ArgumentNullException("key");
      if (!SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes.Contains(id))
      {
        throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "TypeWithIDNotExists", id);
      }
      ObjectType oType = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes[id];
      return oType.Description;
    }
    ///<summary>
    /// Gets the localized description of the current language for the specified type.
    /// </summary>
    /// <param name="id">The ID of the type which description to get.</param>
    /// <returns>The description of the specified type or an empty String if there are no description set.</returns>
    public static string TypeGetDescription(Guid id)
    {
      if (!SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes.Contains(id))
      {
        throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "TypeWithIDNotExists", id);
      }
      ObjectType oType = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes[id];
      return oType.Description;
    }

    ///<summary>
    /// Gets the localized name of a specific language for the specified type.
    /// </summary>
    /// <param name="id">The ID of the type which localized name to get.</param>
    /// <param name="key">A CultureInfo instance which represent the language of the localized type name to get.</param>
    /// <returns>The localized name of the specified type or an empty String if the localized name could not localized for the specified language.</returns>
    public static string TypeGetCultureInfo(Guid id, CultureInfo key)
    {
      if (key == null) throw new ArgumentNullException("key");
      if (!SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes.Contains(id))
      {
        throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "TypeWithIDNotExists", id);
      }
      ObjectType oType = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes[id];
      // The lookup is by the mapped storage LCID, not by key.LCID directly.
      return oType.GetDisplayName(SPSDataEngine.Instance().GetLcidUsedToStore(key.LCID));
    }
    ///<summary>
    /// Gets the localized name of a specific language for the specified type.
    /// </summary>
    /// <param name="id">The ID of the type which localized name to get.</param>
    /// <returns>The localized name of the specified type or an empty String if the localized name could not localized for the current language.</returns>
    public static string TypeGetCultureInfo(Guid id)
    {
      if (!SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes.Contains(id))
      {
        throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "TypeWithIDNotExists", id);
      }
      ObjectType oType = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes[id];
      return oType.CurrentCultureDisplayName;
    }

    ///<summary>
    /// Gets the localized name of a specific language for the specified type.
    /// </summary>
    /// <param name="name">The name of the type which localized name to get.</param>
    /// <param name="key">A CultureInfo instance which represents the language of the localized type name to get.</param>
    /// <returns>The localized name of the specified type or an empty String if the localized name could not localized for the specified language.</returns>
    public static string TypeGetCultureInfo(string name, CultureInfo key)
    {
      if (name == null) throw new ArgumentNullException("name");
      if (key == null) throw new ArgumentNullException("key");

      if (!SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes.Contains(name))
        throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "TypeWithNameNotExists", name);
      ObjectType oType = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes[name];
      // This resolves the type by name and maps the LCID itself, instead of delegating to the id
      // overload.
      return oType.GetDisplayName(SPSDataEngine.Instance().GetLcidUsedToStore(key.LCID));
    }

    ///<summary>
    /// Gets the localized name of a specific language for the specified type.
    /// </summary>
    /// <param name="typeName">The name of the type which localized name to get.</param>
    /// <returns>The localized name of the specified type or an empty String if the localized name could not localized for the specified language.</returns>
    public static string TypeGetCultureInfo(string typeName)
    {
      if (typeName == null) throw new ArgumentNullException("typeName");

      if (!SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes.Contains(typeName))
        throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "TypeWithNameNotExists", typeName);
      ObjectType oType = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectTypes[typeName];
      // This delegates to the current-culture id overload. The type is already known to exist, so
      // that call's existence check cannot fail here.
      return TypeGetCultureInfo(oType.ID);
    }
    #endregion

    #region Relation
    /// <summary>
    /// Gets value whether the relation with specified name exists or not.
    /// </summary>
    /// <param name="name">The relation name.</param>
    /// <returns><b>True</b> if the relation exists, else <b>false</b>.</returns>
    public static bool RelationExists(string name)
    {
      if (name == null) throw new ArgumentNullException("name");
      // Only a null name throws. Any other unknown name gives false.
      return SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectRelations.Contains(name);
    }
    /// <summary>
    /// Gets value whether the relation with specified id exists or not.
    /// </summary>
    /// <param name="id">The relation id.</param>
    /// <returns><b>True</b> if the relation exists, else <b>false</b>.</returns>
    public static bool RelationExists(Guid id)
    {
      return SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectRelations.Contains(id);
    }

    ///<summary>
    /// Gets the name of the relation with the specified ID.
    /// </summary>
    /// <param name="id">The ID of the relation to get the name.</param>
    /// <returns>The name of the relation</returns>
    /// <exception cref="SPSDataEngineException">If the ID not exists in current schema.</exception>
    public static string RelationGetNameFromID(Guid id)
    {
      // An unknown id raises "RelationWithIDNotExists" before the indexer is used.
      if (!SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectRelations.Contains(id))
      {
        throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "RelationWithIDNotExists", id);
      }
      ObjectRelation oRelation = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectRelations[id];
      return oRelation.Name;
    }
    ///<summary>
    /// Gets the ID of the relation with the specficied name.
    /// </summary>
    /// <param name="name">The name of the relation which id to get.</param>
    /// <returns>The ID of the specified relation.</returns>
    /// <exception cref="SPSDataEngineException">If the specified name not exists in current schema.</exception>
    public static Guid RelationGetIDFromName(string name)
    {
      if (name == null) throw new ArgumentNullException("name");
      // The name is checked first so the error reports the missing relation name.
      if (!SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectRelations.Contains(name))
        throw new SPSDataEngineException(typeof(SPSDataEngineSchemaReader), "RelationWithNameNotExists", name);
      ObjectRelation oRelation = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectRelations[name];
      return oRelation.ID;
    }
    ///<summary>
    /// Gets the meta information value of the relation with the specified id.
    /// </summary>
    /// <param name="id">The id of the relation which meta information value to get.</param>
    /// <param name="metaInfoName">The name of the meta information value to get.</param>
    /// <returns>The meta information value or <b>null</b> if no meta information with the specified name exists or the relation not exists.</returns>
    public static string RelationGetMetaInfo(Guid id, string metaInfoName)
    {
      if (metaInfoName == null) throw new ArgumentNullException("metaInfoName");
      if (SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectRelations.Contains(id))
      {
        ObjectRelation oRelation = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectRelations[id];
        // A null result covers both a missing relation and a missing meta info key.
        if (oRelation != null && oRelation.MetaInfo.ContainsKey(metaInfoName))
          return oRelation.MetaInfo[metaInfoName].Value;
      }
      return null;
    }
    ///<summary>
    /// Gets the meta information value of the relation with the specified name.
    /// </summary>
    /// <param name="name">The name of the relation which meta information value to get.</param>
    /// <param name="metaInfoName">The name of the meta information value to get.</param>
    /// <returns>The meta information value or <b>null</b> if no meta information with the specified name exists or the relation not exists.</returns>
    public static string RelationGetMetaInfo(string name, string metaInfoName)
    {
      if (name == null) throw new ArgumentNullException("name");
      if (metaInfoName == null) throw new ArgumentNullException("metaInfoName");
      if (SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectRelations.Contains(name))
      {
        ObjectRelation oRelation = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectRelations[name];
        // The existence check precedes the indexer, so an unknown relation name never reaches it.
        if (oRelation != null && oRelation.MetaInfo.ContainsKey(metaInfoName))
          return oRelation.MetaInfo[metaInfoName].Value;
      }
      return null;
    }

    ///<summary>
    /// Gets the ID of the NMClass of the relation with the specified ID if the relation is a NM Relation.
    /// </summary>
    /// <param name="id">The ID of the relation which NMClass ID to get.</param>
    /// <returns>The ID of the NMClass of the relation or <see cref="Guid.Empty"/> if the relation not exists or is not a NM relation.</returns>
    public static Guid RelationGetNMClassID(Guid id)
    {
      if (SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectRelations.Contains(id))
      {
        ObjectRelation oRelation = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectRelations[id];
        // Guid.Empty is the only "no NM class" signal. It covers a missing relation and a relation
        // that is not many-to-many alike, so this method never throws for an unknown id.
        if (oRelation != null && oRelation.RelationClass == ObjectRelationType.ManyToMany)
          return oRelation.LeftNMAttribute.BelongsToSchemaObjectClass.ID;
      }
      return Guid.Empty;
    }
    ///<summary>
    /// Gets the ID of the NMClass of the relation with the specified name if the relation is a NM Relation.
    /// </summary>
    /// <param name="name">The name of the relation which NMClass ID to get.</param>
    /// <returns>The ID of the NMClass of the relation or <see cref="Guid.Empty"/> if the relation not exists or is not a NM relation.</returns>
    public static Guid RelationGetNMClassID(string name)
    {
      if (name == null) throw new ArgumentNullException("name");
      if (SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectRelations.Contains(name))
      {
        ObjectRelation oRelation = SPSDataEngine.Instance().GetSchemaManagerForActualContext().ObjectRelations[name];
        // Same as the id overload: a missing relation and a non many-to-many relation both give
        // Guid.Empty. Only a null name throws.
        if (oRelation != null && oRelation.RelationClass == ObjectRelationType.ManyToMany)
          return oRelation.LeftNMAttribute.BelongsToSchemaObjectClass.ID;
      }
      return Guid.Empty;
    }

    #endregion
  }
}

/*
 * Gives callers one static entry point to load, create, save and delete schema-driven objects and
 * fragments, to run filtered fragment queries and to attach related fragments to a loaded object.
 * Each public call hands off to a request type (ObjectRequest, FragmentRequest,
 * FragmentRequestBase or FragmentRequestRelated) and loads it. Loads that find no rows return
 * null. Query overloads fill in defaults and narrow to one overload per group, turning a where
 * string or a like pattern into a BaseExpression tree first. The internal helpers wire ADO.NET
 * DataRelations between the tables of an object's DataSet, and GetDataSetError collects row errors
 * into one text.
 */
using System;
using System.Data;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Query;
using System.Collections.Generic;
using ObjectRelationType = talnerex.SPS.DataLayer.Schema.ObjectRelationType;

namespace talnerex.SPS.DataLayer
{
	public class ObjectBroker
	{
        /// <summary>
        /// Internal, so callers from other assemblies never create an instance and use only the
        /// static members.
        /// </summary>
        internal ObjectBroker()
		{
		}

		#region Object
		/// <summary>
		/// Get a new SPSObject, all columns are loaded
		/// </summary>
		/// <param name="schemaTypeGuid"></param>
		/// <param name="objectGuid"></param>
		/// <returns></returns>
		public static SPSObject GetObject(Guid schemaTypeGuid, Guid objectGuid)
		{
            SPSObject spsObject = null;
            spsObject = ObjectRequest.GetSPSObject(schemaTypeGuid, objectGuid);

            // An object counts as not found when its type class table came back with no rows, and
            // null is returned instead of the empty object.
            if (spsObject.TypeClassTable.Rows.Count == 0)
                return null;
            else
                return spsObject;
		}

		/// <summary>
		/// Get a new SPSObject for a specific request, to set other property than standard behavior
		/// </summary>
		/// 
		/// <param name="objectRequest">the request object</param>
		/// <returns></returns>
		public static SPSObject GetObject(ObjectRequest objectRequest)
		{
			// Load must run before SpsObject is read, because the object's DataSet is only filled
			// by this call.
			objectRequest.Load();
			SPSObject spsObject = objectRequest.SpsObject;  
			// The row check uses the table named by the request's TypeClassName, so a request that
			// selects other columns is still judged by the type's own table.
			if ( spsObject.ObjectDataSet.Tables[objectRequest.TypeClassName].Rows.Count == 0)
				return null;
            else
                return spsObject;

		}

		/// <summary>
		/// Create new SPSObject
		/// </summary>
		/// <param name="schemaTypeGuid"></param>
		/// <param name="newObjectGuid">the new id</param>
		/// <returns></returns>
		public static SPSObject CreateObject (Guid schemaTypeGuid, Guid newObjectGuid)
		{
			return ObjectRequest.CreateObject(schemaTypeGuid, newObjectGuid);
		}



		/// <summary>
		/// Update SPSObject to database
		/// </summary>
		/// <param name="schemaTypeGuid"></param>
		/// <param name="spsObject">the instance to update</param>
		public static void UpdateObject (Guid schemaTypeGuid, SPSObject spsObject)
		{
            // The schema manager comes from the object's own SchemaContext, not the current one,
            // so the type lookup matches the schema the object was loaded with.
            SchemaManager schemaManager = SPSDataEngine.Instance().GetSchemaManagerForContext(spsObject.SchemaContext);
            // When the schema does not know schemaTypeGuid, nothing is checked or saved and the
            // method simply returns.
            if (schemaManager.ObjectTypes.Contains(schemaTypeGuid))
            {
                ObjectType objectType = schemaManager.ObjectTypes[schemaTypeGuid];
                // The type's table must already be in the object's DataSet, since the update
                // writes from those tables.
                if (!spsObject.ObjectDataSet.Tables.Contains(objectType.Name))
                {
                    // extern added new object which is not in the cache
                    throw new SPSDataEngineException(typeof(ObjectBroker), "TypeNotInDataSet");
                }
                // Saving is done by the single-argument overload, which just calls
                // spsObject.Update.
                ObjectBroker.UpdateObject(spsObject);
            }
		}


		/// <summary>
		/// Update SPSObject to database
		/// </summary>
		/// <param name="spsObject">the instance to update</param>
		public static void UpdateObject (SPSObject spsObject)
		{
			spsObject.Update();
		}
		/// <summary>
		/// Delete SPSObject from database
		/// </summary>
		/// <param name="spsObject"></param>
		public static void DeleteObject (SPSObject spsObject)
		{
			spsObject.Delete();
		}
		#endregion

        #region Fragment
		/// <summary>
		/// Get a fragment
		/// </summary>
		/// <param name="schemaClassGuid"></param>
		/// <param name="fragmentGuid"></param>
		/// <returns></returns>
		public static SPSFragment GetFragment(Guid schemaClassGuid,Guid fragmentGuid)
		{
			// Passes null for additionalColumns, so only the columns chosen by
			// ColumnSelectOption.All and List are loaded.
			return ObjectBroker.GetFragment(schemaClassGuid, fragmentGuid, null);}

		public static SPSFragment GetFragment(Guid schemaClassGuid,Guid fragmentGuid, string additionalColumns)
		{
			FragmentRequest fragmentRequest = new FragmentRequest(schemaClassGuid,fragmentGuid,
				(ColumnSelectOption.All | ColumnSelectOption.List),additionalColumns);
			fragmentRequest.Load();
            // As with objects, an empty fragment table after Load means the fragment does not
            // exist and null is returned.
            if (fragmentRequest.SpsFragment.FragmentTable.Rows.Count == 0)
                return null;
            else
                return fragmentRequest.SpsFragment;
		}

		/// <summary>
		/// Create new SPSFragment
		/// </summary>
		/// <param name="schemaClassID"></param>
		/// <param name="fragmentID">the new id</param>
		/// <returns></returns>
		public static SPSFragment CreateFragment (Guid schemaClassID, Guid fragmentID)
		{
			return FragmentRequest.CreateFragment(schemaClassID, fragmentID);}

		/// <summary>
		/// Create new fragment
        /// </summary>
        public static SPSFragment CreateFragment (string schemaClassName, Guid fragmentID)
		{
			// The name is turned into a class guid first, and the guid overload then creates the
			// fragment.
			Guid schemaClassGuid = SPSDataEngineSchemaReader.ClassGetIDFromName(schemaClassName);
			return ObjectBroker.CreateFragment(schemaClassGuid, fragmentID);}

		/// <summary>
		/// Update SPSFragment
		/// </summary>
		/// <param name="schemaClassGuid"></param>
		/// <param name="spsFragment">spsFragment to update</param>
		public static void UpdateFragment (Guid schemaClassGuid, SPSFragment spsFragment)
		{
			// The fragment saves itself and knows its own class; schemaClassGuid is not read here.
			spsFragment.Update();
		}
		/// <summary>
		/// Delete SPSFragment
		/// </summary>
		/// <param name="spsFragment">spsFragment to delete</param>
		public static void DeleteFragment(SPSFragment spsFragment)
		{
			spsFragment.Delete();
		}


		/// <summary>
		/// Returns a new row for a fragment class inside an object's DataSet, already linked to the
		/// object and given its own ID.
		/// </summary>
		public static DataRow CreateFragment(SPSObject spsObject, string className)
		{
            SchemaManager schemaManager = SPSDataEngine.Instance().GetSchemaManagerForContext(spsObject.SchemaContext);
            // The object's TypeID must be a known object type, since that type names the column
            // that points back to the owning object.
            if (!schemaManager.ObjectTypes.Contains(spsObject.TypeID))
            {
                throw new SPSDataEngineException(typeof(ObjectBroker), "ObjectTypeNotfound");
            }
			ObjectType objectType = schemaManager.ObjectTypes[spsObject.TypeID];

            // NewRow only builds a row with the table's schema; the row stays detached until the
            // caller adds it to the table's Rows.
            DataRow newRow = spsObject.ObjectDataSet.Tables[className].NewRow();
            // The link column name depends on the class, so it comes from the object type; for
            // example, for class "Address" it is whatever GetUsedInTypeColumnName("Address")
            // returns, and it is set to the object's ID.
            newRow[objectType.GetUsedInTypeColumnName(className)] = spsObject.ID;
            // The new fragment gets its ID from SequentialGuid.NewSqlGuid.
            newRow["ID"] = SequentialGuid.NewSqlGuid();

			return newRow;
        }



		/// <summary>
		/// Resolves classID to a class name in the object's schema context and delegates to the
		/// name overload; an unknown id throws ClassIDNotFound.
		/// </summary>
		public static DataRow CreateFragment(SPSObject spsObject, Guid classID)
		{
			SchemaManager schemaManager = SPSDataEngine.Instance().GetSchemaManagerForContext(spsObject.SchemaContext);
			if (!schemaManager.ContainsClass(classID))
			{
				throw new SPSDataEngineException(typeof(ObjectBroker), "ClassIDNotFound", classID);
			}
			string className = schemaManager.GetClass(classID).Name;
			return ObjectBroker.CreateFragment(spsObject, className);
		}

        /// <summary>
        /// Shortcut with no additional columns, count and start of 0 and null orderBy.
        /// </summary>
        public static SPSFragmentList GetStandardQueryFragmentList(Guid schemaClassGuid, string likeClause)
        {
            return ObjectBroker.GetStandardQueryFragmentList(schemaClassGuid, likeClause, null, 0, 0, null);
        }

        public static SPSFragmentList GetStandardQueryFragmentList(Guid schemaClassGuid, string likeClause, string additionalColumns)
		{
            return ObjectBroker.GetStandardQueryFragmentList(schemaClassGuid, likeClause, additionalColumns, 0, 0, null);
		}

        public static SPSFragmentList GetStandardQueryFragmentList(Guid schemaClassGuid, string likeClause, int count, int start, params string[] orderBy)
		{
            return ObjectBroker.GetStandardQueryFragmentList(schemaClassGuid, likeClause, null, count, start, orderBy);
		}

        /// <summary>
        /// Searches one class for a text pattern across all its string attributes and returns a
        /// fragment list, paged and sorted by the same rules as GetQueryFragmentList.
        /// </summary>
        public static SPSFragmentList GetStandardQueryFragmentList(Guid schemaClassGuid, string likeClause, string additionalColumns, int count, int start, params string[] orderBy)
		{
			// A null pattern is rejected at once, unlike the relation search below, which treats
			// null as empty.
			if (likeClause == null) {throw new System.ArgumentNullException("likeClause");}
			// Uses the schema manager of the current context, because no object is given to take a
			// context from.
			SchemaManager schemaManager = SPSDataEngine.Instance().GetSchemaManagerForActualContext();
			if (!schemaManager.ContainsClass(schemaClassGuid))
			{
				throw new SPSDataEngineException(typeof(ObjectBroker), "ClassIDNotFound", schemaClassGuid);
			}
			ObjectClass objectClass = schemaManager.GetClass(schemaClassGuid);

			bool first = true;
			BaseExpression whereExpression = null;
			// The pattern is put in single quotes with each inner quote doubled, so O'Brien
			// becomes 'O''Brien'. No wildcards are added, so the caller's pattern must hold any %
			// itself.
			string literalString = string.Format("'{0}'", likeClause.Replace("'", "''"));
			foreach (ObjectAttribute objectAttribute in objectClass.AttributeTable)
			{
				// Only StringType and StringTypeShort attributes are searched; all others are
				// skipped.
				if (objectAttribute.AttributeValueType != Schema.AttributeType.StringType &&
					objectAttribute.AttributeValueType != Schema.AttributeType.StringTypeShort)
				{
					continue;
				}
				BinaryOperatorExpression binaryExpression = new BinaryOperatorExpression(OperatorType.Logical, BinaryOperatorSubType.Like);
				AttributeExpression leftExpression = AttributeExpression.BuildFromSchemaObjectAttribute(objectAttribute);
				// InternalDoLanguageResolve is set on each attribute expression, so the language
				// resolve applies to every searched column.
				leftExpression.InternalDoLanguageResolve = true;
				binaryExpression.LeftExpression = leftExpression;
				binaryExpression.RightExpression = new LiteralExpression(literalString, Query.AttributeType.StringType);
				// The first match becomes the whole filter; each later one is ORed onto what
				// exists, building a left-leaning tree: for attributes A, B, C the result is ((A
				// LIKE p) OR (B LIKE p)) OR (C LIKE p).
				if (first)
				{
					whereExpression = binaryExpression;
					first = false;
				}
				else
				{
					BinaryOperatorExpression beSave = new BinaryOperatorExpression(OperatorType.LogicalOr, BinaryOperatorSubType.Or);
					beSave.LeftExpression = whereExpression;
					beSave.RightExpression = binaryExpression;
					whereExpression = beSave;
				}
			}

			// If the class has no string attributes, whereExpression is still null when it is
			// handed on.
			return ObjectBroker.GetQueryFragmentList(schemaClassGuid, whereExpression, additionalColumns, count, start, orderBy);
		}

        /// <summary>
        /// Parses a where string and runs the query with count and start of 0 and no orderBy; a
        /// null or empty string gives a null expression.
        /// </summary>
        public static SPSFragmentList GetQueryFragmentList(Guid schemaClassGuid, string whereClause, string additionalColumns)
		{
			BaseExpression whereExpression = null;

			// analyze where clause and parsing it for input value before 
			if (!string.IsNullOrEmpty(whereClause))
			{
				WhereExpressionParser parser = new WhereExpressionParser();
				whereExpression = parser.Parse(whereClause);
			}
			return ObjectBroker.GetQueryFragmentList(schemaClassGuid, whereExpression, additionalColumns, 0, 0);
		}

		/// <summary>
		/// Add an ORDER BY-Clause to the generated fragment. The where clause is optional (could be an empty string). The resolve remains in every case.
		/// </summary>
		/// <param name="schemaClassGuid">Guid of schema class.</param>
		/// <param name="whereClause">String with where condition.</param>
		/// <param name="additionalColumns">Collection of inputted additional columns for select statement.</param>
		/// <param name="count"></param>
		/// <param name="start"></param>
        public static SPSFragmentList GetQueryFragmentList(Guid schemaClassGuid, string whereClause, string additionalColumns,
                                                       int count, int start, params string[] orderBy)
        {
            BaseExpression whereExpression = null;

            // analyze where clause and parsing it for input value before
            if (!string.IsNullOrEmpty(whereClause))
            {
                WhereExpressionParser parser = new WhereExpressionParser();
                whereExpression = parser.Parse(whereClause);
            }
            return ObjectBroker.GetQueryFragmentList(schemaClassGuid, whereExpression, additionalColumns, count, start, orderBy);
        }
        public static SPSFragmentList GetQueryFragmentList(Guid schemaClassGuid, BaseExpression whereExpression,
                                                        string additionalColumns,
                                                        int count, int start, params string[] orderBy)
        {
            // Every query here selects All and List columns plus any additionalColumns.
            FragmentRequestBase fragmentRequest = new FragmentRequestBase(schemaClassGuid,
                                            (ColumnSelectOption.All | ColumnSelectOption.List), additionalColumns);

            // Two extensions are added: one counting the rows and one applying count, start and
            // orderBy.
            fragmentRequest.AddExtension(new FragmentRequestExtensionCount());
            fragmentRequest.AddExtension(new FragmentRequestExtensionOrdered(count, start, orderBy));
            fragmentRequest.WhereExpression = whereExpression;

            var fragmentList = new SPSFragmentList();
            // The request must write into the list's BaseDataSet before Load, otherwise the
            // returned list would stay empty.
            fragmentRequest.DataSet = fragmentList.BaseDataSet;
            fragmentRequest.Load();
            return fragmentList;
        }
		#endregion


        #region Relationship
        /// <summary>
        /// Add all fragment objects to SPSObject
        /// </summary>
		/// <param name="spsObject">SPS object instance</param>
		/// <param name="classGuid">left class guid</param>
		/// <param name="relationAttributeName">left attribute name</param>
		/// <param name="onlyProxy">if true, only proxy are loaded</param>
		public static void AddRelatedClassToObject(SPSObject spsObject, Guid classGuid, string relationAttributeName, bool onlyProxy)
		{
			// Passes null additional columns; the next overload then adds an empty where clause
			// and count and start of 0.
			ObjectBroker.AddRelatedClassToObject(spsObject, classGuid, relationAttributeName, onlyProxy, null);
		}

        /// <summary>
        /// Add some additional fragment columns to all fragment objects of SPSObject
        /// </summary>
		/// <param name="spsObject">SPS object instance</param>
		/// <param name="classGuid">left class guid</param>
		/// <param name="relationAttributeName">left attribute name</param>
		/// <param name="onlyProxy">if true, only proxy are loaded</param>
		/// <param name="additionalColumns">additional columns</param>
		public static void AddRelatedClassToObject(SPSObject spsObject, Guid classGuid, string relationAttributeName, bool onlyProxy, string additionalColumns)
		{
            // The empty string is typed as string, so the string where-clause overload is chosen
            // and, being empty, produces no filter.
            ObjectBroker.AddRelatedClassToObjectQuery(spsObject, classGuid, relationAttributeName, onlyProxy, additionalColumns, "", 0, 0);
		}

        public static void AddRelatedClassToObject(SPSObject spsObject, Guid classGuid, string relationAttributeName, bool onlyProxy, int count, int start, params string[] orderBy)
		{
			AddRelatedClassToObject(spsObject, classGuid, relationAttributeName, onlyProxy, null, count, start, orderBy);
		}

        public static void AddRelatedClassToObject(SPSObject spsObject, Guid classGuid, string relationAttributeName, bool onlyProxy, string additionalColumns,
											  int count, int start, params string[] orderBy)
		{
			AddRelatedClassToObjectQuery(spsObject, classGuid, relationAttributeName, onlyProxy, additionalColumns, "", count, start, orderBy);
		}

        /// <summary>
        /// Same text search as GetStandardQueryFragmentList, but over the string attributes of the
        /// class on the other side of a relation, and the matches are loaded into the given object.
        /// </summary>
        public static void AddRelatedClassToObjectStandardQuery(SPSObject spsObject, Guid classGuid, string relationAttributeName, bool onlyProxy, string additionalColumns, string likeClause,
															int count, int start, params string[] orderBy)
		{
			// All checks up to the relation check repeat those of the expression overload of
			// AddRelatedClassToObjectQuery, which runs them again after the filter is built.
			SchemaManager schemaManager = SPSDataEngine.Instance().GetSchemaManagerForContext(spsObject.SchemaContext);

			if (!schemaManager.ContainsClass(classGuid))
			{
				throw new SPSDataEngineException(typeof(ObjectBroker), "ClassIDNotFound", classGuid);
			}

			ObjectClass objectClass = schemaManager.GetClass(classGuid);
			if (objectClass.ClassType == ObjectClassType.PickupValueClass)
			{
				throw new SPSDataEngineException(typeof(ObjectBroker), "PickupAsRelation");
			}

			if (!spsObject.ObjectDataSet.Tables.Contains(objectClass.Name))
			{
				throw new SPSDataEngineException(typeof(ObjectBroker), "LeftClassNotInDataSet", objectClass.Name);
			}
			if (!objectClass.AttributeTable.Contains(relationAttributeName))
			{
				throw new SPSDataEngineException(typeof(ObjectBroker), "LeftClassHasNoAttribute", relationAttributeName);
			}
			ObjectAttribute relationAttribute = objectClass.AttributeTable[relationAttributeName];
			if (!relationAttribute.IsVirtual)
			{
				if (!spsObject.ObjectDataSet.Tables[objectClass.Name].Columns.Contains(relationAttributeName))
				{
					throw new SPSDataEngineException(typeof(ObjectBroker), "", relationAttributeName);
				}
			}

			if (relationAttribute.ImplementedRelation == null)
			{
				throw new SPSDataEngineException(typeof(ObjectBroker), "LeftAttributeNoRelationAttribute", relationAttributeName, objectClass.Name);
			}

			bool first = true;
			BaseExpression whereExpression = null;
			// A null pattern is treated as empty, giving the literal '' instead of throwing.
			string literalString = string.Format("'{0}'", (likeClause ?? string.Empty).Replace("'", "''"));
			// The attributes searched belong to RelationOtherSide, the related class, not to
			// classGuid's class.
			foreach (ObjectAttribute objectAttribute in relationAttribute.RelationOtherSide.AttributeTable)
			{
				if (objectAttribute.AttributeValueType != Schema.AttributeType.StringType &&
					objectAttribute.AttributeValueType != Schema.AttributeType.StringTypeShort)
				{
					continue;
				}
				BinaryOperatorExpression binaryExpression = new BinaryOperatorExpression(OperatorType.Logical, BinaryOperatorSubType.Like);
				AttributeExpression leftExpression = AttributeExpression.BuildFromSchemaObjectAttribute(objectAttribute);
				leftExpression.InternalDoLanguageResolve = true;
				binaryExpression.LeftExpression = leftExpression;
				binaryExpression.RightExpression = new LiteralExpression(literalString, Query.AttributeType.StringType);
				if (first)
				{
					whereExpression = binaryExpression;
					first = false;
				}
				else
				{
					BinaryOperatorExpression beSave = new BinaryOperatorExpression(OperatorType.LogicalOr, BinaryOperatorSubType.Or);
					beSave.LeftExpression = whereExpression;
					beSave.RightExpression = binaryExpression;
					whereExpression = beSave;
				}
			}

		    // whereExpression is typed as BaseExpression here, so this call goes straight to the
		    // expression overload, even when no string attribute was found and it is null.
		    AddRelatedClassToObjectQuery(spsObject, classGuid, relationAttributeName, onlyProxy, additionalColumns, whereExpression, count, start, orderBy);    
		}

		/// <summary>
		/// 
		/// Add all fragment objects to SPSObject. Only fragment with some additional column. It is also possible to execute a where statement. The where statement is not
		/// checked for SQL injection! Wrong where statements may cause an unknown behavior.
		/// </summary>
		/// <param name="spsObject"></param>
		/// <param name="classGuid"></param>
		/// <param name="relationAttributeName"></param>
		/// <param name="onlyProxy"></param>
		/// <param name="additionalColumns"></param>
		/// <param name="whereClause"></param>
		/// <param name="count"></param>
		/// <param name="start"></param>
		/// <param name="orderBy"></param>

        public static void AddRelatedClassToObjectQuery(SPSObject spsObject, Guid classGuid, string relationAttributeName, bool onlyProxy, string additionalColumns, string whereClause,
													 int count, int start, params string[] orderBy)
		{
			BaseExpression whereExpression = null;

			// analyze where clause and parsing it for input value before
			if (!string.IsNullOrEmpty(whereClause))
			{
				// A where string that is not empty is parsed into an expression tree; an empty or
				// null one leaves the filter null.
				WhereExpressionParser parser = new WhereExpressionParser();
				whereExpression = parser.Parse(whereClause);
			}

			AddRelatedClassToObjectQuery(spsObject, classGuid, relationAttributeName, onlyProxy, additionalColumns, whereExpression, count, start, orderBy);
		}


        /// <summary>
        /// Validates the relation, then loads the related fragments into spsObject's DataSet
        /// through the object's FragmentRequestRelated for this class and attribute.
        /// </summary>
        public static void AddRelatedClassToObjectQuery(SPSObject spsObject, Guid classGuid, string relationAttributeName, bool onlyProxy, string additionalColumns, BaseExpression whereExpression,
													 int count, int start, params string[] orderBy)
		{
			SchemaManager schemaManager = SPSDataEngine.Instance().GetSchemaManagerForContext(spsObject.SchemaContext);

			if (!schemaManager.ContainsClass(classGuid))
			{
				throw new SPSDataEngineException(typeof(ObjectBroker), "ClassIDNotFound", classGuid);
			}

			ObjectClass objectClass = schemaManager.GetClass(classGuid);
			// Pickup value classes are refused as the left side of a relation.
			if (objectClass.ClassType == ObjectClassType.PickupValueClass)
			{
				throw new SPSDataEngineException(typeof(ObjectBroker), "PickupAsRelation");
			}

			// The left class table must already be loaded in the object, since related rows are
			// joined to it.
			if (!spsObject.ObjectDataSet.Tables.Contains(objectClass.Name))
			{
				throw new SPSDataEngineException(typeof(ObjectBroker), "LeftClassNotInDataSet", objectClass.Name);
			}
			if (!objectClass.AttributeTable.Contains(relationAttributeName))
			{
				throw new SPSDataEngineException(typeof(ObjectBroker), "LeftClassHasNoAttribute", relationAttributeName);
			}
			ObjectAttribute relationAttribute = objectClass.AttributeTable[relationAttributeName];
			// A virtual relation attribute has no column in the left table, so the column check is
			// only made for attributes that are not virtual.
			if (!relationAttribute.IsVirtual)
			{
				if (!spsObject.ObjectDataSet.Tables[objectClass.Name].Columns.Contains(relationAttributeName))
				{
					throw new SPSDataEngineException(typeof(ObjectBroker), "", relationAttributeName);
				}
			}

			// The attribute must implement a relation; a plain attribute cannot be followed.
			if (relationAttribute.ImplementedRelation == null)
			{
				throw new SPSDataEngineException(typeof(ObjectBroker), "LeftAttributeNoRelationAttribute", relationAttributeName, objectClass.Name);
			}

			// The request object comes from spsObject.Related, keyed by class name and attribute
			// name, so all settings below go onto that shared request.
			FragmentRequestRelated fragmentRequestRelated = spsObject.Related[objectClass.Name, relationAttributeName];
			fragmentRequestRelated.AdditionalColumns = additionalColumns;

			// analyze where clause and parsing it for input value before
			fragmentRequestRelated.WhereExpression = whereExpression;

			fragmentRequestRelated.Count = count;
			fragmentRequestRelated.Start = start;
			fragmentRequestRelated.OrderBy = orderBy;
			fragmentRequestRelated.ColumnSelectOption = (ColumnSelectOption.All | ColumnSelectOption.List);
			// Load runs last, after all filter, paging and column settings are in place.
			fragmentRequestRelated.Load();
		}
        #endregion


        #region Internal relationship stuff
        #region AddRelationToDataset
		/// <summary>
		/// Adds a DataRelation for a one-to-one or one-to-many relation attribute; many-to-many
		/// attributes and attributes without a relation throw.
		/// </summary>
		internal static DataRelation AddRelationToDataset(DataSet dataSet, IAttribute relationAttribute)
		{
			if (relationAttribute.ImplementedRelation == null) throw new SPSDataEngineException(typeof(ObjectBroker), "NoRelationAttribute"); 

			if (relationAttribute.ImplementedRelation.RelationClass == ObjectRelationType.ManyToMany)
			{
				throw new SPSDataEngineException(typeof(ObjectBroker), "NMRelationAttribute");
			}

			string relationName;
			// For a virtual attribute its own class is the parent: class "Order" with virtual
			// attribute "Lines" gives relation "Order.Lines", parent column
			// Order.IDForVirtualRelation, and child column the other side's attribute. A plain
			// attribute flips this: the other side is the parent, and its name and the other
			// attribute's name make up the relation name.
			if (relationAttribute.IsVirtual)
			{
				relationName = relationAttribute.BelongsToSchemaObjectClass.Name + "." + relationAttribute.Name;
                return AddRelationToDataset(dataSet, relationAttribute.ImplementedRelation, relationName, relationAttribute.BelongsToSchemaObjectClass.Name, relationAttribute.IDForVirtualRelation.Name,
						relationAttribute.RelationOtherSide.Name, relationAttribute.RelationAttributeOtherSide.Name);
			}
			else
			{
				relationName = relationAttribute.RelationOtherSide.Name + "." + relationAttribute.RelationAttributeOtherSide.Name;
				return AddRelationToDataset(dataSet, relationAttribute.ImplementedRelation, relationName, relationAttribute.RelationOtherSide.Name, relationAttribute.RelationAttributeOtherSide.IDForVirtualRelation.Name,
						relationAttribute.BelongsToSchemaObjectClass.Name, relationAttribute.Name);
			}
		}

		/// <summary>
		/// Resolves table and column names in the DataSet, replacing any relation that already has
		/// the same name.
		/// </summary>
		private static DataRelation AddRelationToDataset(DataSet dataSet, IRelation objectRelation, string relationName, string parentTableName, string parentColumnName, string childTableName, string childColumnName)
		{
			// An existing relation of this name is removed first, since the DataSet cannot hold
			// two relations of one name. Its child key constraint is then dropped so that the new
			// relation can add its own.
			if (dataSet.Relations.Contains(relationName))
			{
				DataRelation dr = dataSet.Relations[relationName];
				DataTable dataTable = dr.ChildTable;
				Constraint dc = dr.ChildKeyConstraint;
				dataSet.Relations.Remove(dr);
				dataTable.Constraints.Remove(dc);
			}

			DataTable parentTable = dataSet.Tables[parentTableName];
			DataTable childTable = dataSet.Tables[childTableName];
			// Missing tables or columns throw with the names that were asked for, before any
			// relation is built.
			if (parentTable == null) throw new SPSDataEngineException(typeof(ObjectBroker), "TableNotInDataSet", parentTableName);
			if (childTable == null) throw new SPSDataEngineException(typeof(ObjectBroker), "TableNotInDataSet", childTableName);
			DataColumn parentColumn = parentTable.Columns[parentColumnName];
			DataColumn childColumn = childTable.Columns[childColumnName];
			if (parentColumn == null) throw new SPSDataEngineException(typeof(ObjectBroker), "TableNotContainsColumn", parentTableName, parentColumnName);
			if (childColumn == null) throw new SPSDataEngineException(typeof(ObjectBroker), "TableNotContainsColumn", childTableName, childColumnName);

			return AddRelationToDataset(dataSet, objectRelation, relationName, parentColumn, childColumn);
		}

		internal static DataRelation AddRelationToDataset(DataSet dataSet, IRelation objectRelation, string relationName, DataColumn parentColumn, DataColumn childColumn)
		{
			// Built with the default constructor, so adding it to the DataSet also creates the key
			// constraints; Add then fails if existing child values have no matching parent.
			DataRelation dataRelation = new DataRelation(relationName, 
				parentColumn, childColumn);

			// The relation kind is kept as the enum's name in ExtendedProperties under
			// "RelationClass", so code holding only the DataRelation can still tell the kind.
			dataRelation.ExtendedProperties.Add("RelationClass", 
				objectRelation.RelationClass.ToString());			
			dataSet.Relations.Add(dataRelation);			
			return dataRelation;
		}
		#endregion
      


        /// <summary>
        /// Returns one line per failing row, such as "Table: Address has rowError: &lt;message&gt;"
        /// followed by a newline, or null when the DataSet has no errors.
        /// </summary>
        public static string GetDataSetError(DataSet dataSet)
        {
            string lsError = null;
            if (dataSet.HasErrors)
            {
                // Only tables and rows whose HasErrors is set are read, so valid rows are skipped.
                foreach (DataTable dataTable in dataSet.Tables)
                {
                    if (dataTable.HasErrors)
                    {
                        foreach (DataRow dataRow in dataTable.Rows)
                        {
                            if (dataRow.HasErrors)
                            {
                                // Concatenating onto the null start value works in C#, where null
                                // joins as an empty string.
                                lsError += "Table: " + dataTable.TableName + " has rowError: " + dataRow.RowError + "\n";
                            }
                        }
                    }
                }
            }
            return lsError;
        }
        #endregion
    }
}

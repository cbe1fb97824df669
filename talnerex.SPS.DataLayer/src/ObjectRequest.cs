/*
 * Loads one object of a schema-defined object type into a DataSet made of per-class fragment
 * tables, or builds a new object of that type in memory. A request resolves its ObjectType through
 * the SchemaManager of the current context and fills a FragmentRequestList with one fragment
 * request per class to load. It then hands the load to that list.
 * FragmentRequestObjectListObserver forwards the list's callbacks into OnInsert, PrepareLoad and
 * FinalizeLoad, which validate fragments, attach ID filters and security prechecks, and stamp
 * properties and relations onto the result. Static overloads without a transaction argument run
 * their transactional twin inside a retried SPSTransactionScope.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Valnonex.Common;
using SequentialGuid;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Profiling;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DataLayer.Transaction;
using AttributeType = talnerex.SPS.DataLayer.Query.AttributeType;

namespace talnerex.SPS.DataLayer
{
	/// <summary>
	/// Express the intention to request an object.
	/// </summary>
	public sealed class ObjectRequest
	{
		/// <summary>
		/// Set once by SetObjectType or taken from a passed SPSObject; TypeID, TypeName and
		/// TypeClassName all dereference it.
		/// </summary>
		private ObjectType _objectType;
		private Guid _objectId;
		/// <summary>
		/// Bit flags; every test in this class masks a single option, so several options can be
		/// combined.
		/// </summary>
		private FragmentSelectOption _fragmentSelectOption;

		/// <summary>
		/// Readonly list whose observer points back at this request, so each Add is validated by
		/// OnInsert.
		/// </summary>
		private readonly FragmentRequestList _fragmentRequestList;
		/// <summary>
		/// Null until PrepareLoad creates it, unless the SPSObject constructor supplied an already
		/// loaded object.
		/// </summary>
		private SPSObject _spsObject;

		// schema manager at time of request creatation
		private readonly SchemaManager _schemaManager;
		/// <summary>
		/// Starts as Secured; PrepareLoad adds a security precheck only when this is Secured and
		/// the schema's security is initialized.
		/// </summary>
		public IsSecured IsSecured { get; set; }
		/// <summary>
		/// Combined with the ForUpdate select flag in SetLockForUpdate just before the fragment
		/// list loads.
		/// </summary>
		public Boolean LockForUpdate { get; set; }


		#region Allgemeiner Objektzugriff
		public static SPSObject GetSPSObject(Guid typeID, Guid objectID)
		{
			// Each attempt opens a fresh scope, and Complete is called only after the inner call
			// has returned its object.
			return (SPSObject)TransientRetry.Get().Retry().Execute(SPSTransactionScope.NoActiveTransaction, delegate
																											{
																												using (SPSTransactionScope spsTransactionScope = new SPSTransactionScope())
																												{
																													SPSObject spsObject = GetSPSObject(typeID, objectID, SPSTransaction.Current);
																													spsTransactionScope.Complete();
																													return spsObject;
																												}
																											});

		}
		public static SPSObject GetSPSObject(Guid typeID, Guid objectID, SPSTransaction spsTransaction)
		{
			// Uses FragmentSelectOption.All, so every class of the type except on-demand classes
			// is requested.
			ObjectRequest objectRequest = new ObjectRequest(typeID, objectID);
			objectRequest.Load(spsTransaction);
			return objectRequest.SpsObject;
		}
		#endregion

		#region Neues Objekt erstellen

		public static SPSObject CreateObject(Guid typeID, Guid newObjectID)
		{
			return CreateObject(typeID, newObjectID, FragmentSelectOption.All);
		}
		public static SPSObject CreateObject(Guid typeID, Guid newObjectID, SPSTransaction spsTransaction)
		{
			return CreateObject(typeID, newObjectID, FragmentSelectOption.All, spsTransaction);
		}
		public static SPSObject CreateObject(Guid typeID, Guid newObjectID, FragmentSelectOption fragmentSelectOption)
		{
			return (SPSObject)TransientRetry.Get().Retry().Execute(SPSTransactionScope.NoActiveTransaction, delegate
																											{
																												using (SPSTransactionScope spsTransactionScope = new SPSTransactionScope())
																												{
																													SPSObject spsObject = CreateObject(typeID, newObjectID, fragmentSelectOption, SPSTransaction.Current);
																													spsTransactionScope.Complete();
																													return spsObject;
																												}
																											});
		}
		public static SPSObject CreateObject(Guid typeID, Guid newObjectID, FragmentSelectOption fragmentSelectOption, SPSTransaction spsTransaction)
		{
			// Mandatory is always added, so mandatory classes are in the list when
			// CreateObject(request) adds rows for them; for example List becomes List | Mandatory.
			ObjectRequest objectRequest = new ObjectRequest(typeID, newObjectID, fragmentSelectOption | FragmentSelectOption.Mandatory);
			try
			{
				// The create runs without the security precheck; the finally block sets Secured
				// again whether the create returns or throws.
				objectRequest.IsSecured = IsSecured.Unsecured;
				return CreateObject(objectRequest, spsTransaction);
			}
			finally
			{
				// reset the security permissions
				objectRequest.IsSecured = IsSecured.Secured;
			}
		}

		public static SPSObject CreateObject(Guid typeID)
		{
			return CreateObject(typeID, FragmentSelectOption.All);
		}
		public static SPSObject CreateObject(Guid typeID, SPSTransaction spsTransaction)
		{
			return CreateObject(typeID, FragmentSelectOption.All, spsTransaction);
		}
		public static SPSObject CreateObject(Guid typeID, FragmentSelectOption fragmentSelectOption)
		{
			return (SPSObject)TransientRetry.Get().Retry().Execute(SPSTransactionScope.NoActiveTransaction, delegate
																											{
																												using (SPSTransactionScope spsTransactionScope = new SPSTransactionScope())
																												{
																													SPSObject spsObject = CreateObject(typeID, fragmentSelectOption, SPSTransaction.Current);
																													spsTransactionScope.Complete();
																													return spsObject;
																												}
																											});
		}
		public static SPSObject CreateObject(Guid typeID, FragmentSelectOption fragmentSelectOption, SPSTransaction spsTransaction)
		{
			// The new ID comes from SequentialGuid.NewSqlGuid, so callers of these overloads never
			// choose it.
			ObjectRequest objectRequest = new ObjectRequest(typeID, SequentialGuid.NewSqlGuid(),
															fragmentSelectOption | FragmentSelectOption.Mandatory);
			try
			{
				objectRequest._fragmentRequestList.OnlyBuildSchema = true; // to avoid touching the DB
				objectRequest.IsSecured = IsSecured.Unsecured;
				return CreateObject(objectRequest, spsTransaction);
			}
			finally
			{
				// reset the security permissions
				objectRequest.IsSecured = IsSecured.Secured;
			}
		}

		public static SPSObject CreateObject(ObjectRequest request)
		{
			return (SPSObject)TransientRetry.Get().Retry().Execute(SPSTransactionScope.NoActiveTransaction, delegate
																											{
																												using (SPSTransactionScope spsTransactionScope = new SPSTransactionScope())
																												{
																													SPSObject spsObject = CreateObject(request, SPSTransaction.Current);
																													spsTransactionScope.Complete();
																													return spsObject;
																												}
																											});
		}
		public static SPSObject CreateObject(ObjectRequest request, SPSTransaction spsTransaction)
		{
			long ticksBegin = DateTime.Now.Ticks;

			// Check for existing Object with the same id
			Guid newObjectID = request.ObjectID;
			// Looks up the type class table for a row with the new ID; any row found aborts the
			// create with ObjectExists.
			DataTable objectWithNewIdData = FragmentRequestBase.SimpleLoad(request._objectType.SchemaObjectClass.ID, "ID",
																		   string.Format("ID='{0}'", newObjectID), spsTransaction);
			if (objectWithNewIdData.Rows.Count > 0)
			{
				throw new SPSDataEngineException(typeof(ObjectRequest), "ObjectExists", newObjectID);
			}

			// This must come before the FragmentRequestList getter below, because that getter
			// reruns FillFragmentRequestList, which adds mandatory classes still missing and skips
			// ones already present.
			request._fragmentSelectOption |= FragmentSelectOption.Mandatory; // Always use mandatory
			// Force an new object

			request._spsObject = null;
			request.FragmentRequestList.OnlyBuildSchema = true;
			// The load only builds the tables for the requested classes; the rows are added by the
			// steps below.
			request.Load(spsTransaction);

			SPSObject resultObject = request._spsObject;

			ObjectType objectType = request._objectType;
			ObjectClass requestedClass = objectType.SchemaObjectClass;

			DataSet resultDataSet = resultObject.ObjectDataSet;
			DataTable typeClassTable = null;
			// The type class table must exist, because the object's own row goes there.
			if (resultDataSet.Tables.Contains(requestedClass.Name)) typeClassTable = resultDataSet.Tables[requestedClass.Name];
			else
			{
				throw new SPSDataEngineException(typeof(ObjectRequest), "ObjectTypeNotInDataSet");
			}
			// Constraints stay off so the new rows can be added while their other columns are
			// still unset; they are not switched back on here.
			resultDataSet.EnforceConstraints = false;
			DataRow row = typeClassTable.NewRow();
			row["ID"] = newObjectID;

			// if simple custom type fill up TypeID
			if (requestedClass.ClassType == ObjectClassType.SimpleCustomTypeClass)
			{
				row["TypeID"] = request.TypeID;
			}

			typeClassTable.Rows.Add(row);

			// Add dependend Classes Rows for the mandatory Classes
			foreach (SchemaClassTable<ObjectClass> mandatoryClassList in new[]
																			{
																				objectType.RelatedClassesMultiMandatory, objectType.RelatedClassesSingleMandatory
																			})
			{
				foreach (ObjectClass classFragment in mandatoryClassList.Filter(c => c != requestedClass))
				{
					if (resultDataSet.Tables.Contains(classFragment.Name) == false)
						throw new SPSDataEngineException(typeof(ObjectRequest), "MandatoryClassMissing", classFragment.Name);

					DataTable classFragmentTable = resultDataSet.Tables[classFragment.Name];
					DataRow mandatoryClassRow = classFragmentTable.NewRow();
					mandatoryClassRow["ID"] = SequentialGuid.NewSqlGuid();


					// The used-in-type column name is derived per class by the ObjectType; a
					// missing column aborts with MandatoryColumnMissing.
					if (classFragmentTable.Columns.Contains(objectType.GetUsedInTypeColumnName(classFragment)) == false)
					{
						throw new SPSDataEngineException(typeof(ObjectRequest), "MandatoryColumnMissing",
														 objectType.GetUsedInTypeColumnName(classFragment), classFragment.Name);
					}

					// Custom common classes, simple or not, also need the type ID on their rows.
					if (classFragment.ClassType == ObjectClassType.CustomCommonClass || classFragment.ClassType == ObjectClassType.SimpleCustomCommonClass)
					{
						if (classFragmentTable.Columns.Contains("TypeID") == false)
							throw new SPSDataEngineException(typeof(ObjectRequest), "MandatoryColumnMissing", "TypeID", classFragment.Name);

						mandatoryClassRow["TypeID"] = request.TypeID;
					}

					mandatoryClassRow[objectType.GetUsedInTypeColumnName(classFragment)] = newObjectID;
					classFragmentTable.Rows.Add(mandatoryClassRow);
				}
			}
			// Rows exist only in the in-memory DataSet; the object is returned flagged as new.
			resultObject.IsNew = true;
			return resultObject;
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Every constructor chains here. The schema manager is fixed once for this request, and
		/// the observer is attached before any fragment is added so that each Add passes through
		/// OnInsert.
		/// </summary>
		private ObjectRequest()
		{
			_schemaManager = SPSDataEngine.Instance().GetSchemaManagerForActualContext();
			_fragmentRequestList = new FragmentRequestList(_schemaManager);
			_fragmentRequestList.ListContainer = new FragmentRequestObjectListObserver(this);
			IsSecured = IsSecured.Secured;
			GetAllCultures = false;
		}

		private ObjectRequest(Guid typeId)
			: this()
		{
			// Throws TypeIdNotExist when the schema has no such type.
			SetObjectType(typeId);
		}

		private ObjectRequest(string typeName)
			: this()
		{
			// Throws TypeNameNotExists when the schema has no such type.
			SetObjectType(typeName);
		}



		public ObjectRequest(string typeName, Guid objectId)
			: this(typeName, objectId, FragmentSelectOption.All)
		{
		}

		public ObjectRequest(Guid typeId, Guid objectId)
			: this(typeId, objectId, FragmentSelectOption.All)
		{
		}

		/// <summary>
		/// Init must follow the type lookup, because filling the fragment list reads the type's
		/// classes.
		/// </summary>
		public ObjectRequest(string typeName, Guid objectId, FragmentSelectOption fragmentSelectOption)
			: this(typeName)
		{
			Init(objectId, fragmentSelectOption);
		}

		public ObjectRequest(Guid typeId, Guid objectId, FragmentSelectOption fragmentSelectOption)
			: this(typeId)
		{
			Init(objectId, fragmentSelectOption);
		}

		/// <summary>
		/// Wraps an object that was already loaded. It accepts only DataSets carrying
		/// DataSetContentGuid, which AddExtendedPropertiesToSPSObject writes. No fragments are
		/// added here; the FragmentRequestList getter fills them from the All option on first
		/// access.
		/// </summary>
		public ObjectRequest(SPSObject spsObject)
			: this()
		{
			if (spsObject == null) throw new ArgumentNullException("spsObject");

			if (spsObject.ObjectDataSet.ExtendedProperties.ContainsKey("DataSetContentGuid") == false)
			{
				throw new SPSDataEngineException(typeof(ObjectRequest), "InvalidSPSObject");
			}
			try
			{
				_objectType = spsObject.ObjectType;
				_objectId = spsObject.ID;
				// The schema manager and fragment list built by the base constructor are replaced
				// with ones for the object's own schema context.
				_schemaManager = SPSDataEngine.Instance().GetSchemaManagerForContext(spsObject.SchemaContext);
			}
			catch
			{
				// Any failure while reading type, ID or schema context is reported as
				// InvalidSPSObject.
				throw new SPSDataEngineException(typeof(ObjectRequest), "InvalidSPSObject");
			}

			_fragmentRequestList = new FragmentRequestList(_schemaManager);
			_fragmentRequestList.ListContainer = new FragmentRequestObjectListObserver(this);
			_fragmentSelectOption = FragmentSelectOption.All;
			_spsObject = spsObject;
		}

		/// <summary>
		/// Switches to List selection; each name must be a related class of the type, or
		/// AddFragmentRequest throws.
		/// </summary>
		public ObjectRequest(SPSObject spsObject, params string[] fragmentNames)
			: this(spsObject)
		{
			_fragmentSelectOption = FragmentSelectOption.List;
			foreach (String fragmentName in fragmentNames)
			{
				AddFragmentRequest(fragmentName);
			}
		}

		public ObjectRequest(SPSObject spsObject, params Guid[] fragmentIds)
			: this(spsObject)
		{
			_fragmentSelectOption = FragmentSelectOption.List;
			foreach (Guid fragmentId in fragmentIds)
			{
				AddFragmentRequest(fragmentId);
			}
		}

		/// <summary>
		/// Unlike the name and ID overloads, these adds go through the FragmentRequestList
		/// property, which reruns FillFragmentRequestList before each add.
		/// </summary>
		public ObjectRequest(SPSObject spsObject, params FragmentRequestBase[] fragmentRequests)
			: this(spsObject)
		{
			_fragmentSelectOption = FragmentSelectOption.List;
			foreach (FragmentRequestBase fragmentRequest in fragmentRequests)
			{
				FragmentRequestList.Add(fragmentRequest);
			}
		}

		/// <summary>
		/// Fills the list from the select options, then makes sure the type class is requested even
		/// when the options select no class.
		/// </summary>
		private void Init(Guid objectId, FragmentSelectOption fragmentSelectOption)
		{
			_objectId = objectId;
			_fragmentSelectOption = fragmentSelectOption;

			FillFragmentRequestList();
			AddTypeClassFragmentRequest();

			_spsObject = null;
		}

		private void SetObjectType(Guid typeID)
		{
			if (_schemaManager.ObjectTypes.Contains(typeID) == false)
			{
				throw new SPSDataEngineException(typeof(ObjectRequest), "TypeIdNotExist", typeID);
			}

			_objectType = _schemaManager.ObjectTypes[typeID];
		}

		private void SetObjectType(string typeName)
		{
			if (_schemaManager.ObjectTypes.Contains(typeName) == false)
			{
				throw new SPSDataEngineException(typeof(ObjectRequest), "TypeNameNotExists", typeName);
			}

			_objectType = _schemaManager.ObjectTypes[typeName];
		}
		#endregion

		#region Properties
		public Guid TypeID
		{
			get
			{
				return _objectType.ID;
			}
		}

		public string TypeName
		{
			get
			{
				return _objectType.Name;
			}
		}

		public string TypeClassName
		{
			get
			{
				return _objectType.SchemaObjectClass.Name;
			}
		}

		public Guid ObjectID
		{
			get
			{
				return _objectId;
			}
		}
		public Boolean GetAllCultures { get; set; }
		public FragmentSelectOption FragmentSelectOption
		{
			get
			{
				return _fragmentSelectOption;
			}
		}

		public SPSObject SpsObject
		{
			get
			{
				return _spsObject;
			}
		}
		#endregion

		/// <summary>
		/// All takes every class of the type; otherwise Mandatory takes only mandatory classes;
		/// with neither flag nothing is added here. Classes already in the list are skipped, so
		/// repeated calls through the getter add only what is missing.
		/// </summary>
		private void FillFragmentRequestList()
		{
			//Init Request List
			ColumnSelectOption columnSelectOption = ColumnSelectOption.All;
			// WithoutBlobColumns in the select options becomes the matching column option on every
			// fragment added here.
			if ((_fragmentSelectOption & FragmentSelectOption.WithoutBlobColumns) == FragmentSelectOption.WithoutBlobColumns)
				columnSelectOption |= ColumnSelectOption.WithoutBlobColumns;

			Guid[] classIds = null;
			if ((_fragmentSelectOption & FragmentSelectOption.All) == FragmentSelectOption.All)
			{
				classIds = _objectType.GetClasses();
			}
			else if ((_fragmentSelectOption & FragmentSelectOption.Mandatory) == FragmentSelectOption.Mandatory)
			{
				classIds = _objectType.GetClasses(true);
			}

			if (classIds != null)
			{
				foreach (Guid classId in classIds)
				{
					// On-demand classes are left out unless the List flag is set.
					if (_objectType.GetOnDemandLoad(classId) == OnDemandLoad.Enabled &&
						(_fragmentSelectOption & FragmentSelectOption.List) != FragmentSelectOption.List)
						continue;

					if (_fragmentRequestList.Contains(classId)) continue;
					FragmentRequestBase fragmentRequestBase = new FragmentRequestBase(classId, columnSelectOption, "");
					_fragmentRequestList.Add(fragmentRequestBase);
				}
			}
		}

		/// <summary>
		/// Checks the class against the type's related classes before adding; the add then triggers
		/// OnInsert, which checks again and sets the table depth.
		/// </summary>
		public void AddFragmentRequest(string className)
		{
			if (_objectType.RelatedClasses.Contains(className) == false)
				throw new SPSDataEngineException(typeof(ObjectRequest), "TypeNotContainsClassWithName", TypeName, className);
			_fragmentRequestList.Add(className);
		}

		public void AddFragmentRequest(Guid classId)
		{
			if (_objectType.RelatedClasses.Contains(classId) == false)
				throw new SPSDataEngineException(typeof(ObjectRequest), "TypeNotContainsClassWithId", TypeName, classId);
			_fragmentRequestList.Add(classId);
		}

		/// <summary>
		/// Reading this property can add fragments, because it runs FillFragmentRequestList first.
		/// </summary>
		public FragmentRequestList FragmentRequestList
		{
			get
			{
				FillFragmentRequestList();
				return _fragmentRequestList;
			}
		}

		public void Load()
		{
			TransientRetry.Get().Retry().Execute(SPSTransactionScope.NoActiveTransaction, delegate
																							{
																								using (SPSTransactionScope spsTransactionScope = new SPSTransactionScope())
																								{
																									Load(SPSTransaction.Current);
																									spsTransactionScope.Complete();
																								}
																							});
		}

		/// <summary>
		/// Loads inside the given transaction, between profiler start and end entries.
		/// </summary>
		public void Load(SPSTransaction spsTransaction)
		{
			Profiler.LogObjectRequestStart(this);
			// The list's request type is switched to ExternalSimple only when All or Mandatory is
			// selected; otherwise it stays as the list had it.
			if ((_fragmentSelectOption & FragmentSelectOption.All) == FragmentSelectOption.All
				|| (_fragmentSelectOption & FragmentSelectOption.Mandatory) == FragmentSelectOption.Mandatory)
			{
				_fragmentRequestList.RequestType = RequestType.ExternalSimple;
			}

			// Locks must be on the fragments before the list loads them.
			SetLockForUpdate();
			_fragmentRequestList.Load(spsTransaction);
			Profiler.LogObjectRequestEnd(this);
		}

		private void SetLockForUpdate()
		{
			// Lock flags are only ever set, never cleared. Turning LockForUpdate off after a
			// locked load leaves the fragments locked.
			// FragmentSelectOption.ForUpdate locks as LockForUpdate does.
			bool lockForUpdate = LockForUpdate || (_fragmentSelectOption & FragmentSelectOption.ForUpdate) == FragmentSelectOption.ForUpdate;
			if (!lockForUpdate) return;
			foreach (FragmentRequestBase fragmentRequestBase in _fragmentRequestList)
			{
				fragmentRequestBase.LockForUpdate = lockForUpdate;
			}
		}

		/// <summary>
		/// Binds the list to the SPSObject's BaseDataSet so the loaded tables land in the object.
		/// </summary>
		internal void PrepareLoad()
		{
			if (_spsObject == null) _spsObject = new SPSObject();

			_fragmentRequestList.ListDataSet = _spsObject.BaseDataSet;

			foreach (FragmentRequestBase fragmentRequest in _fragmentRequestList)
			{
				// A table that already exists, as when reloading into an object passed to the
				// constructor, gets an extension that adds columns to that table.
				if (_fragmentRequestList.ListDataSet.Tables.Contains(fragmentRequest.ClassName))
				{
					fragmentRequest.AddExtension(new FragmentRequestExtensionAddColumn());
				}

				// The type class filters on ID; every other class filters on its used-in-type
				// column, combined with the fragment's own where expression.
				fragmentRequest.WhereExpressionFinal = ClassWhereExpression(fragmentRequest);
				fragmentRequest.RestrictToObjectType = _objectType;

				// Only the type class fragment keeps its security columns.
				if (fragmentRequest.ClassName == TypeClassName)
				{
					fragmentRequest.SuppressSecurityColumns = false;
				}

				// A fragment with no List bit in its column options is marked trivial, and the
				// language extensions below inherit that mark along with GetAllCultures.
				if ((fragmentRequest.ColumnSelectOption & ColumnSelectOption.List) == 0)
				{
					fragmentRequest.IsTrivial = true;
				}

				for (FragmentRequestExtension fragmentRequestExtension = fragmentRequest.Extension;
					 fragmentRequestExtension != null;
					 fragmentRequestExtension = fragmentRequestExtension.SubExtension)
				{
					FragmentRequestExtensionLanguage fragmentRequestExtensionLanguage =
						fragmentRequestExtension as FragmentRequestExtensionLanguage;
					if (fragmentRequestExtensionLanguage != null)
					{
						fragmentRequestExtensionLanguage.GetAllCultures = GetAllCultures;
						fragmentRequestExtensionLanguage.IsTrivial = fragmentRequest.IsTrivial;
					}
				}
			}

			// When secured, the list loads with attribute-level security and a precheck on the
			// type class row matching this ID; otherwise the whole load is unsecured.
			if (IsSecured == IsSecured.Secured && _schemaManager.IsSecurityInitialized)
			{
				_fragmentRequestList.IsSecured = IsSecured.OnlyAttribute;
				_fragmentRequestList.SecurityPrecheckList.Add(new KeyValuePair<ObjectType, BaseExpression>(_objectType,
																										   TypeClassWhereExpression(
																											   _objectType.SchemaObjectClass)));
			}
			else _fragmentRequestList.IsSecured = IsSecured.Unsecured;
		}

		/// <summary>
		/// Runs after loading: properties first, then relations between the type class and loaded
		/// class tables.
		/// </summary>
		internal void FinalizeLoad()
		{
			AddExtendedPropertiesToSPSObject();
			AddRelatedClassRelationsToSPSObject();
		}

		/// <summary>
		/// Called through the observer for each fragment added to the list.
		/// </summary>
		internal void OnInsert(FragmentRequestBase classFragmentRequest)
		{
			// A fragment must select All or Basic columns; any other column option is rejected.
			if ((classFragmentRequest.ColumnSelectOption & ColumnSelectOption.All) == 0 &&
				(classFragmentRequest.ColumnSelectOption & ColumnSelectOption.Basic) == 0)
			{
				throw new SPSDataEngineException(typeof(ObjectRequest), "ColumnSelectOptionInvalid", classFragmentRequest.ClassName);
			}

			// The type class itself is accepted even though it is checked separately from the
			// related classes.
			if (_objectType.RelatedClasses.Contains(classFragmentRequest.ClassName) == false && classFragmentRequest.ClassName != TypeClassName)
			{
				throw new SPSDataEngineException(typeof(ObjectRequest), "TypeNotContainsClass", TypeName, classFragmentRequest.ClassName);
			}


			// Depth is 0 for the type class, 2 for classes with a common-class schema and 1 for
			// other classes.
			if (classFragmentRequest.ClassName == _objectType.SchemaObjectClass.Name)
			{
				classFragmentRequest.TableDepthForFragmentTable = 0;
			}
			else
			{
				if (classFragmentRequest.ObjectClass.HasCommonClassSchema)
				{
					classFragmentRequest.TableDepthForFragmentTable = 2;
				}
				else
				{
					classFragmentRequest.TableDepthForFragmentTable = 1;
				}
			}
			// Every inserted fragment gets a language extension, which PrepareLoad later
			// configures.
			classFragmentRequest.AddExtension(new FragmentRequestExtensionLanguage());
		}


		#region Query helpers

		/// <summary>
		/// Picks the ID filter for the type class, or the back-reference filter plus the fragment's
		/// own filter for other classes.
		/// </summary>
		private BaseExpression ClassWhereExpression(FragmentRequestBase classFragmentRequest)
		{
			BaseExpression resultExpression;

			ObjectClass objectClass = classFragmentRequest.ObjectClass;
			if (classFragmentRequest.ClassName == TypeClassName)
			{
				resultExpression = TypeClassWhereExpression(objectClass);
			}
			else
			{
				resultExpression = BaseExpression.AndLogicalCombineExpressions(FragmentClassWhereExpression(objectClass),
																			   classFragmentRequest.WhereExpression);
			}

			return resultExpression;
		}

		/// <summary>
		/// Builds "used-in-type column = ObjectID" for a fragment class; the ID is sent as a
		/// parameter, not as inline text.
		/// </summary>
		private BaseExpression FragmentClassWhereExpression(ObjectClass fragmentClass)
		{
			BinaryOperatorExpression binOpExpression = new BinaryOperatorExpression(OperatorType.Compare,
																					BinaryOperatorSubType.Equal)
													   {
														   LeftExpression =
															   AttributeExpression.BuildFromSchemaObjectAttribute(
																   fragmentClass.AttributeTable[_objectType.GetUsedInTypeColumnName(fragmentClass)])
													   };
			LiteralExpression literalExpression = new LiteralExpression(ObjectID, AttributeType.GuidType)
												   {
													   InternalIsParameter = true
												   };
			binOpExpression.RightExpression = literalExpression;
			return binOpExpression;
		}

		/// <summary>
		/// Builds "ID = ObjectID" on the given class; it also serves as the security precheck
		/// expression.
		/// </summary>
		private BinaryOperatorExpression TypeClassWhereExpression(ObjectClass fragmentClass)
		{
			BinaryOperatorExpression binOpExpression = new BinaryOperatorExpression(OperatorType.Compare,
																					BinaryOperatorSubType.Equal)
													   {
														   LeftExpression =
															   AttributeExpression.BuildFromSchemaObjectAttribute(
																   fragmentClass.AttributeTable["ID"])
													   };
			LiteralExpression literalExpression = new LiteralExpression(ObjectID, AttributeType.GuidType)
												   {
													   InternalIsParameter = true
												   };
			binOpExpression.RightExpression = literalExpression;
			return binOpExpression;
		}
		#endregion

		/// <summary>
		/// Uses ColumnSelectOption.All, so the fragment passes the column check in OnInsert.
		/// </summary>
		private void AddTypeClassFragmentRequest()
		{
			ObjectClass typeClass = _objectType.SchemaObjectClass;
			if (_fragmentRequestList.Contains(typeClass.ID)) return;

			FragmentRequestBase typeClassFragmentRequest = new FragmentRequestBase(typeClass.Name, ColumnSelectOption.All, "");
			_fragmentRequestList.Add(typeClassFragmentRequest);
		}

		/// <summary>
		/// DataSetContentGuid written here is the marker the SPSObject constructor requires.
		/// GetAllCultures is stored as invariant "True" or "False".
		/// </summary>
		private void AddExtendedPropertiesToSPSObject()
		{
			SpsObject.ObjectDataSet.ExtendedProperties["DataSetContentType"] = DataItemPropertyHelper.DataSetType.Object.ToString();
			SpsObject.ObjectDataSet.ExtendedProperties["DataSetGetAllCultures"] = GetAllCultures.ToString(CultureInfo.InvariantCulture);
			SpsObject.ObjectDataSet.ExtendedProperties["DataSetContentGuid"] = TypeID.ToString();
			SpsObject.ObjectDataSet.ExtendedProperties["DataSetSchemaContext"] = _schemaManager.SchemaContext;
			SpsObject.ObjectDataSet.ExtendedProperties["DataSetArchiveContext"] = SchemaContextScope.CurrentArchiveContext;
		}

		/// <summary>
		/// A relation is added only when the class on the attribute's other side was loaded into
		/// the DataSet.
		/// </summary>
		private void AddRelatedClassRelationsToSPSObject()
		{
			foreach (ObjectAttribute relationObjectAttribute in _objectType.ObjectTypeToClassAttributes)
			{
				if (SpsObject.ObjectDataSet.Tables.Contains(relationObjectAttribute.RelationOtherSide.Name))
					ObjectBroker.AddRelationToDataset(SpsObject.ObjectDataSet, relationObjectAttribute);
			}
		}
	}

	/// <summary>
	/// Forwards fragment list callbacks to the ObjectRequest that created it; deletions need no
	/// handling.
	/// </summary>
	internal class FragmentRequestObjectListObserver : IFragmentRequestListObserver
	{
		private readonly ObjectRequest _container;

		internal FragmentRequestObjectListObserver(ObjectRequest container)
		{
			_container = container;
		}

		public void OnInsert(FragmentRequestBase fragmentRequest)
		{
			_container.OnInsert(fragmentRequest);
		}

		public void OnDelete(FragmentRequestBase fragmentRequest)
		{
		}

		public void PrepareLoad()
		{
			_container.PrepareLoad();
		}

		public void FinalizeLoad()
		{
			_container.FinalizeLoad();
		}
	}
}

/*
 * Pages an Ajax client through a stored search result, one object per 1-based position. Each
 * public page method looks up the cached search criteria by session ID and picks a loader: a
 * query-backed one when UseExpression is set, with ASQLExpressionLoader used for previous and
 * last, or the in-memory ObjectsDataLoader otherwise. It then delegates to an internal overload
 * that computes the target position and wraps the loaded type and object IDs in a
 * GenericObjectResponseInfo, whose constructor resolves a display title. After loading, the public
 * methods cancel the global update session when an ID is supplied. Exceptions are traced and
 * rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using Ajax;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.SessionManager;
using talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
	public class GenericObjectHelper
	{
		#region Public methods
		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public GenericObjectResponseInfo GetNextPageInfo(int currentPosition, string classID, string ASQLSessionID, string GetGlobalSessionID)
		{
			try
			{
				// The Guid constructor throws on a malformed ASQLSessionID; like a cache miss,
				// that failure reaches the catch below and is rethrown.
				ASQLItem asqlItem = CacheManager<Dictionary<Guid, ASQLItem>, Guid, ASQLItem>.GetValue("SearchCriteria", new Guid(ASQLSessionID));
				if (asqlItem == null) throw new Exception("SearchCriteria collection is empty.");

				// The cast gives both branches of the conditional a common type.
				SessionDataLoader loader = asqlItem.UseExpression ? (SessionDataLoader)new ASQLExpressionShortLoader(classID, asqlItem) : new ObjectsDataLoader(asqlItem);
				GenericObjectResponseInfo result = GetNextPageInfo(currentPosition, classID, ASQLSessionID, loader, asqlItem);

				//--- release session manager
				if (!String.IsNullOrEmpty(GetGlobalSessionID))
				{
					// Next and previous skip the call for a null or empty ID, although
					// CloseSession performs the same check itself.
					CloseSession(GetGlobalSessionID);
				}
			
				return result;
			}
			catch (Exception ex) 
			{
				// The bare throw keeps the original stack trace after the exception is written to
				// the trace listeners.
				System.Diagnostics.Trace.WriteLine(ex.ToString());
				throw;
			}
		}

		internal GenericObjectResponseInfo GetNextPageInfo(int currentPosition, string classID, string ASQLSessionID, SessionDataLoader loader, ASQLItem asqlItem)
		{
			// Positions are 1-based, so a current position of 3 loads object 4. There is no upper
			// bound here; past the end the loader yields empty IDs and the method returns null.
			++currentPosition;
			LoaderResultInfo result = loader.LoadData(currentPosition);

			// Null tells the client that no object exists at the requested position.
			if (result.ObjectID == Guid.Empty || result.TypeID == Guid.Empty) return null;
			return new GenericObjectResponseInfo(currentPosition, result.IsNext, result.TypeID, result.ObjectID, new Guid(classID), asqlItem.UseArchivedData);
		}

		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public GenericObjectResponseInfo GetPreviousPageInfo(int currentPosition, string classID, string ASQLSessionID, string GetGlobalSessionID)
		{

			try
			{
				ASQLItem asqlItem = CacheManager<Dictionary<Guid, ASQLItem>, Guid, ASQLItem>.GetValue("SearchCriteria", new Guid(ASQLSessionID));
				if (asqlItem == null) throw new Exception("SearchCriteria collection is empty.");

				SessionDataLoader loader = asqlItem.UseExpression ? (SessionDataLoader)new ASQLExpressionLoader(classID, asqlItem) : new ObjectsDataLoader(asqlItem);
				GenericObjectResponseInfo result = GetPreviousPageInfo(currentPosition, classID, ASQLSessionID, loader, asqlItem);

				//--- release session manager
				if (!String.IsNullOrEmpty(GetGlobalSessionID))
				{
					CloseSession(GetGlobalSessionID);
				}
			
				return result;
			}
			catch (Exception ex) 
			{
				System.Diagnostics.Trace.WriteLine(ex.ToString());
				throw;
			}
		}

		internal GenericObjectResponseInfo GetPreviousPageInfo(int currentPosition, string classID, string ASQLSessionID, SessionDataLoader loader, ASQLItem asqlItem)
		{
			// Clamps at the first object: from position 1 the decrement gives 0, which is raised
			// back to 1, so the first object is reloaded.
			if (--currentPosition < 1) currentPosition = 1;
			LoaderResultInfo result = loader.LoadData(currentPosition);

			if (result.ObjectID == Guid.Empty || result.TypeID == Guid.Empty) return null;
			return new GenericObjectResponseInfo(currentPosition, result.IsNext, result.TypeID, result.ObjectID, new Guid(classID), asqlItem.UseArchivedData);
		}

		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public GenericObjectResponseInfo GetFirstPageInfo(string classID, string ASQLSessionID, string GetGlobalSessionID)
		{
			try
			{
				ASQLItem asqlItem = CacheManager<Dictionary<Guid, ASQLItem>, Guid, ASQLItem>.GetValue("SearchCriteria", new Guid(ASQLSessionID));
				if (asqlItem == null) throw new Exception("SearchCriteria collection is empty.");

				SessionDataLoader loader = asqlItem.UseExpression ? (SessionDataLoader)new ASQLExpressionShortLoader(classID, asqlItem) : new ObjectsDataLoader(asqlItem);
				GenericObjectResponseInfo result = GetFirstPageInfo(classID, ASQLSessionID, loader, asqlItem);
				// Called unconditionally here; CloseSession ignores a null or empty ID.
				CloseSession(GetGlobalSessionID);
				return result;
			}
			catch (Exception ex) 
			{
				System.Diagnostics.Trace.WriteLine(ex.ToString());
				throw;
			}
		}

		internal GenericObjectResponseInfo GetFirstPageInfo(string classID, string ASQLSessionID, SessionDataLoader loader, ASQLItem asqlItem)
		{
			// No empty check: for an empty result the response carries Guid.Empty IDs, and a title
			// lookup is still run for them.
			LoaderResultInfo result = loader.LoadData(1);
			return new GenericObjectResponseInfo(1, result.IsNext, result.TypeID, result.ObjectID, new Guid(classID), asqlItem.UseArchivedData);
		}

		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public GenericObjectResponseInfo GetLastPageInfo(string classID, string ASQLSessionID, string GetGlobalSessionID)
		{
			try
			{
				ASQLItem asqlItem = CacheManager<Dictionary<Guid, ASQLItem>, Guid, ASQLItem>.GetValue("SearchCriteria", new Guid(ASQLSessionID));
				if (asqlItem == null) throw new Exception("SearchCriteria collection is empty.");

				SessionDataLoader loader = asqlItem.UseExpression ? (SessionDataLoader)new ASQLExpressionLoader(classID, asqlItem) : new ObjectsDataLoader(asqlItem);
				GenericObjectResponseInfo result = GetLastPageInfo(classID, ASQLSessionID, loader, asqlItem);
				CloseSession(GetGlobalSessionID);
				return result;
			}
			catch (Exception ex) 
			{
				System.Diagnostics.Trace.WriteLine(ex.ToString());
				throw;
			}
		}

		internal GenericObjectResponseInfo GetLastPageInfo(string classID, string ASQLSessionID, SessionDataLoader loader, ASQLItem asqlItem)
		{
			// The last position equals the record count, so 12 records load position 12. For the
			// expression loader, reading Length runs a COUNT query.
			int position = loader.Length;
			// An empty result set yields null instead of a response.
			if (position == 0) return null;
			LoaderResultInfo result = loader.LoadData(position);
			return new GenericObjectResponseInfo(position, result.IsNext, result.TypeID, result.ObjectID, new Guid(classID), asqlItem.UseArchivedData);
		}

		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public string GetTitle(string typeID, string objectID)
		{
			try
			{
				// Unlike GetObjectTitle, this leaves UseArchivedData at its default.
				DisplayExpressionGetter expGetter = new DisplayExpressionGetter(new Guid(typeID), new Guid(objectID),false);
				return expGetter.GetObjectTitle();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.ToString());
				throw;
			}
		}

		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public void CloseSession(string globalSessionId)
		{
			try
			{
				// Cancels the update session identified by the ID; a null or empty ID does
				// nothing.
				if (!String.IsNullOrEmpty(globalSessionId))
					SessionUpdateObjectsManager.Instance.Cancel(new Guid(globalSessionId));
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.ToString());
				throw;
			}
		}

		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public void StayAliveSession(string globalSessionId)
		{
			try
			{
				// Keeps the identified update session alive; a null or empty ID does nothing.
				if (!String.IsNullOrEmpty(globalSessionId))
					SessionUpdateObjectsManager.Instance.StayAliveSession(new Guid(globalSessionId));
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.ToString());
				throw;
			}
		}
		#endregion
	}

	/// <summary>
	/// Serializable response returned to the Ajax client for one paging step. Title is computed
	/// once, when the object is constructed.
	/// </summary>
	[Serializable()]
	public class GenericObjectResponseInfo
	{
		public int CurrentPosition;
		public bool IsNext;
		public Guid SPSTypeID;
		public Guid SPSObjectID;
		public Guid SPSClassID;
		public string Title;

		/// <summary>
		/// Computed on every read from two type meta flags, each defaulting to false when missing
		/// or unparseable. Neither flag gives "Single", attachment alone gives "Multiple", and any
		/// case with the extended dialog flag, including both flags, gives "Alert".
		/// </summary>
		public string PageType
		{
			get
			{
				bool hasAttachment = ConvertHelper.ParseBool(SPSDataEngineSchemaReader.TypeGetMetaInfo(SPSTypeID, "EnableAttachmentObject"), false);
				bool hasExtension = ConvertHelper.ParseBool(SPSDataEngineSchemaReader.TypeGetMetaInfo(SPSTypeID, "EnableExtendedDialog"), false);
				if (!hasAttachment && !hasExtension)
				{
					return "Single";
				}
				else if (hasAttachment && !hasExtension)
				{
					return "Multiple";
				}
				else
				{
					return "Alert";
				}
			}
		}

		/// <summary>
		/// Delegates with useArchivedData set to false.
		/// </summary>
		public GenericObjectResponseInfo(int currentPosition, bool isNext, Guid spsTypeID, Guid spsObjectID, Guid spsClassID) : this(currentPosition, isNext, spsTypeID, spsObjectID, spsClassID, false) {}

		public GenericObjectResponseInfo(int currentPosition, bool isNext, Guid spsTypeID, Guid spsObjectID, Guid spsClassID, bool useArchivedData)
		{
			CurrentPosition = currentPosition;
			IsNext = isNext;
			SPSTypeID = spsTypeID;
			SPSObjectID = spsObjectID;
			SPSClassID = spsClassID;
			// Must run after the type and object IDs are assigned, because the title lookup reads
			// them.
			Title = GetObjectTitle(useArchivedData);
		}

		private string GetObjectTitle(bool useArchivedData)
		{
			DisplayExpressionGetter expGetter = new DisplayExpressionGetter(SPSTypeID, SPSObjectID, false);
			// Reads the title from the same archive or live data that the loader used.
			expGetter.UseArchivedData = useArchivedData;
			return expGetter.GetObjectTitle();
		}

	}

	#region class ASQLExpressionLoader
	/// <summary>
	/// Loader that runs the cached ASQL expression against the class, reading one object per
	/// position from a sorted query.
	/// </summary>
	class ASQLExpressionLoader : SessionDataLoader
	{
		private readonly Guid _classID;

		public ASQLExpressionLoader(string classID, ASQLItem asqlItem)
		{
			_classID = new Guid(classID);
			_asqlItem = asqlItem;
		}
		public override int Length
		{
			// Not cached, so every read issues a new count query.
			get { return GetRecordCount(_classID, _asqlItem.ASQLExpression, _asqlItem.RestrictToTypeIds); }
		}

		public override LoaderResultInfo LoadData(int position)
		{
			// Works on a clone so that replacing column names with aliases below leaves the cached
			// SortOrder untouched. Entries come in pairs of column and direction; an empty order
			// falls back to ID ascending.
			string[] sortExpression = _asqlItem.SortOrder.Clone() as string[];
			if (sortExpression == null || sortExpression.Length == 0) sortExpression = new string[] { "ID", "ASC" };
			string columns = string.Empty;
			for (int i = 0; i < sortExpression.Length; i += 2)
			{	
				if (i != 0) columns += ",";
				// The alias number is the array index. For example,
				// {"Name","ASC","Created","DESC"} gives the columns "Name as Expr0,Created as
				// Expr2" and the sort {"Expr0","ASC","Expr2","DESC"}.
				columns = string.Format("{0}{1} as Expr{2}", columns,sortExpression[i], i);
				sortExpression[i] = string.Format("Expr{0}", i);
			}

			SchemaContextScope schemaContextScope =null;

			try
			{
				if (_asqlItem.UseArchivedData)
				{
					// Switches to the archive schema context; the finally block disposes it even
					// when the load throws.
					schemaContextScope = new SchemaContextScope(ArchiveContext.Archive);
				}
				// The 2 and position - 1 arguments request a window of up to two rows. Position 5
				// skips 4 rows, and the presence of a second row signals that another object
				// follows.
				FragmentRequestBase fragment = new FragmentRequestBase(_classID, ColumnSelectOption.Direct, columns, 2, position - 1, sortExpression);
				if (_asqlItem.RestrictToTypeIds != null)
				{
					fragment.RestrictToTypeIds = _asqlItem.RestrictToTypeIds;
				}
				fragment.Where = _asqlItem.ASQLExpression;
				fragment.Load();

				// The result table is named after the class, not indexed by number.
				string className = SPSDataEngineSchemaReader.ClassGetNameFromID(_classID);


				if (fragment.DataSet.Tables[className].Rows.Count > 0)
				{
					// Only the first row supplies the IDs; a second row only sets IsNext.
					return new LoaderResultInfo((Guid)fragment.DataSet.Tables[className].Rows[0]["Expression-TypeID"], (Guid)fragment.DataSet.Tables[className].Rows[0]["Expression-ObjectID"],
						(fragment.DataSet.Tables[className].Rows.Count > 1));
				}

				// Empty IDs are the loaders' signal that nothing exists at this position.
				return new LoaderResultInfo(Guid.Empty, Guid.Empty,false);
			}
			finally
			{
				if(schemaContextScope!=null)
				{
					schemaContextScope.Dispose();
				}
			}
		}
		private int GetRecordCount(Guid classID, string asqlExpression, Guid[] restrictToTypeIds)
		{
			SchemaContextScope schemaContextScope = null;

			try
			{
				if (_asqlItem.UseArchivedData)
				{
					schemaContextScope = new SchemaContextScope(ArchiveContext.Archive);
				}
				// A count-only query. Security and type-ID helper columns are suppressed, so the
				// result holds just the Result count column.
				FragmentRequestBase fragment = new FragmentRequestBase(classID, ColumnSelectOption.Count, "COUNT(base.*) as Result");
				fragment.SuppressSecurityColumns = true;
				fragment.SuppressTypeIDHelperColumn = true;
				fragment.Where = asqlExpression;
				if (restrictToTypeIds != null)
				{
					fragment.RestrictToTypeIds = restrictToTypeIds;
				}
				fragment.Load();
				// The count is read from the first row of the first table.
				return (int)fragment.DataSet.Tables[0].Rows[0]["Result"];
			}
			finally
			{
				if (schemaContextScope != null)
				{
					schemaContextScope.Dispose();
				}
			}
		}
	}
	#endregion

	#region class ObjectsDataLoader
	/// <summary>
	/// Loader over the object list already held in the cached search criteria, with no query.
	/// </summary>
	class ObjectsDataLoader : SessionDataLoader
	{
		public ObjectsDataLoader(ASQLItem asqlItem)
		{
			_asqlItem = asqlItem;
		}
		public override int Length
		{
			get { return _asqlItem.ObjectsData.Count; }
		}

		public override LoaderResultInfo LoadData(int position)
		{
			// Out-of-range positions return empty IDs. With 3 objects, position 4 or 0 yields
			// Guid.Empty.
			if (_asqlItem.ObjectsData.Count < position || position < 1) 
			{
				return new LoaderResultInfo(Guid.Empty, Guid.Empty,false);
			}
			// Converts the 1-based position to a list index. IsNext is false only at the last
			// object.
			return new LoaderResultInfo(_asqlItem.ObjectsData[position - 1].TypeId,
				_asqlItem.ObjectsData[position - 1].ObjectId, position != _asqlItem.ObjectsData.Count);
		}
	}
	#endregion

	/// <summary>
	/// Shared loader contract: Length is the number of objects, LoadData takes a 1-based position
	/// and returns empty IDs when no object exists there.
	/// </summary>
	abstract class SessionDataLoader
	{
		protected ASQLItem _asqlItem;
		public abstract int Length { get; }
		public abstract LoaderResultInfo LoadData(int position);
	}

	/// <summary>
	/// Type and object IDs for one position, plus whether a later position holds another object.
	/// </summary>
	struct LoaderResultInfo
	{
		public Guid TypeID;
		public Guid ObjectID;
		public bool IsNext;
		public LoaderResultInfo(Guid typeId, Guid objectId, bool isNext)
		{
			TypeID = typeId;
			ObjectID = objectId;
			IsNext = isNext;
		}
	}
}

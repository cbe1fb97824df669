/*
 * Locates reports on the reporting server for the current language and works out which type report
 * belongs to a schema object. Settings supply the server URL and a root folder, and RootFolder
 * appends the UI culture's two-letter language to that folder. GetReportPath and GetReports both
 * build paths under RootFolder. GetReports lists every non-hidden catalog item below the root plus
 * the filter through the proxy, optionally impersonating the logged-on Windows user, then keeps
 * only the items whose folder equals the filter. GetReportsMapping caches the loaded mappings in
 * the web cache, and IsPrintControlSupported reads the server's version.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Web;
using Valnonex.ReportingServices.Services;
using Valnonex.ReportingServices.Services.MappingSchema;
using Valnonex.Web.UI.Controls.Utility;
using talnerex.SPS.Config;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Quickstart;
using talnerex.SPS.WebUI.Components.ReportingService2008;
using ReportParameter = Microsoft.Reporting.WebForms.ReportParameter;

namespace talnerex.SPS.WebUI.Components.Controls.Reports
{
	public class ReportHelper
	{
		/// <summary>
		/// Resolves the entity name in three steps: first the fixed table, then, only for the
		/// schema reader's own type id, the object's kind (pickup, class or plain type), and
		/// finally the object's or type's own name. Any other type id gives null.
		/// </summary>
		private static string GetEntityName(Guid typeId, Guid objectId)
		{
			String result;
			if (SchemaInfos.TryGetValue(typeId, out result))
				return result;

			if (typeId == SPSDataEngineSchemaReader.SchemaTypeId)
			{
				if (SPSDataEngineSchemaReader.ClassExists(objectId))
				{
					// ClassExists was checked just before, so Find is expected to return the class
					// here.
					var pckup = SPSDataEngineSchemaReader.ObjectClasses.Find(o => o.ID == objectId);
					return pckup.ClassType == ObjectClassType.SchemaPickup ? "SchemaPickup" : "SchemaClass";
				}
				if (SPSDataEngineSchemaReader.TypeExists(objectId))
					return "SchemaType";
				// Uses the object's class or type name first, then the type's own name, and gives
				// null when neither is known.
				return GetEntityName(objectId) ?? GetEntityName(typeId);
			}

			return null;
		}

		//returns null when class or type name was not found
		private static string GetEntityName(Guid typeId)
		{
			if (SPSDataEngineSchemaReader.ClassExists(typeId))
				return SPSDataEngineSchemaReader.ClassGetNameFromID(typeId);
			return SPSDataEngineSchemaReader.TypeExists(typeId) ? SPSDataEngineSchemaReader.TypeGetNameFromID(typeId) : null;
		}

		/// <summary>
		/// Fixed type ids mapped to the entity name used for their type report; this table is
		/// checked before any schema lookup.
		/// </summary>
		private static readonly Dictionary<Guid, string> SchemaInfos = new Dictionary<Guid, string>
			{
				{new Guid("A367B479-3730-43c4-A33A-48559E0B1C24"), "SchemaType"},
				{new Guid("B95BCD18-8617-4d57-865E-C7B7840C0B70"), "SchemaClass"},
				{new Guid("E5E4178F-872C-4ebb-9FE4-CA07502EBCB7"), "SchemaPickup"}
			};

		/// <summary>
		/// Always ends in a slash, so an endpoint name such as the web service file can be appended
		/// directly.
		/// </summary>
		internal static string ServerUrl
		{
			get
			{
				var builder = Provider.Settings["talnerex.SPS.ReportingServices-server"];
				if (!builder.EndsWith("/"))
					builder += "/";

				return builder;
			}
		}

		/// <summary>
		/// An empty setting gives "/" with no language folder; otherwise "/Reports" under UI
		/// culture de-DE becomes "/Reports/de/". Each read uses the current thread's UI culture, so
		/// the value follows any culture change.
		/// </summary>
		public static string RootFolder
		{
			get
			{
				var rootFolder = Provider.Settings["talnerex.SPS.ReportingServices-rootFolder"];
				if (String.IsNullOrEmpty(rootFolder))
					rootFolder = "/";
				else
				{
					if (!rootFolder.EndsWith("/"))
						rootFolder += "/";

					rootFolder += Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName + "/";
				}

				return rootFolder;
			}
		}

		/// <summary>
		/// Returns the reports that sit directly in the folder named by the filter, relative to
		/// RootFolder; an empty filter returns nothing rather than the root's contents.
		/// </summary>
		public CatalogItem[] GetReports(string nodesFilter)
		{
			if (String.IsNullOrEmpty(nodesFilter))
				return new CatalogItem[0];

			var tree = new Tree(GetUnsorted(nodesFilter));
			return tree.GetItemsByPath(nodesFilter);
		}

		private static IEnumerable<CatalogItem> GetUnsorted(string nodesFilter)
		{
			var proxy = new ReportServerProxy { Url = ServerUrl + "ReportService2005.asmx" };
			var path = RootFolder;
			if (!String.IsNullOrEmpty(nodesFilter))
				path += nodesFilter;

			CatalogItem[] items = null;
			WindowsImpersonationContext context = null;

			try
			{
				// Under Windows authentication the call runs as the request's logon identity, so
				// DefaultCredentials carries that user; with forms authentication the process
				// identity is used.
				if (!Provider.Instance.GetBoolean("talnerex.SPS.ReportingServices-useFormsAuthentication", false) && HttpContext.Current.Request.LogonUserIdentity != null)
					context = HttpContext.Current.Request.LogonUserIdentity.Impersonate();

				proxy.Credentials = CredentialCache.DefaultCredentials;
				items = proxy.ListChildren(path, true);
			}
			catch (Exception exception)
			{
				// Failures are only traced, so the caller sees an empty list instead of an
				// exception.
				Trace.TraceError(exception.ToString());
			}
			finally
			{
				// Undoing impersonation in finally stops the thread from going on as the request
				// user after an error.
				if (context != null)
				{
					context.Undo();
					context.Dispose();
				}
			}

			return items?.Where(item => !item.Hidden) ?? new CatalogItem[0];
		}

		/// <summary>
		/// Groups catalog items by their parent folder relative to RootFolder, answers lookups by
		/// exact folder match and caches each query's result per path.
		/// </summary>
		private class Tree
		{
			private class TreeItem<T>
			{
				public readonly string Key;
			
				public TreeItem(T item, string key)
				{
					this.Key = key;
					this.Item = item;
				}

				public T Item { get; private set; }
			}
			
			public Tree(IEnumerable<CatalogItem> items)
			{
				if (items == null)
					return;
				foreach (var ci in items)
					this._nodes.Add(new TreeItem<CatalogItem>(ci, GetKey(ci)));
			}

			public CatalogItem[] GetItemsByPath(string path)
			{
				if (!this._queryResultCache.ContainsKey(path))
				{
					this._queryResultCache[path] =
						this._nodes.FindAll(cItem => cItem.Key == path)
							.ConvertAll(cItem => cItem.Item);
				}

				// ToArray returns a new array, so callers cannot change the cached list.
				return this._queryResultCache[path].ToArray();
			}

			/// <summary>
			/// With RootFolder "/R/en/", the item "/R/en/Sales/Monthly" becomes "Sales/Monthly"
			/// after the root is cut off, and its key is "Sales".
			/// </summary>
			private static string GetKey(CatalogItem item)
			{
				var subString = item.Path.Substring(RootFolder.Length);
				return subString.Substring(0, subString.LastIndexOf('/'));
			}

			private readonly List<TreeItem<CatalogItem>> _nodes = new List<TreeItem<CatalogItem>>();
			private readonly Dictionary<string, List<CatalogItem>> _queryResultCache = new Dictionary<string, List<CatalogItem>>();
		}

		/// <summary>
		/// The mapping is loaded once and kept in the application cache; later calls reuse it until
		/// the cache drops it.
		/// </summary>
		public static Valnonex.ReportingServices.Services.MappingSchema.Reports GetReportsMapping()
		{
			var reports = HttpContext.Current.Cache["Reports_Mappings"] as Valnonex.ReportingServices.Services.MappingSchema.Reports;
			if (reports == null)
			{
				reports = ReportMappingHelper.LoadMappingsForWeb();
				HttpContext.Current.Cache["Reports_Mappings"] = reports;
			}

			return reports;
		}

		/// <summary>
		/// A type flagged UseCustomReports that has an SSRSPath gets that path under RootFolder,
		/// with leading slashes stripped. Otherwise the path is RootFolder + "TypeReports/" +
		/// entity name, or null when the type id is empty or no name resolves.
		/// </summary>
		public static string GetReportPath(Guid typeId, Guid objectId)
		{
			if (typeId == Guid.Empty)
				return null;

			var useCustomReports = ConvertHelper.ParseBool(SPSDataEngineSchemaReader.TypeGetMetaInfo(typeId, "UseCustomReports"));
			if (useCustomReports)
			{
				var customPath = SPSDataEngineSchemaReader.TypeGetMetaInfo(typeId, "SSRSPath");
				if (!String.IsNullOrEmpty(customPath))
					return RootFolder + customPath.TrimStart('/');
			}

			var entityName = GetEntityName(typeId, objectId);
			return String.IsNullOrEmpty(entityName) ? null : RootFolder + "TypeReports/" + entityName;
		}

		/// <summary>
		/// Uses the second part of the server version: "11.0.3000.0" gives 0, and 0 / 10 = 0 ≤ 12,
		/// so printing is shown; "13.130.1" gives 130 / 10 = 13, so it is hidden. A missing or
		/// unreadable version leaves printing on.
		/// </summary>
		internal static bool IsPrintControlSupported()
		{
			var serverManagement = new ReportServerManagement(ServerUrl);
			var version = serverManagement.ServerInfo?.ReportServerVersionNumber;
			var splits = version?.Split('.');
			int v;
			if (splits != null && splits.Length > 1 && int.TryParse(splits[1], out v))
				return v / 10 <= 12;
			return true;
		}
	}
}

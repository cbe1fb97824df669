/*
 * Builds the side-navigation tree for a tabulator from the structure record that its
 * DefaultStructureID points to. BuildTree loads that record and the active node id into fields,
 * then picks the static or dynamic builder by StructureType; both builders read those fields, so
 * they only work after BuildTree has set them. Each node gets a tabulator URL carrying CategoryID
 * and a WhereClause, and SetActiveNodes then marks the active node's ancestors. GetNodeWhereClause
 * reloads the structure on its own and returns the same where clause that a node's link carries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using talnerex.SPS.BizLayer.Common.Tabulators;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.Utility;
using talnerex.Portal.UI.Controls;

namespace talnerex.Portal.UI.Utility
{
	/// <summary>
	/// Utility class for construct navigation structure
	/// </summary>
	public class StructureBuilder
	{
		/// <summary>
		/// Parameter name for the structure id
		/// </summary>
		public const string StructureIDParameterName = "CategoryID";

		/// <summary>
		/// Supplies the default structure id and is passed to UrlHelper for every node link.
		/// </summary>
		private readonly TabulatorInfo _tabulatorInfo;

		/// <summary>
		/// Structure record loaded by BuildTree; the builders read its expression columns.
		/// </summary>
		private DataRow _structureFragment;
		/// <summary>
		/// Node id that AddNode and the static builder compare against to set IsActive.
		/// </summary>
		private Guid _activeStructureId;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="tabInfo">
		/// Current tabulator info, containing default structure id, tabulator type etc for grab.
		/// </param>
		public StructureBuilder(TabulatorInfo tabInfo)
		{
			this._tabulatorInfo = tabInfo;
		}

		/// <summary>
		/// Creates <see cref="SideNavigationItem"/> collection and builds Side Navigation TreeView.
		/// </summary>
		/// <param name="items">The tree nodes</param>
		/// <param name="activeStructureId">Currently enabled node id</param>
		public void BuildTree(List<SideNavigationItem> items, Guid activeStructureId)
		{
			// load structure
			FragmentRequestBase request = new FragmentRequestBase("SPSContentClassStructureStatic", ColumnSelectOption.LoadAll, null);
			request.Where = "ID = '" + this._tabulatorInfo.DefaultStructureID + "'";

			request.Load();

			this._activeStructureId = activeStructureId;

			this._structureFragment = request.DataSet.Tables[0].Rows[0];

			// StructureType 1 selects the static builder and 2 the dynamic one; a missing or
			// non-int value stays -1, so no nodes are added.
			int type = -1;

			if (this._structureFragment["StructureType"] is int)
			{
				type = (int)this._structureFragment["StructureType"];
			}

			switch (type)
			{
				case 1: // static
					this.BuildStaticStructureTree(items);
					break;
				case 2: // dynamic
					this.BuildDynamicStructureTree(items);
					break;
			}

			// Runs after building, so IsActive set on a node during building can be passed up to
			// its ancestors.
			this.SetActiveNodes(items);
		}

		/// <summary>
		/// Walks the tree depth first and stops at the first active item, in list order. When a
		/// descendant is active, it marks the parent active too. For example, with active C under B
		/// under A, the call finds C, then sets B and A active as the recursion returns.
		/// </summary>
		bool SetActiveNodes(List<SideNavigationItem> items)
		{
			foreach (SideNavigationItem sideNavigationItem in items)
			{
				if (sideNavigationItem.IsActive)
					return true;

				if (sideNavigationItem.ChildItems.Count > 0)
				{
					if (this.SetActiveNodes(sideNavigationItem.ChildItems))
					{
						sideNavigationItem.IsActive = true;
						return true;
					}
				}
			}

			return false;
		}

		protected void BuildDynamicStructureTree(List<SideNavigationItem> items)
		{
			DataTable table;

			try
			{
				string nameNodeExpression = this._structureFragment["NodeNameExpression"] as string;
				string parentNodeExpression = this._structureFragment["ParentExpression"] as string;
				Guid objectClassId = new Guid(this._structureFragment["ObjectClassID"] as string);

				string filter = null;
				if (this._structureFragment["NodeFilterExpression"] is string)
				{
					filter = (string)this._structureFragment["NodeFilterExpression"];
				}

				// Aliases the configured expressions to the fixed column names ParentNode and
				// NodeName that the grouping loop and InsertDynamicStructureNodes read.
				string fields = string.Format("ID AS ID, {0} AS ParentNode, {1} AS NodeName", parentNodeExpression, nameNodeExpression);

				FragmentRequestBase request = new FragmentRequestBase(objectClassId, ColumnSelectOption.LoadSelected, fields, 0, 0, new[] { "NodeName", "ASC" });

				if (filter != null && filter.Length > 0)
				{
					request.Where = filter;
				}

				request.Load();

				table = request.DataSet.Tables[0];
			}
			catch (Exception ex)
			{
				// Any failure while reading the expressions or running the query is wrapped in one
				// exception with this message.
				throw new Exception("Incorrect dynamic structure description.", ex);
			}

			// Maps each parent id to its child rows, so the tree can be built top-down in one pass
			// over the query result.
			var childStrucuture = new Dictionary<Guid, List<DataRow>>();
			// Ids already placed in the tree; a node is added at most once, which also stops the
			// recursion from looping when parent references form a cycle.
			var alreadyInTree = new List<Guid>();

			foreach (DataRow row in table.Rows)
			{
				// Rows whose ParentNode is not a Guid, such as a database null, are grouped under
				// Guid.Empty and become root nodes.
				Guid parent = Guid.Empty;
				if (row["ParentNode"] is Guid)
					parent = (Guid)row["ParentNode"];

				if (childStrucuture.ContainsKey(parent))
				{
					var rows = childStrucuture[parent];
					rows.Add(row);
				}
				else
				{
					var rows = new List<DataRow>();
					rows.Add(row);
					childStrucuture.Add(parent, rows);
				}
			}

			// Starts from the Guid.Empty group; a row whose chain of parents never reaches a root
			// is not added.
			InsertDynamicStructureNodes(childStrucuture, Guid.Empty, items, alreadyInTree);
		}

		/// <summary>
		/// Gets the where clause of a node of the structure, the one that BuildTree gives the node's link.
		/// </summary>
		/// <param name="nodeId">The node id, passed as the link's CategoryID</param>
		/// <returns>The node's where clause, or null when the structure has no such node</returns>
		public string GetNodeWhereClause(Guid nodeId)
		{
			FragmentRequestBase request = new FragmentRequestBase("SPSContentClassStructureStatic", ColumnSelectOption.LoadAll, null);
			request.Where = "ID = @StructureId";
			request.AsqlParameters.Add("@StructureId", this._tabulatorInfo.DefaultStructureID);
			request.Load();

			if (request.DataSet.Tables[0].Rows.Count == 0)
				return null;

			DataRow structure = request.DataSet.Tables[0].Rows[0];
			// Same type decoding as BuildTree: 1 is static, 2 is dynamic, anything else returns
			// null.
			int type = structure["StructureType"] is int ? (int)structure["StructureType"] : -1;

			if (type == 2) // dynamic
				return String.Format("{0} = '{1}'", structure["FilterExpression"], nodeId);
			if (type != 1) // not static
				return null;

			request = new FragmentRequestBase("SPSContentClassStructureNodeStatic", ColumnSelectOption.LoadAll, null);
			// Looks the node up only among the nodes of this structure, so an id from another
			// structure gives null.
			request.Where = "[Expression-ObjectID] = @StructureObjectId AND ID = @NodeId";
			request.AsqlParameters.Add("@StructureObjectId", structure["Expression-ObjectID"]);
			request.AsqlParameters.Add("@NodeId", nodeId);
			request.Load();

			return request.DataSet.Tables[0].Rows.Count > 0 ? request.DataSet.Tables[0].Rows[0]["WhereClause"] as string : null;
		}

		/// <summary>
		/// Creates a navigation item for a dynamic node, appends it to items and returns it so the
		/// caller can fill its ChildItems.
		/// </summary>
		private SideNavigationItem AddNode(List<SideNavigationItem> items, Guid categoryId, string name, string whereClause)
		{
			SideNavigationItem item = new SideNavigationItem();
			item.Text = name;
			item.Url = UrlHelper.BuildUrlForTabulator(this._tabulatorInfo, new[] { StructureIDParameterName, categoryId.ToString(), "WhereClause", whereClause });
			item.ID = categoryId.ToString();
			item.IsActive = categoryId == this._activeStructureId;
			items.Add(item);
			return item;
		}

		protected string GetPageString(string id)
		{
			return SPS.WebUI.Resources.GRM.GetString(typeof(StructureBuilder), id);
		}

		private void InsertDynamicStructureNodes(Dictionary<Guid, List<DataRow>> childStrucuture, Guid parentNodeId, List<SideNavigationItem> items, List<Guid> alreadyInTree)
		{
			if (!childStrucuture.ContainsKey(parentNodeId))
				return;

			var rows = childStrucuture[parentNodeId];

			foreach (DataRow row in rows)
			{
				Guid childId = (Guid)row["ID"];
				if (!alreadyInTree.Contains(childId))
				{
					// Nodes with no NodeName value get the localized NodeNameNA text.
					SideNavigationItem item = this.AddNode(items, childId, ConvertHelper.ParseString(row["NodeName"], GetPageString("NodeNameNA")), String.Format("{0} = '{1}'", this._structureFragment["FilterExpression"], childId));
					alreadyInTree.Add(childId);
					this.InsertDynamicStructureNodes(childStrucuture, childId, item.ChildItems, alreadyInTree);
				}
			}
		}

		private void BuildStaticStructureTree(List<SideNavigationItem> items)
		{
			// Ordering by Position keeps each level in Position order, because the recursive scan
			// visits rows in query order.
			FragmentRequestBase request = new FragmentRequestBase("SPSContentClassStructureNodeStatic", ColumnSelectOption.LoadAll, null, 0, 0, new[] { "Position", "ASC" });
			request.Where = String.Format("[Expression-ObjectID] = '{0}'", this._structureFragment["Expression-ObjectID"]);
			request.Load();

			DataRowCollection rows = request.DataSet.Tables[0].Rows;

			this.InsertStaticStrucutureNodes(rows, Guid.Empty, items);
		}

		/// <summary>
		/// Scans all rows once for each parent, adding the rows whose ParentNode equals parent and
		/// then recursing into each one. Rows with a non-Guid ParentNode count as children of
		/// Guid.Empty, so they become roots.
		/// </summary>
		private void InsertStaticStrucutureNodes(DataRowCollection rows, Guid parent, List<SideNavigationItem> items)
		{
			foreach (DataRow row in rows)
			{
				object parentNode = row["ParentNode"];
				bool equal;

				if (parentNode is Guid)
				{
					equal = (((Guid)parentNode) == parent);
				}
				else
					equal = (parent == Guid.Empty);

				if (equal)
				{
					SideNavigationItem item = new SideNavigationItem();

					Guid childId = (Guid)row["ID"];
					item.Text = (string)row["Name"];
					item.Url = UrlHelper.BuildUrlForTabulator(this._tabulatorInfo, new[] { "WhereClause", (string)row["WhereClause"], StructureIDParameterName, childId.ToString() });
					item.ID = childId.ToString();

					item.IsActive = childId == this._activeStructureId;

					items.Add(item);

					InsertStaticStrucutureNodes(rows, childId, item.ChildItems);
				}
			}
		}
	}
}

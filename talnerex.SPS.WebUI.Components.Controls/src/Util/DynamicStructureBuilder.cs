using System;
using System.Data;

namespace talnerex.SPS.WebUI.Components.Controls.Util {
	/// <summary>
	/// Helper, used for building dymanic (decelared in tables "SPSClassDynamicstructure" and "SPSClassDynamicstructureevent") tree structure navigator.
	/// </summary>
	public class DynamicStructureBuilder : talnerex.SPS.WebUI.Components.Controls.BoundControls.IDynamicStructureTreeBuilder {
		private string _nodeNameExpression;
		private string _parentExpression;
		private System.Guid _spsClassIDStruct;
		private System.Guid _spsClassID;
		private string _nodeFilterExpression;
		private string _filterExpression;

		/// <summary>
		///Name expression to be displayed in the tree navigator.
		/// </summary>
		public string NodeNameExpression {
			get { return _nodeNameExpression; }
			set { _nodeNameExpression = value; }
		}

		/// <summary>
		///Parent expression.
		/// </summary>
		public string ParentExpression {
			get { return _parentExpression; }
			set { _parentExpression = value; }
		}

		/// <summary>
		///ID of the object type which contains dynamic structure description.
		/// </summary>
		public System.Guid SPSClassIDStruct {
			get { return _spsClassIDStruct; }
			set { _spsClassIDStruct = value; }
		}

		/// <summary>
		/// Class where the filter should be applied to.
		/// </summary>
		public System.Guid SPSClassID {
			get { return _spsClassID; }
			set { _spsClassID = value; }
		}

		/// <summary>
		/// Property NodeFilterExpression on object type.
		/// </summary>
		public string NodeFilterExpression {
			get { return _nodeFilterExpression; }
			set { _nodeFilterExpression = value; }
		}

		/// <summary>
		/// Filter expression specifying where the filter is applied to.
		/// </summary>
		public string FilterExpression {
			get { return _filterExpression; }
			set { _filterExpression = value; }
		}

		/// <summary>
		///Constructor.
		/// </summary>
		/// <param name="spsClassID">ID of class to which filter should be applied to.</param>
		/// <param name="objectClassID">Object class which contains dynamic structure description.</param>
		/// <param name="nodeNameExpression">Name expression.</param>
		/// <param name="parentExpression">Parent expression.</param>
		/// <param name="nodeFilterExpression">Node filter expression.</param>
		/// <param name="filterExpression">Filter expression.</param>
		public DynamicStructureBuilder(System.Guid spsClassID, System.Guid objectClassID, string nodeNameExpression, string parentExpression, string nodeFilterExpression, string filterExpression) {
			Init(nodeNameExpression, parentExpression, spsClassID, objectClassID, nodeFilterExpression, filterExpression);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="spsClassName">Name of class where the filter should be applied to.</param>
		/// <param name="objectClassName">Object class which contains dynamic structure description.</param>
		/// <param name="nodeNameExpression">Name expression.</param>
		/// <param name="parentExpression">Parent expression.</param>
		/// <param name="nodeFilterExpression">Node filter expression.</param>
		/// <param name="filterExpression">Filter expression.</param>
		public DynamicStructureBuilder(string spsClassName, string objectClassName, string nodeNameExpression, string parentExpression, string nodeFilterExpression, string filterExpression) {
			// An empty or all-zero class name leaves the filtered class unset, which later stops
			// per-node child objects from loading; the structure class name is always resolved.
			Init(nodeNameExpression, parentExpression, !string.IsNullOrEmpty(spsClassName) && spsClassName != System.Guid.Empty.ToString() ? talnerex.SPS.DataLayer.SPSDataEngineSchemaReader.ClassGetIDFromName(spsClassName) : System.Guid.Empty, talnerex.SPS.DataLayer.SPSDataEngineSchemaReader.ClassGetIDFromName(objectClassName), nodeFilterExpression, filterExpression);
		}

		private void Init(string nodeNameExpression, string parentExpression, System.Guid spsClassID, System.Guid objectClassID, string nodeFilterExpression, string filterExpression) {
			_spsClassID = spsClassID;
			_nodeNameExpression = nodeNameExpression;
			_parentExpression = parentExpression;
			_spsClassIDStruct = objectClassID;
			_nodeFilterExpression = nodeFilterExpression;
			_filterExpression = filterExpression;
		}

		/// <summary>
		/// Builds tree defined in object type SPSClassDynamicstructure.
		/// </summary>
		/// <param name="parentNode">Parent tree node.</param>
		/// <returns>Number of tree nodes built.</returns>
		public int BuildTree(Infragistics.WebUI.UltraWebNavigator.Node parentNode) {
			#region guard
			// Clearing first makes repeated calls rebuild the tree instead of appending a second
			// copy of every node.
			if (parentNode.Nodes.Count > 0) // do not add nodes more than once
				parentNode.Nodes.Clear();
			#endregion

			return BuildDynamicStructureTree(parentNode);
		}

		private int BuildDynamicStructureTree(Infragistics.WebUI.UltraWebNavigator.Node parentNode) {
			System.Data.DataTable dt;
			Infragistics.WebUI.UltraWebNavigator.Node currentNode;
			System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.List<System.Data.DataRow>> childStructure;
			System.Collections.Generic.List<System.Guid> alreadyInTree;
			// load data
			try {
				// store strings in local vars
				string nodeNameExpression = NodeNameExpression;
				string parentExpression = ParentExpression;
				// store GUIDs in local vars
				System.Guid spsClassIDStruct = SPSClassIDStruct;
				string whereClause = null;
				if (!string.IsNullOrEmpty(NodeFilterExpression)) {
					whereClause = NodeFilterExpression;
				}
				// Every row exposes ID, ParentNode and NodeName whatever the configured
				// expressions are, so the tree code below can read fixed column names. For
				// example, expressions "Parent" and "Title" give "ID AS ID, Parent AS ParentNode,
				// Title AS NodeName".
				string columnExpression = string.Format("ID AS ID, {0} AS ParentNode, {1} AS NodeName", parentExpression, nodeNameExpression);
				// execute fragment request
				talnerex.SPS.DataLayer.FragmentRequestBase fragmentFRB = new talnerex.SPS.DataLayer.FragmentRequestBase(spsClassIDStruct,
					talnerex.SPS.DataLayer.ColumnSelectOption.UsePredefinedColumns,
					columnExpression,
					0,
					0,
					new string[] { "NodeName", "ASC" });
				if (!string.IsNullOrEmpty(whereClause))
					fragmentFRB.Where = whereClause;
				fragmentFRB.Load();
				dt = fragmentFRB.DataSet.Tables[0];
			}
			catch (Exception e) {
				// Any load failure, including a bad expression or filter, is reported as a
				// configuration error with the cause kept as inner exception.
				throw new Exception("Incorrect dynamic structure description.", e);
			}

			// build tree
			currentNode = parentNode;
			childStructure = new System.Collections.Generic.Dictionary<Guid, System.Collections.Generic.List<System.Data.DataRow>>();
			alreadyInTree = new System.Collections.Generic.List<Guid>();

			// compose hash table with children of parent objects
			foreach (System.Data.DataRow row in dt.Rows) {
				// Rows whose parent is null or not a Guid group under Guid.Empty and become
				// top-level nodes.
				Guid parentNodeId = Guid.Empty;
				if (row["ParentNode"] is Guid)
					parentNodeId = (Guid)row["ParentNode"];

				if (childStructure.ContainsKey(parentNodeId)) {
					System.Collections.Generic.List<System.Data.DataRow> childNodes = childStructure[parentNodeId];
					childNodes.Add(row);
				}
				else {
					System.Collections.Generic.List<System.Data.DataRow> childNodes = new System.Collections.Generic.List<DataRow>();
					childNodes.Add(row);
					childStructure.Add(parentNodeId, childNodes);
				}
			}

			// Building starts from Guid.Empty, so rows whose parent is not among the loaded rows
			// are never shown.
			InsertDynamicStructureNodes(childStructure, Guid.Empty, currentNode, alreadyInTree);
			// The count is of loaded rows, not of nodes added; orphaned or duplicate rows are
			// still counted.
			return dt.Rows.Count;
		}

		private void InsertDynamicStructureNodes(System.Collections.Generic.Dictionary<Guid,
			System.Collections.Generic.List<System.Data.DataRow>> childStrucuture,
			Guid parentNodeId,
			Infragistics.WebUI.UltraWebNavigator.Node node,
			System.Collections.Generic.List<Guid> alreadyInTree) {
			// A node with no entry in the map is a leaf.
			if ( !childStrucuture.ContainsKey(parentNodeId))
				return;
			System.Collections.Generic.List<System.Data.DataRow> childNodes = childStrucuture[parentNodeId];

			foreach (System.Data.DataRow childNode in childNodes) {
				Guid nodeId = (Guid)childNode["ID"];
				// The visited list stops a parent cycle from recursing forever and keeps each ID
				// to a single node.
				if (!alreadyInTree.Contains(nodeId)) {
					string text = childNode["NodeName"].ToString();
					// Node text is HTML-encoded because the navigator renders it as markup.
					Infragistics.WebUI.UltraWebNavigator.Node currentNode = node.Nodes.Add(talnerex.SPS.Utility.HtmlEncoder.HtmlEncode(text));
					string nodeValue = string.Empty;
					if (!string.IsNullOrEmpty(FilterExpression)) {
						// The tag has the form "id:name" with the name URL-encoded; it stays empty
						// when no filter expression is set.
						nodeValue = string.Format("{0}:{1}", nodeId, talnerex.SPS.Utility.HtmlEncoder.UrlEncode(text));
						if (_spsClassID != Guid.Empty) {
							// Objects of the filtered class are attached only when both a filter
							// expression and a filtered class are set; a structure node with
							// several levels issues one query per node.
							AddChildrenNodes(currentNode, string.Format("{0}='{1}'", FilterExpression, nodeId));
						}
					}
					currentNode.Tag = nodeValue;
					currentNode.Expanded = false;
					alreadyInTree.Add(nodeId);
					InsertDynamicStructureNodes(childStrucuture, nodeId, currentNode, alreadyInTree);
				}
			}
		}

		// now add classID nodes
		private void AddChildrenNodes(Infragistics.WebUI.UltraWebNavigator.Node parentNode, string whereClause) {
			string columnExpression = talnerex.SPS.DataLayer.SPSDataEngineSchemaReader.ClassGetMetaInfo(_spsClassID, "DisplayExpression");
			// Without a display expression an empty literal is selected, so nodes get empty text
			// but still carry the object ID.
			if (string.IsNullOrEmpty(columnExpression))
				columnExpression = "''";

			talnerex.SPS.DataLayer.FragmentRequestBase fragmentFRB = new talnerex.SPS.DataLayer.FragmentRequestBase(_spsClassID,
			talnerex.SPS.DataLayer.ColumnSelectOption.Display, columnExpression + " as DisplayExpression"
										);
			fragmentFRB.Where = whereClause;
			fragmentFRB.Load();
			int i = fragmentFRB.DataSet.Tables[0].Rows.Count;
			if (i == 0)
				return;
			else
				foreach (System.Data.DataRow row in fragmentFRB.DataSet.Tables[0].Rows) {
					// Object nodes use the object ID as tag, unlike structure nodes which use
					// "id:name".
					parentNode.Nodes.Add(
						new Infragistics.WebUI.UltraWebNavigator.Node(
						talnerex.SPS.Utility.HtmlEncoder.HtmlEncode(row["DisplayExpression"].ToString()),
						row["ID"].ToString(), string.Empty, string.Empty, string.Empty));
				}
		}
	}
}

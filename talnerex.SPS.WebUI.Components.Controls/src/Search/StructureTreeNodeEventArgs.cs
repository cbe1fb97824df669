/*
 * Packages an Infragistics navigator tree node with query text, as standard EventArgs: a where
 * clause and, optionally, an order-by string and an integer position. The node is fixed at
 * construction. The other three values have setters, so any code holding the args can replace
 * them.
 */
using System;
using talnerex.SPS.DataLayer;
using talnerex.SPS.BizLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.BizLayer.Client;
using System.Web.UI.WebControls;

using Infragistics.WebUI.UltraWebGrid;
using Infragistics.WebUI.UltraWebNavigator;

namespace talnerex.SPS.WebUI.Components.Controls.Search
{
    public class StructureTreeNodeEventArgs : EventArgs
    {
        protected string whereClause;
        protected Infragistics.WebUI.UltraWebNavigator.Node node;
        protected string orderBy;
        protected int position;

        /// <summary>
        /// Read-only: the node can be set only through a constructor.
        /// </summary>
        public Infragistics.WebUI.UltraWebNavigator.Node Node
        {
            get
            {
                return node;
            }
        }

        public string WhereClause
        {
            get { return whereClause; }
            set { whereClause = value; }
        }

        public int Position
        {
            get { return position; }
            set { position = value; }
        }

        public string OrderBy
        {
            get { return orderBy; }
            set { orderBy = value; }
        }

        /// <summary>
        /// Leaves position at 0 and orderBy null, their field defaults.
        /// </summary>
        public StructureTreeNodeEventArgs(Infragistics.WebUI.UltraWebNavigator.Node node, string whereClause)
        {
            this.node = node;
            this.whereClause = whereClause;
        }
        public StructureTreeNodeEventArgs(Infragistics.WebUI.UltraWebNavigator.Node node, string whereClause, int position, string orderBy)
        {
            this.node = node;
            this.whereClause = whereClause;
            this.position = position;
            this.orderBy = orderBy;
        }
    }
}

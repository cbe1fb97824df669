/*
 * Carries an Infragistics toolbar button event as standard EventArgs, together with a where
 * clause, an order-by string and an integer position. Unlike the tree-node args, every exposed
 * value has a setter, the button event included, and the single constructor fills all four.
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
    public class StructureTreeToolbarEventArgs : EventArgs
    {
        protected string whereClause;
        protected string orderBy;
        protected int position;

        protected string command;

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

        public Infragistics.WebUI.UltraWebToolbar.ButtonEvent ButtonEvent
        {
            get { return buttonEvent; }
            set { buttonEvent = value; }
        }

        /// <summary>
        /// Backing field for ButtonEvent, assigned from toolbarButtonEvent in the constructor.
        /// </summary>
        protected Infragistics.WebUI.UltraWebToolbar.ButtonEvent buttonEvent;

        /// <summary>
        /// Stores the arguments without checking them, so null strings or a null button event pass
        /// through unchanged.
        /// </summary>
        public StructureTreeToolbarEventArgs(Infragistics.WebUI.UltraWebToolbar.ButtonEvent toolbarButtonEvent, string whereClause, int position, string orderBy)
        {
            this.whereClause = whereClause;
            this.position = position;
            this.orderBy = orderBy;
            this.buttonEvent = toolbarButtonEvent;
        }
    }
}

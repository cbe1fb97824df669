#region using

using System;
using System.ComponentModel;
using System.Web.UI;
using log4net;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Resources;

#endregion

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    /// <summary>
    /// The bound query grid is used to search and display spsobjects of certain class.
    /// </summary>
    public class BoundQueryGrid : FragmentGridStandardQuery
    {
        private static ResHelper _resource = GRM.GetHelper(typeof(BoundQueryGrid));
        private static ILog _log = LoggerManager.GetLogger();
        private string _objectClassName;
        private string _objectAttributeName;
        private string _requestedClassName;

        public BoundQueryGrid()
        {
            Keywrd = "";
        }
 
        public string SpsClassToQuery
        {
            get { return _requestedClassName; }
            set { _requestedClassName = value; }
        }


        public string BoundSpsClass
        {
            get { return _objectClassName; }
            set { _objectClassName = value; }
        }

        /// <summary>
        /// The name of the related SPSClass's attribute.
        /// </summary>
        /// <value>The name of the class attribute.</value>
        public string BoundSpsAttribute
        {
            get { return _objectAttributeName; }
            set { _objectAttributeName = value; }
        }

        protected bool IsInitialized
        {
            // A missing ViewState entry reads as false.
            get { return (bool) (ViewState["IsInitialized"] ?? false); }
            set { ViewState["IsInitialized"] = value; }
        }
        
        public string WhereExpression
        {
            get { return ViewState["WhereExpression"] as string ?? string.Empty; }
            set { ViewState["WhereExpression"] = value; }
        }

        public string GridLayoutName
        {
            get { return ViewState["GridLayoutName"] as string ?? string.Empty; }
            set { ViewState["GridLayoutName"] = value; }
        }

        public SPSObject DataObject
        {
            get
            {
                // The container is looked up on every access, and the object is not cached.
                return SPSBoundControlsContainerHelper.GetContainer(this).SpsObject;
            }
        }

        #region "events"

        /// <summary>
        /// Raises the LOAD event for this control.
        /// </summary>
        /// <remarks> Overrides the <see cref="OnLoad"/> event to prepare the grid layout on the first load.</remarks>
        /// <param name="e">Event arguments</param>
        protected override void OnLoad(EventArgs e)
        {
            try
            {
                // IsInitialized lives in ViewState and is set only in OnPreRender, so the layout
                // is built once, on the first request that reaches PreRender. Postbacks that
                // restore ViewState skip this step.
                if (!IsInitialized)
                {
                    PrepareGridLayout();
                }
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown with its stack intact, and base.OnLoad is then
                // skipped.
                _log.Error(ex);
                throw;
            }
            base.OnLoad(e);
        }

        /// <summary>
        /// Raises the PRERENDER event for this control.
        /// </summary>
        /// <remarks> Overrides the <see cref="OnPreRender"/> event to prepare the where clause of the grid.</remarks>
        /// <param name="e">Event arguments</param>
        protected override void OnPreRender(EventArgs e)
        {
            // The where clause is rebuilt on every PreRender, so it picks up the bound attribute's
            // current value after each postback.
            PrepareWhereClause();
            // This is set after PrepareWhereClause, so if that throws, the flag stays false.
            IsInitialized = true;
            base.OnPreRender(e);
        }
        #endregion

        /// <summary>
        /// From the temlates collection and the name of the desired layout the layout is read and given to the grid for display.
        /// </summary>
        private void PrepareGridLayout()
        {
            // A named grid layout takes precedence, and SpsClassToQuery is required only when no
            // layout name is given.
            if (string.IsNullOrEmpty(GridLayoutName))
            {
                if (string.IsNullOrEmpty(SpsClassToQuery))
                {
                    throw new Exception(_resource.GetTypeString("Error.ClassID"));
                }

                AddColumnsOfClass(SPSDataEngineSchemaReader.ClassGetIDFromName(SpsClassToQuery));
            }
            else
                AddColumnsByGridLayout(GridLayoutName);
        }

        private void PrepareWhereClause()
        {
            // Substitution happens only when WhereExpression contains the literal "[Binding]".
            // Otherwise WhereCls is left as it was.
            if (!string.IsNullOrEmpty(WhereExpression) && !(WhereExpression.IndexOf("[Binding]") == -1))
            {
                // Class and attribute names are required only when the placeholder is present.
                if (string.IsNullOrEmpty(BoundSpsClass)) throw new Exception(_resource.GetTypeString("Error.ClassName"));
                if (string.IsNullOrEmpty(BoundSpsAttribute)) throw new Exception(_resource.GetTypeString("Error.AttributeName"));

                if (DataObject[BoundSpsClass][BoundSpsAttribute] == DBNull.Value)
                {
                    // A null Guid column binds Guid.Empty in string form, and any other null type
                    // binds an empty string.
                    var boundColType = DataObject[BoundSpsClass].Table.Columns[BoundSpsAttribute].DataType;
                    WhereCls = WhereExpression.Replace("[Binding]", boundColType == typeof(Guid) ? new Guid(Guid.Empty.ToString()).ToString() : string.Empty); 
                }
                else
                {
                    // A non-null value is inserted via ToString without quoting, so "ID =
                    // '[Binding]'" with value "abc" becomes "ID = 'abc'".
                    WhereCls = WhereExpression.Replace("[Binding]", DataObject[BoundSpsClass][BoundSpsAttribute].ToString());
                }
            }
        }
    }
}

/*
 * Renders one item of a multi-link text box as a single HTML div inside a Literal. Its value, IDs
 * and read-only flag come from a MultiLinkItem passed to the constructor. The public properties
 * read and write straight through to that item. CreateChildControls throws away whatever the base
 * built and regenerates the markup, wiring click, hover and optional double-click handlers to
 * page-script function names.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Text;
using System.Web.UI.WebControls.WebParts;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.Contracts;
using talnerex.SPS.Utility;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    public class SpsMultiTextBoxLinkItem : CompositeControl
    {
        #region Private member

        private MultiLinkItem _item;
        
        #endregion

        #region Public Properties
        public bool ReadOnly { 
            get
            {
                return this._item.ReadOnly;
            }
            
            set
            {
                this._item.ReadOnly = value;
            }
        }


        public string Value
        {
            get
            {
                // Adds a separator to the stored value: an item value of "abc" reads back as
                // "abc;", and setting "abc;" and then reading it gives "abc;;".
                return this._item.Value + ";";
            }

            set
            {
                this._item.Value = value;
            }
        }


        public Guid ObjectId
        {
            get
            {
                return this._item.ObjectId;
            }
        }


        public string ParentId { 
            get
            {
                return this._item.ParentId;
            }

            set
            {
                this._item.ParentId = value;
            }
        }


        public Guid ExpressionObjectId
        {
            get
            {
                return this._item.ExpressionObjectId;
            }

            set
            {
                this._item.ExpressionObjectId = value;
            }
        }

        public Guid ExpressionTypeId
        {
            get
            {
                return this._item.ExpressionTypeId;
            }

            set
            {
                this._item.ExpressionTypeId = value;
            }
        }

        /// <summary>
        /// The attribute is only metadata and the auto-property still starts false, so the
        /// double-click handler is emitted only after this is set to true.
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        public bool IsDblClickEnabled
        {
            get;
            set;
        }

        #endregion

        #region Constructor

        public SpsMultiTextBoxLinkItem()
        {
        }

        public SpsMultiTextBoxLinkItem(MultiLinkItem item)
        {
            this._item = item;
        }

        #endregion

        protected virtual void CreateControl()
        {
            StringBuilder sb = new StringBuilder();
            // Value and ParentId are attribute-encoded. The Guid IDs are written unencoded, since
            // a Guid's text form holds only hex digits and hyphens.
            sb.Append(String.Format("<div value=\"{0}\" ", HttpUtility.HtmlAttributeEncode(Value)));
            sb.AppendFormat(" id=\"div_{0}\" ", this._item.ObjectId);
            sb.AppendFormat(" objectId=\"{0}\" ", this._item.ObjectId);
            sb.AppendFormat(" parentId = \"{0}\" ",HttpUtility.HtmlAttributeEncode(this.ParentId));
            
            sb.Append("unselectable=\"on\" contenteditable=\"false\" style=\"float:left;\" ");
            sb.AppendFormat(
                "{0}",this._item.ReadOnly? "disabled=\"disabled\" " : string.Empty);
            sb.Append(" onclick=\"selectItem(this)\" onmouseover=\"handleMouseOver(this)\" onmouseout=\"handleMouseOut(this)\" ");
            if (IsDblClickEnabled)
                sb.AppendFormat(" ondblclick=\"OpenObjectDialog('{0}','{1}')\" ", _item.ExpressionObjectId, _item.ExpressionTypeId);
            sb.Append(" class=\"SPSMultiBoxTextItem\" ");
            // The visible text is the HTML-encoded Value, trailing semicolon included.
            sb.AppendFormat(" >{0}</div>", HttpUtility.HtmlEncode(this.Value));
            Literal control = new Literal();
            control.Text = sb.ToString();
            Controls.Add(control);
        }
        
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            Controls.Clear();
            CreateControl();
            // Child view state is cleared because the Literal is rebuilt from the item each time
            // the children are created.
            ClearChildViewState();
        }
    }
}

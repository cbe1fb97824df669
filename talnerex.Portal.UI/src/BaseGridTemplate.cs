/*
 * Acts as both a user control and the ITemplate of a data list. InstantiateIn takes the row bound
 * to the DataListItem and adds this instance to the item. OnInit then runs DataBind against that
 * row. OnLoad calls InitControls, where subclasses register buttons in InitTemplateButtons before
 * the highest-priority button is coloured and the registry is emptied. The GetValue helpers read
 * the captured row and HTML-encode text by default.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.Client.Common;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;


namespace talnerex.Portal.UI
{
   public class BaseGridTemplate : BaseUserControl, ITemplate
   {
      private ListUserControl _listControl;
      private PagedDataList _dataBoundControl;
      /// <summary>
      /// Subclasses fill this in InitTemplateButtons with a colour priority for each button;
      /// ColorTemplateButtons reads it and then clears it on each load.
      /// </summary>
      private Dictionary<PortalButton, int> _itemTemplateButtonsColorPriority = new Dictionary<PortalButton, int>();
      private DataRow _dataRow = null;
      private ListControlTemplateMode _viewMode;

      /// <summary>
      /// The template has no main table, so this returns null.
      /// </summary>
      public override HtmlTable MainTableControl
      {
         get { return null; }
      }

      protected bool IsSingleTemplateMode
      {
         get { return ViewMode == ListControlTemplateMode.SingleTemplate; }
      }

      public ListUserControl ListControl
      {
         get { return _listControl; }
         set { _listControl = value; }
      }

      public PagedDataList DataBoundControl
      {
         get { return _dataBoundControl; }
         set { _dataBoundControl = value; }
      }

      public ListControlTemplateMode ViewMode
      {
         get { return _viewMode; }
         set { _viewMode = value; }
      }

      protected Dictionary<PortalButton, int> ItemTemplateButtonsColorPriority
      {
         get { return _itemTemplateButtonsColorPriority; }
      }

      public DataRow DataRow
      {
         get { return _dataRow; }
      }

      public Guid CurrentUserID
      {
         // Read again on every access from the interactive principal of SpsPrincipal.Current.
         get { return SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID; }
      }

      public void InstantiateIn(Control container)
      {
         // Only a DataListItem container supplies a row; for any other container _dataRow keeps
         // its current value.
         DataListItem item = container as DataListItem;
         if (item != null)
         {
            this._dataRow = item.DataItem as DataRow;
            if (_dataRow == null)
            {
               // DataTable and DataView sources bind DataRowView items rather than DataRow, so the
               // underlying Row is unwrapped here.
               DataRowView rowview = item.DataItem as DataRowView;
               if (rowview != null)
               {
                  this._dataRow = rowview.Row;
               }
            }
         }

         container.Controls.Add(this);
      }


      protected override void OnInit(EventArgs e)
      {
         // DataBind runs before base initialisation, so binding expressions are evaluated against
         // the row captured by InstantiateIn.
         DataBind();
         base.OnInit(e);
      }

      protected override void OnLoad(EventArgs e)
      {
         base.OnLoad(e);
         InitControls();
      }

      protected virtual void InitControls()
      {
         // Buttons must be registered before colouring, because ColorTemplateButtons empties the
         // registry afterwards.
         InitTemplateButtons();
         ColorTemplateButtons();
      }

      /// <summary>
      /// Empty by default, so the colouring step gets an empty dictionary unless a subclass adds
      /// buttons.
      /// </summary>
      protected virtual void InitTemplateButtons()
      {
      }

      protected string GetValue(string columnName)
      {
         return GetValue(columnName, true);
      }

      protected string GetValue(string columnName, bool encodeHtml)
      {
         var returnString = string.Empty;
         if (DataRow != null)
         {
            var value = DataHelper.GetRowValue(DataRow, columnName);
            // With encoding, a value such as a<b is returned as a&lt;b; with no row the result
            // stays an empty string.
            returnString = encodeHtml ? HtmlEncoder.HtmlEncode(value) : value;

         }
         return returnString;
      }

      protected T GetValue<T>(string columnName)
      {
         // Unlike the string overload, this does not check for a missing row before passing it to
         // DataHelper.
         return DataHelper.GetRowValue<T>(DataRow, columnName);
      }

      protected DateTime GetLocalDateValue(string columnName)
      {
         return DataHelper.GetRowLocalDate(DataRow, columnName);
      }

      private void ColorTemplateButtons()
      {
         // Clearing afterwards stops a later load from recolouring buttons left over from an
         // earlier pass.
         ButtonsHelper.ColorButtonWithHighestPriority(ItemTemplateButtonsColorPriority);
         ItemTemplateButtonsColorPriority.Clear();
      }
   }
}

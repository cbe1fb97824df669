/*
 * Base for search forms. A subclass builds the where expression, and a customizing adapter
 * implementing ISearchControlAdapter may adjust it; the result is cached in ViewState. The
 * expression is computed on the first read of WhereClause or when the search button is clicked.
 * After each PreRenderComplete, the values of the form's inputs are saved to Session under a key
 * made from the page type name. When the page reports a back navigation, those values are restored
 * before the expression is regenerated.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.Portal.UI.Components.Customizing;
using talnerex.Portal.UI.Controls;

namespace talnerex.Portal.UI
{
   public abstract partial class BaseSearchControl : BaseUserControl
   {
      /// <summary>
      /// Cached in ViewState so it survives postbacks; it is rebuilt only when the cache is empty
      /// or a search is clicked.
      /// </summary>
      public string WhereClause
      {
         get
         {
            if (this.ViewState["WhereClause"] == null)
            {
               UpdateWhereClause();
            }
            return this.ViewState["WhereClause"].ToString();
         }
      }

      /// <summary>
      /// Subclasses return their search button here; while this is null, no click handler is
      /// attached and the clause is built only on first read.
      /// </summary>
      protected virtual PortalButton SearchButton
      {
         get { return null; }
      }

      protected override void OnInit(EventArgs e)
      {
         // The handler is attached during init so that the button's postback click event reaches
         // it.
         if (SearchButton != null)
            SearchButton.Click += ButtonSearchServerClick;
         // Saving at PreRenderComplete captures the inputs after all postback events have changed
         // them.
         this.Page.PreRenderComplete += PagePreRenderComplete;
         base.OnInit(e);
      }

      private void PagePreRenderComplete(object sender, EventArgs e)
      {
         Serialize();
      }

      protected void UpdateWhereClause()
      {
         BasePage basePage = this.Page as BasePage;
         // On back navigation the saved inputs are put back first, so GenerateWhereExpression sees
         // what the user last entered.
         if (basePage != null && basePage.IsButtonBack)
         {
            DeSerialize();
         }

         string whereClause = GenerateWhereExpression();

         // The adapter gets the generated expression and may return a changed one, which is what
         // gets cached.
         if (CustomizingAdapter != null && CustomizingAdapter is ISearchControlAdapter)
         {
            whereClause = (CustomizingAdapter as ISearchControlAdapter).AdjustWhereExpression(whereClause);
         }

         this.ViewState["WhereClause"] = whereClause;
      }

      protected abstract string GenerateWhereExpression();


      private void ButtonSearchServerClick(object sender, EventArgs e)
      {
         UpdateWhereClause();
      }

      /// <summary>
      /// this method stores the user interface data by saving it to the Session.
      /// </summary>
      private void Serialize()
      {
         // For a page type named OrdersPage the key is OrdersPage_SearchData, so every control on
         // pages of that type shares one Session entry.
         string key = string.Format("{0}_SearchData", this.Page.GetType().Name);
         string controlString = SerializeControls();
         string dataString = SerializeData();
         Session[key] = new Pair(controlString, dataString);
      }

      private void DeSerialize()
      {
         string key = string.Format("{0}_SearchData", this.Page.GetType().Name);
         // The cast gives null when nothing was saved under the key, and then no restore happens.
         Pair savedDate = (Pair)Session[key];
         if (savedDate != null)
         {
            DeSerializeControls((string)savedDate.First);
            DeSerializeData((string)savedDate.Second);
         }
      }

      protected virtual string SerializeControls()
      {
         List<string> fields = new List<string>();
         SerializeControls(this.Controls, fields);
         // A text box holding abc, a checked check box and a list with 5 selected give
         // abc##True##5.
         return string.Join("##", fields.ToArray());
      }

      /// <summary>
      /// Adds the value of every text box, check box and list control below <paramref name="controls"/>
      /// in control-tree order; DeSerializeControls reads them back in the same order.
      /// </summary>
      private void SerializeControls(ControlCollection controls, List<string> fields)
      {
         foreach (Control control in controls)
         {
            // TextBox, CheckBox and ListControl values are taken without descending into them;
            // other controls are searched only when they have children.
            if (control is TextBox)
               fields.Add(((TextBox)control).Text);
            else if (control is CheckBox)
               fields.Add(((CheckBox)control).Checked.ToString());
            else if (control is ListControl)
               fields.Add(((ListControl)control).SelectedValue);
            else if (control.HasControls())
               SerializeControls(control.Controls, fields);
         }
      }

      protected virtual void DeSerializeControls(string controlString)
      {
         // A null string splits into a single empty field.
         string[] fields = (controlString ?? string.Empty).Split(new[] { "##" }, StringSplitOptions.None);
         int index = 0;
         DeSerializeControls(this.Controls, fields, ref index);
      }

      private void DeSerializeControls(ControlCollection controls, string[] fields, ref int index)
      {
         foreach (Control control in controls)
         {
            // Once the fields run out, the remaining controls keep their current values.
            if (index >= fields.Length)
               return;
            if (control is TextBox)
               ((TextBox)control).Text = fields[index++];
            else if (control is CheckBox)
               ((CheckBox)control).Checked = StringsAreEqual(fields[index++], bool.TrueString);
            else if (control is ListControl)
            {
               string value = fields[index++];
               // Every item is set or unset, so an empty stored value deselects all items, because
               // StringsAreEqual treats empty strings as unequal.
               foreach (ListItem item in ((ListControl)control).Items)
                  item.Selected = StringsAreEqual(item.Value, value);
            }
            else if (control.HasControls())
               DeSerializeControls(control.Controls, fields, ref index);
         }
      }

      /// <summary>
      /// Hook for saving extra state beside the control values; the default stores an empty string,
      /// and DeSerializeData ignores it.
      /// </summary>
      protected virtual string SerializeData()
      {
         return string.Empty;
      }

      protected virtual void DeSerializeData(string data)
      {}

      private bool StringsAreEqual(string str1, string str2)
      {
         bool result = false;
         // Both strings must be non-empty, so two empty or null values compare unequal; otherwise
         // the comparison ignores case.
         if (!string.IsNullOrEmpty(str1) && !string.IsNullOrEmpty(str2))
         {
            result = string.Compare(str1, str2, true) == 0;
         }
         return result;
      }
   }
}

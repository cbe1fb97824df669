/*
 * Restricts the parent-category picker so that neither the category being edited nor any category
 * whose direct parent it is can be chosen as its parent.
 */
using System;

using talnerex.SPS.WebUI.Components.Controls.BoundControls;

namespace talnerex.Portal.WebUI.DlgControls.SPSArticleCategoryType
{
	public class General : CategoryBase
	{
		protected SpsTreeViewTextBoxLink SPSArticleCategoryClassBaseParent;

		protected override void OnLoad(EventArgs e)
		{
			InitCategoryTreeView();

			base.OnLoad(e);
		}

		private void InitCategoryTreeView()
		{
			SPSArticleCategoryClassBaseParent.NodeFilterExpression = String.Format(
				"[Expression-ObjectID] <> '{0}' AND (Parent IS NULL OR Parent.[Expression-ObjectID] <> '{0}')", DataObject.ObjectID);
		}
	}
}

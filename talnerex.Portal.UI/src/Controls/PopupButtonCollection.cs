/*
 * Keeps a popup's buttons in order and saves and restores them through view state as parallel
 * string arrays, one array per PopupButton property. Popup calls TrackViewState when it creates
 * the collection while already tracking. It stores the SaveViewState output next to its own base
 * state, so LoadViewState gets the same nested shape back on postback.
 */
using System.Collections.ObjectModel;

using System.Web.UI;
namespace talnerex.Portal.UI.Controls
{
	public class PopupButtonCollection : Collection<PopupButton>, IStateManager
	{
		/// <summary>
		/// Only records that TrackViewState was called; saving and loading never check it.
		/// </summary>
		private bool _marked;

		/// <summary>
		/// Default constructor
		/// </summary>
		public PopupButtonCollection()
		{
			_marked = false;
		}

		#region IStateManager Members
		/// <summary>
		/// Return true if state wll be saved
		/// otherwise - false
		/// </summary>
		public bool IsTrackingViewState
		{
			get { return _marked; }
		}

		/// <summary>
		/// Load state from state bag
		/// </summary>
		/// <param name="state">state</param>
		public void LoadViewState(object state)
		{
			// Expects the exact nesting that SaveViewState builds: First chains the text, script,
			// text resource id and tag arrays through Pairs, and Second chains the four progress
			// bar arrays. Clear runs first, so the restored buttons replace any already in the
			// collection instead of adding to them.
			Pair data = (Pair) state;
			Clear();

			Pair text = (Pair) data.First;
			string[] texts = (string[]) text.First;
			text = (Pair) text.Second;
			string[] scripts = (string[]) text.First;
			text = (Pair) text.Second;
			string[] textResourceIds = (string[])text.First;
			string[] tags = (string[])text.Second;

			Pair progressBarData = (Pair) data.Second;
			string[] progressBarTitles = (string[]) progressBarData.First;
			progressBarData = (Pair) progressBarData.Second;
			string[] progressBarTitleResourceIds = (string[]) progressBarData.First;
			progressBarData = (Pair) progressBarData.Second;
			string[] progressBarDescriptions = (string[]) progressBarData.First;
			string[] progressBarDescriptionResourceIds = (string[]) progressBarData.Second;

			// The texts array sets the button count and every other array is read with the same
			// index, so all eight must have equal length, which SaveViewState ensures by sizing
			// each of them from Count.
			for (int i = 0; i < texts.Length; i++)
			{
				PopupButton btn = new PopupButton();
				btn.Text = texts[i];
				btn.OnClientClick = scripts[i];
				btn.TextResourceID = textResourceIds[i];
				btn.Tag = tags[i];
				btn.ProgressBarTitle = progressBarTitles[i];
				btn.ProgressBarTitleResourceID = progressBarTitleResourceIds[i];
				btn.ProgressBarDescription = progressBarDescriptions[i];
				btn.ProgressBarDescriptionResourceID = progressBarDescriptionResourceIds[i];

				this.Add(btn);
			}
		}

		/// <summary>
		/// Save collection state to bag
		/// </summary>
		public object SaveViewState()
		{
			// For example, two buttons give eight arrays of length two. An empty collection still
			// returns the full Pair tree with zero-length arrays, so LoadViewState restores zero
			// buttons.
			int count = Count;

			string[] texts = new string[count];
			string[] scripts = new string[count];
			string[] textResourceIds = new string[count];
			string[] tags = new string[count];
			string[] progressBarTitles = new string[count];
			string[] progressBarTitleResourceIds = new string[count];
			string[] progressBarDescriptions = new string[count];
			string[] progressBarDescriptionResourceIds = new string[count];

			for (int i = 0; i < count; i ++)
			{
				texts[i] = this[i].Text;
				scripts[i] = this[i].OnClientClick;
				textResourceIds[i] = this[i].TextResourceID;
				tags[i] = this[i].Tag;

				progressBarTitles[i] = this[i].ProgressBarTitle;
				progressBarTitleResourceIds[i] = this[i].ProgressBarTitleResourceID;
				progressBarDescriptionResourceIds[i] = this[i].ProgressBarDescriptionResourceID;
				progressBarDescriptions[i] = this[i].ProgressBarDescription;
			}

			return new Pair(
				new Pair(texts, new Pair(scripts, new Pair(textResourceIds, tags))),
				new Pair(progressBarTitles, new Pair(progressBarTitleResourceIds, new Pair(progressBarDescriptions, progressBarDescriptionResourceIds))));
		}

		public void TrackViewState()
		{
			_marked = true;
		}
		#endregion
	}
}

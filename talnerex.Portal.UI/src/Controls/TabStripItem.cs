/*
 * Holds a tab's text, selected flag and key. It is serializable, so TabStrip can store the item
 * collection in view state, and it implements IStateManager by saving these three values as a
 * Triplet.
 */
using System;
using System.Web.UI;

namespace talnerex.Portal.UI.Controls
{
    /// <summary>
    /// Item for tab strip
    /// </summary>
    [Serializable]
    public class TabStripItem : IStateManager
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TabStripItem()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="text"></param>
        /// <param name="selected"></param>
        public TabStripItem(string text, bool selected)
            : this(text, selected, string.Empty)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="text"></param>
        /// <param name="selected"></param>
        /// <param name="key"></param>
        public TabStripItem(string text, bool selected, string key)
        {
            Text = text;
            Selected = selected;
            Key = key;
        }

        /// <summary>
        /// The fields start as an empty string, false and an empty string, which is what the
        /// parameterless constructor leaves.
        /// </summary>
        private string _text = string.Empty;
        /// <summary>
        /// Text of the tab
        /// </summary>
        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        private bool _selected = false;
        /// <summary>
        /// Determines if this tab is selected
        /// </summary>
        public bool Selected
        {
            get { return _selected; }
            set { _selected = value; }
        }


        private string _key = string.Empty;
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        #region IStateManager Members
        /// <summary>
        /// Set by TrackViewState and reported by IsTrackingViewState; the setters do not check it.
        /// </summary>
        private bool _marked;

        public bool IsTrackingViewState
        {
            get { return _marked; }
        }

        public void LoadViewState(object state)
        {
            if (state != null)
            {
                // A null state leaves the item unchanged; a state that is not a Triplet throws an
                // InvalidCastException.
                Triplet tmp = (Triplet)state;

                _text = (string)tmp.First;
                _selected = (bool)tmp.Second;
                _key = (string)tmp.Third;
            }
        }

        public object SaveViewState()
        {
            // The order is text, selected, key, the same order LoadViewState reads.
            return new Triplet(_text, _selected, _key);
        }

        public void TrackViewState()
        {
            _marked = true;
        }
        #endregion
    }
}

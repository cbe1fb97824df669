using System;
using System.Collections.Generic;
using System.Web.UI;

namespace talnerex.Portal.UI.Controls
{
    /// <summary>
    /// One entry of a <see cref="DropDownMenu"/>: the shown text, the value posted back on click and
    /// whether it is the current entry.
    /// </summary>
    [Serializable]
    public class DropDownMenuItem : IStateManager
    {
        public DropDownMenuItem()
        {
        }

        public DropDownMenuItem(string text, string itemValue)
        {
            Text = text;
            ItemValue = itemValue;
        }

        private string _text = string.Empty;
        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        private string _itemValue = string.Empty;
        public string ItemValue
        {
            get { return _itemValue; }
            set { _itemValue = value; }
        }

        private bool _selected;
        public bool Selected
        {
            get { return _selected; }
            set { _selected = value; }
        }

        #region IStateManager Members
        private bool _marked;

        public bool IsTrackingViewState
        {
            get { return _marked; }
        }

        public void LoadViewState(object state)
        {
            if (state != null)
            {
                Triplet triplet = (Triplet)state;
                _text = (string)triplet.First;
                _itemValue = (string)triplet.Second;
                _selected = (bool)triplet.Third;
            }
        }

        public object SaveViewState()
        {
            return new Triplet(_text, _itemValue, _selected);
        }

        public void TrackViewState()
        {
            _marked = true;
        }
        #endregion
    }

    /// <summary>
    /// Entries of a <see cref="DropDownMenu"/>, kept in view state one after the other.
    /// </summary>
    [Serializable]
    public class DropDownMenuItemCollection : List<DropDownMenuItem>, IStateManager
    {
        /// <summary>
        /// The first entry whose ItemValue equals the value, or null.
        /// </summary>
        public DropDownMenuItem FindItem(string itemValue)
        {
            return Find(item => item.ItemValue == itemValue);
        }

        #region IStateManager Members
        private bool _marked;

        public bool IsTrackingViewState
        {
            get { return _marked; }
        }

        public void LoadViewState(object state)
        {
            object[] states = state as object[];
            if (states != null)
            {
                Clear();
                foreach (object itemState in states)
                {
                    DropDownMenuItem item = new DropDownMenuItem();
                    item.LoadViewState(itemState);
                    Add(item);
                }
            }
        }

        public object SaveViewState()
        {
            return ConvertAll(item => item.SaveViewState()).ToArray();
        }

        public void TrackViewState()
        {
            _marked = true;
            ForEach(item => item.TrackViewState());
        }
        #endregion
    }

    public class DropDownMenuEventArgs : EventArgs
    {
        /// <summary>
        /// The clicked entry; null when no entry has the posted value.
        /// </summary>
        public DropDownMenuItem Item { get; set; }
    }
}

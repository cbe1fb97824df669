/*
 * Holds one quick-start entry's display data and target Url, and acts as a node in the breadcrumb
 * tree. Fill copies the fields of a TabulatorInfo, then asks FormattersFactory for a formatter for
 * this item to build the Url, and may wrap that Url in the container page. Parent is resolved
 * lazily by looking up the parent id through TabulatorManager. It becomes a ContentItem only when
 * the parent's type is the quick-start tab type, and the result is cached once found.
 */
using System;
using log4net;
using talnerex.SPS.BizLayer.Common.Tabulators;
using talnerex.SPS.BizLayer.Client.Tabulators;
using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Components.Controls.Quickstart.UrlFormatters;
using talnerex.SPS.Utility;

namespace talnerex.SPS.WebUI.Components.Controls.Quickstart
{
    public class ContentItem : IBreadcrumpsTreeItem
    {
        private string _title;
        private string _description;
        private string _shortDescription;
        private string _imgPath;
        private ContentItem _parentItem;
        /// <summary>
        /// Guid.Empty means no parent, so Parent stays null and the breadcrumb trail ends here.
        /// </summary>
        private Guid _parentId;
        private int _position;
        private string _url;
        private bool _showInNewWindow;
        private bool _showLogo;
        private bool _showbackgroundImage;
        private bool _hideInNavigation;
        private QuickStartItemType _itemType;
        /// <summary>
        /// Null when the item is built by the parameterless or (name, parentId) constructor;
        /// InNewWindow then returns false.
        /// </summary>
        private TabulatorInfo _tabulator;

        public ContentItem() { }

        public ContentItem(TabulatorInfo tabulator)
        {
            Fill(tabulator);
        }

        /// <summary>
        /// Makes an item without a tabulator; Parent can still be resolved through parentId.
        /// </summary>
        public ContentItem(string name, Guid parentId)
        {
            Title = name;
            _parentId = parentId;
        }

        /// <summary>
        /// GetFormatter receives this item after every field above it has been set. Keep the Url
        /// step after them and before the container wrap, which builds on its result.
        /// </summary>
        protected void Fill(TabulatorInfo tabulator)
        {
            _tabulator = tabulator;
            _parentId = tabulator.ParentID;
            Position = tabulator.Sort;
            // For example, Icon "tile.png" gives "/SPS/Images/tile.png".
            ImgPath = string.Format("/SPS/Images/{0}", tabulator.Icon);
            Title = tabulator.Title;
            Description = tabulator.Description;
            ShowBackgroundImage = tabulator.ShowBackground;
            ShowLogo = tabulator.ShowLogo;
            ShortDescription = Convert.ToString(tabulator.ShortDescription);
            // ItemType is turned into a string and parsed back into the enum. Enum.Parse throws
            // ArgumentException when that string is empty or is not a member name or number.
            _itemType = (QuickStartItemType)Enum.Parse(typeof(QuickStartItemType),Convert.ToString(tabulator.ItemType));
            Url = FormattersFactory.GetFormatter(this).GetUrl();
            HideInNavigation = tabulator.HideInNavigation;

            // The formatter's Url is URL-encoded and passed as wizardUrl to the container page,
            // with this item's own TabulatorID as parentId.
            if (tabulator.ShowInContainer)
            {
                Url = string.Format("/SPS/Forms/QuickStartContainer.aspx?parentId={0}&wizardUrl={1}", tabulator.TabulatorID, HtmlEncoder.UrlEncode(Url));
            }
            
        }

        public QuickStartItemType ItemType
        {
            get { return _itemType; } 
            protected set { _itemType = value; }
        }

        public TabulatorInfo Tabulator
        {
            get { return _tabulator; }
        }

        public bool ShowLogo
        {
            get { return _showLogo; }
            set { _showLogo = value; }
        }

        public bool ShowBackgroundImage
        {
            get { return _showbackgroundImage; }
            set { _showbackgroundImage = value; }
        }

        public bool ShowInNewWindow
        {
            get { return _showInNewWindow; }
            set { _showInNewWindow = value; }
        }

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        public string ImgPath
        {
            get { return _imgPath; }
            set { _imgPath = value; }
        }

        public string ShortDescription
        {
            get { return _shortDescription; }
            set { _shortDescription = value; }
        }
      
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public int Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public Guid ParentObjectId
        {
            get { return _parentId; }
            set { _parentId = value; }
        }

        /// <summary>
        /// Reads the tabulator's ItemType, not the ShowInNewWindow field. It is true only when a
        /// tabulator exists and its ItemType is a defined value equal to ExternalLink.
        /// </summary>
        public bool InNewWindow
        {
            get 
            {
                if(_tabulator==null)
                {
                    return false;
                }

                else if (Enum.IsDefined(typeof(QuickStartItemType), _tabulator.ItemType))
                {
                    return _tabulator.ItemType == QuickStartItemType.ExternalLink;
                }
                return false; 
            }
        }

        #region IBreadcrumpsTreeItem Members

        /// <summary>
        /// The lookup result is cached only when a matching parent is found. A missing parent, or
        /// one of another type, leaves _parentItem null, so every later read repeats the lookup.
        /// </summary>
        public virtual IBreadcrumpsTreeItem Parent
        {
            get
            {
                if (_parentItem == null)
                {
                    if (_parentId != Guid.Empty)
                    {
                        TabulatorInfo parentItem = TabulatorManager.Instance.GetTabInfo(_parentId);

                        // Only a parent of the quick-start tab type counts; any other parent ends
                        // the chain that Broadcrump walks.
                        if (parentItem != null && 
                            parentItem.TypeID== SPSDataEngineSchemaReader.TypeGetIDFromName("SPSContentTypeQuickStartTab"))
                        {
                            _parentItem = new ContentItem(TabulatorManager.Instance.GetTabInfo(_parentId));
                        }
                    }
                }

                return _parentItem;
            }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        #endregion


        public bool HideInNavigation
        {
            get { return _hideInNavigation; }
            set { _hideInNavigation = value; }
        }
    }
}

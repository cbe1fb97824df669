/*
 * Carries the template control and its data row for the TemplateInstantiate event of
 * MultiTemplatesGrid, which raises it just before the control is instantiated into a list item.
 * The template is required, but the row may be null when no source row matched.
 */
using System;
using System.Data;
using System.Web.UI;

namespace talnerex.Portal.UI.Controls
{
    public class ItemInstantiateEventArgs : EventArgs
    {
        private ITemplate _itemTemplate;
        private DataRow _dataRow;

        public ITemplate ItemTemplate
        {
            get { return _itemTemplate; }
            set { _itemTemplate = value; }
        }

        public DataRow DataRow
        {
            get { return _dataRow; }
            set { _dataRow = value; }
        }

        public ItemInstantiateEventArgs(ITemplate itemTemplate, DataRow dataRow)
        {
            if (itemTemplate == null) throw new ArgumentNullException("itemTemplate");

            _itemTemplate = itemTemplate;
            _dataRow = dataRow;
        }
    }
}

/*
 * Event data naming the wizard item whose help was requested. The constructor copies the help
 * identifier from the item's page once, so the value does not follow later changes to the page. It
 * stays null when the item or its page is null.
 */
using System;

namespace talnerex.SPS.Utility.Wizards
{
    public class HelpClickedEventArgs : EventArgs
    {
        private string _helpIdentificator;
        private NavigationItem _currentItem;

        internal HelpClickedEventArgs(NavigationItem currentItem)
        {
            _currentItem = currentItem;

            if ((_currentItem != null) && (_currentItem.ControlPage != null))
            {
                _helpIdentificator = _currentItem.ControlPage.HelpIdentificator;
            }
        }

        public NavigationItem CurrentItem
        {
            get
            {
                return _currentItem;
            }
        }

        public string HelpIdentificator
        {
            get
            {
                return _helpIdentificator;
            }
        }
    }
}

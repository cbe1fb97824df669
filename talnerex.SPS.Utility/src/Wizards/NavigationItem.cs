/*
 * Describes one wizard step: a WizardPage subtype, a key, optional constructor arguments, and skip
 * and no-return flags. CreateControl builds the page object only when called: it disposes any
 * previous instance and then instantiates the type with Activator. The step's position is assigned
 * from outside through SetIndex.
 */
using System;

namespace talnerex.SPS.Utility.Wizards
{
    public class NavigationItem
    {
        Type _controlType;
        WizardPage _controlPage;
        object[] _constructorArgs;
        object _itemKey;
        bool _skip;
        bool _forbidReturn;
        int _index;

        public NavigationItem(Type controlType, object itemKey)
            : this(controlType, itemKey, null)
        { }

        /// <summary>
        /// CheckType runs before any field is set, so an invalid type throws before the item
        /// exists; a null controlType also throws there.
        /// </summary>
        public NavigationItem(Type controlType, object itemKey, object[] constructorArgs)
        {
            CheckType(controlType);
            _controlType = controlType;
            _constructorArgs = constructorArgs;
            _itemKey = itemKey;
        }

        public Type ControlType
        {
            get
            {
                return _controlType;
            }
        }

        public object ItemKey
        {
            get
            {
                return _itemKey;
            }
        }

        /// <summary>
        /// Stays 0 until SetIndex is called.
        /// </summary>
        public int Index
        {
            get
            {
                return _index;
            }
        }

        public bool Skip
        {
            get
            {
                return _skip;
            }
            set
            {
                _skip = value;
            }
        }

        public bool ForbidReturn
        {
            get
            {
                return _forbidReturn;
            }
            set
            {
                _forbidReturn = value;
            }
        }

        /// <summary>
        /// Null until CreateControl has run.
        /// </summary>
        public WizardPage ControlPage
        {
            get
            {
                return _controlPage;
            }
        }

        /// <summary>
        /// Each call replaces the page with a new instance, so state held by the old page is lost.
        /// constructorArgs must match a public constructor of the type or Activator throws; the
        /// cast holds because CheckType accepted only WizardPage subclasses.
        /// </summary>
        internal void CreateControl()
        {
            DisposeControl();

            if (_constructorArgs == null)
            {
                _controlPage = (WizardPage)Activator.CreateInstance(_controlType);
            }
            else
            {
                _controlPage = (WizardPage)Activator.CreateInstance(_controlType, _constructorArgs);
            }
        }

        void DisposeControl()
        {
            if (_controlPage != null)
            {
                _controlPage.Dispose();
                _controlPage = null;
            }
        }

        internal void SetIndex(int index)
        {
            _index = index;
        }

        void CheckType(Type controlType)
        {
            // IsSubclassOf is false for WizardPage itself, so only types derived from it are
            // accepted.
            if (!controlType.IsSubclassOf(typeof(WizardPage)))
            {
                throw new Exception(string.Format("Only controls derived from '{0}' Type can be specified!", typeof(WizardPage).FullName));
            }
        }
    }
}

using System;
using System.Collections.Generic;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs
{
    /// <summary>
    /// What a property dialog is opened for: the object type, the object, the form action and the
    /// further request parameters (read by DataRequestHelper or set by the caller).
    /// </summary>
    [Serializable]
    public class PropertyDialogInfo
    {
        private readonly Dictionary<string, object> _parameters;

        public PropertyDialogInfo(Guid typeId, Guid objectId, FormAction action)
            : this(new Dictionary<string, object> { { "ObjectTypeID", typeId }, { "ObjectID", objectId }, { "Action", action } }, null)
        { }

        public PropertyDialogInfo(Dictionary<string, object> parameters, string additionalQueryString)
        {
            _parameters = parameters ?? new Dictionary<string, object>();
            AdditionalQueryString = additionalQueryString;
        }

        public Guid TypeID
        {
            get { return this["ObjectTypeID"] is Guid ? (Guid)this["ObjectTypeID"] : Guid.Empty; }
        }

        public Guid ObjectID
        {
            get { return this["ObjectID"] is Guid ? (Guid)this["ObjectID"] : Guid.Empty; }
        }

        public FormAction Action
        {
            get { return this["Action"] is FormAction ? (FormAction)this["Action"] : FormAction.Create; }
        }

        /// <summary>Query string ("a=1&amp;b=2") passed on to the dialog content besides the parameters.</summary>
        public string AdditionalQueryString { get; set; }

        /// <summary>A request parameter by its query name; null when unset.</summary>
        public object this[string name]
        {
            get
            {
                object value;
                return _parameters.TryGetValue(name, out value) ? value : null;
            }
        }

        public IEnumerable<KeyValuePair<string, object>> Parameters
        {
            get { return _parameters; }
        }
    }
}

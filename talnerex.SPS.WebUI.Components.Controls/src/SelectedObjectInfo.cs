/*
 * Holds the class, object and type Guids, display text and state of one selected object, and is
 * marked serializable. The full constructor fills every field, and the copy constructor hands its
 * source's property values to it.
 */
namespace talnerex.SPS.WebUI.Components.Controls {
    using System;


    [Serializable]
    public class SelectedObjectInfo {
        private Guid _objectClassId;
        private Guid _objectId;
        private Guid _objectTypeId;
        private string _displayString;
        private int? _state;

        public SelectedObjectInfo() {}

        /// <summary>
        /// State is read through its getter, so a source with no state yields a copy whose state is
        /// 0.
        /// </summary>
        public SelectedObjectInfo(SelectedObjectInfo objInfo) : this(objInfo.ObjectClassID, objInfo.ObjectID, objInfo.ObjectTypeID, objInfo.DisplayString, objInfo.State) {}

        public SelectedObjectInfo(Guid objectClassID, Guid objectID, Guid objectTypeID, string displayStr, int? state) {
            ObjectClassID = objectClassID;
            ObjectID = objectID;
            ObjectTypeID = objectTypeID;
            // Only this constructor turns null into empty text; the setter and the parameterless
            // constructor can still leave DisplayString null.
            if (displayStr == null) DisplayString = string.Empty; else DisplayString = displayStr;
            State = state;
        }

        #region Properties

        public Guid ObjectClassID {
            get { return _objectClassId; }
            set { _objectClassId = value; }
        }

        public Guid ObjectID {
            get { return _objectId; }
            set { _objectId = value; }
        }

        public Guid ObjectTypeID {
            get { return _objectTypeId; }
            set { _objectTypeId = value; }
        }

        public string DisplayString {
            get { return _displayString; }
            set { _displayString = value; }
        }

        public int? State {
            // Never returns null even though the type is nullable: after State = null, reading
            // State gives 0.
            get { return !_state.HasValue ? 0 : _state; }
            set { _state = value; }
        }
        #endregion
    }
}

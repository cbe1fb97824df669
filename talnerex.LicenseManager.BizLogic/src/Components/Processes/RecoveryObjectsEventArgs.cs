/*
 * Event data pairing a recovery target with the action to apply to it, both given at construction
 * and replaceable afterwards through the settable properties.
 */
using System;

namespace talnerex.LicenseManager.BizLogic.Components.Processes
{
    [Serializable]
    public class RecoveryObjectsEventArgs : EventArgs
    {
        private RecoveryTarget _target;
        private RecoveryAction _action;

        public RecoveryObjectsEventArgs(RecoveryTarget target, RecoveryAction action)
        {
            _target = target;
            _action = action;
        }


        public RecoveryTarget Target
        {
            get { return _target; }
            // Setters change this shared instance, so every holder of the same event args sees the
            // new value.
            set { _target = value; }
        }

        public RecoveryAction Action
        {
            get { return _action; }
            set { _action = value; }
        }
    }
}

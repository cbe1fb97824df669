/*
 * Adds caller-supplied update and cancel callbacks to a process record. Update and Cancel pass the
 * instance itself to whichever callback is set, and do nothing when it is unset.
 */
using System;

namespace Valnonex.Contracts.Common
{
    public class BackgroundProcess : BackgroundProcessInfo
    {
        private Action<BackgroundProcessInfo> _cancelAction;
        private Action<BackgroundProcessInfo> _updateAction;

        public bool IsFinished => FinishTime != null;

        public Action<BackgroundProcessInfo> UpdateAction
        {
            set => _updateAction = value;
        }

        public Action<BackgroundProcessInfo> CancelAction
        {
            set
            {
                _cancelAction = value;
                // Keeps Cancelable in step with the callback, so assigning null marks the process
                // as not cancelable.
                Cancelable = _cancelAction != null;
            }
        }

        public void Update()
        {
            _updateAction?.Invoke(this);
        }

        public void Cancel()
        {
            _cancelAction?.Invoke(this);
        }
    }
}

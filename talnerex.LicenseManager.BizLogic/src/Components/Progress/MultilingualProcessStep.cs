/*
 * Keeps one step of a process in language-neutral form: a resource-string name, a state, a
 * percentage, the current-operation text, the last error and detail items. Localize turns it into
 * a ProcessStep and converts the error and every detail item through their own Localize methods. A
 * new step starts as Pending.
 */
namespace talnerex.LicenseManager.BizLogic.Components.Progress
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Common.DataContracts;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class MultilingualProcessStep
    {
        private MultilingualProcessItemCollection _details;
        private ProcessStepState _state;
        private int _progress;
        private string _currentOperation;
        private MultilingualProcessError _lastError;
        private ResourceString _nameResId;

        public MultilingualProcessStep()
        {
            _state = ProcessStepState.Pending;
        }

        public MultilingualProcessStep(ResourceString nameResId)
            : this()
        {
            _nameResId = nameResId;
        }

        public ResourceString Name
        {
            get => _nameResId;
            set => _nameResId = value;
        }

        public ProcessStepState State
        {
            get => _state;
            set => _state = value;
        }

        /// <summary>
        /// The collection is created on first read, so callers can add items without assigning one,
        /// and Localize can iterate even when nothing was added.
        /// </summary>
        public MultilingualProcessItemCollection Details => _details ?? (_details = new MultilingualProcessItemCollection());

        public int Progress
        {
            get => _progress;
            set
            {
                // Both 0 and 100 are allowed, while a value such as 101 or -1 throws and leaves
                // the previous percentage in place.
                if (value < 0 || value > 100)
                {
                    throw new ArgumentOutOfRangeException("Value", "Progress value must be between 0% and 100%");
                }
                _progress = value;
            }
        }

        public string CurrentOperation
        {
            get => _currentOperation;
            set => _currentOperation = value;
        }

        public MultilingualProcessError Error
        {
            get => _lastError;
            set => _lastError = value;
        }

        public ProcessStep Localize()
        {
            // A null Name becomes an empty string and a null Error stays null, while the other
            // values pass through unchanged.
            var processStep = new ProcessStep
            {
                Name = Name != null ? Name.ToString() : string.Empty,
                State = State,
                CurrentOperation = CurrentOperation,
                Error = Error?.Localize(),
                Progress = Progress,
            };

            foreach(MultilingualProcessItem details in Details)
            {
                processStep.Details.Add(details.Localize());
            }

            return processStep;
        }
    }
}

using System;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    /// <summary>
    /// A step of a process as the progress display shows it: its id, its name and its image.
    /// </summary>
    public class WorkflowVisualStepInfo
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Image { get; set; }
    }
}

/*
 * An ordered, serializable list of process steps with the standard Collection behaviour.
 */
namespace talnerex.LicenseManager.BizLogic.Components.Progress
{
    using System;
    using System.Collections.ObjectModel;

    [Serializable]
    public class MultilingualProcessStepCollection : Collection<MultilingualProcessStep>
    {
    }
}

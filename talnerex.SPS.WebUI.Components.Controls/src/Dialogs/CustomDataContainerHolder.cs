using System;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    /// <summary>
    /// EXTRA CLASS FOR SESSION VARIABLE (with [NonSerialized]):
    /// 
    /// CustomData is not used only when parametrized via Ajax but also via "classic" ViewState when doing
    /// an ordinary HTTP POST etc. To be as fast as possible the CustomData object (CustomDataContainer)
    /// should not be serialized. Storing it into the ViewState and then later in the Session has
    /// proven to be too slow because it is serialized and deserialized 3 or 5 times.
    /// Therefore the CustomData object is directly stored into the Session using this class instead of
    /// serializing first.
    /// </summary>
    [Serializable]
    public class CustomDataContainerHolder
    {
        /// <summary>
        /// NonSerialized, so the container lives only in in-process session storage; after
        /// serialization it comes back null and the getter of CustomDataContainerAtt then creates a
        /// new one.
        /// </summary>
        [NonSerialized]
        public CustomDataContainer CustomDataContainer;

        public CustomDataContainerHolder()
        {
        }

        public CustomDataContainerHolder(CustomDataContainer customDataContainer)
        {
            CustomDataContainer = customDataContainer;
        }
    }
}

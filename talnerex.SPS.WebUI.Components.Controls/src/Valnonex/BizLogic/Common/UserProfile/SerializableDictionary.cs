using System;
using System.Collections.Generic;

namespace Valnonex.BizLogic.Common.UserProfile
{
    /// <summary>A dictionary kept as a user profile property (the profile stores it as JSON).</summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public SerializableDictionary()
        {
        }

        protected SerializableDictionary(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}

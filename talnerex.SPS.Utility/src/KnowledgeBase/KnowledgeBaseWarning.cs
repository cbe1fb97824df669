/*
 * Describes knowledge base warnings and creates them. KnowledgeBaseWarning holds a title, a
 * description, an optional code and a severity. It computes HelpLink on each read by passing the
 * code to its URL wrapper. The wrapper field is left out of serialization and restored by the
 * OnDeserialized callback. KnowledgeBaseWarningFactory, reached through its single Instance,
 * forwards to the three constructors and builds a test warning whose title and message come from
 * resources.
 */
using System;
using System.Runtime.Serialization;
using ResType = Valnonex.Resources.ResHelper;
using GRM = Valnonex.Resources.GRM;

namespace talnerex.SPS.Utility.KnowledgeBase
{
    [Serializable]
    public class KnowledgeBaseWarning
    {
        /// <summary>
        /// Leaves KnowledgeBaseWarningCode null and Severity at the enum's default value. The other
        /// two constructors chain here first and then each set one more member.
        /// </summary>
        public KnowledgeBaseWarning(string title, string description)
        {
            Title = title;
            Description = description;
        }

        /// <summary>
        /// The only constructor that sets a code. Without it, HelpLink passes null to the wrapper.
        /// </summary>
        public KnowledgeBaseWarning(string warningCode, string title, string description) : this(title, description)
        {
            KnowledgeBaseWarningCode = warningCode;
        }

        /// <summary>
        /// Sets the severity but no code, so no constructor sets both. Severity can still be
        /// assigned later through its public setter.
        /// </summary>
        public KnowledgeBaseWarning(string title, string description, KnowledgeBaseWarningSeverityEnum severity) : this(title, description)
        {
            Severity = severity;
        }
        /// <summary>
        /// Get or set warning title.
        /// </summary>
        public String Title { get; set; }
        /// <summary>
        /// Get or set warning description.
        /// </summary>
        public String Description { get; set; }
        /// <summary>
        /// Get or set <see cref="KnowledgeBaseWarningSeverityEnum"/>
        /// </summary>
        public KnowledgeBaseWarningSeverityEnum Severity { get; set; }

        /// <summary>
        /// Get help link for the warning.
        /// </summary>
        public string HelpLink { get { return KnowledgeBaseUrlWrapper.PrepareHelpUrl(KnowledgeBaseWarningCode); } }

        /// <summary>
        /// The private setter means the code cannot change after construction. Its backing field is
        /// serialized along with the other auto-properties.
        /// </summary>
        public string KnowledgeBaseWarningCode { get; private set; }
        public IKnowledgeBaseUrlWrapper KnowledgeBaseUrlWrapper { get { return _knowledgeBaseUrlWrapper; } set { _knowledgeBaseUrlWrapper = value; } }
        
        #region Privates
        /// <summary>
        /// The formatter skips this field. Field initializers do not run when a [Serializable]
        /// object is deserialized, so without the callback below the field would be null and
        /// reading HelpLink would throw.
        /// </summary>
        [NonSerialized]
        private IKnowledgeBaseUrlWrapper _knowledgeBaseUrlWrapper = talnerex.SPS.Utility.KnowledgeBase.KnowledgeBaseUrlWrapper.Instance;

        /// <summary>
        /// Runs after the formatter has filled the other fields and points the wrapper back at the
        /// shared instance. Any wrapper assigned before serialization is not carried over.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            _knowledgeBaseUrlWrapper = talnerex.SPS.Utility.KnowledgeBase.KnowledgeBaseUrlWrapper.Instance;
        }
        #endregion
    }

    /// <summary>
    /// Uses the same lazily created singleton pattern as KnowledgeBaseErrorsFactory. Each warning
    /// takes its wrapper from its own field initializer, not from this factory.
    /// </summary>
    public class KnowledgeBaseWarningFactory
    {
        #region [Knowledge base errors ids]
        private static readonly ResType ResHelper = GRM.GetHelper(typeof(KnowledgeBaseWarningFactory));

        #region KnowledgeBaseWarningCode: 02xx
        /// <summary>
        /// Code of the 02xx range. The test warning is the only one this factory builds with a code
        /// of its own.
        /// </summary>
        private static readonly string KnowledgeBaseTestConstant = "0200";
        #endregion
        
        public static readonly string AppFabricConfiguration = "1000";

        #endregion

        #region Singletone

        private class SingletoneProvider
        {
            static SingletoneProvider() { }
            internal static KnowledgeBaseWarningFactory _instance = new KnowledgeBaseWarningFactory();
        }


        private KnowledgeBaseWarningFactory() { }
        #endregion

        #region Properties

        /// <summary>
        /// Singletone.
        /// </summary>
        public static KnowledgeBaseWarningFactory Instance => SingletoneProvider._instance;

        /// <summary>
        /// Class that help wrap up url on knowledge base's Help.
        /// </summary>
        public IKnowledgeBaseUrlWrapper KnowledgeBaseUrlWrapper { get { return _knowledgeBaseUrlWrapper; } set { _knowledgeBaseUrlWrapper = value; } }
        #endregion

        #region Members
        private static string GetMessage(string resourceKey, params object[] formatArguments)
        {
            return ResHelper.GetTypeString(resourceKey, formatArguments);
        }

        /// <summary>
        /// These overloads map one to one onto the warning constructors. With three strings the
        /// code overload is chosen; the severity overload needs an enum value as its third
        /// argument.
        /// </summary>
        public KnowledgeBaseWarning Create(string title, string message)
        {
            return new KnowledgeBaseWarning(title, message);
        }

        public KnowledgeBaseWarning Create(string knowledgeBaseWarningCode, string title, string message)
        {
            return new KnowledgeBaseWarning(knowledgeBaseWarningCode, title, message);
        }

        public KnowledgeBaseWarning Create(string title, string message, KnowledgeBaseWarningSeverityEnum severity)
        {
            return new KnowledgeBaseWarning(title, message, severity);
        }

        /// <summary>
        /// The title and message are both looked up in resources without format arguments, under
        /// code "0200".
        /// </summary>
        public KnowledgeBaseWarning CreateTestWarning()
        {
            return new KnowledgeBaseWarning(KnowledgeBaseTestConstant, GetMessage("Warning_Title_Test"), GetMessage("Warning_Message_Test"));
        }
        #endregion

        #region Privates
        private IKnowledgeBaseUrlWrapper _knowledgeBaseUrlWrapper = talnerex.SPS.Utility.KnowledgeBase.KnowledgeBaseUrlWrapper.Instance;
        #endregion
    }
}

/*
 * Static helpers that walk up the control tree to the first ancestor implementing
 * ICustomDataContainer, or ICustomDataContainerAtt for the second group, and get or set
 * ICustomData there. The starting control itself is never tested, only its parents. Overloads
 * without a key use the starting control's ClientID, while keyed overloads use the given key. When
 * no such ancestor exists, every getter and setter returns null. The keyed setters also return
 * null, without storing anything, for a null or empty key.
 */
using System.Web.UI;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    public class SPSCustomDataContainerHelper
    {
        public static ICustomData GetCustomData(Control ctrl)
        {
            // ClientID is read before the loop because ctrl is reassigned while walking up.
            string name = ctrl.ClientID;

            // Stops at the first ancestor that is a container or at the root. After the loop
            // ctrl.Parent is either the container or null.
            while (ctrl.Parent != null && !(ctrl.Parent is ICustomDataContainer))
                ctrl = ctrl.Parent;

            ICustomDataContainer container = ctrl.Parent as ICustomDataContainer;

            return container == null ? null : container.GetCustomData(name);
        }

        public static ICustomData GetCustomData(Control ctrl, string key)
        {
            while (ctrl.Parent != null && !(ctrl.Parent is ICustomDataContainer))
                ctrl = ctrl.Parent;

            ICustomDataContainer container = ctrl.Parent as ICustomDataContainer;

            return container == null ? null : container.GetCustomData(key);
        }

        public static ICustomData SetCustomData(Control ctrl, ICustomData customData)
        {
            string name = ctrl.ClientID;

            while (ctrl.Parent != null && !(ctrl.Parent is ICustomDataContainer))
                ctrl = ctrl.Parent;

            ICustomDataContainer container = ctrl.Parent as ICustomDataContainer;

            if (container == null)
                return null;
            else
                return container.SetCustomData(name, customData);
        }

        public static ICustomData SetCustomData(Control ctrl, string key, ICustomData customData)
        {
            while (ctrl.Parent != null && !(ctrl.Parent is ICustomDataContainer))
                ctrl = ctrl.Parent;

            ICustomDataContainer container = ctrl.Parent as ICustomDataContainer;

            // Only the keyed setter rejects a null or empty key. The unkeyed setter uses ClientID
            // directly.
            if (container == null || key == null || key == string.Empty)
                return null;
            else
                return container.SetCustomData(key, customData);
        }

        #region IGenericCustomDataContainerAtt
        /// <summary>
        /// Same walk as above, but against ICustomDataContainerAtt and its GetCustomDataAtt and
        /// SetCustomDataAtt methods.
        /// </summary>
        public static ICustomData GetCustomDataAtt(Control ctrl)
        {
            string name = ctrl.ClientID;

            while (ctrl.Parent != null && !(ctrl.Parent is ICustomDataContainerAtt))
                ctrl = ctrl.Parent;

            ICustomDataContainerAtt container = ctrl.Parent as ICustomDataContainerAtt;

            return container == null ? null : container.GetCustomDataAtt(name);
        }

        public static ICustomData GetCustomDataAtt(Control ctrl, string key)
        {
            while (ctrl.Parent != null && !(ctrl.Parent is ICustomDataContainerAtt))
                ctrl = ctrl.Parent;

            ICustomDataContainerAtt container = ctrl.Parent as ICustomDataContainerAtt;

            return container == null ? null : container.GetCustomDataAtt(key);
        }

        public static ICustomData SetCustomDataAtt(Control ctrl, ICustomData customData)
        {
            string name = ctrl.ClientID;

            while (ctrl.Parent != null && !(ctrl.Parent is ICustomDataContainerAtt))
                ctrl = ctrl.Parent;

            ICustomDataContainerAtt container = ctrl.Parent as ICustomDataContainerAtt;

            if (container == null)
                return null;
            else
                return container.SetCustomDataAtt(name, customData);
        }

        public static ICustomData SetCustomDataAtt(Control ctrl, string key, ICustomData customData)
        {
            while (ctrl.Parent != null && !(ctrl.Parent is ICustomDataContainerAtt))
                ctrl = ctrl.Parent;

            ICustomDataContainerAtt container = ctrl.Parent as ICustomDataContainerAtt;

            if (container == null || key == null || key == string.Empty)
                return null;
            else
                return container.SetCustomDataAtt(key, customData);
        }
        #endregion
    }
}

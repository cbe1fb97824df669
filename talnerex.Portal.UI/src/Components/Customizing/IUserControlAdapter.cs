/*
 * Contract for adapters attached to a BaseUserControl: initialization with the control, load,
 * pre-render and child-control hooks, and a string lookup by key.
 */
using talnerex.Portal.UI.Components;

namespace talnerex.Portal.UI.Components.Customizing
{

    public interface IUserControlAdapter
    {

        BaseUserControl BaseControl { get; }
        void Initilize(BaseUserControl baseControl);
        void OnLoadEnd();
        void OnPreRenderEnd();
        void OnCreateChildControl();
        string GetPageString(string key);

    }
}

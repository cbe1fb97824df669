using System;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.UI.Components.Customizing;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.UI
{        
   /// <summary>
   /// Base for portal user controls that wires in an optional customizing adapter, resolves page
   /// strings and supports back navigation.
   /// </summary>
   [Themeable(true)]
    public abstract class BaseUserControl : UserControl
    {
       private readonly Assembly _resourceAssembly;
       private readonly String _pageName;

       public abstract HtmlTable MainTableControl { get; }

       public string PageName
       {
          get { return _pageName; }
        }

        public virtual PortalButton BackButton
        {
            get { return null; }
        }
        public virtual Control ButtonsContainer
        {
            get { return null; }
        }
        /// <summary>
        /// Set this property to the full typename to load/instantiate the adapter class. 
        /// The corresponding assembly has to be deployed in advance.
        /// This property should be set in the constructor of the inheriting class.
        /// Deployment:
        /// - Deployed Assembly in
        /// <application>/bin<br/>
        /// </summary>
        public string ControlAdapterFullTypeName { get; set; }

        /// <summary>
        /// Sets the url to a custom user control which has to implement the interface IUserControlAdapter.
        /// The control will be instantiated and used the same way as a configured adapter (typename).
        /// This property should be set in the constructor of the inheriting class. 
        /// Deployment:
        /// - user control deployed in Client.Portal/UserControls
        /// </summary>
        public string CustomizingAdapterUserControlUrl { get; set; }


        protected IUserControlAdapter _customizingAdapter;
        public IUserControlAdapter CustomizingAdapter
        {
            get
            {
                return this._customizingAdapter;
            }
            set
            {
                this._customizingAdapter = value;
            }
        }

        public BaseUserControl()
        {
            // Uses the base type because the runtime type of a markup user control is the
            // generated subclass; its base is the code behind class whose name and assembly hold
            // the resources.
            Type type = this.GetType().BaseType;
            _pageName = type.FullName;
            _resourceAssembly = type.Assembly;
        }

        protected override void OnInit(EventArgs e)
        {
           // The adapter is created before base init so it is available to every later lifecycle
           // step.
           InitializeAdapter();
            if (BackButton != null)
                BackButton.Click += BackButton_Click;
            base.OnInit(e);
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            if (CustomizingAdapter != null)
                CustomizingAdapter.OnCreateChildControl();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (CustomizingAdapter != null)
                CustomizingAdapter.OnLoadEnd();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            RegisterScripts();
            if (CustomizingAdapter != null)
                CustomizingAdapter.OnPreRenderEnd();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // An adapter that is itself a control is rendered after this control's own output.
            base.Render(writer);
            Control adapterControl = this.CustomizingAdapter as Control;
            if (adapterControl != null)
            {
                adapterControl.RenderControl(writer);
            }
        }

        private void BackButton_Click(object sender, EventArgs e)
        {
            NavigateBack();
        }

       
        private void InitializeAdapter()
        {
            // Only one of the two adapter sources may be set; setting both throws after the type
            // based adapter has already been created.
            bool adapterTypeDeclared =  !string.IsNullOrEmpty(ControlAdapterFullTypeName);
            bool adapterUserControlDeclared =  !string.IsNullOrEmpty(CustomizingAdapterUserControlUrl);

            // first: try to load and instanciate type
            if (adapterTypeDeclared)
            {
                try
                {
                    Type t = Type.GetType(ControlAdapterFullTypeName);
                    Object instantiatedObject = Activator.CreateInstance(t);

                    // pre-condition: the instantiate object has to implement IUserControlAdapter interface
                    if (instantiatedObject is IUserControlAdapter)
                    {
                        this.CustomizingAdapter = instantiatedObject as IUserControlAdapter;
                        this.CustomizingAdapter.Initilize(this);
                    }
                    else
                    {
                        throw new Exception("The declared Adapter type does not inheritted from the appropriate class.");
                    }
                }
                catch
                {
                    LogHelper.WriteFormat(LogType.ERROR, "Cannot create instance of the type \"{0}\" which is declared as adapter class for User Control {1} ", ControlAdapterFullTypeName, this.PageName);
                    // Adapter load failures are logged with the control name and then rethrown, so
                    // a misconfigured adapter stops the page.
                    throw;
                }
            }

                // second: try to load
            else if (adapterUserControlDeclared)
            {
                // A loaded control that does not implement IUserControlAdapter leaves no adapter
                // set, with no error.
                CustomizingAdapter = this.Page.LoadControl(CustomizingAdapterUserControlUrl) as IUserControlAdapter;
                if (CustomizingAdapter != null)
                {
                    CustomizingAdapter.Initilize(this);
                }
            }

            // error: type as well as user control declared
            if (adapterTypeDeclared && adapterUserControlDeclared)
            {
                throw new Exception("Customizing adapter is declared twice by 'ControlAdapterFullTypeName' and 'CustomizingAdapterUserControlUrl'.");
            }
        }

        /// <summary>
        /// An adapter string, when non empty, overrides the resource string with the same id.
        /// </summary>
        public virtual String GetPageString(String id)
        {
            if (CustomizingAdapter != null)
            {
                String pageString = CustomizingAdapter.GetPageString(id);
                if (!String.IsNullOrEmpty(pageString))
                    return pageString;
            }
            return GRM.GetString(this._resourceAssembly, this._pageName, id);
        }

        /// <summary>
        /// This overload does not ask the adapter and formats the resource string only.
        /// </summary>
        public virtual String GetPageString(String id, params Object[] args)
        {
            return GRM.GetFormat(GRM.GetString(this._resourceAssembly, this._pageName, id), args);
        }

        /// <summary>
        /// Does nothing when the page is not a BasePage.
        /// </summary>
        public void NavigateBack()
        {
            if (this.Page is BasePage)
            {
                ((BasePage)this.Page).NavigateBack();
            }
        }

        protected virtual void RegisterScripts()
        {
        }

        protected void OnDataSubmitting(object data)
        {
            ISubmitDataAdapter submitAdapter = CustomizingAdapter as ISubmitDataAdapter;
            if (submitAdapter != null)
            {
                submitAdapter.OnSubmitting(data);
            }
        }

        protected void OnDataSubmitted(object data)
        {
            ISubmitDataAdapter submitAdapter = CustomizingAdapter as ISubmitDataAdapter;
            if (submitAdapter != null)
            {
                submitAdapter.OnSubmitted(data);
            }
        }

        /// <summary>
        /// Validates the <see cref="data"/>
        /// Check the <see cref="OnValidate"/> to do additional validation.
        /// </summary>
        /// <param name="data"></param>
        protected bool SubmitDataValidate(object data)
        {
            bool isValid = this.OnValidate(data);
            if (isValid)
            {
                ISubmitDataAdapter submitAdapter = CustomizingAdapter as ISubmitDataAdapter;
                isValid = submitAdapter != null ? submitAdapter.Validate(data) : true;
            }
            return isValid;
        }

        /// <summary>
        /// Implement \ overwrite this function to make additional validation after 
        /// the user controll validation has succeded.
        /// </summary>
        /// <param name="data">The validated Data</param>
        /// <returns></returns>
        protected virtual bool OnValidate(object data)
        {
            return true;
        }

        /// <summary>
        /// Lets a submit adapter supply a derived data contract; without one a plain new instance
        /// is returned.
        /// </summary>
        protected T CreateCustomDataContractObject<T>() where T : class, new()
        {
            if (CustomizingAdapter != null && CustomizingAdapter is ISubmitDataAdapter)
            {
                return (CustomizingAdapter as ISubmitDataAdapter).CreateCustomDataContractObject<T>();
            }
            else
                return new T();
        }
    }  
}

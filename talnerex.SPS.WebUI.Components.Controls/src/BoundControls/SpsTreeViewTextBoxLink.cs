/*
 * Binds the selected fragment GUID of a tree-view text-box link to a single reference attribute,
 * named by SpsClass and SpsAttribute, on the SPSObject held by the enclosing bound-controls
 * container. OnInit applies the container's security check and subscribes to fragment changes.
 * OnLoad reads the stored reference into SpsFragmentID and subscribes to the container's
 * data-object events. Each fragment change and each PreRender writes SpsFragmentID back through
 * UpdateAttribute, and RefreshControl rereads the stored value after an Apply or Refresh event.
 * Errors during load and write are traced and, on a BaseWebForm page, also shown as a startup
 * alert.
 */
using System;
using System.Diagnostics;

using System.ComponentModel;
using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Components.Forms;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.Utility;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	public class SpsTreeViewTextBoxLink : TreeViewTextBoxLink, ISPSAttributeControl, ISPSControl
	{
		private string _objectTypeName; 
		private string _objectAttributeName;
		private string _objectClassName;


        #region ISPSAttributeControl Members

		[Browsable(true),
		 Category("SPS Data Source"),
		 Description("The object type within the SPS database that is to be bound to the control.")]
		public string SpsType
		{
			get
			{
				return _objectTypeName;
			}
			set
			{
				_objectTypeName = value;
			}
		}

		[Browsable(true),
		 Category("SPS Data Source"),
		 Description("The object class that contains the attribute to be bound to the control.")]
		public string SpsClass
		{
			get
			{
				return _objectClassName;
			}
			set
			{
				_objectClassName = value;
			}
		}

		[Browsable(true),
		 Category("SPS Data Source"),
		 Description("The attribute to be bound to the control.")]
		public string SpsAttribute
		{
			get
			{
				return _objectAttributeName;
			}
			set
			{
				_objectAttributeName = value;
			}
		}

        public bool IsValid
        {
            // RefreshControl uses this result to choose between loading the stored value and
            // forcing the control read-only.
            get { return SPSObjectBoundValidator.IsValid(this); }
        }

        public SPSObject DataObject
        {
            get
            {
                // Null when no container encloses the control.
                ISPSBoundControlsContainer container = SPSBoundControlsContainerHelper.GetContainer(this);
                if (container != null)
                    return container.SpsObject;
                
                return null;
            }
        }

        protected ISPSBoundControlsContainer Container
        {
            get
            {
                // The container is looked up again on each access rather than cached.
                return SPSBoundControlsContainerHelper.GetContainer(this);
            }
        }

        public virtual void RefreshControl()
        {
            if (!this.Page.IsCallback)
            {
                if (IsValid)
                {
                    // A null or DBNull value clears SpsFragmentID.
                    object val = DataObject[_objectClassName][_objectAttributeName];
                    if ((val != null) && (!(val is DBNull)))
                    {
                        // A value that does not parse as a GUID also falls back to Guid.Empty.
                        SpsFragmentID = ConvertHelper.ParseGuid(val, System.Guid.Empty);
                    }
                    else
                    {
                        SpsFragmentID = System.Guid.Empty;
                    }
                }
                else
                {
                    // An invalid binding leaves SpsFragmentID unchanged and only locks the
                    // control.
                    this.ReadOnly = true;
                }
            }
        }

        #endregion
        #region TreeViewTextBoxLink	
        protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

            // The compound OR means the security check can only make the control read-only; it
            // never clears a ReadOnly that was already set.
            this.ReadOnly |= SPSBoundControlsContainerHelper.GetContainer(this).CheckSecurity(this);

            // Each fragment change is written into the data object straight away, not only at
            // PreRender.
            FragmentReferencedChanged += new FragmentReferencedChangedHandler(SpsTreeViewTextBoxLink_FragmentReferencedChanged);

            SPSBoundControlsHelper.UpdateRequiredState<SpsTreeViewTextBoxLink>(this, null);
		}

        private void SpsTreeViewTextBoxLink_FragmentReferencedChanged(object sender, Guid fragmentID)
        {
            UpdateAttribute();
        }

        protected virtual  void RegisterStartupAlert(Exception error)
        {
            // Pages that are not a BaseWebForm get no alert, so the error is then only recorded by
            // the caller's Trace.WriteLine.
            BaseWebForm baseWebForm = Page as BaseWebForm;
            if (baseWebForm != null)
                baseWebForm.RegisterStartupAlert(error);
        }

        private void UpdateAttribute()
        {
            try
            {
                // Constraint checking is switched off on the whole data set before the reference
                // changes, and this method does not switch it back on.
                DataObject.ObjectDataSet.EnforceConstraints = false;

                if (SpsFragmentID != Guid.Empty)
                {
                    // SetRef runs only when the stored ID differs from the selection. For example,
                    // if both are the same GUID, the data object is left untouched.
                    if (DataObject.GetRefSingleID(SpsClass, SpsAttribute) != SpsFragmentID)
                    {
                        DataObject.SetRef(SpsClass, SpsAttribute, SpsFragmentID);
                    }
                }
                else
                {
                    // An empty selection clears the stored reference.
                    DataObject.ClearRef(SpsClass, SpsAttribute);
                    SpsFragmentID = Guid.Empty;
                }

            }
            catch (Exception exception)
            {
                Trace.WriteLine(exception);
                RegisterStartupAlert(exception);
            }
        }
		
        protected override void OnLoad(EventArgs e)
        {
            try
            {
                // These exceptions are caught below. A missing SpsClass or SpsAttribute therefore
                // becomes an alert, and base.OnLoad and the container subscription are skipped.
                if (string.IsNullOrEmpty(SpsClass))
                    throw new ArgumentException("SpsClass");

                if (string.IsNullOrEmpty(SpsAttribute))
                    throw new ArgumentException("SpsAttribute");

                // Only DBNull is excluded here. The value's text is then parsed, and text that is
                // not a GUID yields Guid.Empty.
                if (DataObject[SpsClass][SpsAttribute] != System.DBNull.Value)
                {
                    this.SpsFragmentID = ConvertHelper.ParseGuid(DataObject[SpsClass][_objectAttributeName].ToString(), Guid.Empty);
                }

                base.OnLoad(e);

                if (Container != null)
                {
                    // The handler is attached on every load, after base.OnLoad has run.
                    Container.DataObjectChanged += new DataObjectChangedEventHandler(Container_DataObjectChanged);
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine(exception);
                RegisterStartupAlert(exception);
            }
        }

        private void Container_DataObjectChanged(object sender, DataObjectChangedEventArgs e)
        {
            // All other control events are ignored.
            if (e.ControlEvent == ControlEvent.ApplyFired || e.ControlEvent == ControlEvent.RefreshFired)
            {
                RefreshControl();
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // With SpsClass Doc and SpsAttribute Owner, this sets GlobalVar to g_Doc_Owner.
            Attributes.Add("GlobalVar", string.Format("g_{0}_{1}", SpsClass, SpsAttribute));
          
            // Writes the current selection into the data object before the base PreRender runs.
            UpdateAttribute();

            base.OnPreRender(e);
            Attributes["ClassName"] = this.SpsClass;
            Attributes["AttributeName"] = this.SpsAttribute;
        }

        #endregion
    }
}

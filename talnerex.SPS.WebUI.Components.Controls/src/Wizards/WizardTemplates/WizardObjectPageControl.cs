/*
 * Wizard page control that works out which object it edits and saves it when the step completes.
 * The object's type comes from a DataForm type name in the query string, or else from the first
 * object selected in UserData, or else from the base class. Write access is checked attribute by
 * attribute through CheckSecurity. On completion the object is updated, and then the workflow
 * named in the TargetWorkflow query string value is started with one context per selected object,
 * optionally under the business-logic security context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Valnonex.Services.Client;
using Valnonex.ServiceRepository.Contracts;
using Valnonex.ServiceRepository.Contracts.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;

namespace talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates
{
    public class WizardObjectPageControl : WizardDataPageControl<ObjectData>
    {
        private const string ExternalObjectTypeName = "DataForm";
        private const string TargetWorkflowName = "TargetWorkflow";

        private string _externalObjectType;
        private string _targetWorkflow;

        public override bool RequiresDataContext
        {
            get { return true; }
        }

        /// <summary>
        /// The object is saved first and the workflow is started afterwards, with
        /// SpsObject.ObjectID passed as DataForm in each context.
        /// </summary>
        protected override void OnComplete()
        {
            this.SpsObject.Update();
            RunWorkflow(TargetWorkflow);
            base.OnComplete();
        }

        /// <summary>
        /// Cached from the DataForm query string value; an empty result is not cached, so the query
        /// string is read again on the next access.
        /// </summary>
        public string ExternalObjectType
        {
            get
            {
                if (string.IsNullOrEmpty(_externalObjectType))
                {    
                    _externalObjectType = ConvertHelper.ParseString(Request.QueryString[ExternalObjectTypeName], string.Empty);
                }
                return _externalObjectType;
            }
        }

        /// <summary>
        /// Cached the same way as ExternalObjectType, from the TargetWorkflow query string value.
        /// </summary>
        public string TargetWorkflow
        {
            get
            {
                if (string.IsNullOrEmpty(_targetWorkflow))
                {
                    _targetWorkflow = ConvertHelper.ParseString(Request.QueryString[TargetWorkflowName], string.Empty);
                }
                return _targetWorkflow;
            }
        }

        public bool IsWorkflowBusinessContext
        {
            get { return ConvertHelper.ParseBool(Request.QueryString["IsWorkflowBusinessContext"], false); }
        }

        /// <summary>
        /// Order of precedence: a DataForm type in the query string gives Guid.Empty, otherwise the
        /// first selected object's id is used, otherwise the base value.
        /// </summary>
        public override Guid ObjectID
        {
            get
            {
                if (!String.IsNullOrEmpty(ExternalObjectType))
                {
                    return Guid.Empty;
                }
                if (this.UserData.SelectObjects.Count > 0)
                {
                    return this.UserData.SelectObjects[0].ObjectId;
                }

                return base.ObjectID;
            }
        }

        /// <summary>
        /// Same order of precedence as ObjectID, except that the DataForm type name is resolved to
        /// a type id; if the result is empty, InvalidDataException is thrown.
        /// </summary>
        public override Guid ObjectTypeID
        {
            get 
            {
                Guid ci;
                if (!String.IsNullOrEmpty(ExternalObjectType))
                {
                    ci = SPSDataEngineSchemaReader.TypeGetIDFromName(ExternalObjectType);
                }
                else
                {
                    if (this.UserData.SelectObjects.Count > 0)
                    {
                        ci = UserData.SelectObjects[0].TypeId;
                    }
                    else
                    {
                        ci = base.ObjectTypeID;
                    }
                }

                if (ci == Guid.Empty) throw new InvalidDataException(String.Format("Configuration Item is not specified. Make sure that querystring parameter '{0}' is defined.", ExternalObjectType));
                return ci;
            }
        }

        /// <summary>
        /// Returns true when the control is to be denied. Read-only controls are always denied, and
        /// without a DataObject that is the only check. A missing class or attribute name counts as
        /// no rights, and any rights without the CanWrite bit deny, because (CanWrite &amp; rights)
        /// is then None.
        /// </summary>
        public override bool CheckSecurity(ISPSAttributeControl control)
        {
            ISPSControl spsControl = control as ISPSControl;
            /* If control is read-only, deny access*/
            bool bControlDeniedAccess = (spsControl != null && spsControl.ReadOnly ? true : false);
            if (control.DataObject == null) return bControlDeniedAccess;
            /* fetch access rights or wizard object. check if control needs to be explicitely denied access */
            AccessRights rights = (string.IsNullOrEmpty(control.SpsClass) || string.IsNullOrEmpty(control.SpsAttribute))
                                      ? AccessRights.None
                                      : control.DataObject.AccessRights[control.SpsClass, control.SpsAttribute];
            if ((AccessRights.CanWrite & rights) == AccessRights.None)
            {
                bControlDeniedAccess = true;
            }
            return bControlDeniedAccess;
        }

        /// <summary>
        /// Always the first fragment.
        /// </summary>
        public override int FragmentIndex
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Does nothing without a workflow name. Builds one ObjectActionContext per selected
        /// object, all sharing one timestamp, the interactive user's fragment id and the saved
        /// object's id; when nothing is selected, a single context without an object id or type is
        /// used instead. Each context also yields a reference dependency built from its ID and CI.
        /// When IsWorkflowBusinessContext is set, the workflow is started inside an
        /// SpsBizLogicSecurityContext that is disposed right after the start call.
        /// </summary>
        private void RunWorkflow(string workflowName)
        {
            if (String.IsNullOrEmpty(workflowName)) return;
            var context = new List<ObjectActionContext>();
            DateTime now = DateTime.Now;
            foreach (FragmentInfo fragmentInfo in this.UserData.SelectObjects)
            {
                context.Add(new ObjectActionContext {
                    ID = fragmentInfo.ObjectId, 
                    CI = fragmentInfo.TypeId, 
                    Created = now, 
                    User = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID,
                    DataForm = SpsObject.ObjectID
                });
            }

            if (context.Count == 0)
            {
                context.Add(new ObjectActionContext
                {
                    Created = now,
                    User = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID,
                    DataForm = SpsObject.ObjectID
                });
            }

            var factory = new WorkflowFactory(workflowName);

            var dependencies = context.Select(contextItem => new ObjectReference { ObjectId = contextItem.ID, TypeId = contextItem.CI, Type = ObjectReference.ReferenceType.Reference }).ToArray();
            if (IsWorkflowBusinessContext)
            {
                using (new SpsBizLogicSecurityContext())
                {
                    LoggerManager.GetLogger().InfoFormat("Starting workflow '{0}' in bizlogic context ...", workflowName);
                    factory.StartWorkflow(new[] { new WorkflowArgument("ObjectContexts", context.ToArray()) }, dependencies);    
                }
            }
            else
            {
                LoggerManager.GetLogger().InfoFormat("Starting workflow '{0}' in user context ...", workflowName);
                factory.StartWorkflow(new[] { new WorkflowArgument("ObjectContexts", context.ToArray()) }, dependencies);    
            }
        }
    }
}

using System;
using System.Activities;
using System.ComponentModel;
using Valnonex.Contracts.Platform.Data;
using Valnonex.Workflows.Activities.Common;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Contracts;

namespace Valnonex.Workflows.Activities
{
    /// <summary>
    /// Class GetGlobalConfiguration.
    /// </summary>
    /// <userdoc>
    /// <img src="./Activities_samples.GetGlobalConfiguration_files/Get_Global_configuration_1.png" />
    /// The Get Global Configuration activity is used to get the value of specified global configuration. Found value is set to variable that passed in Result Argument.
    /// Global Configurations are for example the "Mail Address of System Notifications" or "Portal URL".
    /// 
    /// Currently next types of configurations are supported:
    /// 1. String -->  Result Argument must be of type string
    /// 2. Boolean --> Result Argument could be of type string or bool
    /// </userdoc>
    public sealed class GetGlobalConfiguration : ObjectReferenceActivity
    {
        /// <summary>
        /// <para>Configuration name is mandatory.</para>
        /// <para>Gets or sets the class of configuration attribute.</para>
        /// </summary>
        [Category("Output")]
        [RequiredArgument]
        [DisplayName("Config. Attribute")]
        public ObjectAttributeReference ConfigAttribute { get; set; }


        /// <summary>
        /// <para> Mandatory argument. </para>
        /// <para>Type of output variable is string.</para>
        /// <para>Result is string representation of requested global configuration.</para>
        /// </summary>
        [Browsable(false)]
        public OutArgument Result { get; set; }


        /// <summary>
        /// See MSDN.
        /// </summary>
        /// <param name="metadata"></param>
        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            // Result is the untyped OutArgument, so it is bound here to a runtime argument of its
            // own ArgumentType; otherwise the runtime cannot give it a value.
            base.CacheMetadata(metadata);

            if (Result != null)
            {
                var resultArgument = new RuntimeArgument("_Result", Result.ArgumentType, ArgumentDirection.Out);
                metadata.Bind(Result, resultArgument);
                metadata.AddArgument(resultArgument);
            }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="GetGlobalConfiguration"/> class.
        /// </summary>
        public GetGlobalConfiguration()
        {
            DisplayName = "Get Global Configuration";
        }


        /// <summary>
        /// When implemented in a derived class, performs the execution of the activity.
        /// </summary>
        /// <param name="context">The execution context under which the activity executes.</param>
        protected override void Execute(NativeActivityContext context)
        {
            // Missing configuration ends quietly without setting Result, even though both members
            // are marked required.
            if (ConfigAttribute == null || Result == null)
                return;

            var configAttribure = ConfigAttribute;

            var dataProvider = context.GetExtension<IExtensionExecutor>().Get<IDataReaderProvider>();

            var ext = context.GetExtension<IExtensionExecutor>();
            using (ext.CreateContextScope(context))
            {
                // The global configuration is read from a fixed settings object identified by this
                // Guid; the attribute expression picks the value.
                object data = dataProvider.GetObjectValue<object>("SPSGlobalConfigurationType", new Guid("CC0EA0CD-A84A-487C-AE1D-A68EF33E7DE1"), configAttribure.Expression);
                // A null or DBNull value leaves Result unset instead of writing a default.
                if (data == null || data is DBNull)
                {
                    return;
                }

                object correctlyTypedData;
                // Object-reference attributes must come back as a Guid; any other type throws.
                if (configAttribure is ObjectAttributeObjectReference)
                {
                    if (!(data is Guid))
                        throw new WorkflowActivityRuntimeException("GetGlobalConfiguration activity wait Objects, but gets {0}", data.GetType().ToString());
                    correctlyTypedData = (Guid)data;
                }
                else
                {
                    if (data.GetType() != Result.ArgumentType)
                    {
                        // Allowed conversions: int to bool, where any positive value is
                        // true; for example 1 gives true and 0 or -3 gives false.
                        // A boolean (bool or int) read into a string gives its string representation.
                        if (data is int && Result.ArgumentType == typeof(bool))
                        {
                            data = (int)data > 0;
                        }
                        else if ((data is bool || data is int) && Result.ArgumentType == typeof(string))
                        {
                            data = (data is int ? (int)data > 0 : (bool)data).ToString();
                        }
                        else
                        {
                            // Any other type mismatch throws and does not convert.
                            throw new WorkflowActivityRuntimeException("GetGlobalConfiguration activity expects data of type '{0}' but gets '{1}' instead", Result.ArgumentType, data.GetType());
                        }
                    }
                    correctlyTypedData = data;
                }

                Result.Set(context, correctlyTypedData);
            }
        }
    }
}

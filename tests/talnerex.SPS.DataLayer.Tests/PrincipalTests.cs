/*
 * Puts a fresh SecurityManager into the shared test schema through reflection, signs in a user,
 * and loads a secured fragment request. This runs once inside SpsBizLogicSecurityContext and once
 * outside it. With no database the load fails in GetConnection, and the stack trace shows whether
 * the user's read rights were loaded first. The schema field, the security flag and the principal
 * are reset in finally, so the shared schema is left as found.
 */
using System;
using System.Reflection;
using System.Threading;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.Security;
using Xunit;

namespace talnerex.SPS.DataLayer.Tests
{
    public class PrincipalTests
    {
        /// <summary>
        /// A secured load of a signed-in user under the security schema: the biz layer's context lifts
        /// the read rights, else the user's rights are read first. Without a database each stops
        /// where it first opens a connection.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SecuredLoadReadsTheUsersRightsOnlyOutsideTheBizLayerContext(bool bizLayer)
        {
            SchemaManager schema = TestSchema.Instance.Manager;
            // _securityManager is private, so it is read and replaced through reflection. Its old
            // value is kept for the finally block.
            FieldInfo field = typeof(SchemaManager).GetField("_securityManager", BindingFlags.NonPublic | BindingFlags.Instance);
            object before = field.GetValue(schema);
            var security = new SecurityManager(schema);
            security.SecuritySchema.SecurityBaseClassId = Guid.NewGuid();
            field.SetValue(schema, security);
            schema.IsSecurityInitialized = true;
            Thread.CurrentPrincipal = new SpsPrincipal(new SpsIdentity("jdoe", Guid.NewGuid(), Guid.Empty, Guid.Empty, Guid.Empty),
                new[] { SecurityConstants.RoleClassIdEveryone.ToString() });
            try
            {
                // A using block accepts null, so outside the biz layer no context is entered or
                // disposed.
                using (bizLayer ? new SpsBizLogicSecurityContext() : null)
                {
                    var request = new FragmentRequestBase(TestSchema.Instance.Ticket, ColumnSelectOption.List, "State") { IsSecured = IsSecured.Secured, Where = "State = 1" };

                    Exception error = Record.Exception(() => request.Load());

                    // Both runs end in a NullReferenceException inside
                    // SPSDataEngine.GetConnection. SecurityManager.LoadReadEntry appears in the
                    // trace only when the rights were read before that point.
                    Assert.IsType<NullReferenceException>(error);
                    Assert.Contains("SPSDataEngine.GetConnection", error.StackTrace);
                    Assert.Equal(!bizLayer, error.StackTrace.Contains("SecurityManager.LoadReadEntry"));
                }
            }
            finally
            {
                field.SetValue(schema, before);
                schema.IsSecurityInitialized = false;
                Thread.CurrentPrincipal = null;
            }
        }
    }
}

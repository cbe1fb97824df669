/*
 * Checks how the security contexts swap the thread's principal. Each built-in context runs under
 * one fixed role while keeping the signed-in identity and the user as InteractivePrincipal. The
 * interactive context brings the user's roles back inside a biz context, and disposing a context
 * restores the previous principal. Nothing changes when the current principal is not an
 * SpsPrincipal.
 */
using System;
using System.Security.Principal;
using System.Threading;
using Xunit;

namespace talnerex.SPS.Security.Tests
{
    public class SecurityContextTests
    {
        private static readonly Guid UserId = Guid.NewGuid();

        /// <summary>
        /// Each call signs in a new SpsPrincipal with one role. The tests tell principals apart by
        /// reference.
        /// </summary>
        private static SpsPrincipal LogOnUser()
        {
            var user = new SpsPrincipal(new SpsIdentity("jdoe", UserId, Guid.Empty, Guid.Empty, Guid.Empty),
                new[] { "6167BCDB-9A7D-4736-B215-4218FB64360D" });
            Thread.CurrentPrincipal = user;
            return user;
        }

        private static IDisposable Enter(string context)
        {
            switch (context)
            {
                case "Biz": return new SpsBizLogicSecurityContext();
                case "Admin": return new SpsAdminSecurityContext();
                // Any name other than Biz or Admin enters the pickup-update context.
                default: return new SpsSystemPickupUpdateContext();
            }
        }

        [Theory]
        [InlineData("Biz", "c94b9fd8-f594-4720-97b2-99a0edbfc7aa")]
        [InlineData("Admin", "a5d7b682-b211-4d94-a96d-8c57eedafdea")]
        [InlineData("Pickup", "77e96d25-606b-4f38-92dd-223d84bc8bfc")]
        public void ContextRunsUnderItsBuiltInRoleIdAndRestoresTheUser(string context, string roleId)
        {
            var user = LogOnUser();

            // Inside, the principal is a new object whose only role is the context's role ID. The
            // identity and the user behind it are still the signed-in ones.
            using (Enter(context))
            {
                var current = SpsPrincipal.Current;
                Assert.NotSame(user, current);
                Assert.Equal(new[] { roleId }, current.Roles);
                Assert.Same(user.Identity, SpsIdentity.Current);
                Assert.Same(user, current.InteractivePrincipal);
                Assert.Equal(UserId, current.InteractivePrincipal.Identity.UserFragmentID);
            }

            Assert.Same(user, SpsPrincipal.Current);
        }

        [Fact]
        public void InteractiveContextInsideBizContextUsesTheUsersRoles()
        {
            var user = LogOnUser();

            using (new SpsBizLogicSecurityContext())
            {
                var biz = SpsPrincipal.Current;
                using (new SpsInteractiveSecurityContext())
                {
                    Assert.Equal(user.Roles, SpsPrincipal.Current.Roles);
                    Assert.Same(user, SpsPrincipal.Current.InteractivePrincipal);
                }
                Assert.Same(biz, SpsPrincipal.Current);
            }

            Assert.Same(user, SpsPrincipal.Current);
        }

        [Fact]
        public void WithoutSpsPrincipalContextsChangeNothing()
        {
            // GenericPrincipal is not an SpsPrincipal, so the contexts leave it in place, and both
            // Current properties give null.
            var other = new GenericPrincipal(new GenericIdentity("x"), null);
            Thread.CurrentPrincipal = other;

            using (new SpsBizLogicSecurityContext())
            using (new SpsInteractiveSecurityContext())
            {
                Assert.Same(other, Thread.CurrentPrincipal);
                Assert.Null(SpsPrincipal.Current);
                Assert.Null(SpsIdentity.Current);
            }

            Assert.Same(other, Thread.CurrentPrincipal);
        }

        [Fact]
        public void SecondDisposeLeavesALaterPrincipalAlone()
        {
            LogOnUser();
            var context = new SpsAdminSecurityContext();
            // The first Dispose restores the earlier principal. The second, after a new sign-in,
            // must not put the old one back.
            context.Dispose();

            var later = LogOnUser();
            context.Dispose();

            Assert.Same(later, SpsPrincipal.Current);
        }

        /// <summary>
        /// The user's role written in lower case still matches, so role IDs are compared ignoring
        /// case; "2" matches nothing.
        /// </summary>
        [Theory]
        [InlineData("6167bcdb-9a7d-4736-b215-4218fb64360d", true)]
        [InlineData("2", false)]
        public void IsInRoleComparesRoleIdsIgnoringCase(string role, bool expected)
        {
            Assert.Equal(expected, LogOnUser().IsInRole(role));
        }
    }
}

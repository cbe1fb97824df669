/*
 * Tests Validate.Email on well-formed and malformed addresses, quoting in
 * AsqlHelper.BuildInCondition, RetryHelper's attempt count and failure callback, and
 * TransientRetry's handling of a database error it does not retry.
 */
using System;
using System.Data.Common;
using Xunit;

namespace Valnonex.Common.Tests
{
    public class ValidationAndRetryTests
    {
        [Theory]
        [InlineData("john.doe@example.com", true)]
        [InlineData("j@mail.example.org", true)]
        [InlineData("john@example", false)]
        [InlineData("john@", false)]
        [InlineData("John <john@example.com>", false)]
        [InlineData("a@b@example.com", false)]
        public void EmailValidationChecksAddresses(string email, bool valid)
        {
            Assert.Equal(valid, Validate.Email(email));
        }

        [Fact]
        public void InConditionKeepsQuotedStringsInTheirLiterals()
        {
            // A quote inside a value is doubled so the value stays inside its own literal.
            Assert.Equal("Name IN ('O''Hara','Ann')", AsqlHelper.BuildInCondition<string>("Name", new[] { "O'Hara", "Ann" }));
        }

        [Fact]
        public void RetryHelperRetriesUntilSuccess()
        {
            int calls = 0;
            // The delegate throws on calls one and two and returns 3 on the third, so three
            // attempts are just enough.
            int result = RetryHelper.Retry(() => ++calls < 3 ? throw new InvalidOperationException() : calls, 3, TimeSpan.Zero);
            Assert.Equal(3, result);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RetryHelperReportsTheLastFailure(bool throwIfExceeded)
        {
            int calls = 0, failures = 0;
            // Two attempts run and the callback counts one failure; after that the last exception
            // is rethrown, or default(int), 0, is returned when throwIfExceeded is false.
            Func<int> run = () => RetryHelper.Retry<int>(() => { calls++; throw new InvalidOperationException(); }, 2, TimeSpan.Zero, e => failures++, throwIfExceeded);
            if (throwIfExceeded)
                Assert.Throws<InvalidOperationException>(() => run());
            else
                Assert.Equal(0, run());
            Assert.Equal(2, calls);
            Assert.Equal(1, failures);
        }

        /// <summary>
        /// A bare DbException subclass, which the retry policy is expected not to treat as
        /// transient, so it runs only once.
        /// </summary>
        private sealed class TestDbException : DbException { }

        [Fact]
        public void TransientRetryDoesNotRetryNonTransientErrors()
        {
            int calls = 0;
            Assert.Throws<TestDbException>(() => TransientRetry.Get().Retry().Execute(() => { calls++; throw new TestDbException(); }));
            Assert.Equal(1, calls);
            // Nested executions of the policy pass the inner result through unchanged.
            Assert.Equal(7, TransientRetry.Get().Retry().Execute(() => TransientRetry.Get().Retry().Execute(() => 7)));
        }
    }
}

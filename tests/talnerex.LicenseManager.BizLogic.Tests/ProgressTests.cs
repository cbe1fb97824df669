using System;
using talnerex.LicenseManager.BizLogic.Components.Processes.LisUpdate;
using talnerex.LicenseManager.BizLogic.Components.Progress;
using Xunit;

namespace talnerex.LicenseManager.BizLogic.Tests
{
    /// <summary>
    /// The LIS update reports its progress through the multilingual progress objects.
    /// </summary>
    public class ProgressTests
    {
        // A failed step keeps the exception's message as the error text, braces and all.
        [Fact]
        public void Error_with_braces_in_its_message_is_reported_as_is()
        {
            var error = new MultilingualProcessError(new InvalidOperationException("Template {LIS-1} not found"));

            Assert.Equal("Template {LIS-1} not found", error.Localize().Message);
        }

        // A progress outside 0 to 100 is refused when it is set.
        [Fact]
        public void Step_progress_outside_0_to_100_is_refused()
        {
            var step = new MultilingualProcessStep();

            Assert.Throws<ArgumentOutOfRangeException>(() => step.Progress = 150);
            step.Progress = 40;
            Assert.Equal(40, step.Progress);
        }

        // Asking for the progress while no update runs gives an empty progress.
        [Fact]
        public void Progress_outside_a_run_is_empty()
        {
            Assert.Empty(LisUpdateManager.Instance.GetProgress().Steps);
        }
    }
}

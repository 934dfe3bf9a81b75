/*
 * Checks that a version's fourth number yields its build kind, build number and semantic string,
 * that a version can be read from an assembly's informational attribute, that the product clock
 * keeps pace with the system clock, and that a yes/no prompt returns the button that was clicked.
 * The prompt test drives a real modal dialog by clicking its button from a timer on the same UI
 * thread.
 */
extern alias lib;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using VersionEx = lib::System.VersionEx;
using BuildType = lib::SELVEREN.Common.BuildType;
using MobileDateTime = lib::System.MobileDateTime;
using MessageBoxPrompter = lib::System.Windows.Form.MessageBoxPrompter;

namespace SELVEREN.Tests.Part001
{
    // Job 8: version and time; prompts.
    public class VersionTests
    {
        [Fact]
        public void VersionsReadTheirBuildKindAndTheClockRuns()
        {
            // Revision 20005 splits into kind Alpha and number 5, so the semantic string appends
            // "-alpha.5" to the first three parts.
            var alpha = new VersionEx(new Version(1, 2, 3, 20005));
            Assert.Equal(BuildType.Alpha, alpha.BuildType);
            Assert.Equal("1.2.3-alpha.5", alpha.SemanticVersion);
            Assert.Equal(new Version(1, 2, 3, 20005), alpha.Version);
            // Equality must hold against the same version built from parts, so both constructors
            // have to agree on the revision they encode.
            Assert.Equal(new VersionEx(1, 2, 3, BuildType.Alpha, 5), alpha);

            var xunit = typeof(FactAttribute).Assembly;
            var informational = xunit.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
            // The xunit assembly is used because it carries an informational version attribute,
            // and FromAssembly must reproduce that string exactly.
            Assert.Equal(informational, VersionEx.FromAssembly(xunit).SemanticVersion);

            var before = MobileDateTime.Now;
            Assert.True(Math.Abs((DateTime.Now - before).TotalSeconds) < 2);
            Thread.Sleep(50);
            // Sleeping 50 ms but asking for at least 40 leaves slack for timer resolution.
            Assert.True(MobileDateTime.Now - before >= TimeSpan.FromMilliseconds(40));
        }

        /// <summary>
        /// As the cases show, revisions 30007, 40000 and 10042 give Beta 7, Release 0 and
        /// Development 42, and a revision below 10000 such as 123 counts as Development with the
        /// whole revision as its number.
        /// </summary>
        [Theory]
        [InlineData(30007, BuildType.Beta, 7, "4.5.6-beta.7")]
        [InlineData(40000, BuildType.Release, 0, "4.5.6")]
        [InlineData(10042, BuildType.Development, 42, "4.5.6-dev.42")]
        [InlineData(123, BuildType.Development, 123, "4.5.6-dev.123")]
        public void TheRevisionGivesBuildKindAndNumber(int revision, BuildType kind, int number, string semantic)
        {
            var version = new VersionEx(new Version(4, 5, 6, revision));
            Assert.Equal(kind, version.BuildType);
            Assert.Equal(number, version.BuildNumber);
            Assert.Equal(semantic, version.SemanticVersion);
        }

        [Fact]
        public void APromptReturnsTheButtonTheUserPicked()
        {
            DialogResult answer = DialogResult.None;
            UiTests.RunOnUiThread(() => new Form(), form =>
            {
                // ShowYesNoPrompt blocks until it is answered. The timer ticks on this UI thread
                // inside the dialog's message loop, finds the dialog by its caption and clicks No.
                // Until the dialog exists, each tick just returns.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Part001 prompt");
                    // Ampersands are stripped because a button caption may mark its access key
                    // with one.
                    var no = box?.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == "No");
                    if (no == null) return;
                    // Stopping the timer first keeps a later tick from clicking again.
                    timer.Stop();
                    no.PerformClick();
                };
                timer.Start();
                answer = MessageBoxPrompter.Default.ShowYesNoPrompt("Keep the track?", "Part001 prompt");
                timer.Dispose();
            });
            Assert.Equal(DialogResult.No, answer);
        }
    }
}

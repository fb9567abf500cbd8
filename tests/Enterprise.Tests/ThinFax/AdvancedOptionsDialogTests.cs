/*
 * Drives the advanced options dialog through its public properties and its named child controls,
 * checking the device group and speed lists, the language pack check, the retry limits, the resend
 * check box and the help button. Each test builds a fresh dialog in a using block after the
 * constructor has started the collection's shared server fixture, and reaches controls by their
 * Name through a recursive search. The language test writes registry keys and an environment
 * variable and resets them in a finally block, and the help test captures console output to see
 * which topic was asked for.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using PELMEDEX.ThinFax.Config;
using Xunit;

namespace Enterprise.Tests.ThinFax
{
    /// <summary>
    /// Joins the collection that shares the server fixture, so these tests run one at a time with
    /// the collection's other tests.
    /// </summary>
    [Collection("ThinFax")]
    public class AdvancedOptionsDialogTests
    {
        /// <summary>
        /// xUnit passes the collection's fixture; Start runs before every test, so each dialog is
        /// built after the server has been started.
        /// </summary>
        public AdvancedOptionsDialogTests(ThinFaxServer server)
        {
            server.Start();
        }

        /// <summary>
        /// Searches the whole control tree by Name. Single throws when no control or more than one
        /// control matches, so a renamed or duplicated control fails the test here, and the cast
        /// throws when the type differs.
        /// </summary>
        private static T Find<T>(Control dialog, string name) where T : Control
        {
            return (T)dialog.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Returns item texts in list order, so the whole-array comparisons below check both order
        /// and count.
        /// </summary>
        private static string[] Texts(ComboBox box)
        {
            return box.Items.Cast<object>().Select(item => item.ToString()).ToArray();
        }

        [Fact]
        public void FaxGroupsShowTheDefaultGroupLocalisedAndSelectByName()
        {
            // The first group shows as All. Setting DeviceGroup matches a name ignoring case, so
            // "support" reads back as "Support", and an unknown name falls back to the first
            // entry.
            using (AdvancedOptionsDialog dialog = new AdvancedOptionsDialog())
            {
                Assert.Equal(new[] { "All", "Sales", "Support" }, Texts(Find<ComboBox>(dialog, "_deviceGroupCombo")));
                Assert.Equal("All", dialog.DeviceGroup);
                dialog.DeviceGroup = "support";
                Assert.Equal("Support", dialog.DeviceGroup);
                dialog.DeviceGroup = "Unknown";
                Assert.Equal("All", dialog.DeviceGroup);
            }
        }

        /// <summary>
        /// A listed speed is kept. An unlisted one, such as 1200, reads back as 0, which is the
        /// value the dialog starts with.
        /// </summary>
        [Theory]
        [InlineData(14400, 14400)]
        [InlineData(4800, 4800)]
        [InlineData(1200, 0)]
        public void SpeedsOfferBestAndThreeRates(int speed, int expected)
        {
            using (AdvancedOptionsDialog dialog = new AdvancedOptionsDialog())
            {
                Assert.Equal(new[] { "Best", "14400", "9600", "4800" }, Texts(Find<ComboBox>(dialog, "_speedCombo")));
                Assert.Equal(0, dialog.MaxTransmissionRate);
                dialog.MaxTransmissionRate = speed;
                Assert.Equal(expected, dialog.MaxTransmissionRate);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LanguagesListTheInstalledPacksOrWarnAndGrowTheDialog(bool installed)
        {
            // Reads the dialog's private static registry path by reflection, so the language pack
            // keys are written where the dialog looks for them.
            string packs = (string)typeof(AdvancedOptionsDialog).GetField("_registryPath", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            string[] cultures = installed ? new[] { "de-DE", "fr-FR" } : new string[0];
            foreach (string culture in cultures)
            {
                // The key is closed at once because the test stores no values in it and only needs
                // it to exist.
                Registry.LocalMachine.CreateSubKey(packs + "\\" + culture).Close();
            }
            // Sets fr-FR as the wanted language; the assert below expects fr-FR to be selected
            // only when its pack is installed.
            Environment.SetEnvironmentVariable("PELMEDEX_LANGUAGE", "fr-FR");
            try
            {
                using (AdvancedOptionsDialog dialog = new AdvancedOptionsDialog())
                {
                    // The form is shown because a hidden form reports Visible as false for all its
                    // children, which would make the warning check meaningless.
                    dialog.Show();
                    Control panel = Find<Control>(dialog, "_buttonPanel");
                    Assert.Equal(installed, dialog.LanguagePacks);
                    Assert.Equal(!installed, Find<Label>(dialog, "lblWarningMessage").Visible);
                    // Without packs, the warning shows and the client area grows by exactly the
                    // panel's height. With packs, it stays 420 by 384.
                    Assert.Equal(new Size(420, installed ? 384 : 384 + panel.Height), dialog.ClientSize);
                    // The panel must sit flush along the bottom edge and span the full width.
                    Assert.Equal(new Rectangle(0, dialog.ClientSize.Height - panel.Height, dialog.ClientSize.Width, panel.Height), panel.Bounds);
                    // Language is null when no pack is installed, so its Name is read only when
                    // there is one.
                    Assert.Equal(installed ? "fr-FR" : null, dialog.Language == null ? null : dialog.Language.Name);
                    if (installed)
                    {
                        // de-DE is the other installed pack, so the dialog must accept it and read
                        // it back.
                        dialog.Language = new CultureInfo("de-DE");
                        Assert.Equal("de-DE", dialog.Language.Name);
                    }
                    else
                    {
                        Assert.Equal("The system may need to be restarted before language changes take effect.", Find<Label>(dialog, "lblWarningMessage").Text);
                    }
                }
            }
            finally
            {
                // Resets the variable and deletes the created keys even when an assert fails,
                // because both are visible to the whole test process.
                Environment.SetEnvironmentVariable("PELMEDEX_LANGUAGE", "en-US");
                foreach (string culture in cultures)
                {
                    Registry.LocalMachine.DeleteSubKey(packs + "\\" + culture);
                }
            }
        }

        /// <summary>
        /// The rows trace the rules: 4 retries and a delay of 120 are kept; 0 retries is kept with
        /// a delay of 5; 12 retries is kept while a delay of 3 rises to 5. Retries of 13 and a
        /// delay of 301 both throw.
        /// </summary>
        [Theory]
        [InlineData(4, 4, 120, 120)]
        [InlineData(0, 0, 5, 5)]
        [InlineData(12, 12, 3, 5)]
        public void RetriesAndRetryDelayFollowTheirRules(int retries, int expectedRetries, int delay, int expectedDelay)
        {
            using (AdvancedOptionsDialog dialog = new AdvancedOptionsDialog())
            {
                dialog.Retries = retries;
                dialog.RetryDelay = delay;
                Assert.Equal(expectedRetries, dialog.Retries);
                Assert.Equal(expectedDelay, dialog.RetryDelay);
                // The resend box follows Retries: it is checked for any positive count and clear
                // for 0.
                Assert.Equal(retries > 0, Find<CheckBox>(dialog, "_resendFaxes").Checked);
                Assert.Throws<ArgumentOutOfRangeException>(() => dialog.Retries = 13);
                Assert.Throws<ArgumentOutOfRangeException>(() => dialog.RetryDelay = 301);
            }
        }

        [Fact]
        public void ResendBoxEnablesTheSpinners()
        {
            using (AdvancedOptionsDialog dialog = new AdvancedOptionsDialog())
            {
                CheckBox resend = Find<CheckBox>(dialog, "_resendFaxes");
                NumericUpDown[] spinners = { Find<NumericUpDown>(dialog, "_retriesSpinner"), Find<NumericUpDown>(dialog, "_retryDelaySpinner") };
                // Clearing and then setting Checked must first disable and then enable both
                // spinners.
                resend.Checked = false;
                Assert.All(spinners, spinner => Assert.False(spinner.Enabled));
                resend.Checked = true;
                Assert.All(spinners, spinner => Assert.True(spinner.Enabled));
            }
        }

        [Fact]
        public void HelpShowsTheAdvancedOptionsTopic()
        {
            // Console.Out is swapped only around the click and put back in finally, so later tests
            // write to the real console.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            using (AdvancedOptionsDialog dialog = new AdvancedOptionsDialog())
            {
                dialog.Show();
                Console.SetOut(output);
                try
                {
                    Find<Button>(dialog, "_helpButton").PerformClick();
                }
                finally
                {
                    Console.SetOut(console);
                }
            }
            // Help is expected to write its target to the console, and that output must name the
            // advanced options topic page.
            Assert.Contains("/hidd_Setting_Advanced_Options.htm", output.ToString());
        }
    }
}

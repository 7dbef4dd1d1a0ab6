/*
 * Checks that ProgressMessageBuilder.Build turns each update state into its German tray text.
 * Every case builds one Status with the same download fraction and dates, then compares the result
 * against a template filled in the same way.
 */
using System;
using SYRIVO.Setup.Updater.TrayApp;
using Xunit;

namespace SYRIVO.Tests.UI
{
    /// <summary>
    /// The notifier's progress text for the states the controller sets, read by the builder
    /// under the UpdateStatusType aliases.
    /// </summary>
    public class ProgressMessageBuilderTests
    {
        /// <summary>
        /// Fixed timestamps keep the expected text stable; both sides format them with "g" in the
        /// current culture.
        /// </summary>
        private static readonly DateTime Checked = new DateTime(2024, 1, 2, 3, 4, 0);
        private static readonly DateTime Installed = new DateTime(2023, 5, 6, 7, 8, 0);

        /// <summary>
        /// ReadyToInstall appears twice because HasUpgrade switches to the full-version text;
        /// ProductAncestorsAvailable expects an empty string.
        /// </summary>
        [Theory]
        [InlineData(UpdateStatusType.DownloadInProgress, false, "Download von Aktualisierungen (25%)")]
        [InlineData(UpdateStatusType.UpdateSearchInProgress, false, "Suche nach Aktualisierungen...")]
        [InlineData(UpdateStatusType.InstallationInProgress, false, "Aktualisierungen werden installiert...")]
        [InlineData(UpdateStatusType.UpdatesAvailable, false, "Updates stehen zum Download bereit")]
        [InlineData(UpdateStatusType.RebootRequired, false, "Neustart")]
        [InlineData(UpdateStatusType.Error, false, "Wählen Sie \"Details\" für mehr Informationen")]
        [InlineData(UpdateStatusType.ReadyToInstall, false, "Updates stehen zur Installation bereit")]
        [InlineData(UpdateStatusType.ReadyToInstall, true, "Es steht eine neue Vollversion bereit.\nWählen Sie zur Installation\n\"Anwendung öffnen\".")]
        [InlineData(UpdateStatusType.InstallationSuccess, false, "Letzte Aktualisierung {1}")]
        [InlineData(UpdateStatusType.Started, false, "Letzte Suche {0}\nLetzte Aktualisierung {1}")]
        [InlineData(UpdateStatusType.NoUpdates, false, "Letzte Suche {0}\nLetzte Aktualisierung {1}")]
        [InlineData(UpdateStatusType.ProductAncestorsAvailable, false, "")]
        public void Build_GivesTheTextOfTheControllersStatus(UpdateStatusType status, bool hasUpgrade, string expected)
        {
            // A fraction of 0.25 is expected to show as "25%" in the download text.
            var updateStatus = new Status
            {
                UpdateStatus = status,
                HasUpgrade = hasUpgrade,
                PercentDownloaded = 0.25,
                LastChecked = Checked,
                LastInstalled = Installed
            };

            string message = new ProgressMessageBuilder { UpdateStatus = updateStatus }.Build();

            // {0} is the last check and {1} the last install. "\n" becomes Environment.NewLine so
            // line breaks match the platform. Templates without braces pass through string.Format
            // unchanged.
            Assert.Equal(string.Format(expected.Replace("\n", Environment.NewLine), Checked.ToString("g"), Installed.ToString("g")), message);
        }
    }
}

/*
 * Turns an update status into the one-line or multi-line progress text shown by the tray notifier.
 * Build tests the status against each UpdateStatusType in turn: some cases return at once, others
 * assign a message and fall through to the end. Idle states show the last search and last
 * installation times, formatted with the current culture's short date and time pattern.
 * UpdateStatus must be assigned before Build is called.
 */
using System;
using System.Windows;
using SYRIVO.Helper.Common;
using SYRIVO.Setup.Updater.Data;
using SYRIVO.Setup.Updater.Model;

namespace SYRIVO.Setup.Updater.TrayApp
{
    public class ProgressMessageBuilder
    {
        /// <summary>
        /// Must be set before Build; a null value makes Build throw NullReferenceException.
        /// </summary>
        public Status UpdateStatus { get; set; }

        public string Build()
        {
            string message = string.Empty;

            // "Neustart" is assigned rather than returned; no later test matches RestartNeeded, so
            // it reaches the final return unchanged.
            if (UpdateStatus.UpdateStatus == UpdateStatusType.RestartNeeded)
            {
                message = "Neustart";
            }

            if (UpdateStatus.UpdateStatus == UpdateStatusType.Error)
            {
                return Strings.UPDATENOTIFIER_PROGRESSMESSAGE_ERROR;
            }

            if (UpdateStatus.UpdateStatus == UpdateStatusType.None || UpdateStatus.UpdateStatus == UpdateStatusType.Status)
            {
                message = GetDateMessage();
            }

            if (UpdateStatus.UpdateStatus == UpdateStatusType.NewIncrementals)
            {
                message = "Updates stehen zum Download bereit";
            }

            if (UpdateStatus.UpdateStatus == UpdateStatusType.ReadyToInstall)
            {
                // A pending full version gets a three-line hint, with Environment.NewLine passed
                // to FormatString for the {0} placeholders; otherwise a plain "ready to install"
                // text.
                if (UpdateStatus.HasUpgrade)
                {
                    message =
                        "Es steht eine neue Vollversion bereit.{0}Wählen Sie zur Installation{0}\"Anwendung öffnen\"."
                            .FormatString(Environment.NewLine);
                }
                else
                {
                    message = string.Format("Updates stehen zur Installation bereit");
                }
            }

            if (UpdateStatus.UpdateStatus == UpdateStatusType.NewPackagesInstalled)
            {
                // "g" is the culture's short date plus short time, so a German culture gives a
                // form like "31.12.2024 14:05".
                return string.Format("Letzte Aktualisierung {0}", UpdateStatus.LastInstalled.ToString("g"));
            }

            if (UpdateStatus.UpdateStatus == UpdateStatusType.Download)
            {
                // The "0" format rounds to a whole number, so a PercentDownloadedBar of 42.6 shows
                // as "43%".
                return string.Format("Download von Aktualisierungen ({0:0}%)", UpdateStatus.PercentDownloadedBar);
            }

            if (UpdateStatus.UpdateStatus == UpdateStatusType.Install)
            {
                return Strings.UPDATENOTIFIER_PROGRESSMESSAGE_INSTALLATIONINPROGRESS;
            }

            if (UpdateStatus.UpdateStatus == UpdateStatusType.Check)
            {
                return string.Format("Suche nach Aktualisierungen...");
            }

            // Statuses with no case here return the empty string the message started with.
            return message;
        }

        private string GetDateMessage()
        {
            // Placeholders are used out of order: {2} puts the last check on the first line, {1}
            // inserts the line break, and {0} puts the last installation on the second line.
            return string.Format("Letzte Suche {2}{1}Letzte Aktualisierung {0}", GetFormattedDate(UpdateStatus.LastInstalled),
                Environment.NewLine, GetFormattedDate(UpdateStatus.LastChecked));
        }

        private string GetFormattedDate(DateTime value)
        {
            return value.ToString("g");
        }
    }
}

// The fax configuration library's example: connects to the stand-in server as the fax client does, prints
// the fax settings and the user's attributes, shows the Advanced Options dialog and saves its values on OK.
using System;
using System.Linq;
using System.Windows.Forms;
using PELMEDEX.ThinFax.Config;
using PELMEDEX.ThinFax.Desktop;

namespace ThinFaxConfigExample
{
    internal static class Program
    {
        /// <summary>The server's name of the default fax group (the dialog shows it localised).</summary>
        private const string DefaultFaxGroupName = "<Default Fax Group>";

        [STAThread]
        private static int Main()
        {
            ConfigurationManager config = ConfigurationManager.Instance;
            ConnManager.Connect();
            if (!ConfigurationManager.DataSyncCompleteEvent.WaitOne(TimeSpan.FromSeconds(30)) || !ConfigurationManager.DataAvailable)
            {
                Console.Error.WriteLine("The fax settings could not be read; see the trace file.");
                return 1;
            }

            Console.WriteLine("User:          {0} ({1}), extension {2}", config.UserDisplayName, config.UserDepartment, config.UserExtension);
            Console.WriteLine("               e-mail {0}, phone {1}, fax {2}", config.UserEmail, config.UserPhone, config.UserFax);
            Console.WriteLine("Sender:        {0}, {1}, voice {2}, fax {3}", config.DefaultFromName, config.DefaultFromCompany, config.DefaultFromVoice, config.DefaultFromFax);
            Console.WriteLine("Page header:   {0}", config.PageHeader);
            Console.WriteLine("Station ID:    {0}", config.StationId);
            Console.WriteLine("Fax group:     {0} of {1}", config.DefaultFaxGroup, String.Join(", ", config.FaxGroups));
            Console.WriteLine("Cover page:    {0} of {1}", config.DefaultCoverPage, String.Join(", ", config.CoverPages));
            Console.WriteLine("Speed:         {0}; retries {1} every {2} s; answer timeout {3} s",
                config.TransmissionSpeed, config.RetryAttempts, config.RetryDelay, config.AnswerTimeout);

            Application.EnableVisualStyles();
            using (AdvancedOptionsDialog dialog = new AdvancedOptionsDialog())
            {
                dialog.PageHeader = config.PageHeader;
                dialog.StationId = config.StationId;
                dialog.DeviceGroup = config.DefaultFaxGroup;
                dialog.MaxTransmissionRate = config.TransmissionSpeed;
                dialog.Retries = config.RetryAttempts;
                dialog.RetryDelay = config.RetryDelay;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    config.PageHeader = dialog.PageHeader;
                    config.StationId = dialog.StationId;
                    // The dialog shows the default group under its localised text: the server's name is stored.
                    config.DefaultFaxGroup = config.FaxGroups.FirstOrDefault(group => String.Equals(group, dialog.DeviceGroup, StringComparison.OrdinalIgnoreCase))
                        ?? DefaultFaxGroupName;
                    config.TransmissionSpeed = dialog.MaxTransmissionRate;
                    config.RetryAttempts = dialog.Retries;
                    config.RetryDelay = dialog.RetryDelay;
                    // The save runs on a foreground thread, so the process ends once it is done.
                    config.Flush();
                    Console.WriteLine("Saving the fax preferences.");
                }
            }
            return 0;
        }
    }
}

// Stand-in for the client's installed languages combo box: it lists the language packs installed on this
// computer, each a subkey named by its culture (for example "de-DE") of a registry key in HKLM.
using System;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.Win32;

namespace PELMEDEX.Client.Common.UI.Configuration
{
    public class InstalledLanguagesComboBox : ComboBox
    {
        public InstalledLanguagesComboBox()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            DisplayMember = "DisplayName";
        }

        public CultureInfo SelectedCulture
        {
            get { return SelectedItem as CultureInfo; }
        }

        /// <summary>
        /// Lists the packs installed under registryPath (in HKLM) and selects the given language; the box
        /// is disabled when no pack is installed.
        /// </summary>
        public void Fill(string registryPath, string language)
        {
            Items.Clear();
            using (RegistryKey packs = Registry.LocalMachine.OpenSubKey(registryPath))
            {
                if (packs != null)
                {
                    foreach (string name in packs.GetSubKeyNames())
                    {
                        try
                        {
                            Items.Add(new CultureInfo(name));
                        }
                        catch (ArgumentException)
                        {
                        }
                    }
                }
            }
            foreach (CultureInfo culture in Items)
            {
                if (String.Equals(culture.Name, language, StringComparison.OrdinalIgnoreCase))
                {
                    SelectedItem = culture;
                }
            }
            Enabled = Items.Count > 0;
        }
    }
}

/*
 * Settings page that shows the current basic or advanced mode and the participation choice as
 * radio buttons, and writes them back on request. Page_Loaded sets right-to-left flow when needed,
 * hides the participation panel when the reporting component is absent, and marks the "inSettings"
 * application property true until the page unloads. Radio buttons are filled inside a bIsLoading
 * window, so their Checked events don't count as user edits. Next applies in place, OK applies and
 * then navigates to BCMain, and Cancel navigates without applying. applySettings always saves
 * participation, but saves the mode only outside service mode, both in application properties and
 * in a flag file.
 */
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using HP.SupportFramework.HPSFReporting;

namespace PRITEVEL
{
    public partial class BCSettings
    {
        /// <summary>
        /// Set only by control_SelectionChanged, and cleared on load and on each real tab switch.
        /// </summary>
        private bool bHasChanged;
        /// <summary>
        /// Last tab index seen, so a SelectionChanged that reports the same tab is ignored.
        /// </summary>
        private int iTabIndex;
        /// <summary>
        /// True while loadGeneralSettings sets the radio buttons, so the Checked and Unchecked
        /// events those settings raise leave Next alone.
        /// </summary>
        private bool bIsLoading;
        private csSettings SFSettings = new csSettings();
        /// <summary>
        /// Shared reporting instance used both for the install check and for writing the
        /// participation value.
        /// </summary>
        private Reporting rep = new Reporting();

        public BCSettings()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (SFSettings.isBidirectionalLanguage())
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }

            if (!rep.isCeementInstalled())
            {
                spCustomerExpience.Visibility = Visibility.Collapsed;
            }

            // Cleared again in Settings_Unloaded.
            Application.Current.Properties["inSettings"] = true;
            iTabIndex = 0;
            bHasChanged = false;

            bIsLoading = true;
            loadGeneralSettings();
            bIsLoading = false;

            // Unloaded is wired here in code, not in the XAML connections.
            this.Unloaded += Settings_Unloaded;
        }

        private void tabSettings_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (iTabIndex == tabSettings.SelectedIndex || bIsLoading)
            {
                return;
            }

            if (bHasChanged)
            {
                bHasChanged = false;
                bIsLoading = false;
            }
            iTabIndex = tabSettings.SelectedIndex;
        }

        /// <summary>
        /// Wired to both Checked and Unchecked of all four radio buttons, so any user change after
        /// loading enables Next.
        /// </summary>
        private void control_Checked(object sender, RoutedEventArgs e)
        {
            if (!bIsLoading)
            {
                btnNext.IsEnabled = true;
            }
        }

        private void control_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bHasChanged = true;
            btnNext.IsEnabled = true;
        }

        private void hypCollected_Click(object sender, RoutedEventArgs e)
        {
            SFSettings.launchSolutionViewer("HPSFCollectedData", "\"" + SFSettings.getAppPath() + "\\Content\"");
        }

        private void hypInfo_Click(object sender, RoutedEventArgs e)
        {
            SFSettings.launchSolutionViewer("HPHCImprove", "\"" + SFSettings.getAppPath() + "\\Content\"");
        }

        private void hypPrivacy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("http://privacy.example/wwprivacy.html");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Participation is read through a separate Reporting instance and compared as a string:
        /// "1" checks Yes, "2" checks No, and any other value leaves both unchecked. The
        /// "advancedMode" application property must already hold a bool, or the cast throws.
        /// </summary>
        private void loadGeneralSettings()
        {
            Reporting reporting = new Reporting();
            string participation = reporting.getCIP().ToString();

            rbCEIYes.Content = SFSettings.getResourceTranslation("COMMON_Yes");
            rbCEINo.Content = SFSettings.getResourceTranslation("COMMON_No");
            rbBasic.Content = SFSettings.getResourceTranslation("strBasic");
            rbAdvanced.Content = SFSettings.getResourceTranslation("strAdvanced");

            if ((bool)Application.Current.Properties["advancedMode"])
            {
                rbAdvanced.IsChecked = true;
            }
            else
            {
                rbBasic.IsChecked = true;
            }

            if (participation == "1")
            {
                rbCEIYes.IsChecked = true;
            }
            else if (participation == "2")
            {
                rbCEINo.IsChecked = true;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            bool advancedMode = (bool)Application.Current.Properties["advancedMode"];
            NavigationService.Navigate(new BCMain(advancedMode));
        }

        /// <summary>
        /// Applies without leaving the page; Next stays disabled until another radio change
        /// re-enables it.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            applySettings();
            btnNext.IsEnabled = false;
        }

        private void Settings_Unloaded(object sender, RoutedEventArgs e)
        {
            Application.Current.Properties["inSettings"] = false;
        }

        /// <summary>
        /// Applying first means the mode read next is the new one: switching from Basic to Advanced
        /// passes true to BCMain.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            applySettings();
            bool advancedMode = (bool)Application.Current.Properties["advancedMode"];
            NavigationService.Navigate(new BCMain(advancedMode));
        }

        /// <summary>
        /// No maps to 2 and Yes to 1; if neither is checked, setCIP is not called. In service mode
        /// the method returns after this step, so only participation is saved.
        /// </summary>
        private void applySettings()
        {
            if (rbCEINo.IsChecked.Value)
            {
                rep.setCIP(2);
            }
            else if (rbCEIYes.IsChecked.Value)
            {
                rep.setCIP(1);
            }

            if ((bool)Application.Current.Properties["serviceMode"])
            {
                return;
            }

            if (rbBasic.IsChecked.Value)
            {
                Application.Current.Properties["advancedMode"] = false;
                setAdvancedFlag(false);
            }
            else
            {
                setAdvancedFlag(true);
                Application.Current.Properties["advancedMode"] = true;
            }
        }

        /// <summary>
        /// The file name is appended to the returned folder with no separator added. The file holds
        /// "True" or "False" from bool.ToString, and the built-in Users group then gets full
        /// control of it.
        /// </summary>
        private void setAdvancedFlag(bool value)
        {
            string flagPath = SFSettings.getProgDataPath();
            Directory.CreateDirectory(flagPath);
            flagPath += "modeFlag.txt";
            File.WriteAllText(flagPath, value.ToString(), Encoding.UTF8);
            AddFileSecurity(flagPath, FileSystemRights.FullControl, AccessControlType.Allow);
        }

        /// <summary>
        /// Adds one rule for the built-in Users group to the file's existing access list. A missing
        /// file returns at once, and any exception is swallowed, so failure leaves the access list
        /// unchanged.
        /// </summary>
        public static void AddFileSecurity(string FileName, FileSystemRights Rights, AccessControlType ControlType)
        {
            try
            {
                if (!File.Exists(FileName))
                {
                    return;
                }

                FileInfo fileInfo = new FileInfo(FileName);
                SecurityIdentifier usersSid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                FileSecurity security = fileInfo.GetAccessControl();
                security.AddAccessRule(new FileSystemAccessRule(usersSid, Rights, ControlType));
                fileInfo.SetAccessControl(security);
            }
            catch
            {
            }
        }
    }
}

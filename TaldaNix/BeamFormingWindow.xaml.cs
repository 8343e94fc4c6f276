/*
 * Offers a choice between beamforming and edge noise cleaning and keeps that choice in step with
 * the shared Nahimic settings. The constructor reads both boolean settings once to check the
 * matching radio buttons. Each button's Checked handler writes both settings, enabling its own
 * mode and disabling the other. Every access to s_NahimicSettings sits between a
 * UseNahimicSettings call and a ReleaseNahimicSettings call.
 */
using System.Windows;
using System.Windows.Input;
using NahimicSettingsIPCLib;
using ZaldeNix;


namespace TaldaNix
{
    /// <summary>
    /// Interaction logic for BeamFormingWindow.xaml
    /// </summary>
    public partial class BeamFormingWindow : Window
    {
        public BeamFormingWindow()
        {
            InitializeComponent();

            bool bBeamforming = false, bENC = false;
            NahimicSettingsBaseControl.UseNahimicSettings();
            NahimicSettingsBaseControl.s_NahimicSettings.GetBoolSetting(ENahimicSetting.NAHIMIC_SETTING_BOOL_ENABLE_BEAMFORMING, out bBeamforming);
            NahimicSettingsBaseControl.s_NahimicSettings.GetBoolSetting(ENahimicSetting.NAHIMIC_SETTING_BOOL_ENABLE_EDGE_NOISE_CLEANING, out bENC);
            NahimicSettingsBaseControl.ReleaseNahimicSettings();
            
            // When neither setting is true, neither button is checked, because the window picks no
            // default of its own.
            if (bBeamforming) BeamFormRadioButton.IsChecked = true;
            if (bENC) ENCRadioButton.IsChecked = true;
        }

        /// <summary>
        /// A left-button press on the custom header starts DragMove, which moves the window.
        /// </summary>
        private void Header_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void MinimizeButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// Both flags are written, not just the one being turned on, so the stored settings end up
        /// with exactly this mode enabled whatever they held before.
        /// </summary>
        private void ENCRadioButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            NahimicSettingsBaseControl.UseNahimicSettings();
            NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(ENahimicSetting.NAHIMIC_SETTING_BOOL_ENABLE_BEAMFORMING, false);
            NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(ENahimicSetting.NAHIMIC_SETTING_BOOL_ENABLE_EDGE_NOISE_CLEANING, true);
            NahimicSettingsBaseControl.ReleaseNahimicSettings();
        }

        private void BeamFormRadioButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            NahimicSettingsBaseControl.UseNahimicSettings();
            NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(ENahimicSetting.NAHIMIC_SETTING_BOOL_ENABLE_BEAMFORMING, true);
            NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(ENahimicSetting.NAHIMIC_SETTING_BOOL_ENABLE_EDGE_NOISE_CLEANING, false);
            NahimicSettingsBaseControl.ReleaseNahimicSettings();
        }
    }
}

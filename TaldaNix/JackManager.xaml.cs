/*
 * Lets the user choose which speaker pair an output jack carries by rewriting two Nahimic
 * channel-mapping settings. Window_Loaded reads the jack description through AudioDeviceManagerCOM
 * and picks the low and high mapping settings from the jack's channel mask. It closes the window
 * for any other mask, or for a jack whose colour is near pink or blue. It then fills the list,
 * reads the two current values and selects the entry whose mask equals their sum. Each selection
 * writes the new pair at once, Cancel restores the values read at load, and OK just closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using AudioDeviceManagerLib;
using CMediaDriverAPICOMDllLib;
using NahimicSettingsIPCLib;
using ZaldeNix;

namespace TaldaNix
{
    /// <summary>
    /// Interaction logic for JackManager.xaml
    /// </summary>
    public partial class JackManager : Window
    {
        int _jackId;
        MainWindow _mainWindow;
        List<AudioJackDevice> _audioJackDevices;

        /// <summary>
        /// These are the two mapping settings this jack controls, chosen in Window_Loaded. The
        /// value fields keep what those settings held at load so that Cancel can put them back.
        /// </summary>
        ENahimicSetting _settingLow;
        ENahimicSetting _settingHigh;
        int _settingLowValue;
        int _settingHighValue;

        public JackManager(MainWindow mainWindow, int jackId)
        {
            _mainWindow = mainWindow;
            _jackId = jackId;

            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AudioDeviceManagerCOM man = new AudioDeviceManagerCOMClass();
            man.InitializeWinJackInfo("".ToLower());
            man.UpdateWinJackInfo();

            KSJACK_DESCRIPTION description;
            man.GetWinJackInfo(_jackId, out description);

            // The mask names the channel pair the jack carries now, and each case maps its first
            // channel to _settingLow and its second to _settingHigh.
            switch (description.ChannelMapping)
            {
                case 0x00000003: //the pin currently provides front two channels
                    _settingLow = ENahimicSetting.NAHIMIC_SETTING_LONG_JACK_FRONTL_MAPPING;
                    _settingHigh = ENahimicSetting.NAHIMIC_SETTING_LONG_JACK_FRONTR_MAPPING;
                    break;
                case 0x0000000c: //the pin currently provides center and LFE
                    _settingLow = ENahimicSetting.NAHIMIC_SETTING_LONG_JACK_CENTER_MAPPING;
                    _settingHigh = ENahimicSetting.NAHIMIC_SETTING_LONG_JACK_LFE_MAPPING;
                    break;
                case 0x00000030: //the pin currently provides rear two channels
                    _settingLow = ENahimicSetting.NAHIMIC_SETTING_LONG_JACK_BACKL_MAPPING;
                    _settingHigh = ENahimicSetting.NAHIMIC_SETTING_LONG_JACK_BACKR_MAPPING;
                    break;
                case 0x00000600: //the pin currently provides side two channels
                    _settingLow = ENahimicSetting.NAHIMIC_SETTING_LONG_JACK_SIDEL_MAPPING;
                    _settingHigh = ENahimicSetting.NAHIMIC_SETTING_LONG_JACK_SIDER_MAPPING;
                    break;
                default: // no channel pair to remap
                    // UninitializeWinJackInfo runs on this early exit as well as after the switch,
                    // so the jack info is released on both paths.
                    man.UninitializeWinJackInfo();
                    this.Close();
                    return;
            }

            man.UninitializeWinJackInfo();
            // description.Color is read as a packed ARGB integer, and a jack judged pink or blue
            // by IsTheSameColor gets no remapping window.
            System.Drawing.Color color = System.Drawing.Color.FromArgb((int)description.Color);
            if (IsTheSameColor(color, System.Drawing.KnownColor.Pink) || IsTheSameColor(color, System.Drawing.KnownColor.Blue))
            {
                this.Close();
                return;
            }

            _audioJackDevices = new List<AudioJackDevice>();
            _audioJackDevices.Add(new AudioJackDevice("Headphones", 0x00000003, true));
            _audioJackDevices.Add(new AudioJackDevice("Front speakers", 0x00000003, false));
            _audioJackDevices.Add(new AudioJackDevice("Center / Subwoofer", 0x0000000C, false)); 
            _audioJackDevices.Add(new AudioJackDevice("Rear speakers", 0x00000030, false));
            _audioJackDevices.Add(new AudioJackDevice("Side speakers", 0x00000600, false));

            SwapChannelListBox.ItemsSource = _audioJackDevices;

            NahimicSettingsBaseControl.UseNahimicSettings();
            NahimicSettingsBaseControl.s_NahimicSettings.GetLongSetting(_settingLow, out _settingLowValue);
            NahimicSettingsBaseControl.s_NahimicSettings.GetLongSetting(_settingHigh, out _settingHighValue);
            NahimicSettingsBaseControl.ReleaseNahimicSettings();

            // Each stored value is one bit of a pair's mask, so their sum is that mask. For
            // example, a center/LFE jack holding 4 and 8 sums to 12, which is 0x0C and matches
            // Center / Subwoofer. If no mask matches, nothing is selected.
            int settingVal = _settingLowValue + _settingHighValue;

            foreach (AudioJackDevice device in _audioJackDevices)
            {
                if (device.ChannelMask == ((uint)settingVal))
                {
                    // Headphones and Front speakers share mask 0x03, and the loop does not stop at
                    // a match, so Front speakers ends up selected.
                    SwapChannelListBox.SelectedItem = device;
                }
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // The list writes each choice at once, so Cancel puts back the values read at load.
            NahimicSettingsBaseControl.UseNahimicSettings();
            NahimicSettingsBaseControl.s_NahimicSettings.SetLongSetting(_settingLow, _settingLowValue);
            NahimicSettingsBaseControl.s_NahimicSettings.SetLongSetting(_settingHigh, _settingHighValue);
            NahimicSettingsBaseControl.ReleaseNahimicSettings();
            Close();
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Counts two colours as the same when color is exactly that known colour, or when their
        /// hues, taken as angles on a 360-degree circle, are less than 25 degrees apart going the
        /// shorter way round.
        /// </summary>
        public bool IsTheSameColor(System.Drawing.Color color, System.Drawing.KnownColor knownColor)
        {
            System.Drawing.Color otherColor = System.Drawing.Color.FromKnownColor(knownColor);
            if (color.IsKnownColor && color.ToKnownColor() == knownColor)
            {
                return true;
            }
            else
            {
                float dim = Math.Abs(otherColor.GetHue() - color.GetHue());
                // This takes the shorter way round the hue circle: hues 350 and 10 give a raw gap
                // of 340, which becomes 20 and so matches.
                dim = Math.Min(dim, 360 - dim);
                if (dim < 25)
                {
                    return true;
                }
            }

            return false;
        }

        private void SwapChannelListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AudioJackDevice audioJackDevice = (AudioJackDevice)SwapChannelListBox.SelectedItem;
            // SelectedItem is null when nothing is chosen, and in that case no setting is written.
            if (audioJackDevice == null)
            {
                return;
            }

            // Setting SelectedItem in Window_Loaded also raises this handler, which rewrites the
            // stored pair as the two bits of the matched mask.
            NahimicSettingsBaseControl.UseNahimicSettings();

            int setting_low_val = 0;
            int setting_high_val = 0;
            // The two values are the lower and higher bit of the chosen mask, so their sum gives
            // the mask back, for example 512 + 1024 = 1536 = 0x600 for side speakers.
            // Window_Loaded relies on that sum to find the selection.
            switch (audioJackDevice.ChannelMask)
            {
                case 0x00000003:
                    setting_low_val = 1; setting_high_val = 2;
                    break;
                case 0x0000000C:
                    setting_low_val = 4; setting_high_val = 8;
                    break;
                case 0x00000030:
                    setting_low_val = 16; setting_high_val = 32;
                    break;
                case 0x00000600:
                    setting_low_val = 512; setting_high_val = 1024;
                    break;
            }

            NahimicSettingsBaseControl.s_NahimicSettings.SetLongSetting(_settingLow, setting_low_val);
            NahimicSettingsBaseControl.s_NahimicSettings.SetLongSetting(_settingHigh, setting_high_val);

            NahimicSettingsBaseControl.ReleaseNahimicSettings();
        }
    }

    /// <summary>
    /// Holds one list entry's display name and channel mask, and ToString returns the name as the
    /// entry's text.
    /// </summary>
    public class AudioJackDevice
    {
        private string _name;
        private uint _channelMask;
        private bool _bIsHeadphone;

        public AudioJackDevice(string name, uint channelmask, bool _bIsHeadphone)
        {
            _name = name;
            _channelMask = channelmask;
        }

        public string Name
        {
            get { return _name; }
        }

        public uint ChannelMask
        {
            get { return _channelMask; }
        }

        public override string ToString()
        {
            return _name;
        }
    }
}

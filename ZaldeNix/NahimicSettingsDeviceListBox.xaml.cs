/*
 * Shows one shared device list in a ListBox and passes the user's pick on to that list. Every
 * instance binds to the same static list: Loaded creates it for the first instance and counts each
 * load, and Unloaded counts down and drops the list when the count reaches zero. OnApplyTemplate
 * can swap in a ListBox from the template; otherwise Loaded uses the named XAML element.
 */
using NahimicSettingsIPCLib;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_NSListBox", Type = typeof(ListBox))]
    public partial class NahimicSettingsDeviceListBox : NahimicSettingsBaseControl
    {
        /// <summary>
        /// Shared by every instance through ItemsSource, so a pick made in one box goes to the same
        /// list the others show.
        /// </summary>
        private static NahimicSettingsDevicesList s_NahimicSettingsDevices = null;
        /// <summary>
        /// Number of loaded instances. With two boxes loaded it is 2. Unloading one leaves 1 and
        /// keeps the list; unloading the other reaches 0 and clears s_NahimicSettingsDevices, so
        /// the next Loaded builds a fresh list.
        /// </summary>
        private static int s_Instances = 0;

        public NahimicSettingsDeviceListBox ()
        {
            InitializeComponent();
        }

        private void NSListBox_SelectionChanged (object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null when the selection is cleared, and the guard below then writes
            // nothing.
            NahimicSettingsDevice Device = (NahimicSettingsDevice) PART_NSListBox.SelectedItem;
            if (Device != null && s_NahimicSettingsDevices != null)
            {
                // The device's m_iId is passed, not its position in the ListBox.
                s_NahimicSettingsDevices.SelectNahimicSettingsDevice(Device.m_iId);
            }
        }

        private void NahimicSettingsBaseControl_Loaded (object sender, RoutedEventArgs e)
        {
            try
            {
                // Unloaded drops the part, so a reload takes it back from the XAML.
                PART_NSListBox = PART_NSListBox ?? (ListBox)FindName("PART_NSListBox");
                SubscribeToNSetting();
                s_Instances++;
                if (s_NahimicSettingsDevices == null)
                {
                    s_NahimicSettingsDevices = new NahimicSettingsDevicesList();
                }
                PART_NSListBox.ItemsSource = s_NahimicSettingsDevices;
                // The XAML wires the handler too; it is removed first so it runs once.
                PART_NSListBox.SelectionChanged -= NSListBox_SelectionChanged;
                PART_NSListBox.SelectionChanged += NSListBox_SelectionChanged;
            }
            catch (COMException CE)
            {
                Console.Out.WriteLine("Error ! Not supported settings: " + CE.Message);
            }
        }

        private void NahimicSettingsBaseControl_Unloaded (object sender, RoutedEventArgs e)
        {
            UnsubscribeFromNSetting();
            s_Instances--;
            if (s_Instances == 0 && s_NahimicSettingsDevices != null)
            {
                s_NahimicSettingsDevices = null;
            }

            PART_NSListBox.SelectionChanged -= NSListBox_SelectionChanged;
            PART_NSListBox = null;
        }

        /// <summary>
        /// Nothing is refreshed when a setting notification arrives.
        /// </summary>
        public override void Notify (ENahimicSetting eSetting)
        {
        }

        public override void OnApplyTemplate ()
        {
            base.OnApplyTemplate ();

            // The template's ListBox replaces the part only if the template has one; otherwise the
            // field keeps the XAML element.
            ListBox tem_listBox = GetTemplateChild("PART_NSListBox") as ListBox;
            if (tem_listBox != null)
            {
                PART_NSListBox = tem_listBox;
            }
        }
    }
}

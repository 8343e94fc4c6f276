/*
 * Lists the output devices reported by s_NahimicSettings and writes the user's choice back as the
 * output device id. updateFromNahimicSettings rebuilds the items from the device count and the
 * name array, then selects the current id; it runs on Loaded and on every Notify. The name array
 * is created on the first Loaded and freed in the finalizer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using NahimicSettingsIPCLib;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_NSVADOutputDeviceListBox", Type = typeof(ListBox))]
    public partial class NahimicSettingsVADOutputDeviceListBox : NahimicSettingsBaseControl
    {
        NahimicSettingsVADOutputDevicesList NSVADOutputDeviceList = null;
        /// <summary>
        /// Receives the device names from GetOutputDeviceNames. Loaded treats a null aBString as a
        /// sign that the array has not been created yet.
        /// </summary>
        BShortStringArray s_bshstringArray;

        public NahimicSettingsVADOutputDeviceListBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any exception while freeing the name array is swallowed, because the finalizer runs
        /// outside any handler.
        /// </summary>
        ~NahimicSettingsVADOutputDeviceListBox()
        {
            try
            {
                INahimicSettingsCOMCtrlC_res IPCRes = s_NahimicSettings.DestroyShortStringArrayInstance(ref s_bshstringArray);
            }
            catch (Exception)
            {
            }
        }

        private void NSVADOutputDeviceListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                VADOutputDevice Device = (VADOutputDevice)PART_NSVADOutputDeviceListBox.SelectedItem;
                if (Device != null)
                {
                    // Device.Id is the item's position in the list, so the row picked is the id
                    // written.
                    s_NahimicSettings.SetLongSetting(ENahimicSetting.VADSetOutputDeviceId, Device.Id);
                }
            }
            catch (COMException CE)
            {
                Console.Out.WriteLine("Error ! Not supported settings: " + CE.Message);
            }
        }

        private void updateFromNahimicSettings()
        {
            int    NbDevices = 0;
            int    i_Id = 0;
            string[] Names;
            
            INahimicSettingsCOMCtrlC_res IPCRes = s_NahimicSettings.GetOutputDeviceCount(out NbDevices);
            IPCRes = s_NahimicSettings.GetOutputDeviceNames(ref s_bshstringArray);
            // Names must hold at least NbDevices entries, because the loop reads Names[0] through
            // Names[NbDevices-1].
            Names = (string[])s_bshstringArray.aBString;

            // Clearing the items drops the selection. SelectionChanged then sees a null item and
            // writes nothing.
            PART_NSVADOutputDeviceListBox.Items.Clear();
            for (int i = 0; i < NbDevices; i++)
            {
                // Ids are positions: three names give devices 0, 1 and 2.
                PART_NSVADOutputDeviceListBox.Items.Add(new VADOutputDevice(i, Names[i]));
            }
            
            IPCRes = s_NahimicSettings.GetOutputDeviceId(out i_Id);
            // Selecting by index works because ids equal positions. Once Loaded has wired
            // SelectionChanged, this selection raises it, and the same id is written back.
            PART_NSVADOutputDeviceListBox.SelectedIndex = i_Id;
        }

        private void NahimicSettingsBaseControl_Loaded (object sender, RoutedEventArgs e)
        {
            try
            {
                SubscribeToNSetting();
                NSetting = ENahimicSetting.VADGetVADOutputDeviceId;
                PART_NSVADOutputDeviceListBox.SelectionChanged += NSVADOutputDeviceListBox_SelectionChanged;
                NSVADOutputDeviceList = new NahimicSettingsVADOutputDevicesList();
                // The array must exist before the first update fills it. It is created on the first
                // load only, since a reload reuses it.
                if (null == s_bshstringArray.aBString)
                    s_NahimicSettings.CreateShortStringArrayInstance(ref s_bshstringArray);
                updateFromNahimicSettings();
            }
            catch (COMException CE)
            {
                Console.Out.WriteLine("Error ! Not supported settings: " + CE.Message);
            }
        }

        private void NahimicSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
            UnsubscribeFromNSetting();
            // Only the handler and the subscription are undone; the items and the name array stay
            // for a reload.
            PART_NSVADOutputDeviceListBox.SelectionChanged -= NSVADOutputDeviceListBox_SelectionChanged;
        }

        public override void OnApplyTemplate ()
        {
            base.OnApplyTemplate ();

            ListBox tem_listBox = GetTemplateChild("PART_NSVADOutputDeviceListBox") as ListBox;
            if (tem_listBox != null)
            {
                PART_NSVADOutputDeviceListBox = tem_listBox;
            }
        }

        public override void Notify(ENahimicSetting eSetting)
        {
           // Any notification rebuilds the whole list, whichever setting eSetting names.
           updateFromNahimicSettings();
        }
    }

    public class VADOutputDevice
    {
        public int Id { get; private set; }
        public string Name { get; private set; }

        public VADOutputDevice(int id, string name)
        {
            Id = id;
            Name = name;
        }
        
        /// <summary>
        /// A ListBox without an item template shows this text, so each row displays the device
        /// name.
        /// </summary>
        public override string ToString ()
        {
            return Name;
        }
    }
}

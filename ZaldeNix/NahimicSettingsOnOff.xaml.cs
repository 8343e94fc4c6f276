/*
 * Binds a CheckBox to one boolean setting of s_NahimicSettings. Loaded reads the current value,
 * puts it on the box and wires the Checked and Unchecked handlers. Those handlers write the new
 * value with SetBoolSetting, update State and pass the event on to this control's own Checked or
 * Unchecked listeners. Notify rereads the value after a setting change. Unloaded unhooks
 * everything and drops the part, so the next Loaded finds it again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsIPCLib;
using System.Runtime.InteropServices;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_NSCheckbox", Type = typeof(CheckBox))]
    public partial class NahimicSettingsOnOff : NahimicSettingsBaseControl
    {
        /// <summary>
        /// State holds the last value read or successfully written. The handlers use it to put the
        /// box back when a write fails.
        /// </summary>
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(bool), typeof(NahimicSettingsOnOff));
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(NahimicSettingsOnOff));
        /// <summary>
        /// Raised with the CheckBox as sender after a successful write. Unloaded clears all
        /// subscribers.
        /// </summary>
        public event EventHandler                 Checked;
        public event EventHandler                 Unchecked;

        public bool State
        {
            get
            {
                return (bool)GetValue(StateProperty);
            }
            set 
            {
                SetValue(StateProperty, value);
            }
        }

        public string Label
        {
            get
            {
                return (string)GetValue(LabelProperty);
            }
            set
            {
                SetValue(LabelProperty, value);
            }
        }

        public NahimicSettingsOnOff()
        {
            InitializeComponent();
        }

        public override void Notify(ENahimicSetting eSetting)
        {
            bool value = false;

            // Special case for VAD as default device function
            if (NSetting ==  ENahimicSetting.VADSetVADAsDefaultDevice)       
            {
                INahimicSettingsCOMCtrlC_res IPCRes = s_NahimicSettings.GetVADAsDefaultDevice(out value);
            }
            else
            {
                INahimicSettingsCOMCtrlC_res IPCRes = s_NahimicSettings.GetBoolSetting(NSetting, out value);
            } 

            // If value differs from the box, this raises NSCheckbox_Checked or
            // NSCheckbox_Unchecked, which write the same value back and raise this control's
            // events. An equal value raises nothing.
            PART_NSCheckbox.IsChecked = value;
        }

        private void NahimicSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A COMException from any call below is written to the console, and the rest of the
            // setup is skipped, including the handler wiring.
            try
            {
                // Unloaded drops the part, so a reload takes it back from the XAML.
                PART_NSCheckbox = PART_NSCheckbox ?? (CheckBox)FindName("PART_NSCheckbox");
                SubscribeToNSetting();

                // Get current value, through the same getter as Notify
                bool value = false;
                INahimicSettingsCOMCtrlC_res IPCRes = NSetting == ENahimicSetting.VADSetVADAsDefaultDevice
                    ? s_NahimicSettings.GetVADAsDefaultDevice(out value)
                    : s_NahimicSettings.GetBoolSetting(NSetting, out value);
                // On the first load the XAML has wired Checked and Unchecked, so a true value here
                // raises NSCheckbox_Checked and is written back to the service.
                PART_NSCheckbox.IsChecked = value;

                // Removed first so that each handler runs once per change.
                PART_NSCheckbox.Checked -= NSCheckbox_Checked;
                PART_NSCheckbox.Unchecked -= NSCheckbox_Unchecked;
                PART_NSCheckbox.Checked += NSCheckbox_Checked;
                PART_NSCheckbox.Unchecked += NSCheckbox_Unchecked;

                // The checkbox is this control's content, so its text comes from Label
                PART_NSCheckbox.Content = Label;
                // State ends equal to the value read, whether or not a handler has already set it.
                State = value;
            }
            catch (COMException CE)
            {
                Console.Out.WriteLine("Error ! Not supported settings: " + CE.Message);
            }
        }

        private void NahimicSettingsBaseControl_Unloaded (object sender, RoutedEventArgs e)
        {
            UnsubscribeFromNSetting();
            PART_NSCheckbox.Checked -= NSCheckbox_Checked;
            PART_NSCheckbox.Unchecked -= NSCheckbox_Unchecked;
            // Clearing the events drops every outside subscriber, so listeners must subscribe
            // again after a reload.
            Checked = null;
            Unchecked = null;
            PART_NSCheckbox = null;
        }

        private void NSCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                INahimicSettingsCOMCtrlC_res IPCRes = s_NahimicSettings.SetBoolSetting(NSetting, true);
                // State and the Checked event follow only a successful write. A COMException
                // puts the box back to State and leaves listeners unchanged.
                State = true;
                if (Checked != null)
                {
                    Checked(sender, e);
                }
            }
            catch (COMException CE)
            {
                Console.Out.WriteLine("Error ! Not supported settings: " + CE.Message);
                // Putting the box back raises the opposite handler. With State false, a failed
                // check sets IsChecked to false, which runs NSCheckbox_Unchecked and its own
                // SetBoolSetting(false).
                PART_NSCheckbox.IsChecked = State;
            }
        }

        private void NSCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same flow as NSCheckbox_Checked, with false. When State is true, a failed write
                // moves the box back to checked and raises NSCheckbox_Checked.
                INahimicSettingsCOMCtrlC_res IPCRes = s_NahimicSettings.SetBoolSetting(NSetting, false);
                State = false;
                if (Unchecked != null)
                {
                    Unchecked(sender, e);
                }
            }
            catch (COMException CE)
            {
                Console.Out.WriteLine("Error ! Not supported settings: " + CE.Message);
                PART_NSCheckbox.IsChecked = State;
            }
        }

        public override void OnApplyTemplate ()
        {
            base.OnApplyTemplate ();

            // The template's CheckBox replaces the part if the template has one; otherwise Loaded
            // finds the XAML element.
            CheckBox tem_checkBox = GetTemplateChild("PART_NSCheckbox") as CheckBox;
            if (tem_checkBox != null)
            {
                PART_NSCheckbox = tem_checkBox;
            }
        }
    }
}

/*
 * Binds a WPF check box to the mute flag of one Windows audio endpoint through NAudio's Core Audio
 * wrappers. The load handler resolves the endpoint, copies its mute state into State and the check
 * box, and subscribes to its volume notifications. Clicks go the other way, with Checked and
 * Unchecked writing the box's value to the endpoint's Mute. IsUpdating keeps the two directions
 * from echoing each other, and IsBlind ignores incoming notifications from mouse-down until 300 ms
 * after mouse-up. MMDeviceMuteNotification calls updateAudioDevice on default-device or state
 * changes, which re-resolves the endpoint on the UI thread.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NAudio;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_WMuteCheckbox", Type = typeof(CheckBox))]
    public partial class WindowsMuteCheckbox : UserControl
    {
        private MMDeviceEnumerator m_deviceEnum;
        private MMDevice m_audioDevice;
        /// <summary>
        /// Cached copy of MMDeviceID that LoadMMDevice reads; null means the UseDefaultDevice
        /// fallback applies.
        /// </summary>
        private string m_MMDeviceID;
        private AudioEndpointVolume m_audioDeviceVolume;
        /// <summary>
        /// Set while one direction of the sync runs, so the opposite handler returns at once
        /// instead of writing the same value back.
        /// </summary>
        private bool IsUpdating;
        /// <summary>
        /// True from mouse-down until 300 ms after mouse-up; Update drops notifications while it is
        /// set, so they cannot change the box during a click.
        /// </summary>
        private bool IsBlind;

        MMDeviceMuteNotification m_deviceNotification;

        public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(bool), typeof(WindowsMuteCheckbox));
        public static readonly DependencyProperty DataFlowProperty = DependencyProperty.Register("DataFlow", typeof(DataFlow), typeof(WindowsMuteCheckbox));
        public static readonly DependencyProperty MMDeviceIDProperty = DependencyProperty.Register("MMDeviceID", typeof(string), typeof(WindowsMuteCheckbox));

        public static readonly DependencyProperty UseDefaultDeviceProperty = DependencyProperty.Register("UseDefaultDevice", typeof(bool), typeof(WindowsMuteCheckbox), new UIPropertyMetadata(false));

        private DataFlow m_dataFlow;

        public WindowsMuteCheckbox()
        {
            this.InitializeComponent();
            this.IsUpdating = false;
            this.IsBlind = false;
        }

        private void WindowsMuteCheckbox_Loaded(object sender, RoutedEventArgs e)
        {
            // The id and flow are copied here; m_dataFlow is set nowhere else, so a later DataFlow
            // change is not picked up by updateAudioDevice.
            this.m_MMDeviceID = this.MMDeviceID;
            this.m_dataFlow = this.DataFlow;
            this.m_deviceEnum = new MMDeviceEnumerator();

            this.LoadMMDevice();

            // The control is disabled when no endpoint resolved or it is not Active, and the
            // volume object is taken only from an active device.
            this.IsEnabled = this.m_audioDevice != null && this.m_audioDevice.State == DeviceState.Active;

            if (this.IsEnabled)
            {
                this.m_audioDeviceVolume = this.m_audioDevice.AudioEndpointVolume;
                this.State = this.m_audioDeviceVolume.Mute;
                this.PART_WMuteCheckbox.IsChecked = this.State;
                this.m_audioDeviceVolume.OnVolumeNotification += new AudioEndpointVolumeNotificationDelegate(this.Update);
            }

            // The endpoint callback is registered even when no device was found, so a later
            // default-device or state change can still enable the control.
            this.m_deviceNotification = new MMDeviceMuteNotification(this);
            this.m_deviceEnum.RegisterEndpointNotificationCallback(this.m_deviceNotification);
        }

        private void WindowsMuteCheckbox_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.m_audioDeviceVolume != null)
            {
                // The handler is detached before Dispose so this control stops receiving
                // notifications from the released volume object.
                this.m_audioDeviceVolume.OnVolumeNotification -= new AudioEndpointVolumeNotificationDelegate(this.Update);
                this.m_audioDeviceVolume.Dispose();
            }
            this.m_audioDeviceVolume = null;
            this.m_audioDevice = null;
            // The enumerator itself is kept; only the callback registration is removed.
            this.m_deviceEnum.UnregisterEndpointNotificationCallback(this.m_deviceNotification);
            this.m_deviceNotification = null;
        }

        /// <summary>
        /// A non-null cached id is looked up with GetDevice; a null id uses the default multimedia
        /// endpoint for m_dataFlow only when UseDefaultDevice is true, and otherwise yields null.
        /// Any exception from the enumerator also leaves m_audioDevice null, so callers only test
        /// for null.
        /// </summary>
        private void LoadMMDevice()
        {
            if (this.m_MMDeviceID == null)
            {
                if (this.UseDefaultDevice)
                {
                    try
                    {
                        this.m_audioDevice = this.m_deviceEnum.GetDefaultAudioEndpoint(this.m_dataFlow, Role.Multimedia);
                    }
                    catch
                    {
                        this.m_audioDevice = null;
                    }
                }
                else
                {
                    this.m_audioDevice = null;                  
                    return;
                }
            }
            else
            {
                try
                {
                    this.m_audioDevice = this.m_deviceEnum.GetDevice(this.m_MMDeviceID);
                }
                catch
                {
                    this.m_audioDevice = null;
                }
            }
        }

        /// <summary>
        /// Called from the Core Audio callback thread and from the MMDeviceID setter, so the work
        /// is queued on the Dispatcher at DataBind priority rather than run on the caller's thread.
        /// </summary>
        public void updateAudioDevice()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() =>
            {
                this.LoadMMDevice();

                // When no device resolves, the previous volume subscription and IsEnabled are left
                // unchanged.
                if (this.m_audioDevice != null)
                {
                    // The old endpoint's handler is released before the new one is attached, so
                    // Update is subscribed to one endpoint at a time.
                    if (this.m_audioDeviceVolume != null)
                    {
                        this.m_audioDeviceVolume.OnVolumeNotification -= new AudioEndpointVolumeNotificationDelegate(this.Update);
                        this.m_audioDeviceVolume.Dispose();
                    }

                    this.IsEnabled = this.m_audioDevice != null && this.m_audioDevice.State == DeviceState.Active;

                    if (this.IsEnabled)
                    {
                        this.m_audioDeviceVolume = this.m_audioDevice.AudioEndpointVolume;

                        this.State = this.m_audioDeviceVolume.Mute;
                        this.PART_WMuteCheckbox.IsChecked = this.State;
                        this.m_audioDeviceVolume.OnVolumeNotification += new AudioEndpointVolumeNotificationDelegate(this.Update);
                    }
                }
            }));
        }

        public bool UseDefaultDevice
        {
            get { return (bool)this.GetValue(UseDefaultDeviceProperty); }
            set { this.SetValue(UseDefaultDeviceProperty, value); }
        }

        public bool State
        {
            get { return (bool)(this.GetValue(StateProperty)); }
            set { this.SetValue(StateProperty, value); }
        }

        public string MMDeviceID
        {
            get { return (string)this.GetValue(MMDeviceIDProperty); }
            // Besides storing the value, this refreshes the cached id and schedules a re-resolve
            // of the device.
            set
            {
                this.SetValue(MMDeviceIDProperty, value);
                this.m_MMDeviceID = value;
                this.updateAudioDevice();
            }
        }

        public DataFlow DataFlow
        {
            get { return (DataFlow)(this.GetValue(DataFlowProperty)); }
            set { this.SetValue(DataFlowProperty, value); }
        }

        /// <summary>
        /// Shared by Checked and Unchecked. IsUpdating makes it return early while Update is
        /// pushing a notification into the box, since setting IsChecked raises these same events.
        /// </summary>
        private void WMuteCheckbox_Update(object sender, RoutedEventArgs e)
        {
            if (this.IsUpdating)
            {
                return;
            }

            this.IsUpdating = true;

            CheckBox checkbox = sender as CheckBox;

            if (this.m_audioDevice != null && this.m_audioDevice.AudioEndpointVolume != null)
            {
                this.m_audioDevice.AudioEndpointVolume.Mute = checkbox.IsChecked.Value;
            }

            this.IsUpdating = false;
        }

        private void WindowsVolumeBaseControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Starts the window in which endpoint notifications are ignored.
        /// </summary>
        private void WMuteCheckbox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.IsBlind = true;
        }

        /// <summary>
        /// A background thread sleeps 300 ms and then clears IsBlind through Dispatcher.Invoke, so
        /// the flag is only written on the UI thread.
        /// </summary>
        private void WMuteCheckbox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Thread resetBlindFlagThread = new Thread(() =>
            {
                if(this != null)
                {
                    Thread.Sleep(300);
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        this.IsBlind = false;
                    }));
                }
            });

            resetBlindFlagThread.Start();
        }

        /// <summary>
        /// Runs for any volume or mute change on the endpoint. A new thread hands the work to the
        /// UI thread with Dispatcher.Invoke, where State and the box are set from data.Muted unless
        /// IsUpdating or IsBlind is set.
        /// </summary>
        public void Update(AudioVolumeNotificationData data)
        {
            Thread updateThread = new Thread(delegate()
            {
                if(this != null)
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        if (this.IsUpdating || this.IsBlind)
                        {
                            return;
                        }
                        // Setting IsChecked raises Checked or Unchecked; IsUpdating makes
                        // WMuteCheckbox_Update skip writing the value back to the endpoint.
                        this.IsUpdating = true;

                        this.State = data.Muted;
                        this.PART_WMuteCheckbox.IsChecked = this.State;

                        this.IsUpdating = false;
                    }));
                }
                
                
            });
            // Turns off the runtime's eager cleanup of COM wrappers for this thread before it
            // starts.
            updateThread.DisableComObjectEagerCleanup();
            updateThread.Start();
        }

        /// <summary>
        /// Looks up PART_WMuteCheckbox in the applied template; when present, it is stored and its
        /// Checked, Unchecked and preview mouse events are wired to the handlers above. When it is
        /// absent, nothing is attached.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            CheckBox tempMuteCheckbox = this.GetTemplateChild("PART_WMuteCheckbox") as CheckBox;

            if (tempMuteCheckbox != null)
            {
                this.PART_WMuteCheckbox = tempMuteCheckbox;

                tempMuteCheckbox.Checked += new RoutedEventHandler(this.WMuteCheckbox_Update);
                tempMuteCheckbox.Unchecked += new RoutedEventHandler(this.WMuteCheckbox_Update);
                tempMuteCheckbox.PreviewMouseUp += new MouseButtonEventHandler(this.WMuteCheckbox_MouseUp);
                tempMuteCheckbox.PreviewMouseDown += new MouseButtonEventHandler(this.WMuteCheckbox_MouseDown);
            }

            tempMuteCheckbox = null;
        }
    }

    /// <summary>
    /// Core Audio endpoint callback that forwards default-device and state changes to the owning
    /// control; additions, removals and property changes are ignored.
    /// </summary>
    public class MMDeviceMuteNotification : IMMNotificationClient
    {
        private WindowsMuteCheckbox windowsVolumeCheckbox;

        public MMDeviceMuteNotification(WindowsMuteCheckbox windowsVolumeCheckbox)
        {
            this.windowsVolumeCheckbox = windowsVolumeCheckbox;
        }

        /// <summary>
        /// Fires for every flow and role, not only the control's; updateAudioDevice re-resolves in
        /// every case.
        /// </summary>
        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            this.windowsVolumeCheckbox.updateAudioDevice();
        }

        public void OnDeviceAdded(string pwstrDeviceId)
        {

        }

        public void OnDeviceRemoved(string deviceId)
        {

        }

        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            this.windowsVolumeCheckbox.updateAudioDevice();
        }

        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {

        }
    }
}

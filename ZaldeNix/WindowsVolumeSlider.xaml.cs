/*
 * Keeps a slider and an audio endpoint's master volume in step both ways. Loaded creates the
 * device enumerator and registers MMDeviceVolumeNotification. Its default-device and state
 * callbacks, like a change of MMDeviceID, call updateAudioDevice, which resolves the endpoint on
 * the UI thread and subscribes to its volume notifications. A volume change from the system comes
 * in through Update and ShowVolume, and a move of the slider goes back out through
 * WVolumeSlider_ValueChanged. The IsUpdating flag keeps the first path from echoing into the
 * second. Unloaded drops the volume subscription and unregisters the callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

namespace ZaldeNix
{
    /// <summary>
    /// The master volume of an endpoint, from 0 to 100, found as WindowsMuteCheckbox finds its
    /// device: by MMDeviceID, else the default for DataFlow when UseDefaultDevice is set.
    /// </summary>
    public partial class WindowsVolumeSlider : UserControl
    {
        private MMDeviceEnumerator m_deviceEnum;
        private MMDevice m_audioDevice;
        private AudioEndpointVolume m_audioDeviceVolume;
        private MMDeviceVolumeNotification m_deviceNotification;
        /// <summary>
        /// Set only while ShowVolume writes the slider, so the ValueChanged handler it triggers
        /// doesn't write the same value back to the endpoint.
        /// </summary>
        private bool IsUpdating;

        public static readonly DependencyProperty DataFlowProperty = DependencyProperty.Register("DataFlow", typeof(DataFlow), typeof(WindowsVolumeSlider));
        public static readonly DependencyProperty MMDeviceIDProperty = DependencyProperty.Register("MMDeviceID", typeof(string), typeof(WindowsVolumeSlider),
            new PropertyMetadata(null, (d, e) => ((WindowsVolumeSlider)d).updateAudioDevice()));
        public static readonly DependencyProperty UseDefaultDeviceProperty = DependencyProperty.Register("UseDefaultDevice", typeof(bool), typeof(WindowsVolumeSlider), new UIPropertyMetadata(false));

        public WindowsVolumeSlider()
        {
            this.InitializeComponent();
        }

        public DataFlow DataFlow
        {
            get { return (DataFlow)this.GetValue(DataFlowProperty); }
            set { this.SetValue(DataFlowProperty, value); }
        }

        public string MMDeviceID
        {
            get { return (string)this.GetValue(MMDeviceIDProperty); }
            set { this.SetValue(MMDeviceIDProperty, value); }
        }

        public bool UseDefaultDevice
        {
            get { return (bool)this.GetValue(UseDefaultDeviceProperty); }
            set { this.SetValue(UseDefaultDeviceProperty, value); }
        }

        private void WindowsVolumeSlider_Loaded(object sender, RoutedEventArgs e)
        {
            this.m_deviceEnum = new MMDeviceEnumerator();
            this.m_deviceNotification = new MMDeviceVolumeNotification(this);
            // Registered before the first lookup, so any default-device or state change from here
            // on triggers another updateAudioDevice.
            this.m_deviceEnum.RegisterEndpointNotificationCallback(this.m_deviceNotification);
            this.updateAudioDevice();
        }

        private void WindowsVolumeSlider_Unloaded(object sender, RoutedEventArgs e)
        {
            this.ReleaseVolume();
            this.m_audioDevice = null;
            this.m_deviceEnum.UnregisterEndpointNotificationCallback(this.m_deviceNotification);
            this.m_deviceNotification = null;
        }

        private void ReleaseVolume()
        {
            if (this.m_audioDeviceVolume != null)
            {
                this.m_audioDeviceVolume.OnVolumeNotification -= this.Update;
                this.m_audioDeviceVolume.Dispose();
                this.m_audioDeviceVolume = null;
            }
        }

        /// <summary>
        /// Looks the device up again on the UI thread and follows its volume; an endpoint that
        /// isn't active disables the slider.
        /// </summary>
        public void updateAudioDevice()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() =>
            {
                // MMDeviceID can change before Loaded has created the enumerator; the lookup is
                // then skipped, and Loaded makes it later.
                if (this.m_deviceEnum == null)
                {
                    return;
                }
                try
                {
                    // An MMDeviceID, even an empty one, wins over UseDefaultDevice, and with
                    // neither set the device is null. A lookup that throws, such as for an unknown
                    // ID, also leaves null and so disables the slider.
                    this.m_audioDevice = this.MMDeviceID != null ? this.m_deviceEnum.GetDevice(this.MMDeviceID)
                        : this.UseDefaultDevice ? this.m_deviceEnum.GetDefaultAudioEndpoint(this.DataFlow, Role.Multimedia) : null;
                }
                catch
                {
                    this.m_audioDevice = null;
                }

                // The old endpoint's notifications are dropped before the new one is subscribed,
                // so only the current endpoint drives the slider.
                this.ReleaseVolume();
                this.IsEnabled = this.m_audioDevice != null && this.m_audioDevice.State == DeviceState.Active;
                if (this.IsEnabled)
                {
                    this.m_audioDeviceVolume = this.m_audioDevice.AudioEndpointVolume;
                    // The scalar runs from 0 to 1, and ShowVolume scales it to the slider's 0 to
                    // 100, so 0.5 shows as 50.
                    this.ShowVolume(this.m_audioDeviceVolume.MasterVolumeLevelScalar);
                    this.m_audioDeviceVolume.OnVolumeNotification += this.Update;
                }
            }));
        }

        private void ShowVolume(float volume)
        {
            this.IsUpdating = true;
            this.PART_WVolumeSlider.Value = volume * 100;
            this.IsUpdating = false;
        }

        private void WVolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!this.IsUpdating && this.m_audioDeviceVolume != null)
            {
                // The reverse of ShowVolume: a slider value of 75 sets the scalar to 0.75.
                this.m_audioDeviceVolume.MasterVolumeLevelScalar = (float)(e.NewValue / 100);
            }
        }

        /// <summary>
        /// Raised by NAudio off the UI thread.
        /// </summary>
        private void Update(AudioVolumeNotificationData data)
        {
            this.Dispatcher.BeginInvoke(new Action(() => this.ShowVolume(data.MasterVolume)));
        }
    }

    /// <summary>
    /// Forwards default-device and state changes to the slider.
    /// </summary>
    public class MMDeviceVolumeNotification : IMMNotificationClient
    {
        private WindowsVolumeSlider windowsVolumeSlider;

        public MMDeviceVolumeNotification(WindowsVolumeSlider windowsVolumeSlider)
        {
            this.windowsVolumeSlider = windowsVolumeSlider;
        }

        /// <summary>
        /// Fires for every flow and role, not just DataFlow, and the lookup is repeated each time.
        /// updateAudioDevice posts its work to the dispatcher, so these callbacks, which the system
        /// makes off the UI thread, don't touch the control directly.
        /// </summary>
        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            this.windowsVolumeSlider.updateAudioDevice();
        }

        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            this.windowsVolumeSlider.updateAudioDevice();
        }

        /// <summary>
        /// Added, removed and property changes don't trigger a lookup.
        /// </summary>
        public void OnDeviceAdded(string pwstrDeviceId)
        {
        }

        public void OnDeviceRemoved(string deviceId)
        {
        }

        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
        }
    }
}

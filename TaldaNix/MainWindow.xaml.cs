/*
 * Drives the main audio control window. It lists the active playback and capture endpoints and
 * keeps one of each selected, preferring the system default when that device is in the list. The
 * selected render device's mixer format is mirrored into the channel, sample-size and rate
 * selectors, and a new format is written back through the device manager when the user changes
 * them. Initialize runs once from Window_Loaded and wires up the Dolby observer, endpoint
 * notifications and a window-message hook; Uninitialize can be reached from both Unloaded and
 * dispatcher shutdown, and m_IsInit lets it undo that setup only once. Checkboxes switch Sonic
 * Mapper, beam forming, Dolby and per-device microphone loopback, each also enabling or disabling
 * matching features on the shared advanced panel, while preset changes and closing prompt to save
 * unsaved edits to a non-default preset.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Automation.Peers;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using NAudio.Wave;
using NahimicSettingsIPCLib;
using ZaldeNix;
using NhBaseConfig;
using AudioDeviceManagerLib;
using CMediaDriverAPICOMDllLib;
using DolbyHomeTheaterCOMDllLib;

namespace TaldaNix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IDolbyHomeTheaterObserver
    {
        #region Common members
        /// <summary>
        /// Equal to WM_APP (0x8000) plus one, a value in the range Windows leaves for private
        /// application messages.
        /// </summary>
        internal const int AM_DALTAZO_MESSAGE = 0x8001;
        /// <summary>
        /// Height bounds in device-independent pixels; Window_Loaded may lower MaxHeight below this
        /// on short screens.
        /// </summary>
        private const double _maxWindowHeight = 700;
        private const double _minWindowHeight = 550;
        private const double _defaultWindowHeight = 700;
        /// <summary>
        /// Set true at the end of Initialize and cleared at the start of Uninitialize, so teardown
        /// runs at most once per initialization even though two events call it.
        /// </summary>
        private bool m_IsInit = false;

        /// <summary>
        /// After Window_Loaded both panel fields refer to the same AdvPanelBorderUC instance, so
        /// calls through either field reach the same control.
        /// </summary>
        public AdvPanelBorderUC advPanelBorderUC;
        public BasicPanelBorderUC basicPanelBorderUC;

        /// <summary>
        /// Rebuilt from scratch by UpdateRenderAudioDeviceList and bound as the render list box's
        /// ItemsSource; as a HashSet it keeps once any entries that AudioDevice equality treats as
        /// equal.
        /// </summary>
        public HashSet<AudioDevice> RenderDevices;
        public HashSet<AudioDevice> CaptureDevices;
        /// <summary>
        /// Maps a capture endpoint ID to the loopback object made for it, so turning loopback off
        /// and on again reuses the same object; Uninitialize stops and uninitializes every entry.
        /// </summary>
        public Dictionary<string, NahimicMicLoopback> CaptureDevicesLoopback;
        public List<Reverb> ReverbList;

        /// <summary>
        /// Kept as fields so Uninitialize can unregister the notification callback with the same
        /// enumerator and callback objects that Initialize registered.
        /// </summary>
        private MMDeviceEnumerator _mmDeviceEnumerator;
        private MMDeviceNotification _mmDeviceNotification;

        /// <summary>
        /// The standard PCM subformat GUID, written into WAVEFORMATEXTENSIBLE.SubFormat when a new
        /// mixer format is built in AudioConfig_SelectionChanged.
        /// </summary>
        public static readonly Guid MEDIASUBTYPE_PCM = new Guid("00000001-0000-0010-8000-00AA00389B71");

        public MainWindow()
        {
            InitializeComponent();

            Title = "RTKSM.TaldaNix";
            //  the max size for the MainWindow is 700.
            this.MaxHeight = _maxWindowHeight;
            this.MinHeight = _minWindowHeight;
            // Starts at the tallest allowed height; Window_Loaded then fits the window to the
            // primary screen.
            this.Height = _defaultWindowHeight;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            #region Resize main window if the user's screen height is too small
            // Worked cases: a maximized height of 1000 gives 980, above 700, so Height is set to
            // MaxHeight (700); 600 gives 580, so MaxHeight drops to 580 and the 700 height is
            // clamped to it; 500 gives 480, below 550, so MaxHeight is pinned to MinHeight (550).
            double nMaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            // Keeps 20 pixels of margin below the available screen height.
            double nProperHeight = nMaxHeight - 20;
            if (nProperHeight < _minWindowHeight)
            {
                this.MaxHeight = this.MinHeight;
            }
            else if (nProperHeight > _maxWindowHeight)
            {
                this.Height = this.MaxHeight;
            }
            else
            {
                this.MaxHeight = nProperHeight;
            }
             #endregion

            // Layout for this product: the device, format and volume grids are collapsed and the
            // preset list gets a fixed height of 433.
            ProductName.Text = "for Sonic Radar";
            GridOutputDevice.Visibility = Visibility.Collapsed;
            GridInputDevice.Visibility = Visibility.Collapsed;
            AudioConfigGrid.Visibility = Visibility.Collapsed;
            AudioFormatGrid.Visibility = Visibility.Collapsed;
            PlaybackVolumeGrid.Visibility = Visibility.Collapsed;
            CaptureVolumeGrid.Visibility = Visibility.Collapsed;
            UserPresetControl.Height = 433;

            // The panel is created only once per window; the new object is stored in both panel
            // fields and placed in the right-hand grid.
            if (null == basicPanelBorderUC)
            {
                basicPanelBorderUC = advPanelBorderUC = new AdvPanelBorderUC();
                RightPanelGrid.Children.Add(basicPanelBorderUC);
            }
            // Only the Sonic Mapper plugin is shown, and its checkbox starts ticked; beam forming
            // and Dolby stay hidden.
            SonicMapperPlugin.Visibility = Visibility.Visible;
            SonicMapperCheckBox.IsChecked = true;
            BeamFormingPlugin.Visibility = Visibility.Collapsed;
            DolbyPlugin.Visibility = Visibility.Collapsed;
            // Initialize must run after the panel exists, because it calls the panel's Initialize
            // and the device updates feed it; it also needs the window handle, which exists once
            // Loaded fires.
            Initialize();

            // Started in jack mode for a plugged jack: its dialog opens once.
            if (App.PushJackDetectionWindow && App.JackPlugged)
            {
                // Cleared before the dialog opens so a later Loaded, on this or another main
                // window, does not show it again.
                App.PushJackDetectionWindow = false;
                JackManager jackManager = new JackManager(this, App.JackId);
                // Setting Owner keeps the jack dialog above the main window and ties it to the
                // main window's lifetime.
                jackManager.Owner = this;
                jackManager.Show();
            }
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Either this or dispatcher shutdown may come first; m_IsInit makes the second call do
            // nothing.
            Uninitialize();
        }

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            // Second entry point into teardown, used when the dispatcher begins shutting down.
            Uninitialize();
        }

        /// <summary>
        /// Sets up everything Uninitialize later releases; the order of the steps below matters
        /// because each reads state set by the ones before.
        /// </summary>
        void Initialize()
        {
            
            try
            {
                // Dolby support is optional: if the COM class cannot be created or queried, the
                // COMException is caught and only the Dolby plugin is hidden, while the rest of
                // initialization still runs.
                dolbyAPI = new DolbyHomeTheaterCOMClass();
                bool bState = false;
                dolbyAPI.GetDolbyState(out bState);
                DolbyCheckBox.IsChecked = bState;
                // The window registers itself as the observer, so Dolby state changes come back
                // through OnDolbyEvent.
                IDolbyHomeTheaterObserver observer = this;
                dolbyAPI.RegisterObserver(ref observer);
            }
            catch (COMException eCOM)
            {
                DolbyPlugin.Visibility = Visibility.Collapsed;
            }

            if (null != basicPanelBorderUC)
            {
                basicPanelBorderUC.Initialize();
            }

            // Must exist before UpdateAudioDeviceData(DataFlow.Capture) below, which looks up the
            // selected capture device in this dictionary.
            CaptureDevicesLoopback = new Dictionary<string, NahimicMicLoopback>();

            // Lists are filled first, then defaults are chosen, then the selection's data is
            // pushed into the controls and the surround panel; each step reads the list box
            // selection left by the one before.
            UpdateRenderAudioDeviceList();
            UpdateCaptureAudioDeviceList();
            ChooseDefaultDevice(DataFlow.Render);
            ChooseDefaultDevice(DataFlow.Capture);
            UpdateAudioDeviceData(DataFlow.Render);
            UpdateAudioDeviceData(DataFlow.Capture);
            UpdateVirtualSurroundPanel();

            // Endpoint notifications go to MMDeviceNotification, which is given this window.
            _mmDeviceNotification = new MMDeviceNotification(this);
            _mmDeviceEnumerator = new MMDeviceEnumerator();
            _mmDeviceEnumerator.RegisterEndpointNotificationCallback(_mmDeviceNotification);

            // The hook lets WndProc see WM_COPYDATA messages sent to this window's handle.
            HwndSource hwndSource = HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            hwndSource.AddHook(new HwndSourceHook(WndProc));

            // Subscribed here and unsubscribed in Uninitialize.
            Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;

            // Set last, so Uninitialize does nothing unless every step above completed without
            // throwing.
            m_IsInit = true;
        }

        void Uninitialize()
        {
            if (m_IsInit)
            {
                // Cleared first so a second call, such as Unloaded followed by shutdown, skips the
                // whole body.
                m_IsInit = false;


                // Each loopback started during the session is stopped if it is running and then
                // uninitialized; null entries are skipped.
                foreach (KeyValuePair<string, NahimicMicLoopback> kv in CaptureDevicesLoopback)
                {
                    if (null != kv.Value)
                    {
                        if (kv.Value.IsPlaying)
                        {
                            kv.Value.Stop();
                        }
                        kv.Value.Uninit();
                    }
                }


                //  Automatically reload current when closing the main UI if the current user preset is "Default".
                NSPreset currentPreset;
                // A default preset is simply reloaded, dropping unsaved edits; for a non-default
                // preset with pending edits the user is asked, and Yes saves it while No reloads
                // it; a non-default preset without edits is left as is.
                if (null != UserPresetControl)
                {
                    currentPreset = UserPresetControl.GetCurrentPreset();
                    if (currentPreset.IsDefault)
                    {
                        UserPresetControl.ReloadCurrentPreset();
                    }
                    else
                    {    //else check is the current preset should be saved
                        if (null != advPanelBorderUC && advPanelBorderUC.bIsAnyValueChange)
                        {
                            var result = System.Windows.MessageBox.Show("The current profile is not saved.\nIf you close the UI, your current settings would be lost.\nWould you like to save the current settings?", "Save profile ?",
                                System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (MessageBoxResult.Yes == result)
                            {
                                UserPresetControl.SavePreset(currentPreset);
                            }
                            else
                            {
                                UserPresetControl.ReloadCurrentPreset();
                            }
                        }

                        // Even the user presses OK in the message box, we still clear the flag to notify the reconstructed MainWindow
                        if (null != advPanelBorderUC)
                        {
                            advPanelBorderUC.bIsAnyValueChange = false;  //  when the preset is changed, clear the flag
                        }
                    }
                }
                // Child mixer windows close with the main window; their Unloaded handlers then
                // clear these fields.
                if (null != m_wChannelMixerWindow)
                {
                    m_wChannelMixerWindow.Close();
                }
                if (null != m_wRecordMixerWindow)
                {
                    m_wRecordMixerWindow.Close();
                }

                // Unregisters the same callback object registered in Initialize, so endpoint
                // notifications stop reaching this window after teardown.
                _mmDeviceEnumerator.UnregisterEndpointNotificationCallback(_mmDeviceNotification);
                Dispatcher.ShutdownStarted -= Dispatcher_ShutdownStarted;
            }
        }

        /// <summary>
        /// Acts only on WM_COPYDATA; it always returns IntPtr.Zero and never sets handled, so every
        /// message still goes on to normal processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case (int)enWinProcMsg.WM_COPYDATA:
                    {//  This message will be sent by NhLauncher when the user wants to change the current language.
                        Win32API.COPYDATASTRUCT cds = new Win32API.COPYDATASTRUCT();
                        // lParam points to a COPYDATASTRUCT from the sender; its dwData field
                        // carries the command code and lpData the payload.
                        cds = (Win32API.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, cds.GetType());

                        ENhLauncherCommand enCommand = (ENhLauncherCommand)(int)cds.dwData;
                        switch (enCommand)
                        {
                            case ENhLauncherCommand.NH_LAUNCHER_CommandChangeLanguage:
                                {
                                    ELanguage eLang = NhBaseConfig.NhLauncher.GetCurrentLanguage();
                                    NhBaseConfig.NhBaseConfig.SetLanguageResourceDictionary(eLang);
                                }
                                break;
                            case ENhLauncherCommand.NH_LAUNCHER_CommandSonicMapperState:
                                {
                                    bool isEnabled = false;
                                    // The payload is read as a 32-bit integer: 0 means disabled
                                    // and any other value means enabled, so 1 and -1 both enable.
                                    int nMapperState = Marshal.ReadInt32(cds.lpData);
                                    isEnabled = nMapperState != 0;
                                    // The checkbox update is queued on the dispatcher rather than
                                    // done inside the hook; setting IsChecked raises Checked or
                                    // Unchecked only when the value actually changes.
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                                    {
                                        SonicMapperCheckBox.IsChecked = isEnabled;
                                    }));
                                }
                                break;


                        }
                    }
                    break;


            }


            return IntPtr.Zero;
        }
       
        public bool FilterRenderAudioDevice(AudioDevice audioDevice)
        {
            // Accepts a device only when it and its FilterName are non-null and the lowercased
            // name contains the lowercased filter text; null input returns false.
            if (null != audioDevice && null != audioDevice.FilterName && audioDevice.FilterName.ToLower().Contains("".ToLower()))
            {
                return true;
            }

            return false;
        }

        public bool FilterCaptureAudioDevice(AudioDevice audioDevice)
        {
            // Same rule as FilterRenderAudioDevice, applied to capture endpoints.
            if (null != audioDevice && null != audioDevice.FilterName && audioDevice.FilterName.ToLower().Contains("".ToLower()))
            {
                return true;
            }
            return false;
        }

        public void UpdateRenderAudioDeviceList()
        {
            MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
            RenderDevices = new HashSet<AudioDevice>();

            // Any failure while enumerating is swallowed; because ItemsSource is assigned only
            // after the loop, the list box then keeps its previous contents while RenderDevices
            // already holds the new, partial set.
            try
            {
                // Only Active endpoints are enumerated, so disabled or unplugged devices never
                // appear in the list.
                MMDeviceCollection endpoints = enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);
                foreach (MMDevice endpointDevice in endpoints)
                {
                    // The filter runs on a temporary wrapper; a fresh AudioDevice for the same
                    // endpoint is what goes into the set.
                    AudioDevice ad = new AudioDevice(endpointDevice);
                    if (FilterRenderAudioDevice(ad))
                    {
                        RenderDevices.Add(new AudioDevice(endpointDevice));
                    }
                }
                // ItemsSource is reassigned and refreshed so the list box shows the new set
                // instead of the previous one.
                RenderDeviceListBox.ItemsSource = RenderDevices;
                RenderDeviceListBox.Items.Refresh();

                ChooseDefaultDevice(DataFlow.Render);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same steps as the render version for capture endpoints, but without a try block, so
        /// enumeration errors reach the caller.
        /// </summary>
        public void UpdateCaptureAudioDeviceList()
        {
            MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
            CaptureDevices = new HashSet<AudioDevice>();

            MMDeviceCollection endpoints = enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active);
            foreach (MMDevice endpointDevice in endpoints)
            {
                AudioDevice ad = new AudioDevice(endpointDevice);
                if (FilterCaptureAudioDevice(ad))
                {
                    CaptureDevices.Add(new AudioDevice(endpointDevice));
                }

            }
            CaptureDeviceListBox.ItemsSource = CaptureDevices;
            CaptureDeviceListBox.Items.Refresh();
            ChooseDefaultDevice(DataFlow.Capture);
        }

        /// <summary>
        /// Offers virtual surround for headphones, and for other devices only when their mixer
        /// format has exactly 2 channels; for example, a 6-channel speaker device shows the speaker
        /// picture but gets EnableVirtualSurround(false). With nothing selected the panel is left
        /// untouched.
        /// </summary>
        public void UpdateVirtualSurroundPanel()
        {
            AudioDevice renderDevice = (AudioDevice)RenderDeviceListBox.SelectedItem;

            if (renderDevice == null)
            {
                return;
            }

            if (null != advPanelBorderUC)
            {
                // Both test pictures are hidden first so that only the one matching the device
                // type ends up visible.
                advPanelBorderUC.SurroundTestSpeakerPicture.Visibility = Visibility.Hidden;
                advPanelBorderUC.SurroundTestHeadphonePicture.Visibility = Visibility.Hidden;
            }

            bool bAvailable = false;
            if (null != advPanelBorderUC)
            {
                if (renderDevice.Type == EAudioDeviceType.Headphones)
                {
                    bAvailable = true;
                    advPanelBorderUC.SurroundTestHeadphonePicture.Visibility = Visibility.Visible;
                }
                else
                {
                    advPanelBorderUC.SurroundTestSpeakerPicture.Visibility = Visibility.Visible;

                    if (renderDevice.MixerFormat.nChannels == 2)
                    {
                        bAvailable = true;
                    }
                }
                advPanelBorderUC.EnableVirtualSurround(bAvailable);
            }
        }

        /// <summary>
        /// Selects index 0 first as a fallback, then replaces it with the list entry equal to the
        /// system's default multimedia endpoint when that entry is present.
        /// </summary>
        public void ChooseDefaultDevice(DataFlow dataFlow)
        {
            MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
            if (dataFlow == DataFlow.Render)
            {
                // Changing the selection raises SelectionChanged, so the fallback device's data
                // and panel state are refreshed before the default is looked up.
                RenderDeviceListBox.SelectedIndex = 0;

                MMDevice endpointDevice = null;
                AudioDevice renderDevice = null;

                try
                {
                    // If no default endpoint can be obtained, the exception is swallowed and index
                    // 0 stays selected.
                    endpointDevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);

                    AudioDevice audioDevice = new AudioDevice(endpointDevice);
                    // Every render entry gets IsDefault updated, true only for the match, so a
                    // change of default also clears the old flag.
                    foreach (AudioDevice renderDeviceListItem in RenderDeviceListBox.Items)
                    {
                        if (renderDeviceListItem.Equals(audioDevice))
                        {
                            renderDeviceListItem.IsDefault = true;
                            renderDevice = renderDeviceListItem;
                        }
                        else
                        {
                            renderDeviceListItem.IsDefault = false;
                        }
                    }

                    // Rebinding and refreshing redraws the items so the changed IsDefault flags
                    // show.
                    RenderDeviceListBox.ItemsSource = RenderDevices;
                    RenderDeviceListBox.Items.Refresh();

                    if (null != renderDevice)
                    {
                        RenderDeviceListBox.SelectedItem = renderDevice;
                    }
                }
                catch
                {
                }
            }
            else
            {
                // The capture side only moves the selection; it does not set IsDefault on capture
                // entries.
                CaptureDeviceListBox.SelectedIndex = 0;

                try
                {
                    MMDevice endpointDevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Multimedia);
                    AudioDevice audioDevice = new AudioDevice(endpointDevice);
                    foreach (AudioDevice captureDeviceListItem in CaptureDeviceListBox.Items)
                    {
                        if (captureDeviceListItem.Equals(audioDevice))
                        {
                            CaptureDeviceListBox.SelectedItem = captureDeviceListItem;
                            break;
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// True while UpdateAudioDeviceData writes the format selectors, so
        /// AudioConfig_SelectionChanged ignores those changes made by code instead of sending a
        /// format back to the device.
        /// </summary>
        bool _bAudioConfigBlind = false;
        /// <summary>
        /// For render, maps the selected device's mixer format onto the selectors and points the
        /// volume controls at it; for capture, points the record controls at the device and syncs
        /// the loopback checkbox.
        /// </summary>
        public void UpdateAudioDeviceData(DataFlow dataFlow)
        {
            if (dataFlow == DataFlow.Render)
            {
                AudioDevice renderDevice = (AudioDevice)RenderDeviceListBox.SelectedItem;
                _bAudioConfigBlind = null != renderDevice;
                if (null != renderDevice)
                {

                    // Multichannel layouts are disabled for headsets, line-level outputs and
                    // headphones, leaving stereo selectable.
                    bool bAvailable = renderDevice.Type != EAudioDeviceType.Headset
                        && renderDevice.Type != EAudioDeviceType.LineLevel
                        && renderDevice.Type != EAudioDeviceType.Headphones;
                    AudioConfig40.IsEnabled = bAvailable;
                    AudioConfig51.IsEnabled = bAvailable;
                    AudioConfig71.IsEnabled = bAvailable;
                    WAVEFORMATEXTENSIBLE wf = renderDevice.MixerFormat;
                    // Channel counts other than 2, 4, 6 or 8, bit depths other than 16 or 24, and
                    // rates other than the four listed leave the previous selection in place.
                    switch (wf.nChannels)
                    {
                        case 2:
                            AudioConfig.SelectedItem = AudioConfig20;
                            break;
                        case 4:
                            AudioConfig.SelectedItem = AudioConfig40;
                            break;
                        case 6:
                            AudioConfig.SelectedItem = AudioConfig51;
                            break;
                        case 8:
                            AudioConfig.SelectedItem = AudioConfig71;
                            break;
                        default:
                            break;
                    }
                    // Uses the valid bits rather than the container size, so a 24-bit format in
                    // 32-bit containers selects the 24 item.
                    switch (wf.wValidBitsPerSample)
                    {
                        case 16:
                            AudioSampleSize.SelectedItem = AudioSampleSize16;
                            break;
                        case 24:
                            AudioSampleSize.SelectedItem = AudioSampleSize24;
                            break;
                        default:
                            break;
                    }
                    switch (wf.nSamplesPerSec)
                    {
                        case 44100:
                            AudioFreq.SelectedItem = AudioFreq44;
                            break;
                        case 48000:
                            AudioFreq.SelectedItem = AudioFreq48;
                            break;
                        case 96000:
                            AudioFreq.SelectedItem = AudioFreq96;
                            break;
                        case 192000:
                            AudioFreq.SelectedItem = AudioFreq192;
                            break;
                        default:
                            break;
                    }

                    // Selector updates are done; user changes from here on are handled again.
                    _bAudioConfigBlind = false;
                    // The volume and mute controls and the panel follow the selected render
                    // endpoint by its ID.
                    PlaybackVolumeSlider.MMDeviceID = renderDevice.ID;
                    PlaybackMuteCheckbox.MMDeviceID = renderDevice.ID;
                    if (null != basicPanelBorderUC)
                    {
                        basicPanelBorderUC.SetMMdeviceID(renderDevice.ID);
                    }
                }
            }
            else
            {
                AudioDevice captureDevice = (AudioDevice)CaptureDeviceListBox.SelectedItem;
                if (null != captureDevice)
                {
                    RecordVolumeSlider.MMDeviceID = captureDevice.ID;
                    RecordMuteCheckbox.MMDeviceID = captureDevice.ID;


                    string ID = captureDevice.ID;
                    NahimicMicLoopback _micLoopback = null;
                    // The checkbox shows whether this device's cached loopback is playing; a
                    // device with no cached entry shows unchecked.
                    if (CaptureDevicesLoopback.ContainsKey(ID))
                    {
                        _micLoopback = CaptureDevicesLoopback[ID];
                        MicLoopbackCheckbox.IsChecked = _micLoopback.IsPlaying;
                    }
                    else
                    {

                        MicLoopbackCheckbox.IsChecked = false;
                    }

                    // Loopback can be toggled only on an active endpoint, and is disabled when
                    // nothing is selected.
                    if (captureDevice.State == DeviceState.Active)
                    {
                        MicLoopbackCheckbox.IsEnabled = true;
                    }
                    else
                    {
                        MicLoopbackCheckbox.IsEnabled = false;
                    }

                }
                else
                {
                    MicLoopbackCheckbox.IsEnabled = false;
                }

            }
        }

        #endregion Common members

        #region panel buttons
        private void Header_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down, which this handler ensures by running on
            // MouseLeftButtonDown.
            DragMove();
        }

        #endregion panel buttons

        #region Device panel
        private void RenderDeviceListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting an inactive device is undone: the selection goes back to the item it
            // replaced, or to nothing if there was none, and assigning SelectedItem re-enters this
            // handler before the rest of this call runs.
            AudioDevice selectedAudioDevice = (AudioDevice)RenderDeviceListBox.SelectedItem;
            if (null != selectedAudioDevice && selectedAudioDevice.State != DeviceState.Active)
            {
                if (e.RemovedItems.Count > 0)
                {
                    RenderDeviceListBox.SelectedItem = e.RemovedItems[0];
                }
                else
                {
                    RenderDeviceListBox.SelectedItem = null;
                }
            }
            UpdateAudioDeviceData(DataFlow.Render);
            if (null != advPanelBorderUC)
            {
                // Nahimic enhancement and tuning need a non-SPDIF device and Dolby off;
                // bNahimicSupport stores only the device part of that rule.
                bool bAvailable = null != selectedAudioDevice && selectedAudioDevice.Type != EAudioDeviceType.SPDIF;
                bool nahimicAvailable = bAvailable && !DolbyCheckBox.IsChecked.Value;
                advPanelBorderUC.EnableAudioEnhancement(nahimicAvailable);
                advPanelBorderUC.EnableTuning(nahimicAvailable);                
                advPanelBorderUC.bNahimicSupport = bAvailable;
                UpdateVirtualSurroundPanel();
            }
        }

        bool bSupportBeamForming = false;
        private void CaptureDeviceListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AudioDevice selectedAudioDevice = (AudioDevice)CaptureDeviceListBox.SelectedItem;
            if (null != selectedAudioDevice && selectedAudioDevice.State != DeviceState.Active)
            {
                if (e.RemovedItems.Count > 0)
                {
                    CaptureDeviceListBox.SelectedItem = e.RemovedItems[0];
                }
                else
                {
                    CaptureDeviceListBox.SelectedItem = null;
                }
            }
            UpdateAudioDeviceData(DataFlow.Capture);

            // Read here and by BeamFormingCheckBox_Unchecked: mic effects are on only when the
            // selected capture device is a microphone and beam forming is off.
            bSupportBeamForming = null != selectedAudioDevice && selectedAudioDevice.Type == EAudioDeviceType.Microphone;
            // For example, a microphone with beam forming ticked gives false, so the panel's mic
            // effects stay off.
            bool _bEnable = bSupportBeamForming && true != BeamFormingCheckBox.IsChecked;
            if (null != advPanelBorderUC)
            {
                advPanelBorderUC.EnableMICEffect(_bEnable);
            }
        }

        /// <summary>
        /// The impedance items are collapsed first and shown again only for an active headphone
        /// device; "set as default" is enabled only for an active selection.
        /// </summary>
        private void RenderDeviceContextMenu_Opened(object sender, EventArgs e)
        {
            AudioDevice selectedAudioDevice = (AudioDevice)RenderDeviceListBox.SelectedItem;

            MenuItemOutputSeparator.Visibility = Visibility.Collapsed;
            MenuItemOutputLowImpedance.Visibility = Visibility.Collapsed;
            MenuItemOutputMediumImpedance.Visibility = Visibility.Collapsed;
            MenuItemOutputHighImpedance.Visibility = Visibility.Collapsed;

            if (null != selectedAudioDevice && selectedAudioDevice.State == DeviceState.Active)
            {
                MenuItemOutputDefaultDevice.IsEnabled = true;
                if (selectedAudioDevice.Type == EAudioDeviceType.Headphones)
                {
                    int nImpedance = 0;
                    AudioDeviceManagerCOM audioDevMgrCOM = new AudioDeviceManagerCOMClass();
                    // daltazo uses PCI filter name as hardware device name, 
                    // set to empty to get default value
                    string strDeviceName;
                    audioDevMgrCOM.GetFilterPath("", "", out strDeviceName);

                    CMediaDriverAPICOM cMediaDriverAPICOM = new CMediaDriverAPICOMClass();
                    // The current hardware gain in dB is read into nImpedance and mapped to one of
                    // three items: -12 or lower is low, above -12 up to -6 is medium, and above -6
                    // is high, so -9 ticks medium and 0 ticks high.
                    cMediaDriverAPICOM.GetHardwareGainDB(strDeviceName, out nImpedance);
                    MenuItemOutputLowImpedance.IsChecked = false;
                    MenuItemOutputMediumImpedance.IsChecked = false;
                    // All three are cleared first so exactly one ends up ticked.
                    MenuItemOutputHighImpedance.IsChecked = false;

                    if (nImpedance <= -12)
                    {
                        MenuItemOutputLowImpedance.IsChecked = true;
                    }
                    else if (nImpedance <= -6)
                    {
                        MenuItemOutputMediumImpedance.IsChecked = true;
                    }
                    else
                    {
                        MenuItemOutputHighImpedance.IsChecked = true;
                    }
                    MenuItemOutputSeparator.Visibility = Visibility.Visible;
                    MenuItemOutputLowImpedance.Visibility = Visibility.Visible;
                    MenuItemOutputMediumImpedance.Visibility = Visibility.Visible;
                    MenuItemOutputHighImpedance.Visibility = Visibility.Visible;
                }
            }
            else
            {
                MenuItemOutputDefaultDevice.IsEnabled = false;
            }
        }

        /// <summary>
        /// Same active-device rule as the render menu, without any impedance items.
        /// </summary>
        private void CaptureDeviceContextMenu_Opened(object sender, EventArgs e)
        {
            AudioDevice selectedAudioDevice = (AudioDevice)CaptureDeviceListBox.SelectedItem;

            if (null != selectedAudioDevice && selectedAudioDevice.State == DeviceState.Active)
            {
                MenuItemInputDefaultDevice.IsEnabled = true;
            }
            else
            {
                MenuItemInputDefaultDevice.IsEnabled = false;
            }
        }

        /// <summary>
        /// Any sender not named MenuItemOutputDefaultDevice is treated as the input item; the
        /// selected item is used without a null check, and the Opened handlers disable both items
        /// when no active device is selected.
        /// </summary>
        private void MenuItemAsDefaultDevice_Click(object sender, RoutedEventArgs e)
        {
            MenuItem _sender = (MenuItem)sender;

            ListBox listBox = null;
            if (_sender.Name == "MenuItemOutputDefaultDevice")
            {
                listBox = RenderDeviceListBox;
            }
            else
            {
                listBox = CaptureDeviceListBox;
            }

            AudioDeviceManagerCOM audioDevMgrCOM = new AudioDeviceManagerCOMClass();
            AudioDevice ad = (AudioDevice)listBox.SelectedItem;
            audioDevMgrCOM.SetAsDefaultDevice(ad.DataFlow, ad.ID);
        }

        /// <summary>
        /// Writes -12 dB, which the context menu reads back as low; the three impedance handlers
        /// differ only in the gain (-12, -6 or 0) and in which item they tick.
        /// </summary>
        private void MenuItemOutputLowImpedance_Click(object sender, RoutedEventArgs e)
        {
            CMediaDriverAPICOM cMediaDriverAPICOM = new CMediaDriverAPICOMClass();
            AudioDeviceManagerCOM audioDevMgrCOM = new AudioDeviceManagerCOMClass();
            // Daltazo uses PCI filter name as hardware device name, 
            // set to empty to get default value.
            string strDeviceName;
            audioDevMgrCOM.GetFilterPath("", "", out strDeviceName);

            cMediaDriverAPICOM.SetHardwareGainDB(strDeviceName, -12);
            MenuItemOutputHighImpedance.IsChecked = false;
            MenuItemOutputMediumImpedance.IsChecked = false;
            MenuItemOutputLowImpedance.IsChecked = true;
        }

        /// <summary>
        /// Writes -6 dB, which reads back as medium because it is above -12 but not above -6.
        /// </summary>
        private void MenuItemOutputMediumImpedance_Click(object sender, RoutedEventArgs e)
        {
            CMediaDriverAPICOM cMediaDriverAPICOM = new CMediaDriverAPICOMClass();
            AudioDeviceManagerCOM audioDevMgrCOM = new AudioDeviceManagerCOMClass();
            // Daltazo uses PCI filter name as hardware device name, 
            // set to empty to get default value.
            string strDeviceName;
            audioDevMgrCOM.GetFilterPath("", "", out strDeviceName);

            cMediaDriverAPICOM.SetHardwareGainDB(strDeviceName, -6);
            MenuItemOutputHighImpedance.IsChecked = false;
            MenuItemOutputMediumImpedance.IsChecked = true;
            MenuItemOutputLowImpedance.IsChecked = false;
        }

        /// <summary>
        /// Writes 0 dB, which reads back as high because it is above -6.
        /// </summary>
        private void MenuItemOutputHighImpedance_Click(object sender, RoutedEventArgs e)
        {
            CMediaDriverAPICOM cMediaDriverAPICOM = new CMediaDriverAPICOMClass();
            AudioDeviceManagerCOM audioDevMgrCOM = new AudioDeviceManagerCOMClass();
            // Daltazo uses PCI filter name as hardware device name, 
            // set to empty to get default value.
            string strDeviceName;
            audioDevMgrCOM.GetFilterPath("", "", out strDeviceName);

            cMediaDriverAPICOM.SetHardwareGainDB(strDeviceName, 0);
            MenuItemOutputHighImpedance.IsChecked = true;
            MenuItemOutputMediumImpedance.IsChecked = false;
            MenuItemOutputLowImpedance.IsChecked = false;
        }
        #endregion Device panel



        #region Window Buttons
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Only one About window exists at a time: an existing one is restored and activated rather
        /// than a second one being opened.
        /// </summary>
        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            if (null == _aboutWindow)
            {
                _aboutWindow = new AboutWindow();
                _aboutWindow.Unloaded += new RoutedEventHandler(_aboutWindow_Unloaded);
            }
            _aboutWindow.WindowState = System.Windows.WindowState.Normal;
            _aboutWindow.Show();
            _aboutWindow.Activate();
        }

        AboutWindow _aboutWindow = null;

        // clear the window handle to create another one next time.
        private void _aboutWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            _aboutWindow = null;
        }        
        #endregion Window Buttons

        #region Audio Config
        /// <summary>
        /// Builds a WAVEFORMATEXTENSIBLE from the three selectors and applies it to the selected
        /// render device when it differs from the current mixer format; it returns early while
        /// UpdateAudioDeviceData is writing the selectors or while any selector is empty.
        /// </summary>
        private void AudioConfig_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_bAudioConfigBlind)
            {
                return;
            }
            if (AudioFreq.SelectedItem == null || AudioConfig.SelectedItem == null || AudioSampleSize.SelectedItem == null)
            {
                return;
            }

            // The selector labels are read as text: the sample size is parsed as a number, while
            // the rate and layout are matched as strings.
            var strFreq = ((ListBoxItem)AudioFreq.SelectedItem).Content.ToString();
            var strConfig = ((ListBoxItem)AudioConfig.SelectedItem).Content.ToString();
            var strSampleSize = ((ListBoxItem)AudioSampleSize.SelectedItem).Content.ToString();
            AudioDevice renderDevice = (AudioDevice)RenderDeviceListBox.SelectedItem;

            WAVEFORMATEXTENSIBLE wf = new WAVEFORMATEXTENSIBLE();
            // 22 is the byte count of the extensible fields that follow the base WAVEFORMATEX
            // part.
            wf.cbSize = 22;
            wf.wValidBitsPerSample = (ushort)Int16.Parse(strSampleSize);

            // 24-bit samples are placed in 32-bit containers, while 16-bit samples use 16-bit
            // containers.
            if (wf.wValidBitsPerSample == 24)
            {
                wf.wBitsPerSample = 32;
            }
            else
            {
                wf.wBitsPerSample = wf.wValidBitsPerSample;
            }
            // Rates are matched by label text, so "44.1" becomes 44100; an unlisted label leaves
            // nSamplesPerSec at 0.
            switch (strFreq)
            {               
                case "44.1":
                    wf.nSamplesPerSec = 44100;
                    break;
                case "48":
                    wf.nSamplesPerSec = 48000;
                    break;
                case "96":
                    wf.nSamplesPerSec = 96000;
                    break;
                case "192":
                    wf.nSamplesPerSec = 192000;
                    break;
                default:
                    break;

            }

            // Masks: 0x03 is front left and right, 0x33 adds back left and right, 0x3F is front
            // left, right, center, LFE, back left and back right, and 0x63F adds side left and
            // right to that; unknown labels fall back to stereo.
            switch (strConfig)
            {
                case "7.1":
                    wf.dwChannelMask = 0x63F;
                    wf.nChannels = 8;
                    break;
                case "5.1":
                    wf.dwChannelMask = 0x3f;
                    wf.nChannels = 6;
                    break;
                case "Quadri":
                    wf.dwChannelMask = 0x33;
                    wf.nChannels = 4;
                    break;
                case "Stereo":
                    wf.dwChannelMask = 0x03;
                    wf.nChannels = 2;
                    break;
                default:
                    wf.dwChannelMask = 0x03;
                    wf.nChannels = 2;
                    break;
            }

            // Worked example: 5.1 at 48 kHz with 24-bit samples uses 32-bit containers, so
            // nBlockAlign = 6 × 32 / 8 = 24 bytes and nAvgBytesPerSec = 48000 × 24 = 1,152,000.
            wf.nBlockAlign = (ushort)(wf.nChannels * wf.wBitsPerSample / 8);
            wf.nAvgBytesPerSec = wf.nSamplesPerSec * wf.nBlockAlign;
            // 0xFFFE is WAVE_FORMAT_EXTENSIBLE, which tells the receiver to read the channel mask
            // and SubFormat.
            wf.wFormatTag = 0xFFFE;
            wf.SubFormat = MEDIASUBTYPE_PCM;

            // Only rate, channel count and container size are compared, so a change that leaves
            // all three equal to the mixer format is not sent.
            if (renderDevice.MixerFormat.nSamplesPerSec != wf.nSamplesPerSec ||
                renderDevice.MixerFormat.nChannels != wf.nChannels ||
                renderDevice.MixerFormat.wBitsPerSample != wf.wBitsPerSample)
            {
                var _AudioDeviceManager = new AudioDeviceManagerCOMClass();
                try
                {
                    _AudioDeviceManager.SetAudioFormat(renderDevice.ID, ref wf);
                }
                catch (COMException ex)
                {
                    // COM failures are logged, and the selectors keep the user's choice anyway.
                    NhBaseConfig.NhBaseConfig.ComExceptionLoger(ex.ToString());
                }
            }
            // The mixer window and the surround panel get the requested layout whether or not a
            // format was sent.
            if (null != m_wChannelMixerWindow)
            {
                m_wChannelMixerWindow.SetAudioConfig(strConfig);
            }
            if (null != advPanelBorderUC)
            {
                UpdateVirtualSurroundPanel();
                advPanelBorderUC.ModifyVisibleSpeaker(wf.nChannels);
            }
        }

        /// <summary>
        /// Each mixer window is created on first use and reused; its Unloaded handler resets the
        /// field so the next click creates a new one.
        /// </summary>
        ChannelMixerWindow m_wChannelMixerWindow = null;
        RecordMixerWindow m_wRecordMixerWindow = null;
        /// <summary>
        /// Acts on the clicked button's Name; buttons with other names do nothing.
        /// </summary>
        private void ConfigMixer(object sender, RoutedEventArgs e)
        {
            if (e.Source is Button)
            {
                switch (((Button)sender).Name)
                {
                    case "ButtonConfigPlaybackVolume":
                        if (null == m_wChannelMixerWindow)
                        {
                            m_wChannelMixerWindow = new ChannelMixerWindow();
                            m_wChannelMixerWindow.Unloaded += ChannelMixerWindowUnloaded;
                        }
                        m_wChannelMixerWindow.Show();
                        // Setting Topmost to true and then false brings the window to the front
                        // once without keeping it above other windows.
                        m_wChannelMixerWindow.Topmost = true;
                        m_wChannelMixerWindow.Activate();
                        m_wChannelMixerWindow.WindowState = WindowState.Normal;
                        m_wChannelMixerWindow.Topmost = false;
                        // The channel mixer gets the current layout label, such as "5.1";
                        // AudioConfig.SelectedItem must be set at this point.
                        m_wChannelMixerWindow.SetAudioConfig(((ListBoxItem)AudioConfig.SelectedItem).Content.ToString());

                        break;
                    case "ButtonConfigRecordVolume":
                        if (null == m_wRecordMixerWindow)
                        {
                            m_wRecordMixerWindow = new RecordMixerWindow();
                            m_wRecordMixerWindow.Unloaded += RecordMixerWindowUnloaded;
                        }
                        // The record mixer is given the current capture device set before it is
                        // shown.
                        m_wRecordMixerWindow.SetAudioDeviceList(CaptureDevices);
                        m_wRecordMixerWindow.Show();
                        m_wRecordMixerWindow.Topmost = true;
                        m_wRecordMixerWindow.Activate();
                        m_wRecordMixerWindow.WindowState = WindowState.Normal;
                        m_wRecordMixerWindow.Topmost = false;
                        break;
                    default:
                        break;
                }
            }
        }

        private void ChannelMixerWindowUnloaded(object sender, RoutedEventArgs e)
        {
            m_wChannelMixerWindow = null;
        }
        private void RecordMixerWindowUnloaded(object sender, RoutedEventArgs e)
        {
            m_wRecordMixerWindow = null;
        }
        #endregion

        #region SonicMapper Plugin

        private void SonicMapperButton_Click(object sender, RoutedEventArgs e)
        {
            // The Sonic Mapper configuration is opened through the launcher.
            NhBaseConfig.NhLauncher.OpenSonicMapperConfig();
        }

        private void SonicMapperCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The state goes both to the launcher and to the Nahimic settings, which are accessed
            // between UseNahimicSettings and ReleaseNahimicSettings; the config button follows the
            // checkbox.
            NhBaseConfig.NhLauncher.SetSonicMapperState(true);

            NahimicSettingsBaseControl.UseNahimicSettings();
            
            NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(ENahimicSetting.NS_SETT_SonicMapperState, true);
            NahimicSettingsBaseControl.ReleaseNahimicSettings();

            SonicMapperButton.IsEnabled = true;
        }

        private void SonicMapperCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Mirror of the Checked handler, writing false to both places and disabling the config
            // button.
            NhBaseConfig.NhLauncher.SetSonicMapperState(false);

            NahimicSettingsBaseControl.UseNahimicSettings();
            
            NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(ENahimicSetting.NS_SETT_SonicMapperState, false);
            NahimicSettingsBaseControl.ReleaseNahimicSettings();

            SonicMapperButton.IsEnabled = false;
        }
        #endregion

        #region BeamForming Plugin
        /// <summary>
        /// Single beam forming window, created on first click and cleared in its Unloaded handler.
        /// </summary>
        BeamFormingWindow _beamWindow = null;
        private void BeamFormingButton_Click(object sender, RoutedEventArgs e)
        {
            if (null == _beamWindow)
            {
                _beamWindow = new BeamFormingWindow();
                _beamWindow.Unloaded += new RoutedEventHandler(_beamWindow_Unloaded);
            }
            _beamWindow.Show();
            _beamWindow.Activate();
            _beamWindow.WindowState = WindowState.Normal;
        }

        // clear the window handle to create another one next time.
        private void _beamWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            _beamWindow = null;
        }

        private void BeamFormingCheckBox_Checked(object sender, RoutedEventArgs e)
        {                       
            // Writes the MIC state as on, then turns off the panel's other mic effects.
            NahimicSettingsBaseControl.UseNahimicSettings();
            NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(ENahimicSetting.NS_SETT_MICState, true);
            NahimicSettingsBaseControl.ReleaseNahimicSettings();

            //  if association exists
            if (null != advPanelBorderUC)
            {
                // Deselect all other MIC effect
                advPanelBorderUC.EnableMICEffect(false);
            }

            BeamFormingButton.IsEnabled = true;
        }

        private void BeamFormingCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Turning beam forming off closes its window and re-enables mic effects only when the
            // current capture device is a microphone, as recorded in bSupportBeamForming by
            // CaptureDeviceListBox_SelectionChanged.
            NahimicSettingsBaseControl.UseNahimicSettings();
            NahimicSettingsBaseControl.s_NahimicSettings.SetBoolSetting(ENahimicSetting.NS_SETT_MICState, false);
            NahimicSettingsBaseControl.ReleaseNahimicSettings();

            if (null != _beamWindow)
            {
                _beamWindow.Close();
            }

            //if association exists
            if (null != advPanelBorderUC)
            {
                advPanelBorderUC.EnableMICEffect(bSupportBeamForming);
            }
            BeamFormingButton.IsEnabled = false;
        }
        #endregion

        #region Dolby Plugin
        private void DolbyButton_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from launching the Dolby application is shown in a message box instead
            // of propagating.
            try
            {
                OpenDolby();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(string.Format("Error: {0}", ex.Message));
            }
        }

        private void OpenDolby()
        {
            string sPath = "";
            if (8 == IntPtr.Size
                || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                sPath = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            // The executable path is built from the ProgramFiles environment variable plus a fixed
            // relative path and started with Process.Start.
            sPath = Environment.GetEnvironmentVariable("ProgramFiles");
            System.Diagnostics.Process.Start(sPath + "\\Dolby Home Theater v4\\pcee4e.exe");
        }

        private void DolbyCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Dolby on: the state is written through the Dolby COM object, Nahimic enhancement and
            // tuning are disabled, and the preset list is disabled.
            DolbyButton.IsEnabled = true;
            dolbyAPI.SetDolbyState(true);
            if (null != advPanelBorderUC)
            {
                advPanelBorderUC.EnableAudioEnhancement(false);
                advPanelBorderUC.EnableTuning(false);
            }
            UserPresetControl.IsEnabled = false;
        }

        private void DolbyCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Dolby off: enhancement and tuning come back only for a non-SPDIF render device, the
            // same rule RenderDeviceListBox_SelectionChanged uses, and presets are re-enabled only
            // when the panel exists.
            DolbyButton.IsEnabled = false;
            dolbyAPI.SetDolbyState(false);
            if (null != advPanelBorderUC)
            {
                AudioDevice renderDevice = (AudioDevice)RenderDeviceListBox.SelectedItem;
                bool bAvailable = null != renderDevice && renderDevice.Type != EAudioDeviceType.SPDIF;
                if (bAvailable)
                {
                    advPanelBorderUC.EnableAudioEnhancement(true);
                    advPanelBorderUC.EnableTuning(true);
                }
                UserPresetControl.IsEnabled = true;
            }
        }

        /// <summary>
        /// Static, so it is shared by all MainWindow instances; it is set in Initialize and used by
        /// the checkbox handlers and OnDolbyEvent.
        /// </summary>
        public static DolbyHomeTheaterCOM dolbyAPI = null;

        /// <summary>
        /// Observer callback registered in Initialize: on a state-change event it re-reads the
        /// Dolby state and copies it to the checkbox; other events are ignored.
        /// </summary>
        public void OnDolbyEvent(EDolbyAPIEvents @event)
        {
            switch (@event)
            {
                case EDolbyAPIEvents.kDD_DState_Changed:
                    {
                        bool bState = false;
                        dolbyAPI.GetDolbyState(out bState);
                        DolbyCheckBox.IsChecked = bState;
                    }
                    break;

                default:
                    break;
            }
        }
        #endregion Dolby Plugin

        #region UserPreset control

        private void UserPresetControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The preset being left is RemovedItems[0]; with no removed item, as on the first
            // selection, nothing happens. A non-default preset with pending edits prompts, Yes
            // saves it and No saves nothing, and the change flag is cleared in both cases.
            if (e.RemovedItems.Count > 0)
            {
                NSPreset currentProfile = (NSPreset)e.RemovedItems[0];
                if (null != advPanelBorderUC && null != currentProfile)
                {
                    if (!currentProfile.IsDefault && advPanelBorderUC.bIsAnyValueChange)
                    {
                        var result = System.Windows.MessageBox.Show("The current profile is not saved.\nIf you select another profile, your current settings would be lost.\nWould you like to save the current settings?", "Save profile?",
                            System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (MessageBoxResult.Yes == result)
                        {
                            UserPresetControl.SavePreset(currentProfile);
                        }
                    }

                    // Even the user presses OK in the message box, we still clear the flag to notify the reconstructed MainWindow
                    advPanelBorderUC.bIsAnyValueChange = false;  //  when the preset is changed, clear the flag
                }
            }

            return;
        }

        private void UserPresetControl_PresetLoaded(object sender, NahimicSettingsUserPresets.PresetEventArgs e)
        {
            // After a preset loads, the panel re-syncs its reverb selection to it.
            if (null != advPanelBorderUC)
            {
                advPanelBorderUC.UpdateReverbSelection();
            }
        }

        private void UserPresetControl_PresetSaved(object sender, NahimicSettingsUserPresets.PresetEventArgs e)
        {
            // Saving marks the panel clean, so a later preset switch or close does not prompt.
            if (null != advPanelBorderUC)
            {
                advPanelBorderUC.bIsAnyValueChange = false;//  when the preset is saved, clear the flag
            }
        }


        #endregion  UserPreset control

        #region Microphone Loopback
        private NahimicMicLoopback _micLoopback = null;
        /// <summary>
        /// Finds or creates the loopback for the selected capture ID in CaptureDevicesLoopback,
        /// binds it to that endpoint, initializes it and starts it; it returns early if the device
        /// set or list box is missing, and does nothing if the loopback is already playing.
        /// </summary>
        private void MicLoopbackCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            if (null == CaptureDevices || null == CaptureDeviceListBox)
            {
                return;
            }

            AudioDevice selectedCaptureDevice = (AudioDevice)CaptureDeviceListBox.SelectedItem;
            string ID = selectedCaptureDevice.ID;
            NahimicMicLoopback _micLoopback = null;
            if (CaptureDevicesLoopback.ContainsKey(ID))
            {
                _micLoopback = CaptureDevicesLoopback[ID];
            }
            else
            {
                _micLoopback = new NahimicMicLoopback();
                CaptureDevicesLoopback.Add(ID, _micLoopback);
            }

            if (null != _micLoopback && !_micLoopback.IsPlaying)
            {
                _micLoopback.SetMMDevice(null, ID);
                try
                {
                    _micLoopback.Init();
                    // Handlers are removed before being added, so a reused loopback object never
                    // carries two subscriptions of the same handler; removing a handler that is
                    // not attached has no effect.
                    _micLoopback.LoopbackStopped -= _micLoopback_LoopbackStopped;
                    _micLoopback.LoopbackStarted -= _micLoopback_LoopbackStarted;
                    _micLoopback.LoopbackStopped += _micLoopback_LoopbackStopped;
                    _micLoopback.LoopbackStarted += _micLoopback_LoopbackStarted;

                    _micLoopback.Play();

                }
                catch
                {
                    // A failure in Init or Play unticks the box, which raises Unchecked; that
                    // handler stops the loopback only if it reports IsPlaying.
                    MicLoopbackCheckbox.IsChecked = false;
                }
            }
        }

        private void _micLoopback_LoopbackStarted(object sender, EventArgs e)
        {
            // Start and stop events update the checkbox through its dispatcher, keeping it in step
            // when the loopback starts or stops by itself.
            this.MicLoopbackCheckbox.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                MicLoopbackCheckbox.IsChecked = true;
            }));
        }

        private void _micLoopback_LoopbackStopped(object sender, EventArgs e)
        {
            this.MicLoopbackCheckbox.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                MicLoopbackCheckbox.IsChecked = false;
            }));
        }

        /// <summary>
        /// Stops and uninitializes the selected device's loopback if it is playing; the object
        /// stays in the dictionary for the next Checked, and with no selection nothing happens.
        /// </summary>
        private void MicLoopbackCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (null == CaptureDevices || null == CaptureDeviceListBox)
            {
                return;
            }

            AudioDevice selectedCaptureDevice = (AudioDevice)CaptureDeviceListBox.SelectedItem;
            if (null != selectedCaptureDevice)
            {
                string ID = selectedCaptureDevice.ID;
                NahimicMicLoopback _micLoopback = null;
                if (CaptureDevicesLoopback.ContainsKey(ID))
                {
                    _micLoopback = CaptureDevicesLoopback[ID];
                }

                if (null != _micLoopback && _micLoopback.IsPlaying)
                {
                    _micLoopback.Stop();
                    _micLoopback.Uninit();
                }
            }
        }
        #endregion Microphone Loopback

        #region misc handlers
        private void Listbox_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the right button press as handled so it goes no further along the routed event
            // path.
            e.Handled = true;
        }

        #endregion
    }
}

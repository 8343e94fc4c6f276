/*
 * Receives Windows endpoint notifications and keeps MainWindow's RenderDevices and CaptureDevices
 * collections and their list boxes in step with them. Each callback wraps the reported endpoint in
 * a new AudioDevice, which equals a listed entry when their IDs match, so Remove and Contains find
 * the existing entry. The class remembers the last known default render and capture devices so it
 * can clear their IsDefault flag when the default moves. List changes happen directly in the
 * callback, while list box selection and refresh are queued through the Dispatcher, and exceptions
 * from the list work are caught and discarded.
 */
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System;
using System.Windows.Threading;
using System.Linq ;
namespace TaldaNix
{
    public class MMDeviceNotification : IMMNotificationClient
    {
        MainWindow _mainWindow;
        /// <summary>
        /// Seeds the remembered defaults for the Multimedia role; if a flow has no default endpoint
        /// or wrapping it throws, that field stays null and the first default change for that flow
        /// has no old default to clear.
        /// </summary>
        public MMDeviceNotification(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            MMDeviceEnumerator localEnum = new MMDeviceEnumerator();
            MMDevice device = null;

            try
            {
                device = localEnum.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                _defaultRenderDevice = new AudioDevice(device);
            }
            catch
            {
                _defaultRenderDevice = null;
            }

            try
            {
                device = localEnum.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Multimedia);
                _defaultCaptureDevice = new AudioDevice(device);
            }
            catch
            {
                _defaultCaptureDevice = null;
            }

        }

        /// <summary>
        /// Last known default render device, replaced by the ID-equal instance from RenderDevices
        /// before use because the list may hold a different object for the same endpoint.
        /// </summary>
        private AudioDevice _defaultRenderDevice;
        private AudioDevice _defaultCaptureDevice;

        #region IMMNotificationClient Members

        public void OnDefaultDeviceChanged(DataFlow flow, Role role, String defaultDeviceId)
        {
            // Changes for other roles are ignored, matching the Multimedia role used by the
            // constructor and by AudioDevice.
            if (role != Role.Multimedia)
                return;

            MMDeviceEnumerator localEnum = new MMDeviceEnumerator();
            MMDevice localDevice = null;
            AudioDevice audioDevice = null;

            try
            {

                // A null id means the flow now has no default: audioDevice stays null, so the old
                // default is only cleared and the list box selection becomes null.
                if (defaultDeviceId != null)
                {
                    localDevice = localEnum.GetDevice(defaultDeviceId);
                    audioDevice = new AudioDevice(localDevice);
                }

                if (flow == DataFlow.Render)   // new default is Render device.
                {
                    // Finds the list entry equal by ID to the remembered device so IsDefault is
                    // cleared on the object the list box shows; if it is no longer listed the
                    // result is null and nothing is cleared.
                    _defaultRenderDevice = _mainWindow.RenderDevices.FirstOrDefault(it => it.Equals(_defaultRenderDevice));  // refresh _defaultRenderDevice.

                    if (_defaultRenderDevice != null)
                    {
                        _defaultRenderDevice.IsDefault = false;
                        // Removing and re-adding the old default moves it to the end of
                        // RenderDevices.
                        _mainWindow.RenderDevices.Remove(_defaultRenderDevice);
                        _mainWindow.RenderDevices.Add(_defaultRenderDevice);
                    }

                    if (audioDevice != null)
                    {
                        // A new default that MainWindow's filter rejects is dropped: nothing is
                        // added and the remembered default becomes null.
                        if (_mainWindow.FilterRenderAudioDevice(audioDevice))
                        {
                            // Removing by ID first replaces any older instance of this endpoint,
                            // so it is listed once, with the IsDefault value the new wrapper
                            // computed when constructed.
                            _mainWindow.RenderDevices.Remove(audioDevice);
                            _mainWindow.RenderDevices.Add(audioDevice);

                        }
                        else
                        {
                            audioDevice = null;
                        }

                    }


                    _defaultRenderDevice = audioDevice;
                    
                }
                else if (flow == DataFlow.Capture)   // new default is Capture device.
                {
                    // Same steps as the render branch, applied to CaptureDevices and
                    // FilterCaptureAudioDevice.
                    _defaultCaptureDevice = _mainWindow.CaptureDevices.FirstOrDefault(it => it.Equals(_defaultCaptureDevice));  // refresh _defaultCaptureDevice.

                    if (_defaultCaptureDevice != null)
                    {
                        _defaultCaptureDevice.IsDefault = false;
                        _mainWindow.CaptureDevices.Remove(_defaultCaptureDevice);
                        _mainWindow.CaptureDevices.Add(_defaultCaptureDevice);
                    }



                    if (audioDevice != null)
                    {
                        if (_mainWindow.FilterCaptureAudioDevice(audioDevice))
                        {
                            _mainWindow.CaptureDevices.Remove(audioDevice);
                            _mainWindow.CaptureDevices.Add(audioDevice);
                        }
                        else
                        {
                            audioDevice = null;
                        }
                    }

                    _defaultCaptureDevice = audioDevice;



                }
            }
            catch
            { }
           // Queued to the list box's Dispatcher because WPF controls may only be touched on their
           // own thread; it runs even when the try block threw, with audioDevice then possibly
           // null.
           _mainWindow.RenderDeviceListBox.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(

                            delegate()
                            {
                                // Any flow other than Render goes to the capture list box.
                                if (flow == DataFlow.Render)
                                {
                                    _mainWindow.RenderDeviceListBox.SelectedItem = audioDevice;
                                     _mainWindow.RenderDeviceListBox.Items.Refresh();
                                }
                                else
                                {
                                     _mainWindow.CaptureDeviceListBox.SelectedItem = audioDevice;
                                     _mainWindow.CaptureDeviceListBox.Items.Refresh() ;
                                }


                            }
                        ));
        }

        /// <summary>
        /// Nothing is done here; devices enter the lists through OnDeviceStateChanged or
        /// OnDefaultDeviceChanged.
        /// </summary>
        public void OnDeviceAdded(string pwstrDeviceId)
        {
          
        }

        /// <summary>
        /// Looks the removed id up again to learn its flow, then removes the ID-equal entry from
        /// the matching list; if the lookup or wrapping throws, both lists stay unchanged.
        /// </summary>
        public void OnDeviceRemoved(string deviceId)
        {
           
            try
            {
                MMDeviceEnumerator localEnum = new MMDeviceEnumerator();
                MMDevice localDevice = localEnum.GetDevice(deviceId);
                AudioDevice audioDevice = new AudioDevice(localDevice);
                // A device whose flow could not be read has DataFlow.All and is removed from
                // CaptureDevices.
                if (audioDevice.DataFlow == DataFlow.Render)
                {
                    _mainWindow.RenderDevices.Remove(audioDevice);


                }
                else
                {
                    _mainWindow.CaptureDevices.Remove(audioDevice);
                }

                if (audioDevice != null)
                {
                    _mainWindow.RenderDeviceListBox.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(

                            delegate()
                            {
                                if (audioDevice.DataFlow == DataFlow.Render)
                                   _mainWindow.RenderDeviceListBox.Items.Refresh();
                               else
                                    _mainWindow.CaptureDeviceListBox.Items.Refresh();
                               
                            }
                        ));
                }
            }
            catch
            { }
        
        }

        /// <summary>
        /// Copies the reported state onto a fresh wrapper; a device that passes MainWindow's filter
        /// is removed from its list when unplugged, not present or disabled, and added when it
        /// becomes active and is not already listed.
        /// </summary>
        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            if (deviceId == null)
                return;

            MMDeviceEnumerator localEnum = new MMDeviceEnumerator();
            AudioDevice audioDevice = null;

            try
            {
                MMDevice localDevice = localEnum.GetDevice(deviceId);
                audioDevice = new AudioDevice(localDevice);
                // Overrides the state read in the constructor, so the checks below use the state
                // carried by the notification.
                audioDevice.State = newState;
                if (audioDevice.DataFlow == DataFlow.Render)
                {
                    if (_mainWindow.FilterRenderAudioDevice(audioDevice))
                    {
                        if (audioDevice.State == DeviceState.Unplugged || audioDevice.State == DeviceState.NotPresent ||
                            audioDevice.State == DeviceState.Unplugged || audioDevice.State == DeviceState.Disabled)
                        {
                            if (_mainWindow.RenderDevices.Contains(audioDevice))
                                _mainWindow.RenderDevices.Remove(audioDevice);
                        }

                        // Contains compares by ID, so an endpoint reported active twice is added
                        // only once.
                        if (audioDevice.State == DeviceState.Active && !_mainWindow.RenderDevices.Contains(audioDevice))
                            _mainWindow.RenderDevices.Add(audioDevice);

                    }

                }
                else
                {
                    if (_mainWindow.FilterCaptureAudioDevice(audioDevice))
                    {
                        if (audioDevice.State == DeviceState.Unplugged || audioDevice.State == DeviceState.NotPresent ||
                            audioDevice.State == DeviceState.Unplugged || audioDevice.State == DeviceState.Disabled)
                        {
                            if (_mainWindow.CaptureDevices.Contains(audioDevice))
                                _mainWindow.CaptureDevices.Remove(audioDevice);



                        }

                        if (audioDevice.State == DeviceState.Active && !_mainWindow.CaptureDevices.Contains(audioDevice))
                            _mainWindow.CaptureDevices.Add(audioDevice);
                    }

                }
            }
            catch
            { }

            // The refresh is queued whenever a wrapper was built, even if the filter rejected it
            // or a later step threw.
            if (audioDevice != null)
            {
                _mainWindow.RenderDeviceListBox.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(

                            delegate()
                            {
                                if (audioDevice.DataFlow == DataFlow.Render)
                                    _mainWindow.RenderDeviceListBox.Items.Refresh();
                                else
                                    _mainWindow.CaptureDeviceListBox.Items.Refresh();

                            }
                        ));
            }

        }

        /// <summary>
        /// Only device-format and full-range-speaker property changes are handled; any other key
        /// returns without work.
        /// </summary>
        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
            //AUDIO ENDPOINT FORMAT CHANGE.
            if (key.Equals(PropertyKeys.PKEY_AudioEngine_DeviceFormat)
                || key.Equals(PropertyKeys.PKEY_AudioEndpoint_FullRangeSpeakers
                              ))
            {
                MMDeviceEnumerator localEnum = new MMDeviceEnumerator();
                try
                {
                    MMDevice localDevice = localEnum.GetDevice(pwstrDeviceId);
                    AudioDevice audioDevice = new AudioDevice(localDevice);

                  

                    #region UPDATE DEVICES WHICH HAVE CORRECT FILTER
                    // Both names are lowercased before the case-sensitive Contains, so they match
                    // only lower-case text in FilterName; a match queues UpdateAudioDeviceData for
                    // the device's flow on the window's Dispatcher.
                    if (audioDevice.FilterName != null)
                        if (audioDevice.FilterName.Contains(Preference.FILTER_NAME.ToLower()) || audioDevice.FilterName.Contains("RALNELIA".ToLower()))
                        {
                            _mainWindow.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(

                                delegate()
                                {
                                    _mainWindow.UpdateAudioDeviceData(audioDevice.DataFlow);
                                }
                                ));
                        }

                    #endregion
                }
                catch
                { }
            }
        }
        #endregion
    }
}

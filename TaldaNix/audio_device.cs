/*
 * Wraps an NAudio MMDevice as a snapshot: the constructor reads ID, name, state, flow, default
 * status and the filter-name property once, each in its own try so one failing read falls back to
 * a default instead of failing the object. Equality and hashing use only the ID, which is how the
 * device lists match a fresh wrapper to a listed entry. MixerFormat, unlike the other properties,
 * reads the property store on every call.
 */
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System;
using System.Runtime.InteropServices;
using AudioDeviceManagerLib;

namespace TaldaNix
{
    /// <summary>
    /// Values follow the Windows EndpointFormFactor enumeration, since getAudioType casts the
    /// form-factor property straight to this type.
    /// </summary>
    public enum EAudioDeviceType
    {
        RemoteNetworkDevice = 0,
        Speakers = 1,
        LineLevel = 2,
        Headphones = 3,
        Microphone = 4,
        Headset = 5,
        Handset = 6,
        UnknownDigitalPassthrough = 7,
        SPDIF = 8,
        DigitalAudioDisplayDevice = 9,
        UnknownFormFactor = 10,
        EndpointFormFactor_enum_count = 11
    }

    public class AudioDevice
    {
        bool _isDefault;
        string _name;
        string _filterName;
        string _id;
        DataFlow _dataFlow;
        DeviceState _state;
        EAudioDeviceType _type;


        private MMDevice _mmDevice;

        

        /// <summary>
        /// A null filter name gives UnknownFormFactor, a filter containing _outfront_wave gives
        /// Headphones, otherwise the form-factor value is cast, so 3 becomes Headphones; any
        /// failure also yields UnknownFormFactor.
        /// </summary>
        private EAudioDeviceType getAudioType()
        {
            if (this.FilterName == null)
                return EAudioDeviceType.UnknownFormFactor;

            try
            {
                if (this.FilterName.Contains("_outfront_wave"))
                    return EAudioDeviceType.Headphones;

                PropertyStoreProperty propertyStoreProperty = _mmDevice.Properties[PropertyKeys.PKEY_AudioEndpoint_FormFactor];
                if (propertyStoreProperty != null)
                {
                    return (EAudioDeviceType)(uint)propertyStoreProperty.Value;
                }
                return EAudioDeviceType.UnknownFormFactor;
            }
            catch
            {
                return EAudioDeviceType.UnknownFormFactor;
            }
        }

        public WAVEFORMATEXTENSIBLE MixerFormat
        {
            get
            {
                WAVEFORMATEXTENSIBLE format = new WAVEFORMATEXTENSIBLE();

                // The bytes are pinned so PtrToStructure can copy them into a
                // WAVEFORMATEXTENSIBLE, and the handle is freed right after the copy.
                PropertyStoreProperty propertyStoreProperty = _mmDevice.Properties[PropertyKeys.PKEY_AudioEngine_DeviceFormat];
                if (propertyStoreProperty != null)
                {
                    byte[] ProbeFormatData = (byte[])propertyStoreProperty.Value;

                    GCHandle data_handle = GCHandle.Alloc(ProbeFormatData, GCHandleType.Pinned);
                    format = (WAVEFORMATEXTENSIBLE)Marshal.PtrToStructure(
                        data_handle.AddrOfPinnedObject(), typeof(WAVEFORMATEXTENSIBLE));
                    data_handle.Free();

                    return format;
                }
                else
                {
                    // Without the property, a 2-channel, 16-bit, 48000 Hz format is returned with
                    // its other fields left at zero.
                    format.nChannels = 2;
                    format.wBitsPerSample = 16;
                    format.nSamplesPerSec = 48000;

                    return format;
                }
            }
        }


      
        public AudioDevice(MMDevice mmDevice)
        {
            _mmDevice = mmDevice;
            this._isDefault = false;
            

            try
            {
                MMDeviceEnumerator localEnum = new MMDeviceEnumerator();
                // Default status is fixed here by comparing IDs with the current Multimedia
                // default of the same flow; later changes come only through the IsDefault setter.
                MMDevice device = localEnum.GetDefaultAudioEndpoint(_mmDevice.DataFlow, Role.Multimedia);
                if (device != null && _mmDevice != null)
                {
                    try
                    {
                        this._isDefault = _mmDevice.ID == device.ID;
                    }
                    catch
                    {
                        this._isDefault = false;
                    }
                }
            }
            catch
            {
                this._isDefault = false;
            }

            try
            {
                this._id = _mmDevice.ID;
            }
            catch
            {
                this._id = null;
            }

            try
            {
                this._name = _mmDevice.FriendlyName;
            }
            catch
            {
                this._name = "unknown";
            }

            try
            {
                this._state = _mmDevice.State;
            }
            catch
            {
                this._state = DeviceState.NotPresent;
            }

            try
            {
                this._dataFlow = _mmDevice.DataFlow;
            }
            catch
            {
                this._dataFlow = DataFlow.All;
            }

            try
            {
                PropertyStoreProperty propertyStoreProperty = _mmDevice.Properties[CustomPropertyKeys.PKEY_AudioEngine_FilterName];
                if (propertyStoreProperty != null)
                {
                    _filterName = (string)propertyStoreProperty.Value;
                }
            }
            catch
            {
                _filterName = null;
            }


            // Computed last because getAudioType depends on _filterName and _mmDevice already
            // being set.
            _type = getAudioType();
        }

        #region properties

        public bool IsDefault
        {
            get { return _isDefault; }
            set { _isDefault = value; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string ID
        {
            get { try { return _id; } catch { return null; } }
        }

        public DeviceState State
        {
            set { _state = value; }
            get { return _state; }
        }


        public DataFlow DataFlow
        {
            get { return _dataFlow; }
        }


        public EAudioDeviceType Type
        {
            get { return _type; }
        }
        

        public string FilterName
        {
            get { return _filterName; }
        }
        #endregion


        #region Override Functions

        public override string ToString()
        {
            return Name;
        }
        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != typeof(AudioDevice))
                return false;
            try
            {
                AudioDevice sObj = (AudioDevice)obj;
                // Wrappers built from different MMDevice objects are equal when their IDs match;
                // two null IDs also compare equal.
                return this.ID == sObj.ID;
            }
            catch
            { }
            return false;
        }

        /// <summary>
        /// A null ID throws inside the try, so every such wrapper hashes to -1.
        /// </summary>
        public override int GetHashCode()
        {
            try
            {
                return _id.GetHashCode();
            }
            catch
            { }
            return -1;
        }
        #endregion
    }
}

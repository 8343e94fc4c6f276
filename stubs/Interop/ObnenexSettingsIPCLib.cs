// Stand-in for the vendor's second settings service (a COM type library that can't be had here),
// the one the Obnenex controls use. It keeps every setting in memory; see SettingsStore.
using System;
using System.Collections.Generic;
using NAudio.CoreAudioApi;
using SettingsServiceStubs;

namespace ObnenexSettingsIPCLib
{
    public enum EObnenexSetting
    {
        ACTIVATE_VOICE_CLARITY,
        VOICE_CLARITY_DEFAULT_DEVICE
    }

    public interface ObnenexSettingsCOMCtrl
    {
        event Action<EObnenexSetting> SettingChanged;
        void SerializeOnWrite(bool bSerialize);
        void GetBoolSetting(EObnenexSetting eSetting, out bool value);
        void SetBoolSetting(EObnenexSetting eSetting, bool value);
        void GetFloatSetting(EObnenexSetting eSetting, out float value);
        void SetFloatSetting(EObnenexSetting eSetting, float value);
        void GetFloatTraits(EObnenexSetting eSetting, out float def, out float min, out float max);
        void GetSourceAudioMask(out int mask);
        void GetVADAsDefaultDevice(out bool value);
        void GetVUMeterEnergy(EObnenexSetting eSetting, out float value);
    }

    public class ObnenexSettingsCOMCtrlClass : ObnenexSettingsCOMCtrl
    {
        internal static readonly SettingsStore<EObnenexSetting> Store = new SettingsStore<EObnenexSetting>(
            new Dictionary<EObnenexSetting, float[]>());

        public event Action<EObnenexSetting> SettingChanged
        {
            add { Store.Changed += value; }
            remove { Store.Changed -= value; }
        }

        public void SerializeOnWrite(bool bSerialize)
        {
            Store.SerializeOnWrite = bSerialize;
        }

        public void GetBoolSetting(EObnenexSetting eSetting, out bool value)
        {
            value = Store.Get<bool>(eSetting);
        }

        public void SetBoolSetting(EObnenexSetting eSetting, bool value)
        {
            Store.Set(eSetting, value);
        }

        public void GetFloatSetting(EObnenexSetting eSetting, out float value)
        {
            value = Store.Get<float>(eSetting);
        }

        public void SetFloatSetting(EObnenexSetting eSetting, float value)
        {
            Store.Set(eSetting, value);
        }

        public void GetFloatTraits(EObnenexSetting eSetting, out float def, out float min, out float max)
        {
            Store.GetFloatTraits(eSetting, out def, out min, out max);
        }

        /// <summary>
        /// The speaker mask of the default output's mix format: stereo 0x3, 5.1 0x3F, 7.1 0x63F.
        /// </summary>
        public void GetSourceAudioMask(out int mask)
        {
            mask = 0x3;
            try
            {
                using (MMDeviceEnumerator enumerator = new MMDeviceEnumerator())
                {
                    int channels = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia).AudioClient.MixFormat.Channels;
                    mask = channels >= 8 ? 0x63F : channels >= 6 ? 0x3F : 0x3;
                }
            }
            catch (Exception)
            {
            }
        }

        public void GetVADAsDefaultDevice(out bool value)
        {
            GetBoolSetting(EObnenexSetting.VOICE_CLARITY_DEFAULT_DEVICE, out value);
        }

        public void GetVUMeterEnergy(EObnenexSetting eSetting, out float value)
        {
            value = Store.GetVUMeterEnergy(eSetting);
        }
    }
}

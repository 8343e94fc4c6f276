// Stand-in for the vendor's audio-effect settings service (a COM type library that can't be had
// here). It keeps every setting in memory; see SettingsStore.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NAudio.CoreAudioApi;
using SettingsServiceStubs;

namespace NahimicSettingsIPCLib
{
    public enum INahimicSettingsCOMCtrlC_res
    {
        C_OK = 0
    }

    public enum ENahimicSetting
    {
        eset_vumeter_enable,
        VADSetVADAsDefaultDevice,
        VADSetOutputDeviceId,
        VADGetVADOutputDeviceId,
        NS_CRS_REVERB_FILTER_INDEX,
        NS_CRS_FAR_CHANNEL_LFILTER,
        NS_CRS_FAR_CHANNEL_RFILTER,
        NS_SETT_SonicMapperState,
        NS_SETT_MICState,
        NAHIMIC_SETTING_LONG_JACK_FRONTL_MAPPING,
        NAHIMIC_SETTING_LONG_JACK_FRONTR_MAPPING,
        NAHIMIC_SETTING_LONG_JACK_CENTER_MAPPING,
        NAHIMIC_SETTING_LONG_JACK_LFE_MAPPING,
        NAHIMIC_SETTING_LONG_JACK_BACKL_MAPPING,
        NAHIMIC_SETTING_LONG_JACK_BACKR_MAPPING,
        NAHIMIC_SETTING_LONG_JACK_SIDEL_MAPPING,
        NAHIMIC_SETTING_LONG_JACK_SIDER_MAPPING,
        NAHIMIC_SETTING_BOOL_ENABLE_BEAMFORMING,
        NAHIMIC_SETTING_BOOL_ENABLE_EDGE_NOISE_CLEANING,
        NS_SPEAKER_ANGLE_FRONT_LEFT,
        NS_SPEAKER_ANGLE_FRONT_RIGHT,
        NS_SPEAKER_ANGLE_CENTER,
        NS_SPEAKER_ANGLE_SIDE_LEFT,
        NS_SPEAKER_ANGLE_SIDE_RIGHT,
        NS_SPEAKER_ANGLE_REAR_LEFT,
        NS_SPEAKER_ANGLE_REAR_RIGHT,
        EQState,
        BassBoostState,
        NoiseGateState,
        VirtualSurroundState,
        ReverbState,
        RoomCorrState,
        RoomFL,
        RoomFR,
        RoomFC,
        RoomRL,
        RoomRR,
        RoomSL,
        RoomSR,
        GainDBSideLeft,
        GainDBRearLeft,
        GainDBFrontLeft,
        GainDBCenter,
        GainDBSubwoofer,
        GainDBFrontRight,
        GainDBRearRight,
        GainDBSideRight
    }

    public enum EEQBand
    {
        EQ_BAND_31HZ,
        EQ_BAND_62HZ,
        EQ_BAND_125HZ,
        EQ_BAND_250HZ,
        EQ_BAND_500HZ,
        EQ_BAND_1KHZ,
        EQ_BAND_2KHZ,
        EQ_BAND_4KHZ,
        EQ_BAND_8KHZ,
        EQ_BAND_16KHZ
    }

    /// <summary>
    /// One bit a speaker, as in a wave format's channel mask.
    /// </summary>
    [Flags]
    public enum EAudioMask
    {
        FRONT_LEFT = 0x1,
        FRONT_RIGHT = 0x2,
        FRONT_CENTER = 0x4,
        LOW_FREQUENCY = 0x8,
        BACK_LEFT = 0x10,
        BACK_RIGHT = 0x20,
        SIDE_LEFT = 0x200,
        SIDE_RIGHT = 0x400
    }

    public struct ByteSafeArray
    {
        public byte[] aByteArray;
        public int nCount;
    }

    public struct BShortStringArray
    {
        public Array aBString;
    }

    public interface NahimicSettingsCOMCtrl
    {
        event Action<ENahimicSetting> SettingChanged;
        INahimicSettingsCOMCtrlC_res BeginBatchWrite();
        INahimicSettingsCOMCtrlC_res EndBatchWrite();
        INahimicSettingsCOMCtrlC_res SerializeOnWrite(bool bSerialize);
        INahimicSettingsCOMCtrlC_res CreateShortStringArrayInstance(ref BShortStringArray array);
        INahimicSettingsCOMCtrlC_res DestroyShortStringArrayInstance(ref BShortStringArray array);
        INahimicSettingsCOMCtrlC_res GetBoolSetting(ENahimicSetting eSetting, out bool value);
        INahimicSettingsCOMCtrlC_res SetBoolSetting(ENahimicSetting eSetting, bool value);
        INahimicSettingsCOMCtrlC_res GetLongSetting(ENahimicSetting eSetting, out int value);
        INahimicSettingsCOMCtrlC_res SetLongSetting(ENahimicSetting eSetting, int value);
        INahimicSettingsCOMCtrlC_res GetFloatSetting(ENahimicSetting eSetting, out float value);
        INahimicSettingsCOMCtrlC_res SetFloatSetting(ENahimicSetting eSetting, float value);
        INahimicSettingsCOMCtrlC_res GetFloatTraits(ENahimicSetting eSetting, out float def, out float min, out float max);
        INahimicSettingsCOMCtrlC_res SetByteArraySetting(ENahimicSetting eSetting, ByteSafeArray value);
        INahimicSettingsCOMCtrlC_res SetEQGain(EEQBand band, float gainDB);
        INahimicSettingsCOMCtrlC_res GetVADAsDefaultDevice(out bool value);
        INahimicSettingsCOMCtrlC_res GetNahimicSettingsDeviceCount(out int count);
        INahimicSettingsCOMCtrlC_res GetDeviceCodeName(int id, out string codeName);
        INahimicSettingsCOMCtrlC_res SetNahimicDeviceId(int id);
        INahimicSettingsCOMCtrlC_res GetOutputDeviceCount(out int count);
        INahimicSettingsCOMCtrlC_res GetOutputDeviceNames(ref BShortStringArray names);
        INahimicSettingsCOMCtrlC_res GetOutputDeviceId(out int id);
        INahimicSettingsCOMCtrlC_res GetVUMeterEnergy(ENahimicSetting eSetting, out float value);
        INahimicSettingsCOMCtrlC_res GetUserPresetCount(out int count);
        INahimicSettingsCOMCtrlC_res GetUserPresetName(int id, out string name);
        INahimicSettingsCOMCtrlC_res GetCurrentUserPresetId(out int id);
        INahimicSettingsCOMCtrlC_res LoadUserPreset(int id);
        INahimicSettingsCOMCtrlC_res SaveUserPreset(int id);
    }

    /// <summary>
    /// Every instance works on the one store, as every client of the service sees the same
    /// settings.
    /// </summary>
    public class NahimicSettingsCOMCtrlClass : NahimicSettingsCOMCtrl
    {
        /// <summary>
        /// Default, minimum and maximum: speaker angles in degrees from the front, clockwise, and
        /// channel gains in dB. Other float settings range from 0 to 1.
        /// </summary>
        internal static readonly SettingsStore<ENahimicSetting> Store = new SettingsStore<ENahimicSetting>(
            new Dictionary<ENahimicSetting, float[]>
            {
                { ENahimicSetting.NS_SPEAKER_ANGLE_FRONT_LEFT, new float[] { -30f, -45f, -15f } },
                { ENahimicSetting.NS_SPEAKER_ANGLE_FRONT_RIGHT, new float[] { 30f, 15f, 45f } },
                { ENahimicSetting.NS_SPEAKER_ANGLE_CENTER, new float[] { 0f, 0f, 0f } },
                { ENahimicSetting.NS_SPEAKER_ANGLE_SIDE_LEFT, new float[] { -90f, -110f, -60f } },
                { ENahimicSetting.NS_SPEAKER_ANGLE_SIDE_RIGHT, new float[] { 90f, 60f, 110f } },
                { ENahimicSetting.NS_SPEAKER_ANGLE_REAR_LEFT, new float[] { -150f, -170f, -120f } },
                { ENahimicSetting.NS_SPEAKER_ANGLE_REAR_RIGHT, new float[] { 150f, 120f, 170f } },
                { ENahimicSetting.GainDBSideLeft, new float[] { 0f, -12f, 12f } },
                { ENahimicSetting.GainDBRearLeft, new float[] { 0f, -12f, 12f } },
                { ENahimicSetting.GainDBFrontLeft, new float[] { 0f, -12f, 12f } },
                { ENahimicSetting.GainDBCenter, new float[] { 0f, -12f, 12f } },
                { ENahimicSetting.GainDBSubwoofer, new float[] { 0f, -12f, 12f } },
                { ENahimicSetting.GainDBFrontRight, new float[] { 0f, -12f, 12f } },
                { ENahimicSetting.GainDBRearRight, new float[] { 0f, -12f, 12f } },
                { ENahimicSetting.GainDBSideRight, new float[] { 0f, -12f, 12f } }
            });

        /// <summary>
        /// The user presets, the first being the default one; each is a snapshot of the settings.
        /// </summary>
        private static readonly string[] s_PresetNames = { "Default", "Game", "Movie", "Music" };
        private static readonly Dictionary<ENahimicSetting, object>[] s_Presets =
        {
            new Dictionary<ENahimicSetting, object>(),
            new Dictionary<ENahimicSetting, object>(),
            new Dictionary<ENahimicSetting, object>(),
            new Dictionary<ENahimicSetting, object>()
        };
        private static int s_CurrentPresetId;

        private static readonly float[] s_EQGains = new float[10];
        private static readonly string[] s_DeviceCodeNames = { "Speakers", "Headphones" };
        private static int s_DeviceId;

        public event Action<ENahimicSetting> SettingChanged
        {
            add { Store.Changed += value; }
            remove { Store.Changed -= value; }
        }

        public INahimicSettingsCOMCtrlC_res BeginBatchWrite()
        {
            Store.BeginBatch();
            return INahimicSettingsCOMCtrlC_res.C_OK;
        }

        public INahimicSettingsCOMCtrlC_res EndBatchWrite()
        {
            Store.EndBatch();
            return INahimicSettingsCOMCtrlC_res.C_OK;
        }

        public INahimicSettingsCOMCtrlC_res SerializeOnWrite(bool bSerialize)
        {
            Store.SerializeOnWrite = bSerialize;
            return INahimicSettingsCOMCtrlC_res.C_OK;
        }

        public INahimicSettingsCOMCtrlC_res CreateShortStringArrayInstance(ref BShortStringArray array)
        {
            array.aBString = new string[0];
            return INahimicSettingsCOMCtrlC_res.C_OK;
        }

        public INahimicSettingsCOMCtrlC_res DestroyShortStringArrayInstance(ref BShortStringArray array)
        {
            array.aBString = null;
            return INahimicSettingsCOMCtrlC_res.C_OK;
        }

        public INahimicSettingsCOMCtrlC_res GetBoolSetting(ENahimicSetting eSetting, out bool value)
        {
            value = Store.Get<bool>(eSetting);
            return INahimicSettingsCOMCtrlC_res.C_OK;
        }

        public INahimicSettingsCOMCtrlC_res SetBoolSetting(ENahimicSetting eSetting, bool value)
        {
            Store.Set(eSetting, value);
            return INahimicSettingsCOMCtrlC_res.C_OK;
        }

        public INahimicSettingsCOMCtrlC_res GetLongSetting(ENahimicSetting eSetting, out int value)
        {
            value = Store.Get<int>(eSetting);
            return INahimicSettingsCOMCtrlC_res.C_OK;
        }

        /// <summary>
        /// The VAD output device id is read under another name, which is told of the change too.
        /// </summary>
        public INahimicSettingsCOMCtrlC_res SetLongSetting(ENahimicSetting eSetting, int value)
        {
            Store.Set(eSetting, value);
            if (eSetting == ENahimicSetting.VADSetOutputDeviceId)
                Store.Set(ENahimicSetting.VADGetVADOutputDeviceId, value);
            return INahimicSettingsCOMCtrlC_res.C_OK;
        }

        public INahimicSettingsCOMCtrlC_res GetFloatSetting(ENahimicSetting eSetting, out float value)
        {
            value = Store.Get<float>(eSetting);
            return INahimicSettingsCOMCtrlC_res.C_OK;
        }

        public INahimicSettingsCOMCtrlC_res SetFloatSetting(ENahimicSetting eSetting, float value)
        {
            Store.Set(eSetting, value);
            return INahimicSettingsCOMCtrlC_res.C_OK;
        }

        public INahimicSettingsCOMCtrlC_res GetFloatTraits(ENahimicSetting eSetting, out float def, out float min, out float max)
        {
            Store.GetFloatTraits(eSetting, out def, out min, out max);
            return INahimicSettingsCOMCtrlC_res.C_OK;
        }

        public INahimicSettingsCOMCtrlC_res SetByteArraySetting(ENahimicSetting eSetting, ByteSafeArray value)
        {
            byte[] data = new byte[value.nCount];
            Array.Copy(value.aByteArray, data, value.nCount);
            Store.Set(eSetting, data);
            return INahimicSettingsCOMCtrlC_res.C_OK;
        }

        public INahimicSettingsCOMCtrlC_res SetEQGain(EEQBand band, float gainDB)
        {
            s_EQGains[(int)band] = gainDB;
            return INahimicSettingsCOMCtrlC_res.C_OK;
        }

        public INahimicSettingsCOMCtrlC_res GetVADAsDefaultDevice(out bool value)
        {
            return GetBoolSetting(ENahimicSetting.VADSetVADAsDefaultDevice, out value);
        }

        public INahimicSettingsCOMCtrlC_res GetNahimicSettingsDeviceCount(out int count)
        {
            count = s_DeviceCodeNames.Length;
            return INahimicSettingsCOMCtrlC_res.C_OK;
        }

        public INahimicSettingsCOMCtrlC_res GetDeviceCodeName(int id, out string codeName)
        {
            codeName = s_DeviceCodeNames[id];
            return INahimicSettingsCOMCtrlC_res.C_OK;
        }

        /// <summary>
        /// An id the service doesn't know is refused, as the real service does with a COM error.
        /// </summary>
        public INahimicSettingsCOMCtrlC_res SetNahimicDeviceId(int id)
        {
            if (id < 0 || id >= s_DeviceCodeNames.Length)
                throw new COMException("Unknown device id " + id);
            s_DeviceId = id;
            return INahimicSettingsCOMCtrlC_res.C_OK;
        }

        public INahimicSettingsCOMCtrlC_res GetOutputDeviceCount(out int count)
        {
            count = SettingsStore<ENahimicSetting>.GetOutputDeviceNames().Length;
            return INahimicSettingsCOMCtrlC_res.C_OK;
        }

        public INahimicSettingsCOMCtrlC_res GetOutputDeviceNames(ref BShortStringArray names)
        {
            names.aBString = SettingsStore<ENahimicSetting>.GetOutputDeviceNames();
            return INahimicSettingsCOMCtrlC_res.C_OK;
        }

        public INahimicSettingsCOMCtrlC_res GetOutputDeviceId(out int id)
        {
            return GetLongSetting(ENahimicSetting.VADSetOutputDeviceId, out id);
        }

        public INahimicSettingsCOMCtrlC_res GetVUMeterEnergy(ENahimicSetting eSetting, out float value)
        {
            value = Store.GetVUMeterEnergy(eSetting);
            return INahimicSettingsCOMCtrlC_res.C_OK;
        }

        public INahimicSettingsCOMCtrlC_res GetUserPresetCount(out int count)
        {
            count = s_Presets.Length;
            return INahimicSettingsCOMCtrlC_res.C_OK;
        }

        public INahimicSettingsCOMCtrlC_res GetUserPresetName(int id, out string name)
        {
            name = s_PresetNames[id];
            return INahimicSettingsCOMCtrlC_res.C_OK;
        }

        public INahimicSettingsCOMCtrlC_res GetCurrentUserPresetId(out int id)
        {
            id = s_CurrentPresetId;
            return INahimicSettingsCOMCtrlC_res.C_OK;
        }

        /// <summary>
        /// Puts the preset's settings in place; every setting that changes is notified.
        /// </summary>
        public INahimicSettingsCOMCtrlC_res LoadUserPreset(int id)
        {
            s_CurrentPresetId = id;
            Store.Restore(s_Presets[id]);
            return INahimicSettingsCOMCtrlC_res.C_OK;
        }

        public INahimicSettingsCOMCtrlC_res SaveUserPreset(int id)
        {
            s_Presets[id] = Store.Snapshot();
            return INahimicSettingsCOMCtrlC_res.C_OK;
        }
    }
}

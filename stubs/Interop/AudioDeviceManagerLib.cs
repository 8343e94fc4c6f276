// Stand-in for the driver-side audio device manager (a COM library that can't be had here). It
// keeps what it is told and describes a fixed set of jacks; it changes nothing in Windows.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NAudio.CoreAudioApi;

namespace AudioDeviceManagerLib
{
    /// <summary>
    /// Laid out as the Windows WAVEFORMATEXTENSIBLE (40 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct WAVEFORMATEXTENSIBLE
    {
        public ushort wFormatTag;
        public ushort nChannels;
        public uint nSamplesPerSec;
        public uint nAvgBytesPerSec;
        public ushort nBlockAlign;
        public ushort wBitsPerSample;
        public ushort cbSize;
        /// <summary>
        /// Windows puts a union here whose other views are the samples per block and a reserved
        /// word; this stub names only the valid-bits view, which takes the same two bytes.
        /// </summary>
        public ushort wValidBitsPerSample;
        public uint dwChannelMask;
        public Guid SubFormat;
    }

    /// <summary>
    /// Carries only the channel mapping and color, where the Windows KSJACK_DESCRIPTION also has
    /// the connection type, geometric and general location, port connection and a connected flag.
    /// </summary>
    public struct KSJACK_DESCRIPTION
    {
        public uint ChannelMapping;
        public uint Color;
    }

    public interface AudioDeviceManagerCOM
    {
        void GetFilterPath(string strHardwareName, string strFilterName, out string strFilterPath);
        void SetAsDefaultDevice(DataFlow dataFlow, string strDeviceId);
        void SetAudioFormat(string strDeviceId, ref WAVEFORMATEXTENSIBLE format);
        void InitializeWinJackInfo(string strFilterName);
        void UpdateWinJackInfo();
        void GetWinJackInfo(int nJackId, out KSJACK_DESCRIPTION description);
        void UninitializeWinJackInfo();
    }

    public class AudioDeviceManagerCOMClass : AudioDeviceManagerCOM
    {
        private static readonly Dictionary<DataFlow, string> s_DefaultDevices = new Dictionary<DataFlow, string>();
        private static readonly Dictionary<string, WAVEFORMATEXTENSIBLE> s_Formats = new Dictionary<string, WAVEFORMATEXTENSIBLE>();

        /// <summary>
        /// The jacks: speaker pairs by channel mask, and colors as ARGB.
        /// </summary>
        private static readonly KSJACK_DESCRIPTION[] s_Jacks =
        {
            new KSJACK_DESCRIPTION { ChannelMapping = 0x3, Color = 0xFF00FF00 },
            new KSJACK_DESCRIPTION { ChannelMapping = 0x3, Color = 0xFFFFC0CB },
            new KSJACK_DESCRIPTION { ChannelMapping = 0x30, Color = 0xFF000000 },
            new KSJACK_DESCRIPTION { ChannelMapping = 0xC, Color = 0xFFFFA500 },
            new KSJACK_DESCRIPTION { ChannelMapping = 0x600, Color = 0xFF808080 },
            new KSJACK_DESCRIPTION { ChannelMapping = 0x3, Color = 0xFF0000FF }
        };

        private KSJACK_DESCRIPTION[] m_Jacks;

        /// <summary>
        /// With no hardware name, the path of the default output device.
        /// </summary>
        public void GetFilterPath(string strHardwareName, string strFilterName, out string strFilterPath)
        {
            strFilterPath = strHardwareName;
            if (!string.IsNullOrEmpty(strHardwareName))
                return;
            try
            {
                using (MMDeviceEnumerator enumerator = new MMDeviceEnumerator())
                {
                    strFilterPath = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia).ID;
                }
            }
            catch (Exception)
            {
            }
        }

        public void SetAsDefaultDevice(DataFlow dataFlow, string strDeviceId)
        {
            s_DefaultDevices[dataFlow] = strDeviceId;
        }

        public void SetAudioFormat(string strDeviceId, ref WAVEFORMATEXTENSIBLE format)
        {
            s_Formats[strDeviceId] = format;
        }

        public void InitializeWinJackInfo(string strFilterName)
        {
            m_Jacks = new KSJACK_DESCRIPTION[0];
        }

        public void UpdateWinJackInfo()
        {
            m_Jacks = (KSJACK_DESCRIPTION[])s_Jacks.Clone();
        }

        public void GetWinJackInfo(int nJackId, out KSJACK_DESCRIPTION description)
        {
            if (m_Jacks == null || nJackId < 0 || nJackId >= m_Jacks.Length)
                throw new COMException("No jack " + nJackId);
            description = m_Jacks[nJackId];
        }

        public void UninitializeWinJackInfo()
        {
            m_Jacks = null;
        }
    }
}

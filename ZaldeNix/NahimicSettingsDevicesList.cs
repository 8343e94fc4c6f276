/*
 * Builds a list of Nahimic settings devices from the shared
 * NahimicSettingsBaseControl.s_NahimicSettings object, first asking for a device count and then
 * for each index's code name, and later records a selected device after passing its id to that
 * same object. Ids are the loop indices 0 to count−1, added in order, so each id equals the
 * device's position in the list as built.
 */
using NahimicSettingsIPCLib;
using System.Runtime.InteropServices;

namespace ZaldeNix
{
    public class NahimicSettingsDevice
    {
        public int m_iId { get; private set; }
        public string m_strCodeName { get; private set; }

        public NahimicSettingsDevice(int iId, string strCodeName)
        {
            m_iId = iId;
            m_strCodeName = strCodeName;
        }
        public override string ToString()
        {
            return m_strCodeName;
        }
    };
 
    public class NahimicSettingsDevicesList : System.Collections.Generic.List<NahimicSettingsDevice>
    {
        public NahimicSettingsDevice m_SelectedNahimicSettingsDevice { get; private set; }

        public NahimicSettingsDevicesList()
        {
            int iDeviceCount = 0;
            NahimicSettingsBaseControl.s_NahimicSettings.GetNahimicSettingsDeviceCount(out iDeviceCount);

            for (int iDeviceId = 0; iDeviceId < iDeviceCount; ++iDeviceId)
            {
                string strDeviceCodeName;
                NahimicSettingsBaseControl.s_NahimicSettings.GetDeviceCodeName(iDeviceId, out strDeviceCodeName);
                Add(new NahimicSettingsDevice(iDeviceId, strDeviceCodeName));
            }
        }

        public void SelectNahimicSettingsDevice(int iId)
        {
            try
            {
                // If this call throws a COMException, the Find below is skipped, so the previous
                // selection stays and only the message is printed.
                NahimicSettingsBaseControl.s_NahimicSettings.SetNahimicDeviceId(iId);
                // Find yields null when no device has this id, for example an id at or above the
                // count.
                m_SelectedNahimicSettingsDevice = Find(item => item.m_iId == iId);
            }
            catch (COMException exNGC)
            {
                System.Console.Out.WriteLine("Error ! Not supported settings: " + exNGC.Message);
            }
        }
	}
    public class NahimicSettingsVADOutputDevicesList : System.Collections.Generic.List<VADOutputDevice>
    {
    };
};

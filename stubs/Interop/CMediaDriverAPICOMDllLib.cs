// Stand-in for the codec driver's COM library, which can't be had here: it keeps the hardware
// gain per device name.
using System.Collections.Generic;

namespace CMediaDriverAPICOMDllLib
{
    public interface CMediaDriverAPICOM
    {
        void GetHardwareGainDB(string strDeviceName, out int nGainDB);
        void SetHardwareGainDB(string strDeviceName, int nGainDB);
    }

    public class CMediaDriverAPICOMClass : CMediaDriverAPICOM
    {
        private static readonly Dictionary<string, int> s_GainsDB = new Dictionary<string, int>();

        public void GetHardwareGainDB(string strDeviceName, out int nGainDB)
        {
            s_GainsDB.TryGetValue(strDeviceName ?? "", out nGainDB);
        }

        public void SetHardwareGainDB(string strDeviceName, int nGainDB)
        {
            s_GainsDB[strDeviceName ?? ""] = nGainDB;
        }
    }
}

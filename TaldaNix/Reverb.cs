/*
 * Loads a named reverb as two text files of float coefficients, one per channel, and passes them
 * to the shared settings object as byte arrays. Load parses both files, skips the upload when the
 * stored filter index already equals the name's hash, and otherwise writes the left and right
 * filters and then that hash. A missing file makes Load return before the settings are touched.
 */
using System;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using System.Windows;
using TaldaNix.Properties;
using NahimicSettingsIPCLib;
using ZaldeNix;

namespace TaldaNix
{
    public class Reverb
    {
        public string Name;

        public Reverb()
        { }

        public Reverb(string name)
        {
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }

        private string GetLeftFileName()
        {
            // Relative paths resolve against the current directory; a Name of Hall gives
            // Resources\Reverbs\Hall_left.avr.
            return "Resources\\Reverbs\\" + Name + "_left.avr";
        }

        private string GetRightFileName()
        {
            return "Resources\\Reverbs\\" + Name + "_right.avr";
        }

        public void Load()
        {
            string fileName;
            byte[] leftData, rightData;

            fileName = GetLeftFileName();
            leftData = parseReverbFile(fileName);
            if (null == leftData)
            {
                return;
            }
            ByteSafeArray sLeftFilter = new ByteSafeArray();
            sLeftFilter.aByteArray = leftData;
            sLeftFilter.nCount = leftData.Length;

            fileName = GetRightFileName();
            rightData = parseReverbFile(fileName);
            if (null == rightData)
            {
                return;
            }
            ByteSafeArray sRightFilter = new ByteSafeArray();
            sRightFilter.aByteArray = rightData;
            sRightFilter.nCount = rightData.Length;

            // The name's hash serves as the filter index; matching it against the stored value
            // avoids rewriting both arrays when the same reverb is loaded again.
            int reverbHash = this.Name.GetHashCode();
            Int32 hashHadSetting = 0;

            ZaldeNix.NahimicSettingsBaseControl.UseNahimicSettings();
            ZaldeNix.NahimicSettingsBaseControl.s_NahimicSettings.GetLongSetting(ENahimicSetting.NS_CRS_REVERB_FILTER_INDEX, out hashHadSetting);

            if (hashHadSetting != reverbHash)
            {
                ZaldeNix.NahimicSettingsBaseControl.UseNahimicSettings();
                ZaldeNix.NahimicSettingsBaseControl.s_NahimicSettings.SetByteArraySetting(ENahimicSetting.NS_CRS_FAR_CHANNEL_LFILTER, sLeftFilter);
                ZaldeNix.NahimicSettingsBaseControl.s_NahimicSettings.SetByteArraySetting(ENahimicSetting.NS_CRS_FAR_CHANNEL_RFILTER, sRightFilter);
                // The index is written after both filters, so it is updated only once both arrays
                // were set.
                ZaldeNix.NahimicSettingsBaseControl.s_NahimicSettings.SetLongSetting(ENahimicSetting.NS_CRS_REVERB_FILTER_INDEX, reverbHash);
            }

            ZaldeNix.NahimicSettingsBaseControl.ReleaseNahimicSettings();
        }

        /// <summary>
        /// Reads one value per line: surrounding commas, spaces and single quotes are trimmed,
        /// lines starting with // are skipped, and the rest parse with en-US rules, so 1.5e-3 uses
        /// a dot whatever the machine's culture. A blank line reaches float.Parse and throws.
        /// </summary>
        private byte[] parseReverbFile(string fileName)
        {
            byte[] data = null;

            // Input file
            if (System.IO.File.Exists(fileName))
            {
                // Parse file
                using (System.IO.StreamReader sr = new System.IO.StreamReader(fileName))
                {
                    List<float> floats = new List<float>();

                    String line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Remove junk characters such as blank, ',' or quote
                        line = line.Trim(new Char[] { ',', ' ', '\'' });

                        // Parse
                        if (line == "0")
                            floats.Add(0);
                        else if (!line.StartsWith("//"))
                            floats.Add(float.Parse(line, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowExponent, new CultureInfo("en-US")));
                    }

                    // Each float takes four bytes, so 3 values give a 12-byte array; totals above
                    // 5242880 bytes throw instead of being returned.
                    int length = floats.Count * 4;
                    data = new byte[length];
                    if (length > 5242880)
                    {
                        throw new Exception("Filter size too big!");
                    }
                    Buffer.BlockCopy(floats.ToArray(), 0, data, 0, length);
                }
            }
            else
            {
                // The missing file yields null after the message, which makes Load return early.
                MessageBox.Show("Left Reverb File not found!");
            }

            return data;
        }
    }
}

/*
 * Holds a ten-band equalizer preset as a name and ten gains in decibels, and pushes them to the
 * shared settings object through Apply. Equality compares only the gains, within a tolerance, and
 * ignores the name; ToString returns the name so preset lists show it.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using NahimicSettingsIPCLib;
using ZaldeNix;
using NAudio.CoreAudioApi;

namespace TaldaNix
{
    #region Equalizer Preset
    public class EQPreset
    {
        /// <summary>
        /// Tolerance used by Equals: 3.0004 and 3.0 count as equal, but 3.002 and 3.0 do not.
        /// </summary>
        private readonly double Epsilon = 0.001;
        public String Name;
        public double[] GainsDB;

        public EQPreset()
        {
            GainsDB = new double[10];
            Name = "";
        }

        public EQPreset(String name)
        {
            GainsDB = new double[10];
            Name = name;
        }

        /// <summary>
        /// Copies the gains instead of keeping the caller's array, so later edits to that array
        /// leave the preset unchanged; any length other than ten throws.
        /// </summary>
        public EQPreset(String name, double[] gains)
        {
            if (gains.Length != 10)
                throw new Exception("Error, wrong number of Bande in initialisation!");
            GainsDB = new double[10];
            for (int i = 0; i < 10 && i < gains.Length; ++i)
                GainsDB[i] = gains[i];
            Name = name;
        }

        /// <summary>
        /// Converts the value of this instance to its equivalent string representation.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        public void Apply()
        {
            ZaldeNix.NahimicSettingsBaseControl.s_NahimicSettings.BeginBatchWrite();
            // Index i is cast straight to EEQBand, so slot 0 feeds the band whose value is 0, and
            // each gain is narrowed from double to float.
            for (int i = 0; i < 10; ++i)
                ZaldeNix.NahimicSettingsBaseControl.s_NahimicSettings.SetEQGain((EEQBand)i, (float)GainsDB[i]);
            ZaldeNix.NahimicSettingsBaseControl.s_NahimicSettings.EndBatchWrite();
        }

        public double this[int i]
        {
            set { GainsDB[i] = value; }
            get { return GainsDB[i]; }
        }

        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != GetType())
                return false;
            EQPreset sObj = (EQPreset)obj;

            for (int i = 0; i < 10; ++i)
                if (Math.Abs(sObj[i] - GainsDB[i]) > Epsilon)
                    return false;

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
    #endregion
}

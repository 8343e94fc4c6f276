/*
 * A WPF button that, on click, resets each setting in its bound list to that setting's default
 * float value through the shared Nahimic settings object. The list is a dependency property, so
 * markup or bindings can supply it. The click handler calls UseNahimicSettings first and
 * ReleaseNahimicSettings last. For each entry it reads the default from GetFloatTraits and writes
 * it back with SetFloatSetting. A COMException stops the loop, is logged to the console, and still
 * triggers the release.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NahimicSettingsIPCLib;

namespace ZaldeNix
{
    public class NahimicSettingsResetButton : Button
    {
        /// <summary>
        /// Registered as "ResetSettingList" to match the wrapper property below, with no default
        /// value, so the list is null until assigned.
        /// </summary>
        public static readonly DependencyProperty NSResetSettingListProperty =
            DependencyProperty.Register("ResetSettingList",
            typeof(NSResetSettingList), typeof(NahimicSettingsResetButton));

        public NSResetSettingList ResetSettingList
        {
            get
            {
                return (NSResetSettingList) GetValue(NSResetSettingListProperty);
            }
            set
            {
                SetValue(NSResetSettingListProperty, value);
            }
        }

        static NahimicSettingsResetButton()
        {
            // Makes the control look up a style keyed by its own type instead of inheriting
            // Button's default style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NahimicSettingsResetButton),
                new FrameworkPropertyMetadata(typeof(NahimicSettingsResetButton)));
        }

        public NahimicSettingsResetButton()
        {
            Click += ResetButtonClick;
        }

        private void ResetButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Must run before any access to s_NahimicSettings; it is paired with the
                // ReleaseNahimicSettings call below, or with the one in the catch when a
                // COMException is thrown.
                NahimicSettingsBaseControl.UseNahimicSettings();

                float defValue, minValue, maxValue;
                foreach (NSResetSettingEntry resetEntry in ResetSettingList)
                {
                    maxValue = 0.0f;
                    // Only the default value is used; the minimum and maximum are read and
                    // discarded.
                    NahimicSettingsBaseControl.s_NahimicSettings.GetFloatTraits(resetEntry.NSetting,
                    out defValue, out minValue, out maxValue);
                    // Each entry is written as soon as it is read, so entries already reset stay
                    // reset if a later entry throws.
                    NahimicSettingsBaseControl.s_NahimicSettings.SetFloatSetting(resetEntry.NSetting, defValue);
                }

                NahimicSettingsBaseControl.ReleaseNahimicSettings();
            }
            catch (COMException ex)
            {
                Console.Out.WriteLine("Error ! Not supported settings: " + ex.Message);
                NahimicSettingsBaseControl.ReleaseNahimicSettings();
            }
        }       
    }

    /// <summary>
    /// Non-generic subclass of List, which XAML can instantiate directly as a property value.
    /// </summary>
    public class NSResetSettingList : List<NSResetSettingEntry>
    {
        public NSResetSettingList()
            : base()
        {
        }
    }

    public class NSResetSettingEntry
    {
        public ENahimicSetting NSetting { get; set; }

        /// <summary>
        /// Entries are equal when they name the same setting, and GetHashCode below hashes that
        /// same value so the two stay consistent.
        /// </summary>
        public override bool Equals(object obj)
        {
            NSResetSettingEntry other = obj as NSResetSettingEntry;
            return other != null && other.NSetting.Equals(NSetting);
        }

        public override int GetHashCode()
        {
            return NSetting.GetHashCode();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsIPCLib;

namespace ZaldeNix
{
    /// <summary>
    /// A user preset of the settings service.
    /// </summary>
    public class NSPreset
    {
        public int Id { get; private set; }
        public string Name { get; private set; }

        public NSPreset(int id, string name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>
        /// The first preset is the default one.
        /// </summary>
        public bool IsDefault
        {
            get { return Id == 0; }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Lists the user presets that the settings service holds. Selecting one first raises
    /// SelectionChanged, then loads it into the service and raises PresetLoaded.
    /// </summary>
    public class NahimicSettingsUserPresets : ListBox
    {
        public class PresetEventArgs : EventArgs
        {
            public NSPreset Preset { get; private set; }

            public PresetEventArgs(NSPreset preset)
            {
                Preset = preset;
            }
        }

        public event EventHandler<PresetEventArgs> PresetLoaded;
        public event EventHandler<PresetEventArgs> PresetSaved;

        private bool m_IsFilling = false;

        public NahimicSettingsUserPresets()
        {
            Loaded += NahimicSettingsUserPresets_Loaded;
        }

        /// <summary>
        /// Shows the presets and selects the service's current one without loading it again.
        /// </summary>
        private void NahimicSettingsUserPresets_Loaded(object sender, RoutedEventArgs e)
        {
            int count, currentId;
            List<NSPreset> presets = new List<NSPreset>();
            NahimicSettingsBaseControl.UseNahimicSettings();
            NahimicSettingsBaseControl.s_NahimicSettings.GetUserPresetCount(out count);
            for (int id = 0; id < count; ++id)
            {
                string name;
                NahimicSettingsBaseControl.s_NahimicSettings.GetUserPresetName(id, out name);
                presets.Add(new NSPreset(id, name));
            }
            NahimicSettingsBaseControl.s_NahimicSettings.GetCurrentUserPresetId(out currentId);
            NahimicSettingsBaseControl.ReleaseNahimicSettings();

            m_IsFilling = true;
            ItemsSource = presets;
            SelectedIndex = currentId;
            m_IsFilling = false;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (!m_IsFilling)
            {
                ReloadCurrentPreset();
            }
        }

        public NSPreset GetCurrentPreset()
        {
            return (NSPreset)SelectedItem;
        }

        /// <summary>
        /// Loads the selected preset into the service, which notifies every setting it changes.
        /// </summary>
        public void ReloadCurrentPreset()
        {
            NSPreset preset = GetCurrentPreset();
            if (preset == null)
            {
                return;
            }
            NahimicSettingsBaseControl.UseNahimicSettings();
            NahimicSettingsBaseControl.s_NahimicSettings.LoadUserPreset(preset.Id);
            NahimicSettingsBaseControl.ReleaseNahimicSettings();
            if (PresetLoaded != null)
            {
                PresetLoaded(this, new PresetEventArgs(preset));
            }
        }

        /// <summary>
        /// Stores the current settings into the preset.
        /// </summary>
        public void SavePreset(NSPreset preset)
        {
            NahimicSettingsBaseControl.UseNahimicSettings();
            NahimicSettingsBaseControl.s_NahimicSettings.SaveUserPreset(preset.Id);
            NahimicSettingsBaseControl.ReleaseNahimicSettings();
            if (PresetSaved != null)
            {
                PresetSaved(this, new PresetEventArgs(preset));
            }
        }
    }
}

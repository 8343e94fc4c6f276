using System.Windows;
using System.Windows.Controls;
using NahimicSettingsIPCLib;
using ZaldeNix;

namespace TaldaNix {
  /// <summary>
  /// The basic panel's controls, with the members that enable them by group, follow the reverb
  /// the service holds and show the room sliders of the speakers in use.
  /// </summary>
  public class AdvPanelBorderUC : BasicPanelBorderUC {
    /// <summary>
    /// Set when the user works a control of the panel; cleared when the preset is saved or left.
    /// </summary>
    public bool bIsAnyValueChange = false;

    /// <summary>
    /// Whether the selected render device supports the audio effects.
    /// </summary>
    public bool bNahimicSupport = false;

    /// <summary>
    /// Blank placeholders for the surround test pictures.
    /// </summary>
    public Image SurroundTestSpeakerPicture = new Image();
    public Image SurroundTestHeadphonePicture = new Image();

    public AdvPanelBorderUC() {
      StackPanel panel = (StackPanel)Content;
      panel.Children.Insert(0, SurroundTestSpeakerPicture);
      panel.Children.Insert(1, SurroundTestHeadphonePicture);
      PreviewMouseUp += (sender, e) => bIsAnyValueChange = true;
      PreviewKeyUp += (sender, e) => bIsAnyValueChange = true;
    }

    public void EnableVirtualSurround(bool bEnable) {
      VirtualSurroundState.IsEnabled = bEnable;
      nahimicSettings3DSpeakers.IsEnabled = bEnable;
    }

    public void EnableAudioEnhancement(bool bEnable) {
      EQState.IsEnabled = bEnable;
      BassBoostState.IsEnabled = bEnable;
      ReverbState.IsEnabled = bEnable;
      ReverbListBox.IsEnabled = bEnable;
    }

    public void EnableTuning(bool bEnable) {
      RoomCorrState.IsEnabled = bEnable;
      RoomFLSlider.IsEnabled = bEnable;
      RoomFRSlider.IsEnabled = bEnable;
      RoomFCSlider.IsEnabled = bEnable;
      RoomRLSlider.IsEnabled = bEnable;
      RoomRRSlider.IsEnabled = bEnable;
      RoomSLSlider.IsEnabled = bEnable;
      RoomSRSlider.IsEnabled = bEnable;
    }

    public void EnableMICEffect(bool bEnable) {
      NoiseGateState.IsEnabled = bEnable;
    }

    /// <summary>
    /// Selects the reverb whose name hash the service holds as the reverb index, as Reverb.Load
    /// stores it.
    /// </summary>
    public void UpdateReverbSelection() {
      int reverbHash;
      NahimicSettingsBaseControl.UseNahimicSettings();
      NahimicSettingsBaseControl.s_NahimicSettings.GetLongSetting(ENahimicSetting.NS_CRS_REVERB_FILTER_INDEX, out reverbHash);
      NahimicSettingsBaseControl.ReleaseNahimicSettings();
      Reverb reverb = ReverbList.Find(it => it.Name.GetHashCode() == reverbHash);
      if (reverb != null) {
        ReverbListBox.SelectedItem = reverb;
      }
    }

    /// <summary>
    /// Shows the room sliders of the speakers that the channel count has: 2 front, 4 adds the
    /// rear pair, 6 the center, 8 the side pair.
    /// </summary>
    public void ModifyVisibleSpeaker(int channels) {
      RoomFLSlider.Visibility = Visibility.Visible;
      RoomFRSlider.Visibility = Visibility.Visible;
      RoomRLSlider.Visibility = channels >= 4 ? Visibility.Visible : Visibility.Collapsed;
      RoomRRSlider.Visibility = channels >= 4 ? Visibility.Visible : Visibility.Collapsed;
      RoomFCSlider.Visibility = channels >= 6 ? Visibility.Visible : Visibility.Collapsed;
      RoomSLSlider.Visibility = channels >= 8 ? Visibility.Visible : Visibility.Collapsed;
      RoomSRSlider.Visibility = channels >= 8 ? Visibility.Visible : Visibility.Collapsed;
    }
  }
}

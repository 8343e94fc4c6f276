/*
 * Fills ReverbListBox with six named Reverb presets and loads whichever preset the user selects,
 * while SetMMdeviceID passes a device ID to a child control's MMDeviceID. Initialize must be
 * called first, because ReverbList stays null until then.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using NhBaseConfig;
using System.Windows.Interop;
using ZaldeNix;

namespace TaldaNix {
  /// <summary>
  /// Interaction logic for BasicPanelBorderUC.xaml
  /// </summary>
  public partial class BasicPanelBorderUC : UserControl {

    public List<Reverb> ReverbList;

    public BasicPanelBorderUC() {
      InitializeComponent();
    }

    public void Initialize() {
      this.ReverbList = new List<Reverb>();
      ReverbList.Add(new Reverb("Studio"));
      ReverbList.Add(new Reverb("Theater"));
      ReverbList.Add(new Reverb("Live"));
      ReverbList.Add(new Reverb("Cave"));
      ReverbList.Add(new Reverb("Church"));
      ReverbList.Add(new Reverb("Stadium"));

      ReverbListBox.ItemsSource = ReverbList;
      // Setting index 0 raises SelectionChanged, so the first preset, Studio, is loaded at once.
      ReverbListBox.SelectedIndex = 0;
    }

    private void ReverbListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      Reverb reverb= (Reverb)ReverbListBox.SelectedItem;
      reverb.Load();
    }

    public void SetMMdeviceID(string MMDeviceID) {
      nahimicSettings3DSpeakers.MMDeviceID = MMDeviceID;
    }
  }
}

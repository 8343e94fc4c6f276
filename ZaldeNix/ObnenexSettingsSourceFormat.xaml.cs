using System;
using ObnenexSettingsIPCLib;
using System.Windows;
using System.Windows.Controls;

namespace ZaldeNix
{
  // global name prefixes in TemplatePart class are just to state that preferred part variable is expecting Grid type

  [TemplatePart(Name = "PART_Grid20", Type = typeof(Grid))]
  [TemplatePart(Name = "PART_Grid51", Type = typeof(Grid))]
  [TemplatePart(Name = "PART_Grid71", Type = typeof(Grid))]

  public partial class ObnenexSettingsSourceFormat : ObnenexSettingsBaseControl
  {
    // source audio channel masks

    private const int ChannelMask20 = 0x3;
    /// <summary>
    /// Each mask contains the one before it. 0x3 lies within 0x3F, and 0x63F is 0x3F plus 0x200 and
    /// 0x400.
    /// </summary>
    private const int ChannelMask51 = 0x3F;
    private const int ChannelMask71 = 0x63F;

    public ObnenexSettingsSourceFormat()
    {
      InitializeComponent();
    }

    // implement notification

    public override void Notify(EObnenexSetting eSetting)
    {
      // IsBlind is raised only while the grids are being updated.
      IsBlind = true;
      UpdateFormat();
      IsBlind = false;
    }

    // (*) initialization occurs here

    private void ObnenexSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
    {
      SubscribeToNSetting();
      UpdateFormat();
    }

    // (*) clean up occurs here

    private void ObnenexSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
    {
      UnsubscribeFromNSetting();
    }

    // (*) update based on source

    private void UpdateFormat()
    {
      int nSource = ChannelMask20;

      s_ObnenexSettings.GetSourceAudioMask(out nSource);

      // The comparison is exact: at most one grid is enabled, and a mask matching none of the
      // three layouts disables all of them.
      PART_Grid20.IsEnabled = nSource == ChannelMask20;
      PART_Grid51.IsEnabled = nSource == ChannelMask51;
      PART_Grid71.IsEnabled = nSource == ChannelMask71;
    }

    // (*) gets ptr to preferred template part

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      // Fields set by InitializeComponent are kept for any part the template lacks.
      Grid Part_Grid20 = GetTemplateChild("PART_Grid20") as Grid;
      Grid Part_Grid51 = GetTemplateChild("PART_Grid51") as Grid;
      Grid Part_Grid71 = GetTemplateChild("PART_Grid71") as Grid;
      if (Part_Grid20 != null)
        PART_Grid20 = Part_Grid20;
      if (Part_Grid51 != null)
        PART_Grid51 = Part_Grid51;
      if (Part_Grid71 != null)
        PART_Grid71 = Part_Grid71;
    }
  }
}

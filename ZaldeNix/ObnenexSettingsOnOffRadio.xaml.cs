/*
 * Ties a radio button to one boolean setting in the shared s_ObnenexSettings object, so that the
 * button is checked when the setting matches its role. An "on" button is checked when the setting
 * is true; with IsOffButton set, it is checked when the setting is false. Loaded reads the
 * setting, places the button and attaches the Checked and Unchecked handlers. Those handlers write
 * the setting back and raise this control's own events. Notify re-reads the setting when a change
 * is announced, and Unloaded detaches everything and drops the part so a later Loaded can find it
 * again.
 */
using System;
using ObnenexSettingsIPCLib;
using System.Windows;
using System.Windows.Controls;

namespace ZaldeNix
{
  // global name prefixes in TemplatePart class are just to state that preferred part variable is expecting RadioButton type

  [TemplatePart(Name = "PART_NSRadio", Type = typeof(RadioButton))]

  public partial class ObnenexSettingsOnOffRadio : ObnenexSettingsBaseControl
  {
    // register dependency properties

    public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(Boolean), typeof(ObnenexSettingsOnOffRadio));
    public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(ObnenexSettingsOnOffRadio));
    public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register("GroupName", typeof(string), typeof(ObnenexSettingsOnOffRadio));
    public static readonly DependencyProperty IsOffButtonProperty = DependencyProperty.Register("IsOffButton", typeof(Boolean), typeof(ObnenexSettingsOnOffRadio));

    // define events

    public event EventHandler Checked;
    public event EventHandler Unchecked;

    // property helpers

    public Boolean State
    {
      get { return (Boolean)GetValue(StateProperty); }
      set { SetValue(StateProperty, value); }
    }

    public Boolean IsOffButton
    {
      get { return (Boolean)GetValue(IsOffButtonProperty); }
      set { SetValue(IsOffButtonProperty, value); }
    }

    public String Label
    {
      get { return (string)GetValue(LabelProperty); }
      set { SetValue(LabelProperty, value); }
    }

    public string GroupName
    {
      get { return (string)GetValue(GroupNameProperty); }
      set { SetValue(GroupNameProperty, value); }
    }

    // ctor

    public ObnenexSettingsOnOffRadio()
    {
      InitializeComponent();
    }

    // implement notification

    public override void Notify(EObnenexSetting eSetting)
    {
      // Any exception, not only a COM one, is swallowed here, so a failed read leaves the button
      // as it was.
      try
      {
        if (s_ObnenexSettings == null)
          return;

        Boolean bValue = false;

        // This one setting is read through GetVADAsDefaultDevice rather than GetBoolSetting. The
        // handlers below still write it through SetBoolSetting.
        if (NSetting == EObnenexSetting.VOICE_CLARITY_DEFAULT_DEVICE)
          s_ObnenexSettings.GetVADAsDefaultDevice(out bValue);
        else
          s_ObnenexSettings.GetBoolSetting(NSetting, out bValue);

        // This is true exactly when bValue differs from IsOffButton. For example, with IsOffButton
        // true and a setting of false, the button is checked.
        PART_NSRadio.IsChecked = bValue && !IsOffButton || !bValue && IsOffButton;
      }
      catch (Exception)
      { }
    }

    // (*) initialization occurs here

    private void ObnenexSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        // Unloaded drops the part, so a reload takes it back from the XAML.
        PART_NSRadio = PART_NSRadio ?? (RadioButton)FindName("PART_NSRadio");
        SubscribeToNSetting();
        // Serialization on write stays off from here until the end of setup, including any write
        // that setting IsChecked below causes through handlers already wired in XAML. The catch
        // turns it back on if a COM error breaks off the setup.
        s_ObnenexSettings.SerializeOnWrite(false);
        Boolean bValue = false;

        if (s_ObnenexSettings != null)
          if (NSetting == EObnenexSetting.VOICE_CLARITY_DEFAULT_DEVICE)
            s_ObnenexSettings.GetVADAsDefaultDevice(out bValue);
          else
            s_ObnenexSettings.GetBoolSetting(NSetting, out bValue);

        PART_NSRadio.GroupName = GroupName;
        PART_NSRadio.IsChecked = bValue && !IsOffButton || !bValue && IsOffButton;
        // The XAML wires the handlers too; they are removed first so each runs once.
        PART_NSRadio.Checked -= NSRadioButton_Checked;
        PART_NSRadio.Unchecked -= NSRadioButton_Unchecked;
        PART_NSRadio.Checked += NSRadioButton_Checked;
        PART_NSRadio.Unchecked += NSRadioButton_Unchecked;
        PART_NSRadio.Content = Label;
        // State holds the raw setting value, not whether this button is checked.
        State = bValue;
        s_ObnenexSettings.SerializeOnWrite(true);

      }
      catch (System.Runtime.InteropServices.COMException ex)
      {
        Console.Out.WriteLine("Error ! Not supported settings: " + ex.Message);
        if (s_ObnenexSettings != null)
          s_ObnenexSettings.SerializeOnWrite(true);
      }
    }

    // (*) clean up occurs here

    private void ObnenexSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
    {
      UnsubscribeFromNSetting();
      PART_NSRadio.Checked -= NSRadioButton_Checked;
      PART_NSRadio.Unchecked -= NSRadioButton_Unchecked;
      // Outside subscribers are cleared on unload, so after a reload they must subscribe again.
      Checked = null;
      Unchecked = null;
      PART_NSRadio = null;
    }
    
    // implement PART_NSRadio checked & unchecked event handlers

    private void NSRadioButton_Checked(object sender, RoutedEventArgs e)
    {
      try
      {
        // An on button writes true when checked, and an off button writes false.
        s_ObnenexSettings.SetBoolSetting(NSetting, !IsOffButton);
        State = !IsOffButton;

        if (Checked != null)
          Checked(sender, e);
      }
      catch (System.Runtime.InteropServices.COMException ex)
      {
        Console.Out.WriteLine("Error ! Not supported settings: " + ex.Message);
      }
    }

    private void NSRadioButton_Unchecked(object sender, RoutedEventArgs e)
    {
      try
      {
        // Unchecking writes the opposite of what checking wrote. For example, in a group, checking
        // the off button unchecks the on button, and both handlers then write false.
        s_ObnenexSettings.SetBoolSetting(NSetting, IsOffButton);
        State = IsOffButton;

        if (Unchecked != null)
          Unchecked(sender, e);
      }
      catch (System.Runtime.InteropServices.COMException ex)
      {
        Console.Out.WriteLine("Error ! Not supported settings: " + ex.Message);
      }
    }

    // (*) gets ptr to preferred template part

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      RadioButton Part_NSRadio = GetTemplateChild("PART_NSRadio") as RadioButton;
      if (Part_NSRadio != null)
        PART_NSRadio = Part_NSRadio;
    }
  }
}

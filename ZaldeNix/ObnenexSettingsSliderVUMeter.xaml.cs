/*
 * Couples a slider that writes one float setting, NSetting, with a level meter that shows the
 * energy of a second setting, VUMeterNSetting. Loaded reads the value range of both settings and
 * sizes the slider and the meter from them. It then joins a static 50 ms timer that every loaded
 * instance shares, and each tick polls the meter energy. Moving the slider converts its position
 * through Scale into the setting's range and writes it, unless IsMuted is set. Notify does the
 * reverse for changes made elsewhere, with IsMuted set so the new value is not written straight
 * back. A static instance counter starts the timer and sets ACTIVATE_VOICE_CLARITY on the first
 * Loaded, and undoes both on the last Unloaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ObnenexSettingsIPCLib;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Media.Animation;
using System.Windows.Input;

namespace ZaldeNix
{
  // global name prefixes in TemplatePart class are just to state that preferred part variable is expecting ProgressBar type

  [TemplatePart(Name = "PART_NSVUMeter", Type = typeof(ProgressBar))]
  [TemplatePart(Name = "PART_NSSlider", Type = typeof(Slider))]

  public partial class ObnenexSettingsSliderVUMeter : ObnenexSettingsBaseControl
  {
    // register dependency properties

    public static readonly DependencyProperty MinProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(ObnenexSettingsSliderVUMeter), new UIPropertyMetadata(0.0));
    public static readonly DependencyProperty MaxProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(ObnenexSettingsSliderVUMeter), new UIPropertyMetadata(0.0));
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(ObnenexSettingsSliderVUMeter));
    public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ObnenexSettingsSliderVUMeter));
    public static readonly DependencyProperty VUMeterNSettingProperty = DependencyProperty.Register("VUMeterNSetting", typeof(EObnenexSetting), typeof(ObnenexSettingsSliderVUMeter));

    // values for sliders controlled by NSettings

    private double SettingsMinimum;
    private double SettingsMaximum;
    private double SettingsDefault;
    private double SettingsValue;

    // values for VUMeter controlled by NSettings

    private double VUMeterSettingsMinimum;
    private double VUMeterSettingsMaximum;
    private double VUMeterSettingsDefault;

    /// <summary>
    /// A single timer is shared by every instance, and each loaded instance adds its own
    /// UpdateVumeter to Tick.
    /// </summary>
    private static DispatcherTimer vumeterTimer = new DispatcherTimer();
    private static int instanceCounter = 0;
    // Set once this instance is counted in instanceCounter, so Unloaded takes back only its own.
    private bool isCounted = false;

    // define events

    public event EventHandler ValueChanged;

    // implement ObnenexSettingsSliderVUMeter

    public ObnenexSettingsSliderVUMeter()
    {
      InitializeComponent();
    }

    // property helpers

    public Double Minimum
    {
      get { return (Double)GetValue(MinProperty); }
      set { SetValue(MinProperty, value); }
    }

    public Double Maximum
    {
      get { return (Double)GetValue(MaxProperty); }
      set { SetValue(MaxProperty, value); }
    }

    public Double Value
    {
      get { return (Double)GetValue(ValueProperty); }
      set { SetValue(ValueProperty, value); }
    }

    public Orientation Orientation
    {
      get { return (Orientation)GetValue(OrientationProperty); }
      set { SetValue(OrientationProperty, value); }
    }

    public EObnenexSetting VUMeterNSetting
    {
      get { return (EObnenexSetting)GetValue(VUMeterNSettingProperty); }
      set { SetValue(VUMeterNSettingProperty, value); }
    }

    // implement slider event

    private void NSSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      // Notify sets IsMuted while it moves the slider, so those moves skip the write. ValueChanged
      // is still raised for them.
      if (!IsMuted)
      {
        Slider NSSlider = (Slider)sender;
        // Scale is given the slider value and the slider's range, then the setting's range as the
        // target.
        double nValueToSet = Scale(NSSlider.Value, NSSlider.Minimum, NSSlider.Maximum, SettingsMinimum, SettingsMaximum);
        s_ObnenexSettings.SetFloatSetting(NSetting, (float)nValueToSet);
      }
      if (ValueChanged != null)
        ValueChanged(this, e);
    }

    // implement VUMeter update

    public void UpdateVumeter(object sender, EventArgs e)
    {
      // This runs on every timer tick for each loaded instance and overwrites SettingsValue with
      // the meter energy.
      float fValue = 0;
      s_ObnenexSettings.GetVUMeterEnergy(VUMeterNSetting, out fValue);
      SettingsValue = fValue;
      PART_NSSlider.Level = fValue;
    }

    // implement notification

    public override void Notify(EObnenexSetting eSetting)
    {
      IsBlind = true;
      // IsMuted stays set until the animation completes, so the local assignment below does not
      // write back to the setting.
      IsMuted = true;

      // read current value

      float fValue = 0;
      s_ObnenexSettings.GetFloatSetting(NSetting, out fValue);
      SettingsValue = fValue;

      // scale it down to NSSlider controlled values

      double nNScaled = Scale(SettingsValue, SettingsMinimum, SettingsMaximum, PART_NSSlider.Minimum, PART_NSSlider.Maximum);

      // then apply to PART_NSSlider

      DoubleAnimation animation = new DoubleAnimation();
      animation.From = PART_NSSlider.Value;
      animation.To = nNScaled;
      // The 80 ms animation carries the slider from where it stands to the new position.
      animation.Duration = new Duration(TimeSpan.FromMilliseconds(80));
      // The animation lets go at the end, and the local value keeps the slider there.
      animation.FillBehavior = FillBehavior.Stop;
      animation.Completed += (s, args) => { IsBlind = IsMuted = false; };
      PART_NSSlider.BeginAnimation(Slider.ValueProperty, animation);
      // The local value is set as well, so the slider keeps the new position once the animation
      // lets go.
      PART_NSSlider.Value = nNScaled;
    }

    // (*) initialization occurs here

    private void ObnenexSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        // Unloaded drops the part, so a reload takes it back from the XAML.
        PART_NSSlider = PART_NSSlider ?? (SliderLevel)FindName("PART_NSSlider");

        // subscribing to notifications

        SubscribeToNSetting();

        // (1) init NSSlider

        float setting_default, setting_min, setting_max;
        s_ObnenexSettings.GetFloatTraits(NSetting, out setting_default, out setting_min, out setting_max);
        SettingsDefault = setting_default;
        SettingsMinimum = setting_min;
        SettingsMaximum = setting_max;

        float fCurrentValue = 0;
        s_ObnenexSettings.GetFloatSetting(NSetting, out fCurrentValue);

        // Both bounds keep their 0.0 default when none is given, and the setting's own range is
        // used then. For example, if the setting's range is -10 to 10 and none is set, the slider
        // runs from -10 to 10.
        if (Minimum == Maximum && Minimum == 0)
        {
          Minimum = SettingsMinimum;
          Maximum = SettingsMaximum;
        }

        PART_NSSlider.Minimum = Minimum;
        PART_NSSlider.Maximum = Maximum;
        PART_NSSlider.Orientation = Orientation;
        PART_NSSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(NSSlider_ValueChanged);
        PART_NSSlider.PreviewMouseUp += new MouseButtonEventHandler(NSSlider_MouseUp);
        PART_NSSlider.PreviewMouseDown += new MouseButtonEventHandler(NSSlider_MouseDown);
        // The slider starts at the current setting value, converted into the slider's range.
        PART_NSSlider.Value = Scale(fCurrentValue, SettingsMinimum, SettingsMaximum, PART_NSSlider.Minimum, PART_NSSlider.Maximum);

        // (2) init VUMeter level range

        float vumeter_default, vumeter_min, vumeter_max;

        s_ObnenexSettings.GetFloatTraits(VUMeterNSetting, out vumeter_default, out vumeter_min, out vumeter_max);
        VUMeterSettingsDefault = vumeter_default;
        VUMeterSettingsMinimum = vumeter_min;
        VUMeterSettingsMaximum = vumeter_max;

        PART_NSSlider.MinLevel = vumeter_min;
        PART_NSSlider.MaxLevel = vumeter_max;
        // The meter starts at its minimum until the first tick.
        PART_NSSlider.Level = vumeter_min;

        // 50 ms gives about 20 polls a second. Every Loaded sets this again on the shared timer.
        vumeterTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
        // The Tick list and the counter are changed together under one lock.
        lock (vumeterTimer)
        {
          vumeterTimer.Tick += new EventHandler(UpdateVumeter);
          // Only the first instance starts the timer and activates the setting. With two instances
          // loaded the counter is 2, and only when both have unloaded does it reach 0 and stop the
          // timer.
          if (instanceCounter == 0)
          {
            vumeterTimer.Start();
            s_ObnenexSettings.SetBoolSetting(EObnenexSetting.ACTIVATE_VOICE_CLARITY, true);
          }
          instanceCounter++;
          isCounted = true;
        }

      }
      catch (System.Runtime.InteropServices.COMException ex)
      {
        Console.Out.WriteLine("Error ! Not supported settings: " + ex.Message);
      }
    }

    // (*) clean up occurs here

    private void ObnenexSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
    {
      lock (vumeterTimer)
      {
        // Removing a newly built delegate works because delegates compare equal by target and
        // method.
        vumeterTimer.Tick -= new EventHandler(UpdateVumeter);

        // If Loaded threw before counting this instance, the counter is left alone here.
        if (isCounted)
        {
          isCounted = false;
          instanceCounter--;
          if (instanceCounter == 0)
          {
            vumeterTimer.Stop();
            s_ObnenexSettings.SetBoolSetting(EObnenexSetting.ACTIVATE_VOICE_CLARITY, false);
          }
        }
      }

      UnsubscribeFromNSetting();
      PART_NSSlider.ValueChanged -= NSSlider_ValueChanged;
      PART_NSSlider.PreviewMouseUp -= NSSlider_MouseUp;
      PART_NSSlider.PreviewMouseDown -= NSSlider_MouseDown;
      ValueChanged = null;
      PART_NSSlider = null;
    }

    // (*) gets ptr to preferred template part

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      SliderLevel Part_NSSlider = GetTemplateChild("PART_NSSlider") as SliderLevel; 
      if (Part_NSSlider != null)
        PART_NSSlider = Part_NSSlider;
    }

    private void NSSlider_MouseDown(object sender, MouseButtonEventArgs e)
    {
      // IsBlind stays set while the mouse is held on the slider.
      IsBlind = true;
    }

    private void NSSlider_MouseUp(object sender, MouseButtonEventArgs e)
    {
      // A background thread waits 300 ms after release and then clears IsBlind through the
      // Dispatcher, so the flag is changed on the control's thread.
      Thread resetBlindFlagThread = new Thread(() =>
      {
        if (this != null)
        {
          Thread.Sleep(300);
          this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() =>
          {
            IsBlind = false;
          }));
        }
      });
      resetBlindFlagThread.Start();
    }
  }
}

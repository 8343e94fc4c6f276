/*
 * Binds a Slider to one float setting, converting between the slider's own range and the setting's
 * range through Scale. Loaded switches serialization off, reads the setting's traits and current
 * value, sizes the slider, wires its handlers and places the thumb. After that, user moves write
 * back through NSSlider_ValueChanged, with serialization off between mouse press and release.
 * Notify moves the thumb to a changed setting with a short animation and suppresses write-back
 * while it runs. IsBlind is set from the constructor until Loaded ends, during a mouse press and
 * while Notify's animation runs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using NahimicSettingsIPCLib;
using System.Runtime.InteropServices;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_NSSlider", Type = typeof(Slider))]
    public partial class NahimicSettingsSlider : NahimicSettingsBaseControl
    {
        /// <summary>
        /// Minimum and Maximum default to 0.0. Loaded treats both still at zero as unset and copies
        /// the setting's own range into them.
        /// </summary>
        public static readonly DependencyProperty MinProperty   = DependencyProperty.Register("Minimum", typeof(double), typeof(NahimicSettingsSlider), new UIPropertyMetadata(0.0));
        public static readonly DependencyProperty MaxProperty   = DependencyProperty.Register("Maximum", typeof(double), typeof(NahimicSettingsSlider), new UIPropertyMetadata(0.0));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(NahimicSettingsSlider));
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(System.Windows.Controls.Orientation), typeof(NahimicSettingsSlider));
        /// <summary>
        /// A ValueStep above zero turns on snapping to ticks that far apart; for example, 0.5 gives
        /// stops at 0, 0.5, 1 and so on when Minimum is 0. Zero or less leaves the slider
        /// continuous.
        /// </summary>
        public static readonly DependencyProperty ValueStepProperty = DependencyProperty.Register("ValueStep", typeof(double), typeof(NahimicSettingsSlider), new UIPropertyMetadata(0.0));

        // Settings properties
        private double SettingsMinimum;
        private double SettingsMaximum;
        private double SettingsDefault;
        private double SettingsValue;

        public event EventHandler ValueChanged;

        // Set while Notify's animation moves the slider, whose values are not written back.
        private bool IsAnimating;

        public NahimicSettingsSlider()
        {
            InitializeComponent();
            IsBlind = true;
        }

        public double Minimum
        {
            get
            {
                return (double)GetValue(MinProperty);
            }
            set 
            {
                SetValue(MinProperty, value);
            }
        }

        public double Maximum
        {
            get
            {
                return (double)GetValue(MaxProperty);
            }
            set 
            {
                SetValue(MaxProperty, value);
            }
        }

        public double Value
        {
            get
            {
                return (double)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        public System.Windows.Controls.Orientation Orientation
        {
            get
            {
                return (System.Windows.Controls.Orientation)GetValue(OrientationProperty);
            }
            set
            {
                SetValue(OrientationProperty, value);
            }
        }

        public double ValueStep
        {
            get
            {
                return (double)GetValue(ValueStepProperty);
            }
            set
            {
                SetValue(ValueStepProperty, value);
            }
        }

        private void NSSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                Slider slider = (Slider)sender;
                // The thumb position is converted with the slider range first and the setting
                // range second, the reverse of the order in Notify and Loaded.
                double dValue = Scale(slider.Value, slider.Minimum, slider.Maximum, SettingsMinimum, SettingsMaximum);

                if (!IsAnimating)
                {
                    s_NahimicSettings.SetFloatSetting(NSetting, (float)dValue);
                }

                // Listeners hear every change, including each frame of Notify's animation, even
                // though those frames are not written back.
                if (ValueChanged != null)
                {
                    ValueChanged(this, e);
                }
            }
            catch (COMException CE)
            {
                // A failed write leaves the thumb where the user put it.
                Console.Out.WriteLine("Error ! Not supported settings: " + CE.Message);
            }
        }


        public override void Notify(ENahimicSetting eSetting)
        {
            IsBlind = true;

            // Get current setting
            float value = 0.0f;
            // Without a service, value stays 0 and the thumb animates to wherever 0 maps.
            if (s_NahimicSettings!= null)
            {
                INahimicSettingsCOMCtrlC_res IPCRes = s_NahimicSettings.GetFloatSetting(NSetting, out value);
            }
            SettingsValue = value;

            if (PART_NSSlider != null)
            {
                // Calculate scaled value
                double dscaled = Scale(SettingsValue, SettingsMinimum, SettingsMaximum, PART_NSSlider.Minimum, PART_NSSlider.Maximum);

                // Animate slider 
                DoubleAnimation Animation = new DoubleAnimation();
                Animation.From = PART_NSSlider.Value;
                Animation.To = dscaled;
                // The thumb glides for 80 ms from where it is to the new position.
                Animation.Duration = new Duration(TimeSpan.FromMilliseconds(80));
                Animation.FillBehavior = FillBehavior.Stop;
                // Completion clears both flags, so write-back and IsBlind resume only when the
                // animation has finished, not when BeginAnimation returns.
                Animation.Completed += (a, b) =>
                {
                    IsBlind = IsAnimating = false;
                };

                // Each animation frame changes Slider.Value and raises NSSlider_ValueChanged,
                // which writes nothing back while IsAnimating is set.
                IsAnimating = true;
                PART_NSSlider.BeginAnimation(Slider.ValueProperty, Animation);
                // While the animation runs this local value is hidden. It equals the animation's
                // To, so the slider stays there when the animation ends and lets go of it.
                PART_NSSlider.Value = dscaled;
            }
        }

        private void NahimicSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unloaded drops the part, so a reload takes it back from the XAML.
                PART_NSSlider = PART_NSSlider ?? (Slider)FindName("PART_NSSlider");
                // Setup step if necessary (must be setup before initializing slider with value)
                if (ValueStep > 0)
                {
                    PART_NSSlider.IsSnapToTickEnabled = true;
                    PART_NSSlider.TickFrequency = ValueStep;
                }

                SubscribeToNSetting();

                // Flush NVM while modifying values
                INahimicSettingsCOMCtrlC_res IPCRes = s_NahimicSettings.SerializeOnWrite(false);

                // Get parameters
                float min,max,def;
                // The out arguments come back as default, minimum and maximum, in that order.
                IPCRes = s_NahimicSettings.GetFloatTraits(NSetting, out def, out min, out max);
                SettingsDefault = def;
                SettingsMinimum = min;
                SettingsMaximum = max;

                // Get current setting
                float value;
                IPCRes = s_NahimicSettings.GetFloatSetting(NSetting, out value);

                // If not initialized manually, use values from settings
                if(Minimum == Maximum && Minimum == 0)
                {
                    Minimum = SettingsMinimum;
                    Maximum = SettingsMaximum;
                }

                // Slider initialization
                PART_NSSlider.Minimum = Minimum;
                PART_NSSlider.Maximum = Maximum;
                PART_NSSlider.Orientation = Orientation;
                // Handlers are attached before Value is set. If the assignment below moves the
                // thumb, it raises NSSlider_ValueChanged and writes the converted value back while
                // serialization is still off.
                PART_NSSlider.ValueChanged += NSSlider_ValueChanged;
                PART_NSSlider.PreviewMouseUp += NSSlider_MouseUp;
                PART_NSSlider.PreviewMouseDown += NSSlider_MouseDown;
                PART_NSSlider.Value = Scale(value, SettingsMinimum, SettingsMaximum, PART_NSSlider.Minimum, PART_NSSlider.Maximum); 
                // IsBlind, set since the constructor, is cleared only after the thumb has been
                // placed.
                IsBlind = false;

                // Re enable NVM flush after modifying values
                IPCRes = s_NahimicSettings.SerializeOnWrite(true);
            }
            catch (COMException CE)
            {
                // Serialization is switched back on here too, because an exception skips the call
                // at the end of the try block.
                Console.Out.WriteLine("Error ! Not supported settings: " + CE.Message);
                if (s_NahimicSettings != null)
                {
                    s_NahimicSettings.SerializeOnWrite(true);
                }
            }           
        }

        private void NahimicSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
            UnsubscribeFromNSetting();
            // Loaded attaches these handlers with += and no prior removal, so detaching them here
            // keeps a reload from adding a second copy.
            PART_NSSlider.ValueChanged -= NSSlider_ValueChanged;
            PART_NSSlider.PreviewMouseUp -= NSSlider_MouseUp;
            PART_NSSlider.PreviewMouseDown -= NSSlider_MouseDown;
            // Clearing ValueChanged drops all outside subscribers; they must subscribe again after
            // a reload.
            ValueChanged = null;
            PART_NSSlider = null;
        }

        /// <summary>
        /// A press and the following release bracket a drag. Writes made while the button is held
        /// go out with serialization off, and the release turns it back on.
        /// </summary>
        private void NSSlider_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            IsBlind = true;
            // Disable NVM flush
            if (s_NahimicSettings != null)
            {
                INahimicSettingsCOMCtrlC_res IPCRes = s_NahimicSettings.SerializeOnWrite(false);
            }
        }

        private void NSSlider_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Enable NVM flush
            if (s_NahimicSettings != null)
            {
                INahimicSettingsCOMCtrlC_res IPCRes = s_NahimicSettings.SerializeOnWrite(true);
            }
            IsBlind = false;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A Slider from the template replaces the part; without one, Loaded uses the XAML
            // element.
            Slider tem_Slider = GetTemplateChild("PART_NSSlider") as Slider;
            if (tem_Slider != null)
            {
                PART_NSSlider = tem_Slider;
            }
        }
    }
}

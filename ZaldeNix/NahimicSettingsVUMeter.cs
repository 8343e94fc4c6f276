/*
 * Shows a live VU meter level for its setting in a templated ProgressBar. On load it reads the
 * setting's default, minimum and maximum to scale the bar, then adds its update handler to one
 * static timer shared by every instance. The first loaded instance starts the timer and enables
 * the VU meter setting, and the last unloaded one stops the timer and disables the setting. Each
 * tick copies the current energy into the bar.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NahimicSettingsIPCLib;
using System.Windows.Threading;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_NSVumeter", Type = typeof(ProgressBar))]
    public partial class NahimicSettingsVUMeter : NahimicSettingsBaseControl
    {
        /// <summary>
        /// Backs Orientation, which is copied to the bar only at load, so later changes don't reach
        /// it.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(NahimicSettingsVUMeter));

        /// <summary>
        /// Holds the energy from the latest tick and starts at 3 until the first tick.
        /// </summary>
        private double SettingsValue = 3;
        private double SettingsMinimum;
        private double SettingsMaximum;
        private double SettingsDefault;
        
        // The vumeter is updated in one global place shared by all instances

        static private DispatcherTimer vumeterTimer = new DispatcherTimer();
        /// <summary>
        /// Counts the loaded instances. The timer and setting are switched on when it goes from 0
        /// to 1 and off when it goes from 1 to 0.
        /// </summary>
        static private int instanceCounter = 0; 

        public NahimicSettingsVUMeter()
        {
            InitializeComponent();
        }

        public Orientation Orientation
        {
            get { return (Orientation)this.GetValue(OrientationProperty); }
            set { this.SetValue(OrientationProperty, value); }
        }

        public void UpdateVumeter(object sender, EventArgs e)
        {
            float value = 0;
            // Called by the shared timer every 50 ms for each loaded instance.
            s_NahimicSettings.GetVUMeterEnergy(NSetting, out value);
            SettingsValue = value;
            PART_NSVumeter.Value = value;
        }

        void NahimicSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            SubscribeToNSetting();
            float value;
            float minimum;
            float maximum;
            s_NahimicSettings.GetFloatTraits(NSetting, out value, out minimum, out maximum);
            SettingsDefault = value;
            SettingsMinimum = minimum;
            SettingsMaximum = maximum;
            PART_NSVumeter.Minimum = minimum;
            PART_NSVumeter.Maximum = maximum;
            PART_NSVumeter.Orientation = Orientation;

            // Every load sets the interval again, always to 50 ms.
            vumeterTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
            lock (vumeterTimer)
            {
                vumeterTimer.Tick += this.UpdateVumeter;
                if (instanceCounter == 0)
                {
                    vumeterTimer.Start();
                    s_NahimicSettings.SetBoolSetting(ENahimicSetting.eset_vumeter_enable, true); 
                }
                instanceCounter++; 
            }
        }

        void NahimicSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
            lock (vumeterTimer)
            {
                // Removing the handler keeps the shared timer from calling this control after
                // unload.
                vumeterTimer.Tick -= this.UpdateVumeter;
                instanceCounter--; 
                if (instanceCounter == 0)
                {
                    vumeterTimer.Stop();
                    s_NahimicSettings.SetBoolSetting(ENahimicSetting.eset_vumeter_enable, false); 
                }
            }
            UnsubscribeFromNSetting();
        }
        #region Binding 
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Get Visual Controls 
            ProgressBar PART_NSVumeter_ = this.GetTemplateChild("PART_NSVumeter") as ProgressBar;

            // If the template lacks the part, the existing PART_NSVumeter stays in place.
            if (PART_NSVumeter_ != null)
            {
                PART_NSVumeter = PART_NSVumeter_;
            }
        }
        #endregion Binding 
    }
}

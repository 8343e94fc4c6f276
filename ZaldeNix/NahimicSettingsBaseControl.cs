using System;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsIPCLib;

namespace ZaldeNix
{
    /// <summary>
    /// Base of the controls that show one setting of the settings service. The service object is
    /// shared by all of them and held by a count: the first Use creates it, the last Release drops
    /// it.
    /// </summary>
    public class NahimicSettingsBaseControl : UserControl
    {
        public static readonly DependencyProperty NSettingProperty = DependencyProperty.Register("NSetting", typeof(ENahimicSetting), typeof(NahimicSettingsBaseControl));

        public static NahimicSettingsCOMCtrl s_NahimicSettings = null;
        private static int s_UseCount = 0;

        private bool m_IsSubscribed = false;

        public ENahimicSetting NSetting
        {
            get { return (ENahimicSetting)GetValue(NSettingProperty); }
            set { SetValue(NSettingProperty, value); }
        }

        /// <summary>
        /// While set, change notifications from the service are not passed to Notify.
        /// </summary>
        public bool IsBlind { get; set; }

        public static void UseNahimicSettings()
        {
            if (s_UseCount++ == 0)
            {
                s_NahimicSettings = new NahimicSettingsCOMCtrlClass();
            }
        }

        public static void ReleaseNahimicSettings()
        {
            if (s_UseCount > 0 && --s_UseCount == 0)
            {
                s_NahimicSettings = null;
            }
        }

        /// <summary>
        /// Holds the service and routes its change notifications for NSetting to Notify, on this
        /// control's dispatcher.
        /// </summary>
        protected void SubscribeToNSetting()
        {
            if (m_IsSubscribed)
            {
                return;
            }
            UseNahimicSettings();
            s_NahimicSettings.SettingChanged += SettingChanged;
            m_IsSubscribed = true;
        }

        protected void UnsubscribeFromNSetting()
        {
            if (!m_IsSubscribed)
            {
                return;
            }
            s_NahimicSettings.SettingChanged -= SettingChanged;
            m_IsSubscribed = false;
            ReleaseNahimicSettings();
        }

        private void SettingChanged(ENahimicSetting eSetting)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (m_IsSubscribed && eSetting == NSetting && !IsBlind)
                {
                    Notify(eSetting);
                }
            }));
        }

        public virtual void Notify(ENahimicSetting eSetting)
        {
        }

        /// <summary>
        /// Maps value linearly from [min, max] onto [newMin, newMax].
        /// </summary>
        public static double Scale(double value, double min, double max, double newMin, double newMax)
        {
            if (max == min)
            {
                return newMin;
            }
            return newMin + (value - min) * (newMax - newMin) / (max - min);
        }
    }
}

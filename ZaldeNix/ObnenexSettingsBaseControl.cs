using System;
using System.Windows;
using System.Windows.Controls;
using ObnenexSettingsIPCLib;

namespace ZaldeNix
{
  /// <summary>
  /// Base of the controls that show one setting of the Obnenex settings service. The service
  /// object is shared, held from the first subscription to the last.
  /// </summary>
  public class ObnenexSettingsBaseControl : UserControl
  {
    public static readonly DependencyProperty NSettingProperty = DependencyProperty.Register("NSetting", typeof(EObnenexSetting), typeof(ObnenexSettingsBaseControl));

    public static ObnenexSettingsCOMCtrl s_ObnenexSettings = null;
    private static int s_Subscriptions = 0;

    private bool m_IsSubscribed = false;

    public EObnenexSetting NSetting
    {
      get { return (EObnenexSetting)GetValue(NSettingProperty); }
      set { SetValue(NSettingProperty, value); }
    }

    /// <summary>
    /// While set, change notifications from the service are not passed to Notify.
    /// </summary>
    public bool IsBlind { get; set; }

    /// <summary>
    /// While set, the control doesn't write what it shows back to the service.
    /// </summary>
    public bool IsMuted { get; set; }

    protected void SubscribeToNSetting()
    {
      if (m_IsSubscribed)
        return;
      if (s_Subscriptions++ == 0)
        s_ObnenexSettings = new ObnenexSettingsCOMCtrlClass();
      s_ObnenexSettings.SettingChanged += SettingChanged;
      m_IsSubscribed = true;
    }

    protected void UnsubscribeFromNSetting()
    {
      if (!m_IsSubscribed)
        return;
      s_ObnenexSettings.SettingChanged -= SettingChanged;
      m_IsSubscribed = false;
      if (--s_Subscriptions == 0)
        s_ObnenexSettings = null;
    }

    private void SettingChanged(EObnenexSetting eSetting)
    {
      Dispatcher.BeginInvoke(new Action(() =>
      {
        if (m_IsSubscribed && eSetting == NSetting && !IsBlind)
          Notify(eSetting);
      }));
    }

    public virtual void Notify(EObnenexSetting eSetting)
    {
    }

    /// <summary>
    /// Maps value linearly from [min, max] onto [newMin, newMax].
    /// </summary>
    public static double Scale(double value, double min, double max, double newMin, double newMax)
    {
      return NahimicSettingsBaseControl.Scale(value, min, max, newMin, newMax);
    }
  }
}

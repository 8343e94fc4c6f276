using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NahimicSettingsIPCLib;

namespace ZaldeNix
{
    /// <summary>
    /// The surround speakers around the listener, each at the angle of its setting. A click plays
    /// a speaker's test sound; a speaker with a range of angles can be dragged around the listener.
    /// </summary>
    public partial class NahimicSettings3DSpeakers : UserControl
    {
        public static readonly DependencyProperty MMDeviceIDProperty = DependencyProperty.Register("MMDeviceID", typeof(string), typeof(NahimicSettings3DSpeakers),
            new PropertyMetadata(null, OnMMDeviceIDChanged));

        /// <summary>
        /// The distance of the speakers from the listener, at the middle of the canvas.
        /// </summary>
        private const double Radius = 85;

        private NSSpeakerList m_Speakers;

        public NahimicSettings3DSpeakers()
        {
            InitializeComponent();
        }

        public string MMDeviceID
        {
            get { return (string)GetValue(MMDeviceIDProperty); }
            set { SetValue(MMDeviceIDProperty, value); }
        }

        private static void OnMMDeviceIDChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NahimicSettings3DSpeakers control = (NahimicSettings3DSpeakers)d;
            if (control.m_Speakers != null)
            {
                foreach (NSSpeaker speaker in control.m_Speakers)
                {
                    speaker.MMDeviceId = (string)e.NewValue;
                }
            }
        }

        private void NahimicSettings3DSpeakers_Loaded(object sender, RoutedEventArgs e)
        {
            NahimicSettingsBaseControl.UseNahimicSettings();
            m_Speakers = new NSSpeakerList();
            AddSpeaker("FL", ENahimicSetting.NS_SPEAKER_ANGLE_FRONT_LEFT, EAudioMask.FRONT_LEFT, "FrontLeft");
            AddSpeaker("FR", ENahimicSetting.NS_SPEAKER_ANGLE_FRONT_RIGHT, EAudioMask.FRONT_RIGHT, "FrontRight");
            AddSpeaker("C", ENahimicSetting.NS_SPEAKER_ANGLE_CENTER, EAudioMask.FRONT_CENTER, "Center");
            AddSpeaker("SL", ENahimicSetting.NS_SPEAKER_ANGLE_SIDE_LEFT, EAudioMask.SIDE_LEFT, "SideLeft");
            AddSpeaker("SR", ENahimicSetting.NS_SPEAKER_ANGLE_SIDE_RIGHT, EAudioMask.SIDE_RIGHT, "SideRight");
            AddSpeaker("RL", ENahimicSetting.NS_SPEAKER_ANGLE_REAR_LEFT, EAudioMask.BACK_LEFT, "RearLeft");
            AddSpeaker("RR", ENahimicSetting.NS_SPEAKER_ANGLE_REAR_RIGHT, EAudioMask.BACK_RIGHT, "RearRight");
            NahimicSettingsBaseControl.s_NahimicSettings.SettingChanged += SettingChanged;
        }

        private void NahimicSettings3DSpeakers_Unloaded(object sender, RoutedEventArgs e)
        {
            NahimicSettingsBaseControl.s_NahimicSettings.SettingChanged -= SettingChanged;
            foreach (NSSpeaker speaker in m_Speakers)
            {
                speaker.StopLoopAudio();
                PART_Canvas.Children.Remove(speaker.NSSpeakerButton);
            }
            m_Speakers = null;
            NahimicSettingsBaseControl.ReleaseNahimicSettings();
        }

        private void AddSpeaker(string label, ENahimicSetting setting, EAudioMask mask, string soundName)
        {
            NSSpeaker speaker = new NSSpeaker();
            speaker.NSAudioChannelSetting = setting;
            speaker.NSAudioMask = mask;
            speaker.NSAudioFile = "Resources\\Sounds\\" + soundName + ".wav";
            // Played only while a movable speaker is dragged; the speaker button starts it.
            speaker.NSLoopedAudioFile = "Resources\\Sounds\\SpeakerLoop.wav";
            speaker.MMDeviceId = MMDeviceID;

            NahimicSettingsSpeakerButton button = new NahimicSettingsSpeakerButton();
            button.Content = label;
            button.Speaker = speaker;
            button.IsMovable = speaker.NSMinimumAngle != speaker.NSMaximumAngle;
            button.MouseMove += SpeakerButton_MouseMove;
            speaker.NSSpeakerButton = button;

            m_Speakers.Add(speaker);
            PART_Canvas.Children.Add(button);
            ShowSettingAngle(speaker);
        }

        private void SettingChanged(ENahimicSetting eSetting)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                NSSpeaker speaker = m_Speakers == null ? null : m_Speakers.Find(it => it.NSAudioChannelSetting == eSetting);
                if (speaker != null && !speaker.NSSpeakerButton.IsDragging)
                {
                    ShowSettingAngle(speaker);
                }
            }));
        }

        /// <summary>
        /// Places the speaker at the angle the service holds, in degrees.
        /// </summary>
        private void ShowSettingAngle(NSSpeaker speaker)
        {
            float degrees;
            NahimicSettingsBaseControl.s_NahimicSettings.GetFloatSetting(speaker.NSAudioChannelSetting, out degrees);
            PlaceSpeaker(speaker, degrees * (Math.PI / 180));
        }

        /// <summary>
        /// The angle is in radians from the front, clockwise; the front is at the top.
        /// </summary>
        private void PlaceSpeaker(NSSpeaker speaker, double angle)
        {
            speaker.NSAngle = angle;
            NahimicSettingsSpeakerButton button = speaker.NSSpeakerButton;
            Canvas.SetLeft(button, PART_Canvas.Width / 2 + Radius * Math.Sin(angle) - button.Width / 2);
            Canvas.SetTop(button, PART_Canvas.Height / 2 - Radius * Math.Cos(angle) - button.Height / 2);
        }

        /// <summary>
        /// A dragged speaker follows the mouse around the listener, within its range, and its
        /// angle is sent to the service.
        /// </summary>
        private void SpeakerButton_MouseMove(object sender, MouseEventArgs e)
        {
            NahimicSettingsSpeakerButton button = (NahimicSettingsSpeakerButton)sender;
            if (!button.IsDragging)
            {
                return;
            }
            NSSpeaker speaker = button.Speaker;
            Point position = e.GetPosition(PART_Canvas);
            double angle = Math.Atan2(position.X - PART_Canvas.Width / 2, PART_Canvas.Height / 2 - position.Y);
            // An angle outside the range goes to the nearer end, measured around the circle.
            if (angle < speaker.NSMinimumAngle || angle > speaker.NSMaximumAngle)
            {
                double toMinimum = (speaker.NSMinimumAngle - angle + 2 * Math.PI) % (2 * Math.PI);
                double fromMaximum = (angle - speaker.NSMaximumAngle + 2 * Math.PI) % (2 * Math.PI);
                angle = toMinimum < fromMaximum ? speaker.NSMinimumAngle : speaker.NSMaximumAngle;
            }
            PlaceSpeaker(speaker, angle);
            speaker.SetSpeakerAngleSetting(angle);
        }
    }
}

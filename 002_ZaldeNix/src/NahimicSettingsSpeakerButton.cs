using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ZaldeNix
{
    public class NahimicSettingsSpeakerButton : Button
    {
        /// <summary>
        /// This property is bound to the play/stop image and is set by NSSpeaker when audio starts
        /// or stops.
        /// </summary>
        public static readonly DependencyProperty IsPlayingProperty = DependencyProperty.Register(
            "IsPlaying",
            typeof (bool),
            typeof (NahimicSettingsSpeakerButton));

        public NSSpeaker Speaker { get; set; }
        public bool IsPlaying
        {
            get { return (bool) GetValue(IsPlayingProperty); }
            set { SetValue(IsPlayingProperty, value); }
        }
        public NahimicSettingsSpeakerButton()
        {
            this.IsPlaying = false;
            this.MouseDown += this.SpeakerMouseDown;
            this.MouseUp += this.SpeakerMouseUp;
            // Passing true for handledEventsToo makes these handlers run even after Button has
            // marked left-button events handled. The plain MouseDown and MouseUp subscriptions
            // above then miss left clicks.
            this.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(this.SpeakerMouseDown),true);
            this.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(this.SpeakerMouseUp), true);
        }

        private void SpeakerMouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void SpeakerMouseDown(object sender, MouseButtonEventArgs e)
        {
        }
        
        public bool IsDragging { get; set; }
        public bool IsMovable { get; set; }
    }
}

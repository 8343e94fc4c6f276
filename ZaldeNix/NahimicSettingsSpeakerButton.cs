using System;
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
            this.MouseMove += this.SpeakerMouseMove;
        }

        /// <summary>
        /// Ends the drag of a speaker that was moved; any other release plays its test sound.
        /// </summary>
        private void SpeakerMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.Speaker == null)
            {
                return;
            }
            bool bWasMoved = this.IsDragging && this.hasMoved;
            if (this.IsDragging)
            {
                this.IsDragging = false;
                this.ReleaseMouseCapture();
                this.Speaker.StopLoopAudio();
            }
            if (!bWasMoved)
            {
                this.Speaker.Play();
            }
        }

        /// <summary>
        /// A press on a movable speaker starts a drag: its parent moves it while IsDragging is set.
        /// </summary>
        private void SpeakerMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.Speaker != null && this.IsMovable && !this.IsDragging)
            {
                this.IsDragging = true;
                this.hasMoved = false;
                this.pressPoint = e.GetPosition(this.Parent as IInputElement);
                this.CaptureMouse();
                this.Speaker.StartLoopAudio();
            }
        }

        /// <summary>
        /// A drag counts as a move once the mouse leaves the system's drag distance around the
        /// press.
        /// </summary>
        private void SpeakerMouseMove(object sender, MouseEventArgs e)
        {
            Vector distance = e.GetPosition(this.Parent as IInputElement) - this.pressPoint;
            this.hasMoved |= this.IsDragging && (Math.Abs(distance.X) > SystemParameters.MinimumHorizontalDragDistance
                || Math.Abs(distance.Y) > SystemParameters.MinimumVerticalDragDistance);
        }

        private bool hasMoved;
        private Point pressPoint;
        
        public bool IsDragging { get; set; }
        public bool IsMovable { get; set; }
    }
}

/*
 * Runs a window of per-channel gain sliders, where the minimize, close, OK and Close buttons and a
 * drag on the header handle the window itself. SetAudioConfig enables just the sliders for the
 * channels a speaker layout has. Each call sets all eight sliders, so the last call alone decides
 * their state. No method here reads slider values, and the OK button only closes the window.
 */
using System.Windows;
using System.Windows.Input;

namespace TaldaNix
{
    /// <summary>
    /// Interaction logic for ChannelMixerWindow.xaml
    /// </summary>
    public partial class ChannelMixerWindow : Window
    {
        public ChannelMixerWindow()
        {
            InitializeComponent();
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {

        }
        private void _minimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void _close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// DragMove lets the user move the window by its header, and it needs the left mouse button
        /// held down, which this MouseLeftButtonDown handler ensures.
        /// </summary>
        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Matches the layout name exactly and case-sensitively, and a null or unknown name goes to
        /// the default case. For example, "5.1" enables six sliders and leaves SideLeft and
        /// SideRight off.
        /// </summary>
        public void SetAudioConfig(string strAudioConfig)
        {
            switch (strAudioConfig)
            {

                // All eight channels exist, so every slider is enabled.
                case "7.1":
                    this.SliderGainDBSideLeft.IsEnabled = true;
                    this.SliderGainDBRearLeft.IsEnabled = true;
                    this.SliderGainDBFrontLeft.IsEnabled = true;
                    this.SliderGainDBCenter.IsEnabled = true;
                    this.SliderGainDBSubwoofer.IsEnabled = true;
                    this.SliderGainDBFrontRight.IsEnabled = true;
                    this.SliderGainDBRearRight.IsEnabled = true;
                    this.SliderGainDBSideRight.IsEnabled = true;
                    break;
                // Six channels: the side pair is off, while the front, center, subwoofer and rear
                // sliders stay on.
                case "5.1":
                    this.SliderGainDBSideLeft.IsEnabled = false;
                    this.SliderGainDBRearLeft.IsEnabled = true;
                    this.SliderGainDBFrontLeft.IsEnabled = true;
                    this.SliderGainDBCenter.IsEnabled = true;
                    this.SliderGainDBSubwoofer.IsEnabled = true;
                    this.SliderGainDBFrontRight.IsEnabled = true;
                    this.SliderGainDBRearRight.IsEnabled = true;
                    this.SliderGainDBSideRight.IsEnabled = false;
                    break;
                // Four channels: the front and rear pairs only, with center, subwoofer and sides
                // off.
                case "Quadri":
                    this.SliderGainDBSideLeft.IsEnabled = false;
                    this.SliderGainDBRearLeft.IsEnabled = true;
                    this.SliderGainDBFrontLeft.IsEnabled = true;
                    this.SliderGainDBCenter.IsEnabled = false;
                    this.SliderGainDBSubwoofer.IsEnabled = false;
                    this.SliderGainDBFrontRight.IsEnabled = true;
                    this.SliderGainDBRearRight.IsEnabled = true;
                    this.SliderGainDBSideRight.IsEnabled = false;
                    break;
                // Two channels: only FrontLeft and FrontRight remain enabled.
                case "Stereo":
                    this.SliderGainDBSideLeft.IsEnabled = false;
                    this.SliderGainDBRearLeft.IsEnabled = false;
                    this.SliderGainDBFrontLeft.IsEnabled = true;
                    this.SliderGainDBCenter.IsEnabled = false;
                    this.SliderGainDBSubwoofer.IsEnabled = false;
                    this.SliderGainDBFrontRight.IsEnabled = true;
                    this.SliderGainDBRearRight.IsEnabled = false;
                    this.SliderGainDBSideRight.IsEnabled = false;
                    break;
                // Any other string, such as "stereo" in lower case or "7.1 " with a trailing
                // space, disables all eight sliders.
                default:
                    this.SliderGainDBSideLeft.IsEnabled = false;
                    this.SliderGainDBRearLeft.IsEnabled = false;
                    this.SliderGainDBFrontLeft.IsEnabled = false;
                    this.SliderGainDBCenter.IsEnabled = false;
                    this.SliderGainDBSubwoofer.IsEnabled = false;
                    this.SliderGainDBFrontRight.IsEnabled = false;
                    this.SliderGainDBRearRight.IsEnabled = false;
                    this.SliderGainDBSideRight.IsEnabled = false;
                    break;


            }
        }

    }
}

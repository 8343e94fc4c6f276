/*
 * Hosts a recording mixer dialog whose list box shows audio devices handed in by a caller through
 * SetAudioDeviceList. The window can be dragged by its header and is minimized or closed from its
 * buttons.
 */
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
namespace TaldaNix
{
    public partial class RecordMixerWindow : Window
    {
        public RecordMixerWindow( )
        {
            InitializeComponent( );
        }
        private void WindowLoaded( object sender , RoutedEventArgs e )
        {
        }

        private void _minimize_Click( object sender , RoutedEventArgs e )
        {
            this.WindowState = WindowState.Minimized;
        }
        private void _close_Click( object sender , RoutedEventArgs e )
        {
            this.Close( );
        }

        private void Header_MouseLeftButtonDown( object sender , MouseButtonEventArgs e )
        {
            DragMove( );
        }

        private void OkButton_Click( object sender , RoutedEventArgs e )
        {
            this.Close( );
        }
        private void CloseButton_Click( object sender , RoutedEventArgs e )
        {
            this.Close( );
        }

        /// <summary>
        /// Assigns the caller's collection directly as ItemsSource, so the list box shows those
        /// same objects. Calling this again replaces the whole list.
        /// </summary>
        public void SetAudioDeviceList( ICollection<AudioDevice> audioDeviceList )
        {
            this.RecordMixerListBox.ItemsSource = audioDeviceList;
        }
    }
}

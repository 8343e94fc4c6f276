using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace TaldaNix
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        private void WindowLoaded( object sender , RoutedEventArgs e )
        {
            TextBlock linkText = new TextBlock();
            linkText.Margin = new Thickness( 10.0 , 20.0 , 10.0 , 30.0 );
            Run copyrightRun = new Run( "(C) 2013, Northwind Computer Inc" );
            Run linkRTKFS = new Run( "www.vendor.example" );
            Run driverRun = new Run( "Cmedia Driver v" );
            Run uiVersionRun = new Run( " Fabrikam UI v1.1.2" );
            Run DSPver = new Run( "DSP " );
            Run fwVersionRun = new Run( "FW  & Northwind information" );

            // The hyperlink wraps the link run, so that run's text is what the user sees.
            // RunWebSite, not NavigateUri, decides what is opened.
            Hyperlink hyperLink = new Hyperlink( linkRTKFS );
            hyperLink.RequestNavigate += RunWebSite;
            hyperLink.NavigateUri = new Uri( "http://www.vendor.example" );

            linkText.Inlines.Add( driverRun );
            linkText.Inlines.Add( new Run( ", " ) );
            linkText.Inlines.Add( uiVersionRun );
            linkText.Inlines.Add( Environment.NewLine );
            linkText.Inlines.Add( DSPver );
            linkText.Inlines.Add( Environment.NewLine );
            linkText.Inlines.Add( fwVersionRun );
            linkText.Inlines.Add( Environment.NewLine );
            linkText.Inlines.Add( copyrightRun );
            linkText.Inlines.Add( Environment.NewLine );
            linkText.Inlines.Add( hyperLink );

            PanelAboutInfo.Children.Add( linkText );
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
            // DragMove moves the window while the left button is held, which this event
            // guarantees.
            DragMove( );
        }

        private void OkButton_Click( object sender , RoutedEventArgs e )
        {
            this.Close();
        }

        private void CloseButton_Click( object sender , RoutedEventArgs e )
        {
            this.Close( );
        }

        /// <summary>
        /// Opens its own fixed address with the default handler instead of reading e.NavigateUri.
        /// Any exception from Process.Start is shown in a message box rather than propagated.
        /// </summary>
        private void RunWebSite( object sender , System.Windows.Navigation.RequestNavigateEventArgs e )
        {
            try
            {
                System.Diagnostics.Process.Start( "http://www.vendor.example" );
            }
            catch ( Exception ex )
            {
                MessageBox.Show( "Error: " + ex.Message );
            }
        }
    }
}

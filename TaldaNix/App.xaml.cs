/*
 * Before the main window opens, startup allows only a single instance and reads an optional
 * jack-detection command line into the static fields below. Either way it sets MainWindow.xaml as
 * the startup page. It then loads the theme and UI resource dictionaries, applies the current
 * language, and switches WPF to software rendering.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using NhBaseConfig;

namespace TaldaNix {
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application {
    public static bool PushJackDetectionWindow = false;
    public static int JackId = 0;
    public static bool JackPlugged = false;

    private void Application_Startup(object sender, StartupEventArgs e) {
      NhBaseConfig.NhBaseConfig.CheckSingleInstance();
      // The jack branch needs at least three arguments and a first argument equal to "/jd" in any
      // case. For example, "/JD 3 plugged" gives JackId 3 and JackPlugged true, and a non-numeric
      // second argument makes int.Parse throw.
      if (e != null && e.Args != null && e.Args.Length > 2 && e.Args[0].ToLower() == "/jd") {
        JackId = int.Parse(e.Args[1]);
        JackPlugged = e.Args[2] == "plugged";
        PushJackDetectionWindow = true;
        this.StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
      }
      else {
        this.StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
      }

      var basename = "RALNELIA" + "BaseConfig";

      NhBaseConfig.NhBaseConfig.LoadResources(basename, @"ROGTheme.xaml"); // Set theme
      NhBaseConfig.NhBaseConfig.LoadResources(basename, @"BaseUIResources.xaml");  // UI Resources

      ELanguage culture = NhLauncher.GetCurrentLanguage();
      NhBaseConfig.NhBaseConfig.SetLanguageResourceDictionary(culture);

      //Important: prevent issues with menu on Surface computer on some cases
      RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
    }

    private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
      e.Handled = true;
    }

  }
}

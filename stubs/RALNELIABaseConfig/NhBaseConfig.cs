// Stand-in for the vendor's base-config library (RALNELIABaseConfig) and its link to the vendor's
// launcher, another program; neither can be had here. The launcher side keeps its state only.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace NhBaseConfig
{
    public enum ELanguage
    {
        English,
        French,
        German,
        Spanish,
        Chinese,
        Japanese
    }

    public enum ENhLauncherCommand
    {
        NH_LAUNCHER_CommandChangeLanguage = 1,
        NH_LAUNCHER_CommandSonicMapperState = 2
    }

    public enum enWinProcMsg
    {
        WM_COPYDATA = 0x004A
    }

    public static class Win32API
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }
    }

    public static class NhBaseConfig
    {
        private static Mutex s_InstanceMutex;

        public static ELanguage CurrentLanguage { get; private set; }

        /// <summary>
        /// A second instance of the program ends at once.
        /// </summary>
        public static void CheckSingleInstance()
        {
            bool bCreatedNew;
            s_InstanceMutex = new Mutex(true, "Local\\" + Process.GetCurrentProcess().ProcessName, out bCreatedNew);
            if (!bCreatedNew)
            {
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Merges the dictionary file of the named assembly into the application's resources.
        /// </summary>
        public static void LoadResources(string strAssemblyName, string strFile)
        {
            ResourceDictionary dictionary = new ResourceDictionary();
            dictionary.Source = new Uri("pack://application:,,,/" + strAssemblyName + ";component/" + strFile, UriKind.Absolute);
            Application.Current.Resources.MergedDictionaries.Add(dictionary);
        }

        /// <summary>
        /// The program's strings are written in its own files, so there is no dictionary to swap:
        /// the language is kept.
        /// </summary>
        public static void SetLanguageResourceDictionary(ELanguage language)
        {
            CurrentLanguage = language;
        }

        public static void ComExceptionLoger(string strMessage)
        {
            Trace.WriteLine(strMessage);
        }
    }

    public static class NhLauncher
    {
        private static ELanguage s_Language = ELanguage.English;

        public static bool SonicMapperState { get; private set; }

        public static ELanguage GetCurrentLanguage()
        {
            return s_Language;
        }

        public static void SetSonicMapperState(bool bState)
        {
            SonicMapperState = bState;
        }

        /// <summary>
        /// The configuration is the launcher's own window; without the launcher there is none.
        /// </summary>
        public static void OpenSonicMapperConfig()
        {
        }
    }
}

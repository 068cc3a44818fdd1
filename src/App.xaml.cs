/*
 * Sets up the application: it forces the dark theme, fills shared kStruct and ConnDSP settings,
 * then starts the core library on a background task chosen by platform. The window hosts an
 * AppShell, which awaits that task through WaitForCoreStartupAsync before signalling success.
 */
using QuanoTix.Pages;
using DSPcore.lib;
using static DSPcore.lib.DSPdata;
using Microsoft.Maui.Networking;

namespace QuanoTix
{
    public partial class App : Application
    {
        private readonly Task _coreStartupTask;

        public App()
        {
            InitializeComponent();

            if (Application.Current != null)
                Application.Current.UserAppTheme = AppTheme.Dark;

            ConnDSP.CreateDeviceModule = false;
            // The assignment stores the name in CPUID_string and passes that same string to
            // strToByte.
            kStruct.CPUID = kStruct.strToByte(kStruct.CPUID_string= "QuanoTix");
            kStruct.DevicePlatform = DeviceInfo.Current.Platform.ToString();
            kStruct.DanteEnable = false;

            _ = ConfigService.GetDouble(ConfigKey.LogInTimer);

            kStruct.MauiOnlineRDY = (NetworkAccessType)Connectivity.Current.NetworkAccess;

            // Runs StartDLLlib on the thread pool so the constructor returns at once; an exception
            // it throws stays in the task and surfaces only where WaitForCoreStartupAsync is
            // awaited.
            _coreStartupTask = Task.Run(() =>
            {
                kStruct.SoftwareType deviceType = kStruct.SoftwareType.QuanoTix;
                // Android selects LanlaTron and iOS LanlaTroi; every other platform keeps
                // QuanoTix.
                if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                    deviceType = kStruct.SoftwareType.LanlaTron;
                else if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
                    deviceType = kStruct.SoftwareType.LanlaTroi;

                kStruct.StartDLLlib(deviceType);
            });
        }

        public Task WaitForCoreStartupAsync()
            => _coreStartupTask;

        protected override Window CreateWindow(IActivationState? activationState) =>
            new(new AppShell());
    }
}

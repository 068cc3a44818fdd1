/*
 * Registers the routes for the device pages and ties the core library's lifetime to the shell.
 * After loading it waits for App's startup task before calling StartupSuccess, and on unloading it
 * calls CloseDLLlib.
 */
using QuanoTix.Pages;
using DSPcore.lib;
using static DSPcore.lib.DSPdata;

namespace QuanoTix
{
    public partial class AppShell : Shell
    {
        long tmpLoopCount;

        public AppShell()
        {
            InitializeComponent();
            tmpLoopCount = kStruct.LoopCount;

            Routing.RegisterRoute("DevicePage", typeof(DevicePage));
            Routing.RegisterRoute("DeviceSetting", typeof(DeviceSetting));
            Routing.RegisterRoute("DeviceRouting", typeof(DeviceRouting));
        }

        private void Shell_Loaded(object sender, EventArgs e)
        {
            // The task is not awaited, so the Loaded handler returns while startup finishes.
            _ = InitializeAppAsync();
        }
        /// <summary>
        /// StartupSuccess is skipped if the startup task faulted; if the current application is not
        /// an App, it runs without waiting.
        /// </summary>
        private async Task InitializeAppAsync()
        {
            if (Application.Current is App app)
            {
                try
                {
                    await app.WaitForCoreStartupAsync();
                }
                catch (System.Exception)
                {
                    return;
                }
            }

            DSPtask.StartupSuccess();
        }

        private void Shell_Unloaded(object sender, EventArgs e)
            => kStruct.CloseDLLlib();
    }
}

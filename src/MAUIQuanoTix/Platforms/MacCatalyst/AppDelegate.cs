using Foundation;
using Microsoft.Maui;
using Microsoft.Maui.Hosting;

namespace QuanoTix;

[Register("AppDelegate")]
public class AppDelegate : MauiUIApplicationDelegate
{
    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}

/*
 * Mac Catalyst entry that builds the app through MauiProgram.CreateMauiApp.
 */
using Foundation;
namespace QuanoTix;

[Register ("AppDelegate")]
public class AppDelegate : MauiUIApplicationDelegate
{
	protected override Microsoft.Maui.Hosting.MauiApp CreateMauiApp () => MauiProgram.CreateMauiApp ();
}

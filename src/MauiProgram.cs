/*
 * Sets up the MAUI application: it builds the app around App and registers the bundled font files
 * under short alias names. MacCatalyst platform code starts the app and handles location
 * permission separately.
 */
using DSPcore;
using DSPcore.lib;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Hosting;

namespace QuanoTix;
public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                // The first argument is the font file name and the second is the alias that views
                // use as their font family.
                fonts.AddFont("KaputBlackItalic.ttf", "KaputBlackItalic");
                fonts.AddFont("Airbeat.ttf", "Airbeat");
                fonts.AddFont("GOODTIMESRG.TTF", "Goodtimes");
                fonts.AddFont("ARLRDBD.TTF", "ArialRounded");
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
            });

        return builder.Build();
    }
}

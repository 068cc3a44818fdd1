// Stands in for MAUI (Microsoft.Maui.Hosting, Microsoft.Maui.Controls.Hosting): the app builder as MauiProgram uses it.
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Hosting
{
    /// <summary>Fonts only change looks: they are accepted and not loaded.</summary>
    public interface IFontCollection
    {
        IFontCollection AddFont(string filename, string alias = null);
    }

    public sealed class MauiAppBuilder
    {
        sealed class Fonts : IFontCollection
        {
            public IFontCollection AddFont(string filename, string alias = null) => this;
        }

        internal Type ApplicationType { get; set; }

        public MauiAppBuilder ConfigureFonts(Action<IFontCollection> configureDelegate)
        {
            configureDelegate?.Invoke(new Fonts());
            return this;
        }

        public MauiApp Build() => new(ApplicationType ?? throw new InvalidOperationException("UseMauiApp<TApp>() was not called"));
    }

    public sealed class MauiApp
    {
        internal MauiApp(Type applicationType) => ApplicationType = applicationType;
        public static MauiAppBuilder CreateBuilder() => new();
        /// <summary>The application class that UseMauiApp named; the platform head creates it.</summary>
        internal Type ApplicationType { get; }
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder) where TApp : class, IApplication
        {
            builder.ApplicationType = typeof(TApp);
            return builder;
        }
    }
}

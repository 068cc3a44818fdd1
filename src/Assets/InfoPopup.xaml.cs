/*
 * Shows a popup over a 75%-opaque black backdrop that closes when the backdrop is tapped, or
 * through OnClose, which pops the top popup from the Mopups stack.
 */
using Microsoft.Maui.Controls;
using Mopups.Pages;
namespace QuanoTix.Assets;

public partial class InfoPopup : PopupPage
{
    public InfoPopup()
    {
        try 
        {
            InitializeComponent();
            BackgroundColor = Color.FromRgba(0, 0, 0, 0.75);
            CloseWhenBackgroundIsClicked = true;
            HasSystemPadding = true; // Respect Safe Area
        }
        catch (Exception ex)
        {
            // Setup failures are only logged, so construction still returns a popup.
            System.Diagnostics.Debug.WriteLine($"COMPILED_INIT_CRASH: {ex}");
        }
    }
    async void OnClose(object s, TappedEventArgs e) => await Mopups.Services.MopupService.Instance.PopAsync();
}

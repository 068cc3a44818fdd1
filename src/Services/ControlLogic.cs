/*
 * Turns control input into ConnectionManager.SendDCN calls and opens help popups. A tapped Grid
 * sends its StyleId with value 1, and ManageFaderParameter sends the id without its first three
 * characters, with a value chosen by command name. Failures in help and ManageFaderParameter are
 * written to debug output and not rethrown.
 */
using QuanoTix.Assets;
using QuanoTix.Engine;
using Microsoft.Maui.Controls;
using Mopups.Services;

namespace QuanoTix.Services;

public static class ControlLogic
{
    public static async void OnControlTapped(object? sender, TappedEventArgs e)
    {
        // Taps on anything other than a Grid, or on a Grid without a StyleId, send nothing.
        if (sender is Grid g && g.StyleId is { } id)
        {
            await ConnectionManager.Instance.SendDCN(id, 1, string.Empty);
        }
    }
    public static async Task ShowHelpForControl(string id)
    {
        try
        {
            // Ids with these prefixes never get a help popup.
            if (id.StartsWith("fd_") || id.StartsWith("fm_") || id.StartsWith("hp")) return;
            var popup = new HelpPopup(id);
            await MopupService.Instance.PushAsync(popup);
        }
        catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"HELP_ERROR: {ex.Message}"); }
    }
    
    public static async Task ManageFaderParameter(string id, string xmlCommand)
    {
        try
        {
            // For an id such as "fd_vol" this gives "vol"; an id shorter than three characters
            // throws, and the catch below logs it.
            string geberMsg = id.Substring(3);
            
            if (xmlCommand == "DOWN")
            {
                await ConnectionManager.Instance.SendDCN(geberMsg, 1, string.Empty);
                return;
            }
            if (xmlCommand == "UP")
            {
                await ConnectionManager.Instance.SendDCN(geberMsg, 0, string.Empty);
                return;
            }

            if (xmlCommand == "RESET")
            {
                await ConnectionManager.Instance.SendDCN(geberMsg, 2, string.Empty);
                return;
            }

            // Any command other than DOWN, UP, RESET or FIRE falls through and sends nothing.
            if (xmlCommand == "FIRE")
            {
                await ConnectionManager.Instance.SendDCN(geberMsg, 5, string.Empty);
                return;
            }
        }
        catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"FADER_CTRL_ERROR: {ex.Message}"); }
    }
}

/*
 * Provides the settings page for the device selected in DSPdata.MainModData, binding its controls
 * to a Device_DATA view model built from that device. Picker changes send battery and sub-model
 * settings through ManageDSP, except while the RESupdate flag is raised during construction.
 * Buttons ask for confirmation before loading or saving presets, storing Wi-Fi passwords, saving
 * the device name or doing a factory reset. An SSID search sends its request on a background task
 * and then uses a dispatcher timer to poll the device's WifiSSIDlist response counter until it
 * changes or the wait runs out.
 */
using System.Threading.Tasks;
using DSPcore.lib;
using DSPcore.lib.ViewModels;
using Microsoft.Maui.Dispatching;

namespace QuanoTix.Pages;

public partial class DeviceSetting : ContentPage
{
    /// <summary>
    /// True only while the constructor runs, so that pickers raising SelectedIndexChanged during
    /// InitializeComponent and binding do not send settings to the device.
    /// </summary>
    private bool RESupdate;
    private Device_DATA devData;
    private int tmrSSIDcount;
    private IDispatcherTimer tmrSSIDlist;
    /// <summary>
    /// Snapshot of the WifiSSIDlist response counter. A tick that finds a different value treats it
    /// as a new SSID list.
    /// </summary>
    private int ssidRes = -1;

    public DeviceSetting()
    {
        RESupdate = true;
        InitializeComponent();
        devData = new Device_DATA(DSPdata.MainModData);
        BindingContext = devData;
        RESupdate = false;
    }

    private async void Back_Clicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("..");
    }

    private async void cmdLoadPreset_Clicked(object sender, EventArgs e)
    {
        // The stored preset index is zero-based, and the value shown and sent is one-based, so
        // index 0 loads preset 1.
        var LoadNum = devData.CurrentPresetNum+1;
        var ans = await DisplayAlert("Load Preset", "Would you like to load Preset " + LoadNum, "Yes", "No");
        if (ans)
        {
            ConnDSP.LoadPreset(DSPdata.MainModData, LoadNum);
            await Shell.Current.GoToAsync("..");
        }
    }

    private async void cmdSavePreset_Clicked(object sender, EventArgs e)
    {
        // Uses the stored name of the preset as the prompt's default text, after removing its
        // first two characters.
        string defaultName = DSPdata.arrDetail[DSPdata.MainModData.DeviceID].Preset_name[devData.CurrentPresetNum+1].Name_String.Remove(0,2);

        var ans = await Application.Current.MainPage.DisplayPromptAsync("Save Preset", "Enter Preset Name","OK","Cancel","0",15,Keyboard.Text, defaultName);
        // DisplayPromptAsync returns null on Cancel, so nothing is saved.
        if (ans==null) return;
        ManageDSP.SaveCurrentDatatoPRESET(DSPdata.MainModData.DeviceID, devData.CurrentPresetNum+1, ans);
        await Shell.Current.GoToAsync("..");
    }

    private void pckBatteryType_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (RESupdate) return;
        // Both battery pickers send the same pair: the string picker index offset by
        // BatteryStringMin, and the type index plus one. For example, type index 0 is sent as 1.
        ManageDSP.SET_Battery_config(DSPdata.MainModData.DeviceID, (byte)(devData.bBatteryString + Device_DATA.BatteryStringMin), (byte)(devData.bBatteryType + 1));
    }

    private void pckBatteryString_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (RESupdate) return;
        ManageDSP.SET_Battery_config(DSPdata.MainModData.DeviceID, (byte)(devData.bBatteryString + Device_DATA.BatteryStringMin), (byte)(devData.bBatteryType+1));
    }

    private void pckDstackModel_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (RESupdate) return;
        ManageDSP.SetSubModel(DSPdata.MainModData.DeviceID, (byte)(devData.bDstackSubModel + 1));
    }

    private void pckPreset_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (RESupdate) { return; }
    }

    private async void cmdAPpassSave_Clicked(object sender, EventArgs e)
    {
        
        // The same minimum of 8 characters applies to the client password below.
        if (devData.bWifiAPpass == null || devData.bWifiAPpass.Length < 8)
        {
            if (Application.Current?.MainPage != null)
            {
                await Application.Current.MainPage.DisplayAlert("AP Save", "Password must be at least 8 characters long", "OK");
            }
            return;
        }
        
        if (Application.Current?.MainPage != null)
        {
            var ans = await Application.Current.MainPage.DisplayAlert("AP Save", "Do you want to Save Password", "Yes", "No");
            if (ans)
            {
                ManageDSP.SetWifiPassword(DSPdata.MainModData.DeviceID, devData.bWifiAPpass);
            }
        }
    }

    private async void cmdClientSave_Clicked(object sender, EventArgs e)
    {
        // Requires a selected entry within WifiAPlist, so an unselected picker (-1) saves nothing.
        if (devData.bSelectAP < 0 || devData.bSelectAP >= devData.WifiAPlist.Count) return;
        var APname = devData.WifiAPlist[devData.bSelectAP].Name;
        
        if (devData.bWifiClientPass == null || devData.bWifiClientPass.Length < 8)
        {
            if (Application.Current?.MainPage != null)
            {
                await Application.Current.MainPage.DisplayAlert("Client Save", "Password must be at least 8 characters long", "OK");
            }
            return;
        }
        
        if (Application.Current?.MainPage != null)
        {
            var ans = await Application.Current.MainPage.DisplayAlert("Client Save" ,"Do you want to Save Password", "Yes", "No");
            if (ans)
            {
                ManageDSP.SetWifiAP(DSPdata.MainModData.DeviceID, APname, devData.bWifiClientPass);
            }
        }
    }

    private void Showbusy(bool busy)
    {
        if (busy) 
        {
            grdBusy.IsVisible = true;
            actBusy.IsRunning = true; 
        }
        else
        {
            grdBusy.IsVisible = false;
            actBusy.IsRunning = false;
        }

    }

    private async void cmdClientSearch_Clicked(object sender, EventArgs e)
    {
        // The counter is read before the request is started, so a reply that arrives before the
        // first tick still shows up as a change.
        ssidRes = DSPdata.DeviceAr[DSPdata.MainModData.DeviceID].Response.WifiSSIDlist;
        Showbusy(true);
        StartSSIDtimer();
        await Task.Run(() =>
        {
            DSPdata.DeviceAr[DSPdata.MainModData.DeviceID].GetAbility(kDetail.kDetail_wifi_ssid_list);
        });
    }
    private void StartSSIDtimer()
    {
        // Keeps a running search from gaining a second timer. Each new timer attaches its own Tick
        // handler.
        if (tmrSSIDlist != null && tmrSSIDlist.IsRunning) return;
        tmrSSIDlist = Dispatcher.CreateTimer();
        tmrSSIDlist.Interval = TimeSpan.FromMilliseconds(500);
        tmrSSIDlist.Tick += TmrSSIDlist_Tick;
        tmrSSIDlist.Start();
    }

    private void TmrSSIDlist_Tick(object sender, EventArgs e)
    {
        if (ssidRes != DSPdata.DeviceAr[DSPdata.MainModData.DeviceID].Response.WifiSSIDlist)
        {
            ssidRes = DSPdata.DeviceAr[DSPdata.MainModData.DeviceID].Response.WifiSSIDlist;
            devData.UpdateWifiAPList();
            if (tmrSSIDlist != null && tmrSSIDlist.IsRunning) tmrSSIDlist.Stop();
            Showbusy(false);
            tmrSSIDcount = 0;
        }
        // At 500 ms per tick, the timeout branch is reached on the 31st tick without a change,
        // about 15.5 seconds after the search starts.
        tmrSSIDcount++;
        if (tmrSSIDcount > 30)
        {
            // On timeout the busy overlay is hidden and the list is left as it was.
            tmrSSIDcount = 0;
            
                if (tmrSSIDlist != null && tmrSSIDlist.IsRunning)
                {
                    tmrSSIDlist.Stop();
                    Showbusy(false);
                }

        }
    }

    private void ContentPage_Unloaded(object sender, EventArgs e)
    {
        // Lets the view model release the device when the page leaves the screen.
        devData.UnloadDevice();
    }

    private async void FactoryReset_Clicked(object sender, EventArgs e)
    {
        var ans = await DisplayAlert("Factory Reset", "Would you like to Factory Reset ", "Yes", "No");
        if (ans)
        {
            // The page navigates back first, and the reset command is sent after navigation
            // completes.
            await Shell.Current.GoToAsync("..",true);
            ManageDSP.SYS_RESET(DSPdata.MainModData.DeviceID);
        }

    }

    private async void cmdSaveDeviceName_Clicked(object sender, EventArgs e)
    {
        var ans = await DisplayAlert("Save Device Name", "Would you like to Save Device Name ", "Yes", "No");
        if (ans)
        {
            DataStruct.tag_dev devConfig;
            devConfig = DSPdata.arrDevice[DSPdata.MainModData.DeviceID].DeviceDetail;
            // The entered name is passed through kStruct.trimStringtoChar before it is stored in
            // the device configuration sent to the device's IP.
            devConfig.deviceName = kStruct.trimStringtoChar(devData.DeviceName);
            ManageDSP.SaveDeviceConfig(DSPdata.arrDevice[DSPdata.MainModData.DeviceID].devIPstring,devConfig);
            DSPdata.arrDevice[DSPdata.MainModData.DeviceID].devName = devData.DeviceName;
            // Incrementing NameRes marks a new name response, the same change-counter pattern the
            // SSID timer watches.
            DSPdata.DeviceAr[DSPdata.MainModData.DeviceID].Response.NameRes++;
            await Shell.Current.GoToAsync("..");
        }
    }
}

/*
 * Drives one channel's head-amp panel by binding its controls to an HA_DATA object, pushing gain,
 * link, mute, phase and name edits into that object, and raising evnModuleChange so a subscriber
 * can switch to another module view. UpdateHA reloads the object from DSPdata.MainModData, and
 * UpdateVolume is a lighter refresh that acts only when cached gain or bypass values differ.
 * RESupdate and NewSession gate the handlers so that refreshes started by the code do not echo
 * back as user edits.
 */
using System;
using DSPcore.lib;
using static DSPcore.lib.kStruct;
using DSPcore.lib.ViewModels;


namespace QuanoTix.Modules;


public partial class HeadAmp : ContentView
{
    /// <summary>
    /// A subscriber receives the MODULE_TYPE to show. Each raise site checks for a null event
    /// first, so with no subscriber nothing happens.
    /// </summary>
    public delegate void ModuleSelector(MODULE_TYPE mod);             //モジュール選択デリゲート
    public event ModuleSelector? evnModuleChange;                     //モジュール選択時のイベント

    /// <summary>
    /// Slider_ValueChanged and pckLink_SelectedIndexChanged return at once while this is true,
    /// because binding updates can raise their events.
    /// </summary>
    private bool RESupdate;                                    //true:更新 false:通常

    /// <summary>
    /// UpdateHA may replace this instance, and it reassigns BindingContext at the same time so the
    /// controls follow the new object.
    /// </summary>
    public HA_DATA HA_DATA = new HA_DATA();
    private bool NewSession;
    /// <summary>
    /// tmpGain and tmpBypassRES hold the last values UpdateVolume acted on, so repeated calls do
    /// work only when a value has changed.
    /// </summary>
    private short tmpGain;
    private int tmpBypassRES;


    //初期化
    public HeadAmp()
    {
        // This is set before InitializeComponent because building the XAML controls can already
        // raise value-changed events.
        RESupdate = true;

        InitializeComponent();       //XAML初期化
        NewSession = true;
        BindingContext = HA_DATA;

        RESupdate = false;
    }




    //全体再取得
    public void UpdateHA()
    {

        RESupdate = true;

        // A new HA_DATA is built when there is none or its NewSession is false. Otherwise the
        // existing object is refilled in place and keeps its bindings.
        if(HA_DATA == null || !HA_DATA.NewSession){

            HA_DATA = new HA_DATA(DSPdata.MainModData);
            BindingContext = HA_DATA;
        }
        else{
            HA_DATA.SetHAdata(DSPdata.MainModData);
            }
        HA_DATA.UpdateData();

        NewSession = true;
        RESupdate = false;
    }

    //全体再取得+見せるモジュールの変更
    public void UpdateHA(bool FSelect)
    {
        // The full reload runs first so that the Ability flags tested below describe the current
        // channel.
        UpdateHA();
        if(evnModuleChange != null){
            if(FSelect){
                // Only the first available module is requested, in the order PEQ, GEQ, Xover. With
                // both PEQ and GEQ available, only EQ_PEQ is raised.
                if(HA_DATA.Ability.isPEQ){ evnModuleChange?.Invoke(MODULE_TYPE.EQ_PEQ); }
                else if(HA_DATA.Ability.isGEQ){ evnModuleChange?.Invoke(MODULE_TYPE.EQ_GEQ); }
                else if(HA_DATA.Ability.isXover){ evnModuleChange?.Invoke(MODULE_TYPE.XOVER); }
                }
            }
    }

    public void UpdateVolume()
    {
        if(HA_DATA == null || !HA_DATA.NewSession){ return; }
        // For example, if the gain moves from 0 to 6, the data is updated once, and later calls
        // stay idle until the gain changes again.
        if(tmpGain != HA_DATA.Gain.Gain)
        {
            tmpGain = HA_DATA.Gain.Gain;
            HA_DATA.UpdateData(MODULE_TYPE.MODEL_HEADAMP);
            }

        // The bypass value is read from the device entry selected by MainModData.DeviceID. A
        // change refreshes both enable and style state.
        if(tmpBypassRES != DSPdata.DeviceAr[DSPdata.MainModData.DeviceID].Response.BypassRES){
            tmpBypassRES = DSPdata.DeviceAr[DSPdata.MainModData.DeviceID].Response.BypassRES;
            HA_DATA.UpdateEnable();
            HA_DATA.UpdateStyle();
            }
    }


    void Slider_ValueChanged(object sender, ValueChangedEventArgs e)
    {
        if(RESupdate){ return; }
        if(!NewSession){ return; }
        // The raw slider value goes to SetGainSliderValue, which converts it into a gain.
        var val = ((Slider)sender).Value;

        HA_DATA.SetGainSliderValue(val);
    }

    void pckLink_SelectedIndexChanged(object sender, EventArgs e)
    {
        if(RESupdate){ return; }
        if(!NewSession){ return; }
        var idx = ((Picker)sender).SelectedIndex;

        // The picker index is cast to byte before the data is updated. LINK is then raised so the
        // linked module can be shown.
        HA_DATA.LinkSelectChange((byte)idx);
        HA_DATA.UpdateData();
        if(evnModuleChange != null){
            evnModuleChange?.Invoke(MODULE_TYPE.LINK);
            }
    }


    //Tapped
    void DECgain_Tapped(object sender, TappedEventArgs e)
    {
        if(!NewSession){ return; }
        HA_DATA.Gain.DECgain();
        HA_DATA.UpdateData(MODULE_TYPE.MODEL_HEADAMP);
    }

    void INCgain_Tapped(object sender, TappedEventArgs e)
    {
        if(!NewSession){ return; }
        HA_DATA.Gain.INCgain();
        HA_DATA.UpdateData(MODULE_TYPE.MODEL_HEADAMP);
    }

    void RESETgain_Tapped(object sender, TappedEventArgs e) //ダブルタップで0
    {
        if(!NewSession){ return; }
        HA_DATA.Gain.RSTgain();
        HA_DATA.UpdateData(MODULE_TYPE.MODEL_HEADAMP);
    }

    async void SETgain_Tapped(object sender, TappedEventArgs e)     //ダブルタップで任意入力
    {
        if (Shell.Current?.CurrentPage == null)
        {
            return;
        }

        // The prompt starts with the current gain text, and the keyboard and maxLength limit what
        // can be typed.
        string result = await Shell.Current.DisplayPromptAsync(
            "Gain Set",
            "Enter Gain Value",
            "OK",
            "Cancel",
            placeholder: "0",
            maxLength: 5,
            keyboard: Keyboard.Numeric,
            initialValue: HA_DATA.Gain.Gain_str_short);

        // A null result means the user cancelled.
        if (result == null){ return; }
        HA_DATA.Gain.gainString(result);
        HA_DATA.UpdateData(MODULE_TYPE.MODEL_HEADAMP);
    }

    void MUTEtap_Tapped(object sender, TappedEventArgs e)
    {
        if(!NewSession){ return; }
        HA_DATA.Mute = kMUTE.TOGGLE;
    }

    void PHASEtap_Tapped(object sender, TappedEventArgs e)
    {
        if(!NewSession){ return; }
        HA_DATA.Phase = kPHASE.TOGGLE;
    }

    void GEQtap_Tapped(object sender, TappedEventArgs e)
    {
        if(!NewSession){ return; }
        if(evnModuleChange != null){
            evnModuleChange?.Invoke(MODULE_TYPE.EQ_GEQ);
            }
    }

    void PEQtap_Tapped(object sender, TappedEventArgs e)
    {
        if(!NewSession){ return; }
        if(evnModuleChange != null){
            evnModuleChange?.Invoke(MODULE_TYPE.EQ_PEQ);
            }
    }

    void DELAYtap_Tapped(object sender, TappedEventArgs e)
    {
        if(!NewSession){ return; }
        if(evnModuleChange != null){
            evnModuleChange?.Invoke(MODULE_TYPE.DELAY);
            }
    }

    void LIMITtap_Tapped(object sender, TappedEventArgs e)
    {
        if(!NewSession){ return; }
        if(evnModuleChange != null){
            evnModuleChange?.Invoke(MODULE_TYPE.LIMITER);
            }
    }

    void XOVERtap_Tapped(object sender, TappedEventArgs e)
    {
        if(!NewSession){ return; }
        if(evnModuleChange != null){
            evnModuleChange?.Invoke(MODULE_TYPE.XOVER);
            }
    }

    void FIRtap_Tapped(object sender, TappedEventArgs e)
    {
        if(!NewSession){ return; }
        if(evnModuleChange != null){
            evnModuleChange?.Invoke(MODULE_TYPE.FIR);
            }
    }

    void Routing_Tapped(object sender, TappedEventArgs e)
    {
        if(!NewSession){ return; }
        if(evnModuleChange != null){
            evnModuleChange?.Invoke(MODULE_TYPE.ROUTING);
            }
    }

    async void ChannelName_Tapped(object sender, TappedEventArgs e)
    {
        if (Shell.Current?.CurrentPage == null)
        {
            return;
        }

        string result = await Shell.Current.DisplayPromptAsync(
            "Channel Name",
            "Enter Channel Name",
            "OK",
            "Cancel",
            placeholder: "0",
            maxLength: 15,
            keyboard: Keyboard.Text,
            initialValue: HA_DATA.CHname);

        if (result == null){ return; }
        // An empty name is ignored, so the existing name stays.
        if (result == ""){ return; }
        // The length is cut to 15 characters again here, matching the prompt's maxLength.
        if (result.Length > 15) { result = result.Substring(0,15);}
        HA_DATA.SetChannelName(result);
    }
}

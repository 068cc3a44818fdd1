/*
 * A MAUI view that edits one delay module by passing taps, slider moves and prompted numbers to a
 * DELAYview view model, which is its BindingContext. CreateDelay binds a new view model for a
 * module header and refreshes it. The RESupdate flag is raised around refreshes made by code, so
 * slider events they cause are ignored. The sound speed and temperature prompts save to
 * ConfigService and then refresh the view model.
 */
using QuanoTix.ViewModel;

namespace QuanoTix.Modules;

public partial class Delay : ContentView
{

    /// <summary>
    /// While true, sldDelay_ValueChanged returns early, so values written during a refresh are not
    /// sent back to DLview as user edits.
    /// </summary>
    bool RESupdate;
    DSPcore.lib.kStruct.tag_module_header moddata = new DSPcore.lib.kStruct.tag_module_header(0);
    DELAYview DLview = new DELAYview();


    public Delay()
    {
        InitializeComponent();

        // Binds a DELAYview that was built without a module header.
        BindingContext = DLview;
    }

    public Delay(DSPcore.lib.kStruct.tag_module_header hdr, bool SameModule)
    {
        InitializeComponent();

        moddata = hdr;
        CreateDelay(hdr, SameModule);
    }


    public void CreateDelay(DSPcore.lib.kStruct.tag_module_header hdr, bool SameModule)
    {
        // Raised before the new view model is bound, so slider changes from the new binding and
        // from UpdateData are skipped. It is cleared at the end.
        RESupdate = true;

        moddata = hdr;
        DLview = new DELAYview(moddata);
        BindingContext = DLview;

        DLview.UpdateData();


        RESupdate = false;
    }


    void tapDEC_Tapped(object sender, TappedEventArgs e)
    {
        DLview.DECvalue();
    }

    void tapINC_Tapped(object sender, TappedEventArgs e)
    {
        DLview.INCvalue();
    }


    void sldDelay_ValueChanged(object sender, ValueChangedEventArgs e)
    {
        if (RESupdate) return;

        // The slider sends whole numbers only, for example 12.6 becomes 13.
        DLview.ValueChange(Math.Round(e.NewValue, 0), DELAYview.DelayDataType.Delay_Slider);

    }

    void tapEnable_Tapped(object sender, TappedEventArgs e)
    {
        DLview.DelayBypass();
    }




    async void tapDelayMS_Tapped(object sender, TappedEventArgs e)
    {
        if (Shell.Current?.CurrentPage == null) return;

        // The prompt starts with the current bDelayMS text and accepts at most 5 characters.
        var result = await Shell.Current.DisplayPromptAsync(
        "Delay Set",
        "Enter Delay Value",
        "OK", "Cancel", "0", 5, Keyboard.Numeric,
        DLview.bDelayMS);

        // A null result means Cancel, and the handler returns before RESupdate is raised.
        if (result == null)
        {
            return;
        }
        RESupdate = true;

        // Negative input becomes 0 and is rounded to two decimals, so 3.456 gives 3.46. Text that
        // fails to parse still calls UpdateData, which restores the shown values.
        if (double.TryParse(result, out double value))
        {
            if (value < 0) value = 0;

            DLview.ValueChange(Math.Round(value, 2), DELAYview.DelayDataType.Delay_MS);
            DLview.UpdateData();


        }
        else
        {
            DLview.UpdateData();

        }

        RESupdate = false;


    }



    async void tapDelayME_Tapped(object sender, TappedEventArgs e)
    {
        if (Shell.Current?.CurrentPage == null) return;

        var result = await Shell.Current.DisplayPromptAsync(
        "Delay Set",
        "Enter Delay length",
        "OK", "Cancel", "0", 5, Keyboard.Numeric,
        DLview.bDelayMeater);

        if (result == null)
        {
            return;
        }
        RESupdate = true;

        if (double.TryParse(result, out double value))
        {
            if (value < 0) value = 0;

            // Same path as the millisecond prompt, but the value is a length.
            DLview.ValueChange(Math.Round(value, 2), DELAYview.DelayDataType.Delay_Meter);

            DLview.UpdateData();


        }
        else
        {
            DLview.UpdateData();

        }

        RESupdate = false;
    }



    async void tapSoundSpeed_Tapped(object sender, TappedEventArgs e)
    {
        if (Shell.Current?.CurrentPage == null) return;
        string soundSpeed = DSPcore.lib.ConfigService.GetDouble(DSPcore.lib.ConfigKey.SoundSpeed).ToString();

        var result = await Shell.Current.DisplayPromptAsync(
        "Sound Speed Set",
        "Enter length",
        "OK", "Cancel", "0", 5, Keyboard.Numeric,
        soundSpeed);

        if (result == null)
        {
            return;
        }

        if (double.TryParse(result, out double value))
        {
             // The value is saved without a range check. UpdateData below runs even if parsing
             // fails.
             DSPcore.lib.ConfigService.SaveSoundSpeedByTime(value);
        }

        DLview.UpdateData();

    }



    async void tapTemperature_Tapped(object sender, TappedEventArgs e)
    {
        if (Shell.Current?.CurrentPage == null) return;
        string temperature = DSPcore.lib.ConfigService.GetDouble(DSPcore.lib.ConfigKey.Temperature).ToString();
        var result = await Shell.Current.DisplayPromptAsync(
        "Temperature Set",
        "Enter temperature",
        "OK", "Cancel", "0", 5, Keyboard.Numeric,
        temperature);

        if (result == null)
        {
            return;
        }

        if (double.TryParse(result, out double value))
        {
            // The temperature is saved through SaveSoundSpeedByTempPrecise, and the refresh below
            // then shows the new config.
            DSPcore.lib.ConfigService.SaveSoundSpeedByTempPrecise(value);
        }

        DLview.UpdateData();
    }


}

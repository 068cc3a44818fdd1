/*
 * Exposes one delay module's settings to a MAUI view as bindable strings plus an integer slider
 * value. It wraps a Delay_DATA built from the module header. INCvalue, DECvalue and DelayBypass
 * change that data and then call UpdateData. UpdateData rereads sound speed and temperature from
 * ConfigService, reformats the delay in milliseconds and meters, and raises PropertyChanged for
 * each field. ValueChange writes user input back into Delay_DATA.
 */
using Microsoft.Maui.ApplicationModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DSPcore.lib;
using DSPcore.lib.ViewModels;

namespace QuanoTix.ViewModel;

public class DELAYview : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public string bTemperature { get; set; } = "0.0";
    public string bSoundSpeed { get; set; } = "0.0";
    public string bDelayBypass { get; set; } = "delay_off";
    public string bDelayMS { get; set; } = "0.0";
    public string bDelayMeater { get; set; } = "0.0";
    public int DelaySlider { get; set; } = 0;
    public int MaxDelaySlider { get; set; } = 1000;   

    /// <summary>
    /// Set only while UpdateData runs. Any ValueChange call made during that time returns without
    /// touching DLdata.
    /// </summary>
    private bool RESupdate = false;
    public enum DelayDataType : int
    {
        Delay_Meter = 0,
        Delay_MS = 1,
        Delay_Slider = 2,
    }

    DSPcore.lib.kStruct.tag_module_header moddata = new DSPcore.lib.kStruct.tag_module_header(0);

    Delay_DATA DLdata = new Delay_DATA();

    public DELAYview()
    {
        DLdata = new Delay_DATA();
    }

    public DELAYview(DSPcore.lib.kStruct.tag_module_header moddata)
    {
        this.moddata = moddata;
        DLdata = new Delay_DATA(moddata);
        // The slider works in hundredths of MaxDelay's unit. For example, a MaxDelay of 20.0 gives
        // a slider maximum of 2000.
        MaxDelaySlider = (int)(DLdata.MaxDelay * 100.0); 
    }

    public void UpdateData()
    {
        RESupdate = true;
        bSoundSpeed = DSPcore.lib.ConfigService.GetDouble(ConfigKey.soundSpeed_ms).ToString("0.00");
        bTemperature = DSPcore.lib.ConfigService.GetDouble(ConfigKey.Temperature_celsius).ToString("0.0");
        OnPropertyChanged(nameof(bSoundSpeed));
        OnPropertyChanged(nameof(bTemperature));
        bDelayMS = DLdata.DelayMS.ToString("0.00");
        bDelayMeater = TConvert.DelayConverter(DLdata.DelayMS, DSPcore.lib.DelayType.meter);
        OnPropertyChanged(nameof(bDelayMS));
        OnPropertyChanged(nameof(bDelayMeater));
        // Uses the same x100 scale, so a DelayMS of 12.345 gives 1234; the cast truncates.
        DelaySlider = (int)(DLdata.DelayMS * 100.0);
        OnPropertyChanged(nameof(DelaySlider));
        // Only kBYPASS.OFF maps to "delay_off"; every other bypass state shows "delay_on".
        if (DLdata.bYPASS == DSPcore.lib.kBYPASS.OFF)
            bDelayBypass = "delay_off";
        else
            bDelayBypass = "delay_on";
        OnPropertyChanged(nameof(bDelayBypass));
        RESupdate = false;
    }

    public void INCvalue()
    {
        DLdata.INCdelay();
        UpdateData();
    }

    public void DECvalue()
    {
        DLdata.DECdelay();
        UpdateData();
    }

    public void ValueChange(double value, DelayDataType typ)
    {
        // This guard stops values pushed out during a refresh from being written back into the
        // delay data.
        if (RESupdate)
            return;
        if (typ == DelayDataType.Delay_MS)
        {
            // The milliseconds and meter branches only assign DelayMS. They do not send data or
            // refresh the displayed strings.
            DLdata.DelayMS = value;
        }
        else if (typ == DelayDataType.Delay_Meter)
        {
            DLdata.DelayMS = TConvert.ConverterDelay(DSPcore.lib.DelayType.meter, value);
        }
        else if (typ == DelayDataType.Delay_Slider)
        {
            // The slider value is truncated to ushort and written to Delay, then sent. The
            // millisecond and meter texts are rebuilt from the resulting DelayMS.
            DLdata.Delay = (ushort)value;
            DLdata.SendCurrentData();
            bDelayMS = DLdata.DelayMS.ToString("0.00");
            bDelayMeater = TConvert.DelayConverter(DLdata.DelayMS, DSPcore.lib.DelayType.meter);
            OnPropertyChanged(nameof(bDelayMS));
            OnPropertyChanged(nameof(bDelayMeater));
        }
    }
    
    public void DelayBypass()
    {        
        // Assigns the BP state and lets UpdateData turn it into the bypass string.
        DLdata.bYPASS = kBYPASS.BP;
        UpdateData();
    }
}

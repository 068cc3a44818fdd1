/*
 * Wraps one crossover module's XOVER_DATA for the view, passing frequency, type and bypass changes
 * through to it and raising PropertyChanged for what the view shows. A frequency set notifies both
 * the index and its text through UpdateData, a type set notifies only itself, and a bypass flip
 * goes through Set_Bypass.
 */
using System.ComponentModel;
using DSPcore.lib;
using DSPcore.lib.Calculate;
using DSPcore.lib.ViewModels;

namespace QuanoTix.ViewModel;

// Xover module: the channel's HPF and LPF; each change is sent by XOVER_DATA
public class XOVERview : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public XOVER_DATA xoverData;
    /// <summary>
    /// The list is built once from FilterTypeNames, with each ID equal to the name's position in
    /// that list.
    /// </summary>
    public List<PickerList_cls> FilterType { get; } = EQfftCalculate.FilterTypeNames.Select((name, i) => new PickerList_cls { ID = i, Name = name }).ToList();

    public XOVERview(kStruct.tag_module_header moddata)
    {
        xoverData = new XOVER_DATA(moddata);
    }

    // frequency indexes into the frequency table (the sliders)
    public int HPF_Freq
    {
        get => xoverData.HPF_Freq;
        // The index and the text are both notified, so the view re-reads the frequency text from
        // XOVER_DATA after the index changes.
        set { xoverData.HPF_Freq = value; UpdateData(kStruct.EQ_CMD.SET_HPFREQ); }
    }
    public int LPF_Freq
    {
        get => xoverData.LPF_Freq;
        set { xoverData.LPF_Freq = value; UpdateData(kStruct.EQ_CMD.SET_LPFREQ); }
    }
    public int HPF_Type
    {
        get => xoverData.HPF_Type;
        // Only the type itself is notified; no text is refreshed.
        set { xoverData.HPF_Type = value; OnPropertyChanged(nameof(HPF_Type)); }
    }
    public int LPF_Type
    {
        get => xoverData.LPF_Type;
        set { xoverData.LPF_Type = value; OnPropertyChanged(nameof(LPF_Type)); }
    }
    // true while the filter is in effect (the view shows ON)
    public bool HPF_Bypass => !xoverData.HPF_Bypass;
    public bool LPF_Bypass => !xoverData.LPF_Bypass;
    public string HPF_FreqStr => xoverData.HPF_FreqStr;
    public string LPF_FreqStr => xoverData.LPF_FreqStr;

    // SET_HPFREQ / SET_LPFREQ: show that filter's frequency
    public void UpdateData(kStruct.EQ_CMD typ)
    {
        if (typ == kStruct.EQ_CMD.SET_HPFREQ)
        {
            OnPropertyChanged(nameof(HPF_Freq));
            OnPropertyChanged(nameof(HPF_FreqStr));
        }
        else if (typ == kStruct.EQ_CMD.SET_LPFREQ)
        {
            OnPropertyChanged(nameof(LPF_Freq));
            OnPropertyChanged(nameof(LPF_FreqStr));
        }
    }

    // SET_HPBYPASS / SET_LPBYPASS: flip that filter
    public void Set_Bypass(kStruct.EQ_CMD typ)
    {
        // Any command other than SET_HPBYPASS notifies LPF_Bypass, whatever XOVER_DATA did with
        // that command.
        xoverData.Set_Bypass(typ);
        OnPropertyChanged(typ == kStruct.EQ_CMD.SET_HPBYPASS ? nameof(HPF_Bypass) : nameof(LPF_Bypass));
    }
}

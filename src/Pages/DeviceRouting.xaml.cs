/*
 * Shows the routing matrix of the device that DSPdata.MainModData names: SourceList has one entry
 * per input (IN1, IN2, …) and Targets has one switch per output, both built in the constructor.
 * Setting SourceIndex reloads every switch from that input's SendTO mask. Flipping a switch writes
 * the changed mask for the current source through ManageDSP.OUTPUT_MATRIX. The isUpdate flag stops
 * a reload from being sent back as user changes.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using DSPcore.lib;
using QuanoTix.Models;

namespace QuanoTix.Pages;

/// <summary>
/// The selected device's input-to-output routing: pick a source input, then switch each output on or off.
/// </summary>
public partial class DeviceRouting : ContentPage
{
    private kStruct.tag_module_header moddata = DSPdata.MainModData;
    private bool isUpdate;
    private int _SourceIndex;

    public List<string> SourceList { get; } = [];
    public ObservableCollection<RoutingChannelTarget> Targets { get; } = [];

    public int SourceIndex
    {
        get => _SourceIndex;
        set
        {
            // Out-of-range indexes are dropped, including every value while the device has no
            // inputs, so updateRouting never indexes outside InputData.
            if (value < 0 || value >= SourceList.Count) return;
            _SourceIndex = value;
            updateRouting();
        }
    }

    public DeviceRouting()
    {
        InitializeComponent();
        DeviceData dev = DSPdata.arrDevice[moddata.DeviceID];
        for (int i = 0; i < dev.InputData.Length; i++)
            SourceList.Add("IN" + (i + 1));
        for (int i = 0; i < dev.OutputData.Length; i++)
        {
            var target = new RoutingChannelTarget { ChannelID = i };
            target.PropertyChanged += Target_PropertyChanged;
            Targets.Add(target);
        }
        BindingContext = this;
        updateRouting();
    }

    // each output's switch from the source input's mask
    private void updateRouting()
    {
        if (SourceList.Count == 0) return;
        // While this flag is set, Target_PropertyChanged ignores the bolChEnable changes this loop
        // makes, so loading a mask sends nothing to the device.
        isUpdate = true;
        ulong sendTO = DSPdata.arrDevice[moddata.DeviceID].InputData[SourceIndex].SendTO;
        foreach (RoutingChannelTarget target in Targets)
            target.bolChEnable = TConvert.GetUBit(sendTO, (byte)target.ChannelID);
        isUpdate = false;
    }

    private void Target_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A switch changed before the constructor finishes its own updateRouting call, or on a
        // device with no inputs, is not sent.
        if (isUpdate || e.PropertyName != nameof(RoutingChannelTarget.bolChEnable) || SourceList.Count == 0) return;
        var target = (RoutingChannelTarget)sender!;
        ulong sendTO = TConvert.SetUBit(DSPdata.arrDevice[moddata.DeviceID].InputData[SourceIndex].SendTO, (byte)target.ChannelID, target.bolChEnable);
        moddata.IOside = IOside.OUT;
        moddata.chindex = target.ChannelID;
        ManageDSP.OUTPUT_MATRIX(moddata, sendTO, (byte)SourceIndex, target.ChannelID, target.bolChEnable);
    }

    private async void Back_Clicked(object? sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("..");
    }
}

/*
 * Shows and edits whether one output channel, moddata.chindex, takes signal from input SourceL and
 * from input SourceR. It keeps a copy of each DSP input's SendTO bitmask, taken from DSPdata.
 * Setting isRoutingL or isRoutingR flips this channel's bit in that input's mask, sends the whole
 * mask through ManageDSP.OUTPUT_MATRIX, then reloads every mask. The isUpdate flag stops writes to
 * the device while the reload assigns the properties.
 */
using DSPcore.lib;
using System.ComponentModel;

namespace QuanoTix.Modules;

public partial class OutputRouting :
    ContentView
{
    private kStruct.tag_module_header moddata =
        new kStruct.tag_module_header(0);

    private byte SourceL = 0;
    private byte SourceR = 1;

    private bool _isRoutingL;
    private bool _isRoutingR;

    private int InputNum = 0;

    /// <summary>
    /// One SendTO bitmask per DSP input, where bit chindex marks that the input feeds this output.
    /// </summary>
    private ulong[] inputDSPsendTO = new ulong[0];

    // set by XAML
    public bool isRoutingL
    {
        get => _isRoutingL;
        set
        {
            _isRoutingL = value;
            if (isUpdate) return;
            if (inputDSPsendTO.Length == 0) return;

            // The value is only sent when it differs from the cached bit. For example, with the
            // bit clear and true assigned, !nowL becomes true, so the bit is set and sent.
            var nowL = TConvert.GetUBit(inputDSPsendTO[SourceL], (byte)moddata.chindex);
            if (nowL == _isRoutingL)
                return;
            inputDSPsendTO[SourceL] =
                TConvert.SetUBit(inputDSPsendTO[SourceL], (byte)moddata.chindex, !nowL);

            ManageDSP.OUTPUT_MATRIX(moddata, inputDSPsendTO[SourceL], SourceL, moddata.chindex, !nowL);
            updateRouting();
        }
    }

    // set by XAML
    public bool isRoutingR
    {
        get => _isRoutingR;
        set
        {
            _isRoutingR = value;
            if (isUpdate) return;
            if (inputDSPsendTO.Length <= SourceR) return;

            var nowR = TConvert.GetUBit(inputDSPsendTO[SourceR], (byte)moddata.chindex);
            if (nowR == _isRoutingR)
                return;
            inputDSPsendTO[SourceR] =
                TConvert.SetUBit(inputDSPsendTO[SourceR], (byte)moddata.chindex, !nowR);

            ManageDSP.OUTPUT_MATRIX(moddata, inputDSPsendTO[SourceR], SourceR, moddata.chindex, !nowR);
            updateRouting();
        }
    }

    /// <summary>
    /// Starts true, so properties assigned before the first reload finishes send nothing to the
    /// device.
    /// </summary>
    private bool isUpdate = true;

    public OutputRouting()
    {
        InitializeComponent();
    }


    public OutputRouting(kStruct.tag_module_header hdr) :
        this()
    {
        moddata = hdr;
        this.BindingContext = this;

        InputNum = DSPdata.arrDevice[moddata.DeviceID].ModelData.Input_DSP;
        inputDSPsendTO = new ulong[InputNum];
        updateRouting();
    }

    /// <summary>
    /// Moves the view to another header and sizes the mask cache to that device's input count.
    /// </summary>
    public void updateRouting(kStruct.tag_module_header hdr)
    {
        moddata = hdr;

        InputNum = DSPdata.arrDevice[moddata.DeviceID].ModelData.Input_DSP;
        inputDSPsendTO = new ulong[InputNum];
        updateRouting();
    }

    public void updateRouting()
    {
        isUpdate = true;

        for (int i = 0; i < InputNum; i++)
        {
            inputDSPsendTO[i] =
                DSPdata.arrDevice[moddata.DeviceID].InputData[i].SendTO;
        }
        // Both sources are read only when there are at least two inputs, since SourceR is index 1.
        if (InputNum > 1)
        {
            isRoutingL = TConvert.GetUBit(inputDSPsendTO[SourceL], (byte)moddata.chindex);
            isRoutingR = TConvert.GetUBit(inputDSPsendTO[SourceR], (byte)moddata.chindex);
            OnPropertyChanged(nameof(isRoutingL));
            OnPropertyChanged(nameof(isRoutingR));
        }

        isUpdate = false;
    }
}

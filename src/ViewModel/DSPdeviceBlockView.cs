/*
 * Builds the channel-block lists a device page binds to from the device that
 * DSPdata.MainModData.DeviceID selects, and keeps the blocks' names, levels and selection in step
 * with that device's data. GetDspDataBlock rebuilds both collections and then calls
 * DeviceDataBinding for the identity and names. UpdateVU and SetSelectBlock only touch blocks that
 * already exist, so GetDspDataBlock has to run first after the device changes. Port inputs share
 * InputCHobs with DSP inputs and are told apart by side, with their block ID offset by inputNum.
 * Channel undoes that offset to find the matching ChannelData.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using DSPcore.lib;
using QuanoTix.Models;

namespace QuanoTix.ViewModel
{
    // DevicePage: the selected device (DSPdata.MainModData.DeviceID) and its channel blocks
    public class DSPdeviceBlockView : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        // inputs: DSP inputs (ID 0..inputNum-1), then port inputs (ID inputNum..)
        public ObservableCollection<DSPchannelBlock> InputCHobs { get; } = [];
        public ObservableCollection<DSPchannelBlock> OutputCHobs { get; } = [];
        /// <summary>
        /// This is the count of DSP inputs when the blocks were last built. Channel and
        /// SetSelectBlock use it as the offset of port-input IDs, so it has to agree with the
        /// current collections.
        /// </summary>
        public int inputNum { get; private set; }
        public int PortInputNum { get; private set; }

        public string dName { get; private set; } = "";
        public string dIP { get; private set; } = "";
        public string dModelName { get; private set; } = "";
        public bool isInputDSP => InputCHobs.Count > 0;
        public bool isOutputDSP => OutputCHobs.Count > 0;
        public bool isRouting { get; private set; }

        private bool _isBusy;
        public bool isBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value)
                    return;
                _isBusy = value;
                OnPropertyChanged(nameof(isBusy));
            }
        }

        /// <summary>
        /// The device is looked up again on every access, so the blocks only match it while
        /// DeviceID still names the device they were built from.
        /// </summary>
        private DeviceData Device => DSPdata.arrDevice[DSPdata.MainModData.DeviceID];

        public void GetDspDataBlock()
        {
            DeviceData dev = Device;
            inputNum = dev.InputData.Length;
            PortInputNum = dev.PortInputData.Length;
            InputCHobs.Clear();
            OutputCHobs.Clear();
            for (int i = 0; i < inputNum; i++)
                InputCHobs.Add(new DSPchannelBlock { ID = i, side = IOside.IN, cIO = "IN" + (i + 1), cID = "IN" + (i + 1) });
            for (int i = 0; i < PortInputNum; i++)
                InputCHobs.Add(new DSPchannelBlock { ID = inputNum + i, side = IOside.PORT_IN, cIO = "P" + (i + 1), cID = "P" + (i + 1) });
            for (int i = 0; i < dev.OutputData.Length; i++)
                OutputCHobs.Add(new DSPchannelBlock { ID = i, side = IOside.OUT, cIO = "OUT" + (i + 1), cID = "OUT" + (i + 1) });
            isRouting = inputNum > 0 && dev.OutputData.Any(c => c.isRouting);
            DeviceDataBinding();
            OnPropertyChanged(nameof(isInputDSP));
            OnPropertyChanged(nameof(isOutputDSP));
            OnPropertyChanged(nameof(isRouting));
        }

        // device identity and channel names, after Response.NameRes changed
        public void DeviceDataBinding()
        {
            DeviceData dev = Device;
            dName = dev.devName;
            dIP = dev.devIPstring;
            dModelName = dev.ModelData.ModelName;
            foreach (DSPchannelBlock blk in InputCHobs.Concat(OutputCHobs))
                blk.cName = Channel(blk)?.Name ?? "";
            OnPropertyChanged(nameof(dName));
            OnPropertyChanged(nameof(dIP));
            OnPropertyChanged(nameof(dModelName));
        }

        // levels as the device reports them
        public void UpdateVU()
        {
            foreach (DSPchannelBlock blk in InputCHobs.Concat(OutputCHobs))
            {
                ChannelData? ch = Channel(blk);
                // A block whose index is past the end of its side's array keeps its previous meter
                // values.
                if (ch == null) continue;
                // For example, -20 dBFS gives 76 and 0 dBFS gives 96.
                blk.VUlevel = ch.Level + 96;    // dBFS onto the meter's 0..96 dB scale
                blk.VUlimiter = ch.LimitLevel;
            }
        }

        /// <summary>
        /// chindex counts within its side, so for PORT_IN it is shifted by inputNum before it is
        /// compared with block IDs. With 4 DSP inputs, chindex 1 selects ID 5. Every block is
        /// rewritten, and side plus ID is unique, so at most one block ends up selected.
        /// </summary>
        public void SetSelectBlock(int chindex, IOside side)
        {
            foreach (DSPchannelBlock blk in InputCHobs.Concat(OutputCHobs))
                blk.isSelect = blk.side == side && blk.ID == (side == IOside.PORT_IN ? inputNum + chindex : chindex);
        }

        /// <summary>
        /// Finds the block's side array through GetSide and removes the port-input offset from the
        /// ID. It gives null when that index is past the end of the array, and callers then skip
        /// the block or blank it.
        /// </summary>
        private ChannelData? Channel(DSPchannelBlock blk)
        {
            ChannelData[] data = Device.GetSide(blk.side);
            int index = blk.side == IOside.PORT_IN ? blk.ID - inputNum : blk.ID;
            return index < data.Length ? data[index] : null;
        }
    }
}

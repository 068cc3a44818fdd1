/*
 * Holds one PEQ module's master and per-band data and mirrors each band into an EQsectionBlock for
 * the view. GetEQdata has to come first. It takes the module header, builds the master data, sizes
 * EQsection by eqBandNum and fills the band picker. It then calls CreateSection, which builds each
 * band's data and its block together, so EQsection and EQ_sections stay aligned by index. The
 * UpdateData overloads copy values from the band data into the blocks after a change, SetSelect
 * and EQblock track the chosen band, and ResetEQ resets every band before sending the module with
 * ManageDSP.SET_CHANNEL.
 */
using System.Collections.ObjectModel;
using DSPcore.lib;
using DSPcore.lib.ViewModels;
using QuanoTix.Models;

namespace QuanoTix.ViewModel
{
    // PEQ module: the channel's PEQ bands (as GEQview does for the GEQ)
    public class PEQview : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        /// <summary>
        /// This is the header of the module being shown. GetEQdata replaces it, and it is handed to
        /// each band's data and to SET_CHANNEL.
        /// </summary>
        private kStruct.tag_module_header moddata = new(0);
        public PEQ_Master_DATA EQmaster = new();
        /// <summary>
        /// GetEQdata sizes this array to eqBandNum and CreateSection fills it. Its index is the
        /// band number, the same as in EQ_sections.
        /// </summary>
        public PEQ_Section_DATA[] EQsection = new PEQ_Section_DATA[0];

        public ObservableCollection<EQsectionBlock> EQ_sections { get; } = [];

        private List<PickerList_cls> BandPickerVal = [];
        public List<PickerList_cls> BandPickerItem => BandPickerVal;
        /// <summary>
        /// eqListNum is the band count at the last CreateSection, and EQblock uses it to bound the
        /// selection.
        /// </summary>
        private int eqListNum = 0;
        private int eqListSelect = 0;
        /// <summary>
        /// EQblock returns this block when the selection is out of range, so the view always has a
        /// block to bind.
        /// </summary>
        private EQsectionBlock EQblank = new();

        /// <summary>
        /// The getter reads "on" when the master's ToggleBypass is set. Setting the value "flip"
        /// calls FlipMasterBypass and notifies the view, and any other value is ignored.
        /// </summary>
        public string MasterEQstate
        {
            get
            {
                if (EQmaster.ToggleBypass)
                {
                    return "on";
                }
                return "off";
            }
            set
            {
                if (value == "flip")
                {
                    EQmaster.FlipMasterBypass(true);
                    OnPropertyChanged("MasterEQstate");
                }
            }
        }

        public void UpdateLink()
        {
            EQmaster.UpdateLink();
            for (int iter = 0; iter < EQmaster.eqBandNum; iter++)
            {
                EQsection[iter].UpdateLink();
            }
        }

        // NONE: every value of every band; Gain / Freq / LPeq / EQtype: that value of every band
        public void UpdateData(kStruct.EQ_CMD typ)
        {
            // The master state and the selection are notified first, and then each band is
            // refreshed with the same command.
            OnPropertyChanged("MasterEQstate");
            OnPropertyChanged("SelectionBand");
            for (int iter = 0; iter < EQmaster.eqBandNum; iter++)
            {
                UpdateData(iter, typ);
            }
        }

        // one band: its texts, and its sliders unless updateSlider is false
        public void UpdateData(int band, kStruct.EQ_CMD typ, bool updateSlider = true)
        {
            if (typ == kStruct.EQ_CMD.NONE || typ == kStruct.EQ_CMD.Gain)
            {
                if (updateSlider) EQ_sections[band].Gidx = EQsection[band].gain_idx;
                EQ_sections[band].GainStr = EQsection[band].gain_str;
            }
            if (typ == kStruct.EQ_CMD.NONE || typ == kStruct.EQ_CMD.Freq)
            {
                if (updateSlider) EQ_sections[band].Fidx = EQsection[band].freq_idx;
                EQ_sections[band].FreqStr = EQsection[band].freq_str;
            }
            if (typ == kStruct.EQ_CMD.NONE || typ == kStruct.EQ_CMD.LPeq)
            {
                if (updateSlider) EQ_sections[band].Qidx = EQsection[band].q_idx;
                EQ_sections[band].Qstr = EQsection[band].q_str;
            }
            if (typ == kStruct.EQ_CMD.NONE || typ == kStruct.EQ_CMD.EQtype)
            {
                EQ_sections[band].Tidx = EQsection[band].type_idx;
            }
        }

        /// <summary>
        /// Each band's data is created from moddata and its block from that data, so both arrays
        /// hold the same band at the same index. EQsection must already have eqBandNum slots.
        /// </summary>
        private void CreateSection()
        {
            EQ_sections.Clear();
            eqListNum = EQmaster.eqBandNum;
            for (int iter = 0; iter < EQmaster.eqBandNum; iter++)
            {
                EQsection[iter] = new PEQ_Section_DATA(moddata, iter);
                EQ_sections.Add(new EQsectionBlock { ID = iter, GainStr = EQsection[iter].gain_str, Qstr = EQsection[iter].q_str, FreqStr = EQsection[iter].freq_str, Gidx = EQsection[iter].gain_idx, Qidx = EQsection[iter].q_idx, Fidx = EQsection[iter].freq_idx, Tidx = EQsection[iter].type_idx });
            }
        }

        public int SelectionBand
        {
            get { return eqListSelect; }
            // This only stores the index; it neither notifies nor marks blocks, which SetSelect
            // does.
            set { eqListSelect = value; }
        }

        public EQsectionBlock EQblock
        {
            get
            {
                // Any index outside 0..eqListNum-1, including a negative one, gives EQblank. With
                // 8 bands, index 7 gives the last block and 8 gives EQblank.
                if (eqListNum == 0) { return EQblank; }
                if (eqListSelect < 0) { return EQblank; }
                if (eqListSelect >= eqListNum) { return EQblank; }
                return EQ_sections[eqListSelect];
            }
        }

        public void GetEQdata(kStruct.tag_module_header hdr)
        {
            moddata = hdr;
            //reset
            EQmaster = new PEQ_Master_DATA(moddata);
            // The new array's slots stay null until CreateSection fills them.
            EQsection = new PEQ_Section_DATA[EQmaster.eqBandNum];
            BandPickerVal.Clear();
            // Picker IDs are 0-based band indexes while the names count from 1, so ID 0 is named
            // "Band 1".
            for (byte iter = 0; iter < EQmaster.eqBandNum; iter++)
            {
                BandPickerVal.Add(new PickerList_cls { ID = iter, Name = "Band " + (iter + 1) });
            }
            CreateSection();
        }

        public void SetSelect(int band)
        {
            // A band outside the range leaves every block unselected, and EQblock then returns
            // EQblank.
            eqListSelect = band;
            for (int iter = 0; iter < EQmaster.eqBandNum; iter++)
            {
                EQ_sections[iter].isSelected = iter == band;
            }
            OnPropertyChanged("EQblock");
            OnPropertyChanged("SelectionBand");
        }

        public void ResetEQ()
        {
            for (int iter = 0; iter < EQmaster.eqBandNum; iter++)
            {
                // This resets only the band data; the blocks are not refreshed here, and
                // UpdateData with NONE copies the reset values into them. One SET_CHANNEL after
                // the loop sends the module.
                EQsection[iter].RESET_EQ(kStruct.EQ_CMD.Gain, false);
                EQsection[iter].RESET_EQ(kStruct.EQ_CMD.Freq, false);
                EQsection[iter].RESET_EQ(kStruct.EQ_CMD.LPeq, false);
                EQsection[iter].RESET_EQ(kStruct.EQ_CMD.EQtype, false);
            }
            ManageDSP.SET_CHANNEL(moddata);
        }
    }
}

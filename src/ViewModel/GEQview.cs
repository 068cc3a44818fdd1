/*
 * Holds the view state for a graphic EQ module. GetEQdata takes a module header, builds the master
 * data and one section data object per band, fills the band picker and mirrors each section into
 * an observable list of EQsectionBlock items. The UpdateData overloads then copy gain, frequency,
 * Q and type fields from the section data into those blocks, for every band or for one band. The
 * selected band lives in eqListSelect: SetSelect marks the matching block and EQblock returns it.
 * GetEQdata has to run before the other methods that index EQsection, because the array starts
 * empty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace QuanoTix.ViewModel
{
    public class GEQview : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        /// <summary>
        /// Header given to GetEQdata. It seeds the master and section data and is passed to
        /// SEND_GEQ_ALL in ResetEQ.
        /// </summary>
        private DSPcore.lib.kStruct.tag_module_header moddata = new(0);
        public DSPcore.lib.ViewModels.GEQ_Master_DATA EQmaster = new();
        /// <summary>
        /// GetEQdata sizes this array to GEQbandNum, and the loops below index it up to that count.
        /// </summary>
        public DSPcore.lib.ViewModels.GEQ_Section_DATA[] EQsection = new DSPcore.lib.ViewModels.GEQ_Section_DATA[0];

        /// <summary>
        /// One block per band; the list index, the block ID and the band number are the same value.
        /// </summary>
        public ObservableCollection<QuanoTix.Models.EQsectionBlock> EQ_sections { get; } = [];

        private List<DSPcore.lib.ViewModels.PickerList_cls> BandPickerVal = [];
        public List<DSPcore.lib.ViewModels.PickerList_cls> BandPickerItem => BandPickerVal;
        /// <summary>
        /// Band count recorded by CreateSection, used only by EQblock for its bounds check.
        /// </summary>
        private int eqListNum = 0;
        private int eqListSelect = 0;
        /// <summary>
        /// Returned by EQblock when there is no valid selection, so bindings always get an object.
        /// </summary>
        private QuanoTix.Models.EQsectionBlock EQblank = new();

        /// <summary>
        /// The getter maps ToggleBypass to "on" or "off". The setter acts only on "flip", which
        /// toggles bypass and raises the change so the getter is read again; writing "on" or "off"
        /// does nothing.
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

        /// <summary>
        /// Forwards UpdateLink to the master and then to each band's section data.
        /// </summary>
        public void UpdateLink()
        {
            EQmaster.UpdateLink();
            for (int iter = 0; iter < EQmaster.GEQbandNum; iter++)
            {
                EQsection[iter].UpdateLink();
            }
        }

        /// <summary>
        /// Always raises MasterEQstate and SelectionBand first, then copies the fields chosen by
        /// typ into every block. Here the frequency and Q cases copy only the strings, not the
        /// indices. Any other typ copies nothing.
        /// </summary>
        public void UpdateData(DSPcore.lib.kStruct.EQ_CMD typ)
        {
            OnPropertyChanged("MasterEQstate");
            OnPropertyChanged("SelectionBand");
            if (typ == DSPcore.lib.kStruct.EQ_CMD.LOAD_ALL_BAND)
            {
                for (int iter = 0; iter < EQmaster.GEQbandNum; iter++)
                {
                    EQ_sections[iter].Gidx = EQsection[iter].gain_idx;
                    EQ_sections[iter].GainStr = EQsection[iter].gain_str;
                    EQ_sections[iter].Fidx = EQsection[iter].freq_idx;
                    EQ_sections[iter].FreqStr = EQsection[iter].freq_str;
                    EQ_sections[iter].Qidx = EQsection[iter].q_idx;
                    EQ_sections[iter].Qstr = EQsection[iter].q_str;
                    EQ_sections[iter].Tidx = EQsection[iter].type_idx;
                }
            }
            else if (typ == DSPcore.lib.kStruct.EQ_CMD.LOAD_FREQ_ALL_BAND)
            {
                for (int iter = 0; iter < EQmaster.GEQbandNum; iter++)
                {
                    EQ_sections[iter].FreqStr = EQsection[iter].freq_str;
                }
            }
            else if (typ == DSPcore.lib.kStruct.EQ_CMD.LOAD_QFUNC_ALL_BAND)
            {
                for (int iter = 0; iter < EQmaster.GEQbandNum; iter++)
                {
                    EQ_sections[iter].Qstr = EQsection[iter].q_str;
                }
            }
            else if (typ == DSPcore.lib.kStruct.EQ_CMD.LOAD_GAIN_ALL_BAND)
            {
                for (int iter = 0; iter < EQmaster.GEQbandNum; iter++)
                {
                    EQ_sections[iter].Gidx = EQsection[iter].gain_idx;
                    EQ_sections[iter].GainStr = EQsection[iter].gain_str;
                }
            }
            else if (typ == DSPcore.lib.kStruct.EQ_CMD.LOAD_FTYPE_ALL_BAND)
            {
                for (int iter = 0; iter < EQmaster.GEQbandNum; iter++)
                {
                    EQ_sections[iter].Tidx = EQsection[iter].type_idx;
                }
            }
        }

        /// <summary>
        /// Single-band form with no notifications. Unlike the all-band form, its frequency and Q
        /// cases also copy the indices. band must be a valid index into both collections.
        /// </summary>
        public void UpdateData(int band, DSPcore.lib.kStruct.EQ_CMD typ)
        {
            if (typ == DSPcore.lib.kStruct.EQ_CMD.LOAD_ALL_BAND)
            {
                EQ_sections[band].Gidx = EQsection[band].gain_idx;
                EQ_sections[band].GainStr = EQsection[band].gain_str;
                EQ_sections[band].Qidx = EQsection[band].q_idx;
                EQ_sections[band].Qstr = EQsection[band].q_str;
                EQ_sections[band].Fidx = EQsection[band].freq_idx;
                EQ_sections[band].FreqStr = EQsection[band].freq_str;
                EQ_sections[band].Tidx = EQsection[band].type_idx;
            }
            else if (typ == DSPcore.lib.kStruct.EQ_CMD.LOAD_FREQ_ALL_BAND)
            {
                EQ_sections[band].Fidx = EQsection[band].freq_idx;
                EQ_sections[band].FreqStr = EQsection[band].freq_str;
            }
            else if (typ == DSPcore.lib.kStruct.EQ_CMD.LOAD_QFUNC_ALL_BAND)
            {
                EQ_sections[band].Qidx = EQsection[band].q_idx;
                EQ_sections[band].Qstr = EQsection[band].q_str;
            }
            else if (typ == DSPcore.lib.kStruct.EQ_CMD.LOAD_GAIN_ALL_BAND)
            {
                EQ_sections[band].Gidx = EQsection[band].gain_idx;
                EQ_sections[band].GainStr = EQsection[band].gain_str;
            }
            else if (typ == DSPcore.lib.kStruct.EQ_CMD.LOAD_FTYPE_ALL_BAND)
            {
                EQ_sections[band].Tidx = EQsection[band].type_idx;
            }
        }

        /// <summary>
        /// fromSlider is not read. This form copies the strings and the type index but never the
        /// gain, frequency or Q indices, so those index properties keep their current values.
        /// </summary>
        public void UpdateData(int band, DSPcore.lib.kStruct.EQ_CMD typ, bool fromSlider)
        {
            if (typ == DSPcore.lib.kStruct.EQ_CMD.LOAD_ALL_BAND)
            {
                EQ_sections[band].GainStr = EQsection[band].gain_str;
                EQ_sections[band].Qstr = EQsection[band].q_str;
                EQ_sections[band].FreqStr = EQsection[band].freq_str;
                EQ_sections[band].Tidx = EQsection[band].type_idx;
            }
            else if (typ == DSPcore.lib.kStruct.EQ_CMD.LOAD_FREQ_ALL_BAND)
            {
                EQ_sections[band].FreqStr = EQsection[band].freq_str;
            }
            else if (typ == DSPcore.lib.kStruct.EQ_CMD.LOAD_QFUNC_ALL_BAND)
            {
                EQ_sections[band].Qstr = EQsection[band].q_str;
            }
            else if (typ == DSPcore.lib.kStruct.EQ_CMD.LOAD_GAIN_ALL_BAND)
            {
                EQ_sections[band].GainStr = EQsection[band].gain_str;
            }
            else if (typ == DSPcore.lib.kStruct.EQ_CMD.LOAD_FTYPE_ALL_BAND)
            {
                EQ_sections[band].Tidx = EQsection[band].type_idx;
            }
        }

        /// <summary>
        /// Expects EQsection to be sized already, which GetEQdata does first. It rebuilds every
        /// section from moddata and its band index, then seeds a new block from it, so earlier
        /// blocks and their selection flags are dropped.
        /// </summary>
        private void CreateSection()
        {
            EQ_sections.Clear();
            eqListNum = EQmaster.GEQbandNum;
            for (int iter = 0; iter < EQmaster.GEQbandNum; iter++)
            {
                EQsection[iter] = new DSPcore.lib.ViewModels.GEQ_Section_DATA(moddata, iter);
                EQ_sections.Add(new QuanoTix.Models.EQsectionBlock { ID = iter, GainStr = EQsection[iter].gain_str, Qstr = EQsection[iter].q_str, FreqStr = EQsection[iter].freq_str, Gidx = EQsection[iter].gain_idx, Qidx = EQsection[iter].q_idx, Fidx = EQsection[iter].freq_idx, Tidx = EQsection[iter].type_idx });
            }
        }

        /// <summary>
        /// The setter only stores the value. It raises no change and does not touch isSelected;
        /// SetSelect does both.
        /// </summary>
        public int SelectionBand
        {
            get { return eqListSelect; }
            set { eqListSelect = value; }
        }

        /// <summary>
        /// Bounds-checks the selection against eqListNum. For example, with 31 bands a selection of
        /// 31 or -1 yields EQblank. The setter is empty, so values written through a binding are
        /// discarded.
        /// </summary>
        public QuanoTix.Models.EQsectionBlock EQblock
        {
            get
            {
                if (eqListNum == 0) { return EQblank; }
                if (eqListSelect < 0) { return EQblank; }
                if (eqListSelect >= eqListNum) { return EQblank; }
                return EQ_sections[eqListSelect];
            }
            set
            {
            }
        }
        /// <summary>
        /// Order matters: the new master supplies GEQbandNum, which sizes EQsection and the picker
        /// before CreateSection fills them.
        /// </summary>
        public void GetEQdata(DSPcore.lib.kStruct.tag_module_header hdr)
        {
            moddata = hdr;
            //reset
            EQmaster = new DSPcore.lib.ViewModels.GEQ_Master_DATA(moddata);
            EQsection = new DSPcore.lib.ViewModels.GEQ_Section_DATA[EQmaster.GEQbandNum];
            BandPickerVal.Clear();
            for (byte iter = 0; iter < EQmaster.GEQbandNum; iter++)
            {
                // Picker IDs are zero-based and names one-based, so iter 0 becomes "Band 1".
                BandPickerVal.Add(new DSPcore.lib.ViewModels.PickerList_cls { ID = iter, Name = "Band " + (iter + 1) });
            }
            CreateSection();
        }

        /// <summary>
        /// Stores band even when it is out of range; then no block is selected and EQblock returns
        /// EQblank.
        /// </summary>
        public void SetSelect(int band)
        {
            eqListSelect = band;
            for (int iter = 0; iter < EQmaster.GEQbandNum; iter++)
            {
                if (iter == band)
                {
                    // Writes isSelected only when it actually changes.
                    if (EQ_sections[iter].isSelected == false) { EQ_sections[iter].isSelected = true; }                  
                }
                else
                {
                    if (EQ_sections[iter].isSelected == true) { EQ_sections[iter].isSelected = false; }                    
                }
            }
            // Raising EQblock makes bindings fetch the newly selected block.
            OnPropertyChanged("EQblock");
            OnPropertyChanged("SelectionBand");
        }
        /// <summary>
        /// Resets gain, frequency, Q and type for each band in turn and copies each result into the
        /// block right after its reset. Only gain also copies its index; the others copy strings or
        /// the type index.
        /// </summary>
        public void ResetEQ()
        {
            for (int iter = 0; iter < EQmaster.GEQbandNum; iter++)
            {
                EQsection[iter].RESET_EQ(DSPcore.lib.kStruct.EQ_CMD.LOAD_GAIN_ALL_BAND, false);
                EQ_sections[iter].Gidx = EQsection[iter].gain_idx;
                EQ_sections[iter].GainStr = EQsection[iter].gain_str;
                EQsection[iter].RESET_EQ(DSPcore.lib.kStruct.EQ_CMD.LOAD_FREQ_ALL_BAND, false);
                EQ_sections[iter].FreqStr = EQsection[iter].freq_str;
                EQsection[iter].RESET_EQ(DSPcore.lib.kStruct.EQ_CMD.LOAD_QFUNC_ALL_BAND, false);
                EQ_sections[iter].Qstr = EQsection[iter].q_str;    
                EQsection[iter].RESET_EQ(DSPcore.lib.kStruct.EQ_CMD.LOAD_FTYPE_ALL_BAND, false);
                EQ_sections[iter].Tidx = EQsection[iter].type_idx;
            }
            // After the loop, sends the whole EQ for this module in one call.
            DSPcore.lib.ManageDSP.SEND_GEQ_ALL(moddata);
        }
    }
}

/*
 * Holds the bindable objects the pages show: network devices, DSP cards with voltage, status and
 * ping text, routing channel switches, DSP channel tiles with selection colours and VU meter
 * levels, and EQ band rows. Most classes implement INotifyPropertyChanged through a shared
 * OnPropertyChanged helper. Only properties with explicit setters raise it, and several of them
 * skip the event when the value is unchanged. Derived text and colour properties are computed on
 * each read, and some setters also raise the names of the properties derived from them. The
 * channel tile smooths incoming meter values per instance, so it keeps state between calls.
 */
using QuanoTix.Modules.VU;
using DSPcore.lib;
using System.ComponentModel;

namespace QuanoTix.Models
{
    // --- ViewModels / Data Models ---
    public class NetworkDevice : INotifyPropertyChanged // set as global interface
    {
        // check Interface
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name and does nothing when no listener is attached.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// These are plain auto-properties that never call OnPropertyChanged, so assigning them
        /// raises no change event.
        /// </summary>
        public int ID { get; set; } // IP suffix

        public string Name { get; set; } = "";
        public string IP { get; set; } = "";
        public string MAC { get; set; } = "";
        public string NetworkType { get; set; } = "";
    }
    // ViewModel for each card on the Scanner page
    public class DSPblock : INotifyPropertyChanged // set as global interface
    {
        // check Interface
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public int ID { get; set; }
        /// <summary>
        /// Computed from ID on every read, e.g. ID 7 reads "7"; assigning ID raises no event for
        /// it.
        /// </summary>
        public string bID { get { return ID.ToString(); } }
        /// <summary>
        /// Online and bShowVolt are plain auto-properties and raise no change event when assigned.
        /// </summary>
        public bool Online { get; set; } // set check Online/Offline
        public bool bShowVolt { get; set; } // flag for set Voltage
                                            // DSP status 
        public string bVolt
        { // add Voltage data 
            get { return _bVolt; }
            set
            {
                // Equal strings return early, so repeating the same voltage text raises no event;
                // bStatus and bPing below follow the same pattern.
                if (_bVolt == value)
                    return;
                _bVolt = value;
                OnPropertyChanged(nameof(bVolt));
            }
        }
        public string bStatus
        { // flag for check status
            get { return _bStatus; }
            set
            {
                if (_bStatus == value)
                    return;
                _bStatus = value;
                OnPropertyChanged(nameof(bStatus));
            }
        }
        public string bPing
        { // latency when Ping DSP IP
            get { return _bPing; }
            set
            {
                if (_bPing == value)
                    return;
                _bPing = value;
                OnPropertyChanged(nameof(bPing));
            }
        }
        // preset updated name
        public int tmpRESname
        {
            get { return _tmpRESname; }
            set
            {
                if (_tmpRESname == value)
                    return;
                _tmpRESname = value;
                // A change here raises PropertyChanged for Name, not for tmpRESname, so views
                // bound to Name re-read it; an equal value raises nothing.
                OnPropertyChanged(nameof(Name));
            }
        }
        // static param data
        public string Name { get; set; } = ""; // DSP device name
        public string IP { get; set; } = "";
        public string MAC { get; set; } = ""; // MAC
        public string ModelName { get; set; } = "";
        /// <summary>
        /// Backing fields start as empty strings, so the text properties read "" until they are
        /// first set.
        /// </summary>
        private string _bVolt = ""; // flag for Voltage
        private string _bStatus = ""; // flag for status
        private int _tmpRESname; // restore name for Edit popup
        /// <summary>
        /// Public backing field of bPing; writing it directly bypasses the setter and raises no
        /// event.
        /// </summary>
        public string _bPing = "";
    }

    public class RoutingChannelTarget : INotifyPropertyChanged // INPC
    {
        // check Interface
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Starts at -1, for which ChannelName reads "0"; ChannelName adds one for display, so
        /// channel 0 shows as "1".
        /// </summary>
        public int ChannelID { get; set; } = -1;
        public string ChannelName { get { return (ChannelID + 1).ToString(); } }
        /* Channel Switch */
        private bool ChEnable { get; set; }

        /// <summary>
        /// bolChEnable and strChEnable are two views of the one ChEnable flag, so each setter
        /// raises both names to keep bindings to either view in step.
        /// </summary>
        public bool bolChEnable
        {
            get { return ChEnable; }
            set
            {
                if (ChEnable == value)
                    return;

                ChEnable = value;
                OnPropertyChanged(nameof(bolChEnable));
                OnPropertyChanged(nameof(strChEnable));
            }
        }
        public string strChEnable
        {
            get { return ChEnable == false ? "off" : "on"; }
            // Only the exact text "on" enables the channel; any other value, including "On" or
            // null, disables it. Unlike bolChEnable, this setter raises both events even when the
            // state does not change.
            set
            {
                if (value == "on")
                {
                    ChEnable = true;
                }
                else
                {
                    ChEnable = false;
                }
                OnPropertyChanged(nameof(strChEnable));
                OnPropertyChanged(nameof(bolChEnable));
            }
        }


    }
    public class DSPchannelBlock : INotifyPropertyChanged // set as global interface
    {
        // check Interface
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public int ID { get; set; } // slot channel index
        public string cIO { get; set; } = ""; // channel input or output
        public string cID { get; set; } = ""; // static channel ID
        public string cName { get; set; } = ""; // update name
        /// <summary>
        /// Selection drives both colour properties, so a change raises txtColor and bckColor as
        /// well; setting the same value raises nothing.
        /// </summary>
        public bool isSelect // selective channel
        {
            get { return _isSelect; }
            set
            {
                if (_isSelect == value)
                    return;
                _isSelect = value;
                OnPropertyChanged(nameof(isSelect));
                OnPropertyChanged(nameof(txtColor));
                OnPropertyChanged(nameof(bckColor));
            }
        }
        private bool _isSelect;

        /// <summary>
        /// Changing side raises no event, so bckColor shows the new side only after isSelect
        /// changes or bckColor is assigned.
        /// </summary>
        public IOside side { get; set; } // IO side

        /// <summary>
        /// Returns a colour name string chosen from isSelect each time it is read.
        /// </summary>
        public string txtColor
        {
            get
            {
                if (isSelect == true)
                {
                    return "White";
                }
                else
                {
                    return "Gray100";
                }
            }
            // The assigned value is discarded; assigning anything only raises the event so that
            // bindings re-read the getter.
            set { OnPropertyChanged(nameof(txtColor)); }
        }
        public string bckColor
        {
            get
            {
                if (isSelect == true)
                {
                    return "CL5ButtonOrange";
                }
                else
                {
                    // Unselected tiles take their colour from side: INPUT and NONE each have their
                    // own name, and every other side value falls through to the output colour.
                    if (side == IOside.INPUT)
                    {
                        return "BlockDSPinput";
                    }
                    else if (side == IOside.NONE)
                    {
                        return "CL5TabBackground";
                    }
                    else
                    {
                        return "BlockDSPoutput";
                    }
                }
            }
            set { OnPropertyChanged(nameof(bckColor)); }
        }

        /// <summary>
        /// These hold the smoothed values, not the raw input, because the VUlevel and VUlimiter
        /// setters store what the smoothing functions return.
        /// </summary>
        private double _cVUlevel; // float type data
        private double _cVUlimiter; // float type data
        /// <summary>
        /// Per-instance meter state carried between calls; both start at 0, so the first positive
        /// input shows at once.
        /// </summary>
        private double _currentDisplayValue; // apply smooth for cVUlevel
        private double _currentDisplayLimitValue; // apply smooth for cVUlimiter
        /// <summary>
        /// Fraction of the gap between display and input that is closed on each falling update.
        /// </summary>
        private const double SmoothFactor = 0.3;

        /// <summary>
        /// Reading VUlevel returns the smoothed display value rather than the last raw input; every
        /// assignment raises the event, even when the value is unchanged.
        /// </summary>
        public double VUlevel
        {
            get { return _cVUlevel; }
            set
            {
                _cVUlevel = UpdateVisuals(value);
                OnPropertyChanged(nameof(VUlevel));
            }
        }
        public double VUlimiter
        {
            get { return _cVUlimiter; }
            set
            {
                _cVUlimiter = UpdateLimitVisuals(value);
                OnPropertyChanged(nameof(VUlimiter));
            }
        }
        private int tmpVUval; // temporary set VU value
        /// <summary>
        /// Integer peak follower: an equal or higher input is taken at once and truncated (12.7
        /// gives 12), while any lower input cuts the held value by 3 per call whatever the input
        /// is, clamped at 0.
        /// </summary>
        private int fastVisual(double rawData)
        {
            if (rawData >= tmpVUval)
            {
                tmpVUval = (int)rawData;
            }
            else
            {
                // fast decrease adjust
                tmpVUval -= 3;
            }
            if (tmpVUval < 0)
            {
                tmpVUval = 0;
            }
            return tmpVUval;
        }
        // VU section Rise & Drop adjust
        // Rise Speed Adjust | VU
        public double UpdateVisuals(double rawAudioValue)
        {
            // Rise time adjust            
            if (rawAudioValue >= _currentDisplayValue)
            {
                // fast visual
                _currentDisplayValue = rawAudioValue;
            }
            // Drop time Decay
            else
            {
                // Slow Decay visual (Y = Yn-1 + (Xn - Yn-1) * alpha)
                _currentDisplayValue -= (_currentDisplayValue - rawAudioValue) * SmoothFactor;

                // reset 0
                if (_currentDisplayValue < 0.1)
                {
                    // Snaps to zero below 0.1 so the bar does not creep toward zero indefinitely;
                    // with input 0, a display of 10 falls to 7, 4.9, 3.43 and so on, reaching 0 on
                    // the thirteenth call.
                    _currentDisplayValue = 0;
                }
            }
            // A rise is shown at once, while a fall closes 30% of the gap per call: display 10
            // with input 4 gives 10 - 6 * 0.3 = 8.2, then 6.94 if the input stays at 4.
            return _currentDisplayValue;
        }
        // VU section Rise & Drop adjust
        // Rise Speed Adjust | Limiter
        public double UpdateLimitVisuals(double rawAudioValue)
        {
            // Rise time adjust            
            if (rawAudioValue >= _currentDisplayLimitValue)
            {
                // fast visual
                _currentDisplayLimitValue = rawAudioValue;
            }
            // Drop time Decay
            else
            {
                // Slow Decay visual (Y = Yn-1 + (Xn - Yn-1) * alpha)
                _currentDisplayLimitValue -= (_currentDisplayLimitValue - rawAudioValue) * SmoothFactor;

                // reset 0
                if (_currentDisplayLimitValue < 0.1)
                {
                    _currentDisplayLimitValue = 0;
                }
            }
            // Same rise and decay rule as UpdateVisuals, but on its own state field, so the
            // limiter and level meters never affect each other.
            return _currentDisplayLimitValue;
        }
        // Graphic Fixed Draw Object [VU]
        public HighPerfVuDrawable MyDrawable { get; } = new HighPerfVuDrawable();
    }
    /// <summary>
    /// New section Class
    /// 
    /// </summary>
    public class EQsectionBlock : INotifyPropertyChanged
    {
        /// <summary>
        /// _id starts at -1, so BandName reads "Band 0" until ID is assigned.
        /// </summary>
        private int _id = -1;
        private string _gainStr = "";
        private string _qStr = "";
        private string _freqStr = "";
        // check Interface
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the event on every assignment, even when unchanged, but not for BandName, which
        /// is only recomputed when read.
        /// </summary>
        public int ID 
        { 
            get
            {
                return _id; 
            }
            set
            {
                _id = value;
                OnPropertyChanged(nameof(ID));
            }
        }  // This is the data variable
        /// <summary>
        /// Display label one above the index, so ID 0 reads "Band 1".
        /// </summary>
        public string BandName
        {
            get
            {
                return $"Band {_id + 1}";
            }
        }
        /// <summary>
        /// The three text setters raise their event on every assignment, whereas the index and
        /// selection properties below skip equal values.
        /// </summary>
        public string GainStr
        {
            get
            {
                return _gainStr;
            }
            set
            {
                _gainStr = value;
                OnPropertyChanged(nameof(GainStr));
            }
        }
        public string Qstr
        {
            get
            {
                return _qStr;
            }
            set
            {
                _qStr = value;
                OnPropertyChanged(nameof(Qstr));
            }
        }
        public string FreqStr
        {
            get
            {
                return _freqStr;
            }
            set
            {
                _freqStr = value;
                OnPropertyChanged(nameof(FreqStr));
            }
        }
        // each Index
        public int Gidx
        {
            get
            {
                return _gidx;
            }
            set
            {
                if (_gidx == value)
                    return;

                _gidx = value;
                OnPropertyChanged(nameof(Gidx));
            }
        }
        public int Qidx
        {
            get
            {
                return _qidx;
            }
            set
            {
                if (_qidx == value)
                    return;

                _qidx = value;
                OnPropertyChanged(nameof(Qidx));
            }
        }
        public int Fidx
        {
            get
            {
                return _fidx;
            }
            set
            {
                if (_fidx == value)
                    return;

                _fidx = value;
                OnPropertyChanged(nameof(Fidx));
            }
        }
        public int Tidx
        {
            get
            {
                return _tidx;
            }
            set
            {
                if (_tidx == value)
                    return;

                _tidx = value;
                OnPropertyChanged(nameof(Tidx));
            }
        }
        // Flag isSelect
        public bool isSelected
        {
            get
            {
                return _isSelect;
            }
            set
            {
                if (_isSelect == value)
                    return;
                
                _isSelect = value;
                OnPropertyChanged(nameof(isSelected));
            }
        }
        // member
        private int _gidx;
        /// <summary>
        /// The index fields start at 0 and _isSelect at false, so a new row is unselected with
        /// every index at 0.
        /// </summary>
        private int _qidx;
        private int _fidx;
        private int _tidx;
        private bool _isSelect;
    }
}

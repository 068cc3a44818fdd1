/*
 * Backs a device's settings page. Identity, model flags, brightness and Wi-Fi state are read live
 * from DSPdata.arrDevice through d. The device name, passwords and picker indexes are copied once
 * in the constructor and afterwards change only here. Only PanelBright and bWifiEnable send
 * anything, through ManageDSP, and only while the page is loaded and the value actually differs.
 * UpdateWifiAPList rebuilds the access-point picker and can be called again to refresh it.
 * UnloadDevice stops any further sends.
 */
using System.ComponentModel;
using static DSPcore.lib.kStruct;

namespace DSPcore.lib.ViewModels
{
    /// <summary>
    /// The settings page of a device: identity, presets, D-stack sub-model and battery, panel brightness and Wi-Fi.
    /// Picker indexes are 0-based (sub-model and battery type are 1-based on the device, battery strings start at 3).
    /// </summary>
    public class Device_DATA : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public static readonly string[] BatteryTypes = { "Li-ion", "LiFePO4", "Lead-acid" };
        public const int BatteryStringMin = 3, BatteryStringMax = 8;

        private readonly int deviceID;
        /// <summary>
        /// Starts true, so setters send from construction on; UnloadDevice clears it for good.
        /// </summary>
        private bool loaded = true;
        /// <summary>
        /// Looked up on every access, so getters always show the device's current state rather than
        /// a snapshot.
        /// </summary>
        private DeviceData d => DSPdata.arrDevice[deviceID];

        public Device_DATA(tag_module_header hdr)
        {
            deviceID = hdr.DeviceID;
            DeviceName = d.devName;
            List<PresetName> presets = DSPdata.arrDetail[deviceID].Preset_name;
            // Entry 0 of Preset_name is left out, so IDs start at 1; a space goes after the first
            // two characters, or at the end of a shorter name.
            PresetList = presets.Skip(1).Select((p, i) => new PickerList_cls { ID = i + 1, Name = p.Name_String.Insert(Math.Min(2, p.Name_String.Length), " ") }).ToList();
            DstackModelList = DstackModel.Names.Select((n, i) => new PickerList_cls { ID = i + 1, Name = n }).ToList();
            DstackBatteryList = BatteryTypes.Select((n, i) => new PickerList_cls { ID = i + 1, Name = n }).ToList();
            // Range(3, 6) yields 3..8, so the picker has six items whose ID is the string count
            // itself.
            DstackBatteryString = Enumerable.Range(BatteryStringMin, BatteryStringMax - BatteryStringMin + 1)
                .Select(n => new PickerList_cls { ID = n, Name = n + " strings" }).ToList();
            // Converts the device's 1-based values to picker indexes; for example BatteryString 5
            // becomes index 2 (5 − 3).
            bDstackSubModel = d.DeviceDetail.SubModel - 1;
            bBatteryType = d.BatteryType - 1;
            bBatteryString = d.BatteryString - BatteryStringMin;
            // Copies only: editing these properties sends nothing to the device.
            bWifiAPpass = d.WifiAPpass;
            bWifiClientPass = d.WifiClientPass;
            UpdateWifiAPList();
        }

        public string DeviceModelName => d.ModelData.ModelName;
        public string DeviceIP => d.devIPstring;
        public string DeviceMAC => d.devMAC;
        public string DeviceVersion => d.devVersion;
        public string DeviceName { get; set; }

        public List<PickerList_cls> PresetList { get; }
        public int CurrentPresetNum { get; set; }

        public bool isDstack => d.isDstack;
        public List<PickerList_cls> DstackModelList { get; }
        public List<PickerList_cls> DstackBatteryList { get; }
        public List<PickerList_cls> DstackBatteryString { get; }
        public int bDstackSubModel { get; set; }
        public int bBatteryType { get; set; }
        public int bBatteryString { get; set; }

        public bool bShowPanelBright => d.isPanelBright;
        public double PanelBright
        {
            get => d.PanelBright;
            set
            {
                // Rounds, then clamps into byte range; for example 127.6 becomes 128 and 300
                // becomes 255.
                byte bright = (byte)Math.Clamp(Math.Round(value), 0, byte.MaxValue);
                // Skips sending when the page is unloaded or the rounded value equals the
                // device's, which also absorbs repeated writes from a slider.
                if (!loaded || bright == d.PanelBright) { return; }
                ManageDSP.SET_PanelBright(deviceID, bright);
                OnPropertyChanged(nameof(PanelBright));
            }
        }

        public bool bShowWifi => d.isWifi;
        public bool bShowWifiEnable => d.isWifi;
        public bool bWifiEnable
        {
            get => d.WifiEnable;
            set
            {
                if (!loaded || value == d.WifiEnable) { return; }
                ManageDSP.SetWifiEnable(deviceID, value);
                OnPropertyChanged(nameof(bWifiEnable));
                // bWifiDisable is derived from bWifiEnable, so its binding is notified as well.
                OnPropertyChanged(nameof(bWifiDisable));
            }
        }
        public bool bWifiDisable { get => !bWifiEnable; set => bWifiEnable = !value; }
        public string bWifiAPpass { get; set; }
        public string bWifiClientPass { get; set; }

        public IList<PickerList_cls> WifiAPlist { get; private set; } = [];
        /// <summary>
        /// -1 means no access point is selected.
        /// </summary>
        public int bSelectAP { get; set; } = -1;

        /// <summary>WifiAPlist from the SSIDs the device found; the one it is joined to is selected.</summary>
        public void UpdateWifiAPList()
        {
            WifiAPlist = d.WifiSSID.Select((s, i) => new PickerList_cls { ID = i, Name = s }).ToList();
            // Stays -1 when the joined SSID is not among the found ones, so the picker then shows
            // no selection.
            bSelectAP = d.WifiSSID.IndexOf(d.WifiClientSSID);
            OnPropertyChanged(nameof(WifiAPlist));
            OnPropertyChanged(nameof(bSelectAP));
        }

        /// <summary>The page is gone: what its bindings still write is not sent.</summary>
        public void UnloadDevice()
        {
            loaded = false;
        }
    }
}

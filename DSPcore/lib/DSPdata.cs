namespace DSPcore.lib
{
    /// <summary>The core's device database. The three lists share one index: the DeviceID of a module header.</summary>
    public static class DSPdata
    {
        public static kStruct.tag_module_header MainModData = new(0);
        public static List<DeviceData> arrDevice = [];
        public static List<DeviceUnit> DeviceAr = [];
        public static List<DeviceDetail> arrDetail = [];

        /// <summary>The channel a module header points at (IN/INPUT/Input, OUT/OUTPUT or PORT_IN).</summary>
        public static ChannelData GetChannel(kStruct.tag_module_header hdr) => arrDevice[hdr.DeviceID].GetSide(hdr.IOside)[hdr.chindex];
    }

    /// <summary>Identity, model and channels of one device, as it answered discovery and its scene.</summary>
    public class DeviceData
    {
        public ModelData ModelData = new();
        public DataStruct.tag_dev DeviceDetail;
        public kStruct.DEV_MODE dev_Mode;
        public string devIPstring = "";
        public int devPort;
        public string devName = "";
        public string devMAC = "";
        public string devVersion = "";
        public ChannelData[] InputData = [];
        public ChannelData[] OutputData = [];
        public ChannelData[] PortInputData = [];

        /// <summary>The channels of one side: OUT/OUTPUT, PORT_IN, else the inputs.</summary>
        public ChannelData[] GetSide(IOside side) => side switch
        {
            IOside.OUT => OutputData,
            IOside.PORT_IN => PortInputData,
            _ => InputData,
        };
        // device settings
        public bool isDstack;
        public byte BatteryType, BatteryString;
        public bool isPanelBright, isWifi;
        public byte PanelBright;
        public bool WifiEnable;
        public string WifiAPpass = "";
        public string WifiClientSSID = "";
        public string WifiClientPass = "";
        public List<string> WifiSSID = [];
        public double Volt;
        public bool Online;
        public long LastSeen;
    }

    public class ModelData
    {
        public string ModelName = "";
        public int Input_DSP, Output_DSP, PortInput;
        public LimiterFormat Input_limit_peak, Input_limit_rms, Output_limit_peak, Output_limit_rms;
        public int MaxDelay;          // ms
        public bool ShowVolt;
    }

    public class DeviceDetail
    {
        /// <summary>Index = preset number, 1-based; Name_String is "NN" + name.</summary>
        public List<PresetName> Preset_name = [];
    }

    public class PresetName
    {
        public string Name_String = "";
    }
}

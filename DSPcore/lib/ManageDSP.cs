namespace DSPcore.lib
{
    /// <summary>Commands to the devices. Each keeps DSPdata in step and sends the change (protocol: ConnDSP).</summary>
    public static class ManageDSP
    {
        /// <summary>Sends the channel hdr points at, whole; the device stores it.</summary>
        public static void SET_CHANNEL(kStruct.tag_module_header hdr)
        {
            int side = hdr.IOside == IOside.NONE ? (int)IOside.IN : (int)hdr.IOside;
            ConnDSP.Send(hdr.DeviceID, new { cmd = "set", side, ch = hdr.chindex, data = DSPdata.GetChannel(hdr) });
        }

        public static void SEND_GEQ_ALL(kStruct.tag_module_header hdr) => SET_CHANNEL(hdr);

        /// <summary>Routes input srcInput to output outCh (on) or not; sendToMask is the input's new routing.</summary>
        public static void OUTPUT_MATRIX(kStruct.tag_module_header hdr, ulong sendToMask, byte srcInput, int outCh, bool on)
        {
            var input = new kStruct.tag_module_header(hdr.DeviceID) { IOside = IOside.IN, chindex = srcInput };
            ulong bit = 1UL << outCh;
            DSPdata.GetChannel(input).SendTO = on ? sendToMask | bit : sendToMask & ~bit;
            SET_CHANNEL(input);
        }

        /// <summary>The device copies its current channels into preset presetNo (1-based) under name and answers the names.</summary>
        public static void SaveCurrentDatatoPRESET(int deviceID, int presetNo, string name)
        {
            List<PresetName> names = DSPdata.arrDetail[deviceID].Preset_name;
            if (presetNo < names.Count) names[presetNo].Name_String = $"{presetNo:00}{name}";
            ConnDSP.Send(deviceID, new { cmd = "preset_save", n = presetNo, name });
        }

        public static void SET_Battery_config(int deviceID, byte strings, byte type)
        {
            DeviceData d = DSPdata.arrDevice[deviceID];
            d.BatteryString = strings;
            d.BatteryType = type;
            SendInfo(deviceID, new { BatteryString = strings, BatteryType = type });
        }

        public static void SetSubModel(int deviceID, byte subModel)
        {
            DSPdata.arrDevice[deviceID].DeviceDetail.SubModel = subModel;
            SendInfo(deviceID, new { SubModel = subModel });
        }

        /// <summary>Password of the device's own access point.</summary>
        public static void SetWifiPassword(int deviceID, string pass)
        {
            DSPdata.arrDevice[deviceID].WifiAPpass = pass;
            SendInfo(deviceID, new { WifiAPpass = pass });
        }

        /// <summary>Joins the device to a Wi-Fi network as a client.</summary>
        public static void SetWifiAP(int deviceID, string ssid, string pass)
        {
            DeviceData d = DSPdata.arrDevice[deviceID];
            d.WifiClientSSID = ssid;
            d.WifiClientPass = pass;
            SendInfo(deviceID, new { WifiClientSSID = ssid, WifiClientPass = pass });
        }

        public static void SetWifiEnable(int deviceID, bool on)
        {
            DSPdata.arrDevice[deviceID].WifiEnable = on;
            SendInfo(deviceID, new { WifiEnable = on });
        }

        public static void SET_PanelBright(int deviceID, byte value)
        {
            DSPdata.arrDevice[deviceID].PanelBright = value;
            SendInfo(deviceID, new { PanelBright = value });
        }

        /// <summary>Factory reset: the device goes back to its first data and sends its identity and scene.</summary>
        public static void SYS_RESET(int deviceID)
        {
            DSPdata.DeviceAr[deviceID].BeginScene();
            ConnDSP.Send(deviceID, new { cmd = "reset" });
        }

        /// <summary>Writes the config record (name, sub-model) of the device at ip.</summary>
        public static void SaveDeviceConfig(string ip, DataStruct.tag_dev dev)
        {
            int id = DSPdata.arrDevice.FindIndex(d => d.devIPstring == ip);
            if (id < 0) return;
            DeviceData d = DSPdata.arrDevice[id];
            d.DeviceDetail = dev;
            d.devName = new string(dev.deviceName);
            SendInfo(id, new { Name = d.devName, dev.SubModel });
        }

        /// <summary>A control message (id, value: 1 DOWN, 0 UP, 2 RESET, 5 FIRE, text); the device keeps the last one per id.</summary>
        public static void SEND_DCN(int deviceID, string id, int value, string text) => ConnDSP.Send(deviceID, new { cmd = "dcn", id, value, text });

        private static void SendInfo(int deviceID, object info) => ConnDSP.Send(deviceID, new { cmd = "info", info });
    }
}

using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DSPcore.lib
{
    /// <summary>
    /// UDP client of the devices. Protocol: one JSON object a datagram, named by "cmd".
    /// To a device: find, scene, set {side, ch, data}, info {info: the changed settings}, preset_save {n, name},
    /// preset_load {n}, reset, wifi_scan, levels.
    /// From a device: id {info}, ch {side, ch, data} (one a channel), presets {list}, ssids {list},
    /// levels {levels: [side, ch, Level, LimitLevel] a channel}. A scene, a loaded preset and a reset are
    /// answered with every channel and then the preset names. side: 1 input, 2 output, 3 port input.
    /// The devices' addresses: QUANOTIX_DEVICES, comma-separated host:port.
    /// </summary>
    public static class ConnDSP
    {
        /// <summary>Answering devices are added to DSPdata only while this is true.</summary>
        public static bool CreateDeviceModule;
        /// <summary>
        /// Set by the receive thread to tell what last changed. MainPage puts both back to NON on
        /// every response tick, so a reader sees a value only briefly.
        /// </summary>
        public static kStruct.Frm_Responce frmRes;
        public static kStruct.Ctr_Responce CtrRES;

        /// <summary>
        /// IncludeFields is needed because DspMsg and DeviceInfo use public fields, and without it
        /// none would be read. Enums travel as their names.
        /// </summary>
        internal static readonly JsonSerializerOptions Json = new() { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };
        private static List<IPEndPoint> targets = [];
        private static UdpClient udp;
        private static Thread rx;

        /// <summary>Asks a device for its whole scene; when every channel and the preset names have come, Response.SceneLoad changes.</summary>
        public static void LoadScene(int deviceID)
        {
            // The scene is begun before the request goes out, so no answer can arrive ahead of it
            // and be taken for a lone update.
            DSPdata.DeviceAr[deviceID].BeginScene();
            Send(deviceID, new { cmd = "scene" });
        }

        /// <summary>Recalls preset presetNo (1-based) on the device of hdr; its scene follows.</summary>
        public static void LoadPreset(kStruct.tag_module_header hdr, int presetNo)
        {
            DSPdata.DeviceAr[hdr.DeviceID].BeginScene();
            Send(hdr.DeviceID, new { cmd = "preset_load", n = presetNo });
        }

        internal static void Send(int deviceID, object msg) => SendTo(DSPdata.DeviceAr[deviceID].EndPoint, msg);

        private static void SendTo(IPEndPoint ep, object msg)
        {
            byte[] b = JsonSerializer.SerializeToUtf8Bytes(msg, Json);
            // Before Open and after Close, udp is null and the message is dropped without a log.
            // Send failures are logged and never thrown to the caller.
            try { udp?.Send(b, b.Length, ep); }
            catch (Exception e) when (e is SocketException or ObjectDisposedException) { kStruct.kDebug(DebugType.Error, $"send to {ep}: {e.Message}"); }
        }

        internal static void Open()
        {
            // A missing or empty variable gives no targets. Entries ParseAddress cannot read are
            // logged and left out.
            targets = (Environment.GetEnvironmentVariable("QUANOTIX_DEVICES") ?? "")
                .Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
                .Select(ParseAddress).Where(ep => ep != null).ToList();
            // Set even when no entry could be read.
            ConnServer.LoadDataFileSuccess = true;
            // Port 0 lets the system pick a free local port. Devices answer to the address the
            // datagram came from.
            udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
            ConnPC.StartConnPCsuccess = true;
            rx = new Thread(Receive) { IsBackground = true, Name = "DSPcore receive" };
            // The socket goes to the thread as its state, so Receive keeps the one it started with
            // after Close sets udp to null.
            rx.Start(udp);
        }

        internal static void Close()
        {
            // Close comes before Join because it ends the blocking Receive, whose thread then
            // returns on ObjectDisposedException. Joining first would wait forever.
            udp?.Close();
            rx?.Join();
            udp = null;
            rx = null;
            ConnPC.StartConnPCsuccess = false;
        }

        private static IPEndPoint ParseAddress(string s)
        {
            try
            {
                int c = s.LastIndexOf(':');
                string host = s[..c];
                IPAddress a = IPAddress.TryParse(host, out var ip) ? ip
                    : Dns.GetHostAddresses(host).First(x => x.AddressFamily == AddressFamily.InterNetwork);
                return new IPEndPoint(a, int.Parse(s[(c + 1)..]));
            }
            catch (Exception e)
            {
                kStruct.kDebug(DebugType.Error, $"device address '{s}': {e.Message}");
                return null;
            }
        }

        /// <summary>Asks every address for its identity; marks devices silent for 3 s offline.</summary>
        internal static void Discover()
        {
            kStruct.NetworkRDY = NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up);
            foreach (IPEndPoint ep in targets) SendTo(ep, new { cmd = "find" });
            bool any = false;
            for (int i = 0; i < DSPdata.arrDevice.Count; i++)
            {
                DeviceData d = DSPdata.arrDevice[i];
                // A device is online while fewer than 3000 LoopCount units have passed since its
                // last "id". Seen at 10000, it is online at 12999 and offline from 13000.
                d.Online = kStruct.LoopCount - d.LastSeen < 3000;
                d.dev_Mode = d.Online ? kStruct.DEV_MODE.OPERATION : kStruct.DEV_MODE.OFFLINE;
                any |= d.Online;
            }
            kStruct.OnlineRDY = any;
        }

        /// <summary>Asks the selected device for its levels once the UI is up and its scene has come.</summary>
        internal static void AskLevels()
        {
            int id = DSPdata.MainModData.DeviceID;
            if (kStruct.UIstarted && id >= 0 && id < DSPdata.arrDevice.Count && DSPdata.DeviceAr[id].SceneLoaded)
                Send(id, new { cmd = "levels" });
        }

        private static void Receive(object state)
        {
            var u = (UdpClient)state;
            while (!kStruct.ClosedStart)
            {
                try
                {
                    IPEndPoint ep = null;
                    byte[] b = u.Receive(ref ep);
                    // A datagram that is not a valid message throws and is logged by the catch
                    // below, and the loop carries on.
                    Handle(ep, JsonSerializer.Deserialize<DspMsg>(b, Json));
                }
                catch (ObjectDisposedException) { return; }
                catch (SocketException) { }  // closing, or an address where nobody listens
                catch (Exception e) { kStruct.kDebug(DebugType.Error, "device answer: " + e.Message); }
            }
        }

        private static void Handle(IPEndPoint ep, DspMsg m)
        {
            // Devices are matched by address and port together, so the same host answering from
            // another port counts as a new device.
            int id = DSPdata.DeviceAr.FindIndex(x => x.EndPoint.Equals(ep));
            if (m.cmd == "id")
            {
                // A known device is refreshed, which also marks it seen. An unknown one is added
                // only while CreateDeviceModule is true.
                if (id >= 0) Identify(DSPdata.arrDevice[id], DSPdata.DeviceAr[id].Response, m.info);
                else if (CreateDeviceModule) AddDevice(ep, m.info);
                return;
            }
            // AddDevice appends DeviceAr before arrDevice, so an index may exist in one list
            // before the other.
            if (id < 0 || id >= DSPdata.arrDevice.Count) return;
            DeviceUnit unit = DSPdata.DeviceAr[id];
            DeviceData dev = DSPdata.arrDevice[id];
            switch (m.cmd)
            {
                case "ch":
                    lock (unit)
                    {
                        // Kept only while a scene is open. Side 1 to 3 maps to sceneCh[0] to [2],
                        // and a side or channel outside the arrays is ignored.
                        if (unit.sceneCh != null && m.side is >= 1 and <= 3 && m.ch < unit.sceneCh[m.side - 1].Length)
                            unit.sceneCh[m.side - 1][m.ch] = m.data;
                    }
                    // Every channel tries to finish the scene, and only the one filling the last
                    // gap completes it.
                    EndScene(unit);
                    break;
                case "presets":
                    // Entry 0 is a placeholder so an index equals its preset number:
                    // ["Live","Rock"] gives "00", "01Live", "02Rock".
                    List<PresetName> names = [new() { Name_String = "00" }];
                    names.AddRange(m.list.Select((s, i) => new PresetName { Name_String = $"{i + 1:00}{s}" }));
                    bool inScene;
                    lock (unit)
                    {
                        inScene = unit.sceneCh != null;
                        // Inside a scene the names wait for the channels; outside one they apply
                        // at once.
                        if (inScene) unit.scenePresets = names;
                        else DSPdata.arrDetail[id].Preset_name = names;
                    }
                    if (inScene) EndScene(unit);
                    else
                    {
                        // Response fields are counters, and readers compare them with a saved copy
                        // to see a change.
                        unit.Response.NameRes++;
                        CtrRES = kStruct.Ctr_Responce.PRESET;
                    }
                    break;
                case "ssids":
                    dev.WifiSSID = m.list;
                    unit.Response.WifiSSIDlist++;
                    CtrRES = kStruct.Ctr_Responce.WIFI;
                    break;
                case "levels":
                    foreach (double[] l in m.levels)
                    {
                        // Each entry is [side, channel, Level, LimitLevel]. The channel is
                        // truncated to an int, and a channel at or past the side's length is
                        // skipped.
                        ChannelData[] side = dev.GetSide((IOside)l[0]);
                        if (l[1] < side.Length)
                        {
                            side[(int)l[1]].Level = l[2];
                            side[(int)l[1]].LimitLevel = l[3];
                        }
                    }
                    break;
            }
        }

        /// <summary>Adds a device whose identity is filled in; arrDevice last, as the pages count it.</summary>
        private static void AddDevice(IPEndPoint ep, DeviceInfo info)
        {
            // Its ID is the index it gets in all three lists, since all three are appended
            // together below.
            var unit = new DeviceUnit(DSPdata.arrDevice.Count, ep);
            var d = new DeviceData { devIPstring = ep.Address.ToString(), devPort = ep.Port };
            Identify(d, unit.Response, info);
            DSPdata.DeviceAr.Add(unit);
            DSPdata.arrDetail.Add(new DeviceDetail());
            // Added last because the pages count arrDevice and then index the other two lists,
            // which already hold the entry.
            DSPdata.arrDevice.Add(d);
            frmRes = kStruct.Frm_Responce.DEVICE;
        }

        private static void Identify(DeviceData d, Response res, DeviceInfo info)
        {
            bool renamed = d.devName != info.Name;
            d.devName = info.Name;
            d.devMAC = info.MAC;
            d.devVersion = info.Version;
            ModelData md = d.ModelData;
            md.ModelName = info.Model;
            md.Input_DSP = info.Inputs;
            md.Output_DSP = info.Outputs;
            md.PortInput = info.PortInputs;
            md.Input_limit_peak = info.InputLimitPeak;
            md.Input_limit_rms = info.InputLimitRms;
            md.Output_limit_peak = info.OutputLimitPeak;
            md.Output_limit_rms = info.OutputLimitRms;
            md.MaxDelay = info.MaxDelay;
            md.ShowVolt = info.ShowVolt;
            d.DeviceDetail.deviceName = kStruct.trimStringtoChar(info.Name);
            d.DeviceDetail.SubModel = info.SubModel;
            d.isDstack = info.isDstack;
            d.BatteryType = info.BatteryType;
            d.BatteryString = info.BatteryString;
            d.isPanelBright = info.isPanelBright;
            d.PanelBright = info.PanelBright;
            d.isWifi = info.isWifi;
            d.WifiEnable = info.WifiEnable;
            d.WifiAPpass = info.WifiAPpass;
            d.WifiClientSSID = info.WifiClientSSID;
            d.WifiClientPass = info.WifiClientPass;
            d.Volt = info.Volt;
            // Refreshing LastSeen keeps Discover from marking the device offline.
            d.LastSeen = kStruct.LoopCount;
            d.Online = true;
            d.dev_Mode = kStruct.DEV_MODE.OPERATION;
            kStruct.OnlineRDY = true;
            // Name listeners are told only when the name changed.
            if (renamed) res.NameRes++;
        }

        /// <summary>Puts a scene whose every part has come into DSPdata; false while parts are missing.</summary>
        private static bool EndScene(DeviceUnit unit)
        {
            lock (unit)
            {
                // Complete means both the channels and the names have come and no channel slot of
                // any side is still null.
                if (unit.sceneCh == null || unit.scenePresets == null || unit.sceneCh.Any(s => s.Contains(null))) return false;
                DeviceData d = DSPdata.arrDevice[unit.ID];
                d.InputData = unit.sceneCh[0];
                d.OutputData = unit.sceneCh[1];
                d.PortInputData = unit.sceneCh[2];
                DSPdata.arrDetail[unit.ID].Preset_name = unit.scenePresets;
                // Cleared so later "ch" and "presets" answers are taken as lone updates.
                unit.sceneCh = null;
                unit.scenePresets = null;
                unit.SceneLoaded = true;
            }
            unit.Response.NameRes++;
            unit.Response.BypassRES++;
            unit.Response.SceneLoad++;
            frmRes = kStruct.Frm_Responce.SCENE;
            return true;
        }

#pragma warning disable CS0649 // filled by the JSON reader
        /// <summary>
        /// One shape serves every cmd. Fields a cmd does not carry keep their defaults, so an
        /// absent list or levels reads as empty.
        /// </summary>
        private class DspMsg
        {
            public string cmd;
            public int side, ch;
            public ChannelData data;
            public DeviceInfo info;
            public List<string> list = [];
            public List<double[]> levels = [];
        }

        /// <summary>A device's identity, model and settings, as its "id" answer carries them.</summary>
        private class DeviceInfo
        {
            public string Name = "", Model = "", MAC = "", Version = "";
            public int Inputs, Outputs, PortInputs, MaxDelay;
            public LimiterFormat InputLimitPeak, InputLimitRms, OutputLimitPeak, OutputLimitRms;
            public bool ShowVolt, isDstack, isPanelBright, isWifi, WifiEnable;
            public double Volt;
            public byte SubModel, BatteryType, BatteryString, PanelBright;
            public string WifiAPpass = "", WifiClientSSID = "", WifiClientPass = "";
        }
#pragma warning restore CS0649
    }

    /// <summary>The device address setting has been read.</summary>
    public static class ConnServer
    {
        public static bool LoadDataFileSuccess;
    }

    /// <summary>The core's UDP socket is open.</summary>
    public static class ConnPC
    {
        public static bool StartConnPCsuccess;
    }

    public static class DSPtask
    {
        /// <summary>The app has started: ask the devices at once rather than at the next second.</summary>
        public static void StartupSuccess() => ConnDSP.Discover();
    }
}

using System.Net;

namespace DSPcore.lib
{
    /// <summary>Counters that change when a device's answers change DSPdata; pages poll them.</summary>
    public class Response
    {
        public int BypassRES, SceneLoad, NameRes, WifiSSIDlist;
    }

    /// <summary>The connection side of one device (DSPdata.DeviceAr; same index as arrDevice).</summary>
    public class DeviceUnit
    {
        public Response Response = new();
        public int ID;
        public IPEndPoint EndPoint;
        /// <summary>Its scene has arrived at least once.</summary>
        public bool SceneLoaded;

        // the scene being received: channels per side and preset names, null until they arrive
        internal ChannelData[][] sceneCh;
        internal List<PresetName> scenePresets;

        public DeviceUnit(int id, IPEndPoint ep)
        {
            ID = id;
            EndPoint = ep;
        }

        /// <summary>Asks the device for a detail; its answer fills DSPdata and bumps the matching counter.</summary>
        public void GetAbility(kDetail detail)
        {
            if (detail == kDetail.kDetail_wifi_ssid_list)
                ConnDSP.Send(ID, new { cmd = "wifi_scan" });
        }

        /// <summary>Makes room for a scene to come: one slot per channel of the model, and the preset names.</summary>
        internal void BeginScene()
        {
            ModelData m = DSPdata.arrDevice[ID].ModelData;
            lock (this)
            {
                sceneCh = [new ChannelData[m.Input_DSP], new ChannelData[m.Output_DSP], new ChannelData[m.PortInput]];
                scenePresets = null;
            }
        }
    }
}

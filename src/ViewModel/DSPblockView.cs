/*
 * Backs the main page. UpdateDeviceBlock appends a DSPblock card for each DSPdata.arrDevice index
 * not yet shown. UpdateBlockStatus refreshes every card from its device and starts a ping for
 * online ones, and UpdateDevCount counts the online cards. UpdateBackgroundStatus and
 * UpdateNetworkDevice read this machine's IPv4 interfaces through Interfaces. Cards are matched to
 * devices by position (blk.ID), so arrDevice entries must keep their indexes, and cards here are
 * only ever added.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using DSPcore.lib;
using QuanoTix.Models;

namespace QuanoTix.ViewModel
{
    // MainPage: the devices found on the network (one card per DSPdata.arrDevice entry) and this machine's network
    public class DSPblockView : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public ObservableCollection<DSPblock> DeviceBlock { get; } = [];
        public ObservableCollection<NetworkDevice> NWdevice { get; } = [];

        /// <summary>
        /// ToString(3) gives major.minor.build, for example "SW 1.2.3"; a missing version leaves
        /// just "SW ".
        /// </summary>
        public string strSWversion { get; } = "SW " + typeof(DSPblockView).Assembly.GetName().Version?.ToString(3);
        public string strDBversion { get; } = "DB " + typeof(DSPdata).Assembly.GetName().Version?.ToString(3);
        public string strIP { get; private set; } = "";
        public int DevCount { get; private set; }

        private string _blkState = "blk";
        public string blkState
        {
            get { return _blkState; }
            set
            {
                // PropertyChanged is raised only on a real change.
                if (_blkState == value)
                    return;
                _blkState = value;
                OnPropertyChanged(nameof(blkState));
            }
        }

        // this machine's IP (first up interface that is not loopback)
        public void UpdateBackgroundStatus()
        {
            List<NetworkDevice> list = Interfaces();
            // Prefers the first non-loopback address, falls back to any address (the loopback
            // one), and gives "" when there is none.
            string ip = list.FirstOrDefault(n => n.NetworkType != nameof(NetworkInterfaceType.Loopback))?.IP ?? list.FirstOrDefault()?.IP ?? "";
            if (strIP == ip)
                return;
            strIP = ip;
            OnPropertyChanged(nameof(strIP));
        }

        // NWdevice: this machine's interfaces, rebuilt when they change
        public void UpdateNetworkDevice()
        {
            List<NetworkDevice> list = Interfaces();
            // Compares name and IP pairs in order, so the bound collection is only cleared and
            // refilled when something actually differs.
            if (list.Select(n => n.Name + n.IP).SequenceEqual(NWdevice.Select(n => n.Name + n.IP)))
                return;
            NWdevice.Clear();
            foreach (NetworkDevice nw in list)
                NWdevice.Add(nw);
        }

        // one card per device; true when cards were added this tick
        public Task<bool> UpdateDeviceBlock()
        {
            int count = DSPdata.arrDevice.Count;
            // New devices are appended from the current card count: with 2 cards and 3 devices
            // only index 2 is added; otherwise false is returned and nothing changes.
            if (DeviceBlock.Count >= count)
                return Task.FromResult(false);
            for (int i = DeviceBlock.Count; i < count; i++)
            {
                DeviceData dev = DSPdata.arrDevice[i];
                DeviceBlock.Add(new DSPblock { ID = i, ModelName = dev.ModelData.ModelName, IP = dev.devIPstring, MAC = dev.devMAC, Name = dev.devName, bShowVolt = dev.ModelData.ShowVolt });
            }
            UpdateBlockStatus();
            return Task.FromResult(true);
        }

        public void UpdateBlockStatus()
        {
            foreach (DSPblock blk in DeviceBlock)
            {
                DeviceData dev = DSPdata.arrDevice[blk.ID];
                // A card counts as online only when its device answers and is in OPERATION mode.
                blk.Online = dev.Online && dev.dev_Mode == kStruct.DEV_MODE.OPERATION;
                blk.bStatus = blk.Online ? "Online" : "Offline";
                blk.bVolt = dev.Volt.ToString("0.0") + " V";
                blk.Name = dev.devName;
                blk.tmpRESname = DSPdata.DeviceAr[blk.ID].Response.NameRes;
                // The ping is not awaited, so bPing is filled in later when the reply arrives;
                // offline cards have it cleared at once.
                if (blk.Online)
                    _ = PingBlock(blk);
                else
                    blk.bPing = "";
            }
        }

        public void UpdateDevCount()
        {
            int count = DeviceBlock.Count(b => b.Online);
            if (DevCount == count)
                return;
            DevCount = count;
            OnPropertyChanged(nameof(DevCount));
        }

        // the IPv4 addresses of this machine's interfaces that are up
        private static List<NetworkDevice> Interfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses
                    .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                    .Select(a => new NetworkDevice { ID = a.Address.GetAddressBytes()[3], Name = n.Name, IP = a.Address.ToString(), MAC = n.GetPhysicalAddress().ToString(), NetworkType = n.NetworkInterfaceType.ToString() }))
                .ToList();
        }

        private static async Task PingBlock(DSPblock blk)
        {
            try
            {
                using Ping ping = new();
                // 300 ms timeout; a failed reply shows its status name instead of a time.
                PingReply reply = await ping.SendPingAsync(blk.IP, 300);
                blk.bPing = reply.Status == IPStatus.Success ? reply.RoundtripTime + " ms" : reply.Status.ToString();
            }
            catch (Exception)
            {
                // Any exception from the ping (for example an unusable IP string) shows "-".
                blk.bPing = "-";
            }
        }
    }
}

using System.ComponentModel;
using System.Globalization;

namespace DSPcore.lib.ViewModels
{
    /// <summary>
    /// What the channel view models share: the header they were made for, the channel read live from DSPdata
    /// (a blank channel before one is chosen), PropertyChanged, and Send, which changes the channel and every
    /// channel of the same side in its link group, and sends each one to the device.
    /// </summary>
    public abstract class Channel_DATA : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected kStruct.tag_module_header hdr;
        protected bool isSet;
        private ChannelData blank;

        protected Channel_DATA()
        {
        }

        protected Channel_DATA(kStruct.tag_module_header hdr)
        {
            this.hdr = hdr;
            isSet = true;
        }

        protected ChannelData ch => isSet ? DSPdata.GetChannel(hdr) : blank ??= new ChannelData();

        protected void Send(Action<ChannelData> change)
        {
            if (!isSet) { return; }
            ChannelData c = ch;
            change(c);
            ManageDSP.SET_CHANNEL(hdr);
            if (c.Link == 0) { return; }

            ChannelData[] side = DSPdata.arrDevice[hdr.DeviceID].GetSide(hdr.IOside);
            for (int i = 0; i < side.Length; i++)
            {
                if (i == hdr.chindex || side[i].Link != c.Link) { continue; }
                kStruct.tag_module_header linked = hdr;
                linked.chindex = i;
                change(side[i]);
                ManageDSP.SET_CHANNEL(linked);
            }
        }

        /// <summary>Send for a bypass: the head amp's module lights follow Response.BypassRES.</summary>
        protected void SendBypass(Action<ChannelData> change)
        {
            Send(change);
            if (isSet) { DSPdata.DeviceAr[hdr.DeviceID].Response.BypassRES++; }
        }

        /// <summary>"31.6", "250", "1.00k", "12.6k"</summary>
        protected static string FreqString(double f)
        {
            if (f >= 10000) { return (f / 1000).ToString("0.0", CultureInfo.InvariantCulture) + "k"; }
            if (f >= 1000) { return (f / 1000).ToString("0.00", CultureInfo.InvariantCulture) + "k"; }
            return f.ToString(f >= 100 ? "0" : "0.0", CultureInfo.InvariantCulture);
        }

        /// <summary>A number typed by a person; false for text.</summary>
        protected static bool ParseValue(string str, out double value)
        {
            return double.TryParse(str?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value) && double.IsFinite(value);
        }

        protected static int Nearest(double[] table, double value)
        {
            int best = 0;
            for (int i = 1; i < table.Length; i++)
            {
                if (Math.Abs(table[i] - value) < Math.Abs(table[best] - value)) { best = i; }
            }
            return best;
        }
    }
}

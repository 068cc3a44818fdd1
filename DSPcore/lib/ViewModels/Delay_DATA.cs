using static DSPcore.lib.kStruct;

namespace DSPcore.lib.ViewModels
{
    /// <summary>The delay of a channel in 0.01 ms steps, from 0 to the model's MaxDelay.</summary>
    public class Delay_DATA : Channel_DATA
    {
        public Delay_DATA()
        {
        }

        public Delay_DATA(tag_module_header hdr) : base(hdr)
        {
        }

        /// <summary>Longest delay in ms.</summary>
        public double MaxDelay => isSet ? DSPdata.arrDevice[hdr.DeviceID].ModelData.MaxDelay : 0;
        /// <summary>
        /// A MaxDelay of 500 ms gives 50000 steps. A MaxDelay of 1000 ms would give 100000 and is
        /// capped at 65535 to fit a ushort.
        /// </summary>
        private int MaxSteps => (int)Math.Min(MaxDelay * 100, ushort.MaxValue);

        /// <summary>Delay in 0.01 ms; set keeps it (inside the range) until SendCurrentData.</summary>
        public ushort Delay
        {
            get => ch.Delay;
            set { if (isSet) { ch.Delay = (ushort)Math.Clamp(value, 0, MaxSteps); } }
        }

        /// <summary>Delay in ms; set sends it, rounded to 0.01 ms and kept inside the range.</summary>
        public double DelayMS
        {
            get => ch.Delay / 100.0;
            // Midpoints round to even, so 0.125 ms is 12.5 steps and becomes 12.
            set => SetDelay((int)Math.Round(value * 100));
        }

        /// <summary>On (= OFF) while bypassed; writing BP flips it.</summary>
        public kBYPASS bYPASS
        {
            get => ch.DelayBypass ? kBYPASS.On : kBYPASS.Off;
            set
            {
                // BP flips the current state, and any value other than On or BP clears the bypass.
                bool bypass = value == kBYPASS.BP ? !ch.DelayBypass : value == kBYPASS.On;
                SendBypass(c => c.DelayBypass = bypass);
                OnPropertyChanged(nameof(bYPASS));
            }
        }

        public void INCdelay() => SetDelay(ch.Delay + 1);
        public void DECdelay() => SetDelay(ch.Delay - 1);

        public void SendCurrentData() => SetDelay(ch.Delay, true);

        private void SetDelay(int steps, bool always = false)
        {
            ushort delay = (ushort)Math.Clamp(steps, 0, MaxSteps);
            // always lets SendCurrentData resend a value stored through Delay, which would
            // otherwise be skipped as unchanged. A clamp that changes nothing, such as DECdelay at
            // 0, sends nothing.
            if (delay == ch.Delay && !always) { return; }
            Send(c => c.Delay = delay);
            OnPropertyChanged(nameof(Delay));
            OnPropertyChanged(nameof(DelayMS));
        }
    }
}

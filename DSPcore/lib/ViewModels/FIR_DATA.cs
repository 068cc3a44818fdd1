using static DSPcore.lib.kStruct;

namespace DSPcore.lib.ViewModels
{
    /// <summary>The FIR of a channel: its impulse response and bypass.</summary>
    public class FIR_DATA : Channel_DATA
    {
        public FIR_DATA()
        {
        }

        public FIR_DATA(tag_module_header hdr) : base(hdr)
        {
        }

        public double[] firData => ch.FIRtaps;
        public int FirDataTap => ch.FIRtaps.Length;

        /// <summary>On (= OFF) while bypassed; writing BP / bypassOFF flips it.</summary>
        public kBYPASS FIR_Bypass
        {
            get => ch.FIRbypass ? kBYPASS.On : kBYPASS.Off;
            set
            {
                bool bypass = value == kBYPASS.BP ? !ch.FIRbypass : value == kBYPASS.On;
                SendBypass(c => c.FIRbypass = bypass);
                OnPropertyChanged(nameof(FIR_Bypass));
                OnPropertyChanged(nameof(FIRbypassStyle));
            }
        }

        public string FIRbypassStyle => ch.FIRbypass ? "fir_off" : "fir_on";
    }
}

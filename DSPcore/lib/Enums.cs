namespace DSPcore.lib
{
    /// <summary>Side of a channel. The app spells input and output several ways; the aliases share one value.</summary>
    public enum IOside : byte
    {
        NONE = 0,
        /// <summary>
        /// The aliases are one value, so a switch may name only one of them, and ToString gives a
        /// single name for all.
        /// </summary>
        IN = 1, INPUT = IN, Input = IN,
        OUT = 2, OUTPUT = OUT,
        PORT_IN = 3,
    }

    /// <summary>
    /// Bypass state and commands. State: On = bypassed (effect off, also named OFF), Off = effect on.
    /// Written to a setter, BP / Effect / bypassOFF flip the state.
    /// </summary>
    public enum kBYPASS : byte
    {
        Off = 0,
        /// <summary>
        /// OFF is the same value as On, and both mean bypassed.
        /// </summary>
        On = 1, OFF = On,
        /// <summary>
        /// BP is a command only; Delay_DATA's getter returns On or Off, never BP.
        /// </summary>
        BP = 2, Effect = BP, bypassOFF = BP,
    }

    /// <summary>Mute state; TOGGLE written to a setter flips it.</summary>
    public enum kMUTE : byte { UNMUTE, MUTE, TOGGLE }

    /// <summary>Polarity state; TOGGLE written to a setter flips it.</summary>
    public enum kPHASE : byte { NORMAL, INVERT, TOGGLE }

    /// <summary>Details asked of a device by DeviceUnit.GetAbility.</summary>
    public enum kDetail : byte { kDetail_wifi_ssid_list }

    /// <summary>Numbered as MAUI's NetworkAccess, which the app casts into it.</summary>
    public enum NetworkAccessType : byte { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }

    public enum LimiterType : byte { PEAK = 0, RMS = 1 }

    public enum Limiter_CMD : byte { Thresh, Ratio, Attack, Hold, Release, Knee }

    /// <summary>Limiter kind of a side of a model: Dynamic and MultiDynamic (D-stack) use Limiter_DATA, Limiter4p0 Limiter_EXP_DATA.</summary>
    public enum LimiterFormat : byte { Dynamic, MultiDynamic, Limiter4p0 }

    public enum DynamicsCMD : byte { THRESH, RATIO, ATTACK, HOLD, RELEASE, KNEE }

    public enum DebugType : byte { Critical, Error, Warning, Info }

    /// <summary>Busy notifications between views: START/COMPLITE wrap a job, DAT_BACK_UP/DAT_RESTORE an EQ reset.</summary>
    public enum kCOMMAND : byte { START, COMPLITE, DAT_BACK_UP, DAT_RESTORE }

    public static class DataStruct
    {
        /// <summary>A device's configuration record: copied, changed and sent with ManageDSP.SaveDeviceConfig.</summary>
        public struct tag_dev
        {
            public char[] deviceName;
            public byte SubModel;
        }
    }
}

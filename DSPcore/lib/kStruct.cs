using System.Diagnostics;
using System.Text;

namespace DSPcore.lib
{
    /// <summary>The core's state, its start and stop, and the types shared with the app.</summary>
    public static class kStruct
    {
        /// <summary>Address of a channel: device index in DSPdata's lists, side and channel on that side.</summary>
        public struct tag_module_header
        {
            public int DeviceID;
            public IOside IOside;
            public int chindex;

            public tag_module_header(int deviceID)
            {
                DeviceID = deviceID;
                IOside = IOside.NONE;
                chindex = 0;
            }
        }

        /// <summary>Which EQ parameter an operation concerns; the app's spellings of one parameter share one value.</summary>
        public enum EQ_CMD : byte
        {
            LOAD_ALL_BAND, getEQdata = LOAD_ALL_BAND, NONE = LOAD_ALL_BAND,
            LOAD_FREQ_ALL_BAND, freq = LOAD_FREQ_ALL_BAND, Freq = LOAD_FREQ_ALL_BAND,
            LOAD_QFUNC_ALL_BAND, q = LOAD_QFUNC_ALL_BAND, LPeq = LOAD_QFUNC_ALL_BAND,
            LOAD_GAIN_ALL_BAND, gain = LOAD_GAIN_ALL_BAND, Gain = LOAD_GAIN_ALL_BAND,
            LOAD_FTYPE_ALL_BAND, type = LOAD_FTYPE_ALL_BAND, EQtype = LOAD_FTYPE_ALL_BAND,
            SET_HPFREQ, SET_LPFREQ, SET_HPBYPASS, SET_LPBYPASS,
        }

        public enum MODULE_TYPE : byte
        {
            NONE,
            PEQ20, EQ_PEQ = PEQ20,
            GEQ31, EQ_GEQ = GEQ31,
            SIMPLEX, XOVER,
            DELAY,
            LIMIT, LIMITER = LIMIT,
            FIR,
            OUTPUT_ROUTING, ROUTING = OUTPUT_ROUTING,
            EQ, MODEL_HEADAMP, LINK,
        }

        public enum SoftwareType : byte { QuanoTix, LanlaTron, LanlaTroi, GEQ, AirDrop }

        /// <summary>Last thing a device's answers changed, for the page that polls ConnDSP.frmRes.</summary>
        public enum Frm_Responce : byte { NON, DEVICE, SCENE }

        /// <summary>Last settings answer of a device, for the page that polls ConnDSP.CtrRES.</summary>
        public enum Ctr_Responce : byte { NON, PRESET, WIFI }

        /// <summary>OPERATION while the device answers; only then can it be edited.</summary>
        public enum DEV_MODE : byte { OPERATION, OFFLINE }

        public static byte[] CPUID = [];
        public static string CPUID_string = "";
        public static string DevicePlatform = "";
        public static bool DanteEnable;
        public static NetworkAccessType MauiOnlineRDY;
        /// <summary>A network interface is up.</summary>
        public static bool NetworkRDY;
        /// <summary>A device answers.</summary>
        public static bool OnlineRDY;
        public static bool ClosedStart;
        /// <summary>Blink phase of the status LED: 0 / 1, about every 500 ms.</summary>
        public static byte ledState;
        /// <summary>Milliseconds since the core started.</summary>
        public static long LoopCount;
        public static SoftwareType SWtype;
        /// <summary>The UI is up: the selected device's levels are polled.</summary>
        public static bool UIstarted;

        private static Thread loop;

        public static byte[] strToByte(string s) => Encoding.UTF8.GetBytes(s ?? "");

        /// <summary>A device name as the device's config record holds it: trimmed, at most 15 characters.</summary>
        public static char[] trimStringtoChar(string s)
        {
            s = (s ?? "").Trim();
            return (s.Length > 15 ? s[..15] : s).ToCharArray();
        }

        public static void kDebug(DebugType type, string msg) => Debug.WriteLine($"[{type}] {msg}");

        /// <summary>Opens the device connection and starts the core loop and the receive loop on their own threads.</summary>
        public static void StartDLLlib(SoftwareType type)
        {
            CloseDLLlib();
            SWtype = type;
            LoopCount = 0;
            ledState = 0;
            DSPdata.arrDevice.Clear();
            DSPdata.DeviceAr.Clear();
            DSPdata.arrDetail.Clear();
            ClosedStart = false;
            ConnDSP.Open();
            loop = new Thread(Loop) { IsBackground = true, Name = "DSPcore loop" };
            loop.Start();
        }

        public static void CloseDLLlib()
        {
            ClosedStart = true;
            loop?.Join();
            loop = null;
            ConnDSP.Close();
        }

        public static void StartUIsuccess() => UIstarted = true;

        private static void Loop()
        {
            var clock = Stopwatch.StartNew();
            long nextFind = 0, nextLevel = 0;
            while (!ClosedStart)
            {
                LoopCount = clock.ElapsedMilliseconds;
                ledState = (byte)(LoopCount / 500 % 2);
                if (LoopCount >= nextFind)
                {
                    nextFind = LoopCount + 1000;
                    ConnDSP.Discover();
                }
                if (LoopCount >= nextLevel)
                {
                    nextLevel = LoopCount + 100;
                    ConnDSP.AskLevels();
                }
                Thread.Sleep(1);
            }
        }
    }
}

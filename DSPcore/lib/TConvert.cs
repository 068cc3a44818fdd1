namespace DSPcore.lib
{
    /// <summary>Distance unit of a delay.</summary>
    public enum DelayType { meter, feet }

    public static class TConvert
    {
        private const double MeterPerFoot = 0.3048;

        /// <summary>Bit n of a routing mask (bit n = output n).</summary>
        public static bool GetUBit(ulong value, byte bit)
        {
            return ((value >> bit) & 1UL) != 0;
        }

        public static ulong SetUBit(ulong value, byte bit, bool on)
        {
            return on ? value | (1UL << bit) : value & ~(1UL << bit);
        }

        /// <summary>The distance sound travels in ms milliseconds at the configured sound speed, in the unit of type ("0.00").</summary>
        public static string DelayConverter(double ms, DelayType type)
        {
            double meter = ms / 1000.0 * ConfigService.GetDouble(ConfigKey.SoundSpeed);
            return (type == DelayType.feet ? meter / MeterPerFoot : meter).ToString("0.00");
        }

        /// <summary>The delay in ms that a distance in the unit of type takes at the configured sound speed.</summary>
        public static double ConverterDelay(DelayType type, double distance)
        {
            double meter = type == DelayType.feet ? distance * MeterPerFoot : distance;
            return meter / ConfigService.GetDouble(ConfigKey.SoundSpeed) * 1000.0;
        }

        /// <summary>Maps v linearly from inLo..inHi to outLo..outHi.</summary>
        public static float Remap(double v, double inLo, double inHi, double outLo, double outHi)
        {
            if (inHi == inLo)
            {
                return (float)outLo;
            }
            return (float)(outLo + (v - inLo) * (outHi - outLo) / (inHi - inLo));
        }
    }
}

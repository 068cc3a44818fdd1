using System.Text.Json;

namespace DSPcore.lib
{
    /// <summary>Settings kept in config.json. SoundSpeed/soundSpeed_ms (m/s) and Temperature/Temperature_celsius (°C) are one value each.</summary>
    public enum ConfigKey
    {
        SoundSpeed = 0,
        soundSpeed_ms = SoundSpeed,
        Temperature = 1,
        Temperature_celsius = Temperature,
        LogInTimer = 2,
    }

    /// <summary>
    /// The app's settings, in ApplicationData/QuanoTix/config.json or in the folder that QUANOTIX_CONFIG_DIR names.
    /// Changes mark the settings dirty; AutoSaveIfDirty writes them.
    /// </summary>
    public static class ConfigService
    {
        private const double DefaultTemperature = 20;

        private static readonly object lockObj = new();
        private static Dictionary<string, double> values;
        private static string filePath;
        private static bool isDirty;

        /// <summary>Speed of sound in air (m/s) at a temperature in °C.</summary>
        private static double SoundSpeedAt(double celsius) => 331.3 * Math.Sqrt(1 + celsius / 273.15);

        /// <summary>(Re)reads the settings from the folder that QUANOTIX_CONFIG_DIR names, or the user's config folder.</summary>
        public static void Load()
        {
            lock (lockObj)
            {
                string dir = Environment.GetEnvironmentVariable("QUANOTIX_CONFIG_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuanoTix");
                }
                filePath = Path.Combine(dir, "config.json");
                values = new();
                if (File.Exists(filePath))
                {
                    try
                    {
                        values = JsonSerializer.Deserialize<Dictionary<string, double>>(File.ReadAllText(filePath)) ?? new();
                    }
                    catch (JsonException)
                    {
                        // a damaged file gives the defaults; the next save rewrites it
                    }
                }
                isDirty = false;
            }
        }

        public static double GetDouble(ConfigKey key)
        {
            lock (lockObj)
            {
                if (values == null)
                {
                    Load();
                }
                if (values.TryGetValue(Name(key), out double v))
                {
                    return v;
                }
                return key switch
                {
                    ConfigKey.SoundSpeed => SoundSpeedAt(DefaultTemperature),
                    ConfigKey.Temperature => DefaultTemperature,
                    _ => 0,
                };
            }
        }

        /// <summary>Stores a typed sound speed (m/s) and the temperature that gives it.</summary>
        public static void SaveSoundSpeedByTime(double speed)
        {
            if (speed <= 0)
            {
                return;
            }
            double ratio = speed / 331.3;
            Save(speed, 273.15 * (ratio * ratio - 1));
        }

        /// <summary>Stores a temperature (°C) and the sound speed at it.</summary>
        public static void SaveSoundSpeedByTempPrecise(double celsius)
        {
            if (celsius <= -273.15)
            {
                return;
            }
            Save(SoundSpeedAt(celsius), celsius);
        }

        public static void AutoSaveIfDirty()
        {
            lock (lockObj)
            {
                if (!isDirty)
                {
                    return;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                File.WriteAllText(filePath, JsonSerializer.Serialize(values));
                isDirty = false;
            }
        }

        private static void Save(double speed, double celsius)
        {
            lock (lockObj)
            {
                if (values == null)
                {
                    Load();
                }
                values[Name(ConfigKey.SoundSpeed)] = speed;
                values[Name(ConfigKey.Temperature)] = celsius;
                isDirty = true;
            }
        }

        private static string Name(ConfigKey key) => key switch
        {
            ConfigKey.SoundSpeed => "SoundSpeed",
            ConfigKey.Temperature => "Temperature",
            _ => "LogInTimer",
        };
    }
}

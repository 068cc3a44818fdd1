/*
 * Exercises the process-wide settings in ConfigService and the delay and bit helpers in TConvert.
 * Each test gets an empty config folder of its own through QUANOTIX_CONFIG_DIR followed by a fresh
 * Load. Dispose restores the previous variable, loads again and deletes the folder. SpeedAt is the
 * reference formula, so temperature and sound speed must agree whichever of the two is set.
 */
using DSPcore.lib;

namespace QuanoTix.Tests.Core;

// Tests that read or change ConfigService share this collection: the settings are process-wide.
[Collection("Config")]
public class ConfigTests : IDisposable
{
    /// <summary>
    /// A new GUID per test instance keeps runs from seeing each other's config.json.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "quanotix-config-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Captured at construction so Dispose can put back the earlier value, which may be null.
    /// </summary>
    private readonly string before = Environment.GetEnvironmentVariable("QUANOTIX_CONFIG_DIR");

    public ConfigTests()
    {
        Environment.SetEnvironmentVariable("QUANOTIX_CONFIG_DIR", dir);
        ConfigService.Load();
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("QUANOTIX_CONFIG_DIR", before);
        ConfigService.Load();
        if (Directory.Exists(dir))
        {
            Directory.Delete(dir, true);
        }
    }

    /// <summary>
    /// Speed of sound in m/s as 331.3 × √(1 + T/273.15). At the default 20 °C this is about 343.2.
    /// </summary>
    private static double SpeedAt(double celsius) => 331.3 * Math.Sqrt(1 + celsius / 273.15);

    [Fact]
    public void TemperatureSetsSoundSpeedAndRoundTripsThroughTheFileOnAutoSave()
    {
        Assert.Equal(20, ConfigService.GetDouble(ConfigKey.Temperature_celsius));
        ConfigService.SaveSoundSpeedByTempPrecise(30);
        Assert.Equal(SpeedAt(30), ConfigService.GetDouble(ConfigKey.soundSpeed_ms), 9);
        // Setting a value leaves the file unwritten; only AutoSaveIfDirty writes it, and Load then
        // reads it back.
        Assert.False(File.Exists(Path.Combine(dir, "config.json")));

        ConfigService.AutoSaveIfDirty();
        ConfigService.Load();
        Assert.Equal(30, ConfigService.GetDouble(ConfigKey.Temperature), 9);
        Assert.Equal(SpeedAt(30), ConfigService.GetDouble(ConfigKey.SoundSpeed), 9);
    }

    [Fact]
    public void TypedSoundSpeedSetsTheTemperatureThatGivesIt()
    {
        ConfigService.SaveSoundSpeedByTime(340);
        Assert.Equal(340, ConfigService.GetDouble(ConfigKey.SoundSpeed), 9);
        // The stored temperature is checked by feeding it back through SpeedAt, which must give
        // 340 again.
        Assert.Equal(340, SpeedAt(ConfigService.GetDouble(ConfigKey.Temperature)), 9);
    }

    [Fact]
    public void DelayConvertsToDistanceAndBackAtTheConfiguredSpeed()
    {
        // 10 ms at 20 °C gives 343.2 / 100 = 3.43 m; in feet that is 3.43 / 0.3048 = 11.26.
        Assert.Equal((SpeedAt(20) / 100).ToString("0.00"), TConvert.DelayConverter(10, DelayType.meter));
        Assert.Equal((SpeedAt(20) / 100 / 0.3048).ToString("0.00"), TConvert.DelayConverter(10, DelayType.feet));
        ConfigService.SaveSoundSpeedByTime(300);
        // At 300 m/s, 3 m of distance is 10 ms.
        Assert.Equal(10, TConvert.ConverterDelay(DelayType.meter, 3), 9);
        Assert.Equal(10, TConvert.ConverterDelay(DelayType.feet, 3 / 0.3048), 9);
    }

    [Fact]
    public void RoutingBitsAndRemap()
    {
        // Sets bit 0 and bit 63, both ends of the 64-bit mask. Clearing bit 0 must then leave only
        // the top bit.
        ulong mask = TConvert.SetUBit(TConvert.SetUBit(0, 0, true), 63, true);
        Assert.True(TConvert.GetUBit(mask, 63));
        Assert.False(TConvert.GetUBit(mask, 1));
        Assert.Equal(1UL << 63, TConvert.SetUBit(mask, 0, false));
        // 75 on 0..100 mapped onto the reversed range 100..0 lands at 25.
        Assert.Equal(25f, TConvert.Remap(75, 0, 100, 100, 0));
    }
}

using System.Net;
using System.Net.Sockets;
using DSPcore.lib;

namespace QuanoTix.Tests;

/// <summary>Tests that start the core share it (it is static): they run one at a time.</summary>
[CollectionDefinition("Core", DisableParallelization = true)]
public class CoreCollection { }

/// <summary>
/// The DSP device stand-in on a free loopback port (or, answer: false, a port where nobody listens),
/// QUANOTIX_DEVICES pointing at it and the core started; Dispose stops both.
/// </summary>
public sealed class DeviceFixture : IDisposable
{
    public readonly DspDevice.Device Device = new();
    private readonly bool answer;

    public DeviceFixture(bool answer = true, bool create = true)
    {
        this.answer = answer;
        int port;
        if (answer)
        {
            Device.Start(0);
            port = Device.Port;
        }
        else
        {
            // The port is bound and then released at the end of the block, leaving a port nobody
            // listens on.
            using var free = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            port = ((IPEndPoint)free.Client.LocalEndPoint).Port;
        }
        // Must be set before StartDLLlib, which starts discovery.
        Environment.SetEnvironmentVariable("QUANOTIX_DEVICES", $"{IPAddress.Loopback}:{port}");
        ConnDSP.CreateDeviceModule = create;
        // Resets module data left in the static core by earlier tests.
        DSPdata.MainModData = new(0);
        kStruct.StartUIsuccess();
        kStruct.StartDLLlib(kStruct.SoftwareType.QuanoTix);
    }

    /// <summary>
    /// Polls every 5 ms and returns false on timeout, so callers can assert with their own message.
    /// </summary>
    public static bool WaitFor(Func<bool> done, int ms = 3000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(ms);
        while (!done())
        {
            if (DateTime.UtcNow > end) return false;
            Thread.Sleep(5);
        }
        return true;
    }

    /// <summary>
    /// Only valid once a device has been added to DeviceAr.
    /// </summary>
    public static Response Res => DSPdata.DeviceAr[0].Response;

    /// <summary>Waits for the device, then loads its scene and waits for it.</summary>
    public static void LoadScene()
    {
        Assert.True(WaitFor(() => DSPdata.arrDevice.Count > 0), "device not found");
        // Read before the request, so any change marks the answer to this load.
        int n = Res.SceneLoad;
        ConnDSP.LoadScene(0);
        Assert.True(WaitFor(() => Res.SceneLoad != n), "scene not loaded");
    }

    public void Dispose()
    {
        // The core stops first, then the device.
        kStruct.CloseDLLlib();
        if (answer) Device.Stop();
    }
}

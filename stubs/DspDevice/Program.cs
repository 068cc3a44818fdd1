// Stand-in for a DSP amplifier: `dotnet run --project stubs/DspDevice -- --port P [--config FILE]`.
using DspDevice;

int port = 0;
string config = null;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    else if (args[i] == "--config") config = args[i + 1];
}
if (port == 0)
{
    Console.Error.WriteLine("usage: DspDevice --port P [--config FILE]");
    return 1;
}

var device = new Device();
device.Start(port, config);
Console.WriteLine($"DSP device stand-in listening; point QuanoTix at it with QUANOTIX_DEVICES={System.Net.IPAddress.Loopback}:{device.Port}");
Thread.Sleep(Timeout.Infinite);
return 0;

// Stand-in for a DSP amplifier: one device on loopback UDP, in the protocol of DSPcore's ConnDSP.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace DspDevice;

/// <summary>
/// Holds one device read from its data file (info, ssids, presets, input / output / portInput channels),
/// stores every parameter it is sent and answers with what it holds. Channels are kept as sent, opaque.
/// </summary>
public class Device
{
    static readonly string[] Sides = ["input", "output", "portInput"];   // side 1, 2, 3

    public int Port { get; private set; }
    /// <summary>What the device holds now (info, channels, presets, controls).</summary>
    public JsonObject Data => data;
    string configPath;
    JsonObject data;
    UdpClient udp;
    Thread rx;
    volatile bool stopped;

    /// <summary>Listens on loopback at port (0 = a free one, see Port) with the data of configPath (default: device.json beside the program).</summary>
    public void Start(int port, string configPath = null)
    {
        this.configPath = configPath ?? Path.Combine(AppContext.BaseDirectory, "device.json");
        data = Load();
        udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        Port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
        rx = new Thread(Run) { IsBackground = true, Name = "DspDevice" };
        rx.Start();
    }

    public void Stop()
    {
        stopped = true;
        udp?.Close();
        rx?.Join();
    }

    JsonObject Load() => JsonNode.Parse(File.ReadAllText(configPath)).AsObject();

    void Run()
    {
        while (!stopped)
        {
            IPEndPoint from = null;
            byte[] b;
            try { b = udp.Receive(ref from); }
            catch (Exception e) when (e is SocketException or ObjectDisposedException) { continue; }
            try { Answer(from, JsonNode.Parse(b).AsObject()); }
            catch (Exception e) { Console.Error.WriteLine($"bad request from {from}: {e.Message}"); }
        }
    }

    void Answer(IPEndPoint to, JsonObject m)
    {
        switch ((string)m["cmd"])
        {
            case "find":
                Reply(to, Id());
                break;
            case "scene":
                SendScene(to);
                break;
            case "set":
                data[Sides[(int)m["side"] - 1]].AsArray()[(int)m["ch"]] = m["data"].DeepClone();
                break;
            case "info":
                foreach (var kv in m["info"].AsObject()) data["info"][kv.Key] = kv.Value?.DeepClone();
                break;
            case "dcn":
                data["controls"] ??= new JsonObject();
                data["controls"][(string)m["id"]] = new JsonObject { ["value"] = (int)m["value"], ["text"] = (string)m["text"] };
                break;
            case "preset_save":
                JsonNode save = data["presets"][(int)m["n"] - 1];
                save["Name"] = (string)m["name"];
                foreach (string s in Sides) save[s] = data[s].DeepClone();
                Reply(to, PresetNames());
                break;
            case "preset_load":
                JsonNode load = data["presets"][(int)m["n"] - 1];
                foreach (string s in Sides)
                    if (load[s] != null) data[s] = load[s].DeepClone();
                SendScene(to);
                break;
            case "reset":
                data = Load();
                Reply(to, Id());
                SendScene(to);
                break;
            case "wifi_scan":
                Reply(to, new JsonObject { ["cmd"] = "ssids", ["list"] = data["ssids"].DeepClone() });
                break;
            case "levels":
                var levels = new JsonArray();
                for (int s = 0; s < Sides.Length; s++)
                {
                    JsonArray side = data[Sides[s]].AsArray();
                    for (int ch = 0; ch < side.Count; ch++)
                        levels.Add(new JsonArray(s + 1, ch, side[ch]["Level"]?.DeepClone(), side[ch]["LimitLevel"]?.DeepClone()));
                }
                Reply(to, new JsonObject { ["cmd"] = "levels", ["levels"] = levels });
                break;
        }
    }

    JsonObject Id()
    {
        var info = data["info"].DeepClone().AsObject();
        info["Inputs"] = data["input"].AsArray().Count;
        info["Outputs"] = data["output"].AsArray().Count;
        info["PortInputs"] = data["portInput"].AsArray().Count;
        return new JsonObject { ["cmd"] = "id", ["info"] = info };
    }

    JsonObject PresetNames()
    {
        var list = new JsonArray();
        foreach (JsonNode p in data["presets"].AsArray()) list.Add((string)p["Name"]);
        return new JsonObject { ["cmd"] = "presets", ["list"] = list };
    }

    /// <summary>Every channel, one a datagram, then the preset names.</summary>
    void SendScene(IPEndPoint to)
    {
        for (int s = 0; s < Sides.Length; s++)
        {
            JsonArray side = data[Sides[s]].AsArray();
            for (int ch = 0; ch < side.Count; ch++)
                Reply(to, new JsonObject { ["cmd"] = "ch", ["side"] = s + 1, ["ch"] = ch, ["data"] = side[ch].DeepClone() });
        }
        Reply(to, PresetNames());
    }

    void Reply(IPEndPoint to, JsonObject m)
    {
        byte[] b = Encoding.UTF8.GetBytes(m.ToJsonString());
        udp.Send(b, b.Length, to);
    }
}

// Stands in for MAUI's runtime XAML loader (Microsoft.Maui.Controls.Xaml): finds an x:Class's embedded .xaml and builds it.
using System.Collections.Concurrent;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Maui.Controls.Xaml;

public class XamlParseException : Exception
{
    public XamlParseException(string message, IXmlLineInfo xmlInfo = null, Exception innerException = null)
        : base(xmlInfo != null && xmlInfo.HasLineInfo() ? $"Position {xmlInfo.LineNumber}:{xmlInfo.LinePosition}. {message}" : message, innerException)
        => XmlInfo = xmlInfo;

    public IXmlLineInfo XmlInfo { get; }
}

public static class Extensions
{
    /// <summary>Builds the embedded .xaml whose x:Class is callingType into view.</summary>
    public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
    {
        var files = XamlFiles.Of(callingType.Assembly);
        if (!files.ByClass.TryGetValue(callingType.FullName, out var file))
            throw new XamlParseException($"No embedded .xaml has x:Class=\"{callingType.FullName}\" in {callingType.Assembly.GetName().Name}");
        new XamlBuilder(view, files, file).Fill(view, file.Root, new List<object>());
        return view;
    }
}

sealed class XamlFile
{
    public string Name;     // logical name, '/'-separated, from the project root
    public XElement Root;
}

/// <summary>The .xaml files embedded in one assembly, read once.</summary>
sealed class XamlFiles
{
    static readonly ConcurrentDictionary<Assembly, Lazy<XamlFiles>> cache = new();
    public readonly List<XamlFile> All = new();
    public readonly Dictionary<string, XamlFile> ByClass = new();

    public static XamlFiles Of(Assembly asm) => cache.GetOrAdd(asm, a => new Lazy<XamlFiles>(() => new XamlFiles(a))).Value;

    XamlFiles(Assembly asm)
    {
        foreach (var name in asm.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
        {
            using var s = asm.GetManifestResourceStream(name);
            var f = new XamlFile { Name = name.Replace('\\', '/'), Root = XDocument.Load(s, LoadOptions.SetLineInfo).Root };
            All.Add(f);
            if ((string)f.Root.Attribute(XamlBuilder.X + "Class") is { } cls)
                ByClass.Add(cls, f);
        }
    }

    /// <summary>A ResourceDictionary Source: beside the declaring file, else by logical-name suffix (the path from the project root).</summary>
    public XamlFile Find(string source, XamlFile from, XAttribute at)
    {
        var src = source.Replace('\\', '/').TrimStart('/');
        var dir = from.Name.Contains('/') ? from.Name[..(from.Name.LastIndexOf('/') + 1)] : "";
        return All.FirstOrDefault(f => f.Name == dir + src)
            ?? All.Where(f => f.Name == src || f.Name.EndsWith("/" + src)).OrderBy(f => f.Name.Length).FirstOrDefault()
            ?? throw new XamlParseException($"{from.Name}: resource \"{source}\" not found", at);
    }
}

// Stands in for MAUI's XAML source generator: per x:Class, the x:Name fields and InitializeComponent().
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace QuanoTix.XamlGenerator
{
    [Generator]
    public sealed class XamlGenerator : IIncrementalGenerator
    {
        const string MauiNs = "http://schemas.microsoft.com/dotnet/2021/maui";
        const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";
        static readonly string[] MauiNamespaces = { "Microsoft.Maui.Controls", "Microsoft.Maui.Controls.Shapes", "Microsoft.Maui.Graphics", "Microsoft.Maui" };

        static readonly DiagnosticDescriptor BadXaml = new DiagnosticDescriptor("QTX0001", "XAML cannot be read",
            "{0}", "XAML", DiagnosticSeverity.Error, true);
        static readonly DiagnosticDescriptor TwiceClass = new DiagnosticDescriptor("QTX0002", "x:Class declared twice",
            "x:Class '{0}' is declared by more than one .xaml file", "XAML", DiagnosticSeverity.Error, true);

        sealed class XamlFile
        {
            public string Path, Class, Error;
            public int ErrLine, ErrCol;
            public XName Root;
            public List<KeyValuePair<string, XName>> Names = new List<KeyValuePair<string, XName>>();
        }

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var files = context.AdditionalTextsProvider
                .Where(f => f.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Select((f, ct) => Read(f.Path, f.GetText(ct)?.ToString()))
                .Where(f => f.Class != null || f.Error != null)
                .Collect();
            context.RegisterSourceOutput(files.Combine(context.CompilationProvider), (spc, pair) => Emit(spc, pair.Left, pair.Right));
        }

        static XamlFile Read(string path, string text)
        {
            var f = new XamlFile { Path = path };
            try
            {
                var root = XDocument.Parse(text ?? "", LoadOptions.SetLineInfo).Root;
                f.Class = (string)root.Attribute(XName.Get("Class", XNs));
                f.Root = root.Name;
                foreach (var e in root.DescendantsAndSelf())
                {
                    var name = (string)e.Attribute(XName.Get("Name", XNs));
                    if (name != null && !InTemplate(e)) f.Names.Add(new KeyValuePair<string, XName>(name, e.Name));
                }
            }
            catch (XmlException ex)
            {
                f.Error = ex.Message; f.ErrLine = ex.LineNumber; f.ErrCol = ex.LinePosition;
            }
            return f;
        }

        // names inside a DataTemplate belong to each created item, not to the x:Class
        static bool InTemplate(XElement e)
        {
            for (var p = e.Parent; p != null; p = p.Parent)
                if (p.Name.LocalName == "DataTemplate" || p.Name.LocalName == "ControlTemplate") return true;
            return false;
        }

        static string TypeOf(XName name, Compilation comp)
        {
            var ns = name.NamespaceName;
            IEnumerable<string> candidates;
            if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
                candidates = new[] { ns.Substring(14).Split(';')[0].Trim() };
            else if (ns == MauiNs)
                candidates = MauiNamespaces;
            else
                throw new InvalidOperationException($"xmlns '{ns}' of <{name.LocalName}> is not known");
            foreach (var c in candidates)
                if (comp.GetTypeByMetadataName(c + "." + name.LocalName) != null) return "global::" + c + "." + name.LocalName;
            return "global::" + candidates.First() + "." + name.LocalName;
        }

        static void Emit(SourceProductionContext spc, IEnumerable<XamlFile> files, Compilation comp)
        {
            var all = files.ToList();
            foreach (var bad in all.Where(f => f.Error != null))
                spc.ReportDiagnostic(Diagnostic.Create(BadXaml, At(bad.Path, bad.ErrLine, bad.ErrCol), $"{Path.GetFileName(bad.Path)}: {bad.Error}"));
            foreach (var group in all.Where(f => f.Error == null).GroupBy(f => f.Class))
            {
                if (group.Count() > 1)
                {
                    foreach (var f in group) spc.ReportDiagnostic(Diagnostic.Create(TwiceClass, At(f.Path, 1, 1), group.Key));
                    continue;
                }
                var file = group.First();
                try { spc.AddSource(group.Key + ".xaml.g.cs", SourceText.From(Source(file, comp), Encoding.UTF8)); }
                catch (InvalidOperationException ex)
                {
                    spc.ReportDiagnostic(Diagnostic.Create(BadXaml, At(file.Path, 1, 1), $"{Path.GetFileName(file.Path)}: {ex.Message}"));
                }
            }
        }

        static string Source(XamlFile f, Compilation comp)
        {
            var dot = f.Class.LastIndexOf('.');
            var ns = dot < 0 ? null : f.Class.Substring(0, dot);
            var cls = f.Class.Substring(dot + 1);
            var sb = new StringBuilder();
            sb.AppendLine("// <auto-generated>from " + Path.GetFileName(f.Path) + " by the XAML generator stand-in</auto-generated>");
            sb.AppendLine("#nullable disable");
            sb.AppendLine("#pragma warning disable");
            if (ns != null) sb.AppendLine("namespace " + ns).AppendLine("{");
            sb.AppendLine($"    partial class {cls} : {TypeOf(f.Root, comp)}").AppendLine("    {");
            foreach (var n in f.Names) sb.AppendLine($"        private {TypeOf(n.Value, comp)} {n.Key};");
            sb.AppendLine().AppendLine("        private void InitializeComponent()").AppendLine("        {");
            sb.AppendLine($"            global::Microsoft.Maui.Controls.Xaml.Extensions.LoadFromXaml(this, typeof({cls}));");
            foreach (var n in f.Names)
                sb.AppendLine($"            {n.Key} = ({TypeOf(n.Value, comp)})this.FindByName(\"{n.Key}\");");
            sb.AppendLine("        }").AppendLine("    }");
            if (ns != null) sb.AppendLine("}");
            return sb.ToString();
        }

        static Location At(string path, int line, int col)
        {
            var p = new LinePosition(Math.Max(line - 1, 0), Math.Max(col - 1, 0));
            return Location.Create(path, new TextSpan(0, 0), new LinePositionSpan(p, p));
        }
    }
}

// Stands in for MAUI's runtime XAML loader: builds elements, values, markup extensions, resources and events from a .xaml tree.
using System.Collections;
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Xaml;

sealed class XamlBuilder
{
    public static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
    const string MauiNs = "http://schemas.microsoft.com/dotnet/2021/maui";
    /// <summary>
    /// Types in the default xmlns are looked up only in these four namespaces of the two assemblies
    /// below, unlike MAUI, which maps that xmlns to CLR namespaces through the XmlnsDefinition
    /// attributes its assemblies declare.
    /// </summary>
    static readonly string[] MauiNamespaces = { "Microsoft.Maui.Controls", "Microsoft.Maui.Controls.Shapes", "Microsoft.Maui.Graphics", "Microsoft.Maui" };
    static readonly Assembly[] MauiAssemblies = { typeof(BindableObject).Assembly, typeof(Color).Assembly };
    static readonly Dictionary<string, Type> XTypes = new()
    {
        ["String"] = typeof(string), ["Int32"] = typeof(int), ["Int64"] = typeof(long), ["Double"] = typeof(double),
        ["Single"] = typeof(float), ["Boolean"] = typeof(bool), ["Char"] = typeof(char), ["Byte"] = typeof(byte),
        ["Decimal"] = typeof(decimal), ["TimeSpan"] = typeof(TimeSpan), ["Object"] = typeof(object), ["Array"] = typeof(Array),
    };
    // members that only change looks: dropped when the stand-in lacks them or their value has no conversion
    static readonly HashSet<string> Looks = new()
    {
        "BackgroundColor", "Background", "Stroke", "StrokeThickness", "StrokeShape", "TextColor", "BorderColor", "BorderWidth",
        "FontSize", "FontAttributes", "FontFamily", "Margin", "Padding", "WidthRequest", "HeightRequest", "MinimumWidthRequest",
        "MinimumHeightRequest", "MaximumWidthRequest", "MaximumHeightRequest", "HorizontalOptions", "VerticalOptions",
        "HorizontalTextAlignment", "VerticalTextAlignment", "Scale", "Opacity", "Source", "Icon", "CornerRadius", "Orientation",
        "ItemSpacing", "ItemsLayout", "FlyoutBackgroundColor", "Style", "RowDefinitions", "ColumnDefinitions", "Height", "Width", "Color",
    };
    static readonly ConcurrentDictionary<XName, Type> types = new();

    readonly object root;
    readonly XamlFiles files;
    XamlFile file;

    public XamlBuilder(object root, XamlFiles files, XamlFile file) => (this.root, this.files, this.file) = (root, files, file);

    /// <summary>Applies e's attributes and children to target; up holds the objects being built around it (for StaticResource).</summary>
    public void Fill(object target, XElement e, List<object> up, HashSet<string> done = null)
    {
        up = new List<object>(up) { target };
        if (e.Attribute(X + "Name") is { } xname && target is Element el)
            el.XName = xname.Value;
        if (target is ResourceDictionary srd && e.Attribute("Source") is { } src)
        {
            var prev = file;
            file = files.Find(src.Value, file, src);
            try { Fill(srd, file.Root, up); }
            finally { file = prev; }
        }
        foreach (var a in e.Attributes().OrderBy(a => a.Name.LocalName is "TargetType" or "Property" ? 0 : 1))
        {
            if (a.IsNamespaceDeclaration || a.Name.Namespace == X || done?.Contains(a.Name.LocalName) == true) continue;
            if (target is ResourceDictionary && a.Name.LocalName == "Source") continue;
            SetAttribute(target, a, up);
        }
        var content = ContentProperty(target.GetType());
        foreach (var c in e.Elements())
        {
            var dot = c.Name.LocalName.IndexOf('.');
            if (dot > 0)
                SetPropertyElement(target, c, c.Name.LocalName[(dot + 1)..], up);
            else if (target is ResourceDictionary rd)
                AddResource(rd, c, Create(c, up));
            else if (content != null)
                Assign(target, Prop(target.GetType(), content), Create(c, up), c);
            else
                throw Fail($"{target.GetType().Name} has no content property for <{c.Name.LocalName}>", c);
        }
        if (!e.HasElements && content != null && !string.IsNullOrWhiteSpace(e.Value))
            Assign(target, Prop(target.GetType(), content), e.Value.Trim(), e);
    }

    /// <summary>Builds the object an element stands for (null for a looks-only Setter the stand-in can't apply).</summary>
    object Create(XElement e, List<object> up)
    {
        var t = TypeOf(e.Name, e);
        if (t == typeof(Array))
        {
            var it = Eval(e.Attribute("Type") ?? throw Fail("x:Array needs Type", e), up) is Type ty ? ty : TypeName(e.Attribute("Type").Value, e);
            var items = e.Elements().Select(c => Convert(Create(c, up), it, c)).ToArray();
            var arr = Array.CreateInstance(it, items.Length);
            Array.Copy(items, arr, items.Length);
            return arr;
        }
        if (t == typeof(DataTemplate))
        {
            var child = e.Elements().Single();
            Create(child, up);      // types, handlers and resource keys are checked now, as a load would
            return new DataTemplate(() => Create(child, up));
        }
        if (typeof(Setter).IsAssignableFrom(t))
            return MakeSetter(e, up);
        if (!e.HasElements && ContentProperty(t) == null && (t == typeof(string) || !string.IsNullOrWhiteSpace(e.Value)))
            return ConvertString(e.Value.Trim(), t, e);
        var done = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var obj = New(t, e, up, done);
        Fill(obj, e, up, done);
        return obj;
    }

    /// <summary>Parameterless, or the constructor whose parameters all have attributes of their names (Style(Type targetType), LinearItemsLayout(orientation)).</summary>
    object New(Type t, XElement e, List<object> up, HashSet<string> done)
    {
        if (t.IsAbstract) throw Fail($"{t.Name} is abstract", e);
        var attrs = e.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace == XNamespace.None).ToList();
        foreach (var ctor in t.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
        {
            var ps = ctor.GetParameters();
            var args = ps.Select(p => attrs.FirstOrDefault(a => string.Equals(a.Name.LocalName, p.Name, StringComparison.OrdinalIgnoreCase))).ToList();
            if (args.Any(a => a == null)) continue;
            args.ForEach(a => done.Add(a.Name.LocalName));
            return ctor.Invoke(ps.Select((p, i) => Convert(Eval(args[i], up), p.ParameterType, args[i])).ToArray());
        }
        if (t.IsValueType) return Activator.CreateInstance(t);
        throw Fail($"{t.Name} has no constructor to use", e);
    }

    Setter MakeSetter(XElement e, List<object> up)
    {
        var name = (string)e.Attribute("Property") ?? throw Fail("Setter needs Property", e);
        var target = TargetTypeOf(up) ?? throw Fail("Setter outside a Style or Trigger with a TargetType", e);
        var raw = e.Attribute("Value") is { } va ? Eval(va, up) : null;
        var bp = Bindable(target, name);
        if (bp == null)
            return Looks.Contains(name) ? null : throw Fail($"{target.Name} has no bindable property {name}", e);
        object value;
        try { value = Convert(raw, bp.ReturnType, e); }
        catch (XamlParseException) when (Looks.Contains(name)) { return null; }
        return new Setter { Property = bp, Value = value };
    }

    void SetPropertyElement(object target, XElement c, string name, List<object> up)
    {
        var pi = Prop(target.GetType(), name);
        if (pi == null)
        {
            foreach (var cc in c.Elements()) Create(cc, up);
            if (Looks.Contains(name)) return;
            throw Fail($"{target.GetType().Name} has no property {name}", c);
        }
        var cur = pi.GetValue(target);
        foreach (var cc in c.Elements())
        {
            if (cur is ResourceDictionary rd)
            {
                if (typeof(ResourceDictionary).IsAssignableFrom(TypeOf(cc.Name, cc))) Fill(rd, cc, up);
                else AddResource(rd, cc, Create(cc, up));
            }
            else
                Assign(target, pi, Create(cc, up), cc);
        }
    }

    /// <summary>Sets a property, or adds to the collection it holds (Children, GestureRecognizers, Triggers, Setters...).</summary>
    void Assign(object target, PropertyInfo pi, object value, XObject at)
    {
        if (value == null) return;
        var cur = pi.CanRead ? pi.GetValue(target) : null;
        if (cur != null && !pi.PropertyType.IsInstanceOfType(value) && TryAdd(cur, value)) return;
        if (!pi.CanWrite) throw Fail($"{pi.DeclaringType.Name}.{pi.Name} is read-only", at);
        pi.SetValue(target, Convert(value, pi.PropertyType, at));
    }

    static bool TryAdd(object collection, object item)
    {
        if (collection is string || collection.GetType().IsArray) return false;
        if (collection is IList list) { list.Add(item); return true; }
        var add = collection.GetType().GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(item));
        add?.Invoke(collection, new[] { item });
        return add != null;
    }

    void AddResource(ResourceDictionary rd, XElement c, object value)
    {
        if (value == null) return;
        if ((string)c.Attribute(X + "Key") is { } key) rd.Add(key, value);
        else if (value is Style style) rd.Add(style);
        else if (value is ResourceDictionary merged) rd.MergedDictionaries.Add(merged);
        else throw Fail($"<{c.Name.LocalName}> in a ResourceDictionary needs x:Key", c);
    }

    void SetAttribute(object obj, XAttribute a, List<object> up)
    {
        var t = obj.GetType();
        var name = a.Name.LocalName;
        var dot = name.IndexOf('.');
        if (dot > 0)
        {
            var owner = TypeOf(XName.Get(name[..dot], a.Parent.GetDefaultNamespace().NamespaceName), a);
            name = name[(dot + 1)..];
            if (!owner.IsInstanceOfType(obj) || Prop(t, name) == null) { SetAttached(owner, name, obj, a, up); return; }
        }
        var pi = Prop(t, name);
        if (pi == null && t.GetEvent(name) is { } ev) { Hook(obj, ev, a); return; }
        var bp = Bindable(t, name);
        var ptype = pi?.PropertyType ?? bp?.ReturnType;
        var looks = Looks.Contains(name);
        var v = ptype == typeof(BindableProperty)
            ? Bindable(TargetTypeOf(up) ?? throw Fail("Property needs a TargetType", a), a.Value) ?? throw Fail($"no bindable property {a.Value}", a)
            : Eval(a, up);
        if (name == "Value" && Prop(t, "Property")?.GetValue(obj) is BindableProperty target)
            ptype = target.ReturnType;      // Trigger Value="mute" as ClassId's type
        try
        {
            if (v is BindingBase b && (ptype == null || !ptype.IsInstanceOfType(b)))
            {
                if (bp == null || obj is not BindableObject bo) throw Fail($"{t.Name} has no bindable property {name}", a);
                if (b.FallbackValue is string fs && bp.ReturnType != typeof(string) && bp.ReturnType != typeof(object))
                    b.FallbackValue = ConvertString(fs, bp.ReturnType, a);
                bo.SetBinding(bp, b);
                return;
            }
            if (ptype == null)
            {
                // MAUI's loader throws for an attribute naming a member the type lacks, or a value
                // it cannot convert, whatever the name; this stub instead skips any name in Looks
                // silently, so a misspelt or unsupported look never surfaces as an error.
                if (looks) return;
                throw Fail($"{t.Name} has no property or event {name}", a);
            }
            object val;
            try { val = Convert(v, ptype, a); }
            catch (XamlParseException) when (looks) { return; }
            if (pi != null && pi.CanWrite) pi.SetValue(obj, val);
            else if (bp != null && obj is BindableObject bo) bo.SetValue(bp, val);
            else if (!looks) throw Fail($"{t.Name}.{name} is read-only", a);
        }
        catch (Exception ex) when (ex is not XamlParseException)
        {
            throw Fail($"setting {t.Name}.{name}: {ex.GetBaseException().Message}", a, ex);
        }
    }

    /// <summary>Grid.Row and the like: set when the owner has a static SetX; otherwise (layout only, Shell.FlyoutBehavior) dropped.</summary>
    void SetAttached(Type owner, string name, object obj, XAttribute a, List<object> up)
    {
        var v = Eval(a, up);
        var m = owner.GetMethod("Set" + name, BindingFlags.Public | BindingFlags.Static);
        var ps = m?.GetParameters();
        // Without a matching static setter the value is dropped, and a value that fails to convert
        // is dropped too; MAUI's loader would raise a XamlParseException for either.
        if (ps is not { Length: 2 } || !ps[0].ParameterType.IsInstanceOfType(obj)) return;
        object val;
        try { val = Convert(v, ps[1].ParameterType, a); }
        catch (XamlParseException) { return; }
        m.Invoke(null, new[] { obj, val });
    }

    /// <summary>An event bound to the x:Class root's method of that name.</summary>
    void Hook(object obj, EventInfo ev, XAttribute a)
    {
        for (var t = root.GetType(); t != null; t = t.BaseType)
            foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(m => m.Name == a.Value))
                if (Delegate.CreateDelegate(ev.EventHandlerType, root, m, false) is { } d)
                {
                    ev.AddEventHandler(obj, d);
                    return;
                }
        throw Fail($"no method {a.Value} on {root.GetType().FullName} that can handle {obj.GetType().Name}.{ev.Name}", a);
    }

    object Eval(XAttribute a, List<object> up) => Eval(a.Value, a.Parent, up, a);

    object Eval(string s, XElement scope, List<object> up, XObject at)
    {
        if (!s.TrimStart().StartsWith('{')) return s;
        s = s.Trim();
        if (s.StartsWith("{}")) return s[2..];
        if (!s.EndsWith('}')) throw Fail($"unclosed markup extension {s}", at);
        var inner = s[1..^1].Trim();
        var end = inner.IndexOfAny(new[] { ' ', '\t', '\r', '\n', ',' });
        var ext = end < 0 ? inner : inner[..end];
        var args = Args(end < 0 ? "" : inner[end..]);
        string Positional() => args.FirstOrDefault(p => p.Key == null).Value;
        string Named(string k) => args.FirstOrDefault(p => p.Key == k).Value;
        var colon = ext.IndexOf(':');
        var ns = colon < 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(ext[..colon]);
        // Only these markup extensions are known, unlike MAUI, which also resolves
        // DynamicResource, x:Static, x:Reference, OnPlatform, TemplateBinding and RelativeSource,
        // and any custom class implementing IMarkupExtension; here each of those throws.
        switch (ns == X ? "x:" + ext[(colon + 1)..] : ext)
        {
            case "Binding":
                var b = new Binding(Positional() ?? Named("Path") ?? ".");
                foreach (var (k, v) in args.Where(p => p.Key != null && p.Key != "Path"))
                {
                    var pi = Prop(typeof(Binding), k) ?? throw Fail($"Binding has no {k}", at);
                    pi.SetValue(b, Convert(Eval(v, scope, up, at), pi.PropertyType, at));
                }
                return b;
            case "StaticResource":
                var key = Positional() ?? Named("Key");
                return FindResource(key, up) ?? throw Fail($"StaticResource not found for key {key}", at);
            case "DataTemplate":
                return new DataTemplate(TypeName(Positional(), scope));
            // MAUI picks the value for the idiom of the device it runs on; this stub always takes
            // Desktop, else Default, and gives null when neither is given, so Phone or Tablet
            // values are never used.
            case "OnIdiom":
                var pick = Named("Desktop") ?? Named("Default");
                return pick == null ? null : Eval(pick, scope, up, at);
            case "x:Type":
                return TypeName(Positional() ?? Named("TypeName"), scope);
            case "x:Null":
                return null;
            default:
                throw Fail($"markup extension {ext} is not known", at);
        }
    }

    /// <summary>"a, K=V, K='x, y', C={StaticResource k}" → (null,a), (K,V), ...</summary>
    static List<(string Key, string Value)> Args(string s)
    {
        var parts = new List<string>();
        int depth = 0, start = 0;
        char quote = '\0';
        for (var i = 0; i < s.Length; i++)
        {
            var ch = s[i];
            if (quote != '\0') { if (ch == quote) quote = '\0'; }
            else if (ch is '\'' or '"') quote = ch;
            else if (ch == '{') depth++;
            else if (ch == '}') depth--;
            else if (ch == ',' && depth == 0) { parts.Add(s[start..i]); start = i + 1; }
        }
        parts.Add(s[start..]);
        return parts.Select(p => p.Trim()).Where(p => p.Length > 0).Select(p =>
        {
            var eq = p.IndexOf('=');
            var brace = p.IndexOf('{');
            return eq > 0 && (brace < 0 || eq < brace) ? (p[..eq].Trim(), Unquote(p[(eq + 1)..].Trim())) : ((string)null, Unquote(p));
        }).ToList();
    }

    static string Unquote(string s) => s.Length >= 2 && (s[0] is '\'' or '"') && s[^1] == s[0] ? s[1..^1] : s;

    /// <summary>StaticResource: the objects being built around (innermost first), then Application.Current.Resources.</summary>
    static object FindResource(string key, List<object> up)
    {
        for (var i = up.Count - 1; i >= 0; i--)
        {
            var rd = up[i] as ResourceDictionary
                ?? up[i].GetType().GetProperties().FirstOrDefault(p => p.Name == "Resources" && typeof(ResourceDictionary).IsAssignableFrom(p.PropertyType))?.GetValue(up[i]) as ResourceDictionary;
            if (rd != null && Lookup(rd, key, out var v)) return v;
        }
        return Application.Current?.Resources is { } app && Lookup(app, key, out var av) ? av : null;
    }

    static bool Lookup(ResourceDictionary rd, string key, out object value)
    {
        if (rd.TryGetValue(key, out value)) return true;
        foreach (var m in rd.MergedDictionaries.Reverse())
            if (Lookup(m, key, out value)) return true;
        return false;
    }

    static Type TargetTypeOf(List<object> up)
    {
        for (var i = up.Count - 1; i >= 0; i--)
            if (Prop(up[i].GetType(), "TargetType")?.GetValue(up[i]) is Type t) return t;
        return null;
    }

    static string ContentProperty(Type t) => t.GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;

    static PropertyInfo Prop(Type t, string name)
    {
        for (var x = t; x != null; x = x.BaseType)
            if (x.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly) is { } p) return p;
        return null;
    }

    static BindableProperty Bindable(Type t, string name)
    {
        const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly;
        for (var x = t; x != null; x = x.BaseType)
            if ((x.GetField(name + "Property", flags)?.GetValue(null) ?? x.GetProperty(name + "Property", flags)?.GetValue(null)) is BindableProperty bp)
                return bp;
        return null;
    }

    Type TypeName(string qname, XElement scope)
    {
        var colon = qname.IndexOf(':');
        var ns = colon < 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(qname[..colon]) ?? throw Fail($"xmlns prefix of {qname} not declared", scope);
        return TypeOf(ns + qname[(colon + 1)..], scope);
    }

    /// <summary>Default xmlns → Controls, Controls.Shapes, Graphics, Maui; x: → primitives; clr-namespace:NS[;assembly=A].</summary>
    Type TypeOf(XName name, XObject at)
    {
        if (types.TryGetValue(name, out var known)) return known;
        Type t = null;
        var ns = name.NamespaceName;
        if (name.Namespace == X)
            XTypes.TryGetValue(name.LocalName, out t);
        else if (ns == MauiNs)
            t = MauiNamespaces.SelectMany(n => MauiAssemblies.Select(a => a.GetType(n + "." + name.LocalName))).FirstOrDefault(x => x != null);
        else if (ns.StartsWith("clr-namespace:"))
        {
            var parts = ns["clr-namespace:".Length..].Split(';');
            var full = parts[0].Trim() + "." + name.LocalName;
            var asmName = parts.Skip(1).Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("assembly="))?["assembly=".Length..];
            Assembly named = null;
            if (asmName != null) try { named = Assembly.Load(asmName); } catch (IOException) { }
            t = new[] { named, root.GetType().Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies())
                .Where(a => a != null).Select(a => a.GetType(full)).FirstOrDefault(x => x != null);
        }
        if (t == null) throw Fail($"type {name.LocalName} not found in xmlns {ns}", at);
        return types[name] = t;
    }

    object Convert(object v, Type t, XObject at)
    {
        var u = Nullable.GetUnderlyingType(t) ?? t;
        if (v == null) return t.IsValueType && u == t ? Activator.CreateInstance(t) : null;
        if (t.IsInstanceOfType(v)) return v;
        if (v is string s) return ConvertString(s, t, at);
        try
        {
            if (Implicit(v.GetType(), u) is { } op) return op.Invoke(null, new[] { v });     // Color → Brush
            if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(u)) return System.Convert.ChangeType(v, u, CultureInfo.InvariantCulture);
        }
        catch (Exception ex) when (ex is not XamlParseException)
        {
            throw Fail($"cannot convert {v.GetType().Name} to {u.Name}", at, ex);
        }
        throw Fail($"cannot convert {v.GetType().Name} to {u.Name}", at);
    }

    /// <summary>The attribute formats the app's files use: text, bool (Visible/Collapse), numbers, enums, Type, Color, Brush,
    /// LayoutOptions / GridLength names, Thickness and CornerRadius lists, "N*", image names. Others (StrokeShape "RoundRectangle 7",
    /// RowDefinitions="Auto,*") only change looks and are dropped.</summary>
    object ConvertString(string s, Type t, XObject at)
    {
        var u = Nullable.GetUnderlyingType(t) ?? t;
        var scope = at as XElement ?? at.Parent;
        try
        {
            if (u == typeof(string) || u == typeof(object)) return s;
            // MAUI's bool conversion accepts only true and false; this stub also reads visible as
            // true and collapse, collapsed or hidden as false, so files relying on those words
            // would fail to load under MAUI.
            if (u == typeof(bool))
                return s.ToLowerInvariant() switch
                {
                    "true" or "visible" => true,
                    "false" or "collapse" or "collapsed" or "hidden" => false,
                    _ => throw Fail($"\"{s}\" is not a bool", at),
                };
            if (u.IsEnum) return Enum.Parse(u, s, true);
            if (u == typeof(Type)) return TypeName(s, scope);
            if (u.IsPrimitive || u == typeof(decimal)) return System.Convert.ChangeType(s, u, CultureInfo.InvariantCulture);
            if (u == typeof(Color)) return Color.Parse(s);
            // MAUI converts attribute text through the TypeConverter declared on the property or
            // its type; this stub instead tries static members by name, a constructor taking one
            // double per number, a star length, an implicit operator from string and a Color, in
            // that order, and throws when none applies.
            var mname = s == "*" ? "Star" : s;     // GridLength.Star, .Auto; LayoutOptions.Start...
            var member = (object)u.GetProperty(mname, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase) ?? u.GetField(mname, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (member is PropertyInfo sp && u.IsAssignableFrom(sp.PropertyType)) return sp.GetValue(null);
            if (member is FieldInfo sf && u.IsAssignableFrom(sf.FieldType)) return sf.GetValue(null);
            var words = s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var nums = words.Select(w => double.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : double.NaN).ToArray();
            if (nums.Length > 0 && !nums.Any(double.IsNaN)
                && u.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == nums.Length && c.GetParameters().All(p => p.ParameterType == typeof(double))) is { } nc)
                return nc.Invoke(nums.Cast<object>().ToArray());
            if (s.EndsWith('*') && double.TryParse(s[..^1], NumberStyles.Float, CultureInfo.InvariantCulture, out var stars)
                && u.GetConstructors().Select(c => c.GetParameters()).FirstOrDefault(p => p.Length == 2 && p[0].ParameterType == typeof(double) && p[1].ParameterType.IsEnum) is { } sc)
                return Activator.CreateInstance(u, stars, Enum.Parse(sc[1].ParameterType, "Star"));
            if (Implicit(typeof(string), u) is { } op) return op.Invoke(null, new object[] { s });
            if (!u.IsValueType && Color.TryParse(s, out var color)) return Convert(color, u, at);
        }
        catch (Exception ex) when (ex is not XamlParseException)
        {
            throw Fail($"cannot convert \"{s}\" to {u.Name}", at, ex.GetBaseException());
        }
        throw Fail($"cannot convert \"{s}\" to {u.Name}", at);
    }

    static MethodInfo Implicit(Type from, Type to) =>
        to.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(from.GetMethods(BindingFlags.Public | BindingFlags.Static))
            .FirstOrDefault(m => m.Name == "op_Implicit" && to.IsAssignableFrom(m.ReturnType) && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));

    XamlParseException Fail(string message, XObject at, Exception inner = null) => new($"{file.Name}: {message}", at, inner);
}

// Stand-in for the Xamarin.Forms XAML runtime loader (Xamarin.Forms.Xaml): builds the element tree a .xaml describes onto the
// object whose InitializeComponent() calls LoadFromXaml. Elements by xmlns (clr-namespace mapping), attributes through the
// value converters, attached properties, property elements, content properties, x:Name, resources with x:Key,
// {StaticResource}, {x:Static}, {x:Reference}, {Binding}, {OnPlatform} (the Android value), DataTemplate (built lazily each
// time the template is used) and event handlers wired to the code-behind's methods.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    [Flags]
    public enum XamlCompilationOptions
    {
        Skip = 1 << 0,
        Compile = 1 << 1,
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions)
        {
            XamlCompilationOptions = xamlCompilationOptions;
        }

        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute([System.Runtime.CompilerServices.CallerFilePath] string filePath = "")
        {
            FilePath = filePath;
        }

        public string FilePath { get; private set; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message)
        {
        }

        public XamlParseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public static class Extensions
    {
        /// <summary>Loads the XAML embedded in callingType's assembly under the name callingType.FullName + ".xaml".</summary>
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            var name = callingType.FullName + ".xaml";
            using (var stream = callingType.Assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    throw new XamlParseException("No embedded XAML resource " + name);
                }
                using (var reader = new StreamReader(stream))
                {
                    return LoadFromXaml(view, reader.ReadToEnd());
                }
            }
        }

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
        {
            XamlLoader.Load(view, xaml);
            return view;
        }
    }

    static class XamlLoader
    {
        const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        sealed class Context
        {
            public object Root;
            public Dictionary<string, object> Names = new Dictionary<string, object>();
            public List<object> Ancestors = new List<object>();
            public List<Action> Deferred = new List<Action>();

            public void Finish()
            {
                foreach (var a in Deferred)
                {
                    a();
                }
                Deferred.Clear();
            }

            public object Reference(string name)
            {
                object o;
                if (!Names.TryGetValue(name, out o))
                {
                    throw new XamlParseException("x:Reference: no element named " + name);
                }
                return o;
            }
        }

        public static void Load(object root, string xaml)
        {
            var doc = XDocument.Parse(xaml);
            var ctx = new Context { Root = root };
            var element = root as Element;
            if (element != null)
            {
                element.NameScope = ctx.Names;
            }
            Fill(root, doc.Root, ctx);
            ctx.Finish();
        }

        static object LoadTemplate(XElement node, Context parent)
        {
            var ctx = new Context { Root = parent.Root, Ancestors = new List<object>(parent.Ancestors) };
            var value = CreateValue(node, ctx);
            var element = value as Element;
            if (element != null)
            {
                element.NameScope = ctx.Names;
            }
            ctx.Finish();
            return value;
        }

        static object CreateValue(XElement node, Context ctx)
        {
            var type = ResolveType(node.Name);
            if (type == typeof(DataTemplate))
            {
                var content = node.Elements().FirstOrDefault();
                return content == null ? new DataTemplate() : new DataTemplate(() => LoadTemplate(content, ctx));
            }
            // Objects are only built through a parameterless constructor, so x:Arguments and
            // x:FactoryMethod, which Xamarin.Forms honours, have no effect here.
            var obj = Activator.CreateInstance(type);
            Fill(obj, node, ctx);
            return obj;
        }

        static void Fill(object obj, XElement node, Context ctx)
        {
            ctx.Ancestors.Add(obj);
            foreach (var a in node.Attributes())
            {
                SetAttribute(obj, a, ctx);
            }
            foreach (var child in node.Elements())
            {
                if (child.Name.LocalName.Contains("."))
                {
                    var propName = child.Name.LocalName.Substring(child.Name.LocalName.LastIndexOf('.') + 1);
                    SetContent(obj, propName, child.Elements().ToList(), ctx);
                }
                else if (obj is ResourceDictionary)
                {
                    var key = (string)child.Attribute(XName.Get("Key", XNs));
                    ((ResourceDictionary)obj)[key] = CreateValue(child, ctx);
                }
                else if (obj is IList && !(obj is Element))
                {
                    ((IList)obj).Add(CreateValue(child, ctx));
                }
                else
                {
                    SetContent(obj, ContentPropertyOf(obj.GetType()), new List<XElement> { child }, ctx);
                }
            }
            if (!node.HasElements && !string.IsNullOrWhiteSpace(node.Value) && ContentPropertyOf(obj.GetType()) != null)
            {
                SetMember(obj, ContentPropertyOf(obj.GetType()), node.Value.Trim(), node, ctx);
            }
            ctx.Ancestors.RemoveAt(ctx.Ancestors.Count - 1);
        }

        static string ContentPropertyOf(Type type)
        {
            var attr = type.GetCustomAttribute<ContentPropertyAttribute>(true);
            return attr == null ? null : attr.Name;
        }

        // A property element or content: a collection property gets the children added; any other property gets the child.
        static void SetContent(object obj, string propName, List<XElement> children, Context ctx)
        {
            if (propName == null)
            {
                throw new XamlParseException("No content property on " + obj.GetType().FullName);
            }
            var prop = FindProperty(obj.GetType(), propName);
            if (prop == null)
            {
                throw new XamlParseException("No property " + propName + " on " + obj.GetType().FullName);
            }
            var current = prop.GetValue(obj);
            foreach (var child in children)
            {
                var value = CreateValue(child, ctx);
                var dict = current as ResourceDictionary;
                if (dict != null && !(value is ResourceDictionary))
                {
                    dict[(string)child.Attribute(XName.Get("Key", XNs))] = value;
                }
                else if (current is IList && !prop.PropertyType.IsInstanceOfType(value))
                {
                    ((IList)current).Add(value);
                }
                else
                {
                    prop.SetValue(obj, XamlValues.ConvertTo(value, prop.PropertyType, propName));
                    current = prop.GetValue(obj);
                }
            }
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null)
                {
                    return p;
                }
            }
            return null;
        }

        static void SetAttribute(object obj, XAttribute a, Context ctx)
        {
            if (a.IsNamespaceDeclaration)
            {
                return;
            }
            var local = a.Name.LocalName;
            if (a.Name.NamespaceName == XNs)
            {
                if (local == "Name")
                {
                    ctx.Names[a.Value] = obj;
                    var e = obj as Element;
                    if (e != null && e.StyleId == null)
                    {
                        e.StyleId = a.Value;
                    }
                }
                // Every x: attribute other than x:Name is skipped at this point, including
                // x:TypeArguments, x:Arguments and x:FactoryMethod; x:Key is read only by the
                // dictionary code in Fill and SetContent.
                return;
            }
            if (local.Contains("."))
            {
                var ns = a.Name.Namespace == XNamespace.None ? a.Parent.GetDefaultNamespace() : a.Name.Namespace;
                var ownerType = ResolveType(ns + local.Substring(0, local.LastIndexOf('.')));
                SetAttached(obj, ownerType, local.Substring(local.LastIndexOf('.') + 1), a.Value, a.Parent, ctx);
                return;
            }
            SetMember(obj, local, a.Value, a.Parent, ctx);
        }

        static void SetAttached(object obj, Type ownerType, string name, string text, XElement node, Context ctx)
        {
            var setter = ownerType.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "Set" + name && m.GetParameters().Length == 2);
            if (setter != null)
            {
                var ptype = setter.GetParameters()[1].ParameterType;
                setter.Invoke(null, new[] { obj, Value(text, ptype, name, node, ctx) });
                return;
            }
            var field = ownerType.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static);
            if (field == null)
            {
                throw new XamlParseException("No attached property " + ownerType.Name + "." + name);
            }
            var bp = (BindableProperty)field.GetValue(null);
            ((BindableObject)obj).SetValue(bp, Value(text, bp.ReturnType, name, node, ctx));
        }

        static void SetMember(object obj, string name, string text, XElement node, Context ctx)
        {
            var type = obj.GetType();
            var evt = type.GetEvent(name, BindingFlags.Public | BindingFlags.Instance);
            if (evt != null)
            {
                evt.AddEventHandler(obj, Handler(evt.EventHandlerType, text, ctx.Root));
                return;
            }
            var prop = FindProperty(type, name);
            BindableProperty bp = null;
            if (prop == null)
            {
                var field = type.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                bp = field == null ? null : field.GetValue(null) as BindableProperty;
                if (bp == null)
                {
                    throw new XamlParseException("No property " + name + " on " + type.FullName);
                }
            }
            var ptype = prop != null ? prop.PropertyType : bp.ReturnType;
            var markup = IsMarkup(text) ? ParseMarkup(text) : null;
            if (markup != null && markup.Name == "Binding")
            {
                var binding = MakeBinding(markup, node, ctx);
                string sourceRef;
                if (markup.Named.TryGetValue("Source", out sourceRef) && IsMarkup(sourceRef) && ParseMarkup(sourceRef).Name == "x:Reference")
                {
                    var refName = ParseMarkup(sourceRef).Positional;
                    ctx.Deferred.Add(() =>
                    {
                        binding.Source = ctx.Reference(refName);
                        ((BindableObject)obj).SetBinding(name, binding, bp);
                    });
                }
                else
                {
                    ((BindableObject)obj).SetBinding(name, binding, bp);
                }
                return;
            }
            if (markup != null && markup.Name == "x:Reference")
            {
                var refName = markup.Positional;
                ctx.Deferred.Add(() => Assign(obj, prop, bp, ctx.Reference(refName)));
                return;
            }
            Assign(obj, prop, bp, Value(text, ptype, name, node, ctx));
        }

        static void Assign(object obj, PropertyInfo prop, BindableProperty bp, object value)
        {
            if (prop != null)
            {
                prop.SetValue(obj, XamlValues.ConvertTo(value, prop.PropertyType, prop.Name));
            }
            else
            {
                ((BindableObject)obj).SetValue(bp, XamlValues.ConvertTo(value, bp.ReturnType, bp.PropertyName));
            }
        }

        static Delegate Handler(Type delegateType, string methodName, object root)
        {
            for (var t = root.GetType(); t != null; t = t.BaseType)
            {
                var method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == 2);
                if (method != null)
                {
                    return Delegate.CreateDelegate(delegateType, root, method);
                }
            }
            throw new XamlParseException("No method " + methodName + " on " + root.GetType().FullName);
        }

        static object Value(string text, Type type, string name, XElement node, Context ctx)
        {
            if (IsMarkup(text))
            {
                return XamlValues.ConvertTo(ProvideValue(ParseMarkup(text), type, node, ctx), type, name);
            }
            if (text.StartsWith("{}", StringComparison.Ordinal))
            {
                text = text.Substring(2);
            }
            return XamlValues.FromString(text, Nullable.GetUnderlyingType(type) ?? type, name);
        }

        // ---- markup extensions ----

        sealed class Markup
        {
            public string Name;
            public string Positional;
            public Dictionary<string, string> Named = new Dictionary<string, string>();
        }

        static bool IsMarkup(string text)
        {
            return text != null && text.StartsWith("{", StringComparison.Ordinal) && !text.StartsWith("{}", StringComparison.Ordinal)
                && text.TrimEnd().EndsWith("}", StringComparison.Ordinal);
        }

        static Markup ParseMarkup(string text)
        {
            var body = text.Trim();
            body = body.Substring(1, body.Length - 2).Trim();
            var m = new Markup();
            var space = body.IndexOfAny(new[] { ' ', '\t', '\r', '\n' });
            m.Name = space < 0 ? body : body.Substring(0, space);
            var rest = space < 0 ? "" : body.Substring(space + 1);
            foreach (var part in SplitTopLevel(rest))
            {
                var eq = TopLevelIndexOf(part, '=');
                if (eq < 0)
                {
                    m.Positional = Unquote(part);
                }
                else
                {
                    m.Named[part.Substring(0, eq).Trim()] = Unquote(part.Substring(eq + 1));
                }
            }
            return m;
        }

        static string Unquote(string s)
        {
            s = s.Trim();
            if (s.Length >= 2 && (s[0] == '\'' || s[0] == '"') && s[s.Length - 1] == s[0])
            {
                return s.Substring(1, s.Length - 2);
            }
            return s;
        }

        static int TopLevelIndexOf(string s, char c)
        {
            int depth = 0;
            char quote = '\0';
            for (int i = 0; i < s.Length; i++)
            {
                var ch = s[i];
                if (quote != '\0')
                {
                    if (ch == quote)
                    {
                        quote = '\0';
                    }
                }
                else if (ch == '\'' || ch == '"')
                {
                    quote = ch;
                }
                else if (ch == '{')
                {
                    depth++;
                }
                else if (ch == '}')
                {
                    depth--;
                }
                else if (ch == c && depth == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        static List<string> SplitTopLevel(string s)
        {
            var parts = new List<string>();
            while (s.Trim().Length > 0)
            {
                var i = TopLevelIndexOf(s, ',');
                if (i < 0)
                {
                    parts.Add(s.Trim());
                    break;
                }
                parts.Add(s.Substring(0, i).Trim());
                s = s.Substring(i + 1);
            }
            return parts;
        }

        static object MarkupValue(string text, Type type, XElement node, Context ctx)
        {
            return IsMarkup(text) ? ProvideValue(ParseMarkup(text), type, node, ctx) : text;
        }

        static Binding MakeBinding(Markup m, XElement node, Context ctx)
        {
            var b = new Binding();
            string v;
            // Only Path, or else the positional argument, and Converter are read here; Mode,
            // StringFormat, ConverterParameter and the other named arguments are dropped, whereas
            // Xamarin.Forms applies them to the binding.
            b.Path = m.Named.TryGetValue("Path", out v) ? v : m.Positional;
            if (m.Named.TryGetValue("Converter", out v))
            {
                b.Converter = (IValueConverter)MarkupValue(v, typeof(IValueConverter), node, ctx);
            }
            return b;
        }

        static object ProvideValue(Markup m, Type type, XElement node, Context ctx)
        {
            switch (m.Name)
            {
                case "x:Null":
                    return null;
                case "x:Static":
                    return StaticMember(m.Positional ?? m.Named["Member"], node);
                case "x:Type":
                    return ResolveType(PrefixedName(m.Positional ?? m.Named["TypeName"], node));
                case "x:Reference":
                    return ctx.Reference(m.Positional ?? m.Named["Name"]);
                case "StaticResource":
                // DynamicResource is resolved once, exactly like StaticResource, so later changes
                // to the dictionary entry never reach the property, unlike Xamarin.Forms, which
                // keeps a dynamic resource updated.
                case "DynamicResource":
                    return Resource(m.Positional ?? m.Named["Key"], ctx);
                case "OnPlatform":
                    {
                        string v;
                        // Only the Android entry, then Default, is consulted whatever the running
                        // platform; Xamarin.Forms picks the entry for Device.RuntimePlatform, so
                        // iOS or UWP values written in the XAML are never used by this stub.
                        if (!m.Named.TryGetValue("Android", out v) && !m.Named.TryGetValue("Default", out v))
                        {
                            return null;
                        }
                        return IsMarkup(v) ? ProvideValue(ParseMarkup(v), type, node, ctx) : XamlValues.FromString(v, Nullable.GetUnderlyingType(type) ?? type, null);
                    }
                case "Binding":
                    return MakeBinding(m, node, ctx);
            }
            // Only the extension names listed above are known; any other, including custom markup
            // extension classes that Xamarin.Forms would instantiate by type name, throws.
            throw new XamlParseException("Unknown markup extension {" + m.Name + "}");
        }

        static object Resource(string key, Context ctx)
        {
            for (int i = ctx.Ancestors.Count - 1; i >= 0; i--)
            {
                var a = ctx.Ancestors[i];
                var dict = a is VisualElement ? ((VisualElement)a).Resources : a is Application ? ((Application)a).Resources : a as ResourceDictionary;
                if (dict != null && dict.ContainsKey(key))
                {
                    return dict[key];
                }
            }
            if (Application.Current != null && Application.Current.Resources.ContainsKey(key))
            {
                return Application.Current.Resources[key];
            }
            throw new XamlParseException("StaticResource not found for key " + key);
        }

        static XName PrefixedName(string qualified, XElement node)
        {
            var colon = qualified.IndexOf(':');
            var ns = colon < 0 ? node.GetDefaultNamespace() : node.GetNamespaceOfPrefix(qualified.Substring(0, colon));
            return ns + (colon < 0 ? qualified : qualified.Substring(colon + 1));
        }

        static object StaticMember(string member, XElement node)
        {
            var dot = member.LastIndexOf('.');
            var type = ResolveType(PrefixedName(member.Substring(0, dot), node));
            var name = member.Substring(dot + 1);
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            var f = type.GetField(name, flags);
            if (f != null)
            {
                return f.GetValue(null);
            }
            var p = type.GetProperty(name, flags);
            if (p != null)
            {
                return p.GetValue(null);
            }
            throw new XamlParseException("x:Static: no member " + member);
        }

        // ---- types ----

        static Type ResolveType(XName name)
        {
            var key = name.ToString();
            lock (typeCache)
            {
                Type cached;
                if (typeCache.TryGetValue(key, out cached))
                {
                    return cached;
                }
                string fullName;
                var ns = name.NamespaceName;
                if (ns == FormsNs || ns == "")
                {
                    fullName = "Xamarin.Forms." + name.LocalName;
                }
                else if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
                {
                    // The ";assembly=" part of the mapping is dropped and the type is looked up in
                    // the Xamarin.Forms assembly and then in each assembly already loaded, so a
                    // type in an assembly not yet loaded is not found, unlike Xamarin.Forms, which
                    // resolves the named assembly.
                    fullName = ns.Substring("clr-namespace:".Length).Split(';')[0].Trim() + "." + name.LocalName;
                }
                else
                {
                    // Element names in the x: namespace, such as x:String or x:Int32, and other
                    // namespaces that Xamarin.Forms accepts end here with an exception.
                    throw new XamlParseException("Unknown XAML namespace " + ns);
                }
                var type = typeof(Element).Assembly.GetType(fullName);
                if (type == null)
                {
                    foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        type = asm.GetType(fullName);
                        if (type != null)
                        {
                            break;
                        }
                    }
                }
                if (type == null)
                {
                    throw new XamlParseException("Type not found: " + fullName);
                }
                typeCache[key] = type;
                return type;
            }
        }
    }
}

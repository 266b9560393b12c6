// Stand-in for MAUI's XAML runtime loader (Microsoft.Maui.Controls.Xaml): builds the element tree of a .xaml text by
// reflection onto the object whose InitializeComponent() calls LoadFromXaml (see stubs/XamlGenerator).
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Xaml
{
    /// <summary>
    /// Carrega parses the text with XDocument, and Preenche walks it recursively: attributes go
    /// through Atributo and Valor, child elements through Cria, Conteudo or property-element
    /// handling, and Conversor turns the results into property values. _pilha holds the objects
    /// being filled so StaticResource can search the nearest enclosing Resources first, and type
    /// lookups are cached across loads.
    /// </summary>
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly | AttributeTargets.Module)]
    public sealed class XamlCompilationAttribute(XamlCompilationOptions options) : Attribute
    {
        public XamlCompilationOptions XamlCompilationOptions { get; } = options;
    }

    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
        {
            new Carregador(view).Carrega(xaml);
            return view;
        }
    }

    // Converts attribute strings and bound values to the property types.
    static class Conversor
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static void Define(object alvo, string prop, object valor)
        {
            var p = alvo.GetType().GetProperty(prop) ?? throw new XamlParseException($"{alvo.GetType().Name} has no property {prop}");
            p.SetValue(alvo, Converte(valor, p.PropertyType));
        }

        public static object Converte(object v, Type t)
        {
            var u = Nullable.GetUnderlyingType(t) ?? t;
            if (v == null) return t.IsValueType && u == t ? Activator.CreateInstance(t) : null;
            if (t.IsInstanceOfType(v)) return v;
            if (v is Color c && u == typeof(Brush)) return new SolidColorBrush(c);
            if (v is not string s) return u == typeof(string) ? v.ToString() : u.IsEnum ? Enum.ToObject(u, v) : Convert.ChangeType(v, u, Inv);
            s = s.Trim();
            if (u == typeof(object)) return s;
            if (u == typeof(double) && Enum.TryParse<NamedSize>(s, out var ns) && !double.TryParse(s, NumberStyles.Float, Inv, out _))
                return Device.GetNamedSize(ns, (Type)null);
            if (u == typeof(Color)) return Color.Parse(s);
            if (u == typeof(Brush)) return new SolidColorBrush(Color.Parse(s));
            if (u == typeof(ImageSource)) return ImageSource.FromFile(s);
            if (u == typeof(Thickness)) return Thickness.Parse(s);
            if (u == typeof(GridLength)) return GridLength.Parse(s);
            if (u.IsEnum) return Enum.Parse(u, s, true);
            var estatico = (object)u.GetField(s, BindingFlags.Public | BindingFlags.Static)?.GetValue(null)
                ?? u.GetProperty(s, BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
            if (estatico != null && u.IsInstanceOfType(estatico)) return estatico;
            // Types without a branch above go through Convert.ChangeType, so type converters
            // declared with TypeConverterAttribute, which MAUI's loader applies, are not
            // consulted.
            return Convert.ChangeType(s, u, Inv);
        }
    }

    /// <summary>
    /// Carries only the message, with no line or position information, unlike MAUI's
    /// XamlParseException.
    /// </summary>
    public class XamlParseException(string message) : Exception(message) { }

    class Carregador(object raiz)
    {
        const string NsMaui = "http://schemas.microsoft.com/dotnet/2021/maui";
        const string NsToolkit = "http://schemas.microsoft.com/dotnet/2022/maui/toolkit";
        const string NsX = "http://schemas.microsoft.com/winfx/2009/xaml";
        static readonly object SemValor = new();
        static readonly Dictionary<string, Type> Cache = new();
        readonly Dictionary<string, object> _nomes = new();
        readonly List<object> _pilha = new();

        public void Carrega(string xaml)
        {
            if (raiz is Element el) el.Nomes = _nomes;
            Preenche(raiz, XDocument.Parse(xaml).Root);
        }

        static string[] Namespaces(string uri) => uri switch
        {
            NsMaui => ["Microsoft.Maui.Controls", "Microsoft.Maui.Controls.Shapes", "Microsoft.Maui.Graphics", "Microsoft.Maui"],
            NsToolkit => ["CommunityToolkit.Maui.Views", "CommunityToolkit.Maui.Behaviors", "CommunityToolkit.Maui.Converters", "CommunityToolkit.Maui.Layouts"],
            _ when uri.StartsWith("clr-namespace:") => [uri[14..].Split(';')[0]],
            _ => [],
        };

        Type Tipo(string uri, string nome)
        {
            if (uri == NsX)
                return nome switch { "Double" => typeof(double), "Int32" => typeof(int), "Boolean" => typeof(bool), _ => typeof(string) };
            lock (Cache)
            {
                if (Cache.TryGetValue(uri + "|" + nome, out var t)) return t;
                var asms = AppDomain.CurrentDomain.GetAssemblies().Prepend(raiz.GetType().Assembly).Prepend(typeof(Color).Assembly).Prepend(typeof(Element).Assembly);
                t = (from ns in Namespaces(uri) from a in asms select a.GetType(ns + "." + nome)).FirstOrDefault(x => x != null)
                    ?? throw new XamlParseException($"Type {nome} not found in {uri}");
                return Cache[uri + "|" + nome] = t;
            }
        }

        Type TipoPrefixado(string nome, XElement ctx)
        {
            var i = nome.IndexOf(':');
            var uri = i < 0 ? ctx.GetDefaultNamespace().NamespaceName : ctx.GetNamespaceOfPrefix(nome[..i]).NamespaceName;
            return Tipo(uri, nome[(i + 1)..]);
        }

        object Cria(XElement e)
        {
            var tipo = Tipo(e.Name.NamespaceName, e.Name.LocalName);
            if (!e.HasElements && !e.HasAttributes(a => !a.IsNamespaceDeclaration && a.Name.NamespaceName != NsX) && e.Value.Trim().Length > 0)
                return Conversor.Converte(e.Value, tipo);
            object obj = tipo == typeof(Style)
                ? new Style(TipoPrefixado(e.Attribute("TargetType")!.Value, e))
                : Activator.CreateInstance(tipo);
            Preenche(obj, e);
            return obj;
        }

        void Preenche(object obj, XElement e)
        {
            var nome = e.Attribute(XName.Get("Name", NsX))?.Value;
            if (nome != null)
            {
                _nomes[nome] = obj;
                if (obj is Element el) el.StyleId = nome;
                else obj.GetType().GetProperty("Name")?.SetValue(obj, nome);
            }
            _pilha.Add(obj);
            foreach (var a in e.Attributes())
            {
                if (a.IsNamespaceDeclaration || a.Name.NamespaceName == NsX || (obj is Style && a.Name.LocalName == "TargetType")) continue;
                Atributo(obj, a.Name.LocalName, a.Value, e);
            }
            foreach (var f in e.Elements())
            {
                var local = f.Name.LocalName;
                var ponto = local.IndexOf('.');
                if (ponto < 0) { Conteudo(obj, f); continue; }
                var dono = Tipo(f.Name.NamespaceName, local[..ponto]);
                var prop = local[(ponto + 1)..];
                if (!dono.IsInstanceOfType(obj))
                {
                    var lista = (IList)dono.GetMethod("Get" + prop)!.Invoke(null, [obj]);
                    foreach (var g in f.Elements()) lista.Add(Cria(g));
                    continue;
                }
                var pi = obj.GetType().GetProperty(prop)!;
                var atual = pi.GetValue(obj);
                if (atual is ResourceDictionary rd)
                    foreach (var g in f.Elements()) Recurso(rd, g);
                else if (atual is IList l)
                    foreach (var g in f.Elements()) l.Add(Cria(g));
                else
                    pi.SetValue(obj, Conversor.Converte(Cria(f.Elements().First()), pi.PropertyType));
            }
            _pilha.RemoveAt(_pilha.Count - 1);
        }

        void Recurso(ResourceDictionary rd, XElement g)
        {
            if (g.Name.LocalName == nameof(ResourceDictionary)) { foreach (var h in g.Elements()) Recurso(rd, h); return; }
            var v = Cria(g);
            var chave = g.Attribute(XName.Get("Key", NsX))?.Value ?? (v as Style)?.TargetType.FullName;
            rd[chave] = v;
        }

        void Conteudo(object obj, XElement f)
        {
            if (obj is ResourceDictionary rd) { Recurso(rd, f); return; }
            var cp = obj.GetType().GetCustomAttribute<ContentPropertyAttribute>(true)
                ?? throw new XamlParseException($"{obj.GetType().Name} has no content property");
            var pi = obj.GetType().GetProperty(cp.Name)!;
            var filho = Cria(f);
            if (pi.GetValue(obj) is IList l && !pi.PropertyType.IsInstanceOfType(filho)) l.Add(filho);
            else pi.SetValue(obj, Conversor.Converte(filho, pi.PropertyType));
        }

        void Atributo(object obj, string nome, string texto, XElement e)
        {
            var ponto = nome.IndexOf('.');
            if (ponto > 0)
            {
                var dono = TipoPrefixado(nome[..ponto], e);
                var set = dono.GetMethod("Set" + nome[(ponto + 1)..], BindingFlags.Public | BindingFlags.Static)
                    ?? throw new XamlParseException($"No attached property {nome}");
                var v = Valor(texto, e);
                if (v != SemValor) set.Invoke(null, [obj, Conversor.Converte(v, set.GetParameters()[1].ParameterType)]);
                return;
            }
            var ev = obj.GetType().GetEvent(nome);
            if (ev != null)
            {
                var m = raiz.GetType().GetMethod(texto, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? throw new XamlParseException($"No handler {texto} on {raiz.GetType().Name}");
                ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType!, raiz, m));
                return;
            }
            if (obj is Setter s && nome == "Property") { s.Property = BindableProperty.Get(null, texto); return; }
            var valor = Valor(texto, e);
            if (valor != SemValor) Conversor.Define(obj, nome, valor);
        }

        // Markup extensions: StaticResource, OnPlatform (Android, else Default), x:Static, DataTemplate, x:Null.
        object Valor(string texto, XElement e)
        {
            var t = texto.Trim();
            if (!t.StartsWith('{') || t.StartsWith("{}")) return texto;
            var corpo = t[1..^1].Trim();
            var i = corpo.IndexOf(' ');
            var ext = i < 0 ? corpo : corpo[..i];
            var arg = i < 0 ? "" : corpo[(i + 1)..].Trim();
            switch (ext)
            {
                case "StaticResource":
                    for (var k = _pilha.Count - 1; k >= 0; k--)
                    {
                        var rd = _pilha[k] switch { VisualElement v => v.Resources, Application a => a.Resources, _ => null };
                        if (rd != null && rd.TryGetValue(arg, out var r)) return r;
                    }
                    if (Application.Current?.Resources.TryGetValue(arg, out var ra) == true) return ra;
                    throw new XamlParseException($"StaticResource {arg} not found");
                case "OnPlatform":
                    var pares = Regex.Matches(arg, @"(\w+)\s*=\s*('[^']*'|[^,]*)").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value.Trim().Trim('\''));
                    return pares.TryGetValue("Android", out var and) ? and : pares.TryGetValue("Default", out var def) ? def : SemValor;
                case "x:Static":
                    var p = arg.LastIndexOf('.');
                    var tipo = TipoPrefixado(arg[..p], e);
                    var membro = arg[(p + 1)..];
                    return tipo.GetField(membro)?.GetValue(null) ?? tipo.GetProperty(membro)?.GetValue(null);
                case "DataTemplate":
                    return new DataTemplate(TipoPrefixado(arg, e));
                case "x:Null":
                    return null;
                default:
                    // Binding, DynamicResource and any other extension not listed above end here
                    // with an exception, whereas MAUI's loader handles them.
                    throw new XamlParseException($"Markup extension {ext} not supported");
            }
        }
    }

    static class XElementExt
    {
        public static bool HasAttributes(this XElement e, Func<XAttribute, bool> f) => e.Attributes().Any(f);
    }
}

/*
 * Marks enum fields with attributes and reads them back by reflection: the two compatibility
 * attributes report whether a given enum value carries them, and the printer attribute names a
 * type that is created and returned as a TotemPrinter.
 */
using System.Reflection;
using QrCodeGenerator.Printer;

namespace QrCodeGenerator.Attributes;

[AttributeUsage(AttributeTargets.Field)]
public class Compativel_AndroidAttribute : Attribute
{
    public static bool RecuperaAtributo(Enum valor)
    {
        bool campoValido = false;
        // The field is looked up by the value's name, so a value that is not a single declared
        // member (a combined flag or an undefined number) finds no field and gives false.
        FieldInfo fieldInfo = valor.GetType().GetField(valor.ToString());

        // Obtem o atributo da enumeração
        campoValido = fieldInfo != null && fieldInfo.IsDefined(typeof(Compativel_AndroidAttribute), false);

        return campoValido;
    }
}

[AttributeUsage(AttributeTargets.Field)]
public class Compativel_WindowsAttribute : Attribute
{
    public static bool RecuperaAtributo(Enum valor)
    {
        bool campoValido = false;
        FieldInfo fieldInfo = valor.GetType().GetField(valor.ToString());

        // Obtem o atributo da enumeração
        campoValido = fieldInfo != null && fieldInfo.IsDefined(typeof(Compativel_WindowsAttribute), false);

        return campoValido;
    }
}

[AttributeUsage(AttributeTargets.Field)]
public class ImpressoraAttribute : Attribute
{
    public string Impressora { get; set; }
    public ImpressoraAttribute(string printer)
    {
        Impressora = printer;
    }

    /// <summary>
    /// Retorna a classe correspondente a impressora
    /// </summary>
    /// <returns></returns>
    public TotemPrinter RecuperaAttribute()
    {
        // CreateInstance takes a full type name from this assembly; when it yields nothing or a
        // type not derived from TotemPrinter, null is returned.
        object o = Assembly.GetExecutingAssembly().CreateInstance(Impressora);
        if (o != null && (o.GetType().Equals(typeof(TotemPrinter)) || o.GetType().IsAssignableTo(typeof(TotemPrinter))))
            return (TotemPrinter)o;
        else
            return null;
    }
}

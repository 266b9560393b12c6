/*
 * Provides a reflection-based enum-to-text helper and several attribute types that carry a single
 * boolean or integer value.
 */
using System.ComponentModel;
using System.Reflection;

namespace QrCodeGenerator.Enumerates;

public static class EnumHelper
{
    /// <summary>
    /// Returns null for non-enum types. Otherwise it returns the text of the member's
    /// DescriptionAttribute, or the member name when there is none. A value with no single named
    /// member, such as a combined flag or undefined number, finds no field and falls back to
    /// ToString.
    /// </summary>
    public static string GetDescription<T>(this T enumValue) where T : struct ,IConvertible
    {
        if (! typeof(T).IsEnum)
            return null;

        var description = enumValue.ToString();
        
        var fieldInfo = enumValue.GetType().GetField(enumValue.ToString());
        
        if (fieldInfo != null)
        {
            var attrs = fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), true);
            
            if (attrs != null && attrs.Length > 0)
            {
                description = ((DescriptionAttribute)attrs[0]).Description;
            }    
        }
        
        return description;
    }

}

/// <summary>
/// Attribute holding one boolean set through its constructor.
/// </summary>
public class GradeRotacionadaAttribute : Attribute
{
    public bool Rotacionado { get; set; }
    public GradeRotacionadaAttribute(bool rotacionado)
    {
        Rotacionado = rotacionado;
    }
}
        
/// <summary>
/// Attribute holding an integer count, set through its constructor.
/// </summary>
public class ZonasAttribute : Attribute
{
    public int Zonas { get; set; }
    public ZonasAttribute(int zonas)
    {
        Zonas = zonas;
    }
}
        
public class ModeloDoTotemAttribute : Attribute
{
    public bool ModeloTotem { get; private set; }
    public ModeloDoTotemAttribute(bool valor)
    {
        ModeloTotem = valor;
    }
}

public class PermiteMultiSelecaoAttribute : Attribute
{
    public bool Permite { get; private set; }
    public PermiteMultiSelecaoAttribute(bool valor)
    {
        Permite = valor;
    }
}

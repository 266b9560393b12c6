/*
 * Describes one department, mapped to the SQLite table Departamentos, with its name, image, image
 * scaling mode and font size.
 */
using SQLite;
using Microsoft.Maui.Controls;

namespace QrCodeGenerator.Model
{
    [Table("Departamentos")]
    public class DepartamentoModel
    {
        public int Cod { get; set; }
        
        public string Nome { get; set; } = string.Empty;

        public ImageSource CaminhoImagem { get; set; } = string.Empty;
        public Aspect AspectoImagem { get; set; } = Aspect.AspectFill; // Valor padrão

        public int TamanhoFonte { get; set; }
    }
}

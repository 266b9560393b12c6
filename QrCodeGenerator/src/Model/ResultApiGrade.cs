/*
 * Holds a result: a success flag, an error text and an untyped return value.
 */
namespace QrCodeGenerator.Model
{
    public class ResultApiGrade
    {
        public bool Sucesso { get; set; }
        public string Erro { get; set; }
        public object Retorno { get; set; }
    }
}

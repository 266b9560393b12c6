/*
 * SQLite table row describing a media file by id, name, path and checksum. It converts to and from
 * ConteudoTotemTO, but only Id and NomeArquivo cross over in either direction.
 */
using SQLite;

namespace QrCodeGenerator.Model
{
    [Table("ArquivoMidia")]
    public class ArquivoMidiaModel
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string NomeArquivo { get; set; } = String.Empty;
        public string CaminhoArquivo { get; set; } = String.Empty;
        public string Checksum { get; set; } = String.Empty;

        public ConteudoTotemTO ConvertToTO()
        {
            // CaminhoArquivo and Checksum are left out, so the returned object carries only id and
            // name.
            return new ConteudoTotemTO()
            {
                Id = this.Id,
                NomeArquivo = this.NomeArquivo,
            };
        }

        public void ConvertFromTO(ConteudoTotemTO conteudo)
        {
            this.Id = conteudo.Id;
            this.NomeArquivo = conteudo.NomeArquivo;
        }

    }
}

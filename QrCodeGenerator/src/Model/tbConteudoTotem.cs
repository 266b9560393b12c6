/*
 * Stores totem content items in the SQLite table tbConteudoTotem and converts them to and from
 * ConteudoTotemVO. The primary key joins the content type's numeric value to the VO's sequence
 * digits, and ConvertToTO cuts that prefix off to recover the sequence. ConteudoTotemTO separately
 * carries a file's name, bytes and checksum.
 */
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.VO;
using SQLite;

namespace QrCodeGenerator.Model
{
    [Table("tbConteudoTotem")]
    public class ConteudoTotemModel
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int IdGrid { get; set; }
        public int IdZona { get; set; }
        public TipoConteudoTotem TipoConteudo { get; set; }
        public string ConteudoCustomizado { get; set; }
        public int Ordem { get; set; }
        public int TempoApresentacao { get; set; }
        public string NomeMidia { get; set; }
        public int? IdMidia { get; set; }
             

        public void ConvertFromTO(ConteudoTotemVO conteudo)
        {
            // For example, type value 2 and _Sequencial 15 give the string "215" and Id 215. A
            // long result exceeds the int range and makes Convert.ToInt32 throw OverflowException.
            Id = Convert.ToInt32(((int)conteudo.TipoConteudo).ToString() + conteudo._Sequencial.ToString());
            IdGrid = conteudo.IdGrid;
            IdZona = conteudo.IdZona;
            TipoConteudo = conteudo.TipoConteudo;
            ConteudoCustomizado = conteudo.ConteudoCustomizado;
            Ordem = conteudo.Ordem;
            TempoApresentacao = conteudo.TempoApresentacao;
            IdMidia = ObtemIdMidia(conteudo);
            NomeMidia = conteudo.NomeMidia;
        }

        public ConteudoTotemVO ConvertToTO()
        {
            // Drops as many leading digits as the type value has, so Id 215 of type 2 gives back
            // 15. For Imagem the whole Id is parsed.
            var conteudo = new ConteudoTotemVO()
            {
                _Sequencial = Convert.ToInt32(Id.ToString().Substring(TipoConteudo == TipoConteudoTotem.Imagem ? 0 : ((int)TipoConteudo).ToString().Length)),
                IdGrid = IdGrid,
                IdZona = IdZona,
                TipoConteudo = TipoConteudo,
                ConteudoCustomizado = ConteudoCustomizado,
                Ordem = Ordem,
                TempoApresentacao = TempoApresentacao,
                IdMidia = IdMidia,
                NomeMidia = NomeMidia
            };
            return conteudo;
        }

        private int ObtemIdMidia(ConteudoTotemVO conteudo)
        {
            // ImagemNativa items use their sequence number as the media id. Other items take
            // IdMidia, or 0 when it is null.
            if (conteudo.TipoConteudo == TipoConteudoTotem.ImagemNativa) return conteudo._Sequencial;
            return conteudo.IdMidia.GetValueOrDefault();
        }
    }

    public class ConteudoTotemTO
    {
        public int Id {  get; set; }    
        public string NomeArquivo { get; set; }
        public byte[] BytesArquivo { get; set; }
        public string Checksum {  get; set; }
    }
}

/*
 * Maps a row of the SQLite table tbTotem, keyed by a primary key Id that is set by hand.
 * ConvertFromTO copies the multi-department flag, the arrow flag and the date from a TotemSenhaVO
 * and leaves Id unchanged. A null argument throws NullReferenceException.
 */
using QrCodeGenerator.VO;
using SQLite;

namespace QrCodeGenerator.Model
{
    [Table("tbTotem")]
    public class TotemModel
    {
        [PrimaryKey]
        public int Id { get; set; }
        public bool MultiDepartamento { get; set; }
        public bool ExibeSeta { get; set; }
        public DateTime Data { get; set; }

        public void ConvertFromTO(TotemSenhaVO totem)
        {
            MultiDepartamento = totem.MultiDepartamento;
            ExibeSeta = totem.ExibeSeta;
            Data = totem.Data;
        }
    }
}

/*
 * Maps a grid record between the SQLite table tbGrid and GridTotemVO, copying the sequence number,
 * date and model field by field in either direction.
 */
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.VO;
using SQLite;

namespace QrCodeGenerator.Model
{
    [Table("tbGrid")]
    public class GridModel
    {
        /// <summary>
        /// Keyed by the VO's _Sequencial value.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        public DateTime Data { get; set; }
        public ModeloGrade Modelo { get; set; }


        public void ConvertFromTO(GridTotemVO grid)
        {
            Id = grid._Sequencial;
            Data = grid._Data;
            Modelo = grid.Modelo;
        }

        public GridTotemVO ConvertToTO()
        {
            var grid = new GridTotemVO()
            {
                _Sequencial = Id,
                _Data = Data,
                Modelo = Modelo
            };

            return grid;
        }
    }
}

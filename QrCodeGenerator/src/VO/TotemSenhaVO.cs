/*
 * Top-level totem data: the department and arrow flags, a date and the grid.
 */
namespace QrCodeGenerator.VO
{
    public class TotemSenhaVO
    {
        public bool MultiDepartamento { get; set; }
        public bool ExibeSeta { get; set; }
        public DateTime Data { get; set; }
        public GridTotemVO GridTotem { get; set; }
    }
}

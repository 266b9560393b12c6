/*
 * Holds static state shared across the whole app: attendance type, size helper, printer and its
 * check flags, configuration and print choices. The private AtualizaGrid flag acts as a request.
 * ForcaAtualizacaoGrid raises it, PrecisaAtualizarGrid reports it, and GridAtualizado clears it
 * once the grid is rebuilt.
 */
using QrCodeGenerator.Enumerates;
using System.Runtime.CompilerServices;
using QrCodeGenerator.Printer;
using QrCodeGenerator.Model;

namespace QrCodeGenerator.Helpers
{
    public static class VariaveisShared
    {
        public static EnumTipoAtendimento TipoAtendimento { get; set; }

        public static DalvitixSizeHelper DALVITIXSizeHelper = new DalvitixSizeHelper();

        public static bool GradesObtidas { get; set; } = false;

        public static TotemPrinter Printer { get; set; }

        public static bool PrinterVerificada { get; set; }

        public static bool OldHabilitaImpressao { get; set; }

        public static EnumTipoImpressora OldTipoImpressao { get; set; }

        /// <summary>
        /// GeraURLMIT reads the host address from Endereco on this instance.
        /// </summary>
        public static ConfiguracaoModel ConfiguracaoModel = new ConfiguracaoModel();

        public static bool ImprimirSenhaCliente { get; set; }
        
        public static bool ImprimirSenhaClienteBackgroundClicked { get; set; }

        private static bool AtualizaGrid { get; set; } = false;

        public static void ForcaAtualizacaoGrid(){
            AtualizaGrid = true;
        }

        public static void GridAtualizado(){
            AtualizaGrid = false;
        }

        public static bool PrecisaAtualizarGrid(){
            return AtualizaGrid;
        }


    }
}

/*
 * Maps the four configured font sizes (ticket number, header 1, header 2, service type) from
 * VariaveisShared.ConfiguracaoModel into the form each printer path needs: an integer size code
 * for the Elgin native library, or an ESCPOS_NET PrintStyle flag set for the ESC/POS emitter.
 * Every method reads the shared configuration at the moment it is called. A size change therefore
 * applies to the next ticket without rebuilding anything. ElginI9 uses the integer methods and
 * ESCPOSBluetoothPrinter uses the PrintStyle methods, once per printed section.
 */
using ESCPOS_NET.Emitters;
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.Helpers;

namespace QrCodeGenerator.Printer
{
    internal class ConfigFonte
    {
        /// <summary>
        /// Switch case labels must be constants, so these aliases are declared const rather than
        /// static readonly.
        /// </summary>
        const EnumTamanhoFontes _pequeno = EnumTamanhoFontes.Pequeno;
        const EnumTamanhoFontes _medio = EnumTamanhoFontes.Medio;
        const EnumTamanhoFontes _grande = EnumTamanhoFontes.Grande;
        const EnumTamanhoFontes _muitoGrande = EnumTamanhoFontes.MuitoGrande;

        /// <summary>
        /// The ESC/POS path has only two styles. Pequeno maps to bold, and every other size maps to
        /// bold plus double width.
        /// </summary>
        const PrintStyle _fontePequenaESCPOS = PrintStyle.Bold;
        const PrintStyle _fonteMediaESCPOS = PrintStyle.Bold | PrintStyle.DoubleWidth;

        #region Elgin

        /// <summary>
        /// Pequeno returns 0, Medio 17, Grande 34 and MuitoGrande 51. The value is passed as the
        /// last argument of ImpressaoTexto in ElginI9.
        /// </summary>
        public static int ElginFonteSenha()
        {
            switch (VariaveisShared.ConfiguracaoModel.TamanhoFonteSenha)
            {
                case _pequeno:
                    return 0;
                case _medio:
                    return 17;
                case _grande:
                    return 34;
                case _muitoGrande:
                    return 51;
            }

            // Any enum value not listed above, such as an undefined numeric value stored in
            // configuration, falls back to the Medio code 17.
            return 17;
        }

        /// <summary>
        /// Same mapping and fallback as ElginFonteSenha, read from the first header's size setting.
        /// </summary>
        public static int ElginFonteCabecalho1()
        {
            switch (VariaveisShared.ConfiguracaoModel.TamanhoFonteCabecalho1)
            {
                case _pequeno:
                    return 0;
                case _medio:
                    return 17;
                case _grande:
                    return 34;
                case _muitoGrande:
                    return 51;
            }

            return 17;
        }

        /// <summary>
        /// Same mapping and fallback as ElginFonteSenha, read from the second header's size
        /// setting.
        /// </summary>
        public static int ElginFonteCabecalho2()
        {
            switch (VariaveisShared.ConfiguracaoModel.TamanhoFonteCabecalho2)
            {
                case _pequeno:
                    return 0;
                case _medio:
                    return 17;
                case _grande:
                    return 34;
                case _muitoGrande:
                    return 51;
            }

            return 17;
        }

        /// <summary>
        /// Same mapping and fallback as ElginFonteSenha, read from the service-type size setting.
        /// </summary>
        public static int ElginFonteTipoSenha()
        {
            switch (VariaveisShared.ConfiguracaoModel.TamanhoFonteTipoSenha)
            {
                case _pequeno:
                    return 0;
                case _medio:
                    return 17;
                case _grande:
                    return 34;
                case _muitoGrande:
                    return 51;
            }

            return 17;
        }
        #endregion

        #region ESCPOC - Elgin e Dalvitix
        /// <summary>
        /// Grande and MuitoGrande have no case here, so they reach the default and print exactly
        /// like Medio.
        /// </summary>
        public static PrintStyle ESCPOSFonteSenha()
        {
            switch (VariaveisShared.ConfiguracaoModel.TamanhoFonteSenha)
            {
                case _pequeno:
                    return _fontePequenaESCPOS;
                case _medio:
                    return _fonteMediaESCPOS;
            }

            return _fonteMediaESCPOS;
        }

        /// <summary>
        /// Same two-style mapping as ESCPOSFonteSenha, for the first header.
        /// </summary>
        public static PrintStyle ESCPOSFonteCabecalho1()
        {
            switch (VariaveisShared.ConfiguracaoModel.TamanhoFonteCabecalho1)
            {
                case _pequeno:
                    return _fontePequenaESCPOS;
                case _medio:
                    return _fonteMediaESCPOS;
            }

            return _fonteMediaESCPOS;
        }

        /// <summary>
        /// Same two-style mapping as ESCPOSFonteSenha, for the second header.
        /// </summary>
        public static PrintStyle ESCPOSFonteCabecalho2()
        {
            switch (VariaveisShared.ConfiguracaoModel.TamanhoFonteCabecalho2)
            {
                case _pequeno:
                    return _fontePequenaESCPOS;
                case _medio:
                    return _fonteMediaESCPOS;
            }

            return _fonteMediaESCPOS;
        }

        /// <summary>
        /// Same two-style mapping as ESCPOSFonteSenha, for the service-type line.
        /// </summary>
        public static PrintStyle ESCPOSFonteTipoSenha()
        {
            switch (VariaveisShared.ConfiguracaoModel.TamanhoFonteTipoSenha)
            {
                case _pequeno:
                    return _fontePequenaESCPOS;
                case _medio:
                    return _fonteMediaESCPOS;
            }

            return _fonteMediaESCPOS;
        }
        #endregion
    }
}

/*
 * Static helpers shared by the app: they look up a global color resource, size fonts from the
 * available width, block the calling thread for a time, and copy properties between objects by
 * name. Each helper stands alone and keeps no state between calls.
 */
using System.Diagnostics;

namespace QrCodeGenerator.Helpers
{
    public static class Ferramentas
    {
        #region Cores
        /// <summary>
        /// Returns black when no application is running, when the key is missing, or when the
        /// resource under it is not a Color.
        /// </summary>
        public static Color EncontrarCorGobal(string chave)
        {
            if (Application.Current != null && Application.Current.Resources.TryGetValue(chave, out var valor) && valor is Color cor)
                return cor;

            return Colors.Black;
        }
        #endregion

        #region Fontes
        // Maior fonte em que o texto cabe na largura disponível, limitada a 4% dela
        public static int CalculaTamanhoFonte(string texto, double larguraDisponivel)
        {
            // Null or empty text counts as one character, so the divisor never reaches zero.
            int caracteres = Math.Max(1, (texto ?? string.Empty).Length);
            // Example with a width of 500: 10 characters give min(20, 500/6 ≈ 83) = 20, while 50
            // characters give min(20, 500/30 ≈ 16.7), truncated to 16. The result is never below
            // 1.
            return (int)Math.Max(1, Math.Min(larguraDisponivel * 0.04, larguraDisponivel / (caracteres * 0.6)));
        }

        // Fonte proporcional ao lado do botão
        public static double CalculaTamanhoFonte(double proporcao)
        {
            // Example: a side of 200 gives 20, and any side under 10 gives the floor of 1.
            return Math.Max(1, proporcao * 0.1);
        }
        #endregion

        #region Espera
        // Espera os milissegundos e, depois deles, enquanto o controle ainda estiver ligado (até 5x o tempo)
        public static void Wait(int milissegundos, ref bool controle)
        {
            var sw = Stopwatch.StartNew();
            // The loop polls every 10 ms, so a wait can run about 10 ms past its limit. The ref
            // argument is read on every pass, so a change made elsewhere ends the extended wait.
            // Multiplying by 5L does the math in long, so large values cannot overflow int.
            while (sw.ElapsedMilliseconds < milissegundos || (controle && sw.ElapsedMilliseconds < milissegundos * 5L))
                Thread.Sleep(10);
        }

        // Espera os milissegundos ou até o cancelamento
        public static void Wait(int milissegundos, ref CancellationToken token)
        {
            // Negative values are clamped to 0 because WaitOne(-1) would wait forever. A token
            // that is already cancelled returns at once.
            token.WaitHandle.WaitOne(Math.Max(0, milissegundos));
        }
        #endregion

        #region Objetos
        public static void CopiaPropriedades(object origem, object destino)
        {
            if (origem == null || destino == null)
                return;

            // Indexers are skipped because GetValue would need index arguments for them.
            foreach (var propOrigem in origem.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                var propDestino = destino.GetType().GetProperty(propOrigem.Name);
                // A destination property is set only when it exists with the same name, is
                // writable, and accepts the source type. Anything else is skipped silently.
                if (propDestino != null && propDestino.CanWrite && propDestino.PropertyType.IsAssignableFrom(propOrigem.PropertyType))
                    propDestino.SetValue(destino, propOrigem.GetValue(origem));
            }
        }
        #endregion
    }
}

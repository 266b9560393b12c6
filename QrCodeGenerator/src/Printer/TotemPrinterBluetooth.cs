/*
 * Base class for Bluetooth totem printers. Connect finds a paired device, opens its serial-port
 * stream and starts a long-running loop for that connection. The loop writes the byte commands
 * that subclasses put in SendCommands, in queue order. When _getStatus is set, it also polls
 * status through ComandoStatus and InterpretaComandoStatus. VerifyConnection reuses a live
 * connection or reconnects without raising events. Desconecta cancels the loop and drops the
 * client and stream; it runs before every connect, on every failure and in Dispose.
 */
using System.Collections.Concurrent;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using QrCodeGenerator.Helpers;

namespace QrCodeGenerator.Printer
{
    public abstract class TotemPrinterBluetooth : TotemPrinter
    {
        #region "Variáveis de classe"

        /// <summary>
        /// Raised when no matching paired device exists; raised only by Connect, never by
        /// VerifyConnection.
        /// </summary>
        public event ImpressoraNaoEncontradDelegate OnImpressoraBluetoothNaoEncontrada;
        /// <summary>
        /// Raised when the device is found but the socket connection fails; raised only by Connect.
        /// </summary>
        public event ImpressoraNaoEncontradDelegate OnImpressoraBluetoothNaoConectada;

        /// <summary>
        /// Fallback name match by substring. When it is empty, only the exact configured name is
        /// accepted.
        /// </summary>
        protected string _bluetoothNamePattern = string.Empty;
        /// <summary>
        /// The queue is not cleared by Desconecta. Commands added while disconnected are sent by
        /// the loop of the next connection.
        /// </summary>
        protected BlockingCollection<byte[]> SendCommands = new BlockingCollection<byte[]>();
        protected Stream bluetoothStream;

        private BluetoothClient _bluetoothClient;
        /// <summary>
        /// One source per connection. Cancelling it stops only the loop that was started with its
        /// token.
        /// </summary>
        private CancellationTokenSource _cancelamento;

        #endregion

        #region "Conexão"

        public override Task<bool> Connect()
        {
            return Conecta(avisa: true);
        }

        // Os avisos (eventos) saem só do Connect; a verificação antes de imprimir reconecta em silêncio.
        private Task<bool> Conecta(bool avisa)
        {
            // Tearing down first keeps an old send loop from running next to the new one and
            // pulling from the same queue.
            Desconecta();

            string nome = VariaveisShared.ConfiguracaoModel.NomeImpressoraBluetooth;
            BluetoothDeviceInfo dispositivo = null;

            // Without a Bluetooth radio the device stays null, and the not-found path below is
            // taken.
            if (BluetoothRadio.Default != null)
            {
                _bluetoothClient = new BluetoothClient();
                var pareados = _bluetoothClient.PairedDevices.ToList();
                // An exact name match, ignoring case, wins over the pattern. For example, with the
                // name "PRT-01" configured and the pattern "PRT", the device "prt-01" is chosen
                // before "PRT-02".
                dispositivo = pareados.FirstOrDefault(d => !string.IsNullOrEmpty(nome) && d.DeviceName.Equals(nome, StringComparison.OrdinalIgnoreCase))
                    ?? pareados.FirstOrDefault(d => !string.IsNullOrEmpty(_bluetoothNamePattern) && d.DeviceName.Contains(_bluetoothNamePattern, StringComparison.OrdinalIgnoreCase));
            }

            if (dispositivo == null)
            {
                LoggerHelper.GeraLog($"Impressora Bluetooth não encontrada: {nome}");
                // Releases the BluetoothClient created above even though no connection was made.
                Desconecta();
                if (avisa) OnImpressoraBluetoothNaoEncontrada?.Invoke(new ImpressoraNaoEncontradaEventArgs(string.IsNullOrEmpty(nome) ? "Impressora Bluetooth" : nome));
                return Task.FromResult(false);
            }

            try
            {
                // The connect call is synchronous, so the caller blocks here even though the
                // method returns a Task.
                _bluetoothClient.Connect(dispositivo.DeviceAddress, BluetoothService.SerialPort);
                bluetoothStream = _bluetoothClient.GetStream();
            }
            catch (Exception ex)
            {
                LoggerHelper.GeraLog($"Impressora Bluetooth {dispositivo.DeviceName} não conectada - Erro {ex.Message}");
                Desconecta();
                if (avisa) OnImpressoraBluetoothNaoConectada?.Invoke(new ImpressoraNaoEncontradaEventArgs($"A impressora {dispositivo.DeviceName} não está conectada!"));
                return Task.FromResult(false);
            }

            LoggerHelper.GeraLog($"Impressora Bluetooth {dispositivo.DeviceName} conectada");
            _cancelamento = new CancellationTokenSource();
            var token = _cancelamento.Token;
            // The loop captures this connection's token, so a later reconnect's Desconecta cancels
            // exactly this loop.
            Task.Factory.StartNew(() => EnviaComandos(token), token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            return Task.FromResult(true);
        }

        public override async Task<bool> VerifyConnection()
        {
            // A live client and stream skip reconnecting. Otherwise a full reconnect runs without
            // raising the not-found or not-connected events.
            if (_bluetoothClient != null && _bluetoothClient.Connected && bluetoothStream != null)
            {
                return true;
            }

            return await Conecta(avisa: false);
        }

        protected Task<bool> VerificarConexao()
        {
            return VerifyConnection();
        }

        private void Desconecta()
        {
            // Cancelling before closing the client makes the loop's write or read errors, which
            // the close causes, land in the silent catch instead of being logged as a disconnect.
            _cancelamento?.Cancel();
            _cancelamento = null;
            bluetoothStream = null;
            _bluetoothClient?.Close();
            _bluetoothClient = null;
        }

        public override void Dispose()
        {
            LoggerHelper.GeraLog("Fechando impressora Bluetooth");
            Desconecta();
        }

        #endregion

        #region "Envio dos comandos e status"

        // Envia o que a impressora enfileirou em SendCommands e, se _getStatus, consulta o status a cada 1,5 s.
        private async Task EnviaComandos(CancellationToken token)
        {
            // The stream is kept locally because Desconecta sets the field to null while this loop
            // may still be finishing.
            var stream = bluetoothStream;
            DateTime ultimoStatus = DateTime.MinValue;

            try
            {
                while (!token.IsCancellationRequested)
                {
                    // Waits up to 50 ms for a command. A queued command is written and the loop
                    // starts over, so status polling waits until the queue stays empty for 50 ms.
                    // Cancellation throws here and ends in the silent catch.
                    if (SendCommands.TryTake(out byte[] comando, 50, token))
                    {
                        await stream.WriteAsync(comando, 0, comando.Length, token);
                        continue;
                    }

                    // The interval counts from the start of the last query. ultimoStatus starts at
                    // MinValue, so the first query runs on the first idle pass.
                    if (_getStatus && DateTime.Now.Subtract(ultimoStatus).TotalMilliseconds >= 1500)
                    {
                        ultimoStatus = DateTime.Now;
                        await ConsultaStatus(stream, token);
                    }
                }
            }
            catch (Exception ex) when (!token.IsCancellationRequested)
            {
                // A failure outside cancellation drops the connection. The next VerifyConnection
                // then finds no client and reconnects.
                LoggerHelper.GeraLog($"Impressora Bluetooth desconectada - Erro {ex.Message}");
                Desconecta();
            }
            catch (Exception) { }
        }

        private async Task ConsultaStatus(Stream stream, CancellationToken token)
        {
            // A subclass that sets _getStatus must return a command here. A null command throws,
            // and the loop's catch then drops the connection.
            byte[] comando = ComandoStatus();
            await stream.WriteAsync(comando, 0, comando.Length, token);

            var resposta = new List<byte>();
            var buffer = new byte[64];
            using var tempo = CancellationTokenSource.CreateLinkedTokenSource(token);
            // The reply gets 1 second, and a cancelled connection token also stops the wait.
            tempo.CancelAfter(1000);

            try
            {
                // Reads until the last byte received is a carriage return (0x0D). For example,
                // chunks "1" then "2\r" end the loop after the second read.
                while (resposta.Count == 0 || resposta[^1] != 0x0D)
                {
                    int lidos = await stream.ReadAsync(buffer, 0, buffer.Length, tempo.Token);
                    if (lidos == 0)
                    {
                        // A zero-byte read means the peer closed the stream. The exception reaches
                        // the send loop, which disconnects.
                        throw new IOException("Conexão encerrada pela impressora");
                    }
                    resposta.AddRange(buffer.Take(lidos));
                }
            }
            catch (OperationCanceledException) when (!token.IsCancellationRequested) { }

            InterpretaComandoStatus(resposta.ToArray());
        }

        #endregion
    }
}

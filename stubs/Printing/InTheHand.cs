// Stand-in for InTheHand.Net.Bluetooth (32feet.NET): the radio and the paired devices come from the
// setting TOTEM_BT_PAIRED ("NAME=port;NAME=port"; unset = no Bluetooth radio); the SPP (serial port
// profile) link of each paired device is a TCP connection to 127.0.0.1:port. Called members only.
using System.Net.Sockets;

namespace InTheHand.Net
{
    public class BluetoothAddress
    {
        public ulong Valor { get; }
        public BluetoothAddress(ulong valor) => Valor = valor;
        public override string ToString() => Valor.ToString("X12");
    }
}

namespace InTheHand.Net.Bluetooth
{
    public enum RadioMode { PowerOff, Connectable, Discoverable }

    public class BluetoothRadio
    {
        public static BluetoothRadio Default => Environment.GetEnvironmentVariable(Printing.Ajustes.PareadosBluetooth) == null ? null : new BluetoothRadio();
        /// <summary>
        /// This stub always gives Connectable, whatever the radio's state, unlike 32feet.NET, which
        /// reports the radio's actual mode, including PowerOff.
        /// </summary>
        public RadioMode Mode => RadioMode.Connectable;
    }

    public static class BluetoothService
    {
        public static readonly Guid SerialPort = new("00001101-0000-1000-8000-00805F9B34FB");
    }
}

namespace InTheHand.Net.Sockets
{
    using InTheHand.Net;
    using InTheHand.Net.Bluetooth;

    public class BluetoothDeviceInfo
    {
        public string DeviceName { get; init; }
        public BluetoothAddress DeviceAddress { get; init; }
    }

    public class BluetoothClient : IDisposable
    {
        private TcpClient _tcp;

        public IEnumerable<BluetoothDeviceInfo> PairedDevices =>
            Printing.Ajustes.Lista(Printing.Ajustes.PareadosBluetooth)
                .Where(p => ushort.TryParse(p.Value, out _))
                .Select(p => new BluetoothDeviceInfo { DeviceName = p.Key, DeviceAddress = new BluetoothAddress(ushort.Parse(p.Value)) })
                .ToList();

        public void Connect(BluetoothAddress address, Guid service)
        {
            if (service != BluetoothService.SerialPort) throw new SocketException((int)SocketError.ProtocolNotSupported);
            _tcp = new TcpClient();
            _tcp.Connect("127.0.0.1", (int)address.Valor);
        }

        public bool Connected => _tcp?.Connected ?? false;
        public NetworkStream GetStream() => _tcp?.GetStream() ?? throw new InvalidOperationException("Not connected");
        public void Close() => Dispose();
        public void Dispose() { _tcp?.Dispose(); _tcp = null; }
    }
}

// Stand-in for Mono.Android's Android.Bluetooth (not available here): paired printers from HOST_PRINTERS whose sockets write to a file or a local TCP port.
using System.Net;
using System.Net.Sockets;
using Android.OS;
using Java.Util;

namespace Android.Bluetooth
{
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        BluetoothAdapter(ICollection<BluetoothDevice> bonded) => BondedDevices = bonded;

        // The phone's pairings, read from HOST_PRINTERS: "Name=path-or-127.0.0.1:port;Name2=...".
        public static BluetoothAdapter DefaultAdapter => new(
            (Environment.GetEnvironmentVariable("HOST_PRINTERS") ?? "")
                .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(entry => entry.Split('=', 2, StringSplitOptions.TrimEntries))
                .Where(pair => pair.Length == 2 && pair[0] != "" && pair[1] != "")
                .Select(pair => new BluetoothDevice(pair[0], pair[1]))
                .ToList());

        /// <summary>
        /// IsEnabled is always true in this stub, unlike Android, where it is false while Bluetooth
        /// is switched off.
        /// </summary>
        public bool IsEnabled => true;
        public ICollection<BluetoothDevice> BondedDevices { get; }
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        const string SerialPortProfile = "00001101-0000-1000-8000-00805f9b34fb";
        readonly string target;
        internal BluetoothDevice(string name, string target) { Name = name; this.target = target; }
        public string Name { get; }
        /// <summary>
        /// GetUuids always reports the Serial Port Profile UUID, and
        /// CreateRfcommSocketToServiceRecord ignores its uuid argument. On Android both depend on
        /// the services the device advertises.
        /// </summary>
        public ParcelUuid[] GetUuids() => new[] { new ParcelUuid(new UUID(SerialPortProfile)) };
        public BluetoothSocket CreateRfcommSocketToServiceRecord(UUID uuid) => new(target);
    }

    public sealed class BluetoothSocket : Java.Lang.Object
    {
        const string Loopback = "127.0.0.1:";
        readonly string target;
        TcpClient tcp;
        internal BluetoothSocket(string target) => this.target = target;
        public bool IsConnected { get; private set; }
        public Stream OutputStream { get; private set; }

        public async Task ConnectAsync()
        {
            if (target.StartsWith(Loopback) && int.TryParse(target[Loopback.Length..], out int port))
            {
                tcp = new TcpClient();
                await tcp.ConnectAsync(IPAddress.Loopback, port);
                OutputStream = tcp.GetStream();
            }
            else OutputStream = new FileStream(target, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            IsConnected = true;
        }

        public void Close()
        {
            OutputStream?.Dispose();
            tcp?.Dispose();
            IsConnected = false;
        }

        public override void Dispose() => Close();
    }
}

/*
 * Sends plain text to a paired Bluetooth printer over an RFCOMM socket. ConnectToPrinter must run
 * first. It picks the bonded device whose name matches exactly and opens a socket to that device's
 * first service UUID. Print writes to that socket. Disconnect closes the socket and drops it, so a
 * new connection is needed before the next print.
 */
using Android.Bluetooth;
using Java.Util;
using System.Text;

namespace MideTra.Platforms.Android
{
    public class BluetoothPrinterHelper
    {
        private BluetoothSocket _socket;
        private BluetoothDevice _device;

        public async Task ConnectToPrinter(string deviceName)
        {
            var device = BluetoothAdapter.DefaultAdapter.BondedDevices.FirstOrDefault(d => d.Name == deviceName);

            if (device == null)
            {
                throw new Exception("Yazıcı bulunamadı.");
            }

            // Uses the first UUID the device reports; First throws if the device reports none.
            UUID uuid = device.GetUuids().First().Uuid;
            _socket = device.CreateRfcommSocketToServiceRecord(uuid);
            await _socket.ConnectAsync();
        }

        public async Task Print(string data)
        {
            // Print does not reconnect; it throws when there is no socket or the link has dropped.
            if (_socket == null || !_socket.IsConnected)
            {
                throw new Exception("Yazıcıya bağlanılmadı.");
            }

            // The text is sent as ASCII bytes, so Turkish letters are folded to Latin ones first.
            // Any character still outside ASCII reaches the printer as '?'.
            byte[] buffer = Encoding.ASCII.GetBytes(ConvertTurkishCharacters(data));
            await _socket.OutputStream.WriteAsync(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Example: "Şişli" becomes "Sisli".
        /// </summary>
        internal static string ConvertTurkishCharacters(string input)
        {
            return input.Replace("ç", "c").Replace("Ç", "C").Replace("ğ", "g").Replace("Ğ", "G").Replace("ı", "i").Replace("İ", "I")
                        .Replace("ö", "o").Replace("Ö", "O").Replace("ş", "s").Replace("Ş", "S").Replace("ü", "u").Replace("Ü", "U");
        }

        public void Disconnect()
        {
            if (_socket != null && _socket.IsConnected)
            {
                _socket.Close();
                _socket = null;
            }
        }
    }
}

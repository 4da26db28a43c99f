using System;
using System.Net.Sockets;
using System.Threading;

using Norvirex.Platform.Win32;

namespace DeployLib
{
    /// <summary>
    /// The device's print port, both ways: TCP port 9100 of a network device, or the printer channel of a USB device.
    /// Nothing throws: a failure or a cancel makes Connect false and ReadData / WriteData -1.
    /// </summary>
    public class PrintPortController : IDisposable
    {
        private const int RAW_PORT = 9100;

        private readonly CancellationToken _token;
        private Socket _socket;
        private BrUsbPrintSocket _usbSocket;

        public PrintPortController(CancellationToken token)
        {
            _token = token;
        }

        /// <summary>Read timeout (ms).</summary>
        public int ReadTimeout { get; set; } = 1000;

        /// <summary>Write timeout (ms).</summary>
        public int WriteTimeout { get; set; } = 1000;

        public bool Connect(DeviceProfile device)
        {
            if (device?.Interface == null || _token.IsCancellationRequested)
            {
                return false;
            }
            try
            {
                if (device.Interface.Connection == DeviceInterface.ConnectionType.USB)
                {
                    _usbSocket = new BrUsbPrintSocket();
                    return _usbSocket.Connect(device.Interface.VendorID, device.Interface.ProductID, device.SerialNumber);
                }
                var host = string.IsNullOrEmpty(device.Interface.IPAddress) ? device.Interface.NodeName : device.Interface.IPAddress;
                _socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
                _socket.ConnectAsync(host, RAW_PORT, _token).AsTask().Wait();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Returns the bytes written, 0 when the port took none within WriteTimeout, or -1 on error or cancel.</summary>
        public int WriteData(byte[] buffer, int offset, int count)
        {
            if (_token.IsCancellationRequested)
            {
                return -1;
            }
            try
            {
                if (_usbSocket != null)
                {
                    return _usbSocket.Write(buffer, offset, count, WriteTimeout);
                }
                if (!_socket.Poll(WriteTimeout * 1000, SelectMode.SelectWrite))
                {
                    return 0;
                }
                _socket.Blocking = false;
                var written = _socket.Send(buffer, offset, count, SocketFlags.None, out SocketError error);
                return error == SocketError.Success || error == SocketError.WouldBlock ? written : -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>Returns the bytes read, 0 when nothing came within ReadTimeout, or -1 when the device closed, on error or cancel.</summary>
        public int ReadData(byte[] buffer, int offset, int count)
        {
            if (_token.IsCancellationRequested)
            {
                return -1;
            }
            try
            {
                if (_usbSocket != null)
                {
                    return _usbSocket.Read(buffer, offset, count, ReadTimeout);
                }
                if (!_socket.Poll(ReadTimeout * 1000, SelectMode.SelectRead))
                {
                    return 0;
                }
                var read = _socket.Receive(buffer, offset, count, SocketFlags.None);
                return read == 0 ? -1 : read;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public void Dispose()
        {
            _usbSocket?.Close();
            _socket?.Dispose();
        }
    }
}

/*
 * Replays device traffic with no network. StubSocketFactory returns a BrStubSocket for any
 * protocol; TCP and UDP clients are not supported, and DNS and UDP sockets come back null.
 * BrStubSocket is set up through static fields shared by every instance. Sent bytes go to
 * Send_N.created files in SendDataCacheDir, or else to the DeviceReceivedData stream. Received
 * bytes come from the Receive_N.basedata files that SocketRecorder writes, or else from
 * DeviceSentData. After Connect, the first Receive returns "+OK" when NeedCheckingConnection is
 * set.
 */
using System.IO;
using System.Text;
using Norvirex.Common.DeviceControl;

namespace Norvirex.IO
{
    /// <summary>
    /// Socket Stub for stub server data access.
    /// </summary>
    internal class StubSocket
    {
        /// <summary>
        /// factory for stub socket
        /// </summary>
        public class StubSocketFactory : IBrNetworkClientFactory
        {
            /// <summary>
            /// Creates the TCP client.
            /// </summary>
            /// <param name="hostName">Name of the host.</param>
            /// <param name="port">The port.</param>
            /// <returns></returns>
            public BrTcpClient CreateTcpClient(string hostName, int port)
            {
                throw new System.NotSupportedException();
            }

            /// <summary>
            /// Creates the UDP client.
            /// </summary>
            /// <param name="hostName">Name of the host.</param>
            /// <param name="port">The port.</param>
            /// <returns></returns>
            public BrUdpClient CreateUdpClient(string hostName, int port)
            {
                throw new System.NotSupportedException();
            }

            /// <summary>
            /// Creates the socket.
            /// </summary>
            /// <param name="protocol">The protocol.</param>
            /// <returns></returns>
            public IBrSocket CreateSocket(BrProtocolType protocol)
            {
                return new BrStubSocket();
            }

            /// <summary>
            /// Supply query bransite ip address
            /// </summary>
            /// <returns></returns>
            public BrDns CreateDns()
            {
                return null;
            }

            public IBrUdpSocket CreateUdpSocket(BrAddressFamily addressFamily, BrSocketType socketType, BrProtocolType protocolType)
            {
                return null;
            }
        }

        /// <summary>
        /// Every operation throws NotSupportedException; only the socket path is stubbed.
        /// </summary>
        public class BrStubTcp : BrTcpClient
        {
            internal BrStubTcp(string hostName, int port)
                : base(hostName, port)
            {
            }

            public override bool Connect()
            {
                throw new System.NotSupportedException();
            }

            public override Stream GetStream()
            {
                throw new System.NotSupportedException();
            }

            public override void Close()
            {
                throw new System.NotSupportedException();
            }
        }

        public class BrStubUdp : BrUdpClient
        {
            internal BrStubUdp(string hostName, int port)
                : base(hostName, port)
            {
            }

            internal override int Send(byte[] dgram, int bytes)
            {
                throw new System.NotSupportedException();
            }
        }

        public class BrStubSocket : IBrSocket
        {
            /// <summary>
            /// These statics are shared by all stub sockets. Opening a new receive file replaces
            /// and disposes DeviceSentData for every instance.
            /// </summary>
            public static IBrDirectoryInfo SendDataCacheDir = null;
            public static IBrDirectoryInfo ReceiveDataSetDir = null;
            public static bool NeedCheckingConnection = true;
            public static Stream DeviceReceivedData = null;
            public static Stream DeviceSentData = null;

            /// <summary>
            /// Advances only while sends are cached to SendDataCacheDir. Otherwise it stays 0, and
            /// receives read Receive_0.basedata.
            /// </summary>
            int datacount = 0;

            SocketRecorder.SocketDirection _direction = SocketRecorder.SocketDirection.None;
            IBrFileInfo CurrentSendFile;

            public void Connect(string hostName, int port)
            {
                ConnectingStart = true;
            }

            public void Connect(byte[] ipAddress, int port)
            {
                ConnectingStart = true;
            }

            /// <summary>
            /// Always reports the full count as sent. Without SendDataCacheDir, the bytes go to
            /// DeviceReceivedData, which must then be set, and the direction stays unchanged.
            /// </summary>
            public int Send(byte[] buffer, int offset, int count)
            {
                if (SendDataCacheDir != null)
                {
                    if (_direction != SocketRecorder.SocketDirection.Send || CurrentSendFile == null)
                    {
                        datacount++;
                        _direction = SocketRecorder.SocketDirection.Send;
                        CurrentSendFile = SendDataCacheDir.CreateNewFile("Send_" + datacount + ".created");
                    }

                    using (var outputStream = CurrentSendFile.Open(BrFileMode.Open))
                    {
                        if (outputStream.Length != 0)
                        {
                            outputStream.Seek(0, System.IO.SeekOrigin.End);
                        }

                        outputStream.Write(buffer, offset, count);
                    }
                }
                else
                {
                    DeviceReceivedData.Write(buffer, offset, count);
                }

                return count;
            }

            /// <summary>
            /// Set by either Connect overload and cleared by the next Receive that returns "+OK".
            /// </summary>
            bool ConnectingStart = false;

            public int Receive(byte[] buffer, int byteOffset, int byteCount)
            {
                if (ConnectingStart && NeedCheckingConnection)
                {
                    ConnectingStart = false;
                    string okcmd = "+OK";
                    // Returns 3, the number of bytes of "+OK" written at byteOffset, whatever
                    // byteCount is; UTF8 GetBytes throws ArgumentException if the buffer has no
                    // room for them.
                    return Encoding.UTF8.GetBytes(okcmd, 0, okcmd.Length, buffer, byteOffset);
                }

                // A receive file is opened only when switching from sending, so consecutive
                // receives keep reading the same stream. GetFile returns null when no file has
                // that name.
                if (ReceiveDataSetDir != null && _direction != SocketRecorder.SocketDirection.Receive)
                {
                    _direction = SocketRecorder.SocketDirection.Receive;
                    var file = ReceiveDataSetDir.GetFile("Receive_" + datacount + ".basedata");

                    if (DeviceSentData != null)
                    {
                        DeviceSentData.Dispose();
                    }

                    DeviceSentData = file.Open(BrFileMode.Open);
                }

                // Read returns 0 once the file or stream is exhausted, which signals the end of
                // the device's reply.
                return DeviceSentData.Read(buffer, byteOffset, byteCount);
            }

            /// <summary>
            /// Same as the offset overload, but it reads up to the whole buffer starting at index
            /// 0.
            /// </summary>
            public int Receive(byte[] buffer)
            {
                if (ConnectingStart && NeedCheckingConnection)
                {
                    ConnectingStart = false;
                    string okcmd = "+OK";
                    return Encoding.UTF8.GetBytes(okcmd, 0, okcmd.Length, buffer, 0);
                }

                if (ReceiveDataSetDir != null && _direction != SocketRecorder.SocketDirection.Receive)
                {
                    _direction = SocketRecorder.SocketDirection.Receive;
                    var file = ReceiveDataSetDir.GetFile("Receive_" + datacount + ".basedata");

                    if (DeviceSentData != null)
                    {
                        DeviceSentData.Dispose();
                    }

                    DeviceSentData = file.Open(BrFileMode.Open);
                }

                return DeviceSentData.Read(buffer, 0, buffer.Length);
            }

            /// <summary>
            /// Close, Shutdown and SetTimeout do nothing, since no connection exists.
            /// </summary>
            public void Close()
            {
            }

            public void Shutdown(BrConnectionDirection connection)
            {

            }

            public void SetTimeout(int milisec, BrConnectionDirection connection)
            {

            }

            /// <summary>
            /// Disposes DeviceSentData only when it was opened from ReceiveDataSetDir, so a
            /// caller-supplied stream is left open. The static field still refers to the disposed
            /// stream until the next receive file is opened.
            /// </summary>
            public void Dispose()
            {
                if (ReceiveDataSetDir != null && DeviceSentData != null)
                {
                    DeviceSentData.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// GetFile does a linear search for an exact, case-sensitive match of GetFileName and returns
    /// null when none matches.
    /// </summary>
    static class Extensions
    {
        public static IBrFileInfo GetFile(this IBrDirectoryInfo dir, string filename)
        {
            foreach (var file in dir.GetFiles())
            {
                if (file.GetFileName().Equals(filename))
                {
                    return file;
                }
            }

            return null;
        }
    }
}

/*
 * Debug wrapper that records socket traffic to files. SocketRecorderFactory makes a real socket
 * through BrNetworkClientFactory and wraps it in BrSocketRecorder; TCP and UDP clients are not
 * supported, and DNS and UDP sockets come back null. BrSocketRecorder forwards every call to the
 * inner socket and appends sent bytes to Send_N.basedata and received bytes to Receive_N.basedata.
 * N advances each time traffic switches into sending, so each exchange pairs Send_N with
 * Receive_N. SaveDirectoryBase must be set before any recorder is created.
 */
using System;
using System.IO;
using Norvirex.Common.DeviceControl;

namespace Norvirex.IO
{
    /// <summary>
    /// for debug socket by RecordFile Name
    /// </summary>
    internal class SocketRecorder
    {
        /// <summary>
        /// Dummy Factory for recording file of communicating. 
        /// </summary>
        public class SocketRecorderFactory : IBrNetworkClientFactory
        {
            /// <summary>
            /// Real factory whose sockets are wrapped, so recorded traffic is the traffic actually
            /// exchanged.
            /// </summary>
            private IBrNetworkClientFactory factory = new BrNetworkClientFactory();

            /// <summary>
            /// Creates the TCP client.
            /// </summary>
            /// <param name="hostName">Name of the host.</param>
            /// <param name="port">The port.</param>
            /// <returns></returns>
            /// <exception cref="System.NotSupportedException"></exception>
            public BrTcpClient CreateTcpClient(string hostName, int port)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Creates the UDP client.
            /// </summary>
            /// <param name="hostName">Name of the host.</param>
            /// <param name="port">The port.</param>
            /// <returns></returns>
            /// <exception cref="System.NotSupportedException"></exception>
            public BrUdpClient CreateUdpClient(string hostName, int port)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Creates the socket.
            /// </summary>
            /// <param name="protocol">The protocol.</param>
            /// <returns></returns>
            public IBrSocket CreateSocket(BrProtocolType protocol)
            {
                // Throws IOException here when SaveDirectoryBase has not been set.
                return new BrSocketRecorder(factory.CreateSocket(protocol));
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
        /// Which way the last recorded bytes went; a change of direction starts a new file.
        /// StubSocket uses the same values.
        /// </summary>
        internal enum SocketDirection
        {
            None,
            Receive,
            Send
        }

        public class BrSocketRecorder : IBrSocket
        {
            /// <summary>
            /// save data base directory
            /// </summary>
            public static IBrDirectoryInfo SaveDirectoryBase = null;
            
            private IBrSocket _socket;
            IBrDirectoryInfo SaveDirectory;
            
            private SocketDirection _direction = SocketDirection.None;
            /// <summary>
            /// Exchange counter, starting at 0, so the first send file is Send_1.basedata.
            /// </summary>
            int Count = 0;
            /// <summary>
            /// Suffix for overflow files, reset to 1 for each new exchange, so the first overflow
            /// file is Send_1.basedata2.
            /// </summary>
            int OverflowCount = 1;
            static int _dirNum = 0;

            /// <summary>
            /// current recording send file
            /// </summary>
            IBrFileInfo CurrentSendFile;

            /// <summary>
            /// current recording received file
            /// </summary>
            IBrFileInfo CurrentReceivedFile;

            public BrSocketRecorder(IBrSocket socket)
            {
                if (SaveDirectoryBase == null)
                {
                    throw new IOException("No Directory");
                }

                _dirNum++;
                SaveDirectory = SaveDirectoryBase;

                _socket = socket;
            }

            public void Connect(string hostName, int port)
            {
                _socket.Connect(hostName, port);
            }

            public void Connect(byte[] ipAddress, int port)
            {
                _socket.Connect(ipAddress, port);
            }

            /// <summary>
            /// Bytes are recorded before the inner send, so the full count is written to the file
            /// even if the socket sends fewer bytes or throws.
            /// </summary>
            public int Send(byte[] buffer, int offset, int count)
            {
                //
                // recording
                //
                if (_direction != SocketDirection.Send || CurrentSendFile == null)
                {
                    Count++;
                    OverflowCount = 1;
                    _direction = SocketDirection.Send;
                    CurrentSendFile = SaveDirectory.CreateNewFile("Send_" + Count + ".basedata");
                }

                var isCapacityOver = false;
                // The file is opened in Open mode and sought to its end, so each call appends to
                // what earlier calls wrote.
                using (var outputStream = CurrentSendFile.Open(BrFileMode.Open))
                {
                    if (outputStream.Length != 0)
                    {
                        outputStream.Seek(0, SeekOrigin.End);
                    }

                    // The size is checked before writing, so one write can take a file past
                    // 100,000,000 bytes. The next call then goes to a new overflow file, which
                    // later sends in the same exchange keep using.
                    if (outputStream.Position > 100000000)
                    {
                        isCapacityOver = true;
                    }
                    else
                    {
                        outputStream.Write(buffer, offset, count);
                    }
                }

                if (isCapacityOver)
                {
                    // 100MB over
                    CurrentSendFile = SaveDirectory.CreateNewFile("Send_" + Count + ".basedata" + (++OverflowCount));

                    using (var outputStream = CurrentSendFile.Open(BrFileMode.Open))
                    {
                        if (outputStream.Length != 0)
                        {
                            outputStream.Seek(0, SeekOrigin.End);
                        }

                        outputStream.Write(buffer, offset, count);
                    }
                }

                return _socket.Send(buffer, offset, count);
            }

            /// <summary>
            /// Receive does not advance Count, so replies go to Receive_N for the latest Send_N;
            /// data received before any send goes to Receive_0.basedata. Receive files have no size
            /// cap.
            /// </summary>
            public int Receive(byte[] buffer, int byteOffset, int byteCount)
            {
                int readlength = _socket.Receive(buffer, byteOffset, byteCount);
                // A negative result is returned without being recorded; a zero-byte read still
                // creates the receive file when the direction changes.
                if (readlength < 0) return readlength;

                // recording
                if (_direction != SocketDirection.Receive || CurrentReceivedFile == null)
                {
                    _direction = SocketDirection.Receive;
                    CurrentReceivedFile = SaveDirectory.CreateNewFile("Receive_" + Count + ".basedata");
                }

                using (var outputStream = CurrentReceivedFile.Open(BrFileMode.Open))
                {
                    if (outputStream.Length != 0)
                    {
                        outputStream.Seek(0, SeekOrigin.End);
                    }

                    outputStream.Write(buffer, byteOffset, readlength);
                }

                return readlength;
            }

            /// <summary>
            /// Same as the offset overload, but the bytes read are taken from the start of the
            /// buffer.
            /// </summary>
            public int Receive(byte[] buffer)
            {
                int readlength = _socket.Receive(buffer);

                if (readlength < 0) return readlength;

                //
                // receive recording
                //
                if (_direction != SocketDirection.Receive || CurrentReceivedFile == null)
                {
                    _direction = SocketDirection.Receive;
                    CurrentReceivedFile = SaveDirectory.CreateNewFile("Receive_" + Count + ".basedata");
                }

                using (var outputStream = CurrentReceivedFile.Open(BrFileMode.Open))
                {
                    if (outputStream.Length != 0)
                    {
                        outputStream.Seek(0, SeekOrigin.End);
                    }

                    outputStream.Write(buffer, 0, readlength);
                }

                return readlength;
            }

            /// <summary>
            /// Close, Shutdown, SetTimeout and Dispose only forward to the inner socket; recording
            /// files are opened per write, so nothing here needs closing.
            /// </summary>
            public void Close()
            {
                _socket.Close();
            }

            public void Shutdown(BrConnectionDirection connection)
            {
                _socket.Shutdown(connection);
            }

            public void SetTimeout(int milisec, BrConnectionDirection connection)
            {
                _socket.SetTimeout(milisec, connection);
            }

            public void Dispose()
            {
                _socket.Dispose();
            }
        }
    }
}

/*
 * Moves raw setting bytes between the program and a device over a PrintPortController. Send writes
 * a payload, Retrieve writes a request and then collects the reply, and Read only collects what
 * the device sends. Each method runs its work on the thread pool, opens and disposes its own
 * controller with read and write timeouts of 100, and logs every step through the per-device
 * SettingDebugger entry. Outgoing and incoming bytes are also handed to that debugger as dump
 * files, so every call writes to the device-specific debug output as well as to the port.
 */
using System;
using System.Linq;
using System.Threading;
using System.IO;

using System.Threading.Tasks;

namespace DeployLib
{
    public class SettingCommunicator
    {
        /// <summary>
        /// Pairs the bytes collected by Retrieve with whether its read loop gave up after too many
        /// empty reads. Bytes is null when connecting or writing the request failed, and can hold a
        /// partial reply when Timeout is true.
        /// </summary>
        public class RetrievedBytesWithTimeout
        {
            public RetrievedBytesWithTimeout(byte[] bytes, bool timeout)
            {
                this.Bytes = bytes;
                this.Timeout = timeout;
            }

            public Byte[] Bytes { get; private set; }

            public bool Timeout { get; private set; }
        }
        #region Implementation

        private const int BASE_WAITTIME = 5000;

        private int _baseWaitTime;

        public SettingCommunicator(int baseWaitTimeForDeviceProcessing = BASE_WAITTIME)
        {
            this._baseWaitTime = baseWaitTimeForDeviceProcessing;
        }

        /// <summary>
        /// 指定したデバイスに対して設定値を送信します。
        /// </summary>
        /// <param name="devProfile">取得対象のデバイスプロファイル</param>
        /// <param name="writeData">書き込むデータ</param>
        /// <param name="token">CancellationToken</param>
        /// <returns>0:正常終了, -1: 異常終了</returns>
        public async Task<int> Send(DeviceProfile devProfile, Byte[] writeData, CancellationToken token)
        {
            // Returns 0 only when every byte of writeData reached the controller, and -1 when the
            // connection fails or the write falls short. The count actually written is logged
            // either way and stays 0 when the connection fails.
            return await Task.Run(async () =>
            {
                await SettingDebugger.Instance[devProfile].WriteLine(SettingLogger.LogLevel.Trace, "[SettingCommunicator.Send] Start sending...").ConfigureAwait(false);

                int nReturn = 0;
                int nWrite = 0;
                // The payload is dumped before connecting, so a dump exists even for a call whose
                // connection fails.
                WriteAllBytesDebug(GetDumpFileNameWithCurrentTimeStamp("send"), writeData, devProfile);
                using (var controller = new PrintPortController(token))
                {
                    controller.ReadTimeout = 100;
                    controller.WriteTimeout = 100;
                    if (controller.Connect(devProfile))
                    {
                        // 書き込み
                        while (nWrite < writeData.Length)
                        {
                            // WriteData may accept only part of the remaining bytes, so the offset
                            // advances by each returned count: a 3000-byte payload accepted as
                            // 1024, 1024 and 952 ends with nWrite at 3000. A negative count stops
                            // the loop, and a count of 0 leaves the offset where it is and tries
                            // again.
                            int nRemaining = writeData.Length - nWrite;
                            int nTemp = controller.WriteData(writeData, nWrite, nRemaining);
                            if (nTemp < 0)
                            {
                                break;
                            }
                            nWrite += nTemp;
                        }

                        // A break on a negative count leaves nWrite short of the length, which is
                        // what turns a mid-stream write failure into -1.
                        if (nWrite != writeData.Length)
                        {
                            await SettingDebugger.Instance[devProfile].WriteLine(SettingLogger.LogLevel.Trace, $"[SettingCommunicator.Send] Data writing has failed. Expected length = {writeData.Length}, Actual length = {nWrite}").ConfigureAwait(false);
                            nReturn = -1;
                        }
                        else
                        {
                            nReturn = 0;
                        }
                    }
                    else
                    {
                        nReturn = -1;
                        await SettingDebugger.Instance[devProfile].WriteLine(SettingLogger.LogLevel.Trace, $"[SettingCommunicator.Send] Connection to {devProfile.ToString()} has failed").ConfigureAwait(false);
                    }
                }

                await SettingDebugger.Instance[devProfile].WriteLine(SettingLogger.LogLevel.Information, $"[SettingCommunicator.Send] Send size : {nWrite}").ConfigureAwait(false);
                await SettingDebugger.Instance[devProfile].WriteLine(SettingLogger.LogLevel.Trace, "[SettingCommunicator.Send] Complete").ConfigureAwait(false);

                return nReturn;
            });
        }

        /// <summary>
        /// 指定したデバイスに対して、設定値取得リクエストを送信します。
        /// </summary>
        /// <param name="devProfile">取得対象のデバイスプロファイル</param>
        /// <param name="writeData">送信するデータ</param>
        /// <param name="token">CancellationToken</param>
        /// <param name="checkFunc">返答の終了を確認する関数</param>
        /// <returns>受信したデータとタイムアウト発生有無</returns>
        public async Task<RetrievedBytesWithTimeout> Retrieve(DeviceProfile devProfile, Byte[] writeData, CancellationToken token, Func<byte[], byte[], bool> checkFunc = null)
        {
            // Writes the request the same way Send does, pauses one second, then reads the reply
            // in 1024-byte chunks. Reading ends when ReadData returns a negative count, when
            // checkFunc accepts the reply, or when more than 400 consecutive reads return nothing.
            // On connection or write failure the result carries null bytes and Timeout false.
            return await Task.Run(async () =>
            {
                await SettingDebugger.Instance[devProfile].WriteLine(SettingLogger.LogLevel.Trace, "[SettingCommunicator.Retrieve] Start retrieving...").ConfigureAwait(false);

                Byte[] bytes = null;
                bool isTimeoutOccured = false;
                WriteAllBytesDebug(GetDumpFileNameWithCurrentTimeStamp("readreq"), writeData, devProfile);
                using (var controller = new PrintPortController(token))
                {
                    controller.ReadTimeout = 100;
                    controller.WriteTimeout = 100;
                    if (controller.Connect(devProfile))
                    {
                        // 書き込み
                        int nWrite = 0;
                        while (nWrite < writeData.Length)
                        {
                            int nRemaining = writeData.Length - nWrite;
                            int nTemp = controller.WriteData(writeData, nWrite, nRemaining);
                            if (nTemp < 0)
                            {
                                break;
                            }
                            nWrite += nTemp;
                        }

                        // デバイス側の準備ができるのを1秒待つ
                        if (nWrite == writeData.Length)
                        {
                            // Blocks the pool thread for the full second, and only after the whole
                            // request was written.
                            System.Threading.Thread.Sleep(1000);

                            // データ読み込み
                            int nReadCount = 0;
                            using (var ms = new MemoryStream())
                            {
                                int nLength = 0;
                                byte[] abyteTemp = new byte[1024];
                                // A negative return from ReadData ends the loop, 0 counts as an
                                // empty read, and a positive value is the number of bytes to
                                // append from abyteTemp.
                                while ((nLength = controller.ReadData(abyteTemp, 0, abyteTemp.Length)) >= 0)
                                {
                                    // 受信データが０バイトの場合は、継続か終了か
                                    if (nLength == 0)
                                    {
                                        // 返答のチェックを行う
                                        if (nReadCount == 0 && checkFunc != null && checkFunc(ms.ToArray(), writeData))
                                        {
                                            // Reached only on the first empty read after data
                                            // arrived, or on the very first read with an empty
                                            // buffer, because nReadCount is 0 only then. checkFunc
                                            // gets everything collected so far plus the request,
                                            // and a match ends reading without a timeout.
                                            await SettingDebugger.Instance[devProfile].WriteLine(SettingLogger.LogLevel.Trace, "[SettingCommunicator.Retrieve] Condition of checkFunc has been matched.").ConfigureAwait(false);
                                            break;
                                        }

                                        // Consecutive empty reads are counted and any chunk with
                                        // data resets the count, so a timeout needs 401 empty
                                        // reads in a row: 400 continue and the 401st sets the
                                        // flag. checkFunc is not consulted again until new data
                                        // arrives.
                                        nReadCount++;
                                        if (nReadCount <= 400)
                                        {
                                            continue;
                                        }
                                        await SettingDebugger.Instance[devProfile].WriteLine(SettingLogger.LogLevel.Trace, $"[SettingCommunicator.Retrieve] Data reading is timeout (nReadCount = {nReadCount}).").ConfigureAwait(false);
                                        isTimeoutOccured = true;
                                        break;
                                    }
                                    else
                                    {
                                        nReadCount = 0;
                                    }

                                    // 実際にデータを受信している場合
                                    ms.Write(abyteTemp, 0, nLength);
                                }

                                // Set on every exit from the loop, so a timed-out read still
                                // returns the bytes received before the timeout.
                                bytes = ms.ToArray();
                            }
                        }
                        else
                        {
                            // bytes stays null here, so callers see a null reply with Timeout
                            // false.
                            await SettingDebugger.Instance[devProfile].WriteLine(SettingLogger.LogLevel.Trace, $"[SettingCommunicator.Retrieve] Data writing has failed. Expected length = {writeData.Length}, Actual length = {nWrite}").ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        await SettingDebugger.Instance[devProfile].WriteLine(SettingLogger.LogLevel.Trace, $"[SettingCommunicator.Retrieve] Connection to {devProfile.ToString()} has failed").ConfigureAwait(false);
                    }
                }

                await SettingDebugger.Instance[devProfile].WriteLine(SettingLogger.LogLevel.Information, $"[SettingCommunicator.Retrieve] Result size : {bytes?.Length}").ConfigureAwait(false);
                WriteAllBytesDebug(GetDumpFileNameWithCurrentTimeStamp("response"), bytes, devProfile);

                // Complete is logged only when the reply ended without a timeout; the result is
                // returned in both cases.
                if (!isTimeoutOccured)
                {
                    await SettingDebugger.Instance[devProfile].WriteLine(SettingLogger.LogLevel.Trace, "[SettingCommunicator.Retrieve] Complete").ConfigureAwait(false);
                }
      
                return new RetrievedBytesWithTimeout(bytes, isTimeoutOccured);
            });
        }

        /// <summary>
        /// Builds a relative dump name from the suffix, an underscore, the local time from year
        /// down to milliseconds as 17 digits, and .bin. Calls made within the same millisecond get
        /// the same name.
        /// </summary>
        private string GetDumpFileNameWithCurrentTimeStamp(string suffix)
        {
            return suffix + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".bin";
        }

        /// <summary>
        /// Routes every dump in this class through the per-device debugger; data may be null, as
        /// after a failed Retrieve or Read.
        /// </summary>
        private void WriteAllBytesDebug(String filePath, Byte[] data, DeviceProfile devProfile)
        {
            SettingDebugger.Instance[devProfile].DumpBytesArray(filePath, data);
        }

        /// <summary>
        /// 端末から RAW 設定内容を読み込み、データを受け取ります。
        /// </summary>
        /// <param name="devProfile"></param>
        /// <param name="token"></param>
        public async Task<Byte[]> Read(DeviceProfile devProfile, CancellationToken token)
        {
            // Collects whatever the device sends without writing a request first. Reading stops on
            // a negative ReadData result or after more than 10 consecutive empty reads, far fewer
            // than the 400 Retrieve allows, and the result is null if the connection fails. There
            // is no timeout flag, so an early stop and a complete read look the same to the
            // caller.
            return await Task.Run(async () =>
          {
              await SettingDebugger.Instance[devProfile].WriteLine(SettingLogger.LogLevel.Trace, "[SettingCommunicator.Read] Start reading...").ConfigureAwait(false);
              Byte[] bytes = null;
              using (var controller = new PrintPortController(token))
              {
                  controller.ReadTimeout = 100;
                  controller.WriteTimeout = 100;
                  if (controller.Connect(devProfile))
                  {
                      // データ読み込み
                      int nReadCount = 0;
                      using (var ms = new MemoryStream())
                      {
                          int nLength = 0;
                          byte[] abyteTemp = new byte[1024];
                          while ((nLength = controller.ReadData(abyteTemp, 0, abyteTemp.Length)) >= 0)
                          {
                              // 受信データが０バイトの場合は、継続か終了か
                              if (nLength == 0)
                              {
                                  // The 11th empty read in a row ends the loop; a non-empty chunk
                                  // resets the count to 0.
                                  nReadCount++;
                                  if (nReadCount <= 10)
                                  {
                                      continue;
                                  }
                                  break;
                              }
                              else
                              {
                                  nReadCount = 0;
                              }

                              // 実際にデータを受信している場合
                              ms.Write(abyteTemp, 0, nLength);
                          }

                          bytes = ms.ToArray();
                      }
                  }
                  else
                  {
                      await SettingDebugger.Instance[devProfile].WriteLine(SettingLogger.LogLevel.Trace, $"[SettingCommunicator.Read] Connection to {devProfile.ToString()} has failed").ConfigureAwait(false);
                  }
              }

              await SettingDebugger.Instance[devProfile].WriteLine(SettingLogger.LogLevel.Information, $"[SettingCommunicator.Read] Result size : {bytes?.Length}").ConfigureAwait(false);
              // Unlike Send and Retrieve, this dump uses a fixed name rather than a time-stamped
              // one.
              WriteAllBytesDebug("readdata.bin", bytes, devProfile);
              await SettingDebugger.Instance[devProfile].WriteLine(SettingLogger.LogLevel.Trace, "[SettingCommunicator.Read] Complate").ConfigureAwait(false);
              return bytes;
          });
        }
        #endregion
    }
}

/*
 * Discovers SNMP devices on the local IPv4 networks. From each non-loopback local interface it
 * sends one GET for a fixed set of MIB objects to port 161 at the configured search addresses, or
 * at broadcast addresses when none of them parse, and then reads the replies. Each reply that
 * parses without error becomes a BrNetworkDeviceInfo. ComplementNetworkDeviceInfo then fills it in
 * with a second query over a per-device SNMP client, and only when every follow-up value is
 * evaluated is the address recorded and the callback fired. The three public enumerations differ
 * in timing: a continuous loop, timed broadcast rounds, and one task per search address. All their
 * tasks share the locked discovered-address list and an interlocked request counter, and the
 * static helpers reuse the enumerator to check whether a remembered IP, node name or MAC still
 * answers.
 */
using System;
using Norvirex.Common.Device;
using Norvirex.Common.DeviceControl;
using static Norvirex.Common.DeviceControl.BrOID;
using Norvirex.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Norvirex.Connection.Network
{
	/// <summary>
	/// The discovered list is never cleared. Once an instance has reported an address, later
	/// enumerations on that same instance skip it.
	/// </summary>
	public class BrNetworkDeviceEnumerator
	{
		/// <summary>
		/// Well-known SNMP agent port; every request in this class is sent to it.
		/// </summary>
		private const int PORT_SNMP = 161;

		/// <summary>
		/// In EnumerateDevices this is both the pause between search addresses and the timeout for
		/// each follow-up query.
		/// </summary>
		private const int TASK_WAIT_TIME = 1000;

		/// <summary>
		/// Default receive timeout in milliseconds, copied into _receive_wait_time and applied to
		/// every socket this class opens.
		/// </summary>
		private const int RECEIVE_WAIT_TIME = 10000;

		/// <summary>
		/// Shared by all concurrent tasks. Interlocked.Increment(...) - 1 yields the pre-increment
		/// value, so the requests are numbered 0, 1, 2 and so on, with no duplicates across
		/// threads.
		/// </summary>
		private int _requestID;

		private BrNetworkDeviceFoundCallback _callback;

		/// <summary>
		/// Instance field rather than the constant, so FindMatchingDeviceWithSpecifiedMACAddresses
		/// can lower it to 5000 through an object initializer before enumerating.
		/// </summary>
		private int _receive_wait_time = RECEIVE_WAIT_TIME;

		private object _lockObj = new object();

		/// <summary>
		/// Holds the addresses already handed to the callback, in BrIPAddress.ToString() form. It
		/// is read and written only under _lockObj.
		/// </summary>
		private List<string> _discoveredAddresses;

		/// <summary>
		/// Never empty after construction, because ParseIPAddresses falls back to broadcast
		/// addresses.
		/// </summary>
		private List<BrIPAddress> _searchAddresses;

		/// <summary>
		/// The caller's list is parsed once here, so later changes to that list do not affect this
		/// instance.
		/// </summary>
		public BrNetworkDeviceEnumerator(List<string> searchAddresses, BrNetworkDeviceFoundCallback callback, bool alwaysIncludeBroadcast = false)
		{
			_searchAddresses = ParseIPAddresses(searchAddresses, alwaysIncludeBroadcast);
			_callback = callback;
			_discoveredAddresses = new List<string>();
		}

		/// <summary>
		/// Used as a cheap early filter in the receive loops, before any packet parsing. Two tasks
		/// can both pass it for the same address; AddAsDiscoveredAddress then decides which of them
		/// reports.
		/// </summary>
		private bool IsAlreadyDiscoveredAddress(string ipAddress)
		{
			lock (_lockObj)
			{
				return _discoveredAddresses.Contains(ipAddress);
			}
		}

		/// <summary>
		/// The check and the add happen under one lock, so only the first caller for an address
		/// gets true. This keeps the callback to at most one call per address per instance.
		/// </summary>
		private bool AddAsDiscoveredAddress(string ipAddress)
		{
			lock (_lockObj)
			{
				if (_discoveredAddresses.Contains(ipAddress))
				{
					return false;
				}
				_discoveredAddresses.Add(ipAddress);
				return true;
			}
		}

		private List<BrIPAddress> ParseIPAddresses(List<string> addresses, bool includeBroadcast)
		{
			List<BrIPAddress> list = new List<BrIPAddress>();
			if (addresses != null)
			{
				foreach (string address in addresses)
				{
					if (BrIPAddress.TryParse(address, out var ipAddress))
					{
						list.Add(ipAddress);
					}
				}
			}
			if (list.Count < 1)
			{
				BrIPAddress[] broadcastAddresses = BrIPAddress.BroadcastAddresses;
				if (broadcastAddresses != null && broadcastAddresses.Length > 0)
				{
					list.AddRange(broadcastAddresses);
				}
				else
				{
					list.Add(BrIPAddress.LimitedBroadcast);
				}
			}
			return list;
		}

		/// <summary>
		/// Runs until the token is cancelled. Each interface task loops over the search addresses:
		/// it sends one request, reads replies until an exception or cancellation leaves the inner
		/// loop, then pauses TASK_WAIT_TIME before moving to the next address. All exceptions,
		/// including those from the tasks, end in empty catches.
		/// </summary>
		public virtual async Task EnumerateDevices(CancellationToken token, string communityNameGet = "public")
		{
			try
			{
				List<Task> enumerateTasks = new List<Task>();
				BrDns dns = CreateDns();
				string hostName = dns.GetHostName();
				BrIPAddress[] hostAddress = dns.GetHostAddresses(hostName);
				// When the host has no addresses, Any is tried instead. The interface filter below
				// still decides whether any task starts.
				if (hostAddress == null || hostAddress.Count() == 0)
				{
					hostAddress = new BrIPAddress[1] { BrIPAddress.Any };
				}
				for (int i = 0; i < hostAddress.Length; i++)
				{
					BrIPAddress localAddress = hostAddress[i];
					// Only IPv4, non-loopback interfaces get a socket and a task.
					if (localAddress.IsInternetwork && !localAddress.IsLoopback)
					{
						Task task = Task.Run(async delegate
						{
							using (IBrUdpSocket socket = CreateUdpSocket())
							{
								// The receive timeout bounds each ReceiveFrom wait, and the
								// Broadcast option allows SendTo to target broadcast addresses.
								socket.SetSocketOption(BrSocketOptionLevel.Socket, BrSocketOptionName.ReceiveTimeout, _receive_wait_time);
								socket.SetSocketOption(BrSocketOptionLevel.IP, BrSocketOptionName.IpTimeToLive, 128);
								socket.SetSocketOption(BrSocketOptionLevel.Socket, BrSocketOptionName.Broadcast, 1);
								// Binding to this interface's address makes requests leave from it
								// and replies arrive on it.
								socket.Bind(localAddress.ToString());
								BrMIB mibSerialNumber = new OID_SerialNumber().Mib;
								BrMIB mibVendorID = new OID_VendorID().Mib;
								BrMIB mibStatusDisplay = new OID_StatusDisplay().Mib;
								BrMIB mibInterfaceMacAddress = new OID_InterfaceMacAddress().Mib;
								BrMIB mibModelName = new OID_ModelName().Mib;
								// All five objects go in a single GET. Of the replies, only the
								// model name, serial number and interface MAC are copied into the
								// device info below.
								List<BrMIB> baseMibs = new List<BrMIB> { mibSerialNumber, mibVendorID, mibStatusDisplay, mibInterfaceMacAddress, mibModelName };
								while (!token.IsCancellationRequested)
								{
									foreach (BrIPAddress searchAddress in _searchAddresses)
									{
										try
										{
											int requestID = Interlocked.Increment(ref _requestID) - 1;
											// The request packet is rebuilt for every send, so
											// each one carries a fresh request ID.
											byte[] sendPacket = new BrSnmpPacket(requestID, baseMibs, 0, communityNameGet).ReadPacket();
											socket.SendTo(sendPacket, searchAddress.ToString(), PORT_SNMP);
											// The only exits from this loop are cancellation, an
											// exception caught below, or the length guard, which
											// returns from the whole task.
											while (!token.IsCancellationRequested)
											{
												// Placeholders for the by-ref sender address and
												// port that ReceiveFrom fills in.
												string receiveAddressString = BrIPAddress.Any.ToString();
												int portNumber = 0;
												byte[] buffer = new byte[1024];
												int length = socket.ReceiveFrom(buffer, ref receiveAddressString, ref portNumber);
												// A reported length larger than the 1024-byte buffer
												// ends this interface's task entirely, not just this
												// read.
												if (length > 1024)
												{
													return;
												}
												// Parsing and re-formatting normalises the sender
												// text so it matches the strings stored in the
												// discovered list.
												string receiveAddress = BrIPAddress.Parse(receiveAddressString).ToString();
												if (IsAlreadyDiscoveredAddress(receiveAddress))
												{
													continue;
												}
												// Copying exactly length bytes keeps the stale tail
												// of the buffer out of the packet parser.
												byte[] bytes = new byte[length];
												Array.Copy(buffer, bytes, length);
												BrSnmpPacket brSnmpPacket = new BrSnmpPacket(bytes);
												// Unparseable replies and replies with a non-zero
												// error status are ignored, and reading continues.
												if (!brSnmpPacket.IsValidPacket() || brSnmpPacket.GetError() != 0)
												{
													continue;
												}
												BrNetworkDeviceInfo info = new BrNetworkDeviceInfo();
												info.IPAddress = receiveAddress;
												// Results are matched by MIB. Values that are not
												// octet strings leave the field unset, and null
												// strings become "".
												foreach (KeyValuePair<BrMIB, BrAsn1Node> result in brSnmpPacket.GetResults())
												{
													if (mibModelName.Equals(result.Key))
													{
														if (result.Value is BrAsn1OctetString brAsn1OctetString)
														{
															info.ModelName = brAsn1OctetString.GetStringValue() ?? "";
														}
													}
													else if (mibSerialNumber.Equals(result.Key))
													{
														if (result.Value is BrAsn1OctetString brAsn1OctetString2)
														{
															info.SerialNumber = brAsn1OctetString2.GetStringValue() ?? "";
														}
													}
													else if (mibInterfaceMacAddress.Equals(result.Key) && result.Value is BrAsn1OctetString brAsn1OctetString3)
													{
														// The MAC is set only when the value is exactly six
														// bytes; otherwise MakeMACAddressString returns null
														// and the field keeps its default.
														string macAddress = MakeMACAddressString(brAsn1OctetString3.GetValue());
														if (!string.IsNullOrEmpty(macAddress))
														{
															info.MACAddress = macAddress;
														}
													}
												}
												// The follow-up query is awaited, so this interface
												// reads no further replies until
												// ComplementNetworkDeviceInfo finishes: up to 3
												// attempts of TASK_WAIT_TIME each.
												await Task.Run(delegate
												{
													ComplementNetworkDeviceInfo(info, TASK_WAIT_TIME, 3, communityNameGet);
												});
											}
										}
										catch (Exception)
										{
										}
										// If the token is cancelled, this delay throws outside the
										// try. That ends the task, and the resulting exception
										// from Task.WhenAll is swallowed by the outer catch.
										await Task.Delay(TASK_WAIT_TIME, token);
									}
								}
							}
						});
						enumerateTasks.Add(task);
					}
				}
				await Task.WhenAll(enumerateTasks);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// For each interface, a receive task runs alongside the sends. Each search address gets
		/// broadcastRepeatCount sends, and each send is followed by a wait of up to
		/// broadcastTimeout for the receive task. For example, 2 addresses with 1 repeat at 3000 ms
		/// gives about 6 s of listening before the socket is closed.
		/// </summary>
		public virtual async Task EnumerateDevicesBroadcastAddress(CancellationToken token, int broadcastTimeout = 3000, int broadcastRepeatCount = 1, int unicastTimeout = 3000, int unicastRepeatCount = 3, string communityNameGet = "public")
		{
			try
			{
				List<Task> enumerateTasks = new List<Task>();
				BrDns brDns = CreateDns();
				string hostName = brDns.GetHostName();
				BrIPAddress[] hostAddress = brDns.GetHostAddresses(hostName);
				if (hostAddress == null || hostAddress.Count() == 0)
				{
					hostAddress = new BrIPAddress[1] { BrIPAddress.Any };
				}
				BrMIB mibSerialNumber = new OID_SerialNumber().Mib;
				BrMIB mibVendorID = new OID_VendorID().Mib;
				BrMIB mibStatusDisplay = new OID_StatusDisplay().Mib;
				BrMIB mibInterfaceMacAddress = new OID_InterfaceMacAddress().Mib;
				BrMIB mibModelName = new OID_ModelName().Mib;
				List<BrMIB> baseMibs = new List<BrMIB> { mibSerialNumber, mibVendorID, mibStatusDisplay, mibInterfaceMacAddress, mibModelName };
				for (int i = 0; i < hostAddress.Length; i++)
				{
					BrIPAddress eachIpAddress = hostAddress[i];
					if (!eachIpAddress.IsInternetwork || eachIpAddress.IsLoopback)
					{
						continue;
					}
					Task task = Task.Run(async delegate
					{
						// Created outside the try so that the finally below can dispose it on
						// every path.
						IBrUdpSocket brUdpSocket = CreateUdpSocket();
						try
						{
							brUdpSocket.SetSocketOption(BrSocketOptionLevel.Socket, BrSocketOptionName.ReceiveTimeout, _receive_wait_time);
							brUdpSocket.SetSocketOption(BrSocketOptionLevel.IP, BrSocketOptionName.IpTimeToLive, 128);
							brUdpSocket.SetSocketOption(BrSocketOptionLevel.Socket, BrSocketOptionName.Broadcast, 1);
							brUdpSocket.Bind(eachIpAddress.ToString());
							// On cancellation the socket is disposed from outside the receive
							// loop, instead of waiting for the loop to reach its token check.
							using (token.Register(delegate
							{
								brUdpSocket.Dispose();
							}))
							{
								if (!token.IsCancellationRequested)
								{
									CancellationTokenSource cancellationTokenSourceForBroadcast = new CancellationTokenSource();
									try
									{
										using (cancellationTokenSourceForBroadcast.Token.Register(delegate
										{
											brUdpSocket.Dispose();
										}))
										{
											// Started before the first send so that it is already
											// reading when replies come back.
											Task receiveTask = Task.Run(async delegate
											{
												while (!token.IsCancellationRequested && !cancellationTokenSourceForBroadcast.IsCancellationRequested)
												{
													string receiveAddressString = BrIPAddress.Any.ToString();
													int portNumber = 0;
													byte[] buffer = new byte[1024];
													int length = brUdpSocket.ReceiveFrom(buffer, ref receiveAddressString, ref portNumber);
													// The guard here ends only the receive task; the
													// send loop keeps running until its rounds are
													// finished.
													if (length > 1024)
													{
														break;
													}
													string receiveAddress = BrIPAddress.Parse(receiveAddressString).ToString();
													if (IsAlreadyDiscoveredAddress(receiveAddress))
													{
														continue;
													}
													byte[] destinationArray = new byte[length];
													Array.Copy(buffer, destinationArray, length);
													BrSnmpPacket brSnmpPacket = new BrSnmpPacket(destinationArray);
													if (!brSnmpPacket.IsValidPacket() || brSnmpPacket.GetError() != 0)
													{
														continue;
													}
													BrNetworkDeviceInfo info = new BrNetworkDeviceInfo();
													info.IPAddress = receiveAddress;
													foreach (KeyValuePair<BrMIB, BrAsn1Node> result in brSnmpPacket.GetResults())
													{
														if (mibModelName.Equals(result.Key))
														{
															if (result.Value is BrAsn1OctetString brAsn1OctetString)
															{
																info.ModelName = brAsn1OctetString.GetStringValue() ?? "";
															}
														}
														else if (mibSerialNumber.Equals(result.Key))
														{
															if (result.Value is BrAsn1OctetString brAsn1OctetString2)
															{
																info.SerialNumber = brAsn1OctetString2.GetStringValue() ?? "";
															}
														}
														else if (mibInterfaceMacAddress.Equals(result.Key) && result.Value is BrAsn1OctetString brAsn1OctetString3)
														{
															string macAddress = MakeMACAddressString(brAsn1OctetString3.GetValue());
															if (!string.IsNullOrEmpty(macAddress))
															{
																info.MACAddress = macAddress;
															}
														}
													}
													// Follow-up queries use the unicast timeout and
													// repeat count. They are awaited, so replies are
													// processed one device at a time.
													await Task.Run(delegate
													{
														ComplementNetworkDeviceInfo(info, unicastTimeout, unicastRepeatCount, communityNameGet);
													}).ConfigureAwait(continueOnCapturedContext: false);
												}
											});
											foreach (BrIPAddress address in _searchAddresses)
											{
												// One request ID per search address: the same packet
												// bytes are resent on every repeat.
												int requestID = Interlocked.Increment(ref _requestID) - 1;
												byte[] sendPacket = new BrSnmpPacket(requestID, baseMibs, 0, communityNameGet).ReadPacket();
												for (int j = 0; j < broadcastRepeatCount; j++)
												{
													if (!token.IsCancellationRequested || !cancellationTokenSourceForBroadcast.IsCancellationRequested)
													{
														await Task.Run(delegate
														{
															try
															{
																if (!token.IsCancellationRequested || !cancellationTokenSourceForBroadcast.IsCancellationRequested)
																{
																	brUdpSocket.SendTo(sendPacket, address.ToString(), PORT_SNMP);
																}
															}
															catch (Exception)
															{
															}
														}).ConfigureAwait(continueOnCapturedContext: false);
														// Blocks this thread for up to broadcastTimeout, or
														// less if the receive task has already ended. If the
														// token is cancelled it throws, which ends the task.
														receiveTask.Wait(broadcastTimeout, token);
													}
												}
											}
										}
									}
									finally
									{
										if (cancellationTokenSourceForBroadcast != null)
										{
											cancellationTokenSourceForBroadcast.Dispose();
										}
									}
								}
								// Closes the socket once every send round has finished, so no more
								// replies are read on it.
								brUdpSocket.Dispose();
							}
						}
						finally
						{
							if (brUdpSocket != null)
							{
								brUdpSocket.Dispose();
							}
						}
					});
					enumerateTasks.Add(task);
				}
				// The tasks are awaited in order. The first one that throws jumps to the empty
				// catch, and any tasks still running are no longer awaited.
				foreach (Task item in enumerateTasks)
				{
					await item.ConfigureAwait(continueOnCapturedContext: false);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// For each interface and search address pair, a socket is created and bound on the calling
		/// thread. A task then sends one request and handles at most one reply that passes the
		/// filters. For example, 2 interfaces and 3 addresses give 6 sockets and about 600 ms of
		/// Thread.Sleep before the first await.
		/// </summary>
		public virtual async Task EnumerateDevicesUnicastAddress(CancellationToken token, int unicastTimeout = 3000, int unicastRepeatCount = 3, string communityNameGet = "public")
		{
			try
			{
				List<Task> enumerateTasks = new List<Task>();
				BrDns brDns = CreateDns();
				string hostName = brDns.GetHostName();
				BrIPAddress[] hostAddress = brDns.GetHostAddresses(hostName);
				if (hostAddress == null || hostAddress.Count() == 0)
				{
					hostAddress = new BrIPAddress[1] { BrIPAddress.Any };
				}
				BrMIB mibSerialNumber = new OID_SerialNumber().Mib;
				BrMIB mibVendorID = new OID_VendorID().Mib;
				BrMIB mibStatusDisplay = new OID_StatusDisplay().Mib;
				BrMIB mibInterfaceMacAddress = new OID_InterfaceMacAddress().Mib;
				BrMIB mibModelName = new OID_ModelName().Mib;
				List<BrMIB> baseMibs = new List<BrMIB> { mibSerialNumber, mibVendorID, mibStatusDisplay, mibInterfaceMacAddress, mibModelName };
				foreach (BrIPAddress eachIpAddress in hostAddress)
				{
					if (!eachIpAddress.IsInternetwork || eachIpAddress.IsLoopback)
					{
						continue;
					}
					foreach (BrIPAddress eachSearchAddress in _searchAddresses)
					{
						// This socket is never given the Broadcast option, unlike the sockets in
						// the other enumerations.
						IBrUdpSocket socket = CreateUdpSocket();
						socket.SetSocketOption(BrSocketOptionLevel.Socket, BrSocketOptionName.ReceiveTimeout, _receive_wait_time);
						socket.SetSocketOption(BrSocketOptionLevel.IP, BrSocketOptionName.IpTimeToLive, 128);
						socket.Bind(eachIpAddress.ToString());
						Task item = Task.Run(delegate
						{
							// The task takes ownership of the socket and disposes it when it
							// finishes, whether it sent or returned early.
							using (socket)
							{
								using (token.Register(delegate
								{
									socket.Dispose();
								}))
								{
									// A token cancelled before the task starts means nothing is
									// sent at all.
									if (token.IsCancellationRequested)
									{
										return;
									}
									try
									{
										int requestID = Interlocked.Increment(ref _requestID) - 1;
										byte[] sendPacket = new BrSnmpPacket(requestID, baseMibs, 0, communityNameGet).ReadPacket();
										socket.SendTo(sendPacket, eachSearchAddress.ToString(), PORT_SNMP);
										while (!token.IsCancellationRequested)
										{
											string receiveAddressString = BrIPAddress.Any.ToString();
											int portNumber = 0;
											byte[] buffer = new byte[1024];
											int length = socket.ReceiveFrom(buffer, ref receiveAddressString, ref portNumber);
											if (length > 1024)
											{
												break;
											}
											string receiveAddress = BrIPAddress.Parse(receiveAddressString).ToString();
											// Replies from already-reported devices do not use up
											// this socket's single handled reply; reading simply
											// continues.
											if (IsAlreadyDiscoveredAddress(receiveAddress))
											{
												continue;
											}
											byte[] bytes = new byte[length];
											Array.Copy(buffer, bytes, length);
											BrSnmpPacket brSnmpPacket = new BrSnmpPacket(bytes);
											if (!brSnmpPacket.IsValidPacket() || brSnmpPacket.GetError() != 0)
											{
												continue;
											}
											BrNetworkDeviceInfo info = new BrNetworkDeviceInfo();
											info.IPAddress = receiveAddress;
											foreach (KeyValuePair<BrMIB, BrAsn1Node> result in brSnmpPacket.GetResults())
											{
												if (mibModelName.Equals(result.Key))
												{
													if (result.Value is BrAsn1OctetString brAsn1OctetString)
													{
														info.ModelName = brAsn1OctetString.GetStringValue() ?? "";
													}
												}
												else if (mibSerialNumber.Equals(result.Key))
												{
													if (result.Value is BrAsn1OctetString brAsn1OctetString2)
													{
														info.SerialNumber = brAsn1OctetString2.GetStringValue() ?? "";
													}
												}
												else if (mibInterfaceMacAddress.Equals(result.Key) && result.Value is BrAsn1OctetString brAsn1OctetString3)
												{
													string macAddress = MakeMACAddressString(brAsn1OctetString3.GetValue());
													if (!string.IsNullOrEmpty(macAddress))
													{
														info.MACAddress = macAddress;
													}
												}
											}
											// Runs the follow-up query synchronously on this task.
											// The break afterwards means each socket processes
											// only one device.
											ComplementNetworkDeviceInfo(info, unicastTimeout, unicastRepeatCount, communityNameGet);
											break;
										}
									}
									catch (Exception)
									{
									}
								}
							}
						});
						enumerateTasks.Add(item);
						// Spaces out socket creation by 100 ms per pair, and blocks the caller
						// while doing so.
						Thread.Sleep(100);
					}
				}
				foreach (Task item in enumerateTasks)
				{
					await item.ConfigureAwait(continueOnCapturedContext: false);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// All ten objects are queried in one EvaluateOIDs call, and the values are then copied in
		/// a fixed order. Processing stops at the first value that was not evaluated. Fields
		/// already set stay on the object, but the callback fires only when all ten were evaluated
		/// and the client connected. Any exception is swallowed.
		/// </summary>
		private void ComplementNetworkDeviceInfo(BrNetworkDeviceInfo deviceInfo, int timeoutMilliseconds = 1000, int repeatCount = 3, string communityNameGet = "public")
		{
			OID_PrintEngineType _oidPrintEngineType = new OID_PrintEngineType();
			OID_ScanSupport _oidScanSupport = new OID_ScanSupport();
			OID_FaxSupport _oidFaxSupport = new OID_FaxSupport();
			OID_PhoenixSupport _oidPhoenixSupport = new OID_PhoenixSupport();
			OID_NodeName _oidNodeName = new OID_NodeName();
			OID_Location _oidLocation = new OID_Location();
			OID_VendorName _oidVendorName = new OID_VendorName();
			OID_LanMac _oidLanMac = new OID_LanMac();
			OID_WlanMac _oidWlanMac = new OID_WlanMac();
			OID_WidiMac _oidWidiMac = new OID_WidiMac();
			try
			{
				using (BrSnmpClient brSnmpClient = CreateSnmpClient())
				{
					if (brSnmpClient.Connect(deviceInfo.IPAddress))
					{
						List<MIBQueryObject> mibs = new List<MIBQueryObject>
						{
							_oidNodeName,
							_oidLocation,
							_oidPrintEngineType,
							_oidScanSupport,
							_oidFaxSupport,
							_oidPhoenixSupport,
							_oidVendorName,
							_oidLanMac,
							_oidWlanMac,
							_oidWidiMac
						};
						CreateBrOID(brSnmpClient).EvaluateOIDs(mibs, timeoutMilliseconds, repeatCount, communityNameGet);
						if (!_oidVendorName.IsEvaluated())
						{
							return;
						}
						deviceInfo.VendorName = _oidVendorName.GetValue() ?? "";
						if (!_oidNodeName.IsEvaluated())
						{
							return;
						}
						deviceInfo.NodeName = _oidNodeName.GetValue() ?? "";
						if (!_oidLocation.IsEvaluated())
						{
							return;
						}
						deviceInfo.Location = _oidLocation.GetValue() ?? "";
						if (!_oidPrintEngineType.IsEvaluated())
						{
							return;
						}
						// A present value is cast to BrPrinterModelType, and PrintSupport is true
						// unless that type is UNKNOWN. A null value gives UNDEFINED and false.
						int? value = _oidPrintEngineType.GetValue();
						if (value.HasValue)
						{
							deviceInfo.PrinterType = (BrPrinterModelType)value.Value;
							deviceInfo.PrintSupport = deviceInfo.PrinterType != BrPrinterModelType.UNKNOWN;
						}
						else
						{
							deviceInfo.PrinterType = BrPrinterModelType.UNDEFINED;
							deviceInfo.PrintSupport = false;
						}
						if (!_oidScanSupport.IsEvaluated())
						{
							return;
						}
						deviceInfo.ScanSupport = _oidScanSupport.GetValue() ?? false;
						if (!_oidFaxSupport.IsEvaluated())
						{
							return;
						}
						deviceInfo.FaxSupport = _oidFaxSupport.GetValue() ?? false;
						if (!_oidPhoenixSupport.IsEvaluated())
						{
							return;
						}
						deviceInfo.DataControlSupport = _oidPhoenixSupport.GetValue() ?? false;
						// Set to true only once all of the support flags above have been read.
						deviceInfo.QueryControlSupport = true;
						// All three MAC objects must be evaluated, but values that are not six
						// bytes are simply left out, so the list can hold anywhere from zero to
						// three entries.
						if (!_oidLanMac.IsEvaluated() || !_oidWlanMac.IsEvaluated() || !_oidWidiMac.IsEvaluated())
						{
							return;
						}
						deviceInfo.AllNICMacAddresses = new List<string>();
						string lanMac = MakeMACAddressString(_oidLanMac.GetValue());
						if (!string.IsNullOrEmpty(lanMac))
						{
							deviceInfo.AllNICMacAddresses.Add(lanMac);
						}
						string wlanMac = MakeMACAddressString(_oidWlanMac.GetValue());
						if (!string.IsNullOrEmpty(wlanMac))
						{
							deviceInfo.AllNICMacAddresses.Add(wlanMac);
						}
						string widiMac = MakeMACAddressString(_oidWidiMac.GetValue());
						if (!string.IsNullOrEmpty(widiMac))
						{
							deviceInfo.AllNICMacAddresses.Add(widiMac);
						}
						// With a null callback nothing is recorded as discovered. The callback can
						// be invoked from several worker tasks at the same time, so it must
						// tolerate concurrent calls.
						if (_callback != null && AddAsDiscoveredAddress(deviceInfo.IPAddress))
						{
							_callback(deviceInfo);
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// These virtual factories are the only places where the enumerator creates its network
		/// objects, so a subclass can replace them.
		/// </summary>
		protected virtual BrSnmpClient CreateSnmpClient()
		{
			return new BrNetworkSnmpClient();
		}

		protected virtual BrOID CreateBrOID(BrSnmpClient client)
		{
			return new BrOID(client);
		}

		protected virtual IBrUdpSocket CreateUdpSocket()
		{
			// IPv4 UDP datagram socket, obtained from the environment's network client factory.
			return Norvirex.Environment.Current.NetworkClientFactory.CreateUdpSocket(BrAddressFamily.InterNetwork, BrSocketType.Dgram, BrProtocolType.Udp);
		}

		protected virtual BrDns CreateDns()
		{
			return Norvirex.Environment.Current.NetworkClientFactory.CreateDns();
		}

		/// <summary>
		/// 指定IPアドレス、もしくは、指定MACアドレスが、指定ノード名と対になっているかを判定する
		/// </summary>
		/// <param name="ipAddress">指定IPアドレス</param>
		/// <param name="nodeName">ノード名</param>
		/// <param name="currentIPAddressforNodeName">指定IPアドレスが見つからず、入力としたノード名から対になるIPアドレスを取得できた場合は取得したアドレス</param>
		/// <param name="macAddresses">指定IPアドレスに対応する物理アドレス</param>
		public static bool ValidateUniqueDeviceConnection(string ipAddress, string nodeName, List<string> macAddresses, out string currentIPAddressforNodeName, string communityNameGet = "public")
		{
			// Tries three steps in turn: the given IP, then each IPv4 address that the node name
			// resolves to, and finally a broadcast enumeration that matches the MAC list. The last
			// step can block for about 5 s.
			if (CheckIfTargetDeviceExists(ipAddress, nodeName, macAddresses, communityNameGet))
			{
				currentIPAddressforNodeName = ipAddress;
				return true;
			}
			if (!string.IsNullOrEmpty(nodeName))
			{
				BrDns brDns = Norvirex.Environment.Current.NetworkClientFactory.CreateDns();
				BrIPAddress[] hostAddresses = brDns.GetHostAddresses(nodeName);
				foreach (BrIPAddress address in hostAddresses)
				{
					if (address.IsInternetwork)
					{
						string addressString = address.ToString();
						if (CheckIfTargetDeviceExists(addressString, nodeName, macAddresses, communityNameGet))
						{
							currentIPAddressforNodeName = addressString;
							return true;
						}
					}
				}
			}
			if (FindMatchingDeviceWithSpecifiedMACAddresses(macAddresses, out currentIPAddressforNodeName))
			{
				return true;
			}
			// Reached only when all three lookups fail, so the out value is null exactly when
			// false is returned.
			currentIPAddressforNodeName = null;
			return false;
		}

		/// <summary>
		/// 指定IPアドレスが指定ノード名と対になっているかを判定する
		/// </summary>
		/// <param name="ipAddress">指定IPアドレス</param>
		/// <param name="nodeName">ノード名</param>
		/// <param name="currentIPAddressforNodeName">指定IPアドレスが見つからず、入力としたノード名から対になるIPアドレスを取得できた場合は取得したアドレス</param>
		public static bool ValidateDeviceConnection(string ipAddress, string nodeName, out string currentIPAddressforNodeName, string communityNameGet = "public")
		{
			// A null MAC list is passed, so CheckIfTargetDeviceExists returns true as soon as the
			// SNMP client connects. The node name is used only for the DNS fallback.
			if (CheckIfTargetDeviceExists(ipAddress, nodeName, null, communityNameGet))
			{
				currentIPAddressforNodeName = ipAddress;
				return true;
			}
			if (!string.IsNullOrEmpty(nodeName))
			{
				BrDns brDns = Norvirex.Environment.Current.NetworkClientFactory.CreateDns();
				BrIPAddress[] hostAddresses = brDns.GetHostAddresses(nodeName);
				foreach (BrIPAddress address in hostAddresses)
				{
					if (address.IsInternetwork)
					{
						string addressString = address.ToString();
						if (CheckIfTargetDeviceExists(addressString, nodeName, null, communityNameGet))
						{
							currentIPAddressforNodeName = addressString;
							return true;
						}
					}
				}
			}
			currentIPAddressforNodeName = null;
			return false;
		}

		/// <summary>
		/// Returns true if the SNMP client connects and either nodeName is empty or macAddresses is
		/// null. If both are given, it returns true when any of the three device MACs matches the
		/// list, or when the device node name equals nodeName.
		/// </summary>
		private static bool CheckIfTargetDeviceExists(string ipAddress, string nodeName, List<string> macAddresses = null, string communityNameGet = "public")
		{
			if (!string.IsNullOrEmpty(ipAddress) && BrIPAddress.TryParse(ipAddress, out var parsedAddress))
			{
				using (BrNetworkSnmpClient brNetworkSnmpClient = new BrNetworkSnmpClient())
				{
					if (brNetworkSnmpClient.Connect(parsedAddress.ToString()))
					{
						// Identity is checked only when both a node name and a MAC list are
						// supplied; otherwise a successful connection is enough.
						if (string.IsNullOrEmpty(nodeName) || macAddresses == null)
						{
							return true;
						}
						BrOID brOID = new BrOID(brNetworkSnmpClient);
						if (macAddresses != null)
						{
							OID_LanMac oID_LanMac = new OID_LanMac();
							OID_WlanMac oID_WlanMac = new OID_WlanMac();
							OID_WidiMac oID_WidiMac = new OID_WidiMac();
							List<MIBQueryObject> macMibs = new List<MIBQueryObject>();
							macMibs.Add(oID_LanMac);
							macMibs.Add(oID_WlanMac);
							macMibs.Add(oID_WidiMac);
							// The three MAC objects are queried with a 1000 ms timeout and 3
							// attempts, the same settings used for the node name below.
							brOID.EvaluateOIDs(macMibs, 1000, 3, communityNameGet);
							if (oID_LanMac.IsEvaluated())
							{
								string value = MakeMACAddressString(oID_LanMac.GetValue());
								// Comparison ignores case, so a stored "00:1b:a9:01:02:03" matches
								// the upper-case formatted value "00:1B:A9:01:02:03". A value that
								// is not six bytes becomes null and matches no non-null entry.
								if (macAddresses.Where((string e) => string.Equals(e, value, StringComparison.CurrentCultureIgnoreCase)).Count() > 0)
								{
									return true;
								}
							}
							if (oID_WlanMac.IsEvaluated())
							{
								string value = MakeMACAddressString(oID_WlanMac.GetValue());
								if (macAddresses.Where((string e) => string.Equals(e, value, StringComparison.CurrentCultureIgnoreCase)).Count() > 0)
								{
									return true;
								}
							}
							if (oID_WidiMac.IsEvaluated())
							{
								string value = MakeMACAddressString(oID_WidiMac.GetValue());
								if (macAddresses.Where((string e) => string.Equals(e, value, StringComparison.CurrentCultureIgnoreCase)).Count() > 0)
								{
									return true;
								}
							}
						}
						// Reached only when none of the MACs matched; the device node name is then
						// compared instead.
						OID_NodeName oID_NodeName = new OID_NodeName();
						List<MIBQueryObject> nodeNameMibs = new List<MIBQueryObject>();
						nodeNameMibs.Add(oID_NodeName);
						brOID.EvaluateOIDs(nodeNameMibs, 1000, 3, communityNameGet);
						if (oID_NodeName.IsEvaluated())
						{
							string value = oID_NodeName.GetValue();
							// string.Equals is ordinal and case-sensitive here, unlike the MAC
							// comparison.
							if (nodeName.Equals(value))
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Six bytes {0x00,0x1B,0xA9,0x01,0x02,0x03} give "00:1B:A9:01:02:03". A null array, or any
		/// other length, gives null.
		/// </summary>
		private static string MakeMACAddressString(byte[] mac)
		{
			if (mac != null && mac.Length == 6)
			{
				return $"{mac[0]:X2}:{mac[1]:X2}:{mac[2]:X2}:{mac[3]:X2}:{mac[4]:X2}:{mac[5]:X2}";
			}
			return null;
		}

		/// <summary>
		/// 指定MACアドレスに該当するIPアドレスを見つける
		/// </summary>
		private static bool FindMatchingDeviceWithSpecifiedMACAddresses(List<string> macAddresses, out string ipAddress)
		{
			// Runs a broadcast EnumerateDevices with a 5000 ms receive timeout, waiting up to 5 s.
			// The first reported device whose MAC list contains any requested MAC, ignoring case,
			// sets ipaddr and cancels the enumeration.
			string ipaddr = null;
			CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
			new BrNetworkDeviceEnumerator(null, delegate (BrNetworkDeviceInfo deviceInfo)
			{
				// The check on ipaddr makes later matches, possibly from other interface tasks,
				// leave the first result in place.
				if (string.IsNullOrEmpty(ipaddr))
				{
					foreach (string macAddress in macAddresses)
					{
						if (deviceInfo.AllNICMacAddresses.Where((string mac) => string.Equals(macAddress, mac, StringComparison.CurrentCultureIgnoreCase)).Count() > 0)
						{
							cancellationTokenSource.Cancel();
							ipaddr = deviceInfo.IPAddress;
							break;
						}
					}
				}
			}, false)
			{
				_receive_wait_time = 5000
			}.EnumerateDevices(cancellationTokenSource.Token).Wait(5000);
			// Stops any enumeration tasks still running after the 5 s wait.
			cancellationTokenSource.Cancel();
			ipAddress = ipaddr;
			return !string.IsNullOrEmpty(ipAddress);
		}

		/// <summary>
		/// Invoked once per newly reported address for each enumerator instance, on worker threads.
		/// </summary>
		public delegate void BrNetworkDeviceFoundCallback(BrNetworkDeviceInfo deviceInfo);
	}
}

/*
 * Finds printers and other devices over IPv4 and USB, builds a DeviceProfile for each one, fills
 * in RTC support, JSON schema version, firmware text and password state, and hands each profile to
 * a caller callback. A network search sorts the conditions into a broadcast pass and a unicast
 * pass that run as parallel tasks. Both passes share one CancellationTokenSource, and their
 * closures strike matched conditions off working lists and cancel that shared source when their
 * own end test holds. A USB search polls enumeration until the caller cancels or every condition
 * is matched. Network devices are queried over SNMP and USB devices through PJL/PML commands on a
 * print port, while password checks and changes run an SNMP challenge exchange built on SHA-1 and
 * AES.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Norvirex.Common;
using Norvirex.Common.DeviceControl;
using static Norvirex.Common.DeviceControl.BrOID;
using static Norvirex.Common.DeviceControl.BrOIDSetter;
using Norvirex.Common.Util;
using Norvirex.Connection.Network;
using Norvirex.Platform.Win32;

namespace DeployLib
{
	/// <summary>
	/// Utility class to search devices.
	/// </summary>
	public class DeviceSearcher
	{
		#region Private variables
		/// <summary>
		/// Line separator used when building PML command lines and when splitting replies;
		/// PMLGetValues splits the reply into items on this separator followed by a form feed.
		/// </summary>
		private static readonly string EndLine = "\r\n";

		/// <summary>
		/// Retry count passed to every SNMP evaluate and update call in this class.
		/// </summary>
		private static readonly int TryCount = 3;

		/// <summary>
		/// Milliseconds used as the SNMP timeout and as the port read/write timeout; the pause
		/// after writing a PJL command is twice this value, 2000 ms.
		/// </summary>
		private static readonly int TimeOutTime = 1000;

		/// <summary>
		/// Command bytes sent by CheckUsbPmlResponse; any reply bytes at all count as a response,
		/// so the reply content is never inspected.
		/// </summary>
		public static readonly string PJL_ECHO = "\u001B%-12345X@PJL\r\n@PJL ECHO\r\n\u001B%-12345X";

		#endregion

		#region Private static fields
		/// <summary>Get community name.</summary>
		private static string CommunityNameGet = "public";
		/// <summary>Set community name.</summary>
		private static string CommunityNameSet = "internal";
		#endregion

		/// <summary>
		/// Search type.
		/// </summary>
		public enum SearchTargetType
		{
			/// <summary>
			/// Broadcast search.
			/// </summary>
			BroadcastAddress,
			/// <summary>
			/// Specified IPv4 address.
			/// </summary>
			IPAddress,
			/// <summary>
			/// Node name.
			/// </summary>
			NodeName,
			/// <summary>
			/// MACAddress.
			/// </summary>
			MACAddress,
			/// <summary>
			/// Serial number.
			/// </summary>
			SerialNumber,
			/// <summary>
			/// Model name.
			/// </summary>
			ModelName
		}

		/// <summary>
		/// The community names are static, so each construction overwrites them for every instance
		/// and for all static methods; static calls made before any instance exists use the field
		/// initializers instead.
		/// </summary>
		public DeviceSearcher()
		{
			CommunityNameGet = SnmpApplicationSettings.CommunityNameGet;
			CommunityNameSet = SnmpApplicationSettings.CommunityNameSet;
		}

		#region Network device search
		/// <summary>
		/// Search device by TCP protocol(IPv4).
		/// </summary>
		/// <param name="deviceFoundCallback">Delegate to handle the event.</param>
		/// <param name="searchAddresses">Search condition. Specify A pair of the target and type of target.
		/// Null or an empty list will result in the broadcast.</param>
		/// <param name="cancelToken">Cancellation token object.</param>
		/// <param name="broadcastTimeout">Timeout in millisec for the broadcast command.</param>
		/// <param name="broadcastRepeatCount">Count in millisec for the broadcast command.</param>
		/// <param name="unicastTimeout">Timeout in millisec for the unicast command search.</param>
		/// <param name="unicastRepeatCount">Count in millisec for the unicast command search.</param>
		/// <returns>Search task unit.</returns>
		public async Task SearchNetwork(Action<DeviceProfile> deviceFoundCallback, CancellationToken cancelToken,
			List<KeyValuePair<string, SearchTargetType>> searchAddresses = null,
			int broadcastTimeout = 3000, int broadcastRepeatCount = 1,
			int unicastTimeout = 3000, int unicastRepeatCount = 3)
		{
			// Holds at most two tasks, the broadcast pass and the unicast pass, which are awaited
			// in that order at the end.
			var searchTasks = new List<Task>();
			await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Trace, "[DeviceSearcher] SearchNetwork is called.").ConfigureAwait(continueOnCapturedContext: false);
			// The null check runs after the trace line has been written, so a null callback still
			// logs the call before the exception.
			if (deviceFoundCallback == null)
			{
				throw new ArgumentNullException("");
			}

			// A null condition list is treated as empty, and an empty list leads to a plain
			// broadcast search with no filtering.
			searchAddresses = searchAddresses ?? new List<KeyValuePair<string, SearchTargetType>>();

			// Both passes hand tokenSource.Token to their enumerators, so a cancel from either
			// pass's end test, or from a caught caller cancellation, stops both passes; the end
			// tests are written so that one pass does not cut off targets the other pass still
			// needs.
			var tokenSource = new CancellationTokenSource();
			{
				// NodeName appears in both this list and the unicast list, so a node name is
				// looked for by broadcast matching and also resolved through DNS for a unicast
				// query.
				var broadcastSearchTargets = new List<KeyValuePair<string, SearchTargetType>>(
					searchAddresses.Where(e => e.Value == SearchTargetType.BroadcastAddress ||
					e.Value == SearchTargetType.MACAddress ||
					e.Value == SearchTargetType.SerialNumber ||
					e.Value == SearchTargetType.NodeName));

				// IPAddress and NodeName entries are resolved to addresses later in the unicast
				// task; an IPAddress entry resolves to itself.
				var unicastSearchTargets = new List<KeyValuePair<string, SearchTargetType>>(
					searchAddresses.Where(e => e.Value == SearchTargetType.IPAddress ||
					e.Value == SearchTargetType.NodeName));

				// The try/finally makes sure the completion trace is written even when a pass
				// throws.
				try
				{
					// 検索条件がなしか、ブロードキャスト用の検索条件が設定されている場合はブロードキャスト検索を行う
					if (broadcastSearchTargets.Count != 0 || unicastSearchTargets.Count == 0)
					{
						// The broadcast pass runs when broadcast-type conditions exist or when
						// there are no unicast conditions at all; for example, a list with only
						// IPAddress entries skips it, and an empty list runs only this pass.
						searchTasks.Add(Task.Run(async () =>
						{
							// ユニキャスト検索項目でブロードキャスト宛先で設定された項目
							var dispatchedBroadcastAddressTargets = new List<KeyValuePair<string, SearchTargetType>>(
								searchAddresses.Where(e => e.Value == SearchTargetType.BroadcastAddress));

							if (broadcastSearchTargets.Count != 0)
							{
								await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Trace, "[DeviceSearcher] Search condition is specified.").ConfigureAwait(continueOnCapturedContext: false);
								foreach (KeyValuePair<string, SearchTargetType> item in broadcastSearchTargets)
								{
									await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Debug, $"[DeviceSearcher] SearchAddress : key = {item.Key}, type = {item.Value}").ConfigureAwait(continueOnCapturedContext: false);
								}
							}

							// IPアドレス、ブロードキャストアドレス以外で検索条件が指定されている場合
							// 条件を元に検索対象とするデバイスの条件を取得するユーティリティメソッド
							var searchItemsOriginal = new List<KeyValuePair<string, SearchTargetType>>(
								broadcastSearchTargets.Where(e =>
								e.Value == SearchTargetType.MACAddress ||
								e.Value == SearchTargetType.SerialNumber ||
								e.Value == SearchTargetType.NodeName));
							// searchItems is a working copy that shrinks as conditions are
							// matched, while searchItemsOriginal keeps the starting set so the
							// no-condition case can still be recognised later.
							var searchItems = new List<KeyValuePair<string, SearchTargetType>>(searchItemsOriginal);
							// The matcher iterates searchItems each time it is called, so
							// conditions removed by funcCheckAdded are no longer matched by later
							// devices; searchItems never holds IPAddress entries, so when it is
							// non-empty the mixed-type branch is chosen.
							Func<DeviceProfile, List<string>> funcGetMatched = GetFuncGetMatchedNetwork(searchItems);

							// 検索条件を元に検索中に検索対象のデバイスが合致しているかを判別し合致する場合はdeviceFoundCallbackを呼び出し
							// 検索条件から合致した条件は削除し検索条件が0になった場合完了とする
							Func<DeviceProfile, bool> funcCheckAdded = (DeviceProfile profile) =>
							{
								// 検索条件がない場合すべて追加
								if (searchItemsOriginal.Count == 0)
								{
									// With no MAC, serial or node-name condition, every device
									// found by the broadcast pass is reported.
									return true;
								}

								// For each matched key, the first still-pending condition with
								// that key is queued; for example, a device matching MAC and
								// serial conditions queues both, and later devices can then match
								// only what is left.
								List<string> matchedList = funcGetMatched(profile);
								var pending = new List<KeyValuePair<string, SearchTargetType>>();
								foreach (string matched in matchedList)
								{
									foreach (KeyValuePair<string, SearchTargetType> item in searchItems)
									{
										if (item.Key.Equals(matched))
										{
											pending.Add(item);
											break;
										}
									}
								}
								// Removal happens after the scan so that searchItems is not
								// changed while it is being enumerated.
								foreach (KeyValuePair<string, SearchTargetType> item in pending)
								{
									searchItems.Remove(item);
								}

								// A device is reported only if it matched at least one condition
								// still pending when it arrived, so a second device with an
								// already-matched serial is not reported.
								return matchedList.Count > 0;
							};

							// 検索対象条件がすべて見つかった場合trueで終了の条件とする（ユニキャスト側にIPアドレス指定があればそちらを止めない）
							Func<bool> funcCheckEnd = (() =>
							{
								// The broadcast pass cancels the shared source only when it had
								// conditions, all of them are found, no explicit broadcast address
								// was given and the unicast side holds only node names; for
								// example, a MAC plus an IPAddress condition never ends early from
								// this side, so the unicast query is not cut off.
								return searchItemsOriginal.Count != 0 && searchItems.Count == 0 && (dispatchedBroadcastAddressTargets.Count == 0)
									&& unicastSearchTargets.All(e => e.Value == SearchTargetType.NodeName);
							});

							// The enumerator receives only the explicit broadcast addresses;
							// alwaysIncludeBroadcast true makes it use broadcast as well, and the
							// closures above decide which devices are reported and when to stop.
							var snmpSearcher = GetNewBrNetworkDeviceEnumerator(
								new List<string>(dispatchedBroadcastAddressTargets.Select(e => e.Key)),
								cancelToken, funcCheckAdded, deviceFoundCallback, funcCheckEnd,
								tokenSource,
								alwaysIncludeBroadcast: true);
							try
							{
								// Wait(cancelToken) blocks this pool thread until enumeration
								// finishes or the caller cancels; a caller cancel raises
								// OperationCanceledException, which is turned into a cancel of the
								// shared source so that the enumerators stop too.
								snmpSearcher.EnumerateDevicesBroadcastAddress(tokenSource.Token, broadcastTimeout,
									broadcastRepeatCount, unicastTimeout, unicastRepeatCount,
									CommunityNameGet)
									.Wait(cancelToken);
							}
							catch (OperationCanceledException)
							{
								tokenSource.Cancel();
							}
						}));
					}

					// IPアドレス指定で検索する場合
					if (unicastSearchTargets.Count > 0)
					{
						// The unicast pass queries each resolved address directly and runs at the
						// same time as the broadcast pass.
						searchTasks.Add(Task.Run(async () =>
						{
							// ユニキャスト検索の宛先項目
							var dispatchedIPAddressTargets = unicastSearchTargets
							.Select(p =>
							{
								try
								{
									return Dns.GetHostAddresses(p.Key);
								}
								catch (Exception)
								{
									return null;
								}
							})
							.Where(ipList => ipList != null)
							.SelectMany(ipList => ipList)
							.Select(ip => new KeyValuePair<string, SearchTargetType>(ip.ToString(), SearchTargetType.IPAddress))
							.ToList();

							// 通信プロトコルに関する範囲でチェックして調整
							dispatchedIPAddressTargets = DispatchTarget(dispatchedIPAddressTargets, DeviceInterface.ConnectionType.Network_IPv4);

							if (dispatchedIPAddressTargets.Count != 0)
							{
								await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Trace, "[DeviceSearcher] Search condition is specified.").ConfigureAwait(continueOnCapturedContext: false);
								foreach (KeyValuePair<string, SearchTargetType> item in dispatchedIPAddressTargets)
								{
									await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Debug, $"[DeviceSearcher] SearchAddress : key = {item.Key}, type = {item.Value}").ConfigureAwait(continueOnCapturedContext: false);
								}
							}

							// All entries are IPAddress type at this point, so the returned
							// matcher compares only profile.Interface.IPAddress against the
							// still-pending targets.
							Func<DeviceProfile, List<string>> funcGetMatched = GetFuncGetMatchedNetwork(dispatchedIPAddressTargets);
							// 検索条件を元に検索中に検索対象のデバイスが合致しているかを判別し合致する場合はdeviceFoundCallbackを呼び出し
							// 検索条件から合致した条件は削除し検索条件が0になった場合完了とする
							Func<DeviceProfile, bool> funcCheckAdded = (DeviceProfile profile) =>
							{
								var result = false;
								List<string> matchedList = funcGetMatched(profile);
								if (matchedList.Count > 0)
								{
									result = true;

									var pending = new List<KeyValuePair<string, SearchTargetType>>();
									foreach (string matched in matchedList)
									{
										foreach (KeyValuePair<string, SearchTargetType> item in dispatchedIPAddressTargets)
										{
											if (item.Key.Equals(matched))
											{
												pending.Add(item);
												break;
											}
										}
									}
									foreach (KeyValuePair<string, SearchTargetType> item in pending)
									{
										try
										{
											dispatchedIPAddressTargets.Remove(item);
										}
										catch (Exception ex)
										{
											string test = ex.StackTrace;
										}
									}
								}

								return result;
							};
							// 検索対象条件がすべて見つかった場合trueで終了の条件とする（ブロードキャスト側がノード名以外を探していればそちらを止めない）
							Func<bool> funcCheckEnd = (() =>
							{
								// The unicast pass cancels the shared source only when every
								// address has been seen and the broadcast side is empty or made
								// only of node names and broadcast addresses with at least one
								// node name; for example, a pending MAC condition on the broadcast
								// side keeps this side from stopping the search.
								return dispatchedIPAddressTargets.Count == 0
									&& (broadcastSearchTargets.Count == 0 || broadcastSearchTargets.Any(e => e.Value == SearchTargetType.NodeName))
									&& broadcastSearchTargets.All(e => e.Value == SearchTargetType.NodeName || e.Value == SearchTargetType.BroadcastAddress);
							});

							// The enumerator receives the resolved IPv4 strings; it is built
							// before any removal, so later removals from the list affect only
							// matching and the end test.
							var snmpSearcher = GetNewBrNetworkDeviceEnumerator(
								new List<string>(dispatchedIPAddressTargets.Select(e => e.Key)),
								cancelToken, funcCheckAdded, deviceFoundCallback, funcCheckEnd,
								tokenSource,
								alwaysIncludeBroadcast: false);
							try
							{
								// Same cancellation handling as the broadcast pass, using the
								// unicast timeout and repeat count.
								snmpSearcher.EnumerateDevicesUnicastAddress(tokenSource.Token, unicastTimeout,
									unicastRepeatCount, CommunityNameGet).Wait(cancelToken);
							}
							catch (OperationCanceledException)
							{
								tokenSource.Cancel();
							}
						}));
					}

					// The tasks are awaited one after another, so an exception from a pass comes
					// out here and skips any later await.
					foreach (Task task in searchTasks)
					{
						await task.ConfigureAwait(continueOnCapturedContext: false);
					}
				}
				finally
				{
					// Written in finally, so completion is logged even when a pass fails or the
					// callback is null.
					await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Trace, "[DeviceSearcher] SearchNetwork is completed.").ConfigureAwait(continueOnCapturedContext: false);
				}
			}
		}

		/// <summary>
		/// Runs a single enumerator over the given IP and broadcast strings, matching devices
		/// against a dictionary of conditions rather than running separate broadcast and unicast
		/// passes.
		/// </summary>
		public async Task SearchNetworkForUpdateWithCli(Action<DeviceProfile> deviceFoundCallback,
			CancellationToken cancelToken, List<KeyValuePair<string, SearchTargetType>> searchAddresses = null, bool alwaysIncludeBroadcast = false)
		{
			try
			{
				await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Trace, "[DeviceSearcher] SearchNetwork is called.").ConfigureAwait(continueOnCapturedContext: false);
				if (deviceFoundCallback == null)
				{
					throw new ArgumentNullException("");
				}

				// The whole search runs inside Task.Run, so the blocking Wait below occupies a
				// pool thread and not the caller's context.
				await Task.Run(async () =>
				{
					// Local source that is cancelled when every condition has been matched or when
					// the caller cancels.
					var tokenSource = new CancellationTokenSource();

					// A null list becomes empty, which leaves both filter functions null so that
					// every device is reported.
					searchAddresses = searchAddresses ?? new List<KeyValuePair<string, SearchTargetType>>();

					// The raw IPAddress and BroadcastAddress strings go to the enumerator as they
					// were given, before DispatchTargetOrg reclassifies any of them.
					var searchIPAddresses = new List<string>(searchAddresses.Where(e =>
							e.Value == SearchTargetType.IPAddress ||
							e.Value == SearchTargetType.BroadcastAddress
							)
						.Select(e => e.Key));

					// Keys become dictionary keys, so the same string given twice makes
					// Dictionary.Add throw ArgumentException and fail the search task.
					Dictionary<string, SearchTargetType> dispatchedTargets = DispatchTargetOrg(searchAddresses, DeviceInterface.ConnectionType.Network_IPv4);

					// When these stay null, the device callback reports every device and never
					// ends the search early.
					Func<DeviceProfile, bool> funcCheckAdded = null;
					Func<bool> funcCheckEnd = null;

					// ブロードキャストアドレス検索条件が指定されていない場合は検索条件を設定
					if (searchAddresses.Count != 0)
					{
						// Filtering is set up only when no target is classed as a broadcast
						// address; an IPv4 entry ending in 255 counts as a broadcast address, and
						// then every device is reported.
						if (dispatchedTargets.Where(e => e.Value == SearchTargetType.BroadcastAddress).Count() <= 0)
						{
							await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Trace, "[DeviceSearcher] Search condition is specified.").ConfigureAwait(continueOnCapturedContext: false);

							foreach (KeyValuePair<string, SearchTargetType> item in dispatchedTargets)
							{
								await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Debug, $"[DeviceSearcher] SearchAddress : key = {item.Key}, type = {item.Value}").ConfigureAwait(continueOnCapturedContext: false);
							}

							Func<DeviceProfile, List<string>> funcGetMatched = null;

							// Specified only IP address
							if (dispatchedTargets.Where(e => e.Value == SearchTargetType.NodeName 
								|| e.Value == SearchTargetType.MACAddress 
								|| e.Value == SearchTargetType.SerialNumber)
								.Count() == 0)
							{
								// With only IP addresses, a device matches when its address string
								// equals a pending key exactly.
								funcGetMatched = (DeviceProfile profile) =>
								{
									var matched = new List<string>();
									foreach (KeyValuePair<string, SearchTargetType> item in dispatchedTargets)
									{
										if (item.Value == SearchTargetType.IPAddress && item.Key.Equals(profile.Interface.IPAddress))
										{
											matched.Add(item.Key);
										}
									}
									return matched;
								};
							}
							// Specified IP address and others
							else
							{
								// Node name, MAC and serial number are compared without regard to
								// case, while IP addresses must match exactly.
								funcGetMatched = (DeviceProfile profile) =>
								{
									var matched = new List<string>();
									foreach (KeyValuePair<string, SearchTargetType> item in dispatchedTargets)
									{
										if (item.Value == SearchTargetType.IPAddress)
										{
											if (item.Key.Equals(profile.Interface.IPAddress))
											{
												matched.Add(item.Key);
											}
										}
										else if (item.Value == SearchTargetType.NodeName)
										{
											if (item.Key.Equals(profile.Interface.NodeName, StringComparison.InvariantCultureIgnoreCase))
											{
												matched.Add(item.Key);
											}
										}
										else if (item.Value == SearchTargetType.MACAddress)
										{
											if (item.Key.Equals(profile.Interface.MACAddress, StringComparison.InvariantCultureIgnoreCase))
											{
												matched.Add(item.Key);
											}
										}
										else if (item.Value == SearchTargetType.SerialNumber)
										{
											if (item.Key.Equals(profile.SerialNumber, StringComparison.InvariantCultureIgnoreCase))
											{
												matched.Add(item.Key);
											}
										}
									}
									return matched;
								};
							}

							// 検索条件を元に検索中に検索対象のデバイスが合致しているかを判別し合致する場合はdeviceFoundCallbackを呼び出し
							// 検索条件から合致した条件は削除し検索条件が0になった場合完了とする
							funcCheckAdded = (DeviceProfile profile) =>
							{
								// Matched keys are removed from the dictionary, so later devices
								// with the same key are not reported and the end test can reach
								// zero.
								var result = false;
								List<string> matchedList = funcGetMatched(profile);
								if (matchedList.Count > 0)
								{
									result = true;
									foreach (string matched in matchedList)
									{
										dispatchedTargets.Remove(matched);
									}
								}
								return result;
							};

							// 検索対象条件がすべて見つかった場合trueで終了の条件とする
							funcCheckEnd = (() =>
							{
								// When alwaysIncludeBroadcast is true the search never ends early
								// and runs until enumeration finishes or the caller cancels.
								return dispatchedTargets.Count == 0 && !alwaysIncludeBroadcast;
							});
						}
					}

					// Per-device handler: each step below opens its own SNMP connection, so every
					// device found costs several round trips before the callback is invoked.
					var snmpSearcher = new BrNetworkDeviceEnumerator(searchIPAddresses, async (BrNetworkDeviceInfo dev) =>
					{
						DeviceProfile profile = CreateDeviceProfile(dev);
						profile.HasRtc = CheckRTC(profile, cancelToken);
						profile.JsonSchemaVersion = CheckJsonSchemaVersion(profile, cancelToken);
						profile.FirmwareInformation = CheckFirmwareInformation(profile, cancelToken);
						// The availability query is made only for devices that report
						// DataControlSupport; all others get false without a query.
						profile.Interface.PhoenixAvailable = dev.DataControlSupport ? CheckPhoenixAvailability(profile) : false;
						// The password check runs with an empty password: true is stored as
						// PasswordProtected false, false as true, and null (no answer or an error)
						// stays null.
						bool? notPasswordProtected = ValidatePassword(profile, "");
						if (notPasswordProtected.HasValue)
						{
							profile.PasswordProtected = !notPasswordProtected.Value;
						}
						else
						{
							profile.PasswordProtected = null;
						}

						if (funcCheckAdded == null || funcCheckAdded(profile))
						{
							deviceFoundCallback(profile);
						}

						// The end test runs after the callback, so the device that satisfies the
						// last condition is reported before the search is cancelled.
						if (funcCheckEnd != null && funcCheckEnd())
						{
							tokenSource.Cancel();
						}

						await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Debug, $"[DeviceSearcher] DeviceProfile.ModelName : {profile.ModelName}").ConfigureAwait(continueOnCapturedContext: false);
						await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Debug, $"[DeviceSearcher] DeviceProfile.JsonSchemaVersion : {profile.JsonSchemaVersion}").ConfigureAwait(continueOnCapturedContext: false);
						await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Debug, $"[DeviceSearcher] DeviceProfile.FirmwareInformation : {profile.FirmwareInformation}").ConfigureAwait(continueOnCapturedContext: false);
						await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Debug, $"[DeviceSearcher] DeviceProfile.PasswordProtected : {profile.PasswordProtected}").ConfigureAwait(continueOnCapturedContext: false);
						await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Debug, $"[DeviceSearcher] DeviceProfile.Interface.IPAddress : {profile.Interface.IPAddress}").ConfigureAwait(continueOnCapturedContext: false);
						await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Debug, $"[DeviceSearcher] DeviceProfile.Interface.NodeName : {profile.Interface.NodeName}").ConfigureAwait(continueOnCapturedContext: false);
					}, alwaysIncludeBroadcast);
					Task searchTask = snmpSearcher.EnumerateDevices(tokenSource.Token, CommunityNameGet);
					try
					{
						// A caller cancel surfaces as OperationCanceledException and is forwarded
						// to the local source so that the enumerator stops.
						searchTask.Wait(cancelToken);
					}
					catch (OperationCanceledException)
					{
						tokenSource.Cancel();
					}

				});

			}
			finally
			{
				await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Trace, "[DeviceSearcher] SearchNetwork is completed.").ConfigureAwait(continueOnCapturedContext: false);
			}
		}
		#endregion

		#region Network や USB で対象に合致するものを選別するユーティリティ
		/// <summary>
		/// Turns a condition list into a dictionary keyed by target string. For USB every entry is
		/// copied unchanged. For IPv4 any parseable IPv4 address whose last octet is 255 becomes
		/// BroadcastAddress whatever type was given, any other parseable address (including IPv6)
		/// becomes IPAddress, and unparseable keys keep their type; for example, x.x.x.255 given as
		/// IPAddress is reclassified. Other connection types produce an empty dictionary.
		/// </summary>
		private static Dictionary<string, SearchTargetType> DispatchTargetOrg(List<KeyValuePair<string, SearchTargetType>> targets, DeviceInterface.ConnectionType type)
		{
			var dispatched = new Dictionary<string, SearchTargetType>();
			switch (type)
			{
				case DeviceInterface.ConnectionType.USB:
					{
						foreach (KeyValuePair<string, SearchTargetType> item in targets)
						{
							dispatched.Add(item.Key, item.Value);
						}
						break;
					}
				case DeviceInterface.ConnectionType.Network_IPv4:
					{
						foreach (KeyValuePair<string, SearchTargetType> item in targets)
						{
							IPAddress ip;
							if (IPAddress.TryParse(item.Key, out ip))
							{
								var isReplaced = false;
								if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
								{
									var addressBytes = ip.GetAddressBytes();
									// GetAddressBytes returns four bytes for an IPv4 address, so
									// index 3 is its last octet.
									if (addressBytes.Length > 3 && addressBytes[3] == 255)
									{
										dispatched.Add(item.Key, SearchTargetType.BroadcastAddress);
										isReplaced = true;
									}
								}

								if (!isReplaced)
								{
									dispatched.Add(item.Key, SearchTargetType.IPAddress);
								}
							}
							else
							{
								dispatched.Add(item.Key, item.Value);
							}
						}
						break;
					}
			}
			return dispatched;
		}

		/// <summary>
		/// Builds the matcher used by SearchNetwork. The branch is chosen once, from the list as it
		/// is at build time: with no node-name, MAC or serial entry only IP equality is tested. The
		/// returned function reads the list each time it is called, so later removals take effect,
		/// and it returns the keys that matched, with one key per matching entry.
		/// </summary>
		public Func<DeviceProfile, List<string>> GetFuncGetMatchedNetwork(List<KeyValuePair<string, SearchTargetType>> dispatchedTargets) 
		{
			Func<DeviceProfile, List<string>> funcGetMatched = null;
			// IPアドレスの指定のみの場合、IPアドレスを条件にマッチング
			if (dispatchedTargets.Where(e => e.Value == SearchTargetType.NodeName
				|| e.Value == SearchTargetType.MACAddress
				|| e.Value == SearchTargetType.SerialNumber)
				.Count() == 0)
			{
				funcGetMatched = (DeviceProfile profile) =>
				{
					var matched = new List<string>();
					foreach (KeyValuePair<string, SearchTargetType> item in dispatchedTargets)
					{
						// The IP comparison is an ordinal string match, so the same address
						// written in a different textual form does not match.
						if (item.Value == SearchTargetType.IPAddress
							&& item.Key.Equals(profile.Interface.IPAddress))
						{
							matched.Add(item.Key);
						}
					}
					return matched;
				};
			}
			// IPアドレスと何か
			else
			{
				funcGetMatched = (DeviceProfile profile) =>
				{
					var matched = new List<string>();
					foreach (KeyValuePair<string, SearchTargetType> item in dispatchedTargets)
					{
						if (item.Value == SearchTargetType.IPAddress)
						{
							if (item.Key.Equals(profile.Interface.IPAddress))
							{
								matched.Add(item.Key);
							}
						}
						else if (item.Value == SearchTargetType.NodeName)
						{
							// Node name, MAC and serial are compared without regard to case, so a
							// MAC key given in lower case still matches the device's string form.
							if (item.Key.Equals(profile.Interface.NodeName, StringComparison.InvariantCultureIgnoreCase))
							{
								matched.Add(item.Key);
							}
						}
						else if (item.Value == SearchTargetType.MACAddress)
						{
							if (item.Key.Equals(profile.Interface.MACAddress, StringComparison.InvariantCultureIgnoreCase))
							{
								matched.Add(item.Key);
							}
						}
						else if (item.Value == SearchTargetType.SerialNumber)
						{
							if (item.Key.Equals(profile.SerialNumber, StringComparison.InvariantCultureIgnoreCase))
							{
								matched.Add(item.Key);
							}
						}
					}
					return matched;
				};
			}

			return funcGetMatched;
		}

		#endregion

		#region Norvirexのライブラリの利用を避けるために用途ごとユーティリティ
		/// <summary>
		/// Builds the enumerator used by both SearchNetwork passes. Its per-device handler fills
		/// the profile through the SNMP queries, reports the device when funcCheckAdded is null or
		/// returns true, and then cancels tokenSource if funcCheckEnd reports completion.
		/// cancelToken is passed only to the profile queries, while enumeration itself is stopped
		/// through tokenSource.
		/// </summary>
		public BrNetworkDeviceEnumerator GetNewBrNetworkDeviceEnumerator(List<string> dispatchedBroadcastAddresses, CancellationToken cancelToken,
			Func<DeviceProfile, bool> funcCheckAdded, Action<DeviceProfile> deviceFoundCallback, Func<bool> funcCheckEnd,
			CancellationTokenSource tokenSource, bool alwaysIncludeBroadcast)
		{
			return new BrNetworkDeviceEnumerator(dispatchedBroadcastAddresses, async (BrNetworkDeviceInfo dev) =>
			{
				DeviceProfile profile = CreateDeviceProfile(dev);
				profile.HasRtc = CheckRTC(profile, cancelToken);
				profile.JsonSchemaVersion = CheckJsonSchemaVersion(profile, cancelToken);
				profile.FirmwareInformation = CheckFirmwareInformation(profile, cancelToken);
				// The availability query runs only when the device reports DataControlSupport; all
				// other devices get false.
				profile.Interface.PhoenixAvailable = dev.DataControlSupport ? CheckPhoenixAvailability(profile) : false;
				// An empty password is checked: true means not protected, false means protected,
				// and null (no answer or an error) leaves the state unknown.
				bool? notPasswordProtected = ValidatePassword(profile, "");
				if (notPasswordProtected.HasValue)
				{
					profile.PasswordProtected = !notPasswordProtected.Value;
				}
				else
				{
					profile.PasswordProtected = null;
				}

				if (funcCheckAdded == null || funcCheckAdded(profile))
				{
					deviceFoundCallback(profile);
				}

				// Checked after the callback, so the device that completes the last condition is
				// still reported before the search is cancelled.
				if (funcCheckEnd != null && funcCheckEnd())
				{
					tokenSource.Cancel();
				}

				await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Debug, $"[DeviceSearcher] DeviceProfile.ModelName : {profile.ModelName}").ConfigureAwait(continueOnCapturedContext: false);
				await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Debug, $"[DeviceSearcher] DeviceProfile.JsonSchemaVersion : {profile.JsonSchemaVersion}").ConfigureAwait(continueOnCapturedContext: false);
				await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Debug, $"[DeviceSearcher] DeviceProfile.FirmwareInformation : {profile.FirmwareInformation}").ConfigureAwait(continueOnCapturedContext: false);
				await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Debug, $"[DeviceSearcher] DeviceProfile.PasswordProtected : {profile.PasswordProtected}").ConfigureAwait(continueOnCapturedContext: false);
				await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Debug, $"[DeviceSearcher] DeviceProfile.Interface.IPAddress : {profile.Interface.IPAddress}").ConfigureAwait(continueOnCapturedContext: false);
				await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Debug, $"[DeviceSearcher] DeviceProfile.Interface.NodeName : {profile.Interface.NodeName}").ConfigureAwait(continueOnCapturedContext: false);
			}, alwaysIncludeBroadcast);
		}
		#endregion

		#region USB device search
		/// <summary>
		/// Search device by USB protocol(Only support WINDOWS platform)
		/// </summary>
		/// <param name="deviceFoundCallback">Delegate to handle the event.</param>
		/// <param name="searchInfos">Search condition. Specify A pair of the target string and type of target.
		/// Null or an empty list will result in the broadcast.</param>
		/// <param name="cancelToken">Cancellation token object.</param>
		/// <returns>Search task unit.</returns>
		public async Task SearchUSB(Action<DeviceProfile> deviceFoundCallback, CancellationToken cancelToken,
			List<KeyValuePair<string, SearchTargetType>> searchInfos = null)
		{
			// The whole body runs in Task.Run, so a null callback faults this task and the
			// exception comes out of the await below, after the completion trace has been written.
			Task task = Task.Run(async () =>
			{
				await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Trace, "[DeviceSearcher] SearchUSB is called.").ConfigureAwait(continueOnCapturedContext: false);
				if (deviceFoundCallback == null)
				{
					throw new ArgumentNullException("");
				}

				// Internal source cancelled once every condition is matched; the loop also watches
				// the caller's token.
				var tokenSource = new CancellationTokenSource();
				CancellationToken token = tokenSource.Token;

				searchInfos = searchInfos ?? new List<KeyValuePair<string, SearchTargetType>>();
				// Single vendor filter value handed to the USB enumeration call.
				var vendors = new List<UsbDeviceVendor> { (UsbDeviceVendor)0xffff };
				// For USB, DispatchTarget copies every entry unchanged, so this is a working list
				// that shrinks as conditions are matched.
				List<KeyValuePair<string, SearchTargetType>> dispatchedTargets = DispatchTarget(searchInfos, DeviceInterface.ConnectionType.USB);
				// Captured before any removal, so the report-everything case stays tied to whether
				// conditions were given at the start.
				int dispatchedTargetsCount = dispatchedTargets.Count;

				Func<bool> funcCheckEnd = null;
				// Without conditions there is no end test, and the loop runs until the caller
				// cancels.
				if (dispatchedTargets.Count > 0)
				{
					await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Trace, "[DeviceSearcher] Search condition is specified.").ConfigureAwait(continueOnCapturedContext: false);

					foreach (KeyValuePair<string, SearchTargetType> item in dispatchedTargets)
					{
						await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Debug, $"[DeviceSearcher] SearchAddress : key = {item.Key}, type = {item.Value}").ConfigureAwait(continueOnCapturedContext: false);
					}

					funcCheckEnd = (() =>
					{
						return dispatchedTargets.Count == 0;
					});
				}

				// Kept across polling rounds so that a device seen again on a later enumeration is
				// not reported twice; identity is product ID, vendor ID and serial number
				// together.
				var foundDevices = new List<UsbDeviceInfo>();
				// Each pass re-enumerates all USB devices; the loop ends only through the caller's
				// token or the internal token.
				while (!cancelToken.IsCancellationRequested && !token.IsCancellationRequested)
				{
					List<UsbDeviceInfo> deviceInfos = new BrUsb().EnumerateDevices(vendors.ToArray());
					foreach (UsbDeviceInfo devInfo in deviceInfos)
					{
						// USBスキャン、USBプリントをサポートする機器のみ対象
						if (devInfo.PrintSupport || devInfo.ScanSupport)
						{
							// 見つかったデバイスの重複チェックと重複無しの場合追加、コールバック
							if (foundDevices.Find(dev =>
								dev.ProductID == devInfo.ProductID &&
								dev.VendorID == devInfo.VendorID &&
								dev.SerialNumber.Equals(devInfo.SerialNumber)) == null)
							{
								foundDevices.Add(devInfo);

								// The profile is filled over PML on the print port before
								// matching, so RTC, schema and firmware values are already present
								// when the callback runs.
								DeviceProfile profile = CreateDeviceProfile(devInfo);
								ValidateUsbDeviceProfile(profile, cancelToken);

								// 検索条件が合致するか
								var matchedList = new List<string>();
								// Only SerialNumber and ModelName conditions are tested for USB,
								// so entries of other types never match and keep the end test from
								// being reached.
								foreach (KeyValuePair<string, SearchTargetType> item in dispatchedTargets)
								{
									if (item.Value == SearchTargetType.SerialNumber)
									{
										if (item.Key.Equals(profile.SerialNumber, StringComparison.InvariantCultureIgnoreCase))
										{
											matchedList.Add(item.Key);
										}
										continue;
									}
									if (item.Value == SearchTargetType.ModelName)
									{
										if (item.Key.Length <= 2)
										{
											continue;// 長さが２以下だと網羅的になり結果が意味をなさない
										}
										// Model matching strips the manufacturer text from both
										// sides, lowercases them and accepts containment either
										// way; for example, key "Vendor ABC-12" with manufacturer
										// "Vendor" gives "abc-12", a device model "ABC-12X" gives
										// "abc-12x", and that contains the key.
										var manufacturer = profile.Manufacturer;
										var key = RemoveManufacturerFromModelName(item.Key, manufacturer).ToLowerInvariant();
										var mn = RemoveManufacturerFromModelName(profile.ModelName, manufacturer).ToLowerInvariant();
										if (key.Contains(mn) || mn.Contains(key))
										{
											matchedList.Add(item.Key);
										}
										continue;
									}
								}

								// 検索条件に合致した場合もしくは検索条件が指定されていない場合
								if (matchedList.Count > 0 || dispatchedTargetsCount == 0)
								{
									deviceFoundCallback(profile);

									// 条件の削除
									var pending = new List<KeyValuePair<string, SearchTargetType>>();
									foreach (string matched in matchedList)
									{
										foreach (KeyValuePair<string, SearchTargetType> item in dispatchedTargets)
										{
											if (item.Key.Equals(matched))
											{
												pending.Add(item);
												break;
											}
										}
									}
									foreach (KeyValuePair<string, SearchTargetType> item in pending)
									{
										dispatchedTargets.Remove(item);
									}
								}

								// Once every condition has been removed, the internal source is
								// cancelled and the while loop exits at its next check.
								if (funcCheckEnd != null && funcCheckEnd())
								{
									tokenSource.Cancel();
								}

								await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Debug, $"[DeviceSearcher] DeviceProfile.ModelName : {profile.ModelName}").ConfigureAwait(continueOnCapturedContext: false);
								await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Debug, $"[DeviceSearcher] DeviceProfile.JsonSchemaVersion : {profile.JsonSchemaVersion}").ConfigureAwait(continueOnCapturedContext: false);
								await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Debug, $"[DeviceSearcher] DeviceProfile.FirmwareInformation : {profile.FirmwareInformation}").ConfigureAwait(continueOnCapturedContext: false);
								await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Debug, $"[DeviceSearcher] DeviceProfile.PasswordProtected : {profile.PasswordProtected}").ConfigureAwait(continueOnCapturedContext: false);
								await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Debug, $"[DeviceSearcher] DeviceProfile.Interface.VendorID : {profile.Interface.VendorID}").ConfigureAwait(continueOnCapturedContext: false);
								await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Debug, $"[DeviceSearcher] DeviceProfile.Interface.ProductID : {profile.Interface.ProductID}").ConfigureAwait(continueOnCapturedContext: false);
							}
						}
					}
				}
			});

			try
			{
				await task.ConfigureAwait(continueOnCapturedContext: false);
			}
			finally
			{
				await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Trace, "[DeviceSearcher] SearchUSB is completed.").ConfigureAwait(continueOnCapturedContext: false);
			}
		}

		/// <summary>
		/// Fetches RTC support, JSON schema version and firmware text in one PML round trip and
		/// writes them into the profile. The type map tells the hex decoder how to read each OID's
		/// value. An OID present with a non-matching value gives the defaults true, -1 and empty
		/// string, while a failed port connection returns an empty dictionary and leaves all three
		/// fields untouched.
		/// </summary>
		private static void ValidateUsbDeviceProfile(DeviceProfile devProf, CancellationToken cancelToken)
		{
			var oidRTCSupport = new OID_RTCSupport();
			var oidJsonSchema = new OID_JsonSchema();
			var oidFirmwareDescription = new OID_FirmwareDescription();
			string oid1 = oidRTCSupport.Mib.Original;
			string oid2 = oidJsonSchema.Mib.Original;
			string oid3 = oidFirmwareDescription.Mib.Original;

			var oids = new List<string> { oid1, oid2, oid3 };
			// Each OID is paired with the value type DmInfoParam.FromAsciiHex needs to decode it:
			// bool for RTC, integer string for schema version, character string for firmware.
			var dic = new Dictionary<string, string> { { oid1, PjlConversionTableItem.TYPE_BOOL }, { oid2, PjlConversionTableItem.TYPE_INTSTRING }, { oid3, PjlConversionTableItem.TYPE_CHARSTRING } };

			Dictionary<string, object> oidValueDictionary = PMLGetValues(devProf, oids, dic, cancelToken);
			if (oidValueDictionary.ContainsKey(oid1))
			{
				if (oidValueDictionary[oid1] is bool)
				{
					devProf.HasRtc = (bool)oidValueDictionary[oid1];
				}
				else
				{
					// 戻りがなければSupportしているとみなす（OID_RTCSupportの取得ができない機器をサポートする）
					devProf.HasRtc = true;
				}
			}

			if (oidValueDictionary.ContainsKey(oid2))
			{
				if (oidValueDictionary[oid2] is int)
				{
					devProf.JsonSchemaVersion = (int)oidValueDictionary[oid2];
				}
				else
				{
					devProf.JsonSchemaVersion = -1;
				}
			}

			if (oidValueDictionary.ContainsKey(oid3))
			{
				if (oidValueDictionary[oid3] is string)
				{
					devProf.FirmwareInformation = (string)oidValueDictionary[oid3];
				}
				else
				{
					devProf.FirmwareInformation = string.Empty;
				}
			}
		}

		/// <summary>
		/// Returns whether the device has an RTC. Over IPv4 the answer comes from SNMP and over USB
		/// from PML. A value the device could not supply is taken as true, while a failed
		/// connection, a failed query or any other connection type gives null.
		/// </summary>
		public static bool? CheckRTC(DeviceProfile devProf, CancellationToken? cancelToken = null)
		{
			if (devProf == null)
			{
				throw new ArgumentNullException();
			}

			OID_RTCSupport oidRTCSupport = new OID_RTCSupport();
			if (devProf.Interface.Connection == DeviceInterface.ConnectionType.Network_IPv4)
			{
				string connectAddress;
				if (BrNetworkDeviceEnumerator.ValidateDeviceConnection(
					devProf.Interface.IPAddress, devProf.Interface.NodeName, out connectAddress, CommunityNameGet))
				{

					var list = new List<MIBQueryObject>
					{
						oidRTCSupport
					};

					using (var snmpClient = new BrNetworkSnmpClient())
					{
						if (snmpClient.Connect(connectAddress))
						{
							var oid = new BrOID(snmpClient);
							oid.EvaluateOIDs(list, TimeOutTime, TryCount, CommunityNameGet);

							if (oidRTCSupport.IsEvaluated())
							{
								bool? result = oidRTCSupport.GetValue();
								// A query that was evaluated but returned no value is taken as RTC
								// support.
								return result.HasValue ? result.GetValueOrDefault() : true;
							}
						}
					}
				}
			}
			else if (devProf.Interface.Connection == DeviceInterface.ConnectionType.USB)
			{
				string oid = oidRTCSupport.Mib.Original;

				var oids = new List<string> { oid };
				var dic = new Dictionary<string, string> { { oid, PjlConversionTableItem.TYPE_BOOL } };

				Dictionary<string, object> oidValueDictionary = PMLGetValues(devProf, oids, dic,
					cancelToken ?? new CancellationTokenSource().Token);
				if (oidValueDictionary.ContainsKey(oid))
				{
					if (oidValueDictionary[oid] is bool)
					{
						return (bool)oidValueDictionary[oid];
					}

					// 戻りがなければSupportしているとみなす（OID_RTCSupportの取得ができない機器をサポートする）
					return true;
				}
			}

			return null;
		}

		/// <summary>
		/// PJLのエコーコマンドによる疎通性の確認
		/// </summary>
		public static bool CheckUsbPmlResponse(DeviceProfile devProf, CancellationToken? cancelToken = null)
		{
			var data = Encoding.ASCII.GetBytes(PJL_ECHO);

			using (var portController = new PrintPortController(cancelToken ?? new CancellationTokenSource().Token))
			{
				portController.ReadTimeout = TimeOutTime;
				portController.WriteTimeout = TimeOutTime;

				if (portController.Connect(devProf))
				{
					int counter = 0;
					do
					{
						// WriteData may accept only part of the buffer, so the offset advances
						// until every byte is written; a negative count stops writing, but the
						// read phase still runs.
						int writtenCount = portController.WriteData(data, counter, data.Length - counter);
						if (writtenCount < 0) break;
						counter += writtenCount;

					} while (counter < data.Length);

					// The fixed pause gives the device time to answer before the timed reads
					// begin.
					System.Threading.Thread.Sleep(TimeOutTime * 2);

					using (var ms = new MemoryStream())
					{
						int timeOutTimes = 0;
						int receivedLength = 0;
						var receiveBuff = new byte[4096];
						// A zero-length read counts as a timeout; one timeout is tolerated and
						// data resets the counter, so reading stops only after two empty reads in
						// a row.
						while ((receivedLength = portController.ReadData(receiveBuff, 0, receiveBuff.Length)) >= 0)
						{
							// タイムアウトした場合
							if (receivedLength == 0)
							{
								timeOutTimes++;
								if (timeOutTimes >= 2)
								{// 2回以上タイムアウトした。
									break;
								}
								else
								{
									continue;
								}
							}
							else
							{
								timeOutTimes = 0;
								ms.Write(receiveBuff, 0, receivedLength);
							}
						}

						if (ms.ToArray().Length == 0)
						{
							return false;
						}
					}
				}
				else { return false; }
			}

			return true;
		}

		/// <summary>
		/// Returns the device's JSON schema version over SNMP or PML, or -1 when the device is
		/// unreachable, the query fails, the value is missing or the value is not an integer.
		/// </summary>
		public static int CheckJsonSchemaVersion(DeviceProfile devProf, CancellationToken? cancelToken = null)
		{
			if (devProf == null)
			{
				throw new ArgumentNullException();
			}

			// Wait blocks until the log write completes, so this method is synchronous even though
			// the logger is asynchronous.
			SettingDebugger.Instance[devProf].WriteLine(SettingLogger.LogLevel.Trace, "[DeviceSearcher] CheckJsonSchemaVersion is called.").Wait();

			var oidJsonSchema = new OID_JsonSchema();
			if (devProf.Interface.Connection == DeviceInterface.ConnectionType.Network_IPv4)
			{
				string connectAddress;
				if (BrNetworkDeviceEnumerator.ValidateDeviceConnection(
					devProf.Interface.IPAddress, devProf.Interface.NodeName, out connectAddress, CommunityNameGet))
				{
					var list = new List<MIBQueryObject>
					{
						oidJsonSchema
					};

					using (var snmpClient = new BrNetworkSnmpClient())
					{
						if (snmpClient.Connect(connectAddress))
						{
							var oid = new BrOID(snmpClient);
							oid.EvaluateOIDs(list, TimeOutTime, TryCount, CommunityNameGet);

							if (oidJsonSchema.IsEvaluated())
							{
								int? result = oidJsonSchema.GetValue();
								// Evaluated but empty gives -1, the same value used for every
								// failure case.
								return result.HasValue ? result.GetValueOrDefault() : -1;
							}
						}
					}
				}
			}
			else if (devProf.Interface.Connection == DeviceInterface.ConnectionType.USB)
			{
				string oid = oidJsonSchema.Mib.Original;

				var oids = new List<string> { oid };
				var dic = new Dictionary<string, string> { { oid, PjlConversionTableItem.TYPE_INTSTRING } };

				Dictionary<string, object> oidValueDictionary =
					PMLGetValues(devProf, oids, dic, cancelToken ?? new CancellationTokenSource().Token);
				if (oidValueDictionary.ContainsKey(oid))
				{
					if (oidValueDictionary[oid] is int)
					{
						return (int)oidValueDictionary[oid];
					}

					return -1;
				}
			}

			return -1;
		}

		/// <summary>
		/// Returns the firmware description over SNMP or PML. An empty string means the device
		/// answered without a usable value, and null means no answer was obtained or the connection
		/// type is neither IPv4 nor USB, so callers can tell the two cases apart.
		/// </summary>
		public static string CheckFirmwareInformation(DeviceProfile devProf, CancellationToken? cancelToken = null)
		{
			if (devProf == null)
			{
				throw new ArgumentNullException();
			}

			SettingDebugger.Instance[devProf].WriteLine(SettingLogger.LogLevel.Trace, "[DeviceSearcher] CheckFirmwareInformation is called.").Wait();

			var oidFirmwareDescription = new OID_FirmwareDescription();
			if (devProf.Interface.Connection == DeviceInterface.ConnectionType.Network_IPv4)
			{
				string connectAddress;
				if (BrNetworkDeviceEnumerator.ValidateDeviceConnection(
					devProf.Interface.IPAddress, devProf.Interface.NodeName, out connectAddress,
					CommunityNameGet))
				{
					var list = new List<MIBQueryObject>
					{
						oidFirmwareDescription
					};

					using (var snmpClient = new BrNetworkSnmpClient())
					{
						if (snmpClient.Connect(connectAddress))
						{
							var oid = new BrOID(snmpClient);
							oid.EvaluateOIDs(list, TimeOutTime, TryCount, CommunityNameGet);

							if (oidFirmwareDescription.IsEvaluated())
							{
								return oidFirmwareDescription.GetValue() ?? string.Empty;
							}
						}
					}
				}
			}
			else if (devProf.Interface.Connection == DeviceInterface.ConnectionType.USB)
			{
				string oid = oidFirmwareDescription.Mib.Original;

				var oids = new List<string> { oid };
				var dic = new Dictionary<string, string> { { oid, PjlConversionTableItem.TYPE_CHARSTRING } };

				Dictionary<string, object> oidValueDictionary = PMLGetValues(devProf, oids, dic,
					cancelToken ?? new CancellationTokenSource().Token);
				if (oidValueDictionary.ContainsKey(oid))
				{
					if (oidValueDictionary[oid] is string)
					{
						return (string)oidValueDictionary[oid];
					}

					return string.Empty;
				}
			}

			return null;
		}

		/// <summary>
		/// Asks an IPv4 device over SNMP whether the OID_PhoenixEnabled flag is set. Every other
		/// connection type, every connection or query failure and an empty value give false.
		/// </summary>
		public static bool CheckPhoenixAvailability(DeviceProfile devProf, CancellationToken? cancelToken = null)
		{
			if (devProf == null)
			{
				throw new ArgumentNullException();
			}

			OID_PhoenixEnabled oidPhoenixEnabled = new OID_PhoenixEnabled();
			if (devProf.Interface.Connection == DeviceInterface.ConnectionType.Network_IPv4)
			{
				string connectAddress;
				if (BrNetworkDeviceEnumerator.ValidateDeviceConnection(
					devProf.Interface.IPAddress, devProf.Interface.NodeName, out connectAddress, CommunityNameGet))
				{

					List<MIBQueryObject> list = new List<MIBQueryObject>
					{
						oidPhoenixEnabled
					};

					using (BrNetworkSnmpClient snmpClient = new BrNetworkSnmpClient())
					{
						if (snmpClient.Connect(connectAddress))
						{
							BrOID oid = new BrOID(snmpClient);
							oid.EvaluateOIDs(list, TimeOutTime, TryCount, CommunityNameGet);

							if (oidPhoenixEnabled.IsEvaluated())
							{
								bool? result = oidPhoenixEnabled.GetValue();
								SettingDebugger.Instance[devProf].WriteLine(SettingLogger.LogLevel.Trace, string.Format("[DeviceSearcher] Phoenix Availability : {0}", result)).Wait();
								return result.HasValue ? result.GetValueOrDefault() : false;
							}
						}
					}
				}
			}

			return false;
		}
		#endregion

		#region PJL


		/// <summary>
		/// DINQUIRE、DMINFO OIDのディクショナリ情報を返却する
		/// </summary>
		/// <param name="oids">OID list</param>
		/// <param name="dic">DMINFO OID type dictionry</param>
		/// <returns>Found OID and value in Dictionary</returns>
		public static Dictionary<string, object> PMLGetValues(DeviceProfile devProf,
			List<string> oids, Dictionary<string, string> dic, CancellationToken cancelToken)
		{
			SettingDebugger.Instance[devProf].WriteLine(SettingLogger.LogLevel.Trace,
				"[DeviceSearcher] PMLGetValues is called.").Wait();

			// 返却用のディクショナリ
			var results = new Dictionary<string, object>();

			SettingDebugger.Instance[devProf].WriteLine(SettingLogger.LogLevel.Debug,
				$"[DeviceSearcher] Target OIDs : {string.Join(", ", oids)}").Wait();


			// コマンド作成
			// ECHOの内容を見て終端記号とする
			byte[] command = MakeGetPMLString(oids);

			// PrintPortControllerでの処理
			using (var portController = new PrintPortController(cancelToken))
			{
				portController.ReadTimeout = TimeOutTime;
				portController.WriteTimeout = TimeOutTime;

				if (portController.Connect(devProf))
				{
					int counter = 0;
					do
					{
						// Partial writes are continued from the new offset; a negative count stops
						// writing, and whatever the device sent back is still read.
						int writtenCount = portController.WriteData(command, counter, command.Length - counter);
						if (writtenCount < 0) break;
						counter += writtenCount;

					} while (counter < command.Length);

					System.Threading.Thread.Sleep(TimeOutTime * 2);

					using (var ms = new MemoryStream())
					{
						int timeOutTimes = 0;
						int receivedLength = 0;
						var receiveBuff = new byte[4096];
						while ((receivedLength = portController.ReadData(receiveBuff, 0, receiveBuff.Length)) >= 0)
						{
							// タイムアウトした場合
							if (receivedLength == 0)
							{
								timeOutTimes++;
								if (timeOutTimes >= 2)
								{// 2回以上タイムアウトした。
									break;
								}
								else
								{
									continue;
								}
							}
							else
							{
								timeOutTimes = 0;
								ms.Write(receiveBuff, 0, receivedLength);
							}

						}

						byte[] returnBuff = ms.ToArray();
						// Items are split on CRLF followed by form feed, with empty pieces
						// dropped; each item is either a DINQUIRE text reply or a hex-encoded
						// DMINFO reply.
						string[] pjlItems = Encoding.UTF8.GetString(returnBuff, 0, returnBuff.Length).Split(new string[] { EndLine + '\f' }, StringSplitOptions.RemoveEmptyEntries);

						SettingDebugger.Instance[devProf].WriteLine(SettingLogger.LogLevel.Debug,
							$"[DeviceSearcher] pjlItems : {string.Join(", ", pjlItems)}").Wait();

						for (int i = 0; i < pjlItems.Length; i++)
						{
							if (pjlItems[i].StartsWith(@"@PJL DINQUIRE"))
							{
								// In a DINQUIRE item the first line after the prefix is the OID
								// and the second line is the value; an item with only one line
								// makes the index fail and the exception leaves the method.
								string dinqOid = pjlItems[i].Split(new string[] { EndLine }, StringSplitOptions.RemoveEmptyEntries)[0]
									.Remove(0, @"@PJL DINQUIRE ".Length).Trim();
								// Only requested OIDs are kept, and the first value seen for an
								// OID wins over any later repeat.
								if (oids.Contains(dinqOid) && !results.ContainsKey(dinqOid))
								{
									string dinqValue = pjlItems[i].Split(new string[] { EndLine }, StringSplitOptions.RemoveEmptyEntries)[1];

									int intValue;
									// Parsing tries int first, then bool (Boolean.TryParse ignores
									// case), then a quoted string with its quotes removed, then
									// the raw text; for example 12 becomes int 12, TRUE becomes
									// true and "abc" in quotes becomes abc.
									if (Int32.TryParse(dinqValue, out intValue))
									{
										results.Add(dinqOid, intValue);
									}
									else
									{
										bool boolValue;
										if (Boolean.TryParse(dinqValue, out boolValue))
										{
											results.Add(dinqOid, boolValue);
										}
										else if (dinqValue.StartsWith("\"") && dinqValue.EndsWith("\""))
										{
											string strValue = dinqValue.Substring(1, dinqValue.Length - 2);
											results.Add(dinqOid, strValue);
										}
										else
										{
											results.Add(dinqOid, dinqValue);
										}
									}
								}
							}
							else
							{
								// Anything else is decoded as ASCII hex, using the type map; items
								// that fail to decode, or that lack an OID or a value, are
								// skipped.
								DmInfoParam param = DmInfoParam.FromAsciiHex(pjlItems[i].Trim(), dic);
								if (param != null && param.Oid != null && param.Value != null)
								{
									SettingDebugger.Instance[devProf].WriteLine(SettingLogger.LogLevel.Debug,
										$"[DeviceSearcher] Found OID : {param.Oid}").Wait();
									if (oids.Contains(param.Oid) && !results.ContainsKey(param.Oid))
									{
										results.Add(param.Oid, param.Value);
									}
								}
							}
						}

						// Missing OIDs are filled with null so callers can test ContainsKey and
						// then the value's type, as CheckRTC and its sibling methods do.
						IEnumerable<string> notFounds = oids.Where(e => !results.ContainsKey(e));
						if (notFounds != null && notFounds.Count() > 0)
						{
							foreach (string item in notFounds)
							{
								results.Add(item, null);
							}
						}
					}
				}
			}

			return results;
		}

		/// <summary>
		/// Builds the command: the UEL start sequence, one PML Get line per OID in list order, each
		/// hex-encoded from a DmInfoParam and ended with CRLF, then the UEL end sequence. An empty
		/// list yields only the start and end sequences.
		/// </summary>
		public static byte[] MakeGetPMLString(List<string> oids)
		{
			// コマンド作成
			using (var ms = new MemoryStream())
			{
				string commandText = SettingPjlConvertHelper.PJL_UEL_START;
				byte[] commandBytes = Encoding.UTF8.GetBytes(commandText);
				ms.Write(commandBytes, 0, commandBytes.Length);

				oids.ForEach((oid) =>
				{
					var param = new DmInfoParam();
					param.Command = SettingConverter.CommandType.Get;
					param.Oid = oid;

					commandText = string.Format(SettingPjlConvertHelper.PJL_PML, param.ToAsciiHex()) + EndLine;
					commandBytes = Encoding.UTF8.GetBytes(commandText);
					ms.Write(commandBytes, 0, commandBytes.Length);
				});

				commandText = SettingPjlConvertHelper.PJL_UEL_END;
				commandBytes = Encoding.UTF8.GetBytes(commandText);
				ms.Write(commandBytes, 0, commandBytes.Length);

				return ms.ToArray();
			}
		}
		#endregion

		/// <summary>
		/// Trims the model name and drops everything up to and including the first occurrence of
		/// the vendor name, then trims again; for example "  Vendor AB-1 " with vendor "Vendor"
		/// gives "AB-1", and a name without the vendor text is only trimmed.
		/// </summary>
		private static string RemoveManufacturerFromModelName(string modelName, string vendorName)
		{
			modelName = modelName.Trim();
			int vendorIndex = modelName.IndexOf(vendorName);
			if (vendorIndex >= 0)
			{
				modelName = modelName.Substring(vendorIndex + vendorName.Length);
				modelName = modelName.Trim();
			}

			return modelName;
		}

		#region 通信プロトコルで検索対象ターゲットが内外している場合に合致する項目をフィルタリングします
		/// <summary>
		/// Filters conditions for a connection type. USB copies every entry. For IPv4,
		/// BroadcastAddress and IPAddress entries that parse as IPv4 are kept with their type,
		/// entries that parse as another family such as IPv6 are dropped, and unparseable keys such
		/// as host names are kept unchanged, as are all other types. Unlike DispatchTargetOrg, no
		/// entry is reclassified by its last octet, and other connection types give an empty list.
		/// </summary>
		private static List<KeyValuePair<string, SearchTargetType>> DispatchTarget(List<KeyValuePair<string, SearchTargetType>> targets, DeviceInterface.ConnectionType type)
		{
			var dispatched = new List<KeyValuePair<string, SearchTargetType>>();
			switch (type)
			{
				case DeviceInterface.ConnectionType.USB:
					{
						foreach (var item in targets)
						{
							dispatched.Add(item);
						}
						break;
					}
				case DeviceInterface.ConnectionType.Network_IPv4:
					{
						foreach (var item in targets)
						{
							if (item.Value == SearchTargetType.BroadcastAddress)
							{
								IPAddress ip;
								if (IPAddress.TryParse(item.Key, out ip))
								{
									if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
											&& ip.GetAddressBytes().Length > 3)
									{
										// ブロードキャストアドレス
										dispatched.Add(new KeyValuePair<string, SearchTargetType>(item.Key,
												SearchTargetType.BroadcastAddress));
									}
								}
								else
								{
									dispatched.Add(item);
								}
							}
							else if (SearchTargetType.IPAddress == item.Value)
							{
								IPAddress ip;
								if (IPAddress.TryParse(item.Key, out ip))
								{
									if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
											&& ip.GetAddressBytes().Length > 3)
									{
										dispatched.Add(new KeyValuePair<string, SearchTargetType>(item.Key,
												SearchTargetType.IPAddress));
									}
								}
								else
								{
									dispatched.Add(item);
								}
							}
							else
							{
								dispatched.Add(item);
							}
						}
						break;
					}
			}
			return dispatched;
		}
		#endregion

		#region DeviceProfileを作成するユーティリティメソッド

		/// <summary>
		/// Copies the enumerated network fields into a new IPv4 profile; RTC, schema, firmware and
		/// password fields keep their defaults until the caller fills them in.
		/// </summary>
		private static DeviceProfile CreateDeviceProfile(BrNetworkDeviceInfo devInfo)
		{
			var devProf = new DeviceProfile();
			devProf.Interface = new DeviceInterface();
			devProf.Interface.Connection = DeviceInterface.ConnectionType.Network_IPv4;
			devProf.Interface.IPAddress = devInfo.IPAddress;
			devProf.Interface.MACAddress = devInfo.MACAddress;
			devProf.Interface.NodeName = devInfo.NodeName;
			devProf.Location = devInfo.Location;
			devProf.Manufacturer = devInfo.VendorName;
			devProf.SerialNumber = devInfo.SerialNumber;
			devProf.ModelName = devInfo.ModelName;

			return devProf;
		}

		/// <summary>
		/// Copies the enumerated USB fields into a new USB profile; the network address fields stay
		/// unset, so this profile can be reached only through the print port path.
		/// </summary>
		private static DeviceProfile CreateDeviceProfile(UsbDeviceInfo devInfo)
		{
			var devProf = new DeviceProfile();
			devProf.Interface = new DeviceInterface();
			devProf.Interface.Connection = DeviceInterface.ConnectionType.USB;
			devProf.Interface.ProductID = devInfo.ProductID;
			devProf.Interface.VendorID = devInfo.VendorID;
			devProf.Location = devInfo.Location;
			devProf.Manufacturer = devInfo.VendorName;
			devProf.SerialNumber = devInfo.SerialNumber;
			devProf.ModelName = devInfo.ModelName;

			return devProf;
		}
		#endregion

		#region デバイスへのネットワーク接続を試す
		/// <summary>
		/// Check communication by TCP(IPv4).
		/// </summary>
		/// <param name="ipAddress">IPv4 address or Node name.</param>
		/// <returns>Connection status of target device.</returns>
		public static bool CanConnectTo(string ipAddress)
		{
			using (var client = new BrNetworkSnmpClient())
			{
				if (client.Connect(ipAddress))
				{
					OID_ModelName check = new OID_ModelName();
					var list = new List<MIBQueryObject> { check };

					var oid = new BrOID(client);
					oid.EvaluateOIDs(list, TimeOutTime, TryCount, CommunityNameGet);

					if (check.IsEvaluated())
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Check communication by USB
		/// </summary>
		/// <param name="vendorID">Vendor ID.</param>
		/// <param name="productID">Product ID.</param>
		/// <param name="serial">Serial No.</param>
		/// <returns>Connection status of target device.</returns>
		public static bool CanConnectTo(int vendorID, int productID, string serial)
		{
			var printSocket = new BrUsbPrintSocket();
			try
			{
				// Print support -> USB print socket.
				if (printSocket.Connect(vendorID, productID, serial))
				{
					return true;
				}
			}
			finally
			{
				printSocket.Close();
			}

			var scanSocket = new BrUsbScanSocket();
			try
			{
				// Scan support -> USB scan socket.
				if (scanSocket.Connect(vendorID, productID, serial))
				{
					return true;
				}
			}
			finally
			{
				scanSocket.Close();
			}

			return false;
		}
		#endregion

		#region デバイスのパスワードに関しての処理

		/// <summary>
		/// 指定されたパスワードの妥当性を検証する
		/// </summary>
		/// <param name="devProf">対象デバイスのプロファイル</param>
		/// <param name="password">パスワード（平文）</param>
		public static bool? ValidatePassword(DeviceProfile devProf, string password)
		{
			try
			{
				SettingDebugger.Instance[devProf].WriteLine(SettingLogger.LogLevel.Trace,
					"[DeviceSearcher] ValidatePassword is called.").Wait();

				// A null password is treated as empty.
				var target = password ?? string.Empty;

				if (devProf.Interface.Connection == DeviceInterface.ConnectionType.Network_IPv4)
				{
					string connectAddress;
					if (BrNetworkDeviceEnumerator.ValidateDeviceConnection(devProf.Interface.IPAddress, devProf.Interface.NodeName, out connectAddress,
						CommunityNameGet))
					{
						int ev = 0;
						using (var snmpClient = new BrNetworkSnmpClient())
						{
							if (snmpClient.Connect(connectAddress))
							{
								var ocNegEncVer = new OID_DeviceNegotiationEncryptVer();

								var brOid = new BrOID(snmpClient);
								// 文字セットを取得する
								BrCharacterSet cs = brOid.GetDeviceCharacterSet(TimeOutTime, TryCount, CommunityNameGet);

								brOid.EvaluateOIDs(new List<MIBQueryObject> { ocNegEncVer }, TimeOutTime, TryCount, CommunityNameGet);
								// The throw is caught by the method's own catch block, so a failed
								// query returns null.
								if (!ocNegEncVer.IsEvaluated())
								{
									// 通信失敗
									throw new Exception();
								}
								int? enNum = ocNegEncVer.GetValue();
								// A missing value is treated as encryption version 0, which
								// selects the plain verify path.
								ev = enNum.HasValue ? enNum.GetValueOrDefault() : 0;

								if (ev > 0)
								{
									var ocNegChgVer = new OID_DeviceNegotiationPasswordChangeVer();
									brOid.EvaluateOIDs(new List<MIBQueryObject> { ocNegChgVer }, TimeOutTime, TryCount, CommunityNameGet);
									if (ocNegChgVer.IsEvaluated())
									{
										ocNegChgVer.GetValue();
									}
								}

								SettingDebugger.Instance[devProf].WriteLine(SettingLogger.LogLevel.Debug,
									string.Format("[DeviceSearcher] EV : {0}", ev)).Wait();

								// Version 0 sends the password itself, encoded in the device
								// character set, through the verify OID.
								if (ev == 0)
								{
									// パスワードをデバイスの文字セット情報から引いたcodeに変換して設定
									byte[] devicePass = null;
									if (BrCharacterSet.ASCII == cs)
									{
										// ASCII devices get plain ASCII bytes, and other character
										// sets are converted by BrCharacterSetUtil.
										devicePass = Encoding.ASCII.GetBytes(target);
									}
									else
									{
										devicePass = BrCharacterSetUtil.Convert(target, cs);
									}
									var ocPwVerify = new BrOIDSetter.OID_PasswordVerify(devicePass);

									new BrOIDSetter(snmpClient).UpdateOIDs(
										new List<BrOIDSetter.MIBSetObject> { ocPwVerify }, TimeOutTime, TryCount, CommunityNameSet);

									if (ocPwVerify.IsEvaluated())
									{
										SettingDebugger.Instance[devProf].WriteLine(SettingLogger.LogLevel.Debug,
											string.Format("[DeviceSearcher] State : {0}", ocPwVerify.State)).Wait();

										// True only when the device reports Success; any other
										// state means the password was rejected.
										return ocPwVerify.State == BrOIDSetter.FunctionState.Success;
									}
									else
									{
										// 通信失敗
										throw new Exception();
									}
								}
								else
								{

									OID_DeviceNegoticationGetChallenge ocNegGetChallenge = new OID_DeviceNegoticationGetChallenge();
									brOid.EvaluateOIDs(new List<MIBQueryObject> { ocNegGetChallenge }, TimeOutTime, TryCount, CommunityNameGet);
									if (!ocNegGetChallenge.IsEvaluated())
									{
										// 通信失敗
										throw new Exception();
									}

									// The challenge is copied 20 bytes at a time below, so it must
									// be at least 20 bytes long or Array.Copy throws and the
									// method returns null.
									var negot = ocNegGetChallenge.GetValue();
									byte[] H_A1 = null;
									byte[] N = null;
									byte[] H_N = null;
									byte[] result = null;

									// Hash(A1)
									using (var sha = SHA1.Create())
									{
										// パスワードをデバイスの文字セット情報から引いたcodeに変換して設定
										if (BrCharacterSet.ASCII == cs)
										{
											// H_A1 is the 20-byte SHA-1 of the password bytes in
											// the device character set.
											H_A1 = Encoding.ASCII.GetBytes(target);
										}
										else
										{
											H_A1 = BrCharacterSetUtil.Convert(target, cs);
										}

										sha.Initialize();
										sha.TransformFinalBlock(H_A1, 0, H_A1.Length);
										H_A1 = sha.Hash;
									}

									// 生成
									N = new byte[20];
									using (var sha = SHA1.Create())
									{
										using (var rng = new RNGCryptoServiceProvider())
										{
											rng.GetBytes(N);

											sha.TransformFinalBlock(N, 0, N.Length);
											N = sha.Hash;
										}
									}

									// Hash(A2_2)
									using (var sha = SHA1.Create())
									{
										sha.Initialize();
										{
											// H_N is the SHA-1 of 60 bytes laid out as nonce N
											// (0-19), device challenge (20-39) and password hash
											// (40-59).
											var data = new byte[60];
											Array.Copy(N, 0, data, 0, 20);
											Array.Copy(negot, 0, data, 20, 20);
											Array.Copy(H_A1, 0, data, 40, H_A1.Length < 20 ? H_A1.Length : 20);
											sha.TransformFinalBlock(data, 0, data.Length);
											H_N = sha.Hash;
										}
									}

									{
										// The token sent is 60 bytes: challenge (0-19), nonce N
										// (20-39) and H_N (40-59).
										var data = new byte[60];
										Array.Copy(negot, 0, data, 0, 20);
										Array.Copy(N, 0, data, 20, 20);
										Array.Copy(H_N, 0, data, 40, 20);
										result = data;
									}

									// トークンをセットする
									BrOIDSetter.OID_DeviceNegotiationConfirmPassword ocNegConfirmPassword = new BrOIDSetter.OID_DeviceNegotiationConfirmPassword(result);
									new BrOIDSetter(snmpClient).UpdateOIDs(
											new List<BrOIDSetter.MIBSetObject> { ocNegConfirmPassword }, TimeOutTime, TryCount, CommunityNameSet);

									if (ocNegConfirmPassword.IsEvaluated())
									{
										SettingDebugger.Instance[devProf].WriteLine(SettingLogger.LogLevel.Debug,
											string.Format("[DeviceSearcher] State : {0}", ocNegConfirmPassword.State)).Wait();

										// The device's state decides the result: Success means the
										// password matched.
										return ocNegConfirmPassword.State == BrOIDSetter.FunctionState.Success;
									}
									else
									{
										// 通信失敗
										throw new Exception();
									}
								}
							}
							else
							{
								// Connection and validation failures are only logged, and
								// execution falls through to return null.
								SettingDebugger.Instance[devProf].WriteLine(SettingLogger.LogLevel.Trace,
										string.Format("[DeviceSearcher] Connection to {0} has failed.", connectAddress)).Wait();
							}
						}
					}
					else
					{
						SettingDebugger.Instance[devProf].WriteLine(SettingLogger.LogLevel.Trace,
								string.Format("[DeviceSearcher] Validate of {0} has failed.", devProf.ToString())).Wait();
					}
				}
				else
				{
					// SNMP非対応機はパスワード認証なしと判定
					return true;
				}
			}
			catch (Exception ex)
			{
				// All failures, including the deliberate throws after failed queries, end up here
				// and lead to a null return.
				SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Error,
					string.Format("[DeviceSearcher] ValidatePassword has failed. {0}", ex.Message)).Wait();
			}
			finally
			{
				SettingDebugger.Instance[devProf].WriteLine(SettingLogger.LogLevel.Trace,
					"[DeviceSearcher] ValidatePassword is completed.").Wait();
			}

			return null;
		}

		/// <summary>
		/// デバイスのパスワード変更処理
		/// </summary>
		/// <param name="devProf">対象デバイスのプロファイル</param>
		/// <param name="newPassword">新しいパスワード</param>
		public static bool? ChangePassword(DeviceProfile devProf, string newPassword)
		{
			try
			{
				SettingDebugger.Instance[devProf].WriteLine(SettingLogger.LogLevel.Trace,
					"[DeviceSearcher] ChangePassword is called.").Wait();

				// string.Equals also treats two nulls as equal, so a null new password with a null
				// stored password returns true at once.
				if (string.Equals(devProf.DevicePassword, newPassword))
				{// 同じパスワードの場合はそのままtrueを返却
					return true;
				}

				// Null passwords are treated as empty from here on.
				var oldPassword = devProf.DevicePassword ?? string.Empty;
				var target = newPassword ?? string.Empty;

				if (devProf.Interface.Connection == DeviceInterface.ConnectionType.Network_IPv4)
				{
					string connectAddress;
					if (BrNetworkDeviceEnumerator.ValidateDeviceConnection(devProf.Interface.IPAddress, devProf.Interface.NodeName, out connectAddress,
							CommunityNameGet))
					{
						using (var snmpClient = new BrNetworkSnmpClient())
						{
							if (snmpClient.Connect(connectAddress))
							{
								var brOid = new BrOID(snmpClient);

								// 文字セットを取得する
								BrCharacterSet cs = brOid.GetDeviceCharacterSet(TimeOutTime, TryCount, CommunityNameGet);

								var ocNegChgVer = new OID_DeviceNegotiationPasswordChangeVer();
								brOid.EvaluateOIDs(new List<MIBQueryObject> { ocNegChgVer }, TimeOutTime, TryCount, CommunityNameGet);
								if (!ocNegChgVer.IsEvaluated())
								{
									// 通信失敗
									throw new Exception();
								}
								int? cvNum = ocNegChgVer.GetValue();
								int cv = cvNum.HasValue ? cvNum.GetValueOrDefault() : 0;

								SettingDebugger.Instance[devProf].WriteLine(SettingLogger.LogLevel.Debug,
									string.Format("[DeviceSearcher] CV : {0}", cv)).Wait();

								// A change version above 0 sends the new password padded into the
								// A2_1 block layout, encrypted with the old password hash.
								if (cv > 0)
								{
									var ocNegGetChallenge = new OID_DeviceNegoticationGetChallenge();
									brOid.EvaluateOIDs(new List<MIBQueryObject> { ocNegGetChallenge }, TimeOutTime, TryCount, CommunityNameGet);
									if (!ocNegGetChallenge.IsEvaluated())
									{
										// 通信失敗
										throw new Exception();
									}

									var negot = ocNegGetChallenge.GetValue();
									// Sha1 hashes the UTF-8 bytes of the old password, not bytes
									// in the device character set as ValidatePassword uses.
									var h_a1 = Sha1(oldPassword);
									var ocNegChgPass = new OID_DeviceNegotiationChangePassword(
										EncryptData(MakeA2_1(negot, h_a1, target), h_a1));
									new BrOIDSetter(snmpClient).UpdateOIDs(
										new List<BrOIDSetter.MIBSetObject> { ocNegChgPass }, TimeOutTime, TryCount, CommunityNameSet);

									if (!ocNegChgPass.IsEvaluated())
									{
										// 通信失敗
										throw new Exception();
									}

									return ocNegChgPass.State == BrOIDSetter.FunctionState.Success;
								}
								
								var ocNegotiationEncryptVer = new OID_DeviceNegotiationEncryptVer();
								brOid.EvaluateOIDs(new List<MIBQueryObject> { ocNegotiationEncryptVer }, TimeOutTime, TryCount, CommunityNameGet);
								if (!ocNegotiationEncryptVer.IsEvaluated())
								{
									// 通信失敗
									throw new Exception();
								}
								int? enNum = ocNegotiationEncryptVer.GetValue();
								int ev = enNum.HasValue ? enNum.GetValueOrDefault() : 0;
								SettingDebugger.Instance[devProf].WriteLine(SettingLogger.LogLevel.Debug,
									string.Format("[DeviceSearcher] EV : {0}", ev)).Wait();

								// With change version 0 but encryption version above 0, only
								// hashes are sent: the A2_2 block carries the old and new password
								// hashes, encrypted with the old hash.
								if (ev > 0)
								{
									var ocNegGetChallenge = new OID_DeviceNegoticationGetChallenge();
									brOid.EvaluateOIDs(new List<MIBQueryObject> { ocNegGetChallenge }, TimeOutTime, TryCount, CommunityNameGet);
									if (!ocNegGetChallenge.IsEvaluated())
									{
										// 通信失敗
										throw new Exception();
									}

									var negot = ocNegGetChallenge.GetValue();
									var oldPasswordSha1 = Sha1(oldPassword);
									var newPasswordSha1 = Sha1(target);
									// The new password hash goes into MakeA2_2's h_n parameter.
									var ocNegChgPass = new OID_DeviceNegotiationChangePassword(
										EncryptData(MakeA2_2(negot, oldPasswordSha1, newPasswordSha1), oldPasswordSha1));
									new BrOIDSetter(snmpClient).UpdateOIDs(
										new List<BrOIDSetter.MIBSetObject> { ocNegChgPass }, TimeOutTime, TryCount, CommunityNameSet);
									if (!ocNegChgPass.IsEvaluated())
									{
										// 通信失敗
										throw new Exception();
									}

									SettingDebugger.Instance[devProf].WriteLine(SettingLogger.LogLevel.Debug,
										string.Format("[DeviceSearcher] State : {0}", ocNegChgPass.State)).Wait();

									return ocNegChgPass.State == BrOIDSetter.FunctionState.Success;
								}
								
								// パスワードをデバイスの文字セット情報から引いたcodeに変換してパスワード設定
								byte[] devicePass = null;
								if (BrCharacterSet.ASCII == cs)
								{
									devicePass = Encoding.ASCII.GetBytes(target);
								}
								else
								{
									devicePass = BrCharacterSetUtil.Convert(target, cs);
								}
								{
									// The OID_Password setter writes the new password directly,
									// without proof of the old one.
									var ocNegConfirmPassword = new BrOIDSetter.OID_Password(devicePass);
									new BrOIDSetter(snmpClient).UpdateOIDs(
										new List<BrOIDSetter.MIBSetObject> { ocNegConfirmPassword }, TimeOutTime, TryCount, CommunityNameSet);

									if (!ocNegConfirmPassword.IsEvaluated())
									{
										// 通信失敗
										throw new Exception();
									}

									SettingDebugger.Instance[devProf].WriteLine(SettingLogger.LogLevel.Debug,
										string.Format("[DeviceSearcher] State : {0}", ocNegConfirmPassword.State)).Wait();

									return ocNegConfirmPassword.State == BrOIDSetter.FunctionState.Success;
								}
							}
							else
							{
								SettingDebugger.Instance[devProf].WriteLine(SettingLogger.LogLevel.Trace,
										string.Format("[DeviceSearcher] Connection to {0} has failed.", connectAddress)).Wait();
							}
						}
					}
					else
					{
						SettingDebugger.Instance[devProf].WriteLine(SettingLogger.LogLevel.Trace,
								string.Format("[DeviceSearcher] Validate of {0} has failed.", devProf.ToString())).Wait();
					}
				}
				else
				{
					// SNMP非対応機はパスワード認証なしと判定
					return true;
				}
			}
			catch (Exception ex)
			{
				SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Error,
					string.Format("[DeviceSearcher] ChangePassword has failed. {0}", ex.Message)).Wait();
			}
			finally
			{
				SettingDebugger.Instance[devProf].WriteLine(SettingLogger.LogLevel.Trace,
					"[DeviceSearcher] ChangePassword is completed.").Wait();
			}

			return null;
		}

		/// <summary>
		/// 指定したssubjectに対してencodeKeyを使って暗号化する
		/// </summary>
		/// <param name="srcData">暗号化するデータ</param>
		/// <param name="encryptKey">暗号化キー</param>
		internal static byte[] EncryptData(byte[] srcData, byte[] encryptKey)
		{
			try
			{
				if (srcData == null || encryptKey == null)
				{
					throw new ArgumentNullException();
				}

				var aesKey = new byte[16];
				// Only the first 16 bytes are used, so a 20-byte SHA-1 hash gives a 128-bit key.
				Array.Copy(encryptKey, aesKey, 16);

				var aes = new AesManaged();
				aes.BlockSize = 128;
				aes.KeySize = 128;
				aes.Mode = CipherMode.ECB;
				aes.Padding = PaddingMode.None;
				aes.Key = aesKey;

				using (var input = new MemoryStream(srcData))
				{
					using (var output = new MemoryStream(srcData))
					{
						using (var encrypt = aes.CreateEncryptor())
						{
							using (var cs = new CryptoStream(output, encrypt, CryptoStreamMode.Write))
							{
								var buffer = new byte[1024];
								int size = 0;
								// The input is fed in chunks of up to 1024 bytes; without padding,
								// each 16-byte block maps to 16 bytes of output.
								while ((size = input.Read(buffer, 0, buffer.Length)) > 0)
								{
									cs.Write(buffer, 0, size);
									cs.Flush();
								}

								return output.ToArray();
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}

			return null;
		}

		/// <summary>
		/// SHA-1ハッシュ値を取得する
		/// </summary>
		/// <param name="data">ハッシュ化する文字列</param>
		private static byte[] Sha1(string data)
		{
			// Returns the 20-byte SHA-1 digest of the string's UTF-8 bytes; a null string makes
			// GetBytes throw.
			var utf8byte = Encoding.UTF8.GetBytes(data);
			var sha1 = new SHA1CryptoServiceProvider();
			return sha1.ComputeHash(utf8byte);
		}

		/// <summary>
		/// pをサイズ32になるようにパディングして返却する
		/// </summary>
		private static byte[] MakeP(byte[] p)
		{
			// Copies all of p and then appends random bytes up to a total of 32; for example 5
			// bytes get 27 random bytes appended, while input longer than 32 is kept whole and is
			// not padded.
			int pasLen = p.Length <= 32 ? p.Length : 32;
			int padLen = 32 - pasLen;

			using (var o = new MemoryStream())
			{
				o.Write(p, 0, p.Length);

				using (var rng = new RNGCryptoServiceProvider())
				{
					var b = new byte[1];
					while (padLen > 0)
					{
						rng.GetBytes(b);
						o.WriteByte(b[0]);
						padLen--;
					}
				}

				return o.ToArray();
			}
		}

		/// <summary>
		/// A2_1を作成する
		/// </summary>
		private static byte[] MakeA2_1(byte[] challenge, byte[] h_a1, string npStr)
		{
			// Lays out 64 bytes, four AES blocks: challenge 0-7, pad 0-7, challenge 8-15, pad
			// 8-15, challenge 16-19, h_a1 16-19, pad 16-23, challenge 16-19 again, the length
			// bytes and pad 24-31. The challenge and h_a1 need at least 20 bytes, and MakeP gives
			// the pad at least 32.
			var p = Encoding.UTF8.GetBytes(npStr);
			// The length is the UTF-8 byte count cast to a byte and repeated four times; for
			// example "abc" gives 03 03 03 03, and counts above 255 wrap.
			byte n = (byte)(p.Length);
			var pad = MakeP(p);
			var v = new byte[] { n, n, n, n };

			using (var o = new MemoryStream())
			{
				o.Write(challenge, 0, 8);
				o.Write(pad, 0, 8);

				o.Write(challenge, 8, 8);
				o.Write(pad, 8, 8);

				o.Write(challenge, 16, 4);
				o.Write(h_a1, 16, 4);
				o.Write(pad, 16, 8);

				o.Write(challenge, 16, 4);
				o.Write(v, 0, 4);
				o.Write(pad, 24, 8);

				return o.ToArray();
			}
		}
		/// <summary>
		/// A2_2を作成する
		/// </summary>
		/// <param name="c1">Negotication</param>
		/// <param name="h_a1">パスワードのHash</param>
		/// <param name="h_n">Hash(生成)</param>
		private static byte[] MakeA2_2(byte[] c1, byte[] h_a1, byte[] h_n)
		{
			// Lays out 48 bytes, three AES blocks: c1 0-7, h_n 0-7, c1 8-15, h_n 8-15, c1 16-19,
			// h_a1 16-19, h_n 16-19 and h_a1 16-19 again. Each input must be at least 20 bytes,
			// which SHA-1 hashes and the device challenge satisfy.
			using (var o = new MemoryStream())
			{
				o.Write(c1, 0, 8);
				o.Write(h_n, 0, 8);

				o.Write(c1, 8, 8);
				o.Write(h_n, 8, 8);

				o.Write(c1, 16, 4);
				o.Write(h_a1, 16, 4);
				o.Write(h_n, 16, 4);
				o.Write(h_a1, 16, 4);

				return o.ToArray();
			}
		}
		#endregion
	}
}

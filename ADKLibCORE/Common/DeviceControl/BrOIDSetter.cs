/*
 * Writes values to a device over SNMP. Each MIBSetObject carries a target MIB, the ASN.1 value to
 * write and the result of its last attempt. UpdateOIDs builds one SetRequest per attempt for each
 * object and sends it through the shared SNMP client, retrying an object until a response arrives
 * or its try count runs out. The nested OID_ classes each fix an OID, a scalar or table-entry kind
 * and an OidType, so callers only supply the value. After UpdateOIDs returns, the caller reads
 * State on each object to learn the outcome.
 */
using System;
using System.Collections.Generic;

using Norvirex.Common.Device;

namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// ネットワーク設定を行うクラス
	/// </summary>
	public class BrOIDSetter
	{
		/// <summary>
		/// This is incremented for every request sent, retries included, so requests from one
		/// setter get ids 0, 1, 2, … in order.
		/// </summary>
		private int RequestID;
		private BrSnmpClient _client;
		private static readonly string _community = "internal";
		private static readonly int _version = 0;
		/// <summary>
		/// Outcome of one set, derived from the stored SNMP result by MIBSetObject.State.
		/// </summary>
		public enum FunctionState
		{
			Success,
			ErrorSet,
			ErrorTargetNotFound,
			ErrorConnection
		}
		public enum MIBSetType
		{
			Scalar,
			TableEntry
		}

		public enum PredefinedOidType
		{
			OID_DeviceNegoticationGetChallenge,
			OID_DeviceNegotiationEncryptVer,
			OID_DeviceNegotiationPasswordChangeVer,
			OID_PasswordVerify,
			OID_Password,
			OID_DeviceNegotiationConfirmPassword,
			OID_DeviceNegotiationChangePassword,
			OID_PowerOnNetworkSetting,
			OID_AutoPowerOffTimeWhenAC,
			OID_AutoPowerOffTimeWhenLiIon,
			OID_WlanName,
			OID_WlanNodeName,
			OID_WlanTCPIPUpdate,
			OID_Location,
			OID_Contact
		}

		/// <summary>
		/// One value to write plus the result of the last attempt; it is reused across retries, so
		/// its result reflects only the most recent attempt.
		/// </summary>
		public class MIBSetObject
		{
			internal MIBSetObject(MIBSetType mibType, string oid)
			{
				MibType = mibType;
				// A scalar target gets the ".0" instance suffix, so "1.3.6.1.2.1.1.6" becomes
				// "1.3.6.1.2.1.1.6.0"; a table entry is expected to carry its own index and is
				// used unchanged.
				if (MibType == MIBSetType.Scalar)
				{
					this.Mib = new BrMIB(oid + ".0");
				}
				else
				{
					this.Mib = new BrMIB(oid);
				}
			}

			/// <summary>
			/// Set only by the OID_ subclasses; an object built directly as a StringMIBSetObject or
			/// IntegerMIBSetObject keeps the enum's first member,
			/// OID_DeviceNegoticationGetChallenge.
			/// </summary>
			public PredefinedOidType OidType { get; protected set; }
			public MIBSetType MibType { get; private set; }
			public BrMIB Mib { get; private set; }
			public BrAsn1Node SetValue { get; set; }

			protected BrSnmpResult mResult;
			/// <summary>
			/// No result, or any state other than the three listed, is reported as ErrorConnection.
			/// </summary>
			public FunctionState State
			{
				get
				{
					if (mResult != null)
					{
						if (mResult.State == BrSnmpResult.SnmpState.SuccessRequest)
						{
							return FunctionState.Success;
						}
						else if (mResult.State == BrSnmpResult.SnmpState.ErrorRequestFailed)
						{
							return FunctionState.ErrorSet;
						}
						else if (mResult.State == BrSnmpResult.SnmpState.ErrorRequestNoSuchName)
						{
							return FunctionState.ErrorTargetNotFound;
						}
					}
					return FunctionState.ErrorConnection;
				}
			}

			/// <summary>
			/// UpdateOIDs calls this before each attempt, so a result left over from an earlier
			/// attempt or run cannot leak into the new one.
			/// </summary>
			internal virtual void InitializeSet()
			{
				this.InitializeSetImplementation();
			}


			internal virtual bool EndSet(BrSnmpResult result)
			{
				return this.EndSetImplementation(result);
			}

			protected virtual void InitializeSetImplementation()
			{
				mResult = null;
			}

			/// <summary>
			/// Any non-null result ends the retries, even one reporting an error state, because the
			/// device did answer. Only a null result, meaning no response, leads to another attempt
			/// and leaves mResult null.
			/// </summary>
			protected virtual bool EndSetImplementation(BrSnmpResult result)
			{
				if (result != null)
				{
					mResult = result;
					return true;
				}
				else
				{
					return false;
				}
			}

			/// <summary>
			/// Unlike EndSet, this accepts only the three answered states; a non-null result with
			/// any other state counts as not evaluated.
			/// </summary>
			public bool IsEvaluated()
			{
				if (mResult != null)
				{
					if (mResult.State == BrSnmpResult.SnmpState.SuccessRequest
						|| mResult.State == BrSnmpResult.SnmpState.ErrorRequestNoSuchName
						|| mResult.State == BrSnmpResult.SnmpState.ErrorRequestFailed)
					{
						return true;
					}
				}
				return false;
			}
		}
		public class StringMIBSetObject : MIBSetObject
		{
			/// <summary>
			/// The string overload encodes the text with the given character set; the byte[]
			/// overload sends the bytes as given.
			/// </summary>
			public StringMIBSetObject(MIBSetType mibType, string oid, string value, BrCharacterSet charSet)
				: base(mibType, oid)
			{
				SetValue = new BrAsn1OctetString(value, charSet);
			}
			public StringMIBSetObject(MIBSetType mibType, string oid, byte[] value)
				: base(mibType, oid)
			{
				SetValue = new BrAsn1OctetString(value);
			}
		}

		public class IntegerMIBSetObject : MIBSetObject
		{
			public const int INVALID_INT = int.MaxValue;
			public IntegerMIBSetObject(MIBSetType mibType, string oid, int value)
				:base(mibType, oid)
			{
				SetValue = new BrAsn1Integer(value);
			}
		}

		/// <summary>
		/// Constructor
		/// BrSnmpClientは再利用できるので、BrOIDSetter内に持っておらず、参照を持っている。
		/// </summary>
		/// <param name="client"></param>
		public BrOIDSetter(BrSnmpClient client)
		{
			// The check runs before the field is stored, so a setter never holds a null client.
			if (client == null)
			{
				throw new ArgumentNullException();
			}
			_client = client;
		}

		/// <summary>
		/// OID設定を行う
		/// 成功するまで、指定回数リトライを行う
		/// </summary>
		/// <param name="oids">設定するオブジェクトのリスト</param>
		/// <param name="timeout">リクエスト1回あたりのタイムアウト時間</param>
		/// <param name="tryCount">リクエストのリトライ回数</param>
		public virtual void UpdateOIDs(List<MIBSetObject> oids, int timeout, int tryCount, string com = "internal")
		{
			// Objects are handled one after another in list order, and a failure on one does not
			// stop the others. With tryCount of 0 or less, no request is sent and each object
			// keeps whatever result it had before.
			foreach (var clientOid in oids)
			{
				int sendCount = 0;
				while (sendCount < tryCount)
				{
					clientOid.InitializeSet();
					// The community string comes from the com argument, which defaults to
					// "internal".
					BrSnmpRequest request = new BrSnmpRequest(
						BrAsn1ProtocolDataUnit.Function.SetRequest,
						RequestID++, _version, com);

					request.AddVarbind(clientOid.Mib, clientOid.SetValue);
					// The client is asked for a single try because retries are counted here. With
					// tryCount 3, an object that never gets a response is sent three requests with
					// consecutive RequestIDs.
					BrSnmpResult result = _client.RequestSet(request, timeout, 1);

					if (clientOid.EndSet(result))
					{
						break;
					}
					else
					{
						sendCount++;
					}
				}
			}
		}
		/// <summary>
		/// Each OID_ class below pins the OID and MIB kind passed to the base constructor and
		/// records its OidType; the string and byte[] constructors differ only in how the value is
		/// encoded.
		/// </summary>
		public class OID_PasswordVerify : StringMIBSetObject
		{
			public OID_PasswordVerify(string password, BrCharacterSet charSet)
				:base(MIBSetType.Scalar, "1.3.6.1.4.1.1240.2.3.4.1.6", password, charSet)
			{
				this.OidType = PredefinedOidType.OID_PasswordVerify;
			}
			public OID_PasswordVerify(byte[] password)
				:base(MIBSetType.Scalar, "1.3.6.1.4.1.1240.2.3.4.1.6", password)
			{
				this.OidType = PredefinedOidType.OID_PasswordVerify;
			}
		}
		public class OID_Password : StringMIBSetObject
		{
			public OID_Password(string password, BrCharacterSet charSet)
				:base(MIBSetType.Scalar, "1.3.6.1.4.1.1240.2.3.4.1.7", password, charSet)
			{
				this.OidType = PredefinedOidType.OID_Password;
			}
			public OID_Password(byte[] password)
				:base(MIBSetType.Scalar, "1.3.6.1.4.1.1240.2.3.4.1.7", password)
			{
				this.OidType = PredefinedOidType.OID_Password;
			}
		}
		public class OID_DeviceNegotiationConfirmPassword : StringMIBSetObject
		{
			public OID_DeviceNegotiationConfirmPassword(string password, BrCharacterSet charSet)
				:base(MIBSetType.Scalar, "1.3.6.1.4.1.2435.2.4.3.2435.5.100.10.2", password, charSet)
			{
				this.OidType = PredefinedOidType.OID_DeviceNegotiationConfirmPassword;
			}
			public OID_DeviceNegotiationConfirmPassword(byte[] password)
				:base(MIBSetType.Scalar, "1.3.6.1.4.1.2435.2.4.3.2435.5.100.10.2", password)
			{
				this.OidType = PredefinedOidType.OID_DeviceNegotiationConfirmPassword;
			}
		}
		public class OID_DeviceNegotiationChangePassword : StringMIBSetObject
		{
			public OID_DeviceNegotiationChangePassword(string password, BrCharacterSet charSet)
				: base(MIBSetType.Scalar, "1.3.6.1.4.1.2435.2.4.3.2435.5.100.10.3", password, charSet)
			{
				this.OidType = PredefinedOidType.OID_DeviceNegotiationChangePassword;
			}
			public OID_DeviceNegotiationChangePassword(byte[] password)
				:base(MIBSetType.Scalar, "1.3.6.1.4.1.2435.2.4.3.2435.5.100.10.3", password)
			{
				this.OidType = PredefinedOidType.OID_DeviceNegotiationChangePassword;
			}
		}
		public class OID_PowerOnNetworkSetting : IntegerMIBSetObject
		{
			public OID_PowerOnNetworkSetting(int mode)
				: base(MIBSetType.Scalar, "1.3.6.1.4.1.2435.3.3.9.1.1.3", mode)
			{
				this.OidType = PredefinedOidType.OID_PowerOnNetworkSetting;
			}
		}
		public class OID_AutoPowerOffTimeWhenAC : IntegerMIBSetObject
		{
			public OID_AutoPowerOffTimeWhenAC(int time)
				: base(MIBSetType.Scalar, "1.3.6.1.4.1.2435.3.3.9.1.1.3", time)
			{
				this.OidType = PredefinedOidType.OID_AutoPowerOffTimeWhenAC;
			}
		}
		public class OID_AutoPowerOffTimeWhenLiIon : IntegerMIBSetObject
		{
			public OID_AutoPowerOffTimeWhenLiIon(int time)
				: base(MIBSetType.Scalar, "1.3.6.1.4.1.2435.3.3.9.1.1.5", time)
			{
				this.OidType = PredefinedOidType.OID_AutoPowerOffTimeWhenLiIon;
			}
		}
		public class OID_WlanName : StringMIBSetObject
		{
			public OID_WlanName(string wlanName, BrCharacterSet charSet)
				:base(MIBSetType.Scalar, "1.3.6.1.4.1.2435.2.4.3.100.11.1.3", wlanName, charSet)
			{
				this.OidType = PredefinedOidType.OID_WlanName;
			}
			public OID_WlanName(byte[] wlanName)
				:base(MIBSetType.Scalar, "1.3.6.1.4.1.2435.2.4.3.100.11.1.3", wlanName)
			{
				this.OidType = PredefinedOidType.OID_WlanName;
			}
		}
		/// <summary>
		/// A table entry, so the OID is used exactly as written and no ".0" is added.
		/// </summary>
		public class OID_WlanNodeName : StringMIBSetObject
		{
			public OID_WlanNodeName(string nodeName, BrCharacterSet charSet)
				:base(MIBSetType.TableEntry, "1.3.6.1.4.1.2435.2.4.4.1240.1.5.1.4.2", nodeName, charSet)
			{
				this.OidType = PredefinedOidType.OID_WlanNodeName;
			}
			public OID_WlanNodeName(byte[] nodeName)
				:base(MIBSetType.TableEntry, "1.3.6.1.4.1.2435.2.4.4.1240.1.5.1.4.2", nodeName)
			{
				this.OidType = PredefinedOidType.OID_WlanNodeName;
			}
		}
		public class OID_WlanTCPIPUpdate : StringMIBSetObject
		{
			public OID_WlanTCPIPUpdate(string value, BrCharacterSet charSet)
				:base(MIBSetType.TableEntry, "1.3.6.1.4.1.2435.2.4.4.1240.5.2.1.1.5.2", value, charSet)
			{
				this.OidType = PredefinedOidType.OID_WlanTCPIPUpdate;
			}
			public OID_WlanTCPIPUpdate(byte[] value)
				:base(MIBSetType.TableEntry, "1.3.6.1.4.1.2435.2.4.4.1240.5.2.1.1.5.2", value)
			{
				this.OidType = PredefinedOidType.OID_WlanTCPIPUpdate;
			}
		}
		public class OID_Location : StringMIBSetObject
		{
			public OID_Location(string location, BrCharacterSet charSet)
				:base(MIBSetType.Scalar, "1.3.6.1.2.1.1.6", location, charSet)
			{
				this.OidType = PredefinedOidType.OID_Location;
			}
			public OID_Location(byte[] location)
				:base(MIBSetType.Scalar, "1.3.6.1.2.1.1.6", location)
			{
				this.OidType = PredefinedOidType.OID_Location;
			}
		}
		public class OID_Contact : StringMIBSetObject
		{
			public OID_Contact(string contact, BrCharacterSet charSet)
				:base(MIBSetType.Scalar, "1.3.6.1.2.1.1.4", contact, charSet)
			{
				this.OidType = PredefinedOidType.OID_Contact;
			}
			public OID_Contact(byte[] contact)
				:base(MIBSetType.Scalar, "1.3.6.1.2.1.1.4", contact)
			{
				this.OidType = PredefinedOidType.OID_Contact;
			}
		}
	}
}

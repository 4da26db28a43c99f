using System;
using System.Collections.Generic;
using System.Linq;
using Norvirex.Common.Device;
#if IOS
using Norvirex.Common.Device;
#endif

namespace Norvirex.Common.DeviceControl
{
    //*******************************************************************

    public class BrOID
    {
        public enum MIBQueryType
        {
            Scalar,//<-1.3.6.1.2.1.25.3.2.1.5.1
            TableEntry,//<-1.3.6.1.2.1.25.3.2.1.5.1.1, 1.3.6.1.2.1.25.3.2.1.5.1.2 ...          
            Table//<-1.3.6.1.2.1.25.3.2.1.5.1.1, 1.3.6.1.2.1.25.3.2.1.5.1.2 ...
                 //*クエリを複数送ってデータを取得します。ただし、通信を始める前にはデータが無い場合があります。
        }
        public enum PredefinedOidType
        {
            OID_SerialNumber,
            OID_VendorID,
            OID_StatusDisplay,
            OID_InterfaceMacAddress,
            OID_ModelName,
            OID_NodeName,
            OID_LanMac,
            OID_WlanMac,
            OID_WidiMac,
            OID_Location,
            OID_Contact,
            OID_IPAddress,

            OID_PrintEngineType,
            OID_PrintColor,
            OID_PrintDuplex,
            OID_PrintPScriptSupport,
            OID_PrintHBPSupport,
            OID_PrintBrCommonPDLSupport,
            OID_PrintBrCommonPDLAutoRotate,
            OID_PrintPapersSupport,
            OID_PrintPaperFeedingTraysSupport,

            OID_ScanSupport,
            OID_ScanMultiFeed,
            OID_ScanDuplex,
            OID_ScanSkewAdjust,
            OID_ScanProtocol,
            OID_ScanAutoCrop,
            OID_ScanCarrierSheet,
            OID_ScanMainResMax,
            OID_ScanColor,
            OID_ScanColorType,
            OID_ScanDetectJam,
            OID_ScanADFFrontWidthMax,
            OID_ScanADFFrontWidthMin,
            OID_ScanADFFrontHeightMax,
            OID_ScanADFFrontHeightMin,
            OID_ScanADFBackWidthMax,
            OID_ScanADFBackWidthMin,
            OID_ScanADFBackHeightMax,
            OID_ScanADFBackHeightMin,
            OID_ScanAutoDocumentSizeFormedSupport,
            OID_ScanAutoDocumentSizeUnformedSupport,
            OID_ScanCornerScanSupport,
            OID_ScanCornerScanExcessSizeTop,
            OID_ScanCornerScanExcessSizeBottom,
            OID_ScanCornerScanExcessSizeLeft,
            OID_ScanCornerScanExcessSizeRight,
            OID_ScanFlatbedWidthMax,
            OID_ScanFlatbedHeightMax,
            OID_ScanLongDocumentSupport,
            OID_ScanLongDocumentMax,
            OID_PhoenixSupport,
            OID_PhoenixEnabled,
            OID_PhoenixVersion,

            OID_FaxSupport,
            OID_FaxCurrentReceiveMode,
            OID_FaxMaxMemoryCount,
            OID_FaxReceiveModeSupport,
            OID_FaxReceiveModePrint,
            OID_FaxReceiveModeStorage,
            OID_FaxReceiveModeStoragePrint,
            OID_FaxReceiveModeCache,
            OID_FaxReceiveModeCachePrint,
            OID_DeviceStatusCode,
            OID_DeviceStatusType,
            OID_DeviceStatusDisplayText,

            OID_ScanCopyScanSupport,
            OID_PrintCopyPrintSupport,

            OID_VendorName,

            OID_Custom,

            OID_LocalizationCharacterSet,

            OID_FaxStationIDType,
            OID_FaxStationID,
            OID_FaxDialPrefixMode,
            OID_FaxDialPrefixNumber,

            OID_FaxMemoryReceiveCount,
            OID_FaxMemoryReceiveNearFullCount,
            OID_FaxMemoryReceiveMemoryFull,
            OID_FaxNewMemoryReceiveCount,

            OID_PrintIPrintInfo,

            OID_DeviceNegoticationGetChallenge,

            OID_DeviceNegotiationEncryptVer,

            OID_DeviceNegotiationPasswordChangeVer,

            OID_PasswordVerify,

            OID_Password,

            OID_DeviceNegotiationConfirmPassword,

            OID_GeneralCurrentLocalization,

            OID_RTCSupport,

            OID_JsonSchema,

            OID_FirmwareDescription,

            OID_FirmVersion,

            OID_RomVersion,

            OID_StatusRequest,

            OID_PrinterStatus,

            OID_PrinterDetectedErrorState,

            OID_InputStatus,

            OID_InfoCounter,

            OID_AutoPowerOffWhenAC,

            OID_AutoPowerOffWhenLiIon,

            OID_TCPIPTimeout,

            OID_PjlChallengeKey,

            OID_FirmSub1Version




        }

        private int RequestID;
        private BrSnmpClient _client = null;
        private Dictionary<PredefinedOidType, BrSnmpResult> _results = null;

        //*******************************************************************
        public BrOID(BrSnmpClient client)
        {
            if (client == null)
            {
                throw new ArgumentNullException();
            }

            _client = client;

            _results = new Dictionary<PredefinedOidType, BrSnmpResult>();
        }
        //*******************************************************************
        public virtual void EvaluateOIDs(List<MIBQueryObject> oids, int timeout, int tryCount, string com = "public")
        {
            bool hasStringQuery = false;
            int printColorIndex = -1;
            bool needEngineType = true;

            for (int i = 0; i < oids.Count; ++i)
            {
                if (oids[i].OidType == PredefinedOidType.OID_PrintColor)
                {
                    printColorIndex = i;
                }
                else if (oids[i].OidType == PredefinedOidType.OID_PrintEngineType)
                {
                    needEngineType = false;
                }

                if (!hasStringQuery)
                {
                    if (oids[i] is StringMIBQueryObject || oids[i] is StringArraysMIBQueryObject)
                    {
                        hasStringQuery = true;
                    }
                }
            }

            if (printColorIndex >= 0 && needEngineType)
            {
                oids.Insert(printColorIndex, new OID_PrintEngineType());
            }

            BrCharacterSet charSet = BrCharacterSet.UTF8;
            if (hasStringQuery)
            {
                charSet = GetDeviceCharacterSet(timeout, tryCount, com);
            }

            foreach (MIBQueryObject oid in oids)
            {
                oid.InitializeQuery();

                foreach (MIBQueryObject entry in oid.Entries)
                {
                    if (oid.CanQuery(this))
                    {
                        BrSnmpRequest request = new BrSnmpRequest(BrAsn1ProtocolDataUnit.Function.GetRequest, RequestID++, 0, com);
                        request.AddVarbind(entry.Mib);
                        BrSnmpResult result = _client.RequestGet(request, timeout, tryCount);
                        result.CharSet = charSet;
                        _results[oid.OidType] = result;

                        if (oid.EndQuery(result))
                        {
                            break;
                        }
                    }
                }
            }
        }
        //*******************************************************************
        public BrCharacterSet GetDeviceCharacterSet(int timeout, int tryCount, string com = "public")
        {
            OID_GeneralCurrentLocalization localization = new OID_GeneralCurrentLocalization();
            BrSnmpRequest request = new BrSnmpRequest(BrAsn1ProtocolDataUnit.Function.GetRequest, RequestID++, 0, com);
            request.AddVarbind(localization.Mib);
            BrSnmpResult result = _client.RequestGet(request, timeout, tryCount);

            if (localization.EndQuery(result) && localization.IsEvaluated())
            {
                int? localizationIndex = localization.GetValue();
                if (localizationIndex.HasValue)
                {
                    OID_LocalizationCharacterSet characterSet = new OID_LocalizationCharacterSet(localizationIndex.Value);
                    BrSnmpRequest charSetRequest = new BrSnmpRequest(BrAsn1ProtocolDataUnit.Function.GetRequest, RequestID++, 0, com);
                    charSetRequest.AddVarbind(characterSet.Mib);
                    BrSnmpResult charSetResult = _client.RequestGet(charSetRequest, timeout, tryCount);

                    if (characterSet.EndQuery(charSetResult) && characterSet.IsEvaluated())
                    {
                        return characterSet.GetCharSet();
                    }
                }
            }

            return BrCharacterSet.UTF8;
        }
        //*******************************************************************

        //*******************************************************************
        public class MIBQueryObject
        {
            protected BrSnmpResult mResult = null;

            private MIBQueryObject _parent = null;

            public List<MIBQueryObject> Entries { get; private set; }
            public PredefinedOidType OidType { get; protected set; }

            public BrMIB Mib { get; protected set; }
            public MIBQueryType MibType { get; private set; }
            //*******************************************************************
            public MIBQueryObject(MIBQueryType mibType, string oid)
            {
                MibType = mibType;

                if (MibType == MIBQueryType.Table)
                {
                    Entries = new List<MIBQueryObject>();
                    Mib = new BrMIB(oid);
                }
                else
                {
                    Entries = new List<MIBQueryObject> { this };

                    if (MibType == MIBQueryType.Scalar)
                    {
                        Mib = new BrMIB(oid + ".0");
                    }
                    else
                    {
                        Mib = new BrMIB(oid);
                    }
                }
            }
            //*******************************************************************
            public MIBQueryObject(string oid, int tableCount)
                : this(MIBQueryType.Table, oid)
            {
                for (int i = 1; i < tableCount + 1; ++i)
                {
                    string entryOid = oid + "." + i.ToString();
                    MIBQueryObject entry = new MIBQueryObject(entryOid, this);
                    Entries.Add(entry);
                }
            }
            //*******************************************************************
            public MIBQueryObject(string oid, MIBQueryObject parent)
            {
                _parent = parent;

                MibType = MIBQueryType.TableEntry;

                OidType = _parent.OidType;
                Mib = new BrMIB(oid);
            }
            //*******************************************************************
            internal void InitializeQuery()
            {
                InitializeQueryImplementation();
            }
            //*******************************************************************
            internal bool CanQuery(BrOID container)
            {
                return CanQueryImplementation(container);
            }
            //*******************************************************************
            internal bool EndQuery(BrSnmpResult result)
            {
                return EndQueryImplementation(result);
            }
            //*******************************************************************
            protected virtual void InitializeQueryImplementation()
            {
                mResult = null;
            }
            //*******************************************************************
            protected virtual bool CanQueryImplementation(BrOID container)
            {
                return true;
            }
            //*******************************************************************
            protected virtual bool EndQueryImplementation(BrSnmpResult result)
            {
                mResult = result;
                return true;
            }
            //*******************************************************************
            public bool IsEvaluated()
            {
                if (mResult != null)
                {
                    if (mResult.State == BrSnmpResult.SnmpState.SuccessRequest || mResult.State == BrSnmpResult.SnmpState.ErrorRequestNoSuchName)
                    {
                        return true;
                    }
                }

                return false;
            }
            //*******************************************************************
        }
        //*******************************************************************
        public class StringMIBQueryObject : MIBQueryObject
        {
            //*******************************************************************
            public StringMIBQueryObject(MIBQueryType mibType, string oid)
                : base(mibType, oid)
            {
            }
            //*******************************************************************
            public StringMIBQueryObject(string oid, int tableCount)
                : base(oid, tableCount)
            {
            }
            //*******************************************************************
            public virtual string GetValue()
            {
                if (IsEvaluated())
                {
                    if (mResult.State == BrSnmpResult.SnmpState.SuccessRequest)
                    {
                        BrAsn1OctetString asn1 = mResult.Results[0].Value as BrAsn1OctetString;
                        if (asn1 != null)
                        {
                            return asn1.GetStringValue(mResult.CharSet);
                        }
                    }
                }

                return null;
            }
            //*******************************************************************
        }
        //*******************************************************************
        public class BooleanMIBQueryObject : MIBQueryObject
        {
            //*******************************************************************
            internal BooleanMIBQueryObject(MIBQueryType mibType, string oid) : base(mibType, oid)
            {
            }
            //*******************************************************************
            internal BooleanMIBQueryObject(string oid, int tableCount) : base(oid, tableCount)
            {
            }
            //*******************************************************************
            public virtual bool? GetValue()
            {
                if (IsEvaluated() && mResult.State == BrSnmpResult.SnmpState.SuccessRequest)
                {
                    BrAsn1Integer integer = mResult.Results[0].Value as BrAsn1Integer;
                    if (integer != null)
                    {
                        return integer.GetValue() == 1;
                    }
                }

                return null;
            }
        }
        //*******************************************************************
        public class IntegerMIBQueryObject : MIBQueryObject
        {
            public const int INVALID_INT = int.MaxValue;
            //*******************************************************************
            internal IntegerMIBQueryObject(MIBQueryType mibType, string oid) : base(mibType, oid)
            {
            }
            //*******************************************************************
            internal IntegerMIBQueryObject(string oid, int tableCount) : base(oid, tableCount)
            {
            }
            //*******************************************************************
            public virtual int? GetValue()
            {
                if (IsEvaluated() && mResult.State == BrSnmpResult.SnmpState.SuccessRequest)
                {
                    BrAsn1Integer integer = mResult.Results[0].Value as BrAsn1Integer;
                    if (integer != null)
                    {
                        return integer.GetValue();
                    }
                }

                return null;
            }
        }
        //*******************************************************************
        public abstract class ArraysMIBQueryObject<T> : MIBQueryObject
        {
            private readonly int tableCount;

            //*******************************************************************
            internal ArraysMIBQueryObject(MIBQueryType mibType, string oid, int tableCount) : base(mibType, oid)
            {
                this.tableCount = tableCount;
            }
            //*******************************************************************
            internal ArraysMIBQueryObject(string oid, int tableCount) : base(oid, tableCount)
            {
                this.tableCount = tableCount;
            }
            //*******************************************************************
            public virtual List<T> GetValue()
            {
                if (IsEvaluated())
                {
                    if (mResult.State == BrSnmpResult.SnmpState.SuccessRequest)
                    {
                        List<T> results = new List<T>();
                        foreach (KeyValuePair<BrMIB, BrAsn1Node> node in mResult.Results)
                        {
                            var nodeValue = GetValueFromNode(node.Value);
                            if (nodeValue.Item1)
                            {
                                results.Add(nodeValue.Item2);
                            }
                        }
                        return results;
                    }
                }

                return null;
            }

            //*******************************************************************
            protected override void InitializeQueryImplementation()
            {
                base.InitializeQueryImplementation();
            }
            //*******************************************************************
            protected override bool EndQueryImplementation(BrSnmpResult result)
            {
                if (mResult == null)
                {
                    mResult = new BrSnmpResult();
                    mResult.State = result.State;
                    mResult.CharSet = result.CharSet;
                }
                if (result.State != BrSnmpResult.SnmpState.ErrorRequestNoSuchName && result.State != BrSnmpResult.SnmpState.SuccessRequest)
                {
                    mResult.State = result.State;
                }
                else if (result.State == BrSnmpResult.SnmpState.SuccessRequest && mResult.State == BrSnmpResult.SnmpState.ErrorRequestNoSuchName)
                {
                    mResult.State = result.State;
                }
                if (result.Results.Count > 0)
                {
                    mResult.Results.Add(new KeyValuePair<BrMIB,BrAsn1Node>(result.Results[0].Key,result.Results[0].Value));
                }
                return false;
            }
            //*******************************************************************
            protected abstract Tuple<bool, T> GetValueFromNode(BrAsn1Node node);
        }
        //*******************************************************************
        public class StringArraysMIBQueryObject : ArraysMIBQueryObject<string>
        {
            //*******************************************************************
            internal StringArraysMIBQueryObject(MIBQueryType mibType, string oid, int tableCount) : base(mibType, oid, tableCount)
            {
            }
            //*******************************************************************
            internal StringArraysMIBQueryObject(string oid, int tableCount) : base(oid, tableCount)
            {
            }
            //*******************************************************************
            protected override Tuple<bool, string> GetValueFromNode(BrAsn1Node node)
            {
                BrAsn1OctetString asn1 = node as BrAsn1OctetString;
                if (asn1 == null || mResult == null)
                {
                    return new Tuple<bool, string>(false, null);
                }
                return new Tuple<bool, string>(true, asn1.GetStringValue(GetCharacterSet()));
            }
            //*******************************************************************
            protected virtual BrCharacterSet GetCharacterSet()
            {
                return mResult.CharSet;
            }
            //*******************************************************************
        }
        //*******************************************************************
        public class IntegerArraysMIBQueryObject : ArraysMIBQueryObject<int>
        {
            //*******************************************************************
            internal IntegerArraysMIBQueryObject(string oid,int tableCount): base(oid, tableCount)
            {
            }
            //*******************************************************************
            protected override Tuple<bool, int> GetValueFromNode(BrAsn1Node node)
            {
                BrAsn1Integer asn1 = node as BrAsn1Integer;
                if (asn1 == null || mResult == null)
                {
                    return new Tuple<bool, int>(false, 0);
                }
                return new Tuple<bool, int>(true, asn1.GetValue());
            }
            //*******************************************************************
        }
        //*******************************************************************
        public class ByteArraysMIBQueryObject : MIBQueryObject
        {
            //*******************************************************************
            internal ByteArraysMIBQueryObject(MIBQueryType mibType, string oid) : base(mibType, oid)
            {
            }
            //*******************************************************************
            internal ByteArraysMIBQueryObject(string oid, int tableCount) : base(oid, tableCount)
            {
            }
            //*******************************************************************
            public virtual byte[] GetValue()
            {
                if (IsEvaluated())
                {
                    if (mResult.State == BrSnmpResult.SnmpState.SuccessRequest)
                    {
                        BrAsn1OctetString asn1 = mResult.Results[0].Value as BrAsn1OctetString;
                        if (asn1 != null)
                        {
                            return asn1.GetValue();
                        }
                    }
                }

                return null;
            }
        }
        //*******************************************************************
        public class OID_SerialNumber : StringMIBQueryObject
        {
            //*******************************************************************
            public OID_SerialNumber()
                : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.1")
            {
                OidType = PredefinedOidType.OID_SerialNumber;
            }
        }
        //*******************************************************************
        public class OID_VendorID : ByteArraysMIBQueryObject
        {
            //*******************************************************************
            public OID_VendorID() : base(MIBQueryType.Scalar, "1.3.6.1.2.1.1.2")
            {
                OidType = PredefinedOidType.OID_VendorID;
            }

        }
        //*******************************************************************
        public class OID_StatusDisplay : StringMIBQueryObject
        {
            //*******************************************************************
            public OID_StatusDisplay() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.11.2.3.9.1.1.3")
            {
                OidType = PredefinedOidType.OID_StatusDisplay;
            }
        }
        //*******************************************************************
        public class OID_InterfaceMacAddress : ByteArraysMIBQueryObject
        {
            //*******************************************************************
            public OID_InterfaceMacAddress()
                : base(MIBQueryType.TableEntry, "1.3.6.1.2.1.2.2.1.6.1")
            {
                OidType = PredefinedOidType.OID_InterfaceMacAddress;
            }
        }
        //*******************************************************************
        public class OID_ModelName : StringMIBQueryObject
        {
            //*******************************************************************
            public OID_ModelName() : base(MIBQueryType.TableEntry, "1.3.6.1.2.1.25.3.2.1.3.1")
            {
                OidType = PredefinedOidType.OID_ModelName;
            }
        }
        //*******************************************************************
        public class OID_NodeName : StringMIBQueryObject
        {
            //*******************************************************************
            public OID_NodeName() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.1240.2.3.4.1.1")
            {
                OidType = PredefinedOidType.OID_NodeName;
            }
        }
        //*******************************************************************
        public class OID_LanMac : ByteArraysMIBQueryObject
        {
            //*******************************************************************
            public OID_LanMac() : base(MIBQueryType.TableEntry, "1.3.6.1.4.1.2435.2.4.4.1240.5.2.1.1.5.1")
            {
                OidType = PredefinedOidType.OID_LanMac;
            }
        }
        //*******************************************************************
        public class OID_WlanMac : ByteArraysMIBQueryObject
        {
            //*******************************************************************
            public OID_WlanMac() : base(MIBQueryType.TableEntry, "1.3.6.1.4.1.2435.2.4.4.1240.5.2.1.1.5.2")
            {
                OidType = PredefinedOidType.OID_WlanMac;
            }
        }
        //*******************************************************************
        public class OID_WidiMac : ByteArraysMIBQueryObject
        {
            //*******************************************************************
            public OID_WidiMac() : base(MIBQueryType.TableEntry, "1.3.6.1.4.1.2435.2.4.4.1240.5.2.1.1.5.3")
            {
                OidType = PredefinedOidType.OID_WidiMac;
            }
        }
        //*******************************************************************
        public class OID_Location : StringMIBQueryObject
        {
            //*******************************************************************
            public OID_Location() : base(MIBQueryType.Scalar, "1.3.6.1.2.1.1.6")
            {
                OidType = PredefinedOidType.OID_Location;
            }
        }
        //*******************************************************************
        public class OID_Contact : StringMIBQueryObject
        {
            //*******************************************************************
            public OID_Contact() : base(MIBQueryType.Scalar, "1.3.6.1.2.1.1.4")
            {
                OidType = PredefinedOidType.OID_Contact;
            }
        }
        //*******************************************************************
        public class OID_IPAddress : ByteArraysMIBQueryObject
        {
            //*******************************************************************
            public OID_IPAddress() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.1240.2.3.4.5.2.3")
            {
                OidType = PredefinedOidType.OID_IPAddress;
            }

        }
        //*******************************************************************
        public class OID_PrintEngineType : IntegerMIBQueryObject
        {

            public OID_PrintEngineType() : base(MIBQueryType.TableEntry, "1.3.6.1.2.1.43.10.2.1.2.1.1")
            {
                OidType = PredefinedOidType.OID_PrintEngineType;
            }
        }
        //*******************************************************************
        public class OID_PrintColor : BooleanMIBQueryObject
        {
            private const int COLOR_SUPPORT_VALUE = 0x04;

            //*******************************************************************
            public OID_PrintColor() : base(MIBQueryType.TableEntry, "1.3.6.1.2.1.43.10.2.1.6.1.1")
            {
                OidType = PredefinedOidType.OID_PrintColor;
            }
            //*******************************************************************
            protected override bool CanQueryImplementation(BrOID container)
            {
                BrSnmpResult result;
                container._results.TryGetValue(PredefinedOidType.OID_PrintEngineType, out result);
                if (result != null)
                {
                    if (result.Results.Count > 0)
                    {
                        BrAsn1Integer value = result.Results[0].Value as BrAsn1Integer;
                        if (value != null)
                        {
                            return value.GetValue() != (int)BrPrinterModelType.UNKNOWN;
                        }
                    }
                }

                return false;
            }
            //*******************************************************************
            protected override bool EndQueryImplementation(BrSnmpResult result)
            {
                base.EndQueryImplementation(result);

                if (mResult.Results.Count > 0)
                {
                    BrAsn1Integer value = mResult.Results[0].Value as BrAsn1Integer;
                    if (value != null)
                    {

                        if (value.GetValue() == COLOR_SUPPORT_VALUE)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            //*******************************************************************
            public override bool? GetValue()
            {
                if (IsEvaluated() && mResult.State == BrSnmpResult.SnmpState.SuccessRequest)
                {
                    BrAsn1Integer integer = mResult.Results[0].Value as BrAsn1Integer;
                    return integer != null && integer.GetValue() == COLOR_SUPPORT_VALUE;
                }

                return null;
            }
        }
        //*******************************************************************
        public class OID_PrintDuplex : BooleanMIBQueryObject
        {
            private const int DUPLEX_SUPPORT_VALUE1 = 3;
            private const int DUPLEX_SUPPORT_VALUE2 = 4;
            private const int ENTRY_COUNT = 5;
            //*******************************************************************
            public OID_PrintDuplex() : base("1.3.6.1.2.1.43.13.4.1.9.1", ENTRY_COUNT)
            {
                OidType = PredefinedOidType.OID_PrintDuplex;
            }
            //*******************************************************************
            protected override bool EndQueryImplementation(BrSnmpResult result)
            {
                base.EndQueryImplementation(result);

                if (result.Results.Count > 0)
                {
                    BrAsn1Integer value = result.Results[0].Value as BrAsn1Integer;
                    if (value != null)
                    {
                        if (value.GetValue() == DUPLEX_SUPPORT_VALUE1 || value.GetValue() == DUPLEX_SUPPORT_VALUE2)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            //*******************************************************************
            public override bool? GetValue()
            {
                if (IsEvaluated() && mResult.State == BrSnmpResult.SnmpState.SuccessRequest)
                {
                    BrAsn1Integer integer = mResult.Results[0].Value as BrAsn1Integer;
                    return integer != null && (integer.GetValue() == DUPLEX_SUPPORT_VALUE1 || integer.GetValue() == DUPLEX_SUPPORT_VALUE2);
                }

                return null;
            }
        }
        //*******************************************************************
        public class OID_PrintPSSupport : BooleanMIBQueryObject
        {
            private const int POSTSCRIPT_SUPPORT_VALUE = 6;
            private const int ENTRY_COUNT = 45;
            //*******************************************************************
            public OID_PrintPSSupport() : base("1.3.6.1.2.1.43.15.1.1.2.1", ENTRY_COUNT)
            {
                OidType = PredefinedOidType.OID_PrintPScriptSupport;
            }
            //*******************************************************************
            protected override bool EndQueryImplementation(BrSnmpResult result)
            {
                base.EndQueryImplementation(result);

                if (result.Results.Count > 0)
                {
                    BrAsn1Integer value = result.Results[0].Value as BrAsn1Integer;
                    if (value != null)
                    {
                        if (value.GetValue() == POSTSCRIPT_SUPPORT_VALUE)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            //*******************************************************************
            public override bool? GetValue()
            {
                if (IsEvaluated() && mResult.State == BrSnmpResult.SnmpState.SuccessRequest)
                {
                    BrAsn1Integer integer = mResult.Results[0].Value as BrAsn1Integer;
                    return integer != null && integer.GetValue() == POSTSCRIPT_SUPPORT_VALUE;
                }

                return null;
            }
        }
        //*******************************************************************
        public class OID_PrintHBPSupport : BooleanMIBQueryObject
        {
            private const string HBP_SUPPORT_VALUE1 = "HBP";
            private const string HBP_SUPPORT_VALUE2 = "PCL";
            private const string HBP_SUPPORT_VALUE3 = "XL2HB";
            //*******************************************************************
            public OID_PrintHBPSupport()
                : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.1.1.7")
            {
                OidType = PredefinedOidType.OID_PrintHBPSupport;
            }
            //*******************************************************************
            protected override bool EndQueryImplementation(BrSnmpResult result)
            {
                base.EndQueryImplementation(result);

                if (mResult.Results.Count > 0)
                {
                    BrAsn1OctetString value = mResult.Results[0].Value as BrAsn1OctetString;
                    if (value != null && Support(value.GetStringValue(result.CharSet)))
                    {
                        return true;
                    }
                }

                return false;
            }
            //*******************************************************************
            public override bool? GetValue()
            {
                if (IsEvaluated() && mResult.State == BrSnmpResult.SnmpState.SuccessRequest)
                {
                    BrAsn1OctetString value = mResult.Results[0].Value as BrAsn1OctetString;
                    return value != null && Support(value.GetStringValue());
                }

                return null;
            }
            //*******************************************************************
            private static bool Support(string source)
            {
                string CMD = "CMD:";
                int begin = source.IndexOf(CMD) + CMD.Length;
                int end = source.IndexOf(";", Math.Min(begin, source.Length));
                if (begin >= CMD.Length && end >= 0)
                {
                    string emulString = source.Substring(begin, end - begin);
                    if (emulString.Contains(HBP_SUPPORT_VALUE1) || emulString.Contains(HBP_SUPPORT_VALUE2) || emulString.Contains(HBP_SUPPORT_VALUE3))
                    {
                        return true;
                    }
                }

                return false;
            }
            //*******************************************************************
        }
        //*******************************************************************
        public class OID_PrintBrCommonPDLSupport : BooleanMIBQueryObject
        {
            private const int BRJPC_SUPPORT_VALUE = 17;
            private const int ENTRY_COUNT = 45;
            //*******************************************************************
            public OID_PrintBrCommonPDLSupport() : base("1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.70.1.1.2", ENTRY_COUNT)
            {
                OidType = PredefinedOidType.OID_PrintBrCommonPDLSupport;
            }
            //*******************************************************************
            protected override bool EndQueryImplementation(BrSnmpResult result)
            {
                base.EndQueryImplementation(result);

                if (result.Results.Count > 0)
                {
                    BrAsn1Integer value = result.Results[0].Value as BrAsn1Integer;
                    if (value != null)
                    {
                        if (value.GetValue() == BRJPC_SUPPORT_VALUE)
                        {
                            return true;
                        }
                    }
                }



                return false;
            }
            //*******************************************************************
            public override bool? GetValue()
            {
                if (IsEvaluated() && mResult.State == BrSnmpResult.SnmpState.SuccessRequest)
                {
                    BrAsn1Integer integer = mResult.Results[0].Value as BrAsn1Integer;
                    return integer != null && integer.GetValue() == BRJPC_SUPPORT_VALUE;
                }

                return null;
            }
        }
        //*******************************************************************
        public class OID_PrintBrCommonPDLAutoRotate : BooleanMIBQueryObject
        {
            //*******************************************************************
            public OID_PrintBrCommonPDLAutoRotate() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.2.1")
            {
                OidType = PredefinedOidType.OID_PrintBrCommonPDLAutoRotate;
            }
        }
        //*******************************************************************
        public class OID_PrintPapersSupport : StringArraysMIBQueryObject
        {
            //*******************************************************************
            public OID_PrintPapersSupport()
                : base("1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.71.12.1.2", 45)
            {
                OidType = PredefinedOidType.OID_PrintPapersSupport;
            }
        }
        //*******************************************************************
        public class OID_PrintPaperFeedingTraysSupport : MIBQueryObject
        {
            private Dictionary<string, BrPaperFeedingTray> mFeedingTrays = new Dictionary<string, BrPaperFeedingTray>();
            private List<BrPaperFeedingTray> mRetValue;

            //*******************************************************************
            public OID_PrintPaperFeedingTraysSupport()
                : base("1.3.6.1.2.1.43.8.2.1.13.1", 7)
            {
                OidType = PredefinedOidType.OID_PrintPaperFeedingTraysSupport;
            }
            //*******************************************************************
            protected override void InitializeQueryImplementation()
            {
                base.InitializeQueryImplementation();
                mFeedingTrays.Clear();
                mRetValue = null;

                mFeedingTrays.Add(BrPaperFeedingTray.AutoTray.MibName(), BrPaperFeedingTray.AutoTray);
                mFeedingTrays.Add(BrPaperFeedingTray.MPTray.MibName(), BrPaperFeedingTray.MPTray);
                mFeedingTrays.Add(BrPaperFeedingTray.Tray1.MibName(), BrPaperFeedingTray.Tray1);
                mFeedingTrays.Add(BrPaperFeedingTray.Tray2.MibName(), BrPaperFeedingTray.Tray2);
                mFeedingTrays.Add(BrPaperFeedingTray.Tray3.MibName(), BrPaperFeedingTray.Tray3);
                mFeedingTrays.Add(BrPaperFeedingTray.Tray4.MibName(), BrPaperFeedingTray.Tray4);
                mFeedingTrays.Add(BrPaperFeedingTray.Tray5.MibName(), BrPaperFeedingTray.Tray5);
            }
            //*******************************************************************
            protected override bool EndQueryImplementation(BrSnmpResult result)
            {
                base.EndQueryImplementation(result);

                if (result.Results.Count > 0)
                {
                    BrAsn1OctetString asn1 = result.Results[0].Value as BrAsn1OctetString;
                    string str = null;
                    if (asn1 != null)
                    {
                        str = asn1.GetStringValue(result.CharSet);
                    }
                    if (str != null && string.IsNullOrEmpty(str) == false)
                    {
                        if (mFeedingTrays.ContainsKey(str))
                        {
                            mResult = new BrSnmpResult();
                            mResult.State = BrSnmpResult.SnmpState.SuccessRequest;
                            if (mRetValue == null)
                            {
                                mRetValue = new List<BrPaperFeedingTray>();
                            }
                            mRetValue.Add(mFeedingTrays[str]);
                            mFeedingTrays.Remove(str);
                        }
                        if (mFeedingTrays.Count <= 0)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            //*******************************************************************
            public List<BrPaperFeedingTray> GetValue()
            {
                return mRetValue;
            }
        }
        //*******************************************************************
        public class OID_PrintPaperEjectionTray : MIBQueryObject
        {
            private Dictionary<string, BrPaperEjectionTray> mEjectionTray = new Dictionary<string, BrPaperEjectionTray>();
            private List<BrPaperEjectionTray> mRetValue;

            //*******************************************************************
            public OID_PrintPaperEjectionTray()
                : base("1.3.6.1.2.1.43.9.2.1.7.1", 10)
            {
                OidType = PredefinedOidType.OID_PrintPaperFeedingTraysSupport;
            }
            //*******************************************************************
            protected override void InitializeQueryImplementation()
            {
                base.InitializeQueryImplementation();
                mEjectionTray.Clear();
                mRetValue = null;

                mEjectionTray.Add(BrPaperEjectionTray.Auto.MibName(), BrPaperEjectionTray.Auto);
                mEjectionTray.Add(BrPaperEjectionTray.Tray1.MibName(), BrPaperEjectionTray.Tray1);
                mEjectionTray.Add(BrPaperEjectionTray.Mailbox1.MibName(), BrPaperEjectionTray.Mailbox1);
                mEjectionTray.Add(BrPaperEjectionTray.Mailbox2.MibName(), BrPaperEjectionTray.Mailbox2);
                mEjectionTray.Add(BrPaperEjectionTray.Mailbox3.MibName(), BrPaperEjectionTray.Mailbox3);
                mEjectionTray.Add(BrPaperEjectionTray.Mailbox4.MibName(), BrPaperEjectionTray.Mailbox4);
                mEjectionTray.Add(BrPaperEjectionTray.Mailbox5.MibName(), BrPaperEjectionTray.Mailbox5);
            }
            //*******************************************************************
            protected override bool EndQueryImplementation(BrSnmpResult result)
            {
                base.EndQueryImplementation(result);

                if (result.Results.Count > 0)
                {
                    BrAsn1OctetString asn1 = result.Results[0].Value as BrAsn1OctetString;
                    string str = null;
                    if (asn1 != null)
                    {
                        str = asn1.GetStringValue(result.CharSet);
                    }
                    if (str != null && string.IsNullOrEmpty(str) == false)
                    {
                        if (mEjectionTray.ContainsKey(str))
                        {
                            mResult = new BrSnmpResult();
                            mResult.State = BrSnmpResult.SnmpState.SuccessRequest;
                            if (mRetValue == null)
                            {
                                mRetValue = new List<BrPaperEjectionTray>();
                            }
                            mRetValue.Add(mEjectionTray[str]);
                            mEjectionTray.Remove(str);
                        }
                        if (mEjectionTray.Count <= 0)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            //*******************************************************************
            public List<BrPaperEjectionTray> GetValue()
            {
                return mRetValue;
            }
        }
        //*******************************************************************
        public class OID_ScanSupport : BooleanMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanSupport() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.2.101.3.11.1")
            {
                OidType = PredefinedOidType.OID_ScanSupport;
            }
        }
        //*******************************************************************
        public class OID_ScanMultiFeed : BooleanMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanMultiFeed() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.6")
            {
                OidType = PredefinedOidType.OID_ScanMultiFeed;
            }
        }
        //*******************************************************************
        public class OID_ScanDuplex : BooleanMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanDuplex() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.2")
            {
                OidType = PredefinedOidType.OID_ScanDuplex;
            }
        }
        //*******************************************************************
        public class OID_ScanSkewAdjust : BooleanMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanSkewAdjust() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.21")
            {
                OidType = PredefinedOidType.OID_ScanSkewAdjust;
            }
        }
        //*******************************************************************
        public class OID_ScanProtocol : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanProtocol() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.22")
            {
                OidType = PredefinedOidType.OID_ScanProtocol;
            }
        }
        //*******************************************************************
        public class OID_ScanAutoCrop : BooleanMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanAutoCrop() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.5")
            {
                OidType = PredefinedOidType.OID_ScanAutoCrop;
            }
        }
        //*******************************************************************
        public class OID_ScanCarrierSheet : BooleanMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanCarrierSheet() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.9")
            {
                OidType = PredefinedOidType.OID_ScanCarrierSheet;
            }
        }
        //*******************************************************************
        public class OID_ScanMainResMax : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanMainResMax() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.10")
            {
                OidType = PredefinedOidType.OID_ScanMainResMax;
            }
        }
        //*******************************************************************
        public class OID_ScanColor : BooleanMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanColor() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.1")
            {
                OidType = PredefinedOidType.OID_ScanColor;
            }
        }
        //*******************************************************************
        public class OID_ScanColorType : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanColorType() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.23")
            {
                OidType = PredefinedOidType.OID_ScanColorType;
            }
        }
        //*******************************************************************
        public class OID_ScanDetectJam : BooleanMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanDetectJam() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.24")
            {
                OidType = PredefinedOidType.OID_ScanDetectJam;
            }
        }
        //*******************************************************************
        public class OID_ScanADFFrontWidthMax : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanADFFrontWidthMax() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.13")
            {
                OidType = PredefinedOidType.OID_ScanADFFrontWidthMax;
            }
        }
        //*******************************************************************
        public class OID_ScanADFFrontWidthMin : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanADFFrontWidthMin() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.17")
            {
                OidType = PredefinedOidType.OID_ScanADFFrontWidthMin;
            }
        }
        //*******************************************************************
        public class OID_ScanADFFrontHeightMax : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanADFFrontHeightMax() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.14")
            {
                OidType = PredefinedOidType.OID_ScanADFFrontHeightMax;
            }
        }
        //*******************************************************************
        public class OID_ScanADFFrontHeightMin : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanADFFrontHeightMin() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.18")
            {
                OidType = PredefinedOidType.OID_ScanADFFrontHeightMin;
            }
        }
        //*******************************************************************
        public class OID_ScanADFBackWidthMax : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanADFBackWidthMax() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.15")
            {
                OidType = PredefinedOidType.OID_ScanADFBackWidthMax;
            }
        }
        //*******************************************************************
        public class OID_ScanADFBackWidthMin : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanADFBackWidthMin() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.19")
            {
                OidType = PredefinedOidType.OID_ScanADFBackWidthMin;
            }
        }
        //*******************************************************************
        public class OID_ScanADFBackHeightMax : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanADFBackHeightMax() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.16")
            {
                OidType = PredefinedOidType.OID_ScanADFBackHeightMax;
            }
        }
        //*******************************************************************
        public class OID_ScanADFBackHeightMin : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanADFBackHeightMin() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.20")
            {
                OidType = PredefinedOidType.OID_ScanADFBackHeightMin;
            }
        }
        //*******************************************************************
        public class OID_ScanAutoDocumentSizeFormedSupport : BooleanMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanAutoDocumentSizeFormedSupport()
                : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.3")
            {
                OidType = PredefinedOidType.OID_ScanAutoDocumentSizeFormedSupport;
            }
        }
        //*******************************************************************
        public class OID_ScanAutoDocumentSizeUnformedSupport : BooleanMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanAutoDocumentSizeUnformedSupport()
                : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.4")
            {
                OidType = PredefinedOidType.OID_ScanAutoDocumentSizeUnformedSupport;
            }
        }
        //*******************************************************************
        public class OID_ScanCornerScanSupport : BooleanMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanCornerScanSupport() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.25")
            {
                OidType = PredefinedOidType.OID_ScanCornerScanSupport;
            }
        }
        //*******************************************************************
        public class OID_ScanCornerScanExcessSizeTop : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanCornerScanExcessSizeTop() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.26")
            {
                OidType = PredefinedOidType.OID_ScanCornerScanExcessSizeTop;
            }
        }
        //*******************************************************************
        public class OID_ScanCornerScanExcessSizeBottom : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanCornerScanExcessSizeBottom() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.27")
            {
                OidType = PredefinedOidType.OID_ScanCornerScanExcessSizeBottom;
            }
        }
        //*******************************************************************
        public class OID_ScanCornerScanExcessSizeLeft : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanCornerScanExcessSizeLeft() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.29")
            {
                OidType = PredefinedOidType.OID_ScanCornerScanExcessSizeLeft;
            }
        }
        //*******************************************************************
        public class OID_ScanCornerScanExcessSizeRight : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanCornerScanExcessSizeRight() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.28")
            {
                OidType = PredefinedOidType.OID_ScanCornerScanExcessSizeRight;
            }
        }
        //*******************************************************************
        public class OID_ScanFlatbedWidthMax : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanFlatbedWidthMax() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.11")
            {
                OidType = PredefinedOidType.OID_ScanFlatbedWidthMax;
            }
        }
        //*******************************************************************
        public class OID_ScanFlatbedHeightMax : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanFlatbedHeightMax() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.12")
            {
                OidType = PredefinedOidType.OID_ScanFlatbedHeightMax;
            }
        }
        //*******************************************************************
        public class OID_ScanLongDocumentSupport : BooleanMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanLongDocumentSupport() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.7")
            {
                OidType = PredefinedOidType.OID_ScanLongDocumentSupport;
            }
        }
        //*******************************************************************
        public class OID_ScanLongDocumentMax : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanLongDocumentMax() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.8")
            {
                OidType = PredefinedOidType.OID_ScanLongDocumentMax;
            }
        }
        //*******************************************************************
        public class OID_PhoenixSupport : BooleanMIBQueryObject
        {
            //*******************************************************************
            public OID_PhoenixSupport() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.4.3.2435.5.39.1")
            {
                OidType = PredefinedOidType.OID_PhoenixSupport;
            }

        }
        //*******************************************************************
        public class OID_PhoenixEnabled : BooleanMIBQueryObject
        {
            //*******************************************************************
            public OID_PhoenixEnabled() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.4.3.2435.5.39.2")
            {
                OidType = PredefinedOidType.OID_PhoenixEnabled;
            }
        }
        //*******************************************************************
        public class OID_PhoenixVersion : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_PhoenixVersion() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.4.3.2435.5.39.3")
            {
                OidType = PredefinedOidType.OID_PhoenixVersion;
            }
        }
        //*******************************************************************
        public class OID_FaxSupport : BooleanMIBQueryObject
        {
            //*******************************************************************
            public OID_FaxSupport() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.2.101.2.1.1")
            {
                OidType = PredefinedOidType.OID_FaxSupport;
            }
        }
        //*******************************************************************
        public class OID_FaxCurrentReceiveMode : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_FaxCurrentReceiveMode() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.61.7")
            {
                OidType = PredefinedOidType.OID_FaxCurrentReceiveMode;
            }
        }
        //*******************************************************************
        public class OID_FaxMaxMemoryCount : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_FaxMaxMemoryCount() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.61.1")
            {
                OidType = PredefinedOidType.OID_FaxMaxMemoryCount;
            }
        }
        //*******************************************************************
        public class OID_FaxReceiveModeSupport : IntegerArraysMIBQueryObject
        {
            //*******************************************************************
            public OID_FaxReceiveModeSupport() : base("1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.61.6.1.2", 5)
            {
                OidType = PredefinedOidType.OID_FaxReceiveModeSupport;
            }
        }
        //*******************************************************************
        public class OID_DeviceStatusCode : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_DeviceStatusCode() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.6")
            {
                OidType = PredefinedOidType.OID_DeviceStatusCode;
            }
        }
        //*******************************************************************
        public class OID_DeviceStatusType : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_DeviceStatusType() : base(MIBQueryType.TableEntry, "1.3.6.1.2.1.25.3.2.1.5.1")
            {
                OidType = PredefinedOidType.OID_DeviceStatusType;
            }
        }
        //*******************************************************************
        public class OID_DeviceStatusDisplayText : StringMIBQueryObject
        {
            //*******************************************************************
            public OID_DeviceStatusDisplayText() : base(MIBQueryType.TableEntry, "1.3.6.1.2.1.43.16.5.1.2.1.1")
            {
                OidType = PredefinedOidType.OID_DeviceStatusDisplayText;
            }
        }
        //*******************************************************************
        public class OID_ScanCopyScanSupport : BooleanMIBQueryObject
        {
            //*******************************************************************
            public OID_ScanCopyScanSupport() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.65.1")
            {
                OidType = PredefinedOidType.OID_ScanCopyScanSupport;
            }
        }
        //*******************************************************************
        public class OID_PrintCopyPrintSupport : BooleanMIBQueryObject
        {
            //*******************************************************************
            public OID_PrintCopyPrintSupport() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.65.2")
            {
                OidType = PredefinedOidType.OID_PrintCopyPrintSupport;
            }
        }
        //*******************************************************************
        public class OID_VendorName : StringMIBQueryObject
        {
            //*******************************************************************
            public OID_VendorName() : base(MIBQueryType.Scalar, "1.3.6.1.2.1.1.1")
            {
                OidType = PredefinedOidType.OID_VendorName;
            }
            //*******************************************************************
            public override string GetValue()
            {
                if (IsEvaluated())
                {
                    if (mResult.State == BrSnmpResult.SnmpState.SuccessRequest)
                    {
                        BrAsn1OctetString asn1 = mResult.Results[0].Value as BrAsn1OctetString;
                        if (asn1 != null)
                        {
                            string str = asn1.GetStringValue();
                            int index = str.IndexOf(" ");
                            if (index < 0)
                            {
                                index = str.Length;
                            }
                            if (index > 0)
                            {
                                return str.Substring(0, index).Trim();
                            }
                        }
                        return "";
                    }
                }

                return null;
            }
        }
        //*******************************************************************
        public class OID_LocalizationCharacterSet : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_LocalizationCharacterSet(int index)
                : base(MIBQueryType.TableEntry, "1.3.6.1.2.1.43.7.1.1.4.1." + index.ToString())
            {
                OidType = PredefinedOidType.OID_LocalizationCharacterSet;
            }
            //*******************************************************************
            public OID_LocalizationCharacterSet()
                : base(MIBQueryType.TableEntry, "1.3.6.1.2.1.43.7.1.1.4.1")
            {
                OidType = PredefinedOidType.OID_LocalizationCharacterSet;
            }
            //*******************************************************************
            public BrCharacterSet GetCharSet()
            {
                int? value = GetValue();
                if (value.HasValue && value.Value != INVALID_INT)
                {
                    return (BrCharacterSet)value.Value;
                }

                return BrCharacterSet.UTF8;
            }
        }
        //*******************************************************************
        public class OID_FaxStationIDType : IntegerArraysMIBQueryObject
        {
            //*******************************************************************
            public OID_FaxStationIDType() : base("1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.68.1.1.2", 3)
            {
                OidType = PredefinedOidType.OID_FaxStationIDType;
            }
        }
        //*******************************************************************
        public class OID_FaxStationID : StringArraysMIBQueryObject
        {
            //*******************************************************************
            public OID_FaxStationID() : base("1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.68.1.1.3", 3)
            {
                OidType = PredefinedOidType.OID_FaxStationID;
            }
        }
        //*******************************************************************
        public class OID_FaxDialPrefixMode : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_FaxDialPrefixMode() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.67.1")
            {
                OidType = PredefinedOidType.OID_FaxDialPrefixMode;
            }
        }
        //*******************************************************************
        public class OID_FaxDialPrefixNumber : StringMIBQueryObject
        {
            //*******************************************************************
            public OID_FaxDialPrefixNumber() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.67.2")
            {
                OidType = PredefinedOidType.OID_FaxDialPrefixNumber;
            }
        }
        //*******************************************************************
        public class OID_FaxMemoryReceiveCount : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_FaxMemoryReceiveCount() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.61.2")
            {
                OidType = PredefinedOidType.OID_FaxMemoryReceiveCount;
            }
        }
        //*******************************************************************
        public class OID_FaxMemoryReceiveNearFullCount : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_FaxMemoryReceiveNearFullCount() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.61.3")
            {
                OidType = PredefinedOidType.OID_FaxMemoryReceiveNearFullCount;
            }
        }
        //*******************************************************************
        public class OID_FaxMemoryReceiveMemoryFull : BooleanMIBQueryObject
        {
            //*******************************************************************
            public OID_FaxMemoryReceiveMemoryFull() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.61.4")
            {
                OidType = PredefinedOidType.OID_FaxMemoryReceiveMemoryFull;
            }
        }
        //*******************************************************************
        public class OID_FaxNewMemoryReceiveCount : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_FaxNewMemoryReceiveCount() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.61.5")
            {
                OidType = PredefinedOidType.OID_FaxNewMemoryReceiveCount;
            }
        }
        //*******************************************************************
        public class OID_PrintIPrintInfo : ByteArraysMIBQueryObject
        {
            //*******************************************************************
            public OID_PrintIPrintInfo() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.2.2")
            {
                OidType = PredefinedOidType.OID_PrintIPrintInfo;
            }
            //*******************************************************************
            public BRJPCInfo GetBRJPCInfo()
            {
                return BRJPCInfo.Parse(GetValue());
            }

            public class BRJPCInfo
            {
                public enum MediaType : byte
                {
                    Plain = 1,
                    Inkjet = 2,
                    Glossy = 3,
                }

                public enum QualityType : byte
                {
                    Normal = 1,
                    Fine = 2,
                }

                public enum ResolutionType : byte
                {
                    Res_300x300 = 1,
                    Res_600x300 = 2,
                    Res_600x600 = 3,
                    Res_600x2400 = 4,
                    Res_1200x1200 = 5,
                    Res_1200x2400 = 6,
                    Res_1200x600 = 7,
                    Res_300x600 = 9,
                    Res_300x1200 = 10,
                    Res_300x2400 = 11,
                    Res_300x6000 = 12,
                    Res_600x1200 = 13,
                    Res_600x6000 = 14,
                    Res_1200x300 = 15,
                    Res_1200x6000 = 16,
                    Res_DeviceDefault = 255,
                }

                public class QualityInfo
                {
                    public QualityType Quality { get; set; }
                    public ResolutionType Resolution { get; set; }
                    public MediaType Media { get; set; }
                }

                public List<QualityInfo> ID1 { get; private set; }
                //*******************************************************************
                private BRJPCInfo()
                {
                }
                //*******************************************************************
                public static BRJPCInfo Parse(byte[] data)
                {
                    BRJPCInfo innerInstance = new BRJPCInfo();
                    if (data == null)
                    {
                        return innerInstance;
                    }

                    int index = 0;
                    int dataLength = data.Length;
                    while (index < dataLength)
                    {
                        byte id = data[index++];
                        if (id == 0xFF)
                        {
                            continue;
                        }
                        if (index >= dataLength)
                        {
                            break;
                        }
                        byte length = data[index++];
                        if (id == 1)
                        {
                            innerInstance.ID1 = new List<QualityInfo>();
                            int subindex = 0;
                            while (subindex < length && index + 3 <= dataLength)
                            {
                                byte quality = data[index++];
                                subindex++;
                                byte media = data[index++];
                                subindex++;
                                byte resolution = data[index++];
                                subindex++;
                                innerInstance.ID1.Add(new QualityInfo()
                                {
                                    Quality = (QualityType)quality,
                                    Media = (MediaType)media,
                                    Resolution = (ResolutionType)resolution,
                                });
                            }
                        }
                        else
                        {
                            index += 2 * length;
                        }
                    }

                    return innerInstance;
                }
            }
        }
        //*******************************************************************
        public class OID_DeviceNegoticationGetChallenge : ByteArraysMIBQueryObject
        {
            //*******************************************************************
            public OID_DeviceNegoticationGetChallenge() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.4.3.2435.5.100.10.1")
            {
                OidType = PredefinedOidType.OID_DeviceNegoticationGetChallenge;
            }
        }
        //*******************************************************************
        public class OID_DeviceNegotiationEncryptVer : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_DeviceNegotiationEncryptVer() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.4.3.2435.5.100.1.1")
            {
                OidType = PredefinedOidType.OID_DeviceNegotiationEncryptVer;
            }
        }
        //*******************************************************************
        public class OID_DeviceNegotiationPasswordChangeVer : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_DeviceNegotiationPasswordChangeVer() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.4.3.2435.5.100.1.3")
            {
                OidType = PredefinedOidType.OID_DeviceNegotiationPasswordChangeVer;
            }
        }
        //*******************************************************************
        public class OID_PasswordVerify : StringMIBQueryObject
        {
            //*******************************************************************
            public OID_PasswordVerify() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.1240.2.3.4.1.6")
            {
                OidType = PredefinedOidType.OID_PasswordVerify;
            }
        }
        //*******************************************************************
        public class OID_Password : StringMIBQueryObject
        {
            //*******************************************************************
            public OID_Password() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.1240.2.3.4.1.7")
            {
                OidType = PredefinedOidType.OID_Password;
            }
        }
        //*******************************************************************
        public class OID_DeviceNegotiationConfirmPassword : StringMIBQueryObject
        {
            //*******************************************************************
            public OID_DeviceNegotiationConfirmPassword() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.4.3.2435.5.100.10.2")
            {
                OidType = PredefinedOidType.OID_DeviceNegotiationConfirmPassword;
            }
        }
        //*******************************************************************
        public class OID_GeneralCurrentLocalization : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_GeneralCurrentLocalization() : base(MIBQueryType.TableEntry, "1.3.6.1.2.1.43.5.1.1.2.1")
            {
                OidType = PredefinedOidType.OID_GeneralCurrentLocalization;
            }
        }
        //*******************************************************************
        public class OID_RTCSupport : BooleanMIBQueryObject
        {
            //*******************************************************************
            public OID_RTCSupport() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.8.1.7")
            {
                OidType = PredefinedOidType.OID_RTCSupport;
            }
        }
        //*******************************************************************
        public class OID_JsonSchema : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_JsonSchema() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.3.3")
            {
                OidType = PredefinedOidType.OID_JsonSchema;
            }
        }
        //*******************************************************************
        public class OID_FirmwareDescription : StringMIBQueryObject
        {
            //*******************************************************************
            public OID_FirmwareDescription() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.1240.2.3.4.6.5")
            {
                OidType = PredefinedOidType.OID_FirmwareDescription;
            }
        }
        //*******************************************************************
        public class OID_FirmwareVersion : StringMIBQueryObject
        {
            //*******************************************************************
            public OID_FirmwareVersion() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.1240.2.3.4.1.4")
            {
                OidType = PredefinedOidType.OID_FirmVersion;
            }
        }
        //*******************************************************************
        public class OID_RomVersion : StringMIBQueryObject
        {
            //*******************************************************************
            public OID_RomVersion() : base(MIBQueryType.TableEntry, "1.3.6.1.2.1.43.15.1.1.6.1.1")
            {
                OidType = PredefinedOidType.OID_RomVersion;
            }
        }
        //*******************************************************************
        public class OID_StatusRequest : ByteArraysMIBQueryObject
        {
            //*******************************************************************
            public OID_StatusRequest() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.3.3.9.1.6.1")
            {
                OidType = PredefinedOidType.OID_StatusRequest;
            }
        }
        //*******************************************************************
        public class OID_PrinterStatus : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_PrinterStatus() : base(MIBQueryType.TableEntry, "1.3.6.1.2.1.25.3.5.1.1.1")
            {
                OidType = PredefinedOidType.OID_PrinterStatus;
            }
        }
        //*******************************************************************
        public class OID_PrinterDetectedErrorState : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_PrinterDetectedErrorState() : base(MIBQueryType.TableEntry, "1.3.6.1.2.1.25.3.5.1.2.1")
            {
                OidType = PredefinedOidType.OID_PrinterDetectedErrorState;
            }
        }
        //*******************************************************************
        public class OID_InputStatus : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_InputStatus() : base(MIBQueryType.TableEntry, "1.3.6.1.2.1.43.8.2.1.11.1.1")
            {
                OidType = PredefinedOidType.OID_InputStatus;
            }
        }
        //*******************************************************************
        public class OID_AutoPowerOffWhenAC : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_AutoPowerOffWhenAC() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.3.3.9.1.1.3")
            {
                OidType = PredefinedOidType.OID_AutoPowerOffWhenAC;
            }
        }
        //*******************************************************************
        public class OID_AutoPowerOffWhenLiIon : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_AutoPowerOffWhenLiIon() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.3.3.9.1.1.5")
            {
                OidType = PredefinedOidType.OID_AutoPowerOffWhenLiIon;
            }
        }
        //*******************************************************************
        public class OID_InfoCounter : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_InfoCounter() : base(MIBQueryType.Scalar, "1.3.6.1.2.1.25.3.5.1.2.1")
            {
                OidType = PredefinedOidType.OID_InfoCounter;
            }
        }
        //*******************************************************************
        public class OID_TCPIPTimeout : IntegerMIBQueryObject
        {
            //*******************************************************************
            public OID_TCPIPTimeout() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.4.3.1240.5.2.7")
            {
                OidType = PredefinedOidType.OID_TCPIPTimeout;
            }
        }
        //*******************************************************************
        public class OID_PjlChallengeKey : StringMIBQueryObject
        {
            //*******************************************************************
            public OID_PjlChallengeKey() : base(MIBQueryType.Scalar, "1.3.6.1.4.1.2435.2.4.3.2435.5.100.11")
            {
                OidType = PredefinedOidType.OID_PjlChallengeKey;
            }
        }
        //*******************************************************************
        public class OID_FirmwareSub1Version : StringArraysMIBQueryObject
        {
            //*******************************************************************
            public OID_FirmwareSub1Version()
                : base("1.3.6.1.4.1.2435.2.4.3.99.3.1.6.1.2", 16)
            {
                OidType = PredefinedOidType.OID_FirmSub1Version;
            }
        }
        //*******************************************************************
    }
}

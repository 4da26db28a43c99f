/*
 * Reads a device's SUB1 firmware version string, querying over SNMP for IPv4 network devices or
 * fetching PML values for USB devices. Both paths end in ExtractSub1Version, which scans text
 * lines for a FIRMID="SUB1" entry followed by a FIRMVER= entry. An unsupported connection type, a
 * failed validation or connection, an unevaluated OID or no matching lines each give an empty
 * string.
 */
using Norvirex.Common.DeviceControl;
using static Norvirex.Common.DeviceControl.BrOID;
using Norvirex.Connection.Network;
using DeployLib;
using System;
using System.Collections.Generic;
using System.Threading;

namespace LocalFirmUpdateTool.App.Model
{
    public class VersionCheckService
    {
        /// <summary>
        /// Dispatches on the profile's connection type; a profile that is neither Network_IPv4 nor
        /// USB falls through both branches and returns the initial empty string.
        /// </summary>
        public static string GetSub1Version(DeviceProfile profile)
        {
            string version = "";

            // Setup runs before CommunityNameGet is read, and that one community name is used both
            // to validate the device and for the SNMP query.
            SnmpApplicationSettings.Setup(null);
            string ipAddress = "";
            string szCommunityName = SnmpApplicationSettings.CommunityNameGet;

            OID_FirmwareSub1Version versionOID = new OID_FirmwareSub1Version();

            if (profile.Interface.Connection == DeviceInterface.ConnectionType.Network_IPv4)
            {
                // Resolves the address to connect to from the profile's IP address and node name;
                // only the resolved ipAddress output is used afterwards, and a failed validation
                // leaves the version empty.
                if (BrNetworkDeviceEnumerator.ValidateDeviceConnection(profile.Interface.IPAddress, profile.Interface.NodeName, out ipAddress, szCommunityName))
                {
                    // The OID object itself is queued, so EvaluateOIDs updates versionOID in place
                    // and its state is checked after the query.
                    List<MIBQueryObject> mibs = new List<MIBQueryObject>
                { versionOID };

                    // The using block disposes the client whether or not the connection or the
                    // query succeeds.
                    using (BrNetworkSnmpClient client = new BrNetworkSnmpClient())
                    {
                        if (client.Connect(ipAddress))
                        {
                            BrOID oid = new BrOID(client);
                            // Each request waits up to 1000 ms with up to 3 retries, so one
                            // unresponsive device can hold this call for several seconds.
                            const int MAX_DEVICE_SNMP_REQUEST_TO_MS = 1000;
                            const int MAX_DEVICE_SNMP_RETRY_COUNT = 3;

                            oid.EvaluateOIDs(mibs,
                                MAX_DEVICE_SNMP_REQUEST_TO_MS,
                                MAX_DEVICE_SNMP_RETRY_COUNT,
                                szCommunityName);

                            // If the device never answered, the OID stays unevaluated and the
                            // empty version is returned.
                            if (versionOID.IsEvaluated())
                            {
                                version = ExtractSub1Version(versionOID.GetValue());
                            }
                        }
                    }
                }
            }
            else if (profile.Interface.Connection == DeviceInterface.ConnectionType.USB)
            {
                // No cancellation token is passed here, so the USB query runs with the default,
                // non-cancellable token.
                version = GetUsbSub1Version(profile);
            }
            return version;
        }

        /// <summary>
        /// Queries the sixteen child entries .1 through .16 under the SUB1 firmware OID and hands
        /// the returned strings to the parser in index order.
        /// </summary>
        private static string GetUsbSub1Version(DeviceProfile devProf, CancellationToken cancelToken = default(CancellationToken))
        {
            OID_FirmwareSub1Version versionOID = new OID_FirmwareSub1Version();
            string version1 = $"{versionOID.Mib.Original}.1";
            string version2 = $"{versionOID.Mib.Original}.2";
            string version3 = $"{versionOID.Mib.Original}.3";
            string version4 = $"{versionOID.Mib.Original}.4";
            string version5 = $"{versionOID.Mib.Original}.5";
            string version6 = $"{versionOID.Mib.Original}.6";
            string version7 = $"{versionOID.Mib.Original}.7";
            string version8 = $"{versionOID.Mib.Original}.8";
            string version9 = $"{versionOID.Mib.Original}.9";
            string version10 = $"{versionOID.Mib.Original}.10";
            string version11 = $"{versionOID.Mib.Original}.11";
            string version12 = $"{versionOID.Mib.Original}.12";
            string version13 = $"{versionOID.Mib.Original}.13";
            string version14 = $"{versionOID.Mib.Original}.14";
            string version15 = $"{versionOID.Mib.Original}.15";
            string version16 = $"{versionOID.Mib.Original}.16";

            List<string> mibList = new List<string> { version1, version2, version3, version4, version5, version6, version7, version8, version9, version10, version11, version12, version13, version14, version15, version16 };
            // Every child OID is mapped to the character-string type, matching the string casts
            // applied to the results.
            Dictionary<string, string> mibConversionTable = new Dictionary<string, string> { { version1, PjlConversionTableItem.TYPE_CHARSTRING }, { version2, PjlConversionTableItem.TYPE_CHARSTRING }, { version3, PjlConversionTableItem.TYPE_CHARSTRING }, { version4, PjlConversionTableItem.TYPE_CHARSTRING }, { version5, PjlConversionTableItem.TYPE_CHARSTRING }, { version6, PjlConversionTableItem.TYPE_CHARSTRING }, { version7, PjlConversionTableItem.TYPE_CHARSTRING }, { version8, PjlConversionTableItem.TYPE_CHARSTRING }, { version9, PjlConversionTableItem.TYPE_CHARSTRING }, { version10, PjlConversionTableItem.TYPE_CHARSTRING }, { version11, PjlConversionTableItem.TYPE_CHARSTRING }, { version12, PjlConversionTableItem.TYPE_CHARSTRING }, { version13, PjlConversionTableItem.TYPE_CHARSTRING }, { version14, PjlConversionTableItem.TYPE_CHARSTRING }, { version15, PjlConversionTableItem.TYPE_CHARSTRING }, { version16, PjlConversionTableItem.TYPE_CHARSTRING } };

            // Only keys found in the result are read, so a missing index is skipped and the
            // remaining ones still come through in order.
            Dictionary<string, object> PMLGetValues = DeviceSearcher.PMLGetValues(devProf, mibList, mibConversionTable, cancelToken);
            List<string> mibResults = new List<string>();
            // The checks keep index order 1 to 16, which matters because the parser only accepts a
            // FIRMVER line that comes after the FIRMID="SUB1" line.
            if (PMLGetValues.ContainsKey(version1))
            {
                mibResults.Add((string)PMLGetValues[version1]);
            }
            if (PMLGetValues.ContainsKey(version2))
            {
                mibResults.Add((string)PMLGetValues[version2]);
            }
            if (PMLGetValues.ContainsKey(version3))
            {
                mibResults.Add((string)PMLGetValues[version3]);
            }
            if (PMLGetValues.ContainsKey(version4))
            {
                mibResults.Add((string)PMLGetValues[version4]);
            }
            if (PMLGetValues.ContainsKey(version5))
            {
                mibResults.Add((string)PMLGetValues[version5]);
            }
            if (PMLGetValues.ContainsKey(version6))
            {
                mibResults.Add((string)PMLGetValues[version6]);
            }
            if (PMLGetValues.ContainsKey(version7))
            {
                mibResults.Add((string)PMLGetValues[version7]);
            }
            if (PMLGetValues.ContainsKey(version8))
            {
                mibResults.Add((string)PMLGetValues[version8]);
            }
            if (PMLGetValues.ContainsKey(version9))
            {
                mibResults.Add((string)PMLGetValues[version9]);
            }
            if (PMLGetValues.ContainsKey(version10))
            {
                mibResults.Add((string)PMLGetValues[version10]);
            }
            if (PMLGetValues.ContainsKey(version11))
            {
                mibResults.Add((string)PMLGetValues[version11]);
            }
            if (PMLGetValues.ContainsKey(version12))
            {
                mibResults.Add((string)PMLGetValues[version12]);
            }
            if (PMLGetValues.ContainsKey(version13))
            {
                mibResults.Add((string)PMLGetValues[version13]);
            }
            if (PMLGetValues.ContainsKey(version14))
            {
                mibResults.Add((string)PMLGetValues[version14]);
            }
            if (PMLGetValues.ContainsKey(version15))
            {
                mibResults.Add((string)PMLGetValues[version15]);
            }
            if (PMLGetValues.ContainsKey(version16))
            {
                mibResults.Add((string)PMLGetValues[version16]);
            }
            // If none of the sixteen keys came back, the empty list makes the parser return an
            // empty string.
            return ExtractSub1Version(mibResults);
        }

        /// <summary>
        /// Splits each line on double quotes with empty pieces dropped, so FIRMID="SUB1" becomes
        /// [FIRMID=, SUB1]. Once the SUB1 marker is seen, the first later line such as
        /// FIRMVER="1.10" returns 1.10. A FIRMVER line before the marker is ignored, and if none
        /// follows the result is an empty string.
        /// </summary>
        private static string ExtractSub1Version(List<string> mibResults)
        {
            bool isFoundSub1 = false;

            foreach (var line in mibResults)
            {
                if (line == null) continue;
                string[] parts = line.Split(new[] { '"' }, StringSplitOptions.RemoveEmptyEntries);

                // Lines without both a key and a quoted value are skipped; for example FIRMVER=""
                // splits to just [FIRMVER=] because the empty value is dropped.
                if (parts.Length < 2)
                {
                    continue;
                }

                // The comparison is exact and case-sensitive with no trimming, so FIRMID = "SUB1"
                // written with spaces does not match.
                if (parts[0].Equals("FIRMID=") && parts[1].Equals("SUB1"))
                {
                    isFoundSub1 = true;
                }

                // The flag is not cleared by a later FIRMID line for another component, so the
                // next FIRMVER after the SUB1 marker is still returned.
                if (isFoundSub1)
                {
                    if (parts[0].Equals("FIRMVER="))
                    {
                        return parts[1];
                    }
                }
            }

            return "";
        }
    }
}

/*
 * DeviceProfile holds the identity and connection details of one device and runs blocking
 * DeviceSearcher calls on thread-pool tasks. Some of those calls write their results back into the
 * profile's own properties. Update searches again over USB or IPv4 using whichever identifier the
 * profile already has, copies the first match into the profile, and gives up after about ten
 * seconds. Equality compares serial numbers without regard to case, plus hardware or MAC
 * identifiers depending on the connection type. The hash code uses only the serial number, so
 * profiles that are equal always hash alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.Serialization.Json;
using System.Threading;

namespace DeployLib
{
    [Serializable]
    public class DeviceProfile : IEquatable<DeviceProfile>
    {
        public string ModelName { get; set; }
        public string SerialNumber { get; set; }
        public string Manufacturer { get; set; }
        public string Location { get; set; }
        public string FirmwareInformation { get; set; }
        public DeviceInterface Interface { get; set; }
        /// <summary>
        /// Starts empty, not null, so ToString masks nothing and ValidatePassword sends an empty
        /// string until a password is set. Only a successful ChangePassword updates it, and Update
        /// never overwrites it.
        /// </summary>
        public string DevicePassword { get; set; } = string.Empty;
        public bool? HasRtc { get; set; } = true;
        /// <summary>
        /// Stays at -1 until CheckJsonSchemaVersion or Update assigns the value reported by the
        /// device.
        /// </summary>
        public int JsonSchemaVersion { get; set; } = -1;
        public bool? PasswordProtected { get; set; }


        /// <summary>
        /// Null strings and a null Interface append nothing, so every separator is still written. A
        /// profile with only model M and serial S gives "M, S, , , , , -1, ". The password is never
        /// shown; a non-empty one appears as eight asterisks.
        /// </summary>
        public override string ToString()
        {
            var value = new StringBuilder();

            value.Append(this.ModelName);
            value.Append(", ");

            value.Append(this.SerialNumber);
            value.Append(", ");

            value.Append(this.Manufacturer);
            value.Append(", ");

            value.Append(this.Location);
            value.Append(", ");

            value.Append(this.FirmwareInformation);
            value.Append(", ");

            value.Append(this.Interface?.ToString());
            value.Append(", ");

            value.Append(this.JsonSchemaVersion.ToString());
            value.Append(", ");

            value.Append(string.IsNullOrEmpty(this.DevicePassword) ? string.Empty : "********");

            return value.ToString();
        }

        /// <summary>
        /// Moves the blocking check onto the thread pool. ConfigureAwait(false) means the caller's
        /// synchronization context is not needed to finish the await.
        /// </summary>
        public async Task<bool> CheckUsbPmlResponse()
        {
            return await Task.Run(() =>
            {
                return DeviceSearcher.CheckUsbPmlResponse(this);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The result is stored in JsonSchemaVersion on the pool thread before it is returned, so
        /// the profile and the returned value agree.
        /// </summary>
        public async Task<int> CheckJsonSchemaVersion()
        {
            return await Task.Run(() =>
            {
                this.JsonSchemaVersion = DeviceSearcher.CheckJsonSchemaVersion(this);
                return this.JsonSchemaVersion;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends the password currently held in DevicePassword. The result is nullable, so callers
        /// must handle a null as well as true and false.
        /// </summary>
        public async Task<bool?> ValidatePassword()
        {
            return await Task.Run(() =>
            {
                return DeviceSearcher.ValidatePassword(this, this.DevicePassword);
            }).ConfigureAwait(false);
        }

        public async Task<string> CheckFirmwareInformation()
        {
            return await Task.Run(() =>
            {
                this.FirmwareInformation = DeviceSearcher.CheckFirmwareInformation(this);
                return this.FirmwareInformation;
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// The local password is replaced only when the device reports true. A false or null result
        /// leaves DevicePassword unchanged.
        /// </summary>
        public async Task<bool?> ChangePassword(string newPassword)
        {
            return await Task.Run(() =>
            {
                var result = DeviceSearcher.ChangePassword(this, newPassword);
                if (result.HasValue && result.Value)
                {
                    this.DevicePassword = newPassword;
                }
                return result;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Connections other than USB and IPv4, including IPv6 and a null Interface, fall through
        /// to false without any search.
        /// </summary>
        public Task<bool> Update()
        {
            return Task.Run(() =>
            {
                if (this.Interface?.Connection == DeviceInterface.ConnectionType.USB)
                {
                    // For USB, the serial number is tried first and the model name second. If both
                    // are empty, a null target list is passed to the searcher.
                    var target = new List<KeyValuePair<string, DeviceSearcher.SearchTargetType>>();
                    if (!string.IsNullOrEmpty(this.SerialNumber))
                    {
                        target.Add(new KeyValuePair<string, DeviceSearcher.SearchTargetType>(this.SerialNumber, DeviceSearcher.SearchTargetType.SerialNumber));
                    }
                    else if (!string.IsNullOrEmpty(this.ModelName))
                    {
                        target.Add(new KeyValuePair<string, DeviceSearcher.SearchTargetType>(this.ModelName, DeviceSearcher.SearchTargetType.ModelName));
                    }
                    else
                    {
                        target = null;
                    }
                    // The event is set by the first match, and the token stops the search once the
                    // wait is over. Both are disposed when the block exits.
                    using (var mre = new ManualResetEvent(false))
                    using (var cts = new CancellationTokenSource())
                    {
                        var isSuccess = false;
                        var searcher = new DeviceSearcher();
                        searcher.SearchUSB((dev) =>
                        {
                            if (cts.IsCancellationRequested)
                            {
                                // timeout (multi found)
                                return;
                            }
                            // Every identifying field is replaced by the found device's values,
                            // including Interface, so the search keys used above can change.
                            this.ModelName = dev.ModelName;
                            this.Manufacturer = dev.Manufacturer;
                            this.SerialNumber = dev.SerialNumber;
                            this.Location = dev.Location;
                            this.FirmwareInformation = dev.FirmwareInformation;
                            this.HasRtc = dev.HasRtc;
                            this.JsonSchemaVersion = dev.JsonSchemaVersion;
                            this.PasswordProtected = dev.PasswordProtected;
                            this.Interface = dev.Interface;

                            isSuccess = true;
                            mre.Set();
                            return;
                        }, cts.Token, target);

                        // WaitOne returns on the first match or after 10000 ms. The result comes
                        // from isSuccess, not from WaitOne's return value.
                        mre.Reset();
                        mre.WaitOne(10000);
                        // Cancelling makes any match reported afterwards return early, so late
                        // results do not alter the profile.
                        cts.Cancel();
                        return isSuccess;
                    }

                }
                else if (this.Interface?.Connection == DeviceInterface.ConnectionType.Network_IPv4)
                {
                    // For IPv4 the keys are tried in this order: IP address, node name, MAC
                    // address, then serial number. If all are empty, the target list is null.
                    var target = new List<KeyValuePair<string, DeviceSearcher.SearchTargetType>>();
                    if (!string.IsNullOrEmpty(this.Interface.IPAddress))
                    {
                        target.Add(new KeyValuePair<string, DeviceSearcher.SearchTargetType>(this.Interface.IPAddress, DeviceSearcher.SearchTargetType.IPAddress));
                    }
                    else if (!string.IsNullOrEmpty(this.Interface.NodeName))
                    {
                        target.Add(new KeyValuePair<string, DeviceSearcher.SearchTargetType>(this.Interface.NodeName, DeviceSearcher.SearchTargetType.NodeName));
                    }
                    else if (!string.IsNullOrEmpty(this.Interface.MACAddress))
                    {
                        target.Add(new KeyValuePair<string, DeviceSearcher.SearchTargetType>(this.Interface.MACAddress, DeviceSearcher.SearchTargetType.MACAddress));
                    }
                    else if (!string.IsNullOrEmpty(this.SerialNumber))
                    {
                        target.Add(new KeyValuePair<string, DeviceSearcher.SearchTargetType>(this.SerialNumber, DeviceSearcher.SearchTargetType.SerialNumber));
                    }
                    else
                    {
                        target = null;
                    }
                    using (var mre = new ManualResetEvent(false))
                    using (var cts = new CancellationTokenSource())
                    {
                        var isSuccess = false;
                        var searcher = new DeviceSearcher();
                        searcher.SearchNetwork((dev) =>
                        {
                            if (cts.IsCancellationRequested)
                            {
                                // timeout (multi found)
                                return;
                            }
                            this.ModelName = dev.ModelName;
                            this.Manufacturer = dev.Manufacturer;
                            this.SerialNumber = dev.SerialNumber;
                            this.Location = dev.Location;
                            this.FirmwareInformation = dev.FirmwareInformation;
                            this.HasRtc = dev.HasRtc;
                            this.JsonSchemaVersion = dev.JsonSchemaVersion;
                            this.PasswordProtected = dev.PasswordProtected;
                            this.Interface = dev.Interface;

                            isSuccess = true;
                            mre.Set();
                            return;
                        }, cts.Token, target, 3000, 1, 3000, 3);

                        mre.Reset();

                        mre.WaitOne(10000);
                        cts.Cancel();
                        return isSuccess;
                    }
                }

                // Reached only when the connection is neither USB nor IPv4.
                return false;
            });
        }

        /// <summary>
        /// Any object that is not a DeviceProfile, including null, is unequal. Otherwise the typed
        /// overload decides.
        /// </summary>
        public override bool Equals(object obj)
        {
            var profile = obj as DeviceProfile;
            if (profile == null)
            {
                return false;
            }

            return this.Equals(profile);
        }

        public override int GetHashCode()
        {
            // A null serial hashes the same as an empty one. This fits Equals, because every
            // branch there requires the serial numbers to match case-insensitively.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(this.SerialNumber ?? string.Empty);
        }

        /// <summary>
        /// The branch is chosen from the argument's Interface, not this instance's. USB compares
        /// vendor ID, product ID and serial number. IPv4 and IPv6 compare MAC address and serial
        /// number. Any other case compares the serial number alone. For example, two USB profiles
        /// with the same IDs and serials "abc" and "ABC" are equal.
        /// </summary>
        public bool Equals(DeviceProfile profile)
        {
            // If parameter is null, return false.
            if (Object.ReferenceEquals(profile, null))
            {
                return false;
            }

            if (profile.Interface != null && profile.Interface.Connection == DeviceInterface.ConnectionType.USB)
            {
                return this.Interface?.VendorID == profile.Interface.VendorID
                    && this.Interface?.ProductID == profile.Interface.ProductID
                    && string.Equals(this.SerialNumber, profile.SerialNumber, StringComparison.OrdinalIgnoreCase);
            }
            else if (profile.Interface != null && (profile.Interface.Connection == DeviceInterface.ConnectionType.Network_IPv4 || profile.Interface.Connection == DeviceInterface.ConnectionType.Network_IPv6))
            {
                return string.Equals(this.Interface?.MACAddress, profile.Interface.MACAddress, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(this.SerialNumber, profile.SerialNumber, StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                return string.Equals(this.SerialNumber, profile.SerialNumber, StringComparison.OrdinalIgnoreCase);
            }
        }
    }

}

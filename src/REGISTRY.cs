/*
 * Reads state the service publishes as values under one HKLM key, each through a wrapper that
 * names the value and passes on a ref the caller has preset. A missing key, a missing value or any
 * failure leaves that ref as it was, so the preset serves as the default; failures are logged and
 * never thrown. Two private readers do the work, one for strings and one for numbers. Each opens
 * the key afresh on every call, so a value changed or deleted since the last read shows at once.
 */
using System;
using Microsoft.Win32;

namespace KAPSApi
{
    /// <summary>
    /// Reads the state the service publishes under HKEY_LOCAL_MACHINE\SOFTWARE\K-APS. A getter
    /// writes through its ref only when the value is there; otherwise the ref keeps what it held.
    /// </summary>
    class REGISTRY
    {
        private const string KeyPath = @"SOFTWARE\K-APS";

        private static void GetRegistryString(string name, ref string value)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyPath))
                {
                    // OpenSubKey gives null when the key is absent, which is handled like an
                    // absent value.
                    object o = (key == null) ? null : key.GetValue(name);
                    // A value that is not a string fails the cast, which is caught and logged with
                    // the ref untouched.
                    if (o != null)
                        value = (string)o;
                }
            }
            catch (Exception e)
            {
                DEBUG.LogException("REGISTRY.GetRegistryString(" + name + ")", e);
            }
        }

        /// <summary>
        /// REG_QWORD, or a REG_DWORD read as unsigned.
        /// </summary>
        private static void GetRegistryULong(string name, ref ulong value)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyPath))
                {
                    object o = (key == null) ? null : key.GetValue(name);
                    // A REG_DWORD comes back as int; going through uint keeps its 32 bits, so a
                    // stored -1 reads as 4294967295 rather than ulong.MaxValue.
                    if (o is int)
                        value = (uint)(int)o;
                    else if (o != null)
                        value = unchecked((ulong)(long)o);
                }
            }
            catch (Exception e)
            {
                DEBUG.LogException("REGISTRY.GetRegistryULong(" + name + ")", e);
            }
        }

        internal static void GetRegistryNumWifiAdapters(ref ulong value) { GetRegistryULong("NumWifiAdapters", ref value); }
        internal static void GetRegistrySystemGuid(ref string value) { GetRegistryString("SystemGuid", ref value); }
        internal static void GetRegistryPIEAPIStatusString(ref string value) { GetRegistryString("PIEAPIStatus", ref value); }
        internal static void GetRegistryDBSPrimaryAdapterGuid(ref string value) { GetRegistryString("DBSPrimaryAdapterGuid", ref value); }
        internal static void GetProfiledNetworksJson(ref string value) { GetRegistryString("ProfiledNetworksJson", ref value); }
        internal static void GetRegistryBootCounter(ref ulong value) { GetRegistryULong("BootCounter", ref value); }
        internal static void GetRegistryPIEAPIVersion(ref ulong value) { GetRegistryULong("PIEAPIVersion", ref value); }
        internal static void GetRegistryUsingDriverScoring(ref ulong value) { GetRegistryULong("UsingDriverScoring", ref value); }
        internal static void GetRegistryPIEAPIVersionMINIMUM(ref ulong value) { GetRegistryULong("PIEAPIVersionMINIMUM", ref value); }
        internal static void GetRegistryAPScoreMaxDefault(ref ulong value) { GetRegistryULong("APScoreMaxDefault", ref value); }
        internal static void GetRegistryAPScoreMaxDefault_AC(ref ulong value) { GetRegistryULong("APScoreMaxDefault_AC", ref value); }
        internal static void GetRegistryAPScoreMaxDefault_Mid_AC(ref ulong value) { GetRegistryULong("APScoreMaxDefault_Mid_AC", ref value); }
        internal static void GetRegistryAPScoreMaxDefault_Low_AC(ref ulong value) { GetRegistryULong("APScoreMaxDefault_Low_AC", ref value); }
    }
}

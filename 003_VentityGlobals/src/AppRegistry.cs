/*
 * Persists license-related values as strings under the current user's SOFTWARE key named after
 * Application.ProductName, with each value name upper-cased, so "LastChk" is stored as "LASTCHK".
 * Typed properties wrap ReadReg and WriteReg through small converters, and any value that is
 * missing, unreadable or unparsable reads back as null. StartEval is stored as the long from
 * DateTime.ToBinary, which keeps the ticks and the Kind. LastCheck uses a text round trip through
 * ToString and TryParse.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace VentityGlobals
{
    public static class AppRegistry
    {
        public static string LicenseFile { get => ReadReg("LicenseFile");
            set => WriteReg("LicenseFile", value); }
        public static DateTime? LastCheck { get => ReadDateTime("LastChk");
            set => WriteDateTime("LastChk", value.Value); }
        public static string VentityEnKey { get => ReadReg("VentityEnKey");
            set => WriteReg("VentityEnKey", value); }
        public static string EvalKey { get => ReadReg("VentityKey");
            set => WriteReg("VentityKey", value); }
        public static int? VentitySerialNo { get => ReadInt("VentitySerialNo");
            set => WriteInt("VentitySerialNo", value.Value); }
        public static DateTime? StartEval { get => ReadBinaryDateTime("StartEval");
            set => WriteBinaryDateTime("StartEval", value.Value); }

        private static int? ReadInt(string keyName)
        {
            // A missing value yields null from ReadReg; TryParse fails on null, so the result is
            // null rather than 0.
            if (!int.TryParse(ReadReg(keyName), out int retVal))
                return null;
            return retVal;
        }

        private static void WriteInt(string keyName, int value)
        {
            WriteReg(keyName, value.ToString());
        }

        private static DateTime? ReadBinaryDateTime(string keyName)
        {
            if (!long.TryParse(ReadReg(keyName), out long val))
                return null;
            // Rebuilds the exact DateTime, including its Kind, from the long written by
            // WriteBinaryDateTime.
            return DateTime.FromBinary(val);
        }

        private static void WriteBinaryDateTime(string keyName, DateTime value)
        {
            WriteReg(keyName, value.ToBinary().ToString());
        }

        private static DateTime? ReadDateTime(string keyName)
        {
            // Parsed with the current culture, which is the same culture WriteDateTime formats
            // with.
            if (!DateTime.TryParse(ReadReg(keyName), out DateTime val))
                return null;
            return val;
        }

        private static void WriteDateTime(string keyName, DateTime value)
        {
            WriteReg(keyName, value.ToString());
        }

        private static string ReadReg(string keyName)
        {
            RegistryKey Key;

            // Opening the registry key
            Key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\" + Application.ProductName);

            // If the RegistrKey exists I get its value
            // or null is returned.

            try
            {
                // Returns null when the key is absent (Key is null) or the value is absent; the
                // catch also turns failures such as a non-string value into null.
                return (string)Key?.GetValue(keyName.ToUpper());
            }
            catch (Exception)
            {
                return null;
            }
        }


        private static void WriteReg(string keyName, object value)
        {
            RegistryKey Key;

            // Creating the RegistryKey
            Key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\" + Application.ProductName,
                RegistryKeyPermissionCheck.ReadWriteSubTree);

            // Save the value
            Key?.SetValue(keyName.ToUpper(), value);
        }
    }
}

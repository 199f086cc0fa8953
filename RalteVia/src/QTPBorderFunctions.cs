/*
 * Derives a machine-bound product key from the processor ID and compares entered keys against it.
 * GetSerialNumber takes the first processor ID reported by WMI, reverses it, swaps its halves,
 * hashes it with MD5 and keeps at most 16 hex characters. GetProductKey hashes that serial again
 * with a half order that depends on the license type, then formats the first 16 hex characters as
 * four dash-separated groups. isValid recomputes the key on every call and compares it with the
 * given or stored key. Stored registration values are read from HKEY_CURRENT_USER.
 */
using System;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using NCalc;

namespace RalteVia
{
    /// <summary>
    /// Product key and registration functions.
    /// </summary>
    /// 
    public class QTPBorderFunctions
    {
        public bool isValid(string KeyToTest, LicenseType lType)
        {
            // An empty key is replaced by the stored ProductKey value. A null KeyToTest throws at
            // ToUpper below.
            if (KeyToTest == "")
                KeyToTest = GetRegistryProductKeyValue();

            // Both sides are uppercased and stripped of dashes, so "abcd-efgh-ijkl-mnop" matches
            // "ABCDEFGHIJKLMNOP".
            string ProductKey = GetProductKey(lType).ToUpper().Replace("-", "");
            string ProductKeyClean = KeyToTest.ToUpper().Replace("-", "");
            if (ProductKey.ToUpper() == ProductKeyClean.ToUpper())
                return true;
            else
                return false;
        }
        public string GetSerialNumber()
        {
            string SerialNumber = "";
            try
            {
                // A null result from a failed WMI query makes the foreach throw, and the catch
                // returns "Error".
                string[] MotherBoard = ComputerProcessorId();

                // Only the first processor ID is used, because the loop returns on its first pass.
                foreach (string sCPUInfo in MotherBoard)
                {
                    string sCPUInfo2 = string.Empty;
                    // Reverses the ID: "ABCD" becomes "DCBA".
                    for (int i = sCPUInfo.Length - 1; i >= 0; i--)
                    {
                        sCPUInfo2 += sCPUInfo[i];
                    }
                    string temp1 = sCPUInfo2.Substring(0, (int)(sCPUInfo2.Length / 2));
                    string temp2 = sCPUInfo2.Substring((int)(sCPUInfo2.Length / 2), sCPUInfo2.Length - (int)(sCPUInfo2.Length / 2));
                    // Swaps the halves: "DCBA" becomes "BADC". For odd lengths the second half is
                    // the longer one, e.g. length 5 splits 2 + 3.
                    sCPUInfo2 = temp2 + temp1;
                    int x = sCPUInfo2.Length - 1;
                    // Keeps one character fewer than the ID length, capped at 16: a 10-character
                    // ID keeps 9 hash characters. An empty ID gives -1, Substring throws, and the
                    // result is "Error".
                    if (x > 16) x = 16;
                    sCPUInfo2 = GetMd5SumSerial(sCPUInfo2).Substring(0, x);
                    SerialNumber = string.Format("{0}", sCPUInfo2);
                    return SerialNumber;
                }

                // Reached only when WMI reports no processors.
                SerialNumber = "Serial - !!! ERROR  !!!";
            }
            catch
            {
                return "Error";
            }

            return SerialNumber;
        }
        #region Register functions
        public string RegisteredTo
        {
            get
            {
                string st = string.Empty;
                if (isValid(GetProductKey(LicenseType.Pro), LicenseType.Pro) 
                    || isValid(GetProductKey(LicenseType.ProAndEditor), LicenseType.ProAndEditor))
                { 
                    // Registry.GetValue returns the default "Not Registered" when the value is
                    // missing but null when the key is missing, and Convert.ToString turns null
                    // into "".
                    st = System.Convert.ToString(Registry.GetValue("HKEY_CURRENT_USER\\Software\\VelviTecPro\\Registration", "Registered To", "Not Registered")); 
                }
                else
                    st = "Not Registered";
                return st;
            }
        }
        private string GetRegistryProductKeyValue()
        {
            // "NA" when the value is missing; "" when the Registration key itself is missing.
            string rckey = System.Convert.ToString(Registry.GetValue("HKEY_CURRENT_USER\\Software\\VelviTecPro\\Registration", "ProductKey", "NA"));
            return rckey;
        }
        public string[] ComputerProcessorId()
        {
            try
            {
                // One ID per Win32_Processor object. Any failure, including a null ProcessorID
                // whose ToString throws, yields null.
                return new ManagementObjectSearcher("Select ProcessorID from Win32_Processor")
                            .Get()
                            .OfType<ManagementObject>()
                            .Select(o => o["ProcessorID"].ToString())
                            .ToArray();
            }
            catch { return null; }
        }
        public string GetProductKey(LicenseType lType)
        {
            // GetMd5Sum always returns 32 hex characters, so formatting always takes the
            // 16-character branch.
            string ProductKey = GetMd5Sum(GetSerialNumber(), lType);
            ProductKey = MyFormatProductKey(ProductKey);
            return ProductKey;
        }
        public string MyFormatProductKey(string ProductKey)
        {
            string FormatedKey = string.Empty;
            // Example: "0123456789ABCDEF…" becomes "0123-4567-89AB-CDEF". Input shorter than 16
            // characters gives the error text.
            if (ProductKey.Length >= 16)
            {
                FormatedKey = ProductKey.Substring(0, 4);
                FormatedKey += "-";
                FormatedKey += ProductKey.Substring(4, 4);
                FormatedKey += "-";
                FormatedKey += ProductKey.Substring(8, 4);
                FormatedKey += "-";
                FormatedKey += ProductKey.Substring(12, 4);
            }
            else
                return "Error With Product Key";
            return FormatedKey;
        }
        public static string GetMd5Sum(string str, LicenseType lType)
        {
            string sCPUInfo2 = string.Empty;
            // Convert the input string to a byte array and compute the hash.
            for (int i = str.Length - 1; i >= 0; i--)
            {
                sCPUInfo2 += str[i];
            }
            string temp1 = sCPUInfo2.Substring(0, (int)(sCPUInfo2.Length / 2));
            string temp2 = sCPUInfo2.Substring((int)(sCPUInfo2.Length / 2), sCPUInfo2.Length - (int)(sCPUInfo2.Length / 2));
            // Pro keeps the reversed halves in place, while every other license type swaps them,
            // so each machine gets different keys per license type.
            if (lType == LicenseType.Pro)
                sCPUInfo2 = temp1 + temp2;
            else
                sCPUInfo2 = temp2 + temp1;

            System.Text.Encoder enc = System.Text.Encoding.Unicode.GetEncoder();
            // UTF-16 little-endian, two bytes per character, the same bytes
            // Encoding.Unicode.GetBytes would produce.
            byte[] unicodeText = new byte[sCPUInfo2.Length * 2];
            enc.GetBytes(sCPUInfo2.ToCharArray(), 0, sCPUInfo2.Length, unicodeText, 0, true);

            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] result = md5.ComputeHash(unicodeText);

            // Build the final string by converting each byte
            // into hex and appending it to a StringBuilder.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < result.Length; i++)
            {
                // Two uppercase hex digits per byte, 32 characters for MD5's 16 bytes.
                sb.Append(result[i].ToString("X2"));
            }
            // Return the MD5 hash.
            return sb.ToString();
        }
        /// <summary>
        /// Always swaps halves, so it gives the same hash GetMd5Sum gives for any non-Pro license
        /// type.
        /// </summary>
        public static string GetMd5SumSerial(string str)
        {
            string sCPUInfo2 = string.Empty;
            // Convert the input string to a byte array and compute the hash.
            for (int i = str.Length - 1; i >= 0; i--)
            {
                sCPUInfo2 += str[i];
            }
            string temp1 = sCPUInfo2.Substring(0, (int)(sCPUInfo2.Length / 2));
            string temp2 = sCPUInfo2.Substring((int)(sCPUInfo2.Length / 2), sCPUInfo2.Length - (int)(sCPUInfo2.Length / 2));

            sCPUInfo2 = temp2 + temp1;

            System.Text.Encoder enc = System.Text.Encoding.Unicode.GetEncoder();
            byte[] unicodeText = new byte[sCPUInfo2.Length * 2];
            enc.GetBytes(sCPUInfo2.ToCharArray(), 0, sCPUInfo2.Length, unicodeText, 0, true);

            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] result = md5.ComputeHash(unicodeText);

            // Build the final string by converting each byte
            // into hex and appending it to a StringBuilder.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < result.Length; i++)
            {
                sb.Append(result[i].ToString("X2"));
            }
            // Return the MD5 hash.
            return sb.ToString();
        }
        #endregion
    }
}

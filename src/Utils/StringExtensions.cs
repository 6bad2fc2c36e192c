/*
 * Reversible protection for stored setting strings. Encode protects the UTF-8 bytes with Windows
 * DPAPI for the current user and returns Base64. Decode reverses this, and when DPAPI rejects the
 * data it tries a DES decryption instead. Null and empty strings pass through both unchanged.
 */
using System.Security.Cryptography;
using System.Text;

namespace ElraVio.Vcp.Utils
{
    public static class StringExtensions
    {
        public static string Encode(this string str)
        {
            if(string.IsNullOrEmpty(str))
            {
                return str;
            }
            try
            {
                byte[] buffer = Encoding.UTF8.GetBytes(str);
                // CurrentUser scope means only the same Windows user account can unprotect the
                // result.
                return System.Convert.ToBase64String(ProtectedData.Protect(buffer, null, DataProtectionScope.CurrentUser));
            }
            catch (System.FormatException)
            { 
                return null;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        public static string Decode(this string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            byte[] key = { 1, 2, 3, 4, 5, 6, 7, 8 };
            byte[] IV = { 8, 7, 6, 5, 4, 3, 2, 1 };

            var cryptoProvider = new DESCryptoServiceProvider();
            var decryptor = cryptoProvider.CreateDecryptor(key, IV);
            try
            {
                byte[] buffer = System.Convert.FromBase64String(str);
                byte[] transformed;
                try
                {
                    // DPAPI is tried first; only a CryptographicException moves on to the DES
                    // path.
                    transformed = ProtectedData.Unprotect(buffer, null, DataProtectionScope.CurrentUser);
                }
                catch (CryptographicException)
                {
                    // a value stored before under the fixed DES key
                    transformed = decryptor.TransformFinalBlock(buffer, 0, buffer.Length);
                }
                return Encoding.UTF8.GetString(transformed);

            } 
            catch (System.FormatException)
            {
                // Malformed Base64 makes FromBase64String throw FormatException, which is reported
                // as null. Other failures, including a failed DES fallback, propagate.
                return null;
            }
            catch (System.Exception)
            {
                throw;
            }
        }
    }
}

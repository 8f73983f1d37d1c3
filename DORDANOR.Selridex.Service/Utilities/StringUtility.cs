/*
 * Encrypts and decrypts password text, and chooses between old and new field values for display.
 * Encrypt and Decrypt derive both the AES key and the IV from the caller's security key with
 * Rfc2898DeriveBytes and a fixed salt. So a value only decrypts with the same key it was encrypted
 * with. Plain text is handled as UTF-16 bytes, and cipher text as Base64.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DORDANOR.Selridex.Service.Utilities
{
    class StringUtility
    {
        public static string Encrypt(string clearText, string securityKey)
        {
            byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);

            using (var encryptor = Aes.Create())
            {
                var pdb = new Rfc2898DeriveBytes(securityKey, Encoding.UTF8.GetBytes("<SALT_PLACEHOLDER>"));
                // When Aes.Create returns null, the input comes back unchanged and is not
                // encrypted.
                if (encryptor == null) return clearText;

                // The first 32 derived bytes form the AES-256 key and the next 16 form the IV.
                // Decrypt must draw them in the same order to get matching values.
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(clearBytes, 0, clearBytes.Length);
                        // Closing the CryptoStream writes the final padded block, so it must come
                        // before ms.ToArray.
                        cs.Close();
                    }
                    clearText = Convert.ToBase64String(ms.ToArray());
                }
            }
            return clearText;
        }

        public static string Decrypt(string cipherText, string securityKey)
        {
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            using (var encryptor = Aes.Create())
            {
                var pdb = new Rfc2898DeriveBytes(securityKey, Encoding.UTF8.GetBytes("<SALT_PLACEHOLDER>"));
                if (encryptor == null) return cipherText;

                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(cipherBytes, 0, cipherBytes.Length);
                        cs.Close();
                    }
                    // The bytes are decoded as UTF-16 to match the encoding that Encrypt used.
                    cipherText = Encoding.Unicode.GetString(ms.ToArray());
                }
            }
            return cipherText;
        }

        /// <summary>
        /// With isOtherValue, the new value wins, and "[NULL]" stands in when it is empty.
        /// Otherwise: both empty gives "[NULL]", an empty side gives the other side, and values
        /// equal ignoring case keep the current value. So "Abc" against "abc" gives "Abc", while
        /// "Abc" against "xyz" gives "xyz".
        /// </summary>
        public static string CompareValue(string currentValue, string newValue, bool isOtherValue)
        {
            var value = currentValue;

            if(isOtherValue)
            {
                value = string.IsNullOrEmpty(newValue) ? "[NULL]" : newValue;
            } else {
                value = string.IsNullOrEmpty(currentValue) ? string.IsNullOrEmpty(newValue) ? "[NULL]" : newValue : 
                    string.IsNullOrEmpty(newValue) ? currentValue : 
                    currentValue.ToLower() == newValue.ToLower() ? currentValue : newValue;
            }

            return value;
        }
    }
}

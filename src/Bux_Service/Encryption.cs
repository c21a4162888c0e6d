/*
 * Computes an MD5 digest of a string's UTF-8 bytes and returns it as uppercase hex text; Encrypt
 * is the public entry and passes through getStringHash to getHash.
 */
using System;

namespace CaldeDor
{
    public class Encryption
    {
        private static string getStringHash(string value)
        {            
            Byte[] buf = System.Text.Encoding.UTF8.GetBytes(value);
            System.IO.Stream stream = new System.IO.MemoryStream(buf);
            return getHash(stream); //Зашифрованная строка. MD5
        }
        private static string getHash(System.IO.Stream st)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] md5data = md5.ComputeHash(st);
            string str = "";
            for (int i = 0; i < md5data.Length; i++)
            {
                // X1 sets a minimum of one digit, so byte 0x0A gives "A" and 0xFF gives "FF"; the
                // joined result is 16 to 32 characters long.
                str += String.Format("{0:X1}", md5data[i]);
            }
            return str;
        }
        public string Encrypt(string value)
        {
            return getStringHash(value);
        }
    }
}

using System;

namespace CaldeDor
{
    public class Encryption
    {
        private static string pinTypesHash(string value)
        {            
            Byte[] buf = System.Text.Encoding.UTF8.GetBytes(value);
            System.IO.Stream stream = new System.IO.MemoryStream(buf);
            string retval = getHash(stream); //Зашифрованная строка. MD5
            return retval;
        }
        private static string getHash(System.IO.Stream st)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider hasheer2 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] md5data = hasheer2.ComputeHash(st);
            string str = "";
            for (int i = 0; i < md5data.Length; i++)
            {
                str += String.Format("{0:X1}", md5data[i]);
            }
            return str;
        }
        public string Encrypt(string value)
        {
            return pinTypesHash(value);
        }
    }
}

/*
 * Hashes a string with MD5 and returns the digest as lowercase hex.
 */
using System.Text;
using System.Security.Cryptography;


namespace DrariLin.Core.Util
{
    public class Encryption
    {
        private Encryption() { }

        public static string StringToMd5Hash(string inputString) { 
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] bs = Encoding.ASCII.GetBytes(inputString);
            bs = md5.ComputeHash(bs);
            StringBuilder s = new StringBuilder();
            for(int i =0; i< bs.Length;i++){
                // x2 writes each byte as two lowercase hex digits, so the 16-byte digest becomes
                // 32 characters.
                s.AppendFormat("{0:x2}", bs[i]);
            }
            return s.ToString();
        }
    }
}

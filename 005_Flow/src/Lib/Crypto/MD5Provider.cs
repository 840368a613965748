/*
 * Computes the 16-byte MD5 digest of a file's contents, reusing one hasher instance for every file
 * hashed through this provider.
 */
using System.IO;
using System.Windows;
using System.Security.Cryptography;
using Flow.Lib.Helpers;
using Flow.Lib.Persister;



namespace Flow.Lib.Crypto
{
    public class MD5Provider
    {
        private MD5CryptoServiceProvider m_md5Provider;

        public MD5Provider()
        {
            this.m_md5Provider = new MD5CryptoServiceProvider(); 
        }

        public byte[] HashFile(string file)
        {
            // FileShare.ReadWrite lets the file be hashed while another process still has it open
            // for reading or writing.
            FileStream _fs = new FileStream (file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            byte[] _hash = this.m_md5Provider.ComputeHash(_fs);

            _fs.Close(); 

            return _hash; 

        }

     }


}

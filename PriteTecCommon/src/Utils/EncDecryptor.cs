/*
 * Password-based TripleDES encryption of byte arrays, with string overloads that go through UTF-8
 * and Base64. Both key and IV come from the MD5 hash of the password's ASCII bytes. The byte
 * overloads catch every exception and report failure as an empty array from Encrypt and null from
 * Decrypt.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace PriteTec.Common.Utils
{
    public class EncDecryptor
    {
        public static byte[] Encrypt(byte[] input, string password)
        {
            try
            {
                TripleDESCryptoServiceProvider TripleDES = new TripleDESCryptoServiceProvider();
                MD5CryptoServiceProvider MD5 = new MD5CryptoServiceProvider();

                // ASCII encoding turns characters outside ASCII into '?' before hashing.
                byte[] key = MD5.ComputeHash(ASCIIEncoding.ASCII.GetBytes(password));
                byte[] iv = MD5.ComputeHash(ASCIIEncoding.ASCII.GetBytes(password));

                return Transform(input, TripleDES.CreateEncryptor(key, iv));
            }
            catch (Exception)
            {
                return new byte[0];
            }
        }

        public static byte[] Decrypt(byte[] input, string password)
        {
            try
            {
                TripleDESCryptoServiceProvider TripleDES = new TripleDESCryptoServiceProvider();
                MD5CryptoServiceProvider MD5 = new MD5CryptoServiceProvider();

                byte[] key = MD5.ComputeHash(ASCIIEncoding.ASCII.GetBytes(password));
                byte[] iv = MD5.ComputeHash(ASCIIEncoding.ASCII.GetBytes(password));

                return Transform(input, TripleDES.CreateDecryptor(key, iv));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string Encrypt(string text, string password)
        {
            // A failure inside the byte overload yields an empty array, so the Base64 result is
            // empty too.
            return Convert.ToBase64String(Encrypt(UTF8Encoding.UTF8.GetBytes(text), password));
        }

        public static string Decrypt(string text, string password)
        {
            // Base64 decoding runs outside the byte overload's try, so malformed text throws
            // FormatException here. A wrong password usually fails the padding check and returns
            // null.
            byte[] buff = Decrypt(Convert.FromBase64String(text), password);
            return buff == null ? null : UTF8Encoding.UTF8.GetString(buff);
        }

        private static byte[] Transform(byte[] input, ICryptoTransform CryptoTransform)
        {
            MemoryStream memStream = new MemoryStream();
            CryptoStream cryptStream = new CryptoStream(memStream, CryptoTransform, CryptoStreamMode.Write);
            cryptStream.Write(input, 0, input.Length);
            // FlushFinalBlock pads and writes the last block; without it the trailing bytes would
            // be missing from memStream.
            cryptStream.FlushFinalBlock();
            memStream.Position = 0;
            byte[] result = new byte[Convert.ToInt32(memStream.Length)];
            memStream.Read(result, 0, result.Length);
            memStream.Close();
            cryptStream.Close();

            return result;
        }
    }
}

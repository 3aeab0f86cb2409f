// Stand-in for the maker's COSystemLib framework: the helpers that MessageLib calls. Encrypt and
// Decrypt are AES with a key of this stand-in's own.
using System;
using System.Security.Cryptography;
using System.Text;

namespace COSystemLib
{
    public static class PublicFuction
    {
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("COSystemLib stub");

        public static string Encrypt(string Text)
        {
            return Crypt(Text, true);
        }

        /// <exception cref="FormatException">or CryptographicException: Text was not made by Encrypt</exception>
        public static string Decrypt(string Text)
        {
            return Crypt(Text, false);
        }

        private static string Crypt(string Text, bool Encrypting)
        {
            if (string.IsNullOrEmpty(Text))
                return string.Empty;
            using (Aes Cipher = Aes.Create())
            using (ICryptoTransform Transform = Encrypting ? Cipher.CreateEncryptor(Key, Key) : Cipher.CreateDecryptor(Key, Key))
            {
                byte[] Input = Encrypting ? Encoding.UTF8.GetBytes(Text) : Convert.FromBase64String(Text);
                byte[] Output = Transform.TransformFinalBlock(Input, 0, Input.Length);
                return Encrypting ? Convert.ToBase64String(Output) : Encoding.UTF8.GetString(Output);
            }
        }

        /// <returns>0 for null, DBNull or no number</returns>
        public static long CNullToInt64(object Value)
        {
            long Number;
            return Value != null && long.TryParse(Value.ToString(), out Number) ? Number : 0;
        }

        /// <returns>DateTime.MinValue for no date</returns>
        public static DateTime CNullToDate(object Value)
        {
            DateTime Date;
            return Value != null && DateTime.TryParse(Value.ToString(), out Date) ? Date : DateTime.MinValue;
        }
    }
}

/*
 * Computes a SHA-256 digest step by step over the UTF-8 text of the ints and strings passed to
 * update, and getDigest returns it as lowercase hex. Every update must come before the first
 * getDigest, because that call finalizes the hash. Nothing separates one input from the next, so
 * update(1) then update(23) hashes the same bytes as update("123").
 */
using System;
using System.Text;
using System.Security.Cryptography;



namespace Saxon.Impl.Helpers
{
    public class DigestMaker
    {
        private string hexDigest;
        private readonly SHA256 _digest;

        public DigestMaker()
        {
            _digest = SHA256.Create();
        }


        public void update(int value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value.ToString());
            _digest.TransformBlock(bytes, 0, bytes.Length, bytes, 0);
        }

        public void update(String value)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            _digest.TransformBlock(bytes, 0, bytes.Length, bytes, 0);
        }

        public String getDigest()
        {
            if (hexDigest == null)
            {
                var newBytes = Encoding.UTF8.GetBytes("");
                // Finishes the hash with an empty last block. The hex text is cached in hexDigest,
                // so later calls return the same string and never touch the finished transform
                // again.
                _digest.TransformFinalBlock(newBytes, 0, 0);
                byte[] hashBytes = _digest.Hash; //get back the transformed bytes

                StringBuilder hex = new StringBuilder(hashBytes.Length * 2);
                foreach (byte b in hashBytes)
                {
                    hex.AppendFormat("{0:x2}", b);
                }
                hexDigest = hex.ToString();
            }
            return hexDigest;
        }

    }
}

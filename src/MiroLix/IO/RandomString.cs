/*
 * Builds a string of the given length by drawing each character from alphabet with a cryptographic
 * random number generator.
 */
using System;
using System.Security.Cryptography;

namespace MiroLix.IO
{
    /// <summary>
    /// ランダムな文字列を作ります
    /// </summary>
    public static class RandomString
    {
        /// <param name="length">文字数</param>
        /// <param name="alphabet">使う文字</param>
        public static string Create(int length, string alphabet)
        {
            // A length of 0 gives "" without drawing any bytes.
            char[] result = new char[length];
            byte[] data = new byte[4];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                for (int i = 0; i < length; i++)
                {
                    rng.GetBytes(data);
                    // Four fresh random bytes make a uint, which is reduced modulo the alphabet
                    // length. With alphabet "abc", the value 7 gives index 1, which is 'b'.
                    result[i] = alphabet[(int)(BitConverter.ToUInt32(data, 0) % (uint)alphabet.Length)];
                }
            }
            return new string(result);
        }
    }
}

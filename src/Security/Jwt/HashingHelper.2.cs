/*
 * Password and salted-hash helpers. CreatePasswordHash and VerifyPasswordHash work as a pair: the
 * first creates an HMAC-SHA512 with a fresh random key, keeps that key as the salt and hashes the
 * UTF-8 password bytes; the second rebuilds the HMAC from the stored salt and compares the result
 * byte by byte. CompareByteArrays and GenerateSaltedHash form a separate SHA-256 path over the
 * password bytes followed by the salt bytes.
 */
using System.Security.Cryptography;
using System.Text;

namespace Dashboard.Backend.BLL.Security.Jwt
{
    public class HashingHelper
    {
        public static void CreatePasswordHash(string password, out byte[] passwordHash, out byte[] passwordSalt)
        {
            using (var hmac = new HMACSHA512())
            {
                passwordSalt = hmac.Key;
                passwordHash = hmac.ComputeHash(Encoding.UTF8.GetBytes(password));
            }
        }

        /// <summary>
        /// Returns false at the first differing byte. The loop runs over the 64-byte computed hash,
        /// so passwordHash must hold at least 64 bytes.
        /// </summary>
        public static bool VerifyPasswordHash(string password, byte[] passwordHash, byte[] passwordSalt)
        {
            using (var hmac = new HMACSHA512(passwordSalt))
            {
                var computedHash = hmac.ComputeHash(Encoding.UTF8.GetBytes(password));

                for (var i = 0; i < computedHash.Length; i++)
                {
                    if (computedHash[i] != passwordHash[i])
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The length check comes first, so arrays of different sizes return false before any
        /// indexing; arrays of equal length are compared element by element.
        /// </summary>
        public static bool CompareByteArrays(byte[] array1, byte[] array2)
        {
            if (array1.Length != array2.Length)
            {
                return false;
            }

            for (int i = 0; i < array1.Length; i++)
            {
                if (array1[i] != array2[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Copies plainText and then salt into one buffer and returns its 32-byte SHA-256 digest;
        /// for example, 3 plain bytes and 2 salt bytes give a 5-byte buffer with the salt at
        /// indexes 3 and 4.
        /// </summary>
        public static byte[] GenerateSaltedHash(byte[] plainText, byte[] salt)
        {
            HashAlgorithm algorithm = new SHA256Managed();

            byte[] plainTextWithSaltBytes =
              new byte[plainText.Length + salt.Length];

            for (int i = 0; i < plainText.Length; i++)
            {
                plainTextWithSaltBytes[i] = plainText[i];
            }
            for (int i = 0; i < salt.Length; i++)
            {
                plainTextWithSaltBytes[plainText.Length + i] = salt[i];
            }

            return algorithm.ComputeHash(plainTextWithSaltBytes);
        }
    }
}

/*
 * Password and byte hashing helpers. CreatePasswordHash and VerifyPasswordHash form a pair: the
 * random HMAC-SHA512 key made at creation is kept as the salt and reused as the key at
 * verification. CompareByteArrays and GenerateSaltedHash form a separate path that appends a salt
 * to the input and hashes with SHA-256.
 */
using System.Security.Cryptography;
using System.Text;

namespace Dashboard.Backend.BLL.Security.Jwt
{
    public class HashingHelper
    {
        /// <summary>
        /// The parameterless HMACSHA512 constructor makes a random key, so two calls with the same
        /// password give different salts and hashes. The output is 64 bytes.
        /// </summary>
        public static void CreatePasswordHash(string password, out byte[] passwordHash, out byte[] passwordSalt)
        {
            using (var hmac = new System.Security.Cryptography.HMACSHA512())
            {
                passwordSalt = hmac.Key;
                passwordHash = hmac.ComputeHash(System.Text.Encoding.UTF8.GetBytes(password));
            }
        }

        /// <summary>
        /// This recomputes the HMAC with the stored salt as the key and returns false at the first
        /// differing byte. The loop runs over the computed hash's length.
        /// </summary>
        public static bool VerifyPasswordHash(string password, byte[] passwordHash, byte[] passwordSalt)
        {
            using (var hmac = new System.Security.Cryptography.HMACSHA512(passwordSalt))
            {
                var computedHash = hmac.ComputeHash(System.Text.Encoding.UTF8.GetBytes(password));
                for (int i = 0; i < computedHash.Length; i++)
                {
                    if (computedHash[i] != passwordHash[i])
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// The length check comes first, so arrays of different lengths return false without
        /// indexing.
        /// </summary>
        public static bool CompareByteArrays(byte[] array1, byte[] array2)
        {
            if (array1.Length != array2.Length)
                return false;

            for (var i = 0; i < array1.Length; i++)
            {
                if (array1[i] != array2[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The salt bytes follow the plain text. A 3-byte text and a 2-byte salt give a 5-byte
        /// buffer with the salt at indexes 3 and 4, hashed into 32 bytes.
        /// </summary>
        public static byte[] GenerateSaltedHash(byte[] plainText, byte[] salt)
        {

            HashAlgorithm algorithm = new SHA256Managed();

            var plainTextWithSaltBytes = new byte[plainText.Length + salt.Length];

            for (var i = 0; i < plainText.Length; i++)
            {
                plainTextWithSaltBytes[i] = plainText[i];
            }

            for (var i = 0; i < salt.Length; i++)
            {
                plainTextWithSaltBytes[plainText.Length + i] = salt[i];
            }

            return algorithm.ComputeHash(plainTextWithSaltBytes);

        }
    }
}

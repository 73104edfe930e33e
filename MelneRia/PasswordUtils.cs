using System;
using System.Security.Cryptography;
using System.Text;

namespace MelneRia
{
    public static class PasswordUtils
    {
        /// <summary>
        /// SHA-256 of the UTF-8 bytes of seed followed by value, as upper-case hex. A null seed
        /// hashes the value alone; callers make the seed as GetHash(login.ToUpper()).
        /// </summary>
        public static string GetHash(string value, string seed = null)
        {
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes((seed ?? "") + (value ?? "")));
                return Convert.ToHexString(hash);
            }
        }
    }
}

// Stand-in for ASP.NET Identity (Microsoft.AspNet.Identity), which NuGet does not serve here.
// Only the members this project calls; the hasher salts and hashes with PBKDF2.
using System;
using System.Security.Cryptography;

namespace Microsoft.AspNet.Identity
{
    public interface IUser<out TKey>
    {
        TKey Id { get; }
        string UserName { get; set; }
    }

    /// <summary>Makes and checks tokens for a user; the project only names the type.</summary>
    public interface IUserTokenProvider<TUser, TKey> where TUser : class, IUser<TKey>
    {
    }

    public enum PasswordVerificationResult
    {
        Failed = 0,
        Success = 1
    }

    public interface IPasswordHasher
    {
        string HashPassword(string password);
        PasswordVerificationResult VerifyHashedPassword(string hashedPassword, string providedPassword);
    }

    /// <summary>
    /// Stores base64 of a 16-byte random salt followed by the 32-byte PBKDF2 (SHA-1) key.
    /// </summary>
    public class PasswordHasher : IPasswordHasher
    {
        private const int SaltSize = 16;
        private const int KeySize = 32;
        private const int Iterations = 10000;

        public string HashPassword(string password)
        {
            if (password == null) throw new ArgumentNullException(nameof(password));
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, SaltSize, Iterations))
            {
                var result = new byte[SaltSize + KeySize];
                Buffer.BlockCopy(pbkdf2.Salt, 0, result, 0, SaltSize);
                Buffer.BlockCopy(pbkdf2.GetBytes(KeySize), 0, result, SaltSize, KeySize);
                return Convert.ToBase64String(result);
            }
        }

        public PasswordVerificationResult VerifyHashedPassword(string hashedPassword, string providedPassword)
        {
            if (hashedPassword == null || providedPassword == null) return PasswordVerificationResult.Failed;
            byte[] stored;
            try
            {
                stored = Convert.FromBase64String(hashedPassword);
            }
            catch (FormatException)
            {
                return PasswordVerificationResult.Failed;
            }
            if (stored.Length != SaltSize + KeySize) return PasswordVerificationResult.Failed;
            var salt = new byte[SaltSize];
            Buffer.BlockCopy(stored, 0, salt, 0, SaltSize);
            using (var pbkdf2 = new Rfc2898DeriveBytes(providedPassword, salt, Iterations))
            {
                var key = pbkdf2.GetBytes(KeySize);
                var difference = 0;
                for (var i = 0; i < KeySize; i++) difference |= key[i] ^ stored[SaltSize + i];
                return difference == 0 ? PasswordVerificationResult.Success : PasswordVerificationResult.Failed;
            }
        }
    }
}

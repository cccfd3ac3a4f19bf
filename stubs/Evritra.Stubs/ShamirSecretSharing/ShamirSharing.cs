// Stand-in for the maker's Shamir secret sharing library: recombines a secret from its shares by
// Lagrange interpolation at x = 0 modulo a prime. A share is "x:y" and the prime is hex text; the
// secret is the UTF-8 text whose bytes read as one unsigned number.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Math;

namespace ShamirSecretSharing
{
    /// <summary>
    /// Shamir secret sharing over a prime field.
    /// </summary>
    public class ShamirSharing
    {
        /// <summary>
        /// Recombines the secret from the first threshold shares.
        /// </summary>
        public string CombineShares(int threshold, string prime, List<string> shares)
        {
            var modulus = new BigInteger(prime, 16);
            var points = shares.Take(threshold).Select(share => share.Split(':')).Select(parts => new { X = new BigInteger(parts[0], 16), Y = new BigInteger(parts[1], 16) }).ToList();
            var secret = BigInteger.Zero;
            foreach (var point in points)
            {
                var term = point.Y;
                foreach (var other in points.Where(other => !other.X.Equals(point.X)))
                {
                    term = term.Multiply(other.X).Multiply(other.X.Subtract(point.X).Mod(modulus).ModInverse(modulus)).Mod(modulus);
                }
                secret = secret.Add(term).Mod(modulus);
            }
            return Encoding.UTF8.GetString(secret.ToByteArrayUnsigned());
        }
    }
}

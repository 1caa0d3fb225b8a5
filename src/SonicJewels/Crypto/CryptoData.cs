using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Phone.Info;

namespace SonicJewels.Crypto
{
    /// <summary>
    /// Identifies the phone user and checks friend codes. A friend code is the base64 ECDSA P-256
    /// SHA-256 signature of the user id; only the public half of the signing key is in the app.
    /// </summary>
    public static class CryptoData
    {
        /// <summary>
        /// The public key (SubjectPublicKeyInfo, base64) that verifies friend codes.
        /// </summary>
        private const string PublicKey = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEWbvs3fLTqM1xJ9UokS8SgievGCNff4IabW+4Cf2GGX1QlpkdLjyl9qBiHl47FLffUyQRLTt3DT4oGxxq0UmBGg==";

        /// <summary>
        /// Returns the anonymous id of the phone user, or null when the phone gives none.
        /// </summary>
        public static string GetUserId()
        {
            return UserExtendedProperties.GetValue("ANID") as string;
        }

        /// <summary>
        /// True only when the code is a valid signature of the user id. Null, empty, malformed and
        /// other codes, or a phone without user id, are refused.
        /// </summary>
        public static bool IsFriend(string code)
        {
            string userId = GetUserId();
            if (string.IsNullOrWhiteSpace(code) || string.IsNullOrWhiteSpace(userId))
            {
                return false;
            }

            try
            {
                byte[] signature = Convert.FromBase64String(code.Trim());
                using (ECDsa key = ECDsa.Create())
                {
                    int read;
                    key.ImportSubjectPublicKeyInfo(Convert.FromBase64String(PublicKey), out read);
                    return key.VerifyData(Encoding.UTF8.GetBytes(userId), signature, HashAlgorithmName.SHA256);
                }
            }
            catch (FormatException)
            {
                return false;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }
    }
}

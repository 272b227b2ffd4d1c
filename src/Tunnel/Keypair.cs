/*
 * Creates WireGuard key pairs: Generate draws a fresh X25519 private key from SecureRandom and
 * returns it, together with its derived public key, as base64 strings.
 */
using System;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace Tunnel
{
    public class Keypair
    {
        // base64 of the 32-byte X25519 keys, as WireGuard writes them
        public readonly string Public;
        public readonly string Private;

        private Keypair(string pub, string priv)
        {
            Public = pub;
            Private = priv;
        }

        public static Keypair Generate()
        {
            var privateKey = new X25519PrivateKeyParameters(new SecureRandom());
            return new Keypair(Convert.ToBase64String(privateKey.GeneratePublicKey().GetEncoded()), Convert.ToBase64String(privateKey.GetEncoded()));
        }
    }
}

using System;
using System.Linq;
using System.Security.Cryptography;
using BrateNix.Ellipter;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

namespace BrateNix.Licensing
{
    /// <summary>
    /// ECDSA keys and signatures on the curve that a KeyStrength names, written in Base32. A key
    /// starts with the KeyStrength it was made for, so every key carries its own curve.
    /// </summary>
    internal static class CurveCrypto
    {
        private static readonly string[] CurveNames =
            { "secp128r1", "secp160r1", "secp192r1", "secp224r1", "secp256r1", "secp384r1", "secp521r1" };

        private static X9ECParameters[] curves;
        private static SecureRandom random;

        /// <summary>
        /// Looks up the domain parameters of every curve; with reuse, a lookup already made stays.
        /// </summary>
        public static void Initialize(bool reuse)
        {
            if (reuse && curves != null)
                return;
            random = new SecureRandom();
            curves = CurveNames.Select(SecNamedCurves.GetByName).ToArray();
        }

        public static bool IsMono()
        {
            return Type.GetType("Mono.Runtime") != null;
        }

        public static void CreatePrivatePublicKeys(KeyStrength strength, out string privateKey, out string publicKey)
        {
            ECDomainParameters domain = Domain(strength);
            BigInteger d;
            do
                d = new BigInteger(domain.N.BitLength, random);
            while (d.SignValue == 0 || d.CompareTo(domain.N) >= 0);
            privateKey = Encode(strength, d.ToByteArrayUnsigned(), Length(domain));
            publicKey = Encode(strength, domain.G.Multiply(d).Normalize().GetEncoded(true), 0);
        }

        public static string Sign(string privateKey, byte[] hash)
        {
            KeyStrength strength;
            byte[] d = Decode(privateKey, out strength);
            ECDomainParameters domain = Domain(strength);
            var signer = new ECDsaSigner();
            signer.Init(true, new ParametersWithRandom(new ECPrivateKeyParameters(new BigInteger(1, d), domain), random));
            BigInteger[] rs = signer.GenerateSignature(hash);
            int length = Length(domain);
            return Base32Encoder.ToBase32String(Fixed(rs[0], length).Concat(Fixed(rs[1], length)).ToArray());
        }

        public static byte[] ComputeHash(byte[] data)
        {
            using (SHA256 sha = SHA256.Create())
                return sha.ComputeHash(data);
        }

        public static bool CompareSignatures(string publicKey, byte[] hash, string signature)
        {
            string info;
            return CompareSignatures(publicKey, hash, signature, out info);
        }

        public static bool CompareSignatures(string publicKey, byte[] hash, string signature, out string info)
        {
            try
            {
                KeyStrength strength;
                byte[] q = Decode(publicKey, out strength);
                ECDomainParameters domain = Domain(strength);
                byte[] rs = Base32Encoder.ToBytes(signature);
                int length = Length(domain);
                if (rs.Length != 2 * length)
                {
                    info = string.Format("signature has {0} bytes, {1} expected\r\n", rs.Length, 2 * length);
                    return false;
                }
                var verifier = new ECDsaSigner();
                verifier.Init(false, new ECPublicKeyParameters(domain.Curve.DecodePoint(q), domain));
                bool valid = verifier.VerifySignature(hash, new BigInteger(1, rs, 0, length), new BigInteger(1, rs, length, length));
                info = string.Format("{0} signature {1}\r\n", strength, valid ? "matches" : "does not match");
                return valid;
            }
            catch (Exception ex)
            {
                info = ex.Message + "\r\n";
                return false;
            }
        }

        public static string GetProcessorId()
        {
            return MachineInfoReader.GetProcessorID();
        }

        private static ECDomainParameters Domain(KeyStrength strength)
        {
            Initialize(true);
            X9ECParameters curve = curves[(int)strength];
            return new ECDomainParameters(curve.Curve, curve.G, curve.N, curve.H);
        }

        private static int Length(ECDomainParameters domain)
        {
            return (domain.N.BitLength + 7) / 8;
        }

        private static byte[] Fixed(BigInteger value, int length)
        {
            byte[] bytes = value.ToByteArrayUnsigned();
            return new byte[length - bytes.Length].Concat(bytes).ToArray();
        }

        private static string Encode(KeyStrength strength, byte[] key, int length)
        {
            return Base32Encoder.ToBase32String(new[] { (byte)strength }.Concat(new byte[Math.Max(0, length - key.Length)]).Concat(key).ToArray());
        }

        private static byte[] Decode(string key, out KeyStrength strength)
        {
            byte[] bytes = Base32Encoder.ToBytes(key.Trim());
            if (bytes.Length < 2 || bytes[0] >= CurveNames.Length)
                throw new SerialException("The key is not one of this library's keys.");
            strength = (KeyStrength)bytes[0];
            return bytes.Skip(1).ToArray();
        }
    }
}

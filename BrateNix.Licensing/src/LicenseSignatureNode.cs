/*
 * Encodes a license's proof data as a DER sequence: the license's first and second digests, each
 * hashed into an octet string, followed by the signature as a bit string when one was given. The
 * constructor rejects a null license or any subtype other than trial or full. It records that
 * subtype as the kind that Encode checks.
 */
using System;

internal class LicenseSignatureNode : DerNode, IDerEncodable
{
    private LicenseInfo license;
    private DerNode kind;
    private byte[] signature;

    public LicenseSignatureNode(LicenseInfo license, byte[] signature)
    {
        // This check runs before any field is set, so a rejected call leaves nothing half-built.
        if (license == null)
        {
            throw new ArgumentNullException(Module.a("The publicKeyInfo, See=", 0x13));
        }
        this.license = license;
        this.signature = ByteUtil.Clone(signature);
        if (license is TrialLicenseInfo)
        {
            kind = EncodingKind.Trial;
            return;
        }
        if (license is FullLicenseInfo)
        {
            kind = EncodingKind.Full;
            return;
        }
        // Reached only for a license subtype other than trial or full.
        throw new ArgumentException(Module.a("Unknown public key type.", 0x13));
    }

    public override EncodingResult Encode()
    {
        var node = new CompositeNode(new DerNode[0]);
        // The constructor stores only Trial or Full in kind, so this branch adds both digests for
        // every node it builds.
        if (kind.Equals(EncodingKind.Trial) || kind.Equals(EncodingKind.Full))
        {
            var first = new DerNode[1];
            first[0] = new HashValueNode(license.GetFirstDigest()).ToEncoding();
            node.Add(first);
            var second = new DerNode[1];
            second[0] = new HashValueNode(license.GetSecondDigest()).ToEncoding();
            node.Add(second);
        }
        // A null signature yields a sequence of just the two digests.
        if (signature != null)
        {
            var items = new DerNode[1];
            items[0] = new BitStringNode(signature);
            node.Add(items);
        }
        return new CompositeEncoding(node);
    }
}

/*
 * Bundles a license, its key, status code, kind and signature, and encodes them as one DER
 * sequence. The constructor derives the status node from the license subtype. Encode then emits a
 * version integer of 1, that status, a node with the license digests and signature, the key bytes
 * and the status code, and appends the kind only when it is set.
 */
using System;

internal class LicenseDocument : DerNode, IDerEncodable
{
    /// <summary>
    /// The signature array is stored by reference here. Status is set only for the trial and full
    /// license subtypes.
    /// </summary>
    public LicenseDocument(LicenseInfo license, LicenseKey key, LicenseEdition statusCode, LicenseEdition licenseKind, byte[] signature)
    {
        this.license = license;
        this.key = key;
        this.statusCode = statusCode;
        this.licenseKind = licenseKind;
        this.signature = signature;
        // A trial status carries just the edition, while a full status carries the count and the
        // version numbers.
        if (license is TrialLicenseInfo)
        {
            status = new TrialStatusNode(((TrialLicenseInfo)license).GetEdition());
            return;
        }
        if (license is FullLicenseInfo)
        {
            FullLicenseInfo full = (FullLicenseInfo)license;
            status = new TrialStatusNode(full.GetCount(), full.GetMajorVersion(), full.GetMinorVersion(), full.GetBuildVersion());
        }
    }

    public LicenseInfo License()
    {
        return this.license;
    }

    public LicenseKey KeyMaterial()
    {
        return this.key;
    }

    public LicenseEdition StatusCode()
    {
        return this.statusCode;
    }

    public LicenseEdition LicenseKind()
    {
        return this.licenseKind;
    }

    public byte[] Signature()
    {
        return this.signature;
    }

    public override EncodingResult Encode()
    {
        // These five items always appear in this order. The kind, when present, can only come
        // after them.
        var items = new DerNode[5];
        items[0] = new IntegerNode(1);
        items[1] = this.status;
        items[2] = new LicenseSignatureNode(this.license, this.signature);
        items[3] = new PublicKeyNode(this.key);
        items[4] = new IntegerNode(this.statusCode);
        var node = new CompositeNode(items);
        // A kind of LicenseEdition.None is left out, so the sequence then has five items instead
        // of six.
        if (!this.licenseKind.Equals(LicenseEdition.None))
        {
            var kindItems = new DerNode[1];
            kindItems[0] = new IntegerNode(this.licenseKind);
            node.Add(kindItems);
        }
        return new CompositeEncoding(node);
    }

    public LicenseInfo license;
    public LicenseKey key;
    public LicenseEdition statusCode;
    public LicenseEdition licenseKind;
    public byte[] signature;
    public TrialStatusNode status;
}

/// <summary>
/// Encodes a license key as an octet string holding the bytes from its ToByteArray.
/// </summary>
internal class PublicKeyNode : DerNode, IDerEncodable
{
    private LicenseKey key;

    public PublicKeyNode(LicenseKey key)
    {
        this.key = key;
    }

    public override EncodingResult Encode()
    {
        return new OctetStringNode(this.key.ToByteArray());
    }
}

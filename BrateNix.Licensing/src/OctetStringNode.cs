/// <summary>
/// Writes its bytes through the DerWriter under DER tag 4, the OCTET STRING type.
/// </summary>
internal class OctetStringNode : ByteValueNode
{
    public OctetStringNode(byte[] value) : base(value)
    {
    }

    internal override void WriteTo(DerWriter writer)
    {
        writer.WriteEncoded(4, Bytes);
    }
}

/// <summary>
/// Gets a length for the source from ChecksumHelper, passes the source's data and that length to
/// ChecksumHelper.Compute, and wraps the result in an OctetStringNode.
/// </summary>
internal class HashValueNode : DerNode, IDerEncodable
{
    private DigestSource source;

    public HashValueNode(DigestSource source)
    {
        this.source = source;
    }

    public override EncodingResult Encode()
    {
        var num = ChecksumHelper.GetLength(source);
        var array = ChecksumHelper.Compute(source.GetData(), num);
        return new OctetStringNode(array);
    }
}

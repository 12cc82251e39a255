/// <summary>
/// Encodes a license status as a two-item sequence of a kind marker and a value. The edition
/// constructor pairs the Trial marker with the edition as an integer. The count constructor pairs
/// the Full marker with a sequence that starts with the count. A nonzero minor adds the FullVersion
/// marker and a major, minor, build sequence. Otherwise only the MajorVersion marker and major are
/// added, so count 5, major 3, minor 0 encodes as 5, MajorVersion, 3, and build is dropped.
/// </summary>
internal class TrialStatusNode : DerNode, IDerEncodable
{
    private DerNode kind;
    private DerNode value;

    public TrialStatusNode(LicenseEdition edition)
    {
        kind = EncodingKind.Trial;
        value = new IntegerNode(edition);
    }

    public TrialStatusNode(int count, int major, int minor, int build)
    {
        kind = EncodingKind.Full;

        var array = new DerNode[] {
            new IntegerNode(count)
        };
        var tagged = new CompositeNode(array);
        if (minor != 0)
        {
            var versionItems = new DerNode[3];
            versionItems[0] = new IntegerNode(major);
            versionItems[1] = new IntegerNode(minor);
            versionItems[2] = new IntegerNode(build);
            var array2 = new DerNode[2];
            array2[0] = EncodingKind.FullVersion;
            array2[1] = new CompositeEncoding(versionItems);
            tagged.Add(array2);
        }
        else
        {
            var array4 = new DerNode[2];
            array4[0] = EncodingKind.MajorVersion;
            array4[1] = new IntegerNode(major);
            tagged.Add(array4);
        }

        value = new CompositeEncoding(tagged);
    }

    public override EncodingResult Encode()
    {
        return new CompositeEncoding(new DerNode[]{kind, value});
    }
}

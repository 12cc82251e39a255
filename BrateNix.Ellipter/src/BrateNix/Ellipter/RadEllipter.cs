using System;
using System.Collections.Generic;
using System.IO;
using BrateNix.Ellipter;
using System.Reflection;

internal sealed class AlgorithmRegistry
{
    internal static readonly Dictionary<AlgorithmId, string> NameByAlgorithm;
    internal static readonly Dictionary<string, AlgorithmId> AlgorithmByName;
    internal static readonly Dictionary<AlgorithmId, Profile> ProfileByAlgorithm;

    static AlgorithmRegistry()
    {
        NameByAlgorithm = new Dictionary<AlgorithmId, string>();
        AlgorithmByName = new Dictionary<string, AlgorithmId>();
        ProfileByAlgorithm = new Dictionary<AlgorithmId, Profile>();

        Label labelVs = new Label(StringDecryptor.DecryptString("", 5));
        Label tag = new Label(StringDecryptor.DecryptString("", 6));
        ProfileSpec spec = new ProfileSpec(labelVs, new Label(StringDecryptor.DecryptString("", 2)), new Label(StringDecryptor.DecryptString("", 7)));
        Profile profile = new Profile(spec, spec.mu(Label.lc, new Label(StringDecryptor.DecryptString("", 6)), false), tag);
        ProfileByAlgorithm[AlgorithmKind.vs] = profile;
        Label labelVv = new Label(StringDecryptor.DecryptString("", 2));
        tag = new Label(StringDecryptor.DecryptString("", 8));
        spec = new ProfileSpec(labelVv, new Label(StringDecryptor.DecryptString("", 3)), new Label(StringDecryptor.DecryptString("", 0)));
        profile = new Profile(spec, spec.mu(Label.lc, new Label(StringDecryptor.DecryptString("", 7)), false), tag);
        ProfileByAlgorithm[AlgorithmKind.vv] = profile;
        Label labelVt = new Label(StringDecryptor.DecryptString("", 6));
        tag = new Label(StringDecryptor.DecryptString("", 8));
        spec = new ProfileSpec(labelVt, new Label(StringDecryptor.DecryptString("", 6)), new Label(StringDecryptor.DecryptString("", 6)));
        profile = new Profile(spec, spec.mu(Label.lc, new Label(StringDecryptor.DecryptString("", 8)), false), tag);
        ProfileByAlgorithm[AlgorithmKind.vt] = profile;
        Label labelVw = new Label(StringDecryptor.DecryptString("", 7));
        tag = new Label(StringDecryptor.DecryptString("", 2));
        spec = new ProfileSpec(labelVw, new Label(StringDecryptor.DecryptString("", 4)), new Label(StringDecryptor.DecryptString("", 4)));
        profile = new Profile(spec, spec.mu(Label.lb, new Label(StringDecryptor.DecryptString("", 1)), false), tag);
        ProfileByAlgorithm[AlgorithmKind.vw] = profile;
        Label labelVu = new Label(StringDecryptor.DecryptString("", 7));
        tag = new Label(StringDecryptor.DecryptString("", 4));
        spec = new ProfileSpec(labelVu, new Label(StringDecryptor.DecryptString("", 1)), new Label(StringDecryptor.DecryptString("", 7)));
        profile = new Profile(spec, spec.mu(Label.lb, new Label(StringDecryptor.DecryptString("", 5)), false), tag);
        ProfileByAlgorithm[AlgorithmKind.vu] = profile;

        AlgorithmByName[StringDecryptor.DecryptString("", 2)] = AlgorithmKind.vs;
        AlgorithmByName[StringDecryptor.DecryptString("", 6)] = AlgorithmKind.vt;
        AlgorithmByName[StringDecryptor.DecryptString("", 2)] = AlgorithmKind.vu;
        AlgorithmByName[StringDecryptor.DecryptString("", 1)] = AlgorithmKind.vv;
        AlgorithmByName[StringDecryptor.DecryptString("", 6)] = AlgorithmKind.vw;
        NameByAlgorithm[AlgorithmKind.vs] = StringDecryptor.DecryptString("", 7);
        NameByAlgorithm[AlgorithmKind.vt] = StringDecryptor.DecryptString("", 3);
        NameByAlgorithm[AlgorithmKind.vu] = StringDecryptor.DecryptString("", 4);
        NameByAlgorithm[AlgorithmKind.vv] = StringDecryptor.DecryptString("", 3);
        NameByAlgorithm[AlgorithmKind.vw] = StringDecryptor.DecryptString("", 7);
    }

    public static Profile GetProfile(AlgorithmId id)
    {
        return ProfileByAlgorithm[id];
    }
}

internal class StringDecryptor
{
    private static readonly int keySeed;
    static StringDecryptor()
    {
        keySeed = BitConverter.ToInt32(Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken(), 4);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static string DecryptString(string encrypted, int offset)
    {
        int key = keySeed + offset;
        var chars = encrypted.ToCharArray();
        for (int i = 0; i < chars.Length; i++)
        {
            char current = chars[i];
            chars[i] = (char)((current & 255 ^ key++) << 8 | (byte)(current >> 8 ^ key++));
        }
        return new string(chars);
    }
}
internal sealed class BufferedCipher : TransformBase
{
    public BufferedCipher()
    {
        fq = new HashEngine();
    }
    ~BufferedCipher()
    {
        fw(false);
    }

    protected override void Dispose(bool disposing)
    {
        base.fw(disposing);
    }

    protected override void Write(byte[] buffer, int offset, int count)
    {
        ft = 1;
        fq.fo(buffer, offset, count);
    }

    protected override byte[] Finish()
    {
        ft = 0;
        return fq.fo();
    }

    public override void Flush()
    {
        fq.fp();
    }
}
internal interface IProcessor
{
    Output Process(Output output, Label label, Options options);
}
internal interface IByteStream
{
    void WriteBytes(byte[] buffer, int offset, int count);

    int ReadBytes(byte[] buffer, int length);

    int ReadByte();

    void WriteByte(byte value);
}
internal interface IBufferSink
{
    void WriteBuffer(byte[] data);

    void WriteLength(long length);

    void Finish(byte[] output);

    void WriteRange(byte[] data, int offset, int count);
}
internal interface IReaderSource
{
    Header CreateReader();
}
internal interface INamed
{
    string Name();
}
internal interface IStreamEncryptor
{
    int EncryptFile(string path, Stream output);

    int EncryptBlock(byte[] data, int offset, int count, Stream output);
}

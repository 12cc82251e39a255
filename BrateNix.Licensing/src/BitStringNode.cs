/*
 * Holds the content bytes of a DER BIT STRING plus a count of unused trailing bits, and supports
 * writing, hashing, comparison and hex output. The constructor sets only the bytes, so padBits
 * stays 0 unless the public field is set.
 */
using System;
using System.Text;

internal class BitStringNode : ValueNode, IHexStringProvider
{
    static BitStringNode()
    {
        HexDigits = new []{'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};
    }

    public byte[] GetBytes()
    {
        return data;
    }

    public int UnusedBitCount()
    {
        return padBits;
    }

    public BitStringNode(byte[] data)
    {
        this.data = data;
    }

    internal override void WriteTo(DerWriter writer)
    {
        // The output is one byte longer than the data: the unused-bit count comes first, then the
        // data, under tag 3, the DER BIT STRING type.
        var array = new byte[GetBytes().Length + 1];
        array[0] = (byte)UnusedBitCount();
        Array.Copy(GetBytes(), 0, array, 1, array.Length - 1);
        writer.WriteEncoded(3, array);
    }

    protected override int ComputeChecksum()
    {
        // XORs each byte shifted left by its index mod 4, so bytes {1, 1} give 1 ^ 2 = 3.
        var num = 0;
        var i = 0;
        while (i != data.Length)
        {
            num ^= (data[i] & byte.MaxValue) << i % 4;
            i++;
        }
        return num;
    }

    protected override bool IsEqualTo(EncodingResult other)
    {
        var node = other as BitStringNode;
        if (node == null)
        {
            return false;
        }
        // Equal content with a different unused-bit count still compares unequal.
        if (padBits != node.padBits)
        {
            return false;
        }
        return ByteUtil.AreEqual(data, node.data);
    }

    public override string ToHexString()
    {
        var value = new StringBuilder(Module.a("#", 0x4));
        var array = GetEncoded();
        // Each encoded byte becomes two hex digits, high nibble first, so 0x3A appends "3A".
        for (var i = 0; i != array.Length; i++)
        {
            var num = array[i];
            value.Append(HexDigits[num >> 4 & 0xF]);
            value.Append(HexDigits[array[i] & 0xF]);
        }
        return value.ToString();
    }

    string IHexStringProvider.ToHexString()
    {
        return ToHexString();
    }

    public byte[] data;
    public int padBits;
    public static char[] HexDigits;
}

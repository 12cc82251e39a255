/*
 * Holds payload bytes that are serialized with a leading tag byte, compared by content, and
 * printed as uppercase hex of their encoded form.
 */
using System;

internal class ChecksumPayload : BinaryBase, IHexText
{
	private static readonly char[] HexDigits;

	private readonly Byte[] bytes;

	public int Tag()
	{
		return 0;
	}

	public ChecksumPayload(Byte[] data)
	{
		bytes = data;
	}

	protected override bool Equals(ValueBase obj)
	{
		ChecksumPayload other = obj as ChecksumPayload;
		if (other == null)
		{
			return false;
		}
		return ByteUtil.AreEqual(bytes, other.bytes);
	}

	protected override int GetHashCode()
	{
		int hash = 0;
		for (int i = 0; i != bytes.Length; i++)
		{
			// XORs each byte shifted left by its index mod 4; for example, bytes {1,1} give 1 ^ 2
			// = 3.
			hash ^= (bytes[i] & 255) << i % 4;
		}
		return hash;
	}

	internal override void WriteTo(PacketWriter writer)
	{
		// The extra slot puts the Tag byte first, so data {0xAB} is written as {0x00, 0xAB} under
		// tag 3.
		Byte[] Value = new Byte[GetData().Length + 1];
		Value[0] = (Byte)Tag();
		Array.Copy(GetData(), 0, Value, 1, Value.Length - 1);
		writer.WriteEncoded(3, Value);
	}

	public Byte[] GetData()
	{
		return bytes;
	}

	public override String ToString()
	{
		System.Text.StringBuilder StringBuilder = new System.Text.StringBuilder("");
		Byte[] encoded = GetEncoded();
		for (int i = 0; i != encoded.Length; i++)
		{
			UInt32 num = encoded[i];
			// The high nibble comes first, so byte 0x3C yields "3C".
			StringBuilder.Append(HexDigits[num >> 4 & 15U]);
			StringBuilder.Append(HexDigits[encoded[i] & 15]);
		}
		return StringBuilder.ToString();
	}

	String IHexText.ToString()
	{
		return ToString();
	}

	static ChecksumPayload()
	{
		HexDigits = new char[]
		{
			'0',
			'1',
			'2',
			'3',
			'4',
			'5',
			'6',
			'7',
			'8',
			'9',
			'A',
			'B',
			'C',
			'D',
			'E',
			'F'
		};
	}
}

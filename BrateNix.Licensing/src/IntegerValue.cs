/*
 * Stores an integer as a BigNumber's byte array, then compares, hashes and serializes by those
 * bytes and rebuilds a BigNumber when asked.
 */
using System;

internal class IntegerValue : ValueBase
{
	private readonly Byte[] value;

	public IntegerValue(BigNumber number)
	{
		if (number == null)
		{
			throw new ArgumentNullException("");
		}
		// The Int32 constructor also goes through BigNumber and ToByteArray, so both constructors
		// store the same byte form.
		value = number.ToByteArray();
	}

	public IntegerValue(Int32 number)
	{
		value = BigNumber.ValueOf(number).ToByteArray();
	}

	public BigNumber AsValue()
	{
		return new BigNumber(value);
	}

	protected override Boolean Equals(ValueBase obj)
	{
		IntegerValue other = obj as IntegerValue;
		if (other == null)
		{
			return false;
		}
		return ByteUtil.AreEqual(value, other.value);
	}

	protected override Int32 GetHashCode()
	{
		Int32 hash = 0;
		for (Int32 i = 0; i != value.Length; i++)
		{
			hash ^= (value[i] & 255) << i % 4;
		}
		return hash;
	}

	internal override void WriteTo(PacketWriter writer)
	{
		writer.WriteEncoded(2, value);
	}

	public override String ToString2()
	{
		return AsValue().ToString();
	}
}

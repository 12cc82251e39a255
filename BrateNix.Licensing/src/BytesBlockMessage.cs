/*
 * A payload message that writes its raw data under encoding tag 4.
 */
using System;

internal class BytesBlockMessage : PayloadBase
{
	public BytesBlockMessage(Byte[] contents) : base(contents) {}

	internal override void WriteTo(PacketWriter writer)
	{
		writer.WriteEncoded(4, data);
	}
}

/*
 * Wraps a proxy or remote source node and optional payload bytes; Build emits an instruction list
 * holding a hashed block for the node's first source, then its second source, then a checksum
 * payload.
 */
using System;

internal class AuthenticatedRequest : Instruction, IBuildable
{
	private readonly SourceNode node;

	private readonly Byte[] payload;

	private readonly SourceKind kind;

	public AuthenticatedRequest(SourceNode source, Byte[] data)
	{
		if (source == null)
		{
			throw new ArgumentNullException("");
		}
		node = source;
		payload = ByteUtil.Clone(data);
		// Only ProxySource or RemoteSource is accepted; any other SourceNode type throws after the
		// fields are assigned.
		if (source is ProxySource)
		{
			kind = SourceKind.Proxy;
			return;
		}
		if (source is RemoteSource)
		{
			kind = SourceKind.Remote;
			return;
		}
		throw new ArgumentException("");
	}

	public override ValueBase Build()
	{
		InstructionList list = new InstructionList(new Instruction[0]);
		if (kind.Equals(SourceKind.Proxy) || kind.Equals(SourceKind.Remote))
		{
			list.Add(new Instruction[]
			{
				new BlockFactory(node.GetFirstSource()).AsInstruction()
			});
			list.Add(new Instruction[]
			{
				new BlockFactory(node.GetSecondSource()).AsInstruction()
			});
		}
		// A null payload leaves out the checksum entry.
		if (payload != null)
		{
			list.Add(new Instruction[]
			{
				new ChecksumPayload(payload)
			});
		}
		return new InstructionResult(list);
	}
}

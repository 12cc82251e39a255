/// <summary>
/// Build hashes the source content to the size HashHelper picks for that source and returns the
/// digest as a bytes block.
/// </summary>
internal class BlockFactory : Instruction, IBuildable
{
	private readonly DataSource source;

	public BlockFactory(DataSource source)
	{
		this.source = source;
	}

	public override ValueBase Build()
	{
		int Length = HashHelper.GetSize(source);
		return new BytesBlockMessage(HashHelper.Compute(source.GetContent(), Length));
	}
}

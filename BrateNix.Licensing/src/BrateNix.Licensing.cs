/// <summary>
/// Encodes ASN.1-style tag-length-value items onto a stream: a tag byte, a length, then the content
/// bytes, with a null node written as ASN.1 NULL (tag 5, length 0). ScopedContext, below, keeps the
/// Host it was built from.
/// </summary>
internal class AsnWriter : EncodingWriterBase {
    public AsnWriter(System.IO.Stream A_0) : base(A_0) {
    }
    internal void WriteTaggedBytes(int A_0, byte[] A_1) {
        WriteByte((byte)A_0);
        WriteLength(A_1.Length);
        Write(A_1, 0, A_1.Length);
    }
    private void WriteLength(int A_0) {
		// Lengths up to 127 fit in one byte; longer ones write 0x80 plus the count of length
		// bytes, then those bytes big-endian, so 300 gives 0x82 0x01 0x2C.
		if (A_0 <= 127) {
            WriteByte((byte)A_0);
        } else {
            int byteCount = 1;
            uint remaining = (uint)A_0;
            while ((remaining >> 8) != 0U) {
                ++byteCount;
                remaining >>= 8;
            }
            WriteByte((byte)(byteCount | 128));
            for (int shift = (byteCount - 1) * 8; shift >= 0; shift -= 8)
                WriteByte((byte)(A_0 >> shift));
        }
    }
    protected void WriteNull() {
        WriteByte((byte)5);
        WriteByte((byte)0);
    }
    public virtual void WriteNode(Node A_0) {
        if (A_0 == null) {
            this.WriteNull();
        } else {
            A_0.c().a(this);
        }
    }
}

internal class ScopedContext : ContextBase {
    private readonly Host owner;
    /// <summary>
    /// The base is built from the source plus a value read through the host, so the host must not
    /// be null.
    /// </summary>
    public ScopedContext(Host A_0, ContextSource A_1) : base(A_1, A_0.c().q()) {
        this.owner = A_0;
    }
	[System.Runtime.CompilerServices.SpecialName]
	public Host GetOwner() {
		return owner;
	}
}

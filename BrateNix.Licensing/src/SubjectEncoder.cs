/*
 * Builds a nested ASN.1 sequence for a certificate source. The sequence holds two encoded values
 * taken from the source, then an octet string produced from the supplied bytes when that result is
 * non-null.
 */
using System;

internal class SubjectEncoder : Asn1Element, IEncodable
{
	public SubjectEncoder(ICertificateSource source, byte[] data)
	{
		if (source == null)
		{
			throw new ArgumentNullException(Module.a("︼䤻獀⾽祂賃⨄魅ⴆ⤇詈㔉Ῡ뤵谷根䠺卻ጼ崽䨾꠿ﰀ諁縂猃♄", 13));
		}
		this.source = source;
		this.digest = HashFactory.b(data);
		if (source is BasicCertificate)
		{
			this.mode = EncodingMode.e;
			return;
		}
		// Only BasicCertificate and ExtendedCertificate get past this check, so mode is always e
		// or f, and Build always writes both source values.
		if (!(source is ExtendedCertificate))
		{
			throw new ArgumentException(Module.a("㐶⌷", 13));
		}
		this.mode = EncodingMode.f;
	}

	public override Asn1Tree Build()
	{
		Asn1Sequence sequence = new Asn1Sequence(new Asn1Element[0]);
		if (this.mode.Equals(EncodingMode.e) || this.mode.Equals(EncodingMode.f))
		{
			sequence.a(new Asn1Element[]
			{
				new Asn1Encoder(this.source.h()).c()
			});
			sequence.a(new Asn1Element[]
			{
				new Asn1Encoder(this.source.i()).c()
			});
		}
		if (this.digest != null)
		{
			sequence.a(new Asn1Element[]
			{
				new Asn1OctetString(this.digest)
			});
		}
		return new Asn1Document(sequence);
	}

	private readonly EncodingMode mode;

	private readonly byte[] digest;

	private readonly ICertificateSource source;
}

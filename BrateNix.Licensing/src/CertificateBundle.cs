/// <summary>
/// Stores an identity, a public key, two Validity values and a signature, and encodes them as one
/// ASN.1 sequence wrapped in an Asn1Document. The constructor builds the certificate-info element
/// once, based on the identity's runtime type. Build then assembles a new sequence on every call
/// from the stored fields and a fresh SubjectEncoder.
/// </summary>
internal class CertificateBundle : Asn1Element, IEncodable
{
	public CertificateBundle(ICertificateSource identity, PublicKeyInfo publicKey, Validity notAfter, Validity notBefore, byte[] signature)
	{
		this.identity = identity;
		this.publicKey = publicKey;
		this.notAfter = notAfter;
		this.notBefore = notBefore;
		this.signature = signature;
		// BasicCertificate supplies one value and ExtendedCertificate supplies four. For any other
		// source, certificateInfo stays unset, and Build throws because SubjectEncoder rejects
		// that source.
		if (identity is BasicCertificate)
		{
			this.certificateInfo = new Asn1CertificateInfo(((BasicCertificate)identity).d());
			return;
		}
		if (identity is ExtendedCertificate)
		{
			ExtendedCertificate extended = (ExtendedCertificate)identity;
			this.certificateInfo = new Asn1CertificateInfo(extended.f(), extended.g(), extended.d(), extended.e());
		}
	}

	public ICertificateSource Identity
	{
		get
		{
			return this.identity;
		}
	}

	public PublicKeyInfo PublicKey
	{
		get
		{
			return this.publicKey;
		}
	}

	public Validity NotBefore
	{
		get
		{
			return this.notBefore;
		}
	}

	public Validity NotAfter
	{
		get
		{
			return this.notAfter;
		}
	}

	public byte[] GetSignature()
	{
		return this.signature;
	}

	public override Asn1Tree Build()
	{
		Asn1Sequence sequence = new Asn1Sequence(new Asn1Element[]
		{
			new Asn1Integer(1),
			this.certificateInfo,
			new SubjectEncoder(this.identity, this.signature),
			new Asn1PublicKey(this.publicKey),
			new Asn1Integer(this.notAfter)
		});
		// notBefore is optional. It is appended last, after notAfter, and only when it differs
		// from Validity.dq, so the sequence has either five or six elements.
		if (!this.notBefore.Equals(Validity.dq))
		{
			sequence.a(new Asn1Element[]
			{
				new Asn1Integer(this.notBefore)
			});
		}
		return new Asn1Document(sequence);
	}

	private readonly ICertificateSource identity;

	private readonly PublicKeyInfo publicKey;

	private readonly Asn1CertificateInfo certificateInfo;

	private readonly Validity notBefore;

	private readonly Validity notAfter;

	private readonly byte[] signature;
}

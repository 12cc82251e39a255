using System;

partial class EnvelopeBuilder : f3, e1
{
	public EnvelopeBuilder(i2 certificate, e6 issuer, bw digest, bw signature, byte[] content)
	{
		this.signerCertificate = certificate;
		this.issuerName = issuer;
		this.digestAlgorithm = digest;
		this.signatureAlgorithm = signature;
		this.contentBytes = content;

		if (certificate is g1)
		{
			subjectName = new dn(((g1)certificate).d());
		}
		else if (certificate is fm)
		{
			fm key = (fm)certificate;
			subjectName = new dn(key.f(), key.g(), key.d(), key.e());
		}
	}

	public i2 Certificate
	{
		get { return signerCertificate; }
	}

	public e6 Issuer
	{
		get { return issuerName; }
	}

	public bw DigestAlgorithm
	{
		get { return signatureAlgorithm; }
	}

	public bw SignatureAlgorithm
	{
		get { return digestAlgorithm; }
	}

	public byte[] Content()
	{
		return contentBytes;
	}

	public override k5 Encode()
	{
		// Builds the sequence in a fixed order: version 1, the subject name, the signer info built
		// from the certificate and content, the issuer and then the digest algorithm.
		dd envelope = new dd
			(
				new f3[]
				{
					new eb(1),
					subjectName,
					new SignerInfoEncoder(signerCertificate, contentBytes),
					new it(issuerName),
					new eb(digestAlgorithm)
				}
			);

		// The signature algorithm is appended as a final element only when it differs from bw.dj.
		if (!signatureAlgorithm.Equals(bw.dj))
			envelope.a(new f3[] { new eb(signatureAlgorithm) });
		return new g9(envelope);
	}
}

partial class SignerInfoEncoder : f3, e1
{
	/// <summary>
	/// EnvelopeBuilder passes its content bytes as this digest argument; they are transformed by
	/// h4.b before being stored.
	/// </summary>
	public SignerInfoEncoder(i2 signer, byte[] digest)
	{
		if (signer == null)
			throw new ArgumentNullException("");

		this.signerCert = signer;
		contentDigest = h4.b(digest);

		// The constructor sets mode only for a g1 or fm signer and throws for any other type.
		if (signer is g1)
			mode = a6.e;
		else if (signer is fm)
			mode = a6.f;
		else
			throw new ArgumentException("");
	}

	public override k5 Encode()
	{
		dd info = new dd(new f3[0]);

		if (mode == a6.e || mode == a6.f)
		{
			// The signer's h() value is added before its i() value.
			info.a(new f3[] { new eo(signerCert.h()).c() });
			info.a(new f3[] { new eo(signerCert.i()).c() });
		}

		// The digest element is left out when h4.b returned null.
		if (contentDigest != null)
			info.a(new f3[] { new kk(contentDigest) });

		return new g9(info);
	}
}

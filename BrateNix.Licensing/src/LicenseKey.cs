using System;

using BrateNix.Licensing.Mathematics;

#region LicenseKey
/// <summary>
/// Represents a license key together with the key material needed to verify it.
/// </summary>
internal class LicenseKey : Term, IBuildable
{
    #region Fields
    private IKey key;
    private KeyAlgorithm parameters;
    private BigInteger modulus;
    private BigInteger exponent;
    private byte[] data;
    private Term product;
    #endregion

    #region Constructors
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="key">Public or private key information.</param>
    /// <param name="parameters">Key algorithm parameters.</param>
    /// <param name="modulus">Modulus of the key.</param>
    /// <param name="exponent">Exponent of the key.</param>
    /// <param name="data">Key data.</param>
    public LicenseKey(IKey key, KeyAlgorithm parameters, BigInteger modulus, BigInteger exponent, byte[] data)
    {
        this.key = key;
        this.parameters = parameters;
        this.modulus = modulus;
        this.exponent = exponent;
        this.data = data;

        // For a key that is neither PublicKeyInfo nor PrivateKeyInfo, product stays null and
        // BuildVerification passes null in its place.
        if (key is PublicKeyInfo)
        {
            product = new ProductTerm(((PublicKeyInfo)key).d());
        }
        else if (key is PrivateKeyInfo)
        {
            PrivateKeyInfo privateKey = (PrivateKeyInfo)key;
            // The private key's numbers go in the order f, g, d, e; with d as second, a zero d
            // selects ProductTerm's short form and drops e.
            product = new ProductTerm(privateKey.f(), privateKey.g(), privateKey.d(), privateKey.e());
        }
    }
    #endregion

    #region Properties
    public IKey Key
    {
        get { return key; }
    }

    public KeyAlgorithm Parameters
    {
        get { return parameters; }
    }

    public BigInteger Exponent
    {
        get { return exponent; }
    }

    public BigInteger Modulus
    {
        get { return modulus; }
    }
    #endregion

    #region Operations
    /// <summary>
    /// Returns the key data.
    /// </summary>
    public byte[] Data()
    {
        // The array itself is returned, so changes made by a caller show up in later verification.
        return data;
    }

    /// <summary>
    /// Builds the expression used to verify this license key.
    /// </summary>
    public override Expression BuildVerification()
    {
        // The order of these terms is part of the built expression, so reordering them changes
        // what is verified.
        TermSequence sequence = new TermSequence(new Term[]
            {
                new ConstantTerm(1),
                product,
                new KeyPayload(key, data),
                new ProtocolHeader(parameters),
                new ConstantTerm(modulus)
            });

        // An exponent of one is left out, so the sequence has five terms then and six otherwise.
        if (!exponent.Equals(BigInteger.One))
        {
            sequence.a(new Term[] { new ConstantTerm(exponent) });
        }

        return new CompoundTerm(sequence);
    }
    #endregion
}
#endregion

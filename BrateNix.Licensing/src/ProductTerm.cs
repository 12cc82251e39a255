using BrateNix.Licensing.Mathematics;

#region ProductTerm
/// <summary>
/// Represents the product key part of a license key description.
/// </summary>
internal class ProductTerm : Term, IBuildable
{
    #region Fields
    private Term kind;
    private Term body;
    #endregion

    #region Constructors
    /// <summary>
    /// Constructor for a product described by a single number.
    /// </summary>
    /// <param name="value">Number describing the product.</param>
    public ProductTerm(BigInteger value)
    {
        kind = WellKnownTerms.a;
        body = new ConstantTerm(value);
    }

    /// <summary>
    /// Constructor for a product described by a set of numbers.
    /// </summary>
    public ProductTerm(int head, int first, int second, int third)
    {
        kind = WellKnownTerms.b;
        TermSequence sequence = new TermSequence(new Term[] { new ConstantTerm(head) });

        // A zero second number selects the short form, which keeps only head and first; third is
        // then ignored.
        if (second == 0)
        {
            // Short form: the d marker followed by first alone.
            sequence.a(new Term[] { WellKnownTerms.d, new ConstantTerm(first) });
        }
        else
        {
            // Long form: the e marker followed by first, second and third grouped as one compound.
            sequence.a(new Term[]
                {
                    WellKnownTerms.e,
                    new CompoundTerm(new Term[] { new ConstantTerm(first), new ConstantTerm(second), new ConstantTerm(third) })
                });
        }

        body = new CompoundTerm(sequence);
    }
    #endregion

    #region Operations
    /// <summary>
    /// Builds the expression describing this product.
    /// </summary>
    public override Expression BuildTerm()
    {
        // The kind marker comes before the body, so a product built from one number and one built
        // from a set stay distinguishable.
        return new CompoundTerm(new Term[] { kind, body });
    }
    #endregion
}
#endregion

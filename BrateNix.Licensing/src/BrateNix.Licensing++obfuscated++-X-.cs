/*
 * Provides curve point arithmetic built on field elements, a boolean wrapper with value equality,
 * helpers that compare, copy and checksum byte arrays, and a holder that checks a source and a
 * positive count. CurvePoint sends Add through a same-curve check into AddPoint, which hands off
 * to Twice when both coordinates match. Every point it computes is a new CurvePoint on the same
 * curve with the same compression flag.
 */
using System;
using System.Globalization;

internal class CurvePoint : PointBase
{
    // Methods
    public CurvePoint(Curve curve, FieldElement x, FieldElement y) : this(curve, x, y, false)
    {
    }

    public CurvePoint(Curve curve, FieldElement x, FieldElement y, bool withCompression) : base(curve, x, y, withCompression)
    {
        int k = 0x11;
        // Both coordinates must be present or both absent; a null pair is accepted and skips the
        // Arithmetic.a checks below.
        if ((x == null) != (y == null))
        {
            throw new ArgumentException(Module.a("\xfebe", k));
        }
        if (x != null)
        {
            Arithmetic.a(this.bw, this.bx);
            Arithmetic.a(this.bw, this.bs.h());
        }
    }

    protected internal override bool IsDegenerate
    {
        get
        {
            // When f().f().p() is zero the point is never reported as degenerate, whatever its
            // other values.
            if (this.f().f().p() != 0)
            {
                return this.e().b(this.f().g()).f().k(0);
            }
            return false;
        }
    }

    public override Credential Add(Credential other)
    {
        CheckSameCurve(this, other);
        return this.AddPoint((CurvePoint) other);
    }

    /// <summary>
    /// If either operand satisfies j(), the other is returned unchanged. Equal x values end early:
    /// if y also matches, Twice does the work, otherwise bs.c() is returned. So the division by sum
    /// below only runs when the x values differ.
    /// </summary>
    internal CurvePoint AddPoint(CurvePoint other)
    {
        if (this.j())
        {
            return other;
        }
        if (other.j())
        {
            return this;
        }
        Arithmetic x2 = (Arithmetic) other.f();
        Arithmetic y2 = (Arithmetic) other.e();
        if (this.bw.Equals(x2))
        {
            if (this.bx.Equals(y2))
            {
                return (CurvePoint) this.Twice();
            }
            return (CurvePoint) this.bs.c();
        }
        FieldElement sum = this.bw.c((FieldElement) x2);
        Arithmetic lambda = (Arithmetic) this.bx.c((FieldElement) y2).a(sum);
        Arithmetic x3 = (Arithmetic) lambda.b().c((FieldElement) lambda).c(sum).c(this.bs.h());
        return new CurvePoint(this.bs, (FieldElement) x3, lambda.b(this.bw.c((FieldElement) x3)).c((FieldElement) x3).c(this.bx), this.bv);
    }

    private static void CheckSameCurve(Credential first, Credential second)
    {
        int k = 13;
        // Curves are compared with Equals, so two separate but equal curve objects pass.
        if (!first.bs.Equals(second.bs))
        {
            throw new ArgumentException(Module.a("\xfec5", k));
        }
    }

    public override Credential Negate()
    {
        // Keeps x, the curve and the compression flag bv; only y is recomputed, from both
        // coordinates.
        return new CurvePoint(this.bs, this.bw, this.bw.c(this.bx), this.bv);
    }

    public override Credential Twice()
    {
        if (this.j())
        {
            return this;
        }
        // Mirrors the AddPoint case of matching x with different y. When bw.f().p() is zero,
        // bs.c() is returned, so the later division by bw is never reached with that value.
        if (this.bw.f().p() == 0)
        {
            return this.bs.c();
        }
        Arithmetic lambda = (Arithmetic) this.bw.c(this.bx.a(this.bw));
        Arithmetic x3 = (Arithmetic) lambda.b().c((FieldElement) lambda).c(this.bs.h());
        // Constants.dn is mapped through bs.a to the field element that the y formula below uses.
        FieldElement one = this.bs.a(Constants.dn);
        return new CurvePoint(this.bs, (FieldElement) x3, this.bw.b().c(x3.b(lambda.c(one))), this.bv);
    }
}


internal class BoolWrapper : EqualityBase
{
    // Fields
    private readonly bool value;

    // Methods
    public BoolWrapper(bool value)
    {
        this.value = value;
    }

    public bool Value
    {
        get
        {
            return this.value;
        }
    }

    /// <summary>
    /// Compares the raw bool values; other must be non-null, which Equals checks before calling
    /// this.
    /// </summary>
    protected bool ValueEquals(BoolWrapper other)
    {
        return (this.value == other.value);
    }

    public override bool Equals(object obj)
    {
        BoolWrapper other = obj as BoolWrapper;
        if (other == null)
        {
            return false;
        }
        return this.ValueEquals(other);
    }

    public override int GetHashCode()
    {
        // The hash follows the wrapped bool, so wrappers that are equal also hash alike.
        return this.value.GetHashCode();
    }
}


internal sealed class ByteArrayUtil
{
    // Methods
    public static bool AreEqual(byte[] first, byte[] second)
    {
        // The reference check makes two nulls equal and skips the byte scan when both arguments
        // are the same array.
        if (first == second)
        {
            return true;
        }
        if (first == null)
        {
            return false;
        }
        if (second == null)
        {
            return false;
        }
        return ByteArrayUtil.ContentsEqual(first, second);
    }

    public static byte[] CloneArray(byte[] data)
    {
        if (data != null)
        {
            // Clone returns a new array holding the same bytes, so changes to the copy leave data
            // untouched.
            return (byte[]) data.Clone();
        }
        return null;
    }

    public static int ComputeChecksum(byte[] data)
    {
        int result = 0;
        if (data != null)
        {
            for (int i = 0; i < data.Length; i++)
            {
                // Each byte is shifted left by 0 to 3 bits according to its position, then XORed
                // in. For {1, 1} that gives 1 ^ (1 << 1) = 3. Null or empty input gives 0, and
                // since 255 << 3 is 2040, the result stays below 2048.
                result ^= data[i] << (i % 4);
            }
        }
        return result;
    }

    private static bool ContentsEqual(byte[] first, byte[] second)
    {
        // A length mismatch returns false before any byte is read; otherwise the first differing
        // byte stops the loop.
        if (first.Length != second.Length)
        {
            return false;
        }
        for (int i = 0; i < first.Length; i++)
        {
            if (first[i] != second[i])
            {
                return false;
            }
        }
        return true;
    }
}


internal class ContextBase
{
    // Fields
    private readonly ContextSource source;
    private readonly int count;

    // Methods
    public ContextBase(ContextSource source, int count)
    {
        int j = 10;
        // The source must be non-null and the count at least 1. Both are fixed at construction and
        // never change afterwards.
        if (source == null)
        {
            throw new ArgumentNullException(Module.a("\xffe8", j));
        }
        if (count < 1)
        {
            throw new ArgumentException(Module.a("\xffca", j), Module.a("\xffca", j));
        }
        this.source = source;
        this.count = count;
    }

    public ContextSource Source
    {
        get
        {
            return this.source;
        }
    }

    public int Count
    {
        get
        {
            return this.count;
        }
    }
}

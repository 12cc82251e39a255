using Org.BouncyCastle.Math;

namespace BrateNix.Licensing.Mathematics
{
    /// <summary>
    /// A non-negative whole number of any size; bytes are big-endian, without sign.
    /// </summary>
    internal class BigNumber
    {
        private readonly BigInteger value;

        public BigNumber(string text) : this(text, 10)
        {
        }

        public BigNumber(string text, int radix) : this(new BigInteger(text, radix))
        {
        }

        public BigNumber(byte[] bytes) : this(new BigInteger(1, bytes))
        {
        }

        private BigNumber(BigInteger value)
        {
            this.value = value;
        }

        public BigNumber Add(BigNumber other)
        {
            return new BigNumber(value.Add(other.value));
        }

        public byte[] GetBytes()
        {
            return value.ToByteArrayUnsigned();
        }

        public long ToLong()
        {
            return value.LongValue;
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }
}

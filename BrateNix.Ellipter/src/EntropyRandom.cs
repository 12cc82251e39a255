/*
 * Supplies a Random subclass whose integers, bytes and doubles all come from bytes drawn through
 * an IRandomSource. A lazily built shared instance is seeded from the clock and from
 * SecretGenerator output, and each instance made by the public constructor takes an 8-byte seed
 * from it. Bounded integers are derived from NextInt32 by masking, a power-of-two shift or
 * rejection loops.
 */
using System;
using System.Security.Cryptography;

internal class EntropyRandom : Random
{
    private static EntropyRandom sharedInstance;

    private readonly IRandomSource source;

    private static EntropyRandom Shared
    {
        get
        {
            if (sharedInstance == null)
            {
                sharedInstance = new EntropyRandom(new BlockSource(new CryptoSource(new TickEntropySource()), 32));
                sharedInstance.Seed(DateTime.Now.Ticks);
                sharedInstance.Seed(new SecretGenerator().asf(24, true));
                // After seeding, a random 1 to 32 further bytes are drawn and discarded, so what
                // callers first receive depends on a random count.
                sharedInstance.GenerateBytes(1 + sharedInstance.Next(32));
            }
            return sharedInstance;
        }
    }

    public EntropyRandom() : base(0)
    {
        source = new CryptoSource(new EntropySource());
        Seed(SharedBytes(8));
    }

    private EntropyRandom(IRandomSource randomSource) : base(0)
    {
        source = randomSource;
    }

    private byte[] GenerateBytes(int count)
    {
        // The clock is fed to the source before every draw.
        Seed(DateTime.Now.Ticks);
        byte[] array = new byte[count];
        NextBytes(array);
        return array;
    }

    private static byte[] SharedBytes(int count)
    {
        return Shared.GenerateBytes(count);
    }

    public override int Next()
    {
        int num;
        do
        {
            // Clearing the sign bit gives 0..int.MaxValue, and int.MaxValue itself is rejected so
            // the result stays strictly below it, as Random.Next requires.
            num = (NextInt32() & 2147483647);
        }
        while (num == 2147483647);
        return num;
    }

    public override int Next(int maxValue)
    {
        if (maxValue < 2)
        {
            if (maxValue >= 0)
            {
                return 0;
            }
            throw MakeOutOfRange(Module.go<string>(602834379u));
        }
        else
        {
            // Power-of-two bounds take the top bits instead: for maxValue 8, (8 * x) >> 31 maps x
            // in 0..2^31-1 onto 0..7.
            if ((maxValue & -maxValue) == maxValue)
            {
                return (int)((maxValue * (long)(NextInt32() & 2147483647)) >> 31);
            }
            int i;
            int result;
            do
            {
                i = (NextInt32() & 2147483647);
                result = i % maxValue;
            }
            while (i - result + (maxValue - 1) < 0);
            return result;
        }
    }

    public override int Next(int minValue, int maxValue)
    {
        if (minValue > maxValue)
        {
            throw MakeArgument(Module.gl<string>(3906700286u));
        }
        if (minValue == maxValue)
        {
            return minValue;
        }
        int num = maxValue - minValue;
        // A negative difference means maxValue - minValue overflowed int, as with -2000000000 to
        // 2000000000. In that case raw 32-bit draws are retried until one lands in range.
        if (num > 0)
        {
            return minValue + NextFrom(this, num);
        }
        int value;
        do
        {
            value = NextInt32();
        }
        while (value < minValue || value >= maxValue);
        return value;
    }

    public override void NextBytes(byte[] buffer)
    {
        source.pz(buffer);
    }

    private static readonly double TwoPow64 = Power(2.0, 64.0);

    public override double NextDouble()
    {
        return ToDouble((ulong)NextInt64()) / TwoPow64;
    }

    private int NextInt32()
    {
        int num = 0;
        byte[] array = new byte[4];
        int i = 0;
        while (i < 4)
        {
            // The buffer is refilled on each pass and only byte i is kept, so the four bytes come
            // from separate fills, most significant first.
            FillBytes(this, array);
            num = ((num << 8) + (int)(array[i] & 255));
            i++;
        }
        return num;
    }

    private long NextInt64()
    {
        return (long)(uint)NextInt32() << 32 | (uint)NextInt32();
    }

    private void Seed(byte[] data)
    {
        source.ars(data);
    }

    private void Seed(long seed)
    {
        source.ars(seed);
    }

    internal static ArgumentOutOfRangeException MakeOutOfRange(string message)
    {
        return new ArgumentOutOfRangeException(message);
    }

    internal static ArgumentException MakeArgument(string message)
    {
        return new ArgumentException(message);
    }

    internal static int NextFrom(Random random, int max)
    {
        return random.Next(max);
    }

    internal static double ToDouble(ulong i)
    {
        return Convert.ToDouble(i);
    }

    internal static void FillBytes(Random random, byte[] buffer)
    {
        random.NextBytes(buffer);
    }

    internal static double Power(double x, double y)
    {
        return Math.Pow(x, y);
    }
}

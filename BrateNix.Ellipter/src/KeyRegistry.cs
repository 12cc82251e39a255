/*
 * Defines a fixed set of static AlgorithmId values: one base id, thirty-one ids built by appending
 * a decoded string to it, and two ids copied from cp. It also provides a check for whether a named
 * type can be loaded. All ids are created once, during type initialization, in declaration order.
 */
using System;
/// <summary>
/// Holds only static members; the protected constructor limits instantiation to derived classes.
/// </summary>
abstract class KeyRegistry
{
    protected KeyRegistry() { }
    /// <summary>
    /// Must stay declared above the prefixed keys: static initializers run in textual order, so any
    /// key declared before it would see BasePrefix still null instead of the base id.
    /// </summary>
    public static readonly AlgorithmId BasePrefix = new AlgorithmId(StringDecryptor.DecryptString("", 8));
    /// <summary>
    /// Each key passes BasePrefix plus the string for its index to a new AlgorithmId; unless
    /// AlgorithmId defines its own operator, + here is string concatenation using
    /// BasePrefix.ToString(). Several keys pass the same index (01, 12, 21, 22, 24 and 27 all use
    /// 4), yet each field still holds its own AlgorithmId instance.
    /// </summary>
    public static readonly AlgorithmId PrefixedKey01 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 4));
    public static readonly AlgorithmId PrefixedKey02 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 7));
    public static readonly AlgorithmId PrefixedKey03 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 8));
    public static readonly AlgorithmId PrefixedKey04 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 6));
    public static readonly AlgorithmId PrefixedKey05 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 0));
    public static readonly AlgorithmId PrefixedKey06 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 0));
    public static readonly AlgorithmId PrefixedKey07 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 1));
    public static readonly AlgorithmId PrefixedKey08 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 2));
    public static readonly AlgorithmId PrefixedKey09 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 8));
    public static readonly AlgorithmId PrefixedKey10 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 6));
    public static readonly AlgorithmId PrefixedKey11 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 0));
    public static readonly AlgorithmId PrefixedKey12 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 4));
    public static readonly AlgorithmId PrefixedKey13 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 1));
    public static readonly AlgorithmId PrefixedKey14 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 5));
    public static readonly AlgorithmId PrefixedKey15 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 5));
    public static readonly AlgorithmId PrefixedKey16 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 3));
    public static readonly AlgorithmId PrefixedKey17 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 5));
    public static readonly AlgorithmId PrefixedKey18 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 6));
    public static readonly AlgorithmId PrefixedKey19 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 3));
    public static readonly AlgorithmId PrefixedKey20 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 1));
    public static readonly AlgorithmId PrefixedKey21 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 4));
    public static readonly AlgorithmId PrefixedKey22 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 4));
    public static readonly AlgorithmId PrefixedKey23 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 8));
    public static readonly AlgorithmId PrefixedKey24 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 4));
    public static readonly AlgorithmId PrefixedKey25 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 8));
    public static readonly AlgorithmId PrefixedKey26 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 6));
    public static readonly AlgorithmId PrefixedKey27 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 4));
    public static readonly AlgorithmId PrefixedKey28 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 6));
    public static readonly AlgorithmId PrefixedKey29 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 1));
    public static readonly AlgorithmId PrefixedKey30 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 8));
    public static readonly AlgorithmId PrefixedKey31 = new AlgorithmId(BasePrefix + StringDecryptor.DecryptString("", 5));
    /// <summary>
    /// These copy whatever cp.uq and cp.uw hold when KeyRegistry is initialized; later
    /// reassignments of those members are not reflected here.
    /// </summary>
    public static readonly AlgorithmId ReferencedKeyA = cp.uq;
    public static readonly AlgorithmId ReferencedKeyB = cp.uw;
}
static class FeatureDetection
{
    /// <summary>
    /// Calls Type.GetType on every read with throwOnError false, so a missing type yields false
    /// rather than an exception; the result is not cached.
    /// </summary>
    public static bool IsTypeAvailable { get { return Type.GetType(StringDecryptor.DecryptString("", 4), false) != null; } }
}

/*
 * Wraps a non-null, non-generic sequence and hands out that sequence's own enumerator each time it
 * is asked.
 */
using System;
using System.Collections;
sealed class EnumerableWrapper : IEnumerable
{
    private readonly IEnumerable jl;
    public EnumerableWrapper(IEnumerable o) { if (o == null) { } else { jl = o; return; } throw new ArgumentNullException(StringDecryptor.DecryptString("", 0)); }
    public IEnumerator GetEnumerator() { return jl.GetEnumerator(); }
}

/*
 * Carries a name, size, digest and label as event data. All four setters are public, but only
 * GetName is public among the getters, so code outside the assembly can set three values it cannot
 * read.
 */
using System;

public class ValueEventArgs : EventArgs
{
    private string name;

    private long size;

    private string digest;

    private string label;

    public string GetName()
    {
        return this.name;
    }

    public void SetName(string value)
    {
        this.name = value;
    }

    internal long GetSize()
    {
        return this.size;
    }

    public void SetSize(long value)
    {
        this.size = value;
    }

    internal string GetDigest()
    {
        return this.digest;
    }

    public void SetDigest(string value)
    {
        this.digest = value;
    }

    internal string GetLabel()
    {
        return this.label;
    }

    public void SetLabel(string value)
    {
        this.label = value;
    }

    /// <summary>
    /// Stores each argument through its setter with no checks, so a null name, digest or label, or
    /// a negative size, is kept as given.
    /// </summary>
    public ValueEventArgs(string name, long size, string digest, string label)
    {
        this.SetName(name);
        this.SetSize(size);
        this.SetDigest(digest);
        this.SetLabel(label);
    }
}

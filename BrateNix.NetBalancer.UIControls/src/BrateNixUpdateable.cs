/*
 * Declares an assembly-level attribute that stores three values given to its constructor: a key
 * string, an order number and a default-enabled flag. Each value is read back through its own
 * property.
 */
using System;
using System.Windows.Forms;
using System.Timers;

/// <summary>
/// Allowed only on assemblies, and at most once per assembly.
/// </summary>
[global::System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple=false)]
[global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
public sealed class BrateNixUpdateable: Attribute
{
    /// <summary>
    /// The three properties read back the constructor arguments under other names: Name returns
    /// key, Updateable returns defaultEnabled and Priority returns order.
    /// </summary>
    public BrateNixUpdateable(String key, int order, bool defaultEnabled)
    {
        this.propertyKey = key;
        this.defaultEnabled = defaultEnabled;
        this.order = order;
    }

    public String Name
    {
        get { return this.propertyKey; }
    }

    public bool Updateable
    {
        get { return this.defaultEnabled; }
    }

    public int Priority
    {
        get { return this.order; }
    }

    private String propertyKey;

    private bool defaultEnabled;

    private int order;
}

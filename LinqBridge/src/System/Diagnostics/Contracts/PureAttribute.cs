/*
 * Declares an empty marker attribute that can be placed on classes, methods, properties,
 * parameters and other members.
 */
using System;

namespace System.Diagnostics.Contracts
{
    /// <summary>
    /// Because of Conditional, uses are kept only where CONTRACTS_FULL is defined.
    /// </summary>
    [Conditional("CONTRACTS_FULL"), AttributeUsage(AttributeTargets.Class |
AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event |
AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = false, Inherited = true)]
    public sealed class PureAttribute : Attribute
    {
        public PureAttribute()
        {
        }
    }
}

/*
 * Defines the handler signature for process events: a sender plus ProcessEventArgs, both annotated
 * as non-null.
 */
using System;
using JetBrains.Annotations;

namespace BrateNix.NetBalancer.Core.ProcessManagement 
{
    [Serializable]
    public delegate void ProcessEventHandler([NotNull] object sender,
                                            [NotNull] ProcessEventArgs args);
}

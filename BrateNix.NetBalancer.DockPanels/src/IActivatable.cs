/*
 * Contract for content that exposes an activation handle and receives activation and deactivation
 * callbacks.
 */
using System;

public interface IActivatable
{
    ActivationHandle Handle { get; }

    void OnActivated(EventArgs e);

    void OnDeactivate(EventArgs e);
}

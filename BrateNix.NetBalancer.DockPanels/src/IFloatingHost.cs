/*
 * Extends the control host with bounds, showing, a docked flag and an integer state setter.
 */
using System.Drawing;

internal interface IFloatingHost : IControlHost
{
    void SetBounds(Rectangle bounds);

    void Show();

    bool IsDocked { get; }

    Rectangle Bounds { get; }

    void SetState(int state);
}

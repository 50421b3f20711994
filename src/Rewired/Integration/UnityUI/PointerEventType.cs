/*
 * Pointer source kinds, numbered Mouse 0 and Touch 1; the default is Mouse.
 */
namespace Rewired.Integration.UnityUI
{
    public enum PointerEventType
    {
        Mouse,
        Touch
    }
}

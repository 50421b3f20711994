/*
 * Single-member enum of custom platforms, where MyPlatform takes value 0.
 */
namespace Rewired.Demos.CustomPlatform
{
    public enum CustomPlatformType
    {
        MyPlatform
    }
}

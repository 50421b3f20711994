/*
 * Value type holding a controller's 16-bit vendor and product IDs, each 0 to 65535.
 */
namespace Rewired.Demos.CustomPlatform
{
    public struct MyPlatformControllerIdentifier
    {
        public ushort vendorId;
        public ushort productId;
    }
}

/*
 * Icon name constants for a room and for closing.
 */
namespace SOLNOTEC.SDK.Host
{
    public static class CPLLCHConstantsIcons
    {
        public const string iconRoom = "icRoom";
        public const string iconClose = "icClose";
    }
}

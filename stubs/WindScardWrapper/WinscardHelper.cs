// Stand-in for the smart-card reader layer: the PC/SC reader state flags that SCardWrapper tests.
namespace IXDALOR.Signature.WindScardWrapper
{
    public static class WinscardHelper
    {
        public const uint SCARD_STATE_CHANGED = 0x2;
        public const uint SCARD_STATE_EMPTY = 0x10;
        public const uint SCARD_STATE_PRESENT = 0x20;
        public const uint SCARD_STATE_INUSE = 0x100;
    }
}

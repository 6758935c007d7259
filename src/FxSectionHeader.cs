/*
 * Maps an 8-byte header: a version byte, a page byte, two unnamed bytes and a 32-bit length at
 * offset 4, with Bytes overlaying all eight for raw access.
 */
using System.Runtime.InteropServices;

namespace FaxSendUtility
{
    [StructLayout(LayoutKind.Explicit, Size = 8)]
    unsafe struct FxSectionHeader
    {
        [FieldOffset(0)]
        public byte version;
        [FieldOffset(1)]
        public byte page;
        [FieldOffset(2)]
        byte _undef_1;
        [FieldOffset(3)]
        byte _undef_2;
        [FieldOffset(4)]
        public uint length;
        [FieldOffset(0)]
        public fixed byte Bytes[8];
    }
}

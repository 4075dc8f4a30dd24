using System;
using System.Runtime.InteropServices;

/// <summary>
/// The block the CAN handlers copy each frame into: its first int holds the address of an 8-byte
/// frame buffer, which the handlers read through an int, so the buffer must lie below 2^31.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct MARSHAL_CAN
{
    public int frame_address;
}

/// <summary>A serial-number frame: the module (0xff for the BMS), the part number and 6 payload bytes.</summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public unsafe struct CAN_SERIAL_NO_PACKET
{
    public byte module;
    public byte part_number;
    public fixed byte payload[6];
}

public static unsafe class marshal_up_class
{
    const int BLOCK_SIZE = 4096;
    const int FRAME_OFFSET = 16;
    const int PROT_READ_WRITE = 3;
    const int MAP_PRIVATE_ANONYMOUS = 0x22;
    const int MAP_FIXED_NOREPLACE = 0x100000;
    const long LOW_MEMORY_LIMIT = 0x80000000;
    static long next_hint = 0x10000000;

    [DllImport("libc", EntryPoint = "mmap")]
    static extern IntPtr mmap(IntPtr address, UIntPtr length, int protection, int flags, int fd, IntPtr offset);

    /// <summary>
    /// A new block whose frame buffer lies below 2^31: on Linux a page mapped at a low address, in a
    /// 32-bit process any unmanaged block.
    /// </summary>
    public static MARSHAL_CAN* get_can_marshal()
    {
        IntPtr block = IntPtr.Zero;
        if (IntPtr.Size == 4 || Environment.OSVersion.Platform != PlatformID.Unix)
        {
            block = Marshal.AllocHGlobal(BLOCK_SIZE);
        }
        else
        {
            lock (typeof(marshal_up_class))
            {
                for (; next_hint < LOW_MEMORY_LIMIT && block == IntPtr.Zero; next_hint += BLOCK_SIZE)
                {
                    IntPtr mapped = mmap(new IntPtr(next_hint), new UIntPtr(BLOCK_SIZE), PROT_READ_WRITE, MAP_PRIVATE_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, IntPtr.Zero);
                    if (mapped.ToInt64() == next_hint)
                        block = mapped;
                }
            }
        }
        if (block == IntPtr.Zero || block.ToInt64() + BLOCK_SIZE > LOW_MEMORY_LIMIT)
            throw new OutOfMemoryException("No frame buffer below 2^31 for the CAN handlers");
        MARSHAL_CAN* marshal = (MARSHAL_CAN*)block;
        marshal->frame_address = (int)(block.ToInt64() + FRAME_OFFSET);
        return marshal;
    }
}

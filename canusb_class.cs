using System;
using System.Runtime.InteropServices;

/// <summary>
/// Wrapper of the USB-CAN adapter's driver (canusbdrv): finds the adapter, opens it at a bit rate
/// given as the driver's string ("500", "250", "125"), reads received frames into msg and closes it.
/// </summary>
public class canusb_class : IDisposable
{
    /// <summary>One received frame: 11-bit id, byte count and the payload, byte 0 in the low bits.</summary>
    public class can_msg_class
    {
        public uint id;
        public byte len;
        public ulong data;
    }

    [StructLayout(LayoutKind.Sequential)]
    struct CANMsg
    {
        public uint id;
        public uint timestamp;
        public byte flags;
        public byte len;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] data;
    }

    const int ERROR_CANUSB_OK = 1;
    const uint CANUSB_ACCEPTANCE_CODE_ALL = 0x00000000;
    const uint CANUSB_ACCEPTANCE_MASK_ALL = 0xFFFFFFFF;
    const uint CANUSB_FLAG_TIMESTAMP = 0x0001;

    [DllImport("canusbdrv.dll", EntryPoint = "canusb_getFirstAdapter", CallingConvention = CallingConvention.StdCall)]
    static extern int canusb_getFirstAdapter(byte[] adapter, int size);

    [DllImport("canusbdrv.dll", EntryPoint = "canusb_Open", CallingConvention = CallingConvention.StdCall)]
    static extern int canusb_Open(string id, string bit_rate, uint acceptance_code, uint acceptance_mask, uint flags);

    [DllImport("canusbdrv.dll", EntryPoint = "canusb_Read", CallingConvention = CallingConvention.StdCall)]
    static extern int canusb_Read(int handle, ref CANMsg msg);

    [DllImport("canusbdrv.dll", EntryPoint = "canusb_Close", CallingConvention = CallingConvention.StdCall)]
    static extern int canusb_Close(int handle);

    public can_msg_class msg;
    /// <summary>Size of the driver's receive queue that the caller asked for.</summary>
    protected int rx_queue_size;
    int handle;
    CANMsg rx_frame;

    public canusb_class(int rx_queue_size)
    {
        this.rx_queue_size = rx_queue_size;
        msg = new can_msg_class();
        rx_frame.data = new byte[8];
        handle = 0;
    }

    /// <summary>The number of adapters the driver finds.</summary>
    public int get_number_can_devices()
    {
        return canusb_getFirstAdapter(new byte[32], 32);
    }

    /// <summary>Opens the first adapter at bit_rate, receiving every id; throws when it cannot.</summary>
    public void open_can_usb(string bit_rate)
    {
        close_can_usb();
        int result = canusb_Open(null, bit_rate, CANUSB_ACCEPTANCE_CODE_ALL, CANUSB_ACCEPTANCE_MASK_ALL, CANUSB_FLAG_TIMESTAMP);
        if (result <= 0)
            throw new Exception("Cannot open the USB-CAN adapter at " + bit_rate + " kbit/s (driver error " + result + ")");
        handle = result;
    }

    /// <summary>Takes the next received frame into msg; false when none is waiting.</summary>
    public bool read_can_msg()
    {
        if (handle <= 0 || canusb_Read(handle, ref rx_frame) != ERROR_CANUSB_OK)
            return false;
        msg.id = rx_frame.id;
        msg.len = rx_frame.len;
        msg.data = BitConverter.ToUInt64(rx_frame.data, 0);
        return true;
    }

    public void close_can_usb()
    {
        if (handle > 0)
        {
            canusb_Close(handle);
            handle = 0;
        }
    }

    public virtual void Dispose()
    {
        close_can_usb();
    }
}

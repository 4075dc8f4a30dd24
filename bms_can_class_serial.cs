using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// The handlers of bms_can_class that the rev1/rev2 decision and the module serial numbers need.
/// </summary>
public unsafe partial class bms_can_class
{
    /// <summary>
    /// True when the hardware/firmware frame (id 384) cannot come from a rev1 BMS: rev1 codes the
    /// voltage type as 0 or 1 and each revision as two decimal digits (0..99), rev2 codes the
    /// voltage type as 1..3 and each revision as two hex nibbles. bms_number is left as it is.
    /// </summary>
    private bool sniff_packet_can_hw_fw_version_rev2()
    {
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        return frame[3] > 1 || frame[0] > 99 || frame[1] > 99 || frame[2] > 99 || frame[4] > 99;
    }

    /// <summary>
    /// Module serial frame, where part_number selects the part. Parts 1 and 2 each hold six ASCII
    /// characters of the TLA number; part 3 holds the tracing character (the model code) and a
    /// big-endian 32-bit number in payload bytes 1..4, stored under keys 3 and 4; part 4 holds six
    /// ASCII characters of the firmware number, stored under key 5. Once the five entries are in,
    /// the serial number is parts 1 and 2, the tracing code's prefix and the number.
    /// </summary>
    void got_packet_module_serial_num(CAN_SERIAL_NO_PACKET* serial_no)
    {
        BATTERY_CLASS battery = all_can_data[bms_number].battery_data[serial_no->module - 1];
        byte* frame = (byte*)serial_no;
        // Dictionary.Add throws on a part already stored, so a repeated frame lands in the catch
        // and changes nothing.
        try
        {
            if (frame[1] >= 1 && frame[1] <= 2)
                battery.module_tla_serial_no.Add(frame[1], new string((sbyte*)(frame + 2), 0, 6, Encoding.ASCII));

            if (frame[1] == 3)
            {
                battery.module_tla_serial_no.Add(3, new string((sbyte*)(frame + 2), 0, 1, Encoding.ASCII));
                uint number = ((uint)frame[3] << 24) | ((uint)frame[4] << 16) | ((uint)frame[5] << 8) | frame[6];
                battery.module_tla_serial_no.Add(4, number.ToString());
            }

            if (frame[1] == 4)
                battery.module_tla_serial_no.Add(5, new string((sbyte*)(frame + 2), 0, 6, Encoding.ASCII).Trim());

            if (battery.module_tla_serial_no.Count == 5)
            {
                string serial = add_tracing_code(battery.module_tla_serial_no[3][0],
                    battery.module_tla_serial_no[1] + battery.module_tla_serial_no[2]);
                battery.SerialNumberText = serial + battery.module_tla_serial_no[4];
                battery._firmware_no = battery.module_tla_serial_no[5];
            }
        }
        catch (Exception)
        {
            return;
        }
    }
}

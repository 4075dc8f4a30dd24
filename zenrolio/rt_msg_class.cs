/*
 * Talks to a battery module over a serial port with Modbus-style frames, and uses those exchanges
 * to calibrate the module. The transmit_rt_read_multiple_reg and transmit_rt_write_multiple_reg
 * methods fill tx_msg, set the reply length and timeout, and call transmit_rt_msg, which lays out
 * txed_data with a CRC and sends it. read_process then polls the port until that many bytes arrive
 * or the timer fires, checks the CRC, and has parse_rxed_rt_msg decode the reply into rx_msg. The
 * calibration methods copy the last parsed readings into named rx_msg slots, derive slopes and
 * offsets from them, and write the results back. Each reading therefore has to be read and
 * processed before it is saved or used.
 */
using System;
using System.Text;
using System.Threading;
using System.IO.Ports;

namespace zenrolio
{
    /// <summary>
    /// Adds the protocol-specific framing, reply parsing and calibration arithmetic on top of the
    /// base class, which holds the port, the buffers, tx_msg and rx_msg.
    /// </summary>
    public class rt_msg_class : modbus_communication_class
    {

        /// <summary>
        /// Only the parity is set here; the other port settings are left to the base class.
        /// </summary>
        public rt_msg_class()
        {
            port_parity = System.IO.Ports.Parity.None;
        }

        /// <summary>
        /// Decodes the frame already checked by read_process in rxed_data. It sets
        /// rx_msg.got_expected_response only when the reply matches the request held in tx_msg.
        /// </summary>
        public void parse_rxed_rt_msg()
        {


            int i;

            // Byte 0 is the replying device address and byte 1 the function code, for both reply
            // kinds handled below.
            rx_msg.address = rxed_data[0];
            rx_msg.function = rxed_data[1];

            switch (rx_msg.function)
            {

                case MODBUS_READ_HOLDING_REGISTERS:

                    // For a read reply, byte 2 is the data byte count and the data starts at byte
                    // 3.
                    rx_msg.num_reg_lsb = rxed_data[2];

                    // The byte count must be twice the register count that was requested. For
                    // example, a request for 4 registers needs a count of 8. A reply from another
                    // address, or for another function, leaves got_expected_response false.
                    if (
                        (rx_msg.address == tx_msg.address)
                        &&
                        (rx_msg.function == tx_msg.function)
                        &&
                        (rx_msg.num_reg_lsb == (byte)(tx_msg.num_reg_lsb * 2))
                    )
                    {

                        // The reply carries no register address, so the register last requested in
                        // tx_msg decides how the data bytes are read.
                        switch (tx_msg.reg_addr)
                        {

                            case (ushort)Reg_Name.RT_SERIAL_NO:
                                rx_msg.got_expected_response = true;
                                for (i = 0; i < READ_SERIAL_NO_LEN; i++)
                                {
                                    // Copies READ_SERIAL_NO_LEN raw bytes from byte 3 onward, then
                                    // keeps an ASCII string of them for display.
                                    rx_msg.serial_no[i] = rxed_data[i + 3];
                                }
                                rx_msg.serial_no_print_string = System.Text.Encoding.ASCII.GetString(rx_msg.serial_no);                              
                                break;


                            case (ushort)Reg_Name.RT_READ_BATTERY_MODEL:
                                rx_msg.got_expected_response = true;
                                for (i = 0; i < READ_BATTERY_MODEL_LEN; i++)
                                {
                                    rx_msg.model[i] = rxed_data[i + 3];
                                }
                                rx_msg.model_no_print_string = System.Text.Encoding.ASCII.GetString(rx_msg.model);
                                break;

                            case (ushort)Reg_Name.RT_READ_DIRECT_MODULE_VOLTAGE:
                                rx_msg.got_expected_response = true;
                                // The low byte comes first here. For example, bytes 0x10 and 0x0E
                                // give 0x0E10 = 3600.
                                rx_msg.direct_module_voltage = (ushort)(rxed_data[3] | (rxed_data[4] << 8));

                                break;

                            case (ushort)Reg_Name.RT_READ_MODULE_VOLTAGE_SUM_CELLS:
                                rx_msg.got_expected_response = true;
                                rx_msg.module_voltage_sum_cells = (ushort)(rxed_data[3] | (rxed_data[4] << 8));

                                break;

                            case (ushort)Reg_Name.RT_READ_SOC:
                                rx_msg.got_expected_response = true;
                                // Only the second data byte (rxed_data[4]) is kept as the state of
                                // charge.
                                rx_msg.soc = rxed_data[4];

                                break;
                            case (ushort)Reg_Name.RT_READ_CELL_BANK_VOLTAGES:
                                rx_msg.got_expected_response = true;

                                for (i = 0; i < 4; i++)
                                {
                                    // There are four 16-bit values, two bytes each with the low
                                    // byte first, read from bytes 3..10.
                                    rx_msg.cell_bank_voltages[i] = (ushort)(rxed_data[3 + 2 * i] | (rxed_data[4 + 2 * i] << 8));
                                }
                                break;

                            case (ushort)Reg_Name.RT_READ_PCBA_TEMP:
                                rx_msg.got_expected_response = true;
                                for (i = 0; i < 2; i++)
                                {
                                    // Each temperature is one signed byte, so 0xFE reads as -2.
                                    rx_msg.pcba_temp[i] = (sbyte)rxed_data[3 + i];
                                }
                                break;

                            case (ushort)Reg_Name.RT_READ_CELL_BANK_TEMP:
                                rx_msg.got_expected_response = true;
                                for (i = 0; i < 4; i++)
                                {
                                    rx_msg.cell_bank_temp[i] = (sbyte)rxed_data[3 + i];
                                }
                                break;

                            case (ushort)Reg_Name.RT_READ_MODULE_CURRENT:
                                rx_msg.got_expected_response = true;
                                // Two 32-bit values are read in the host's BitConverter byte
                                // order: the coarse one from bytes 3..6 and the precise one from
                                // bytes 7..10.
                                rx_msg.module_current = BitConverter.ToInt32(rxed_data, 3);
                                rx_msg.module_current = -(rx_msg.module_current);   // Discharge is +ve And Charge Is Negative
                                // coarse_current receives the negated value, while precise_current
                                // is stored as it was read.
                                rx_msg.coarse_current = rx_msg.module_current;
                                rx_msg.precise_current = BitConverter.ToInt32(rxed_data, 7);

                                break;


                        }
                    }

                    break;

                case MODBUS_PRESET_MULTIPLE_REGISTERS:

                    // A write reply echoes the request header: bytes 2..3 hold the register
                    // address with the high byte first, and bytes 4..5 hold the register count.
                    rx_msg.num_reg_lsb = rxed_data[5];
                    rx_msg.reg_addr = (ushort)((rxed_data[3] & 0xff) | ((rxed_data[2] & 0xff) << 8));

                    // After a module ID change the device answers from its new address. So for
                    // RT_MODULE_ID the address is compared with module_id_new, and the method
                    // returns at once on a match.
                    if (
                        (tx_msg.reg_addr == (ushort)Reg_Name.RT_MODULE_ID)
                        &&
                        (rx_msg.address == tx_msg.module_id_new)
                        &&
                        (rx_msg.function == tx_msg.function)
                        &&
                        (rx_msg.reg_addr == tx_msg.reg_addr)
                        &&
                        (rx_msg.num_reg_lsb == tx_msg.num_reg_lsb)
                    )
                    {
                        rx_msg.got_expected_response = true;
                        return;
                    }


                    // For other writes the echo must match the original address, function,
                    // register and count.
                    if (
                        (rx_msg.address == tx_msg.address)
                        &&
                        (rx_msg.function == tx_msg.function)
                        &&
                        (rx_msg.reg_addr == tx_msg.reg_addr)
                        &&
                        (rx_msg.num_reg_lsb == tx_msg.num_reg_lsb)
                    )
                    {
                        // Only the registers listed here count as acknowledged; any other register
                        // leaves got_expected_response false even when the echo matches.
                        switch (tx_msg.reg_addr)
                        {
                            case (ushort)Reg_Name.RT_SERIAL_NO:
                                rx_msg.got_expected_response = true;
                                break;

                            case (ushort)Reg_Name.RT_SET_CALIBRATION_MODE:
                                rx_msg.got_expected_response = true;
                                break;

                            case (ushort)Reg_Name.RT_SET_COARSE_CHARGE_CURRENT_SLOPE:
                                rx_msg.got_expected_response = true;
                                break;

                            case (ushort)Reg_Name.RT_SET_COARSE_CURRENT_OFFSET:
                                rx_msg.got_expected_response = true;
                                break;
                            case (ushort)Reg_Name.RT_SET_PRECISE_CHARGE_CURRENT_SLOPE:
                                rx_msg.got_expected_response = true;
                                break;
                            case (ushort)Reg_Name.RT_SET_PRECISE_CURRENT_OFFSET:
                                rx_msg.got_expected_response = true;
                                break;
                            case (ushort)Reg_Name.RT_SET_PRECISE_DISCHARGE_CURRENT_SLOPE:
                                rx_msg.got_expected_response = true;
                                break;
                            case (ushort)Reg_Name.RT_SET_COARSE_DISCHARGE_CURRENT_SLOPE:
                                rx_msg.got_expected_response = true;
                                break;
                            case (ushort)Reg_Name.RT_SET_CELL_TEMP_DIFFERENCE:
                                rx_msg.got_expected_response = true;
                                break;
                            case (ushort)Reg_Name.RT_SET_PCBA_TEMP_DIFFERENCE:
                                rx_msg.got_expected_response = true;
                                break;
                            case (ushort)Reg_Name.RT_SET_CELL_VOLTAGE_SLOPE_OFFSET:
                                rx_msg.got_expected_response = true;
                                break;  
                        }


                    }


                    break;

            }

        }

        /// <summary>
        /// Builds the frame for tx_msg.function in txed_data, sets tx_len and calls transmit_data.
        /// A function code other than the two handled here sends nothing.
        /// </summary>
        public void transmit_rt_msg()
        {
            ushort crc;
            int i;

            switch (tx_msg.function)
            {
                case MODBUS_READ_HOLDING_REGISTERS:

                    // The layout is address, function, register address with the high byte first,
                    // then register count with the high byte first.
                    txed_data[0] = tx_msg.address;
                    txed_data[1] = tx_msg.function;
                    txed_data[2] = (byte)((tx_msg.reg_addr >> 8) & 0xff);
                    txed_data[3] = (byte)(tx_msg.reg_addr & 0xff);
                    txed_data[4] = tx_msg.num_reg_msb;
                    txed_data[5] = tx_msg.num_reg_lsb;

                    // The CRC routine is passed the full frame length minus one (7 for this 8-byte
                    // frame). The CRC is stored with the low byte first in bytes 6 and 7.
                    crc = calculate_rt_xp_crc(txed_data, 7);
                    txed_data[6] = (byte)(crc & 0xff);
                    txed_data[7] = (byte)((crc >> 8) & 0xff);

                    tx_len = 8;

                    transmit_data();

                    break;


                case MODBUS_PRESET_MULTIPLE_REGISTERS:
                    txed_data[0] = tx_msg.address;
                    txed_data[1] = tx_msg.function;
                    txed_data[2] = (byte)((tx_msg.reg_addr >> 8) & 0xff);
                    txed_data[3] = (byte)(tx_msg.reg_addr & 0xff);
                    txed_data[4] = tx_msg.num_reg_msb;
                    txed_data[5] = tx_msg.num_reg_lsb;

                    // tx_len tracks the index of the last byte written, and each pre-increment
                    // moves it to the next slot. The byte count goes at index 6 and the data from
                    // index 7.
                    tx_len = 5;

                    txed_data[++tx_len] = tx_msg.cmd_bytes_len;

                    for (i = 0; i < tx_msg.cmd_bytes_len; i++)
                    {
                        txed_data[++tx_len] = tx_msg.cmd_data[i];
                    }

                    // Trace for 2 data bytes: the data ends at index 8, so the CRC routine gets
                    // 10, which is the final length 11 minus one, as for reads.
                    crc = calculate_rt_xp_crc(txed_data, (byte)(tx_len + 2));
                    // The CRC bytes go to indices 9 and 10. The final increment turns the last
                    // index into a length, giving tx_len = 11.
                    txed_data[++tx_len] = (byte)(crc & 0xff);
                    txed_data[++tx_len] = (byte)((crc >> 8) & 0xff);
                    tx_len++;

                    transmit_data();
                    break;
            }
        }

        /// <summary>
        /// Writes a four-byte command to the calibration-mode register; exit_calibration_mode sends
        /// the same register all zeros.
        /// </summary>
        public override void enter_calibration_mode(byte dev_id)
        {
            byte[] cmd = new byte[] { 0x00,  0x80, 0x00, 0x00 };
            transmit_rt_write_multiple_reg(dev_id, Reg_Name.RT_SET_CALIBRATION_MODE, SET_CALIBRATION_MODE_LEN, cmd);

        }

        public override void exit_calibration_mode(byte dev_id)
        {
            byte[] cmd = new byte[] { 0x00, 0x00, 0x00, 0x00 }; 

            transmit_rt_write_multiple_reg(dev_id, Reg_Name.RT_SET_CALIBRATION_MODE, SET_CALIBRATION_MODE_LEN, cmd);


        }



        /// <summary>
        /// Copies the four cell bank voltages from the last parsed RT_READ_CELL_BANK_VOLTAGES
        /// reply. The cells must be held at the 2.5 V reference and read before this call.
        /// </summary>
        public override void save_2_5v_cell_calibration_data()
        {
            for (int i = 0; i < 4; i++)
            {
                rx_msg.cell_bank_voltages_2_5[i] = rx_msg.cell_bank_voltages[i];

            }

        }

        /// <summary>
        /// Same as the 2.5 V capture, but taken at the 3.5 V reference. Both captures must exist
        /// before calculate_and_update_cell_voltages_slope_offset.
        /// </summary>
        public override void save_3_5v_cell_calibration_data()
        {
            for (int i = 0; i < 4; i++)
            {
                rx_msg.cell_bank_voltages_3_5[i] = rx_msg.cell_bank_voltages[i];
            }

        }
        /// <summary>
        /// Serves both as the minimum gap between the 2.5 V and 3.5 V readings and as the scale
        /// factor of 100 in the slope arithmetic.
        /// </summary>
        private const int TOLERANCE_PROTECTION = 100;
        private const uint ADC_VALUE_DIFFERENCE = 10;

        /// <summary>
        /// For each bank it derives a slope from the 1 V span between the two captures and an
        /// offset that maps the 3.5 V capture to 3500. Then it writes all four pairs in one
        /// command.
        /// </summary>
        public override void calculate_and_update_cell_voltages_slope_offset(byte dev_id)
        {
            byte[] cmd = new byte[16];
            byte[] b;
            UInt16 slope;
            UInt16 offset;

            for (int i = 0; i < 4; i++)
            {
                // A bank whose 3.5 V reading is not more than 100 above its 2.5 V reading throws
                // before anything is sent. This also keeps the divisor below positive.
                if (rx_msg.cell_bank_voltages_3_5[i] > (rx_msg.cell_bank_voltages_2_5[i] + TOLERANCE_PROTECTION))
                {
                    // The slope is 100000 divided by the span. For example, readings of 2400 and
                    // 3400 give a span of 1000 and a slope of 100.
                    slope = (UInt16)(100000 / (rx_msg.cell_bank_voltages_3_5[i] - rx_msg.cell_bank_voltages_2_5[i]));
                    // Continuing the example: |3500 - 3400*100/100| * 10 = 1000. Matching readings
                    // of 2500 and 3500 would give an offset of 0.
                    offset = (UInt16)(Math.Abs(((3500) - (rx_msg.cell_bank_voltages_3_5[i] * slope / TOLERANCE_PROTECTION)))*10);

                    b = BitConverter.GetBytes(slope);
                    // Each bank takes 4 bytes: the slope, then the offset, each in BitConverter
                    // byte order. Bank i occupies cmd[4i..4i+3].
                    cmd[4 * i] = b[0];
                    cmd[1 + 4 * i] = b[1];
                    b = BitConverter.GetBytes(offset);
                    cmd[2 + 4 * i] = b[0];
                    cmd[3 + 4 * i] = b[1];
                }
                else
                {
                    throw new Exception("cell voltage at 3.5 v  is <= cell voltage at 2.5 v + " + TOLERANCE_PROTECTION);
                }
            }

            transmit_rt_write_multiple_reg(dev_id, Reg_Name.RT_SET_CELL_VOLTAGE_SLOPE_OFFSET, SET_CELL_VOLTAGE_SLOPE_OFFSET_LEN, cmd);

        }

        /// <summary>
        /// Stores the last read coarse and precise currents as the 1 A charge reference. This must
        /// follow a read_module_current at that load.
        /// </summary>
        public override void save_1a_charge_current_calibration_data()
        {
            rx_msg.coarse_charge_current_1a = rx_msg.coarse_current;
            rx_msg.precise_charge_current_1a = rx_msg.precise_current;
        }

        /// <summary>
        /// Stores the last read coarse and precise currents as the 6 A charge reference.
        /// update_coarse_charge_current_slope uses the coarse one.
        /// </summary>
        public override void save_6a_charge_current_calibration_data()
        {
            rx_msg.coarse_charge_current_6a = rx_msg.coarse_current;
            rx_msg.precise_charge_current_6a = rx_msg.precise_current;
        }

        /// <summary>
        /// The 0 A reference is the zero point for every slope calculation below, and the value
        /// sent by the offset updates.
        /// </summary>
        public override void save_0a_current_calibration_data()
        {
            rx_msg.coarse_current_0a = rx_msg.coarse_current;
            rx_msg.precise_current_0a = rx_msg.precise_current;
        }


        /// <summary>
        /// The precise 2 A load reading is the point used by
        /// update_precise_discharge_current_slope.
        /// </summary>
        public override void save_2a_current_calibration_data()
        {
            rx_msg.coarse_current_2a_load = rx_msg.coarse_current;
            rx_msg.precise_current_2a_load = rx_msg.precise_current;
        }



        public override void update_precise_discharge_current_slope(byte dev_id)
        {
            UInt16 discharge_precise_slope;

            // A span smaller than 10 counts between 2 A and 0 A throws without sending anything.
            if (Math.Abs(rx_msg.precise_current_2a_load - rx_msg.precise_current_0a) >= 10)
            {
                // Scaled by 100 before the division, like the cell-voltage slope. For example, a
                // span of 300 gives 200000/300 = 666.
                discharge_precise_slope = (ushort)((2000 * TOLERANCE_PROTECTION) / (rx_msg.precise_current_2a_load - rx_msg.precise_current_0a));

            }
            else
            {
                throw new Exception(" Precise Current ADC Value At 2 A  is almost same as 0A");

            }


            byte[] cmd = BitConverter.GetBytes(discharge_precise_slope);

            transmit_rt_write_multiple_reg(dev_id, Reg_Name.RT_SET_PRECISE_DISCHARGE_CURRENT_SLOPE, 2, cmd);
        }

        /// <summary>
        /// The coarse 50 A load reading is the point used by update_coarse_discharge_current_slope.
        /// </summary>
        public override void save_50a_current_calibration_data()
        {
            rx_msg.coarse_current_50a_load = rx_msg.coarse_current;
            rx_msg.precise_current_50a_load = rx_msg.precise_current;
        }

        public override void update_precise_charge_current_slope(byte dev_id)
        {
            Int16 charge_precise_slope;

            // Unlike the other current slopes, this check needs a span strictly greater than 10,
            // so a span of exactly 10 throws.
            if (Math.Abs(rx_msg.precise_charge_current_1a - rx_msg.precise_current_0a) > 10)
            {
                // The sign is negated so that a charge reading gives a positive current. For
                // example, a 1 A span of -250 gives -(100000/-250) = 400.
                charge_precise_slope = (Int16)(-(1000 * TOLERANCE_PROTECTION) / (rx_msg.precise_charge_current_1a - rx_msg.precise_current_0a));
            }
            else
            {
                throw new Exception(" precise charge current ADC values at 1A  is same as 0A");

            }

            byte[] cmd = BitConverter.GetBytes(charge_precise_slope);

            transmit_rt_write_multiple_reg(dev_id, Reg_Name.RT_SET_PRECISE_CHARGE_CURRENT_SLOPE, 2, cmd);
        }

        /// <summary>
        /// Sends the precise 0 A reading, cut to 16 bits, as the offset.
        /// update_precise_discharge_current_offset writes the same two bytes to the same register.
        /// </summary>
        public override void update_precise_charge_current_offset(byte dev_id)
        {
            Int16 charge_precise_offset;

            charge_precise_offset = (Int16)(rx_msg.precise_current_0a); 
            byte[] cmd = BitConverter.GetBytes(charge_precise_offset);

            transmit_rt_write_multiple_reg(dev_id, Reg_Name.RT_SET_PRECISE_CURRENT_OFFSET, 2, cmd);
        }

        public override void update_coarse_charge_current_slope(byte dev_id)
        {
            Int16 charge_coarse_slope;

            if (Math.Abs(rx_msg.coarse_charge_current_6a - rx_msg.coarse_current_0a) >= 10)
            {
                // The 6 A charge point is used. For example, a span of -600 gives -(600000/-600)
                // = 1000.
                charge_coarse_slope = (Int16)(-(6000 * TOLERANCE_PROTECTION) / (rx_msg.coarse_charge_current_6a - rx_msg.coarse_current_0a));

            }
            else
            {
                throw new Exception("coarse charge current ADC values at 6A  is same as 0A");

            }

            byte[] cmd = BitConverter.GetBytes(charge_coarse_slope);

            transmit_rt_write_multiple_reg(dev_id, Reg_Name.RT_SET_COARSE_CHARGE_CURRENT_SLOPE, 2, cmd);
        }

        /// <summary>
        /// Sends the coarse 0 A reading cut to 16 bits. update_coarse_discharge_current_offset
        /// writes the same bytes to the same register.
        /// </summary>
        public override void update_coarse_charge_current_offset(byte dev_id)
        {
            Int16 charge_coarse_offset;

            charge_coarse_offset = (Int16)rx_msg.coarse_current_0a;
            byte[] cmd = BitConverter.GetBytes(charge_coarse_offset);

            transmit_rt_write_multiple_reg(dev_id, Reg_Name.RT_SET_COARSE_CURRENT_OFFSET, 2, cmd);
        }

        public override void update_precise_discharge_current_offset(byte dev_id)
        {
            UInt16 discharge_precise_offset;

            discharge_precise_offset =  (UInt16)(rx_msg.precise_current_0a);

             byte[] cmd = BitConverter.GetBytes(discharge_precise_offset);

            transmit_rt_write_multiple_reg(dev_id, Reg_Name.RT_SET_PRECISE_CURRENT_OFFSET, 2, cmd);
        }

        public override void update_coarse_discharge_current_slope(byte dev_id)
        {
            UInt16 discharge_coarse_slope;

            // A 50 A span smaller than 10 counts throws before any write.
            if (Math.Abs(rx_msg.coarse_current_50a_load - rx_msg.coarse_current_0a) >= 10)
            {
                // The 50 A load point is used. For example, a span of 2500 gives 5000000/2500
                // = 2000. This is a UInt16, so a negative span wraps.
                discharge_coarse_slope = (UInt16)((50000 * TOLERANCE_PROTECTION) / (rx_msg.coarse_current_50a_load - rx_msg.coarse_current_0a));
            }
            else
            {
                throw new Exception("ADC Coarse current at 50 A  is same as 0A");

            }
            byte[] cmd = BitConverter.GetBytes(discharge_coarse_slope);

            transmit_rt_write_multiple_reg(dev_id, Reg_Name.RT_SET_COARSE_DISCHARGE_CURRENT_SLOPE, 2, cmd);
        }

        /// <summary>
        /// Each byte is the reference temperature minus the last read cell bank temperature, kept
        /// as a two's-complement byte. For example, 25 - 27 = -2 is sent as 0xFE.
        /// </summary>
        public override void update_cell_temp_difference(byte dev_id)
        {
            byte[] cmd = new byte[4];

            for (int i = 0; i < 4; i++)
            {
                cmd[i] = (byte)(cell_temp_actual[i] - rx_msg.cell_bank_temp[i]);
            }

            transmit_rt_write_multiple_reg(dev_id, Reg_Name.RT_SET_CELL_TEMP_DIFFERENCE, SET_CELL_TEMP_DIFFERENCE_LEN, cmd);
        }

        /// <summary>
        /// Same as the cell version, for the two PCBA sensors read by read_pcba_temps.
        /// </summary>
        public override void update_pcba_temp_difference(byte dev_id)
        {
            byte[] cmd = new byte[2];

            for (int i = 0; i < 2; i++)
            {
                cmd[i] = (byte)(pcba_temp_actual[i] - rx_msg.pcba_temp[i]);
            }

            transmit_rt_write_multiple_reg(dev_id, Reg_Name.RT_SET_PCBA_TEMP_DIFFERENCE, SET_PCBA_TEMP_DIFFERENCE_LEN, cmd);
        }
        public override void update_coarse_discharge_current_offset(byte dev_id)
        {
            UInt16 discharge_coarse_offset;

            discharge_coarse_offset = (UInt16)rx_msg.coarse_current_0a;

            byte[] cmd = BitConverter.GetBytes(discharge_coarse_offset);

            transmit_rt_write_multiple_reg(dev_id, Reg_Name.RT_SET_COARSE_CURRENT_OFFSET, 2, cmd);
        }

        /// <summary>
        /// Prepares a preset-multiple-registers request and sends it. read_process must be called
        /// afterwards to collect and judge the reply.
        /// </summary>
        public void transmit_rt_write_multiple_reg(byte dev_id, Reg_Name cmd, byte len, byte[] cmd_data)
        {
            // A write gets the longer reply timeout. The reply is always the fixed 8-byte echo:
            // address, function, register, count and CRC.
            rx_timeout = 40;

            rx_max_data = 8;

            tx_msg.address = dev_id;
            tx_msg.function = MODBUS_PRESET_MULTIPLE_REGISTERS;

            tx_msg.reg_addr = (ushort)cmd;
            tx_msg.num_reg_msb = 0;
            // The register count is len/2, so a 4-byte command covers 2 registers.
            // parse_rxed_rt_msg compares this count with the echoed one.
            tx_msg.num_reg_lsb = (byte)(len / 2);

            rx_msg.cmd_name = cmd;
            tx_msg.cmd_bytes_len = len;

            // Copies len bytes from cmd_data, so cmd_data must hold at least len bytes.
            for (int i = 0; i < len; i++)
            {
                tx_msg.cmd_data[i] = cmd_data[i];
            }

            transmit_rt_msg();
        }


        /// <summary>
        /// Prepares a read-holding-registers request and sends it; read_process then waits for and
        /// decodes the reply.
        /// </summary>
        public void transmit_rt_read_multiple_reg(byte dev_id, Reg_Name cmd, byte len)
        {
            rx_timeout = 20;

            // The expected reply is address, function and byte count, then len data bytes, then 2
            // CRC bytes. For example, len 8 gives 13 bytes.
            rx_max_data = (byte)(3 + len + 2);

            tx_msg.address = dev_id;
            tx_msg.function = MODBUS_READ_HOLDING_REGISTERS;
            tx_msg.reg_addr = (ushort)cmd;
            tx_msg.num_reg_msb = 0;
            tx_msg.num_reg_lsb = (byte)(len / 2);

            rx_msg.cmd_name = cmd;

            transmit_rt_msg();
        }

        /// <summary>
        /// Waits for the reply set up by the last transmit, then runs exactly one of the two
        /// base-class handlers. It returns whether the reply matched the request.
        /// </summary>
        public override bool read_process()
        {
            ushort crc;

            // Per-reply state is reset first, so a failure here is never hidden by an earlier
            // success.
            rx_timer_expired = false;
            rx_msg.got_expected_response = false;
            read_index = 0;
            rx_crc_match = false;

            // The timer is started with period -1, so it fires once after rx_timeout. The loop
            // below polls until rx_timer_expired is set or a full frame is in.
            rx_timer.Change(rx_timeout, -1);

            while (rx_timer_expired == false)
            {

                if (port.BytesToRead > 0)
                {
                    ch = (byte)(port.ReadByte());

                    rxed_data[read_index++] = ch;

                    // Reading stops at rx_max_data bytes. Any bytes past the expected length are
                    // left in the port.
                    if (read_index >= rx_max_data)
                    {
                        // The CRC is computed with the same length-minus-one argument as for
                        // sending. It must match the last two bytes, low byte first.
                        crc = calculate_rt_xp_crc(rxed_data, (byte)(rx_max_data - 1));
                        rx_msg.crc_lsb = (byte)(crc & 0xff);
                        rx_msg.crc_msb = (byte)((crc >> 8) & 0xff);
                        if ((rxed_data[rx_max_data - 2] == rx_msg.crc_lsb) && (rxed_data[rx_max_data - 1] == rx_msg.crc_msb))
                        {
                            rx_crc_match = true;


                            parse_rxed_rt_msg();
                            break;


                        }
                        else
                        {
                            // A CRC mismatch ends the wait at once. got_expected_response stays
                            // false, so the negative handler runs.
                            break;

                        }
                    }
                }

            }

            // Stops the timer so that it cannot fire during the next exchange.
            rx_timer.Change(Timeout.Infinite, Timeout.Infinite);

            if (rx_msg.got_expected_response == true)
            {

                call_rx_expected_response_handler();


            }
            else
            {


                call_rx_negative_response_handler();

            }

            return rx_msg.got_expected_response;

        }
        /// <summary>
        /// Each read_* method only sends the request for its register and length; the caller runs
        /// read_process to get the data into rx_msg.
        /// </summary>
        public override void read_serial_no(byte  dev_id)
        {
            transmit_rt_read_multiple_reg(dev_id, Reg_Name.RT_SERIAL_NO, READ_SERIAL_NO_LEN);
        }

        public override void read_model(byte  dev_id)
        {
            transmit_rt_read_multiple_reg(dev_id, Reg_Name.RT_READ_BATTERY_MODEL, READ_BATTERY_MODEL_LEN);  

        }

        public override void read_direct_module_voltage(byte dev_id)
        {
            transmit_rt_read_multiple_reg(dev_id, Reg_Name.RT_READ_DIRECT_MODULE_VOLTAGE, READ_DIRECT_MODULE_VOLTAGE_LEN);
        }

        public override void read_module_voltage_sum_cells(byte dev_id)
        {
            transmit_rt_read_multiple_reg(dev_id, Reg_Name.RT_READ_MODULE_VOLTAGE_SUM_CELLS, READ_MODULE_VOLTAGE_SUM_CELLS_LEN);
        }

        public override void read_soc(byte dev_id)
        {
            transmit_rt_read_multiple_reg(dev_id, Reg_Name.RT_READ_SOC, READ_SOC_LEN);
        }

        public override void read_module_current(byte dev_id)
        {
            transmit_rt_read_multiple_reg(dev_id, Reg_Name.RT_READ_MODULE_CURRENT, RT_READ_MODULE_CURRENT_LEN);
        }

        public override void read_cell_bank_voltages(byte dev_id)
        {
            transmit_rt_read_multiple_reg(dev_id, Reg_Name.RT_READ_CELL_BANK_VOLTAGES, RT_READ_CELL_BANK_VOLTAGES_LEN);

        }

        public override void read_cell_bank_temps(byte dev_id)
        {
            transmit_rt_read_multiple_reg(dev_id, Reg_Name.RT_READ_CELL_BANK_TEMP, RT_READ_CELL_BANK_TEMP_LEN);
        }

        public override void read_pcba_temps(byte dev_id)
        {
            transmit_rt_read_multiple_reg(dev_id, Reg_Name.RT_READ_PCBA_TEMP, READ_PCBA_TEMP_LEN);
        }


        /// <summary>
        /// Writes serial_no_to_be_updated as is. Its length sets both the byte count and the
        /// register count (length/2).
        /// </summary>
        public override void update_serial_no(byte dev_id)
        {
            transmit_rt_write_multiple_reg(
                dev_id,
                Reg_Name.RT_SERIAL_NO,
                (byte)(serial_no_to_be_updated.Length),
                serial_no_to_be_updated);


        }
        /// <summary>
        /// Sends the new ID and a fixed second byte. module_id_new is recorded first so that
        /// parse_rxed_rt_msg accepts the reply coming from the new address.
        /// </summary>
        public override void update_module_id(byte dev_id)
        {
            byte[] cmd = new byte[2];  
            cmd[0]= module_id_to_be_updated;
            cmd[1] = 0x60;
            tx_msg.module_id_new = module_id_to_be_updated; 

            transmit_rt_write_multiple_reg(
           dev_id,
           Reg_Name.RT_MODULE_ID,
           2,
           cmd);


        }

    }
}

/*
 * Exchanges requests and replies with a battery module over a serial port using Modbus-style
 * frames that end with a CRC and a carriage-return/line-feed terminator. Each read, write or
 * calibration method fills tx_msg and sets rx_timeout and rx_max_data for the reply it expects,
 * then sends the frame through one of three transmit helpers. read_process then collects the
 * reply, checks its terminator and CRC, and parses it against tx_msg into rx_msg. A request and
 * its reply share tx_msg, rx_max_data and rx_timeout, so each reply has to be read before the next
 * request overwrites them. read_model needs to succeed first, because its reply sets battery_type
 * and the cell and temperature counts that later reads and calibration writes use for their sizes.
 */
using System;
using System.Threading;

namespace zenrolio
{
    public class xp_msg_class : modbus_communication_class
    {
        /// <summary>
        /// Number of wakeup frames wakeup_battery sends at 9600 baud, 20 ms apart.
        /// </summary>
        protected const int NO_OF_TIME_MODBUS_BROADCAST = 5;
        /// <summary>
        /// When true, exit_calibration_mode and log_calibration_data_to_flash address the id they
        /// are given. update_module_id clears it so those two use module_id_to_be_updated instead,
        /// and enter_calibration_mode and reset_battery set it again.
        /// </summary>
        protected bool use_same_id_for_enter_exit_calibration;

        public xp_msg_class()
        {

        }

        

        /// <summary>
        /// Sends a four-byte header with address 0 (the Modbus broadcast address), function 0 and
        /// register fields of 1. tx_msg is not touched and wakeup_battery reads no reply. tx_len
        /// goes 4 for the copy, 5 for the CRC routine and 8 for the whole frame.
        /// </summary>
        public void send_xp_wakeup_broadcast()
        {
            READ_WRITE_MULTIPLE_REG_STRUCT modbus_cmd;
            modbus_cmd.address = 0;
            modbus_cmd.function = 0;
            modbus_cmd.reg_addr_msb = 1;
            modbus_cmd.reg_addr_lsb = 1;
            modbus_cmd.num_reg_lsb = 1;
            modbus_cmd.num_reg_msb = 1;

            tx_len = 4;

            copy_as_bytes(modbus_cmd, tx_len);
            tx_len++;
            append_rt_xp_crc_and_xp_terminator(txed_data, tx_len);
            tx_len += 3;
            transmit_data();
        }
        /// <summary>
        /// Does nothing when the port is closed. Otherwise it reopens the same port at 9600 baud
        /// for the broadcasts, then reopens it at 115200, so every later request goes out at
        /// 115200.
        /// </summary>
        public override void wakeup_battery()
        {
            if (port_open)
            {
                close_port();
                open_port(port_index, 9600);
                for (int i = 0; i < NO_OF_TIME_MODBUS_BROADCAST; i++)
                {
                    send_xp_wakeup_broadcast();
                    System.Threading.Thread.Sleep(20);
                }
                close_port();
                open_port(port_index, 115200);
            }
        }

        /// <summary>
        /// Wakes the device, asks for its model and treats any expected reply as a found battery.
        /// On success the port stays open and battery_found is true, and the model reply has
        /// already set battery_type and the lengths used by later reads. On failure the port is
        /// closed and battery_found stays false.
        /// </summary>
        public override void discover_port(byte index, byte dev_id)
        {
            battery_found = false;
            wakeup_battery();
            if (port_open)
            {
                read_model( dev_id);
                if (read_process() == true)
                {
                    battery_found = true;
                    return;
                }
                close_port();
            }
        }

        public override bool read_process()
        {
            // A frame with a bad terminator or CRC is never parsed. got_expected_response was
            // cleared inside read_process_xp_crc, so such a frame goes to the negative handler, as
            // do a timeout and a well-formed reply that does not match tx_msg.
            read_process_xp_crc(true);
            if (rx_crc_match == true)
            {
                parse_rxed_msg();
            }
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
        /// Busy-polls the port until rx_max_data bytes are stored or rx_timeout expires, and only
        /// then judges the frame. Setting got_expected_response, read_index and rx_crc_match to
        /// false up front means a timeout or a partial frame reports failure.
        /// </summary>
        public void read_process_xp_crc(bool address_check)
        {
            rx_msg.got_expected_response = false;
            read_index = 0;
            rx_crc_match = false;
            
            // rx_timer_expired is cleared before the one-shot timer is armed, so an expiry
            // cannot be reset and lost.
            rx_timer_expired = false;
            rx_timer.Change(rx_timeout, -1);
            while (!rx_timer_expired)
            {
                if (port.BytesToRead > 0)
                {
                    ch = (byte)port.ReadByte();
                    rxed_data[read_index] = ch;
                    // With the address check on, each byte is stored at index 0 and overwritten
                    // until one equals tx_msg.address, so anything before the reply's address byte
                    // is dropped. After that rxed_data[0] holds the address and every later byte
                    // is kept.
                    if (address_check == true)
                    {
                        if (tx_msg.address == rxed_data[0])
                        {
                            read_index++;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        read_index++;
                    }
                    // For a 9-byte read reply, index 8 must be '\n', index 7 '\r', index 6 the CRC
                    // high byte and index 5 the CRC low byte. The CRC routine gets a count of 6,
                    // one more than the five bytes before the CRC, the same count convention the
                    // transmit methods use.
                    if (read_index >= rx_max_data)
                    {
                        //check if the packet is ending with \r\n
                        if (rxed_data[rx_max_data - 1] == '\n' && rxed_data[rx_max_data - 2] == '\r')
                        {
                            UInt16 calc_crc = calculate_rt_xp_crc(rxed_data, (byte)(rx_max_data - 1 - 2));
                            rx_msg.crc_lsb = (byte)(calc_crc & 0x00FF);
                            rx_msg.crc_msb = (byte)((calc_crc >> 8) & 0x00FF);
                            if (rxed_data[rx_max_data - 2 - 2] == rx_msg.crc_lsb
                        && rxed_data[rx_max_data - 1 - 2] == rx_msg.crc_msb)
                            {
                                rx_crc_match = true;
                            }
                        }
                        // Leaves once the buffer is full whether or not the check passed; bytes
                        // still waiting in the port are not read here.
                        break;
                    }
                }
            } //end of while(!rx_timer_expired)
            // Disarms the one-shot timer whether the loop ended by timeout or by a full buffer.
            rx_timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void parse_rxed_msg()
        {
            // The function code is byte 1, after the address. Only replies that match the request
            // in tx_msg set got_expected_response; every other path leaves it false.
            rx_msg.function = rxed_data[1];

            switch (rx_msg.function)
            {
                case MODBUS_FORCE_SINGLE_COIL:
                    if (is_tx_rx_equal(tx_len) == true)//if command exactly same then it indicates echoing of command in response
                    {
                        rx_msg.got_expected_response = true;
                    }
                    break;
                // A write reply echoes the register address, big-endian in bytes 2 and 3, and the
                // register count in bytes 4 and 5. Only the low count byte is compared, and only
                // the four registers listed below count as expected.
                case MODBUS_PRESET_MULTIPLE_REGISTERS:
                    rx_msg.num_reg_lsb = rxed_data[5];
                    rx_msg.reg_addr = (UInt16)((rxed_data[3] & 0x00FF)
                                | (rxed_data[2] & 0x00FF) << 8);
                    if ((rx_msg.function == tx_msg.function)
                        && (rx_msg.reg_addr == tx_msg.reg_addr)
                        && (rx_msg.num_reg_lsb == tx_msg.num_reg_lsb))
                    {
                        switch (tx_msg.reg_addr)
                        {
                            case (UInt16)Reg_Name.XP_MODULE_ID:
                                rx_msg.got_expected_response = true;
                                break;
                            case (UInt16)Reg_Name.XP_SERIAL_NO:
                                rx_msg.got_expected_response = true;
                                break;
                            case (UInt16)Reg_Name.XP_CELL_VOLTAGE_CALIBRATION_INPUT:
                                rx_msg.got_expected_response = true;
                                break;
                            case (UInt16)Reg_Name.XP_PCBA_TEMP_CALIBRATION_INPUT:
                                rx_msg.got_expected_response = true;
                                break;
                        }
                    }
                    break;
                case MODBUS_READ_HOLDING_REGISTERS:
                    // A read reply carries a byte count at index 2 that must be twice the
                    // requested register count; a request for 4 registers must report 8. Data
                    // words follow from index 3, high byte first.
                    rx_msg.num_reg_lsb = rxed_data[2];
                    if (rx_msg.function == tx_msg.function
                    && rx_msg.num_reg_lsb == (byte)(tx_msg.num_reg_lsb * 2))
                    {
                        switch (tx_msg.reg_addr)
                        {
                            case (UInt16)Reg_Name.XP_SERIAL_NO:
                                rx_msg.got_expected_response = true;
                                rx_msg.serial_no[0] = rxed_data[3];
                                rx_msg.serial_no[1] = rxed_data[4];
                                UInt16 temp;
                                // Bytes 0x01 and 0x02 give 258, stored as "258".
                                temp = (UInt16)((rx_msg.serial_no[0] << 8) | rx_msg.serial_no[1]);
                                rx_msg.serial_no_print_string = temp.ToString();
                                break;
                            case (UInt16)Reg_Name.XP_READ_SOC:
                                rx_msg.got_expected_response = true;
                                // Only the low byte of the first register is used.
                                rx_msg.soc = rxed_data[4];
                                break;
                            case (UInt16)Reg_Name.XP_READ_DIRECT_MODULE_VOLTAGE:
                                rx_msg.got_expected_response = true;
                                rx_msg.direct_module_voltage = (UInt16)(rxed_data[4] | rxed_data[3] << 8);
                                break;
                            case (UInt16)Reg_Name.XP_READ_MODULE_VOLTAGE_SUM_CELLS:
                                rx_msg.got_expected_response = true;
                                rx_msg.module_voltage_sum_cells = (UInt16)(rxed_data[4] | rxed_data[3] << 8);
                                break;
                            case (UInt16)Reg_Name.XP_READ_CELL_BANK_VOLTAGES:
                                rx_msg.got_expected_response = true;
                                // XP_CELL_BANK_VOLTAGES_LEN counts bytes, so 8 gives four voltages
                                // and 12 gives six.
                                for (int i = 0; i < (XP_CELL_BANK_VOLTAGES_LEN / 2); i++)
                                {
                                    rx_msg.cell_bank_voltages[i] = (UInt16)((rxed_data[3 + 2 * i] << 8)
                                                                    | rxed_data[4 + 2 * i]);
                                }
                                break;
                            case (UInt16)Reg_Name.XP_READ_BATTERY_MODEL:
                                rx_msg.got_expected_response = true;
                                Array.Copy(rxed_data, 3, rx_msg.model, 0, READ_BATTERY_MODEL_LEN);
                                // The smaller counts are restored before the model check, so a
                                // model read after a 'V' or '6' model does not keep the larger
                                // counts.
                                XP_CELL_BANK_VOLTAGES_LEN = 8;
                                XP_CELL_BANK_TEMP_LEN = 4;
                                XP_PCBA_TEMP_LEN = 1;

                                if (rx_msg.model[MODEL_CHAR_POSITION] == '1')
                                {
                                    battery_type = _BATTERY_TYPE.U112Xp;
                                }
                                else if (rx_msg.model[MODEL_CHAR_POSITION] == '4')
                                {
                                    battery_type = _BATTERY_TYPE.U2412Xp;
                                }
                                else if (rx_msg.model[MODEL_CHAR_POSITION] == '7')
                                {
                                    battery_type = _BATTERY_TYPE.U2712Xp;
                                }
                                else if (rx_msg.model[MODEL_CHAR_POSITION] == 'V')
                                {
                                    battery_type = _BATTERY_TYPE.UEv18Xp;
                                    XP_CELL_BANK_VOLTAGES_LEN = 12;
                                    XP_CELL_BANK_TEMP_LEN = 6;
                                    XP_PCBA_TEMP_LEN = 2;
                                }
                                else if (rx_msg.model[MODEL_CHAR_POSITION] == '6')
                                {
                                    battery_type = _BATTERY_TYPE.U2736Xp;
                                    XP_CELL_BANK_VOLTAGES_LEN = 12;
                                    XP_CELL_BANK_TEMP_LEN = 6;
                                    XP_PCBA_TEMP_LEN = 2;
                                }
                                else
                                {
                                    // An unrecognised model character marks the reply unexpected,
                                    // but battery_type keeps its previous value, and that value is
                                    // what model_no_print_string shows.
                                    rx_msg.got_expected_response = false;
                                }

                                rx_msg.model_no_print_string = battery_type.ToString();
                                break;
                            case (UInt16)Reg_Name.XP_READ_CELL_BANK_TEMP:
                                rx_msg.got_expected_response = true;
                                Int16 signed_temp;
                                // Each value is a signed 16-bit number in hundredths. Integer
                                // division truncates toward zero, so 2500 (0x09C4) becomes 25 and
                                // -250 (0xFF06) becomes -2 before being stored as an sbyte.
                                for (int i = 0; i < XP_CELL_BANK_TEMP_LEN; i++)
                                {
                                    signed_temp = (Int16)((rxed_data[3 + 2 * i] << 8)
                                                    | rxed_data[4 + 2 * i]);
                                    signed_temp /= 100;
                                    rx_msg.cell_bank_temp[i] = (sbyte)(signed_temp);
                                }
                                break;
                            case (UInt16)Reg_Name.XP_READ_MODULE_CURRENT:
                                rx_msg.got_expected_response = true;
                                // The raw value is signed, then multiplied by ten and negated: 50
                                // (0x0032) becomes -500.
                                rx_msg.module_current = (Int16)((rxed_data[3] << 8)
                                                | rxed_data[4]);
                                rx_msg.module_current *= 10;

                                rx_msg.module_current = (Int16)(-rx_msg.module_current);

                                break;
                            case (UInt16)Reg_Name.XP_READ_PCBA_TEMP:
                                rx_msg.got_expected_response = true;
                                // Same decoding as the cell temperatures, for one or two values
                                // depending on the model.
                                for (int i = 0; i < XP_PCBA_TEMP_LEN; i++)
                                {
                                    signed_temp = (Int16)((rxed_data[3 + 2 * i] << 8)
                                                    | rxed_data[4 + 2 * i]);
                                    signed_temp /= 100;
                                    rx_msg.pcba_temp[i] = (sbyte)(signed_temp);
                                }
                                break;
                        }
                    }
                    break;
                // Function 0x04 and unknown codes parse nothing, so the reply stays unexpected.
                case 0x04:
                default:
                    break;
            }
        }

        
        /// <summary>
        /// Builds a read reply in the device's role: id, read function, byte count, then len data
        /// bytes. With len 2 there are 5 body bytes, the CRC routine gets 6 and the frame totals 9.
        /// rx_max_data is not changed.
        /// </summary>
        public void transmit_read_multiple_reg_response(byte dev_id, byte len, byte[] cmd_data)
        {
            rx_timeout = 40;
            
            tx_len = 0;

            txed_data[tx_len++] = dev_id;
            txed_data[tx_len++] = MODBUS_READ_HOLDING_REGISTERS;
            txed_data[tx_len++] = len;
            for (int i = 0; i < len; i++)
            {
                txed_data[tx_len++] = cmd_data[i];
            }
            tx_len++;//for crc
            append_rt_xp_crc_and_xp_terminator(txed_data, tx_len);
            tx_len += 3;

            transmit_data();
        }

        /// <summary>
        /// Builds the six-byte write acknowledgement with the register address high byte first, a
        /// zero count high byte and len / 2 as the count; len 4 acknowledges 2 registers. tx_len
        /// goes 6, 7, then 10.
        /// </summary>
        public void transmit_write_multiple_reg_response(byte dev_id, UInt16 reg, byte len)
        {
            rx_timeout = 40;
            tx_len = 0;

            txed_data[tx_len++] = dev_id;
            txed_data[tx_len++] = MODBUS_PRESET_MULTIPLE_REGISTERS;
            txed_data[tx_len++] = (byte)(reg >> 8);
            txed_data[tx_len++] = (byte) (reg & 0x00FF);
            txed_data[tx_len++] = 0;
            txed_data[tx_len++] = (byte)(len / 2);
            tx_len++;//for crc
            append_rt_xp_crc_and_xp_terminator(txed_data, tx_len);
            tx_len += 3;
            transmit_data();
        }

        public void transmit_write_multiple_reg(byte dev_id, Reg_Name cmd, byte len, byte[] cmd_data)
        {
            // rx_max_data 10 is the echoed six-byte header plus two CRC bytes and the two
            // terminator bytes.
            rx_timeout = 40;
            rx_max_data = 10 ;
            rx_msg.cmd_name = cmd;

            READ_WRITE_MULTIPLE_REG_STRUCT  modbus_cmd;

            // tx_msg keeps the address, function, register and count so that parse_rxed_msg can
            // match the echo against them.
            modbus_cmd.address = tx_msg.address = dev_id;
            modbus_cmd.function = tx_msg.function = MODBUS_PRESET_MULTIPLE_REGISTERS;

            tx_msg.reg_addr = (UInt16)cmd;
            modbus_cmd.reg_addr_msb = (byte)((tx_msg.reg_addr >> 8) & 0x00FF);
            modbus_cmd.reg_addr_lsb = (byte)(tx_msg.reg_addr & 0x00FF);

            modbus_cmd.num_reg_msb = tx_msg.num_reg_msb = 0;
            // len is in bytes, so the frame asks for len / 2 registers; 2 bytes is one register.
            modbus_cmd.num_reg_lsb = tx_msg.num_reg_lsb = (byte)(len / 2);
            tx_msg.cmd_bytes_len = len;

            // copy_as_bytes fills bytes 0 to 5. tx_len is set to 5 so the pre-increment writes the
            // byte count at index 6 and the data from index 7.
            copy_as_bytes(modbus_cmd, sizeof(UInt16) * 3);
            tx_len = 5;
            txed_data[++tx_len] = tx_msg.cmd_bytes_len;

            for (byte i = 0; i < tx_msg.cmd_bytes_len; i++)
            {
                txed_data[++tx_len] = cmd_data[i];
            }
            // With len 2 the loop leaves tx_len at 8, the last data index. Adding two gives 10,
            // one more than the 9 body bytes, and the frame totals 13.
            tx_len += 2;
            append_rt_xp_crc_and_xp_terminator(txed_data, tx_len);
            tx_len += 3;
            transmit_data();
        }

        public void transmit_read_multiple_reg(byte dev_id, Reg_Name cmd, byte len)
        {
            // Reads wait 20 ms, half the 40 ms used for writes and calibration commands.
            rx_timeout = 20;
            // Address, function, byte count, len data bytes, two CRC bytes and two terminator
            // bytes; len 2 expects 9 bytes.
            rx_max_data = (byte)(3 + len + 2 + 2);
            rx_msg.cmd_name = cmd;

            READ_WRITE_MULTIPLE_REG_STRUCT modbus_cmd;

            modbus_cmd.address = tx_msg.address = dev_id;
            modbus_cmd.function = tx_msg.function = MODBUS_READ_HOLDING_REGISTERS;

            tx_msg.reg_addr = (UInt16)cmd;
            modbus_cmd.reg_addr_msb = (byte)((tx_msg.reg_addr >> 8) & 0x00FF);
            modbus_cmd.reg_addr_lsb = (byte)(tx_msg.reg_addr & 0x00FF);

            modbus_cmd.num_reg_msb = tx_msg.num_reg_msb = 0;
            modbus_cmd.num_reg_lsb = tx_msg.num_reg_lsb = (byte)(len / 2);

            // The six-byte header is copied, then tx_len becomes 7 for the CRC routine and 10 for
            // the whole frame.
            tx_len = 6;
            copy_as_bytes(modbus_cmd, tx_len);
            tx_len++;//for crc
            append_rt_xp_crc_and_xp_terminator(txed_data, tx_len);
            tx_len += 3;
            transmit_data();
        }

        /// <summary>
        /// Sends tx_msg.calibration_msg as filled in by send_set_calibration_signal or
        /// exit_calibration_mode. Copying its address into tx_msg.address lets the address filter
        /// in read_process_xp_crc accept the reply. rx_max_data is set to the full length sent
        /// because parse_rxed_msg expects an exact echo, checked with is_tx_rx_equal.
        /// </summary>
        private void transmit_calibration_command()
        {
            rx_timeout = 40;           
            rx_msg.function = tx_msg.calibration_msg.function;
            tx_msg.address = tx_msg.calibration_msg.address;
            
            // Starts at the struct's marshalled size plus one, the same size-plus-one count the
            // other methods pass to the CRC routine, and ends at the size plus four.
            tx_len = (UInt16)(System.Runtime.InteropServices.Marshal.SizeOf(tx_msg.calibration_msg) + 1);
            copy_as_bytes(tx_msg.calibration_msg, tx_len);
           
            append_rt_xp_crc_and_xp_terminator(txed_data, tx_len);
            tx_len += 3;

            rx_max_data = (byte)tx_len;
            transmit_data();
        }

        /// <summary>
        /// Must succeed before the cell voltage and temperature requests, because its reply sets
        /// the lengths they use.
        /// </summary>
        public override void read_model(byte dev_id)
        {
            transmit_read_multiple_reg(dev_id, Reg_Name.XP_READ_BATTERY_MODEL, READ_BATTERY_MODEL_LEN);
        }
        public override void read_serial_no(byte dev_id)
        {
            transmit_read_multiple_reg(dev_id, Reg_Name.XP_SERIAL_NO, XP_READ_SERIAL_NO_LEN);
        }
        public override void read_soc(byte dev_id)
        {
            transmit_read_multiple_reg(dev_id, Reg_Name.XP_READ_SOC, READ_SOC_LEN);
        }
        
        public override void read_direct_module_voltage(byte dev_id)
        {
            transmit_read_multiple_reg(dev_id, Reg_Name.XP_READ_DIRECT_MODULE_VOLTAGE, READ_DIRECT_MODULE_VOLTAGE_LEN);

        }
        public override void read_module_voltage_sum_cells(byte dev_id)
        {
            transmit_read_multiple_reg(dev_id, Reg_Name.XP_READ_MODULE_VOLTAGE_SUM_CELLS, READ_MODULE_VOLTAGE_SUM_CELLS_LEN);
        }
        public override void read_cell_bank_voltages(byte dev_id)
        {
            // The byte length is XP_CELL_BANK_VOLTAGES_LEN itself, already two bytes per voltage.
            transmit_read_multiple_reg(dev_id, Reg_Name.XP_READ_CELL_BANK_VOLTAGES, XP_CELL_BANK_VOLTAGES_LEN);
        }
        public override void read_cell_bank_temps(byte dev_id)
        {
            // Two bytes per sensor, so 4 sensors request 8 bytes, or 4 registers.
            transmit_read_multiple_reg(dev_id, Reg_Name.XP_READ_CELL_BANK_TEMP, (byte)(XP_CELL_BANK_TEMP_LEN* 2));
        }
        public override void read_module_current(byte dev_id)
        {
            transmit_read_multiple_reg(dev_id, Reg_Name.XP_READ_MODULE_CURRENT, XP_READ_MODULE_CURRENT_LEN);

        }
        public override void read_pcba_temps(byte dev_id)
        {
            transmit_read_multiple_reg(dev_id, Reg_Name.XP_READ_PCBA_TEMP, (byte)(XP_PCBA_TEMP_LEN * 2));
        }
        
        

       
        /// <summary>
        /// Sets the ENTER_EXIT_CALIBRATION coil to 1 and sets
        /// use_same_id_for_enter_exit_calibration, so exit uses the same id unless update_module_id
        /// runs in between.
        /// </summary>
        public override void enter_calibration_mode(byte dev_id)
        {
            use_same_id_for_enter_exit_calibration = true;
            send_set_calibration_signal(dev_id, MODBUS_STATUS_REG_ENUM.ENTER_EXIT_CALIBRATION);
        }
        /// <summary>
        /// Packs each voltage high byte first; with 8 bytes, four cell_voltage_actual values go out
        /// as four registers.
        /// </summary>
        public override void write_cell_bank_actual_voltages(byte dev_id)
        {
            byte[] data_bytes = new byte[XP_CELL_BANK_VOLTAGES_LEN];
            for (uint i = 0; i < (XP_CELL_BANK_VOLTAGES_LEN / sizeof(UInt16)); i++)
            {
                data_bytes[2 * i] = (byte)(cell_voltage_actual[i] >> 8);
                data_bytes[2 * i + 1] = (byte)(cell_voltage_actual[i] & 0x00FF);
            }
            transmit_write_multiple_reg(dev_id, Reg_Name.XP_CELL_VOLTAGE_CALIBRATION_INPUT, (byte)(XP_CELL_BANK_VOLTAGES_LEN), data_bytes);
        }

        public override void cell_bank_voltage_calibration_signal(byte dev_id)
        {
            send_set_calibration_signal(dev_id, MODBUS_STATUS_REG_ENUM.CELL_VOLTAGE_CALIBRATION);
        }
        /// <summary>
        /// Clears the coil that enter_calibration_mode set by writing 0 instead of 1. The frame is
        /// built here because send_set_calibration_signal always writes 1 and always uses dev_id.
        /// </summary>
        public override void exit_calibration_mode(byte dev_id)
        {
            if (use_same_id_for_enter_exit_calibration == true)
            {
                tx_msg.calibration_msg.address = dev_id;
            }
            else
            {
                tx_msg.calibration_msg.address = module_id_to_be_updated;
            }
            tx_msg.calibration_msg.function = MODBUS_FORCE_SINGLE_COIL;
            tx_msg.calibration_msg.set_or_clear_cmd = 0x0000;
            UInt16 val = (UInt16)MODBUS_STATUS_REG_ENUM.ENTER_EXIT_CALIBRATION;
            tx_msg.calibration_msg.modbus_status_reg_msb = (byte)(val >> 8);
            tx_msg.calibration_msg.modbus_status_reg_lsb = (byte)(val & 0x00FF);
            transmit_calibration_command();
        }
        public override void log_calibration_data_to_flash(byte dev_id)
        {
            // After a module id change, the device is addressed by its new id.
            if (use_same_id_for_enter_exit_calibration == false)
            {
                dev_id = module_id_to_be_updated;
            }
            send_set_calibration_signal(dev_id, MODBUS_STATUS_REG_ENUM.LOG_RAM_REGISTER_TO_FLASH);
        }
        public override void update_cell_temp_difference(byte dev_id)
        {

        }
        public override void cell_temp_calibration_signal(byte dev_id)
        {
            // Both cell and PCBA temperature signals write the same TEMPERATURE_CALIBRATION coil.
            send_set_calibration_signal(dev_id, MODBUS_STATUS_REG_ENUM.TEMPERATURE_CALIBRATION);
        }
        /// <summary>
        /// Sends the PCBA temperatures first, then the cell temperatures, each in hundredths as a
        /// big-endian Int16; 25 becomes 2500, bytes 0x09 and 0xC4. With 4 cell sensors and 1 PCBA
        /// sensor the payload is 10 bytes, or 5 registers.
        /// </summary>
        public override void update_pcba_temp_difference(byte dev_id)
        {
             byte[] data_bytes;
            Int16 temp_to_update;
            UInt32 sizeof_DATA_BYTE_ARRAY_XP = (UInt32)(XP_CELL_BANK_TEMP_LEN + XP_PCBA_TEMP_LEN);
            {
              
               
                data_bytes = new byte[sizeof_DATA_BYTE_ARRAY_XP * 2];
                UInt32 data_bytes_index = 0;
                for (UInt32 i = 0; i < XP_PCBA_TEMP_LEN; i++)
                {
                    temp_to_update = (Int16)(pcba_temp_actual[i] * 100);
                    data_bytes[data_bytes_index] = (byte)(temp_to_update >> 8);
                    data_bytes_index++;
                    data_bytes[data_bytes_index] = (byte)(temp_to_update & 0x00FF);
                    data_bytes_index++;
                }
                for (UInt32 i = 0; i < XP_CELL_BANK_TEMP_LEN; i++)
                {
                    temp_to_update = (Int16)(cell_temp_actual[i] * 100);
                    data_bytes[data_bytes_index] = (byte)(temp_to_update >> 8);
                    data_bytes_index++;
                    data_bytes[data_bytes_index] = (byte)(temp_to_update & 0x00FF);
                    data_bytes_index++;
                }
            }
            transmit_write_multiple_reg(dev_id, Reg_Name.XP_PCBA_TEMP_CALIBRATION_INPUT, (byte)(sizeof_DATA_BYTE_ARRAY_XP * 2), data_bytes);
        }
        public override void pcba_temp_calibration_signal(byte dev_id)
        {
            send_set_calibration_signal(dev_id, MODBUS_STATUS_REG_ENUM.TEMPERATURE_CALIBRATION);
        }
        /// <summary>
        /// Writes coil value 1 to the given status register of dev_id. Every calibration step
        /// except exit goes through here.
        /// </summary>
        private void send_set_calibration_signal(byte dev_id, MODBUS_STATUS_REG_ENUM modbus_status_reg)
        {
            tx_msg.calibration_msg.address = dev_id;
            tx_msg.calibration_msg.function = MODBUS_FORCE_SINGLE_COIL;
            tx_msg.calibration_msg.set_or_clear_cmd = 0x0001;
            UInt16 val = (UInt16)modbus_status_reg;
            tx_msg.calibration_msg.modbus_status_reg_msb = (byte)(val >> 8);
            tx_msg.calibration_msg.modbus_status_reg_lsb = (byte)(val & 0x00FF);
            transmit_calibration_command();
        }
        public override void discharge_0a_calibration_signal(byte dev_id)
        {
            send_set_calibration_signal(dev_id, MODBUS_STATUS_REG_ENUM.ZERO_AMP_CURRENT_CALIBRATION);
        }
        public override void discharge_10a_calibration_signal(byte dev_id)
        {
            send_set_calibration_signal(dev_id, MODBUS_STATUS_REG_ENUM.TEN_AMP_CURRENT_CALIBRATION);
        }
        public override void discharge_100a_calibration_signal(byte dev_id)
        {
            send_set_calibration_signal(dev_id, MODBUS_STATUS_REG_ENUM.HUNDRED_AMP_CURRENT_CALIBRATION);
        }
        
        public override void update_serial_no(byte dev_id)
        {
            // The two bytes of serial_no_to_be_updated go out as one register.
            transmit_write_multiple_reg(dev_id, Reg_Name.XP_SERIAL_NO, 2, serial_no_to_be_updated);
        }
        public override void update_module_id(byte dev_id)
        {
            // The new id goes in the low byte of a single register. tx_msg.address is switched
            // after sending, so the reply is accepted only if it starts with the new id.
            byte[] data_bytes = new byte[2];
            data_bytes[0] = 0;
            data_bytes[1] = module_id_to_be_updated;
            tx_msg.module_id_new = module_id_to_be_updated;
            transmit_write_multiple_reg(dev_id, Reg_Name.XP_MODULE_ID, 2, data_bytes);
            tx_msg.address = module_id_to_be_updated;
            use_same_id_for_enter_exit_calibration = false; //for exit calibration cmd, the addrress should be module_id_to_be_updated
        }
        public override void reset_battery(byte dev_id)
        {
            // Like enter_calibration_mode, it sets the flag again so later exit and log commands
            // use the id passed in.
            use_same_id_for_enter_exit_calibration = true;
            send_set_calibration_signal(dev_id, MODBUS_STATUS_REG_ENUM.RESET_BATTERY);
        }

    }//end of class xp_msg_class
}

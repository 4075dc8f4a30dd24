/*
 * Runs the message side of a BMS firmware update over the XP serial link. It builds the handshake,
 * code-frame and vector-frame packets, sends them, and checks each reply against the packet last
 * sent. Each transmit method fills txed_data, appends CRC and terminator, sends, then sets the
 * reply timeout, the reply size and tx_msg.cmd_name. read_process_bms_flashing later uses cmd_name
 * to choose which reply check to run, so a transmit has to precede each read.
 */
using System.IO.Ports;
namespace zenrolio
{
    public class bms_flashing_class : xp_msg_class
    {
        const byte BMS_UPDATE_ID = 200;
        const uint FLASHING_PACKET_TIMEOUT = 2000;
        /// <summary>
        /// First byte of every code and vector frame. The handshake starts with BMS_UPDATE_ID
        /// instead.
        /// </summary>
        const byte FRAME_START = 0x3E;
        public bms_flashing_class()
            : base()
        {

        }
        /// <summary>
        /// Only ever sets got_expected_response to true. Every accepted reply starts with 0x21, and
        /// the handshake reply must echo 0x40. A frame reply must echo bytes 1 and 2 of the frame
        /// still held in txed_data, which are the frame number and the length byte, so a reply to a
        /// different frame does not match.
        /// </summary>
        public void parse_rxed_bms_flashing_msg()
        {
            switch (this.tx_msg.cmd_name)
            {
                case modbus_communication_class.Reg_Name.BMS_FLASHING_INIT_COMMUNICATION: // BMS_UPDATE_ESTABLISH
                    {
                        if ((rxed_data[0] == 0x21) &&
                            (rxed_data[1] == 0x40))
                        {
                            rx_msg.got_expected_response = true;
                        }
                        break;
                    }
                case modbus_communication_class.Reg_Name.BMS_FLASHING_TRANSMIT_CODE_FRAME: // BMS_UPDATE_TRANSMIT_CODE_FRAME
                    {
                        if ((rxed_data[0] == 0x21) &&
                            (rxed_data[1] == txed_data[1]) &&
                            (rxed_data[2] == txed_data[2]))
                        {
                            {
                                this.rx_msg.got_expected_response = true;
                            }
                        }
                        break;
                    }
                case modbus_communication_class.Reg_Name.BMS_FLASHING_TRANSMIT_VECTOR_FRAME: // BMS_UPDATE_TRANSMIT_VECTOR_FRAME
                    {
                        if ((rxed_data[0] == 0x21) &&
                            (rxed_data[1] == txed_data[1]) &&
                            (rxed_data[2] == txed_data[2]))
                        {
                            {
                                this.rx_msg.got_expected_response = true;
                            }
                        }
                        break;
                    }
            }

        }
        public bool read_process_bms_flashing()
        {
            // The reply bytes are compared only when the CRC matched; otherwise the flag is left
            // as it was.
            this.read_process_xp_crc(false);
            if (this.rx_crc_match)
            {
                this.parse_rxed_bms_flashing_msg();
            }
            if (rx_msg.got_expected_response)
            {
                this.call_rx_expected_response_handler();

            }
            else
            {
                this.call_rx_negative_response_handler();
            }
            return rx_msg.got_expected_response;
        }
        public void establish_bms_flashing_communication()
        {
            txed_data[0] = BMS_UPDATE_ID;       // SMART BMS ID
            txed_data[1] = 0x40;        // BMS_UPDATE_ESTABLISH
            // The helper adds CRC and terminator, and tx_len is then set to the full 6-byte
            // packet. The handshake reply is capped at 6 bytes.
            modbus_communication_class.append_rt_xp_crc_and_xp_terminator(txed_data, 3);
            this.tx_len = 6;
            this.transmit_data();
            this.rx_timeout = FLASHING_PACKET_TIMEOUT;
            this.rx_max_data = 6;
            this.tx_msg.cmd_name = modbus_communication_class.Reg_Name.BMS_FLASHING_INIT_COMMUNICATION;
        }
        /// <summary>
        /// Drops whatever is waiting in the receive buffer of the static port shared by every
        /// modbus_communication_class object, so those bytes are not taken as the next reply.
        /// </summary>
        public void discard_input()
            { 
              modbus_communication_class.port.DiscardInBuffer();
             }
        /// <summary>
        /// frame_no is both the index into code_frames and the number sent. Example: frame_length
        /// 16 gives length byte 15 and tx_len 19 after the data. The helper is called with 20, and
        /// 23 bytes are sent.
        /// </summary>
        public void transmit_code_frame(firmware_file_class obj,byte frame_no)
        {
            this.tx_len = 0;
            this.txed_data[this.tx_len++] = FRAME_START;
            this.txed_data[this.tx_len++] = frame_no;
            this.txed_data[this.tx_len++] = (byte) (obj.code_frames[frame_no].frame_length - 1); // minus 1 as we dont want to include the length as sum
            for (int i = 0; i < obj.code_frames[frame_no].frame_length; i++)
            {
                this.txed_data[this.tx_len++] = obj.code_frames[frame_no].frame_data[i];
            }
            modbus_communication_class.append_rt_xp_crc_and_xp_terminator(txed_data, (uint)(this.tx_len + 1));
            this.tx_len += 3 + 1;
            this.transmit_data();
            this.rx_timeout = FLASHING_PACKET_TIMEOUT;
            this.rx_max_data = 7;
            this.tx_msg.cmd_name = modbus_communication_class.Reg_Name.BMS_FLASHING_TRANSMIT_CODE_FRAME;
        }
        /// <summary>
        /// Same layout as a code frame, but the frame number comes from vector_frame itself, and +=
        /// 4 equals the 3 + 1 used there.
        /// </summary>
        public void transmit_vector_frame(firmware_file_class obj)
        {
            this.tx_len = 0;
            this.txed_data[this.tx_len++] = FRAME_START;
            this.txed_data[this.tx_len++] = obj.vector_frame.frame_no;
            this.txed_data[this.tx_len++] = (byte) (obj.vector_frame.frame_length - 1);// minus 1 as we dont want to include the length as sum
            for (int i = 0; i < obj.vector_frame.frame_length; i++)
            {
                this.txed_data[this.tx_len++] = obj.vector_frame.frame_data[i];
            }
            modbus_communication_class.append_rt_xp_crc_and_xp_terminator(txed_data, (uint)(this.tx_len + 1));
            this.tx_len += 4;
            this.transmit_data();
            this.rx_timeout = FLASHING_PACKET_TIMEOUT;
            this.rx_max_data = 7;
            this.tx_msg.cmd_name = modbus_communication_class.Reg_Name.BMS_FLASHING_TRANSMIT_VECTOR_FRAME;
        }

    }
}

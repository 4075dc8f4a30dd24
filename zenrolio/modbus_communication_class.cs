using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO.Ports;
using System.Threading;

namespace zenrolio
{
    public class modbus_communication_class
    {
        /// <summary>
        /// Fixed capacity of cmd_data in generic_msg; the marshalled layout also depends on this
        /// value through SizeConst.
        /// </summary>
        protected const int MAX_CMD_DATA_LEN = 512;
        /// <summary>
        /// Size of both rxed_data and txed_data, so every frame sent or compared must fit in 1024
        /// bytes.
        /// </summary>
        protected const int MAX_RX_BUF_SIZE = 1024;

        /// <summary>
        /// Byte offsets inside a frame: slave address, function code, register address high and
        /// low, register count high and low, then, for a multiple-register write, the byte count
        /// and the first data byte.
        /// </summary>
        protected const int ADDRESS_LOC = 0x00;
        protected const int FUNCTION_LOC = 0x01;
        protected const int REG_ADDR_MSB = 0x02;
        protected const int REG_ADDR_LSB = 0x03;
        protected const int NUM_REG_MSB = 0x04;
        protected const int NUM_REG_LSB = 0x05;
        protected const int NUM_BYTES_WRITE = 0x06;
        protected const int START_BYTES_WRITE = 0x07;
        protected const int READ_MULTIPLE_REG_CMD = 0x03;
        protected const int WRITE_MULTIPLE_REG_CMD = 0x10;
        protected const int MODBUS_BROADCAST_SLEEP_STATUS_CMD = 0x00;
        protected const int XP_CALIBRATION_CMD = 0x05;
        protected const int MODBUS_READ_HOLDING_REGISTERS = 0x03;
        protected const int MODBUS_FORCE_SINGLE_COIL = 0x05;
        protected const int MODBUS_PRESET_MULTIPLE_REGISTERS = 0x10;
        
        /// <summary>
        /// Base length of a multiple-register write frame before its data bytes are added.
        /// </summary>
        protected const byte WRITE_MULTIPLE_REG_CMD_BASE_LEN = 11;
        protected const byte READ_MULTIPLE_REG_CMD_LEN = 10;
        public const int READ_BATTERY_MODEL_LEN =12;
        public const int READ_SERIAL_NO_LEN = 12;
        public const int READ_DIRECT_MODULE_VOLTAGE_LEN = 2;
        public const int READ_MODULE_VOLTAGE_SUM_CELLS_LEN = 2;
        public const int READ_SOC_LEN = 2;
        public const int READ_CELL_BANK_VOLTAGES_LEN = 12;
        public const int READ_CELL_BANK_TEMP_LEN = 6;
        public const int READ_PCBA_TEMP_LEN = 2;
        public const int SET_CALIBRATION_MODE_LEN = 4;
        public const int SET_CELL_VOLTAGE_SLOPE_OFFSET_LEN = 16;
        public const int SET_CELL_TEMP_DIFFERENCE_LEN = 4;
        public const int SET_PCBA_TEMP_DIFFERENCE_LEN = 2;

        public const int XP_READ_SERIAL_NO_LEN = 2;
        public const int MODEL_CHAR_POSITION = 10;
        public const int XP_READ_MODULE_CURRENT_LEN = 2;
        public const int RT_READ_CELL_BANK_TEMP_LEN = 4;
        public const int RT_READ_MODULE_CURRENT_LEN = 8;
        public const int RT_READ_CELL_BANK_VOLTAGES_LEN = 8;

        public _BATTERY_TYPE battery_type;
        public byte rx_max_data;
        /// <summary>
        /// SizeConst applies only when the field is marshalled; the array actually allocated in the
        /// constructor holds 1024 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[] rxed_data;
        public byte read_index;
        public uint rx_timeout;
        protected bool rx_timer_expired;
        protected bool rx_crc_match;
        #region Extern declaration
        /// <summary>
        /// Native CRC helpers from comm_lib.dll; the arrays are passed as pointers, so len must not
        /// exceed the array length or the native code reads or writes past the buffer.
        /// </summary>
        [DllImport("comm_lib.dll", EntryPoint = "calculate_rt_xp_crc_with_start_index", CallingConvention = CallingConvention.StdCall)]
        public extern static UInt16 calculate_rt_xp_crc_with_start_index(UInt32 index, [MarshalAs(UnmanagedType.LPArray)]byte[] data, uint len);

        [DllImport("comm_lib.dll", EntryPoint = "calculate_rt_xp_crc", CallingConvention = CallingConvention.StdCall)]
        public extern static UInt16 calculate_rt_xp_crc([MarshalAs(UnmanagedType.LPArray)]byte[] data, uint len);

        /// <summary>
        /// Writes the CRC after the first len bytes, so data must have room for at least len plus
        /// the CRC bytes.
        /// </summary>
        [DllImport("comm_lib.dll", EntryPoint = "append_rt_xp_crc", CallingConvention = CallingConvention.StdCall)]
        public extern static void append_rt_xp_crc([MarshalAs(UnmanagedType.LPArray)]byte[] data, uint len);

        [DllImport("comm_lib.dll", EntryPoint = "append_rt_xp_crc_and_xp_terminator", CallingConvention = CallingConvention.StdCall)]
        public extern static void append_rt_xp_crc_and_xp_terminator([MarshalAs(UnmanagedType.LPArray)]byte[] data, uint len);
        #endregion
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[] txed_data;
        public ushort tx_index;
        public ushort tx_len;
        public ushort[] cell_voltage_actual;
        public sbyte[] cell_temp_actual;
        public sbyte[] pcba_temp_actual;
        public byte[] serial_no_to_be_updated;
        public byte module_id_to_be_updated;
        public string[] ports;
        /// <summary>
        /// Static, so all instances share one port; opening on one instance replaces the port
        /// object seen by every other instance.
        /// </summary>
        public static System.IO.Ports.SerialPort port;
        public bool port_open;
        public int baud_rate;
        public int port_index;
        public byte ch;

        protected Timer rx_timer;
        protected TimerCallback rx_timer_callback_delegate;
        public bool battery_found;

        public System.IO.Ports.Parity port_parity;
        /// <summary>
        /// Delegate that decides subsequent transaction based on serial number of battery found
        /// </summary>
        public delegate_function_call function_to_invoke;

        private SerialError error;
        
        /// <summary>
        /// Used when a new expected response is received from battery.
        /// Used in Windows Forms program to update text boxes and labels when expected response is received.
        /// Cannot directly refer to Windows forms text boxes and labels in this class.
        /// Need to relay the received event from U-Charge V2.0 DLL to upper program using EventHandler 
        /// 
        /// Using EventHandler because, 1 such relay function can connect to many such "DLL access". 
        /// In C++ equivalent can mean, function pointer of lower layer can be assigned to function pointer in upper layer. 
        /// Means upper program has one "upper layer function pointers" whereas, lower layer has many "lower layer function pointers
        /// for which they can be invoked in the upper program as event handlers
        /// Since upper program can have multiple function pointers for receiving a particular event from lower layer. Can reuse this
        /// code in other programs, by writing functions to receive the same event.(Ref: Cpp version)
        /// </summary>
        /// Create and register two events, one when positive response received, other using which application can be intimated with failures
        public event EventHandler rx_expected_response_handler;
       
        /// <summary>
        /// To receive the negative response events from DLL
        /// </summary>
        public event EventHandler rx_negative_response_handler;

       
        /// <summary>
        /// To convert structure object into bytes.
        /// </summary>
        /// <param name="object_ptr"></param>
        /// <param name="len"></param>
        public void copy_as_bytes(Object object_ptr, int len)
        {
            // Pinning keeps the garbage collector from moving the object while Marshal.Copy reads
            // from its raw address. Only blittable objects can be pinned; passing an object
            // holding references or non-blittable fields throws here.
            GCHandle handle_ptr = GCHandle.Alloc(object_ptr, GCHandleType.Pinned);
            try
            {
                // Copies exactly len bytes from the start of the object into txed_data; len must
                // not exceed the object's unmanaged size or the txed_data length (1024), or the
                // copy reads past the object or throws.
                Marshal.Copy(handle_ptr.AddrOfPinnedObject(), txed_data, 0, len);
            }
            finally
            {
                // Freed in finally so a failed copy never leaves the object pinned for the life of
                // the process.
                handle_ptr.Free();
            }
        }


        /// <summary>
        /// To Declare structure for different "BMS core version"
        /// </summary>

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class generic_msg
        {
            public byte address;
            public byte function;
            public byte num_reg_msb;
            public byte num_reg_lsb;
            public byte crc_msb;
            public byte crc_lsb;
            public byte len;
            public ushort reg_addr;
            public bool got_expected_response;
            public XP_CALIBRATION_COMMAND_STRUCT calibration_msg; 
            public byte cmd_bytes_len;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CMD_DATA_LEN)]
            public byte[] cmd_data;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = READ_BATTERY_MODEL_LEN)]
            public byte[] model;
            public Reg_Name cmd_name;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = READ_SERIAL_NO_LEN)]
            public byte[] serial_no;               
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public ushort[] cell_bank_voltages; //not used for XP
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public ushort[] cell_bank_voltages_2_5;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public ushort[] cell_bank_voltages_3_5;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public sbyte[] cell_bank_temp;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public sbyte[] pcba_temp;
            public ushort direct_module_voltage;
            public ushort module_voltage_sum_cells;
            public byte soc;
            public int module_current; // not used for XP
            public int coarse_current;
            public int precise_current;
            public int coarse_current_0a;
            public int precise_current_0a;
            public int coarse_current_2a_load;
            public int precise_current_2a_load;
            public int coarse_current_50a_load;
            public int precise_current_50a_load;
            public int coarse_charge_current_1a;
            public int precise_charge_current_1a;
            public int coarse_charge_current_6a;
            public int precise_charge_current_6a;

            public string serial_no_print_string; // variable used to display serial number string after modbus slave responds with XP modbus response.
            public string model_no_print_string;

            public generic_msg()
            {
                model = new byte[READ_BATTERY_MODEL_LEN];
                serial_no = new byte[READ_SERIAL_NO_LEN];
                cell_bank_voltages = new ushort[6];
                cell_bank_voltages_2_5 = new ushort[6];
                cell_bank_voltages_3_5 = new ushort[6];
                cell_bank_temp = new sbyte[6];
                pcba_temp = new sbyte[2];
                cmd_data = new byte[MAX_CMD_DATA_LEN];
            }
            public byte module_id_new; // To update id while writing
        } public generic_msg tx_msg, rx_msg;

        /// <summary>
        /// Six bytes with no padding, laid out in the same order as the frame offsets 0x00 to 0x05,
        /// so it can be copied into txed_data with copy_as_bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct READ_WRITE_MULTIPLE_REG_STRUCT
        {
            public byte address;
            public byte function;
            public byte reg_addr_msb;
            public byte reg_addr_lsb;
            public byte num_reg_msb;
            public byte num_reg_lsb;
        };


        public byte XP_CELL_BANK_VOLTAGES_LEN = 12;
        public byte XP_CELL_BANK_TEMP_LEN = 6;
        public byte XP_PCBA_TEMP_LEN = 2;

        /// <summary>
        /// Flags enum, so several bits can be combined into one 16-bit status register value.
        /// </summary>
        [Flags]
        protected enum MODBUS_STATUS_REG_ENUM:ushort
        {
            SOC_CALIBRATION = 0x01,
            ENTER_EXIT_CALIBRATION = 0x08,
            LOG_RAM_REGISTER_TO_FLASH = 0x0080,
            ZERO_AMP_CURRENT_CALIBRATION = 0x0100,
            TEN_AMP_CURRENT_CALIBRATION = 0x0200,       
            HUNDRED_AMP_CURRENT_CALIBRATION = 0x0400, 
            TEMPERATURE_CALIBRATION = 0x0800,
            CELL_VOLTAGE_CALIBRATION = 0x2000,
            RESET_BATTERY = 0x1000,
        };

        /// <summary>
        /// Several names share a value, for example RT_MODULE_ID, XP_MODULE_ID and
        /// BMS_FLASHING_INIT_COMMUNICATION; converting a value back to a name returns only one of
        /// them.
        /// </summary>
        public enum Reg_Name : int
        {
            RT_MODULE_ID = 0,
            RT_SERIAL_NO = 1,
            RT_READ_BATTERY_MODEL = 24,
            RT_READ_DIRECT_MODULE_VOLTAGE = 57,
            RT_READ_MODULE_VOLTAGE_SUM_CELLS = 59,
            RT_READ_SOC = 61,
            RT_READ_CELL_BANK_VOLTAGES = 64,
            RT_READ_CELL_BANK_TEMP = 41,
            RT_READ_MODULE_CURRENT = 51,
            RT_READ_PCBA_TEMP = 49,
            RT_SET_CALIBRATION_MODE = 62,
            RT_SET_COARSE_CURRENT_OFFSET = 78,
            RT_SET_PRECISE_CURRENT_OFFSET = 79,
            RT_SET_COARSE_CHARGE_CURRENT_SLOPE = 80,
            RT_SET_PRECISE_CHARGE_CURRENT_SLOPE = 81,
            RT_SET_COARSE_DISCHARGE_CURRENT_SLOPE = 82,
            RT_SET_PRECISE_DISCHARGE_CURRENT_SLOPE = 83,
            RT_SET_CELL_VOLTAGE_SLOPE_OFFSET = 84,
            RT_SET_CELL_TEMP_DIFFERENCE = 92,
            RT_SET_PCBA_TEMP_DIFFERENCE = 96,
            XP_MODULE_ID = 0,
            XP_SERIAL_NO = 57,
            RT_READ_SERIAL_NO_MSB = 57,
            XP_MODULE_CURRENT_DC_POLARITY = 64,
            XP_CURRENT_CALIBRATION_INPUT = 57,
            XP_READ_BATTERY_MODEL = 233,
            XP_READ_SOC = 63,
            XP_READ_DIRECT_MODULE_VOLTAGE = 71,
            XP_READ_MODULE_VOLTAGE_SUM_CELLS = 66,
            XP_READ_CELL_BANK_VOLTAGES = 72,
            XP_READ_CELL_BANK_TEMP = 81,
            XP_READ_MODULE_CURRENT = 64,
            XP_READ_PCBA_TEMP = 65,
            XP_CELL_VOLTAGE_CALIBRATION_INPUT = 100,
            XP_CELL_TEMP_CALIBRATION_INPUT = 94,
            XP_PCBA_TEMP_CALIBRATION_INPUT = 92,
            BMS_FLASHING_INIT_COMMUNICATION = 1,
            BMS_FLASHING_TRANSMIT_CODE_FRAME = 2,
            BMS_FLASHING_TRANSMIT_VECTOR_FRAME = 3,
        };

        /// <summary>
        /// Five packed bytes in frame order, so the struct can be copied byte for byte into a
        /// frame.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct XP_CALIBRATION_COMMAND_STRUCT
        {
            public byte address;
            public byte function;
            public byte set_or_clear_cmd;
            public byte modbus_status_reg_msb;
            public byte modbus_status_reg_lsb;
        };

        public delegate void delegate_function_call(byte dev_id);

        public modbus_communication_class()
        {
            ports = null;
            close_port();
            port_open = false;
            tx_msg = new generic_msg();
            rx_msg = new generic_msg();
            rxed_data = new byte[MAX_RX_BUF_SIZE];
            txed_data = new byte[MAX_RX_BUF_SIZE];
            tx_index = 0;
            tx_len = 0;
            rx_timer_callback_delegate = new TimerCallback(this.rx_timer_callback);
            // The timer is created without a due time, so it does not fire until Change is called
            // on it.
            rx_timer = new Timer(rx_timer_callback_delegate);

            // Mark parity is the default until port_parity is changed before open_port.
            port_parity = System.IO.Ports.Parity.Mark;
            battery_found = false;
            battery_type = _BATTERY_TYPE.E2_SERIES;
            cell_voltage_actual = new ushort[6];
            cell_temp_actual = new sbyte[6];
            pcba_temp_actual = new sbyte[2];
            serial_no_to_be_updated = new byte[READ_SERIAL_NO_LEN];
        }

        /// <summary>
        /// Destructor for this class, where, port is being closed if there as part of closing application.
        /// </summary>
        ~modbus_communication_class()
        {
            // Finalizers run on the finalizer thread at an unknown time; port is static, so only
            // an instance that still has it open closes it.
            if (port_open)
                close_port();
        }

        /// <summary>
        /// To get serial port names. e.g COM1, COM2, COM3, COM4. 
        /// </summary>
        /// Exceptions are thrown just in case of PC unable to enumerate serial ports
        public void get_serial_ports()
        {
            try
            {
                ports = SerialPort.GetPortNames();
            }
            catch (Exception ex)
            {
                throw new Exception("Cannot get list of serial ports \r\n" + ex.Message);
            }
        }

        public void use_existing_enumerated_ports(string [] ports)
        {
            this.ports = new string[ports.Length];
            System.Array.Copy(ports,this.ports,ports.Length);
        }

        private void get_unique_ports()
        {
            Dictionary<string, string> port_dictionary = new Dictionary<string, string>();
            ports = SerialPort.GetPortNames();

            //populate dictionary list removing any duplicates, which are not added, because key has to be unique, irrespective of entry
            foreach (string port in ports)
            {
                try //catch exception where duplicate names are added
                {
                    // Dictionary.Add throws on a duplicate key, so a port name listed twice by the
                    // OS is kept once and the repeat is skipped.
                    port_dictionary.Add(port, port);
                }
                catch (Exception)//just ignore exception for same port being available in OS
                {
                }
            }

            // The array is sized to the distinct count, so it holds no empty slots; order follows
            // dictionary enumeration, which is not guaranteed to match the OS order.
            ports = new string[port_dictionary.Count];
            uint i = 0;

            foreach (KeyValuePair<string, string> port in port_dictionary)
                ports[i++] = port.Key;
        }

        /// <summary>
        /// To get serial port names. e.g COM1, COM2, COM3, COM4. 
        /// </summary>
        /// <param name="only_use_specified_port"></param>
        /// Exceptions are thrown just in case of PC unable to enumerate serial ports
        /// If only_use_specified_port is not "no", only this specific port is kept, failing which an exception is thrown.
        public void get_serial_ports(string only_use_specified_port)
        {
            try
            {
                get_unique_ports();
                // Comparison against "no" ignores case, so "NO" or "No" also keep the full list.
                // The later match against the port names is case-sensitive, so "com3" does not
                // find "COM3".
                if (String.Compare(only_use_specified_port, "no", true) != 0)
                {
                    bool port_found = false;

                    for (int i = 0; i < ports.Length; i++)
                        if (String.Compare(only_use_specified_port, ports[i]) == 0)
                        {
                            port_found = true; break;
                        }

                    if (port_found == true)
                    {
                        // The list shrinks to just the requested port, so index 0 in open_port
                        // then always refers to it.
                        ports = new string[1];
                        ports[0] = only_use_specified_port;
                    }
                    else
                    {
                        // Thrown inside the try, so the caller sees it wrapped once more with the
                        // "Cannot get list of serial ports" prefix.
                        throw new Exception("only_use_specified_port == " + only_use_specified_port + " but, port not found");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Cannot get list of serial ports \r\n" + ex.Message);
            }
        }

        /// <summary>
        /// To Find and Open the port where battery is connected.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="dev_id"></param>
        public virtual void discover_port(byte index, byte dev_id)
        {
            port_open = false;
        }

       


        /// <summary>  
        /// To Handle Serial port Rx error
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ErrorReceivedHandler(object sender, SerialErrorReceivedEventArgs e)
        {
            error = e.EventType;
            // Reads one byte from the static port after an error report; this blocks until a byte
            // arrives or the read timeout expires, and throws if the port has been closed and set
            // to null.
            port.ReadByte();
        }

        /// <summary>
        /// To transmit wake up character for communication 
        /// </summary>
        public virtual void wakeup_battery()
        {

        }

        /// <summary>
        /// To open serial port using index
        /// </summary>
        /// <param name="index"></param>
        /// <param name="baud_rate"></param>
        public void open_port(int index, int baud_rate)
        {
            try
            {
                // Fixed framing of 8 data bits and one stop bit; parity comes from port_parity,
                // which starts as Mark in the constructor and can be changed before this call.
                port = new SerialPort(ports[index], baud_rate, port_parity, 8, StopBits.One);
                // port_open is set before Open is attempted; the catch below clears it again if
                // Open throws.
                port_open = true;
                this.baud_rate = baud_rate;
                port_index = index;
                ch = 0;
                read_index = 0;
                // Only SystemException and its subclasses are caught; an index outside ports
                // throws IndexOutOfRangeException here, and the message built in the catch indexes
                // ports again with the same value, which throws again.
                port.Open();
            }
            catch (SystemException ex)
            {
                port_open = false;
                throw new Exception("Cannot open serial port: " + ports[index] + "\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// To close opened serial port
        /// </summary>
        public void close_port()
        {
            if (port != null)
            {
                // port is static, so closing it here closes the one port shared by every instance
                // of this class.
                port.Close();
                port = null;
                port_open = false;
            }
        }

        /// <summary>
        /// To change the baudrate
        /// </summary>
        /// <param name="new_baud_rate"></param>
        /// Not used as Application work on selected baud rate and not change randomly 
        /// Typically. Fails before connection to battery
        public void change_baud_rate(int new_baud_rate)
        {
            if (port_open)
            {
                // Only the stored value changes; the open SerialPort keeps its current BaudRate,
                // so the new rate takes effect only after the port is reopened with it.
                baud_rate = new_baud_rate;
            }
        }

        /// <summary>
        /// To transmit data provided by preceding functions over serial port
        /// </summary>
        /// Does the core transmit of data from PC to battery over serial port
        /// Any security checks are part of each function providing tx_data
        public void transmit_data()
        {
            try
            {
                //convert from array object
                port.Write(txed_data, 0, tx_len); //('\r') terminator not required for our application as message length fixed for each application
            }
            catch (Exception ex)
            {
                throw new Exception("Write to serial port: \r\n" + ex.Message);
            }
        }

        /// <summary>
        /// To Expire Rx message if not received in specified timeout
        /// </summary>
        /// <param name="stateInfo"></param>
        protected void rx_timer_callback(Object stateInfo)
        {
            // Runs on a thread-pool thread; the flag is a plain bool, so a polling loop on another
            // thread reads it without any memory barrier.
            rx_timer_expired = true;
        }

        protected void call_rx_expected_response_handler()
        {
            // The field is read twice, so a handler removed on another thread between the null
            // check and the call can leave it null at the call; copying it to a local first would
            // close that window.
            if (rx_expected_response_handler != null)
                rx_expected_response_handler(this, null);
        }

        protected void call_rx_negative_response_handler()
        {
            if (rx_negative_response_handler != null)
                rx_negative_response_handler(this, null);
        }
        /// <summary>
        /// To read battery model from BMS
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void read_model(byte dev_id)
        {

        }

        /// <summary>
        /// To read battery serial number from BMS
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void read_serial_no(byte dev_id)
        {

        }

        /// <summary>
        /// To read direct module voltage from BMS
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void read_direct_module_voltage(byte dev_id)
        {

        }

        /// <summary>
        /// To read module voltage of cells from BMS
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void read_module_voltage_sum_cells(byte dev_id)
        {

        }

        /// <summary>
        /// To read SOC (State Of Charge) from BMS
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void read_soc(byte dev_id)
        {

        }

        /// <summary>
        /// To read module current from BMS
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void read_module_current(byte dev_id)
        {

        }

        /// <summary>
        /// To read cell bank voltage from BMS
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void read_cell_bank_voltages(byte dev_id)
        {

        }

        /// <summary>
        /// To read cell bank temperatures from BMS
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void read_cell_bank_temps(byte dev_id)
        {

        }

        /// <summary>
        /// To read PCBA temperatures from BMS
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void read_pcba_temps(byte dev_id)
        {

        }

        /// <summary>
        /// To update serial number to BMS
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void update_serial_no(byte dev_id)
        {

        }

        /// <summary>
        /// To update module ID to BMS
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void update_module_id(byte dev_id)
        {

        }

        /// <summary>
        /// To enter calibration mode
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void enter_calibration_mode(byte dev_id)
        {


        }

        /// <summary>
        /// To exit from calibration mode
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void exit_calibration_mode(byte dev_id)
        {
        }

        /// <summary>
        /// To update cell temperature difference
        /// </summary>
        /// <param name="dev_id"></param>
        ///Once has been required to change value in BMS core (via command line) to check 
        ///conversion is happening to ensure voltage/current measurement error are not caused in
        ///double layer calibration, when overall BMS not properly calibrated
        public virtual void update_cell_temp_difference(byte dev_id)
        {

        }

        /// <summary>
        /// To update PCBA temperature difference
        /// </summary>
        /// <param name="dev_id"></param>
        ///Once has been required to change value in BMS core (via command line) to check 
        ///conversion is happening to ensure voltage/current measurement error are not caused in
        ///double layer calibration, when overall BMS not properly calibrated
        public virtual void update_pcba_temp_difference(byte dev_id)
        {
        }

        /// <summary>
        /// To save 2.5V signal standard calibration data.
        /// </summary>
        public virtual void save_2_5v_cell_calibration_data()
        {

        }

        /// <summary>
        /// To save 3.5V signal standard calibration data. 
        /// </summary>
        public virtual void save_3_5v_cell_calibration_data()
        {
        }

        /// <summary>
        /// To calculate and update cell voltages with slope and offset
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void calculate_and_update_cell_voltages_slope_offset(byte dev_id)
        {
        }

        /// <summary>
        /// To Save 1A charge current standard calibration data
        /// </summary>
        public virtual void save_1a_charge_current_calibration_data()
        {
        }

        /// <summary>
        /// To Save 6A charge current standard calibration data
        /// </summary>
        public virtual void save_6a_charge_current_calibration_data()
        {
        }

        /// <summary>
        /// To Save 0A (zero) current standard calibration data
        /// </summary>
        public virtual void save_0a_current_calibration_data()
        {
        }

        /// <summary>
        /// To Save 2A load current standard calibration data
        /// </summary>
        public virtual void save_2a_current_calibration_data()
        {

        }

        /// <summary>
        /// To Save 50A load current standard calibration data
        /// </summary>
        public virtual void save_50a_current_calibration_data()
        {

        }

        /// <summary>
        /// To update precise discharge current slope  
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void update_precise_discharge_current_slope(byte dev_id)
        {
        }

        /// <summary>
        /// To update precise charge current slope  
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void update_precise_charge_current_slope(byte dev_id)
        {
        }

        /// <summary>
        /// To update precise charge current offset  
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void update_precise_charge_current_offset(byte dev_id)
        {
        }

        /// <summary>
        /// To update coarse charge current slope
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void update_coarse_charge_current_slope(byte dev_id)
        {
        }

        /// <summary>
        /// To update coarse charge current offset
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void update_coarse_charge_current_offset(byte dev_id)
        {
        }

        /// <summary>
        /// To update precise discharge current offset  
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void update_precise_discharge_current_offset(byte dev_id)
        {
        }

        /// <summary>
        /// To update coarse discharge current slope
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void update_coarse_discharge_current_slope(byte dev_id)
        {
        }

        /// <summary>
        /// To update coarse discharge current offset
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void update_coarse_discharge_current_offset(byte dev_id)
        {
        }

        /// <summary>
        /// To read from process call received in serialport
        /// </summary>
        public virtual bool read_process()
        {
            return false;
        }

        /// <summary>
        /// To send cell bank actual voltages from previous reading
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void write_cell_bank_actual_voltages(byte dev_id)
        {
        }

        /// <summary>
        /// To check if transmit and received is equal or not
        /// </summary>
        /// <param name="length"></param>
        /// <returns></returns>
        public bool is_tx_rx_equal(uint length)
        {
            // length must be no more than 1024, the size of both buffers, or indexing throws; a
            // length of zero returns true.
            for (uint index = 0; index < length; index++)
                if (txed_data[index] != rxed_data[index])
                    return false;

            return true;
        }

        /// <summary>
        /// To do cell bank voltage calibration for XP, CD, RT
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void cell_bank_voltage_calibration_signal(byte dev_id)
        {
        }

        /// <summary>
        /// To log or save calibration data to flash
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void log_calibration_data_to_flash(byte dev_id)
        {
        }

        /// <summary>
        /// To do cell temperature calibration for XP, CD, RT
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void cell_temp_calibration_signal(byte dev_id)
        {
        }

        /// <summary>
        /// To do pcba temperature calibration for XP, CD, RT
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void pcba_temp_calibration_signal(byte dev_id)
        {
        }

        /// <summary>
        /// To do discharge 0 amps load condition calibration for XP, CD, RT
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void discharge_0a_calibration_signal(byte dev_id)
        {
        }

        /// <summary>
        /// To do discharge 10 amps load condition calibration for XP, CD, RT
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void discharge_10a_calibration_signal(byte dev_id)
        {
        }
        /// <summary>
        /// To do discharge 100 amps load condition calibration for XP, CD, RT
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void discharge_100a_calibration_signal(byte dev_id)
        {
        }

        /// <summary>
        /// To reset the battery
        /// </summary>
        /// <param name="dev_id"></param>
        public virtual void reset_battery(byte dev_id)
        {
        }
    };
}

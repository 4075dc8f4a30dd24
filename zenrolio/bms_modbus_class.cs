using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO.Ports;

namespace zenrolio
{
    /// <summary>
    /// Answers only frames addressed to APP_ID. The port, rxed_data, read_index, rx_msg and the rx
    /// timer it works with are not declared in this class and are used as inherited state.
    /// </summary>
    public class bms_modbus_class : xp_msg_class
    {
    /// <summary>
    /// Outcome recorded in state_last_operation: got_expected_response sets STATE_SUCCESS and
    /// no_expected_response sets STATE_FAILURE.
    /// </summary>
    public enum MODBUS_OPERATION_STATE
    {
        STATE_IDLE = 0,
        STATE_FAILURE,
        STATE_SUCCESS
    };

    /// <summary>
    /// Values held in register 0 (pc_registers[0]). This program puts 1 or 2 there to announce a
    /// read or write request, the device writes 3 (PC_OPERATION_DONE) to end the exchange, and 0
    /// marks no request.
    /// </summary>
    private enum VALID_PC_CONFIG_STATUS {PC_NO_REQUEST=0,PC_REQUESTING_TO_READ_BMS_CONFIG,PC_REQUESTING_TO_WRITE_NEW_BMS_CONFIG,PC_OPERATION_DONE};
    

    /// <summary>
    /// Wire image of register block 1. Pack=1 with only byte fields keeps it at 18 bytes in field
    /// order, so up to 9 registers are read or written straight from its memory; the bit fields
    /// below are set and tested with the BIT_ constants.
    /// </summary>
    [StructLayout(LayoutKind.Sequential,Pack=1)]
    public struct BMS_CONFIG_MODBUS_PACKET_TYPE
    {
    public byte configuration_revision;
    public byte weldarex_battery_type;
    public byte no_of_battery_modules;
    public byte no_of_modules_in_series;
    public byte battery_management_type;
    public byte can_bus_speed;
    public byte vmu_type;
    /*charger_control[7:5] = Brusa Chargers in Parallel
      charger_control[4] = On and Off Charger control
      charger_control[3] = ISO Fault open contactor
      charger_control[2:1] = Charge Indicator type
      charger_control[0] = Brusa Charger Control
    */
    public byte charger_control;   
    /* contactor_information[7] = Feedback of Auxillary Discharge Contactor
       contactor_information [6] = Feedback of Main Discharge Contactor
       contactor_information [5] = Feedback of Auxillary Charge Contactor
       contactor_information [4] = Feedback of Main Charge Contactor
       contactor_information [3] = same_contactor_for_charge_discharge
       contactor_information [2] = discharge_needs_pre_charge
       contactor_information [1] = charge_needs_pre_charge
       contactor_information [0] = bms_cuts_off_charge_discharge
    */
    public byte contactor_information;  
    /* analog_digital_output_signals[7] = unused
       analog_digital_output_signals[6] = unused
       analog_digital_output_signals[5] = unused
       analog_digital_output_signals[4] = unused 
       analog_digital_output_signals[3] = SOC as Analog Output
       analog_digital_output_signals[2] = early_warning_used
       analog_digital_output_signals[1] = disable_regen_current_used
       analog_digital_output_signals[0] = bms_fault_used
    */
    public byte analog_digital_output_signals; 
    /* analog_input_signals[7] = unused
       analog_input_signals[6] = unused
       analog_input_signals[5] = unused 
       analog_input_signals[4] = unused
       analog_input_signals[3] = unused
       analog_input_signals[2] = unused 
       analog_input_signals[1] = unused
       analog_input_signals[0] = Vehicle Fault used
    */
    public byte analog_input_signals;   
                                       
    /// <summary>
    /// Bit 0 system SOC use, bit 1 module interconnect type, bit 2 insulation check, bit 3 CAN bus
    /// PC monitor, bit 4 VMU timeout protection, bit 5 sanity error check, bit 6 power-up
    /// insulation check, bit 7 auto insulation check, following the BIT_ constants below.
    /// </summary>
    public byte other_parameters;
    public byte charge_current_set_point_main;
    public byte charge_current_set_point_equalizing;
    public byte vstack_can_scale_factor;
    public byte bms_number;
    /// <summary>
    /// Only bit 0 (standby CAN monitoring) is packed and unpacked by this class.
    /// </summary>
    public byte other_parameters2;
    public byte unused;
    }

    
    /// <summary>
    /// Wire image of register block 2: 16 bytes, so at most 8 registers. Each 16-bit limit is split
    /// into _msb and _lsb bytes so the raw memory copy sends it high byte first whatever the host
    /// byte order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BMS_CONFIG_SET_POINT_1_PACKET_TYPE
    {
    public byte warn_limit_over_temp_battery;
    public byte warn_limit_over_temp_pcba;
    public byte warn_limit_critically_discharged_msb;
    public byte warn_limit_critically_discharged_lsb;
    public byte warn_limit_over_volt_msb;
    public byte warn_limit_over_volt_lsb;
    public byte alarm_limit_over_temp_battery;
    public byte alarm_limit_over_temp_pcba;
    public byte alarm_limit_critically_discharged_msb;
    public byte alarm_limit_critically_discharged_lsb;
    public byte alarm_limit_over_volt_msb;
    public byte alarm_limit_over_volt_lsb;
    public byte end_main_charge_vcell_limit_msb;
    public byte end_main_charge_vcell_limit_lsb;
    public byte equalizing_charge_vcell_limit1_msb;
    public byte equalizing_charge_vcell_limit1_lsb;
    }

    /// <summary>
    /// Wire image of register block 3: 34 bytes with Pack=1, so at most 17 registers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BMS_CONFIG_SET_POINT_2_PACKET_TYPE
    {
    public byte equalizing_charge_vcell_limit2_msb;
    public byte equalizing_charge_vcell_limit2_lsb;
    public byte equalizing_charge_current_limit1;
    public byte equalizing_charge_current_limit2;
    public byte shutdown_limit_over_volt_msb;
    public byte shutdown_limit_over_volt_lsb;
    public byte shutdown_limit_under_volt_msb;
    public byte shutdown_limit_under_volt_lsb;
    public byte shutdown_limit_over_temp_battery;
    public byte shutdown_limit_over_temp_pcba;
    public byte auto_insulation_check_interval;
    public byte early_warning_flags;
    public byte warn_limit_low_soc;
    public byte soc_mismatch_warn_threshold;

    public byte c2_off_threshold_volt_msb;
    public byte c2_off_threshold_volt_lsb;
    public byte c2_on_threshold_volt_msb;
    public byte c2_on_threshold_volt_lsb;

    /// <summary>
    /// Signed so that thresholds below zero survive the byte copy; they pass through unchanged in
    /// both directions.
    /// </summary>
    public sbyte warn_low_temp_threshold_charge;
    public sbyte warn_low_temp_threshold_discharge;
    public sbyte alarm_low_temp_threshold_charge;
    public sbyte alarm_low_temp_threshold_discharge;
    public sbyte shutdown_low_temp_threshold_charge;
    public sbyte shutdown_low_temp_threshold_discharge;

    /// <summary>
    /// Unlike the split _msb/_lsb pairs, these 16-bit fields go onto and come off the wire in host
    /// byte order, because the struct memory is copied as it is.
    /// </summary>
    public UInt16 warn_current_threshold;
    public UInt16 alarm_current_threshold;
    public UInt16 shutdown_current_threshold;

    public byte warn_current_duration;
    public byte alarm_current_duration;
    public byte shutdown_current_duration;

    public byte configuration_version_number;
    
    }

    /*——————————————————————————————
    * CONSTS                         *
    ——————————————————————————————*/

    private const byte APP_ID = 241;
    private const byte BMS_ID = 240;

    public const byte CONFIGURATION_REVISION_1ST = 1;

    public const byte BIT0 = 0x01;
    public const byte BIT1 = 0x02;
    public const byte BIT2 = 0x04;
    public const byte BIT3 = 0x08;
    public const byte BIT4 = 0x10;
    public const byte BIT5 = 0x20;
    public const byte BIT6 = 0x40;
    public const byte BIT7 = 0x80;


    /// <summary>
    /// charger_control packing: bit 0 Brusa control flag, bits 1-2 charge indicator, bit 3 ISO
    /// fault contactor, bit 4 on/off charger control, bits 5-7 chargers in parallel. A charge
    /// indicator of 2 is stored as 2 &lt;&lt; 1 = 0x04 inside the mask 0x06.
    /// </summary>
    public const byte BIT_BRUSA_CHARGER_CONTROL = BIT0;
    public const byte BITS_OF_CHARGE_INDICATOR = BIT2 | BIT1;
    public const byte BIT_SHIFT_CHARGE_INDICATOR = 1;
    public const byte BIT_ISO_FAULT_OPEN_CONTACTOR = BIT3;
    public const byte BIT_ON_OFF_CHARGER_CONTROL = BIT4;

    /// <summary>
    /// Three bits hold the parallel charger count, so 0 to 7 fit; 3 is stored as 3 &lt;&lt; 5 =
    /// 0x60.
    /// </summary>
    public const byte BITS_OF_BRUSA_CHARGER_IN_PARALLEL = BIT7|BIT6|BIT5;
    public const byte BIT_SHIFT_BRUSA_CHARGER_IN_PARALLEL = 5;

    public const byte BIT_BMS_CUTS_OFF_CHARGE_DISCHARGE = BIT0;
    public const byte BIT_CHARGE_NEEDS_PRE_CHARGE = BIT1;
    public const byte BIT_DISCHARGE_NEEDS_PRE_CHARGE = BIT2;
    public const byte BIT_SAME_CONTACTOR_FOR_CHARGE_DISCHARGE = BIT3;
    public const byte BIT_FEEDBACK_OF_MAIN_CHARGE_CONTACTOR = BIT4;
    public const byte BIT_FEEDBACK_OF_AUXILLARY_CHARGE_CONTACTOR = BIT5;
    public const byte BIT_FEEDBACK_OF_MAIN_DISCHARGE_CONTACTOR = BIT6;
    public const byte BIT_FEEDBACK_OF_AUXILLARY_DISCHARGE_CONTACTOR = BIT7;

    public const byte BIT_BMS_FAULT_USED = BIT0;
    public const byte BIT_DISABLE_REGEN_CURRENT_USED = BIT1;
    public const byte BIT_EARLY_WARNING_USED = BIT2;
    public const byte BIT_SOC_ANALOG_OUTPUT_USED = BIT3;

    public const byte BIT_VEHICLE_FAULT_USED = BIT0;
 
    public const byte BIT_SYSTEM_SOC_USE = BIT0;
    public const byte BIT_MODULE_INTERCONNECT_TYPE = BIT1;
    public const byte BIT_INSULATION_CHECK_USED = BIT2;
    public const byte BIT_CAN_BUS_PC_MONITOR_ENABLED = BIT3;
    public const byte BIT_VMU_TIMEOUT_PROTECTION_ENABLED = BIT4;
    public const byte BIT_SANITY_ERROR_CHECK_ENABLED = BIT5;
    public const byte BIT_POWER_UP_INSULATION_CHECK_ENABLED = BIT6;
    public const byte BIT_AUTO_INSULATION_CHECK_ENABLED = BIT7;

    public const byte BIT_STANDBY_CAN_MONITORING_ENABLED = BIT0;

    /// <summary>
    /// Register addresses name whole blocks rather than word offsets: a request at address 1 reads
    /// or writes config_packet from its first byte, however many registers it covers.
    /// </summary>
    private const UInt16 REG_PC_CONFIG_STATUS = 0;
    private const UInt16 REG_BMS_CONFIG = 1;
    private const UInt16 REG_BMS_CONFIG_SET_POINT_1 = 2;
    private const UInt16 REG_BMS_CONFIG_SET_POINT_2 = 3;
    private const UInt16 REG_BMS_CONFIG_CUSTOMER_SPECIFIC=4;
    
   
    /// <summary>
    /// Sizes pc_registers; only element 0, the status register, is read or written in this class.
    /// </summary>
    private const UInt32 MAX_PC_REGISTERS = 5;

    private const UInt32 UP_COUNT_TO_DECIDE_IF_BUS_IS_IDLE = 10;
    private const UInt32 MAX_CMD_RETRY_COUNT = 3;

    /*————————————————————————————
    * VARIABLES                  *
    ——————————————————————————*/

    public config_view_class config_view_obj;
    /// <summary>
    /// Chosen by set_config_set_point_view_obj from the customer. It stays null when the
    /// constructor gets UNINITIALIZED, and fill_bms_config and update_config_view_from_bms_read
    /// both dereference it, so it must be set before either runs.
    /// </summary>
    public config_set_point_view_class config_set_point_view_obj;
    public config_set_point_view_class_std config_set_point_view_obj_std;
    public config_set_point_view_class_cyrazo config_set_point_view_obj_cyrazo;

    /// <summary>
    /// These events are invoked directly, with null EventArgs, on whichever thread ends the
    /// exchange: the worker for expected responses, the timer callback for time-outs, and the
    /// caller for cancels and busy rejections.
    /// </summary>
    public event EventHandler write_config_rx_expected_response_handler;
    public event EventHandler write_config_rx_negative_response_handler;
    public event EventHandler read_config_rx_expected_response_handler;
    public event EventHandler read_config_rx_negative_response_handler;
    /// <summary>
    /// Set just before each negative response event so its handler can show why the request ended.
    /// </summary>
    public string error_message;

    /// <summary>
    /// Run flag of the worker loop. start_* sets it before the thread starts; do_work clears it on
    /// success, and timer_expired, cancel_config and close clear it and then Join the worker.
    /// </summary>
    Boolean continue_working;
    Thread worker;
    TimerCallback timer_delegate;
    /// <summary>
    /// One-shot time-out for a whole exchange. start_* arms it; do_work on success, timer_expired
    /// itself and cancel_config disarm it.
    /// </summary>
    System.Threading.Timer timer_modbus;
    Int32 rx_queue_check_time;
    /// <summary>
    /// Which request is running; decides which pair of events and messages apply when the exchange
    /// ends.
    /// </summary>
    VALID_PC_CONFIG_STATUS pc_config_request;
    /// <summary>
    /// Element 0 is the status register both sides use to hand the exchange back and forth; the
    /// device may overwrite it through a write command.
    /// </summary>
    UInt16[] pc_registers;
    MODBUS_OPERATION_STATE state_last_operation;
    UInt32 retry_count;

    public int delay_cmd_to_bms;

    
    /// <summary>
    /// Current wire images of blocks 1 to 3, filled either by fill_bms_config before a write or by
    /// the device's write commands during a read.
    /// </summary>
    private BMS_CONFIG_MODBUS_PACKET_TYPE config_packet;
    private BMS_CONFIG_SET_POINT_1_PACKET_TYPE config_set_point_1_packet;
    private BMS_CONFIG_SET_POINT_2_PACKET_TYPE config_set_point_2_packet;


    /// <summary>
    /// Customer specific payload: four 16-bit values, 8 bytes with Pack=1, copied in host byte
    /// order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BMS_CONFIG_WRIGHT_BUS_SPECIFIC_PACKET_TYPE
    {
        public Int16 target_temp;
        public Int16 pid_gain;
        public Int16 pid_period;
        public UInt16 pack_id;
    }

    /// <summary>
    /// Wire image of register block 4: identifier at bytes 0-1 and the payload at bytes 2-9, 10
    /// bytes in all, so at most 5 registers.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct BMS_CONFIG_CUSTOMER_SPECIFIC_PACKET_TYPE
    {
        [FieldOffset(0)]
        public UInt16 customer_identifier;

        [FieldOffset(2)]
        public BMS_CONFIG_WRIGHT_BUS_SPECIFIC_PACKET_TYPE bms_config_wright_bus_specific_packet_type;
    } 

    
    private BMS_CONFIG_CUSTOMER_SPECIFIC_PACKET_TYPE config_customer_specific_packet;

    /*—————————————————————————————
    * EVENTS                      *
    -----------------------------*/
    public EventHandler no_expected_response_handler;
    /// <summary>
    /// Created in the constructor and pointing at got_expected_response, as
    /// no_expected_response_handler points at no_expected_response.
    /// </summary>
    public EventHandler got_expected_response_handler;

    /// <summary>
    /// Counts every CR LF terminated frame of acceptable length since do_work started, whether or
    /// not its CRC or address matched.
    /// </summary>
    private UInt32 found_packets;
    public _CUSTOMER_IDENTIFIER_TYPE customer_identifier;
    /// <summary>
    /// Pinned handle that get_obj_from_bytes leaves open; the caller reads its Target and then must
    /// Free it.
    /// </summary>
    GCHandle ptr_pinned_obj;

    /*—————————————————————————————
    * CONSTRUCTORS                *
    -----------------------------*/
    public bms_modbus_class(Int32 rx_queue_check_time, Int32 delay_cmd_to_bms, _CUSTOMER_IDENTIFIER_TYPE customer_ID)
    {
        config_view_obj = new config_view_class();
        customer_identifier = customer_ID;

        write_config_rx_expected_response_handler = null;
        write_config_rx_negative_response_handler = null;
        continue_working = false;
        timer_delegate = new TimerCallback(timer_expired);
        this.rx_queue_check_time = rx_queue_check_time;
        // Created with no due time, so the timer stays idle until start_write_config or
        // start_read_config arms it.
        timer_modbus = new System.Threading.Timer(timer_delegate);
        pc_registers = new UInt16[MAX_PC_REGISTERS];
        // REG_PC_CONFIG_STATUS is 0, the same value as PC_NO_REQUEST, so register 0 starts out as
        // no request.
        pc_registers[0] = REG_PC_CONFIG_STATUS;
        
        this.delay_cmd_to_bms = delay_cmd_to_bms;
        
        no_expected_response_handler = new System.EventHandler(no_expected_response);
        got_expected_response_handler = new System.EventHandler(got_expected_response);
        // With UNINITIALIZED no set-point view is created here, and set_config_set_point_view_obj
        // has to be called later.
        if (customer_ID != _CUSTOMER_IDENTIFIER_TYPE.UNINITIALIZED)
        {
            set_config_set_point_view_obj(customer_ID);
        }
    }

    /// <summary>
    /// Runs close, which stops and joins a running worker before closing the port.
    /// </summary>
    ~bms_modbus_class()
    {
        close();
    }

    /// <summary>
    /// VALENCE gets the standard view, CYRAZO the Cyrazo view and any other customer the base view.
    /// Each call replaces the object, so values held in the previous view are dropped.
    /// </summary>
    public void set_config_set_point_view_obj(_CUSTOMER_IDENTIFIER_TYPE customer)
    {
        if (customer == _CUSTOMER_IDENTIFIER_TYPE.VALENCE)
        {
            config_set_point_view_obj = new config_set_point_view_class_std();
        }
        else if (customer == _CUSTOMER_IDENTIFIER_TYPE.CYRAZO)
        {
            config_set_point_view_obj = new config_set_point_view_class_cyrazo();
        }
        else
        {
            config_set_point_view_obj = new config_set_point_view_class();
        }
    }

    /*————————————————————————————
    * METHODS                   *
    -----------------------------*/

    public void got_expected_response(System.Object sender, System.EventArgs e)
    {
        // Marks the last operation as successful; reached through got_expected_response_handler.
        state_last_operation = MODBUS_OPERATION_STATE.STATE_SUCCESS;
    }

    /// <summary>
    /// Counts a failed attempt in retry_count and marks the last operation as failed.
    /// </summary>
    public void no_expected_response(System.Object sender, System.EventArgs e)
    {
        retry_count++;
        state_last_operation = MODBUS_OPERATION_STATE.STATE_FAILURE;
    }
    /// <summary>
    /// The worker is stopped and joined first so it is no longer reading the port when close_port
    /// runs.
    /// </summary>
    public void close()
    {
        if (continue_working == true)
        {
            continue_working = false;
            worker.Join();
        }
        close_port();
    }

    /// <summary>
    /// High byte of a 16-bit value: for 3400 (0x0D48) this gives 13, and get_lsb gives 72.
    /// </summary>
    public byte get_msb(UInt16 val)
    {
        return (byte)((val >> 8) & 0xFF);
    }

    /// <summary>
    /// Rebuilds the value that get_msb and get_lsb split: 13 &lt;&lt; 8 | 72 = 3328 + 72 = 3400.
    /// </summary>
    public UInt16 get_uint16_from_msb_lsb(byte msb,byte lsb)
    {
        return (UInt16)((msb << 8) | (lsb));
    }

    public byte get_lsb(UInt16 val)
    {
        return (byte)(val & 0xFF);
    }

    /// <summary>
    /// Packs the two view objects into config_packet, the two set-point packets and the customer
    /// specific packet before a write request. Every flag byte is cleared first and then rebuilt
    /// bit by bit, so flags turned off in the view end up cleared. 16-bit limits are split high
    /// byte first. config_set_point_view_obj must not be null.
    /// </summary>
    public void fill_bms_config()
    {

    
        // Always stamps the first configuration revision, whatever revision the view held.
        config_packet.configuration_revision = CONFIGURATION_REVISION_1ST;
        config_packet.weldarex_battery_type = (byte)config_view_obj.battery_type;
        config_packet.no_of_battery_modules = config_view_obj.no_of_batteries;
        config_packet.no_of_modules_in_series = config_view_obj.no_of_series_batteries;
        config_packet.battery_management_type = (byte)config_view_obj.bms_type;
        config_packet.can_bus_speed = (byte)config_view_obj.can_bus_speed_type;
        config_packet.vmu_type = (byte)config_view_obj.vmu_type;
        config_packet.charger_control = 0;
        if (config_view_obj.charger_control_type == _CHARGER_CONTROL_TYPE.BRUSA_CHARGER_BY_BMS)
        {
            config_packet.charger_control |= BIT_BRUSA_CHARGER_CONTROL;
        }
        byte temp;
        
        // Shifted into bits 5-7 and masked, so values above 7 wrap: 9 << 5 = 0x120, which becomes
        // 0x20 and reads back as 1.
        if (config_view_obj.brusa_chargers_in_parallel > 0)
        {
            temp = (byte)(config_view_obj.brusa_chargers_in_parallel << BIT_SHIFT_BRUSA_CHARGER_IN_PARALLEL);
            temp &= BITS_OF_BRUSA_CHARGER_IN_PARALLEL;
            config_packet.charger_control |= temp;
        }
           

        // Only 0 to 3 fit in bits 1-2: 2 becomes 0x04, while 4 becomes 0x08 and is masked to 0.
        temp = (byte)(config_view_obj.charge_indicator);
        temp <<= BIT_SHIFT_CHARGE_INDICATOR;
        temp &= BITS_OF_CHARGE_INDICATOR;
        config_packet.charger_control |= temp;
       
        if (config_view_obj.iso_fault_open_contactor == true)
        {
            config_packet.charger_control |= BIT_ISO_FAULT_OPEN_CONTACTOR;
        }
        if (config_view_obj.on_off_charger_control == true)
        {
            config_packet.charger_control |= BIT_ON_OFF_CHARGER_CONTROL;
        }
        // Each contactor option maps to one bit; a false option leaves its bit at 0 because the
        // byte was just cleared.
        config_packet.contactor_information=0;

        if (config_view_obj.bms_cuts_off_charge_discharge == true)
        {
            config_packet.contactor_information |= BIT_BMS_CUTS_OFF_CHARGE_DISCHARGE;
        }
        if (config_view_obj.charge_needs_pre_charge == true)
        {
            config_packet.contactor_information |= BIT_CHARGE_NEEDS_PRE_CHARGE;
        }
        if (config_view_obj.discharge_needs_pre_charge == true)
        {
            config_packet.contactor_information |= BIT_DISCHARGE_NEEDS_PRE_CHARGE;
        }
        if (config_view_obj.same_contactor_for_charge_discharge == true)
        {
            config_packet.contactor_information |= BIT_SAME_CONTACTOR_FOR_CHARGE_DISCHARGE;
        }
        if (config_view_obj.feedback_of_main_charge_contactor == true)
        {
            config_packet.contactor_information |= BIT_FEEDBACK_OF_MAIN_CHARGE_CONTACTOR;
        }
        if (config_view_obj.feedback_of_auxillary_charge_contactor == true)
        {
            config_packet.contactor_information |= BIT_FEEDBACK_OF_AUXILLARY_CHARGE_CONTACTOR;
        }
        if (config_view_obj.feedback_of_main_discharge_contactor == true)
        {
            config_packet.contactor_information |= BIT_FEEDBACK_OF_MAIN_DISCHARGE_CONTACTOR;
        }
        if (config_view_obj.feedback_of_auxillary_discharge_contactor == true)
        {
            config_packet.contactor_information |= BIT_FEEDBACK_OF_AUXILLARY_DISCHARGE_CONTACTOR;
        }
        config_packet.analog_digital_output_signals = 0;
        if (config_view_obj.bms_fault_used == true)
        {
            config_packet.analog_digital_output_signals |= BIT_BMS_FAULT_USED;
        }
        if (config_view_obj.disable_regen_current_used == true)
        {
            config_packet.analog_digital_output_signals |= BIT_DISABLE_REGEN_CURRENT_USED;
        }
        if (config_view_obj.early_warning_used == true)
        {
            config_packet.analog_digital_output_signals |= BIT_EARLY_WARNING_USED;
        }
        if (config_view_obj.soc_analog_output_used == true)
        {
            config_packet.analog_digital_output_signals |= BIT_SOC_ANALOG_OUTPUT_USED;
        }

        config_packet.analog_input_signals = 0;
        if (config_view_obj.vehicle_fault_used == true)
        {
            config_packet.analog_input_signals |= BIT_VEHICLE_FAULT_USED;
        }

        config_packet.other_parameters = 0;
        // Any nonzero enum value sets the single bit. On the read path a set bit becomes
        // SOC_AVERAGE and a clear bit SOC_LOWEST.
        if (config_view_obj.system_soc_use > 0)
        {
            config_packet.other_parameters |= BIT_SYSTEM_SOC_USE;
        }
        // Any nonzero value sets bit 1. On the read path a set bit becomes
        // PARALLEL_STRING_IN_SERIES and a clear bit SERIES_STRING_IN_PARALLEL.
        if ((int)config_view_obj.module_interconnect_type > 0)
        {
            config_packet.other_parameters |= BIT_MODULE_INTERCONNECT_TYPE;
        }

        // Bit 3 (CAN bus PC monitor) is not set anywhere in this method, so it always goes out as
        // 0.
        if (config_view_obj.insulation_check_used == true)
        {
            config_packet.other_parameters |= BIT_INSULATION_CHECK_USED;
        }
        if (config_view_obj.vmu_timeout_protection_enabled == true)
        {
            config_packet.other_parameters |= BIT_VMU_TIMEOUT_PROTECTION_ENABLED;
        }
        if (config_view_obj.sanity_error_check_enabled == true)
        {
            config_packet.other_parameters |= BIT_SANITY_ERROR_CHECK_ENABLED;
        }
        if (config_view_obj.power_up_insulation_check_enabled == true)
        {
            config_packet.other_parameters |= BIT_POWER_UP_INSULATION_CHECK_ENABLED;
        }
        if (config_view_obj.auto_insulation_check_enabled == true)
        {
            config_packet.other_parameters |= BIT_AUTO_INSULATION_CHECK_ENABLED;
        }

        config_packet.other_parameters2 = 0;
        if (config_view_obj.standby_can_monitoring_enabled == true)
        {
            config_packet.other_parameters2 |= BIT_STANDBY_CAN_MONITORING_ENABLED;
        }

        config_packet.charge_current_set_point_main = config_view_obj.charge_current_set_point_main;
        config_packet.charge_current_set_point_equalizing = config_view_obj.charge_current_set_point_equalizing;
        
        // This byte of block 1 comes from the set-point view, not from config_view_obj.
        config_packet.vstack_can_scale_factor = config_set_point_view_obj.vstack_can_scale_factor;
        config_packet.bms_number = config_view_obj.bms_number;

        config_set_point_1_packet.warn_limit_over_temp_battery = config_set_point_view_obj.warn_limit_over_temp_battery;
        config_set_point_1_packet.warn_limit_over_temp_pcba=config_set_point_view_obj.warn_limit_over_temp_pcba;
        config_set_point_1_packet.warn_limit_critically_discharged_msb = get_msb(config_set_point_view_obj.warn_limit_critically_discharged);
        config_set_point_1_packet.warn_limit_critically_discharged_lsb = get_lsb(config_set_point_view_obj.warn_limit_critically_discharged);
        config_set_point_1_packet.warn_limit_over_volt_msb = get_msb(config_set_point_view_obj.warn_limit_over_volt);
        config_set_point_1_packet.warn_limit_over_volt_lsb = get_lsb(config_set_point_view_obj.warn_limit_over_volt);

        config_set_point_1_packet.alarm_limit_over_temp_battery = config_set_point_view_obj.alarm_limit_over_temp_battery;
        config_set_point_1_packet.alarm_limit_over_temp_pcba = config_set_point_view_obj.alarm_limit_over_temp_pcba;
        config_set_point_1_packet.alarm_limit_critically_discharged_msb = get_msb(config_set_point_view_obj.alarm_limit_critically_discharged);
        config_set_point_1_packet.alarm_limit_critically_discharged_lsb = get_lsb(config_set_point_view_obj.alarm_limit_critically_discharged);
        config_set_point_1_packet.alarm_limit_over_volt_msb = get_msb(config_set_point_view_obj.alarm_limit_over_volt);
        config_set_point_1_packet.alarm_limit_over_volt_lsb = get_lsb(config_set_point_view_obj.alarm_limit_over_volt);
     
        config_set_point_1_packet.end_main_charge_vcell_limit_msb = get_msb(config_set_point_view_obj.end_main_charge_vcell_limit);
        config_set_point_1_packet.end_main_charge_vcell_limit_lsb = get_lsb(config_set_point_view_obj.end_main_charge_vcell_limit);

        config_set_point_1_packet.equalizing_charge_vcell_limit1_msb = get_msb(config_set_point_view_obj.equalizing_charge_vcell_limit1);
        config_set_point_1_packet.equalizing_charge_vcell_limit1_lsb = get_lsb(config_set_point_view_obj.equalizing_charge_vcell_limit1);

        config_set_point_2_packet.equalizing_charge_vcell_limit2_msb = get_msb(config_set_point_view_obj.equalizing_charge_vcell_limit2);
        config_set_point_2_packet.equalizing_charge_vcell_limit2_lsb = get_lsb(config_set_point_view_obj.equalizing_charge_vcell_limit2);

        config_set_point_2_packet.equalizing_charge_current_limit1 = config_set_point_view_obj.equalizing_charge_current_limit1;
        config_set_point_2_packet.equalizing_charge_current_limit2 = config_set_point_view_obj.equalizing_charge_current_limit2;

        config_set_point_2_packet.shutdown_limit_over_volt_msb = get_msb(config_set_point_view_obj.shutdown_limit_over_volt);
        config_set_point_2_packet.shutdown_limit_over_volt_lsb = get_lsb(config_set_point_view_obj.shutdown_limit_over_volt);
        config_set_point_2_packet.shutdown_limit_under_volt_msb = get_msb(config_set_point_view_obj.shutdown_limit_under_volt);
        config_set_point_2_packet.shutdown_limit_under_volt_lsb = get_lsb(config_set_point_view_obj.shutdown_limit_under_volt);

        config_set_point_2_packet.shutdown_limit_over_temp_battery = config_set_point_view_obj.shutdown_limit_over_temp_battery;
        config_set_point_2_packet.shutdown_limit_over_temp_pcba = config_set_point_view_obj.shutdown_limit_over_temp_pcba;
        config_set_point_2_packet.auto_insulation_check_interval = config_set_point_view_obj.auto_insulation_check_interval;
        // Only the low six flag bits are sent; 0xFF goes out as 0x3F.
        config_set_point_2_packet.early_warning_flags = (byte)((byte)config_view_obj.early_warning_flags & (byte)0x3F);
        config_set_point_2_packet.warn_limit_low_soc = config_set_point_view_obj.warn_limit_low_soc;
        config_set_point_2_packet.soc_mismatch_warn_threshold = config_set_point_view_obj.soc_mismatch_warn_threshold;

        config_set_point_2_packet.c2_off_threshold_volt_msb = get_msb(config_set_point_view_obj.c2_off_threshold_volt);
        config_set_point_2_packet.c2_off_threshold_volt_lsb = get_lsb(config_set_point_view_obj.c2_off_threshold_volt);

        config_set_point_2_packet.c2_on_threshold_volt_msb = get_msb(config_set_point_view_obj.c2_on_threshold_volt);
        config_set_point_2_packet.c2_on_threshold_volt_lsb = get_lsb(config_set_point_view_obj.c2_on_threshold_volt);

        config_set_point_2_packet.warn_low_temp_threshold_charge = config_set_point_view_obj.warn_low_temp_threshold_charge;
        config_set_point_2_packet.warn_low_temp_threshold_discharge = config_set_point_view_obj.warn_low_temp_threshold_discharge;
        config_set_point_2_packet.alarm_low_temp_threshold_charge = config_set_point_view_obj.alarm_low_temp_threshold_charge;
        config_set_point_2_packet.alarm_low_temp_threshold_discharge = config_set_point_view_obj.alarm_low_temp_threshold_discharge;
        config_set_point_2_packet.shutdown_low_temp_threshold_charge = config_set_point_view_obj.shutdown_low_temp_threshold_charge;
        config_set_point_2_packet.shutdown_low_temp_threshold_discharge = config_set_point_view_obj.shutdown_low_temp_threshold_discharge;

        config_set_point_2_packet.warn_current_threshold = config_set_point_view_obj.warn_current_threshold;
        config_set_point_2_packet.alarm_current_threshold = config_set_point_view_obj.alarm_current_threshold;
        config_set_point_2_packet.shutdown_current_threshold = config_set_point_view_obj.shutdown_current_threshold;

        config_set_point_2_packet.warn_current_duration = config_set_point_view_obj.warn_current_duration;
        config_set_point_2_packet.alarm_current_duration = config_set_point_view_obj.alarm_current_duration;
        config_set_point_2_packet.shutdown_current_duration = config_set_point_view_obj.shutdown_current_duration;
        // The identifier fills bytes 0-1, and the other four values fill the payload that starts
        // at byte 2.
        config_customer_specific_packet.customer_identifier = (ushort)config_set_point_view_obj.customer_identifier_type;
        config_customer_specific_packet.bms_config_wright_bus_specific_packet_type.target_temp =config_set_point_view_obj.target_temp;
        config_customer_specific_packet.bms_config_wright_bus_specific_packet_type.pid_gain =config_set_point_view_obj.pid_gain;
        config_customer_specific_packet.bms_config_wright_bus_specific_packet_type.pid_period = config_set_point_view_obj.pid_period;
        config_customer_specific_packet.bms_config_wright_bus_specific_packet_type.pack_id = config_set_point_view_obj.pack_id;
    }

    /// <summary>
    /// Reverse of fill_bms_config: after the device has written the blocks, decodes each byte and
    /// bit back into config_view_obj and config_set_point_view_obj. Every flag is assigned in both
    /// its set and clear case, so each view field follows the struct byte. Any byte the device did
    /// not write keeps its earlier value in the struct and is decoded from that.
    /// </summary>
    public void update_config_view_from_bms_read()
    {

        config_view_obj.battery_type = (_BATTERY_TYPE)(config_packet.weldarex_battery_type);
        config_view_obj.no_of_batteries = config_packet.no_of_battery_modules;
        config_view_obj.no_of_series_batteries = config_packet.no_of_modules_in_series;
        config_view_obj.bms_type = (_BMS_TYPE)(config_packet.battery_management_type);
        config_view_obj.can_bus_speed_type = (_CAN_BUS_SPEED_TYPE)(config_packet.can_bus_speed);
        config_view_obj.vmu_type = (_VMU_CONTROL_TYPE)(config_packet.vmu_type);

        // Only BRUSA_CHARGER_BY_BMS survives a round trip; a clear bit 0 always reads as
        // NO_CAN_CHARGER_CONTROL_BY_BMS.
        if ((config_packet.charger_control & BIT_BRUSA_CHARGER_CONTROL) > 0)
        {
            config_view_obj.charger_control_type = _CHARGER_CONTROL_TYPE.BRUSA_CHARGER_BY_BMS;
        }
        else
        {
            config_view_obj.charger_control_type = _CHARGER_CONTROL_TYPE.NO_CAN_CHARGER_CONTROL_BY_BMS;
        }

        byte temp; 
        // Masks bits 5-7 and shifts them down, giving 0 to 7; 0x60 gives 3.
        temp = (byte)((config_packet.charger_control & BITS_OF_BRUSA_CHARGER_IN_PARALLEL) >> BIT_SHIFT_BRUSA_CHARGER_IN_PARALLEL);
        config_view_obj.brusa_chargers_in_parallel = temp;


        // Bits 1-2 shifted down give 0 to 3; 0x04 gives 2.
        temp = (byte)((config_packet.charger_control & BITS_OF_CHARGE_INDICATOR) >> BIT_SHIFT_CHARGE_INDICATOR);
        config_view_obj.charge_indicator = (_CHARGE_INDICATOR_TYPE)temp;

        if ((config_packet.charger_control & BIT_ISO_FAULT_OPEN_CONTACTOR) > 0)
        {
            config_view_obj.iso_fault_open_contactor = true;
        }
        else
        {
            config_view_obj.iso_fault_open_contactor = false;
        }
        if ((config_packet.charger_control & BIT_ON_OFF_CHARGER_CONTROL) > 0)
        {
            config_view_obj.on_off_charger_control = true;
        }
        else
        {
            config_view_obj.on_off_charger_control = false;
        }

        if ((config_packet.contactor_information & BIT_BMS_CUTS_OFF_CHARGE_DISCHARGE) > 0)
        {
            config_view_obj.bms_cuts_off_charge_discharge = true;
        }
        else
        {
            config_view_obj.bms_cuts_off_charge_discharge = false;
        }

        if ((config_packet.contactor_information & BIT_CHARGE_NEEDS_PRE_CHARGE) > 0)
        {
            config_view_obj.charge_needs_pre_charge = true;
        }
        else
        {
            config_view_obj.charge_needs_pre_charge = false;
        }

        if ((config_packet.contactor_information & BIT_DISCHARGE_NEEDS_PRE_CHARGE) > 0)
        {
            config_view_obj.discharge_needs_pre_charge = true;
        }
        else
        {
            config_view_obj.discharge_needs_pre_charge = false;
        }

        if ((config_packet.contactor_information & BIT_SAME_CONTACTOR_FOR_CHARGE_DISCHARGE) > 0)
        {
            config_view_obj.same_contactor_for_charge_discharge = true;
        }
        else
        {
            config_view_obj.same_contactor_for_charge_discharge = false;
        }

        if ((config_packet.contactor_information & BIT_FEEDBACK_OF_MAIN_CHARGE_CONTACTOR) > 0)
        {
            config_view_obj.feedback_of_main_charge_contactor = true;
        }
        else
        {
            config_view_obj.feedback_of_main_charge_contactor = false;
        }

        if ((config_packet.contactor_information & BIT_FEEDBACK_OF_AUXILLARY_CHARGE_CONTACTOR) > 0)
        {
            config_view_obj.feedback_of_auxillary_charge_contactor = true;
        }
        else
        {
            config_view_obj.feedback_of_auxillary_charge_contactor = false;
        }

        if ((config_packet.contactor_information & BIT_FEEDBACK_OF_MAIN_DISCHARGE_CONTACTOR) > 0)
        {
            config_view_obj.feedback_of_main_discharge_contactor = true;
        }
        else
        {
            config_view_obj.feedback_of_main_discharge_contactor = false;
        }

        if ((config_packet.contactor_information & BIT_FEEDBACK_OF_AUXILLARY_DISCHARGE_CONTACTOR) > 0)
        {
            config_view_obj.feedback_of_auxillary_discharge_contactor = true;
        }
        else
        {
            config_view_obj.feedback_of_auxillary_discharge_contactor = false;
        }

        if ((config_packet.analog_digital_output_signals & BIT_BMS_FAULT_USED) > 0)
        {
            config_view_obj.bms_fault_used = true;
        }
        else
        {
            config_view_obj.bms_fault_used = false;
        }

        if ((config_packet.analog_digital_output_signals & BIT_DISABLE_REGEN_CURRENT_USED) > 0)
        {
            config_view_obj.disable_regen_current_used = true;
        }
        else
        {
            config_view_obj.disable_regen_current_used = false;
        }

        if ((config_packet.analog_digital_output_signals & BIT_EARLY_WARNING_USED) > 0)
        {
            config_view_obj.early_warning_used = true;
        }
        else
        {
            config_view_obj.early_warning_used = false;
        }

        if ((config_packet.analog_digital_output_signals & BIT_SOC_ANALOG_OUTPUT_USED) > 0)
        {
            config_view_obj.soc_analog_output_used = true;
        }
        else
        {
            config_view_obj.soc_analog_output_used = false;
        }

        if ((config_packet.analog_input_signals & BIT_VEHICLE_FAULT_USED) > 0)
        {
            config_view_obj.vehicle_fault_used = true;
        }
        else
        {
            config_view_obj.vehicle_fault_used = false;
        }

        if ((config_packet.other_parameters & BIT_SYSTEM_SOC_USE) > 0)
        {
            config_view_obj.system_soc_use = _SYSTEM_SOC_USE_TYPE.SOC_AVERAGE;
        }
        else
        {
            config_view_obj.system_soc_use = _SYSTEM_SOC_USE_TYPE.SOC_LOWEST;
        }
        if ((config_packet.other_parameters & BIT_MODULE_INTERCONNECT_TYPE) > 0)
        {
            config_view_obj.module_interconnect_type = _MODULE_INTERCONNECT_TYPE.PARALLEL_STRING_IN_SERIES;
        }
        else
        {
            config_view_obj.module_interconnect_type = _MODULE_INTERCONNECT_TYPE.SERIES_STRING_IN_PARALLEL;
        }

        if ((config_packet.other_parameters & BIT_INSULATION_CHECK_USED) > 0)
        {
            config_view_obj.insulation_check_used = true;
        }
        else
        {
            config_view_obj.insulation_check_used = false;
        }

        // Bit 3 of other_parameters is not decoded; this flag is always cleared after a read.
        config_view_obj.can_bus_pc_monitor_enabled = false;

        if ((config_packet.other_parameters & BIT_VMU_TIMEOUT_PROTECTION_ENABLED) > 0)
        {
            config_view_obj.vmu_timeout_protection_enabled = true;
        }
        else
        {
            config_view_obj.vmu_timeout_protection_enabled = false;
        }
        if ((config_packet.other_parameters & BIT_SANITY_ERROR_CHECK_ENABLED) > 0)
        {
            config_view_obj.sanity_error_check_enabled = true;
        }
        else
        {
            config_view_obj.sanity_error_check_enabled = false;
        }

        if ((config_packet.other_parameters & BIT_POWER_UP_INSULATION_CHECK_ENABLED) > 0)
        {
            config_view_obj.power_up_insulation_check_enabled = true;
        }
        else
        {
            config_view_obj.power_up_insulation_check_enabled = false;
        }
        if ((config_packet.other_parameters & BIT_AUTO_INSULATION_CHECK_ENABLED) > 0)
        {
            config_view_obj.auto_insulation_check_enabled = true;
        }
        else
        {
            config_view_obj.auto_insulation_check_enabled = false;
        }

        if ((config_packet.other_parameters2 & BIT_STANDBY_CAN_MONITORING_ENABLED) > 0)
        {
            config_view_obj.standby_can_monitoring_enabled = true;
        }
        else
        {
            config_view_obj.standby_can_monitoring_enabled = false;
        }

        config_view_obj.charge_current_set_point_main=config_packet.charge_current_set_point_main ;
        config_view_obj.charge_current_set_point_equalizing=config_packet.charge_current_set_point_equalizing ;
        config_view_obj.bms_number=config_packet.bms_number;
        
        config_set_point_view_obj.vstack_can_scale_factor= config_packet.vstack_can_scale_factor;

        config_set_point_view_obj.warn_limit_over_temp_battery = config_set_point_1_packet.warn_limit_over_temp_battery;
        config_set_point_view_obj.warn_limit_over_temp_pcba = config_set_point_1_packet.warn_limit_over_temp_pcba;
        config_set_point_view_obj.warn_limit_critically_discharged =
            get_uint16_from_msb_lsb(config_set_point_1_packet.warn_limit_critically_discharged_msb,
                config_set_point_1_packet.warn_limit_critically_discharged_lsb);
        config_set_point_view_obj.warn_limit_over_volt=
            get_uint16_from_msb_lsb(config_set_point_1_packet.warn_limit_over_volt_msb,
                config_set_point_1_packet.warn_limit_over_volt_lsb);

        config_set_point_view_obj.alarm_limit_over_temp_battery = config_set_point_1_packet.alarm_limit_over_temp_battery;
        config_set_point_view_obj.alarm_limit_over_temp_pcba = config_set_point_1_packet.alarm_limit_over_temp_pcba;
        config_set_point_view_obj.alarm_limit_critically_discharged = 
            get_uint16_from_msb_lsb(config_set_point_1_packet.alarm_limit_critically_discharged_msb,
                config_set_point_1_packet.alarm_limit_critically_discharged_lsb);
        config_set_point_view_obj.alarm_limit_over_volt=
            get_uint16_from_msb_lsb(config_set_point_1_packet.alarm_limit_over_volt_msb,
                config_set_point_1_packet.alarm_limit_over_volt_lsb);

        config_set_point_view_obj.end_main_charge_vcell_limit=
            get_uint16_from_msb_lsb(config_set_point_1_packet.end_main_charge_vcell_limit_msb,
                config_set_point_1_packet.end_main_charge_vcell_limit_lsb);

        config_set_point_view_obj.equalizing_charge_vcell_limit1 =
            get_uint16_from_msb_lsb(config_set_point_1_packet.equalizing_charge_vcell_limit1_msb,
                config_set_point_1_packet.equalizing_charge_vcell_limit1_lsb);

        config_set_point_view_obj.equalizing_charge_vcell_limit2 =
            get_uint16_from_msb_lsb(config_set_point_2_packet.equalizing_charge_vcell_limit2_msb,
                config_set_point_2_packet.equalizing_charge_vcell_limit2_lsb);

        config_set_point_view_obj.equalizing_charge_current_limit1=
            config_set_point_2_packet.equalizing_charge_current_limit1;
        config_set_point_view_obj.equalizing_charge_current_limit2=
            config_set_point_2_packet.equalizing_charge_current_limit2;

        config_set_point_view_obj.shutdown_limit_over_volt =
            get_uint16_from_msb_lsb(config_set_point_2_packet.shutdown_limit_over_volt_msb,
                config_set_point_2_packet.shutdown_limit_over_volt_lsb);

        config_set_point_view_obj.shutdown_limit_under_volt =
            get_uint16_from_msb_lsb(config_set_point_2_packet.shutdown_limit_under_volt_msb,
                config_set_point_2_packet.shutdown_limit_under_volt_lsb);

        config_set_point_view_obj.shutdown_limit_over_temp_battery = config_set_point_2_packet.shutdown_limit_over_temp_battery;
        config_set_point_view_obj.shutdown_limit_over_temp_pcba = config_set_point_2_packet.shutdown_limit_over_temp_pcba;
        config_set_point_view_obj.auto_insulation_check_interval = config_set_point_2_packet.auto_insulation_check_interval;

        // Keeps only the low six bits, matching the mask used when packing.
        config_view_obj.early_warning_flags = (Early_Warning_Flags)((byte)0x3F & config_set_point_2_packet.early_warning_flags);
        config_set_point_view_obj.warn_limit_low_soc = config_set_point_2_packet.warn_limit_low_soc;
        config_set_point_view_obj.soc_mismatch_warn_threshold = config_set_point_2_packet.soc_mismatch_warn_threshold;

        config_set_point_view_obj.c2_off_threshold_volt=
            get_uint16_from_msb_lsb(config_set_point_2_packet.c2_off_threshold_volt_msb,
            config_set_point_2_packet.c2_off_threshold_volt_lsb);

        config_set_point_view_obj.c2_on_threshold_volt =
            get_uint16_from_msb_lsb(config_set_point_2_packet.c2_on_threshold_volt_msb,
            config_set_point_2_packet.c2_on_threshold_volt_lsb);

        config_set_point_view_obj.warn_low_temp_threshold_charge = config_set_point_2_packet.warn_low_temp_threshold_charge;
        config_set_point_view_obj.warn_low_temp_threshold_discharge=
            config_set_point_2_packet.warn_low_temp_threshold_discharge;
        config_set_point_view_obj.alarm_low_temp_threshold_charge = config_set_point_2_packet.alarm_low_temp_threshold_charge;
        config_set_point_view_obj.alarm_low_temp_threshold_discharge = config_set_point_2_packet.alarm_low_temp_threshold_discharge;
        config_set_point_view_obj.shutdown_low_temp_threshold_charge = config_set_point_2_packet.shutdown_low_temp_threshold_charge;
        config_set_point_view_obj.shutdown_low_temp_threshold_discharge = config_set_point_2_packet.shutdown_low_temp_threshold_discharge;

        config_set_point_view_obj.warn_current_threshold = config_set_point_2_packet.warn_current_threshold;
        config_set_point_view_obj.alarm_current_threshold = config_set_point_2_packet.alarm_current_threshold;
        config_set_point_view_obj.shutdown_current_threshold = config_set_point_2_packet.shutdown_current_threshold;

        config_set_point_view_obj.warn_current_duration = config_set_point_2_packet.warn_current_duration;
        config_set_point_view_obj.alarm_current_duration=config_set_point_2_packet.alarm_current_duration;
        config_set_point_view_obj.shutdown_current_duration = config_set_point_2_packet.shutdown_current_duration;

        // A customer id of zero reads as the default customer. Any other value reads as
        // CYRAZO_CUSTOMER.
        if (config_customer_specific_packet.customer_identifier == 0)
        {
            config_set_point_view_obj.customer_identifier_type=_CUSTOMER_IDENTIFIER_TYPE.VALENCE;
        }
        else
        {
            config_set_point_view_obj.customer_identifier_type = _CUSTOMER_IDENTIFIER_TYPE.CYRAZO;
        }

        config_set_point_view_obj.target_temp = config_customer_specific_packet.bms_config_wright_bus_specific_packet_type.target_temp;
        config_set_point_view_obj.pid_gain = config_customer_specific_packet.bms_config_wright_bus_specific_packet_type.pid_gain;
        config_set_point_view_obj.pid_period = config_customer_specific_packet.bms_config_wright_bus_specific_packet_type.pid_period;
        config_set_point_view_obj.pack_id = config_customer_specific_packet.bms_config_wright_bus_specific_packet_type.pack_id;

    }

    /// <summary>
    /// Starts a write exchange. If one is already running, it is rejected with the negative write
    /// event. Otherwise the method publishes the write request in register 0, packs the packets,
    /// starts the worker and arms the overall time-out in milliseconds. The packets are filled
    /// before the worker starts, so the first request the worker answers already sees the new
    /// configuration.
    /// </summary>
    public void start_write_config(int time_to_wait_to_be_configured)
    {
        if (continue_working == true)
        {
            if (write_config_rx_negative_response_handler != null)
            {
                error_message = "Another Configuration Request is Already in Progress";
                write_config_rx_negative_response_handler(this, null);
            }
            return;
        }
        // This value is what a read of register 0 returns while the exchange runs.
        pc_registers[0] = (UInt16)VALID_PC_CONFIG_STATUS.PC_REQUESTING_TO_WRITE_NEW_BMS_CONFIG;
        pc_config_request = VALID_PC_CONFIG_STATUS.PC_REQUESTING_TO_WRITE_NEW_BMS_CONFIG;
        fill_bms_config();
        worker = new Thread(this.do_work);
        worker.Name = "BMS Modbus";//for debugging;
        // Set before Start so the new thread's loop condition is already true.
        continue_working = true;
        worker.Start();
        // A period of -1 makes this a single time-out; it fires timer_expired once unless do_work
        // or cancel_config disarms it first.
        timer_modbus.Change(time_to_wait_to_be_configured, -1);
    }

    /// <summary>
    /// Starts a read exchange. Unlike a write, nothing is packed here; the device's write commands
    /// fill the packet structs, which update_config_view_from_bms_read can then decode.
    /// </summary>
    public void start_read_config(int time_to_wait_to_be_configured)
    {
        if (continue_working == true)
        {
            if (read_config_rx_negative_response_handler != null)
            {
                error_message = "Another Read Configuration Request is Already in Progress";
                read_config_rx_negative_response_handler(this, null);
            }
            return;
        }
        pc_registers[0] = (UInt16)VALID_PC_CONFIG_STATUS.PC_REQUESTING_TO_READ_BMS_CONFIG;
        pc_config_request = VALID_PC_CONFIG_STATUS.PC_REQUESTING_TO_READ_BMS_CONFIG;
        worker = new Thread(this.do_work);
        worker.Name = "BMS Modbus";//for debugging;
        continue_working = true;
        worker.Start();
        timer_modbus.Change(time_to_wait_to_be_configured, -1);
    }
    /// <summary>
    /// Time-out callback, run on a thread-pool thread. It disarms itself and, if the worker is
    /// still running, stops and joins it before raising the negative event, so handlers never run
    /// while the worker is still reading the port. If do_work already finished, continue_working is
    /// false and nothing is raised.
    /// </summary>
    private void timer_expired(object state)
    {
        timer_modbus.Change(-1, -1);
        if (continue_working == true)
        {
            continue_working = false;
            // Returns only after the current find_data_upto_terminator pass ends, since the worker
            // tests the flag only between frames.
            worker.Join();
            if (pc_config_request == VALID_PC_CONFIG_STATUS.PC_REQUESTING_TO_WRITE_NEW_BMS_CONFIG)
            {
                if (write_config_rx_negative_response_handler != null)
                {
                    error_message = "Time Out Attempting to Configure BMS";
                    write_config_rx_negative_response_handler(this, null);
                }
            }
            else
            {
                if (read_config_rx_negative_response_handler != null)
                {
                    error_message = "Time Out Attempting to Read BMS Configuration";
                    read_config_rx_negative_response_handler(this, null);
                }
            }
        }
    }

    /// <summary>
    /// Same shutdown as timer_expired but started by the caller, with cancel messages; when nothing
    /// is running it only disarms the timer.
    /// </summary>
    public void cancel_config()
    {
        timer_modbus.Change(-1, -1);
        if (continue_working == true)
        {
            continue_working = false;
            worker.Join();
            if (pc_config_request == VALID_PC_CONFIG_STATUS.PC_REQUESTING_TO_WRITE_NEW_BMS_CONFIG)
            {
                if (write_config_rx_negative_response_handler != null)
                {
                    error_message = "Configure BMS, Canceled by User";
                    write_config_rx_negative_response_handler(this, null);
                }
            }
            else
            {
                if (read_config_rx_negative_response_handler != null)
                {
                    error_message = "Read BMS Configuration, Canceled by User";
                    read_config_rx_negative_response_handler(this, null);
                }
            }
        }
    }

    /// <summary>
    /// Worker loop. Each pass resets read_index, collects and answers one frame, then checks
    /// whether the device has written PC_OPERATION_DONE into register 0. On success it disarms the
    /// time-out, raises the matching expected event on this thread and ends the loop.
    /// </summary>
    void do_work()
    {
        found_packets = 0;
        // Drops bytes received before the exchange so old traffic is not taken for a request.
        port.DiscardInBuffer();

        while (continue_working == true)
        {
            // Each frame is built from index 0, so a partial frame left when the receive wait
            // ended is thrown away here.
            read_index = 0;
            find_data_upto_terminator();
            if (pc_registers[0] == (UInt16)VALID_PC_CONFIG_STATUS.PC_OPERATION_DONE)
            {
                // Disarmed before the handler runs so a late time-out cannot report failure for an
                // exchange that succeeded.
                timer_modbus.Change(-1, -1);
                if (pc_config_request == VALID_PC_CONFIG_STATUS.PC_REQUESTING_TO_WRITE_NEW_BMS_CONFIG)
                {
                    if (write_config_rx_expected_response_handler != null)
                    {
                        write_config_rx_expected_response_handler(this, null);
                    }
                }
                else
                {
                    if (read_config_rx_expected_response_handler != null)
                    {
                        read_config_rx_expected_response_handler(this, null);
                    }
                }
                continue_working = false;
            }
        }
        // Whatever ended the loop, register 0 goes back to 0 (no request) so a stale
        // PC_OPERATION_DONE cannot end the next exchange at once.
        pc_registers[0] = REG_PC_CONFIG_STATUS;
    }
    /// <summary>
    /// Returns the first len bytes of a struct's memory. Passing a struct as object boxes a copy,
    /// which is pinned only for the Marshal.Copy and freed in finally even if the copy throws; len
    /// must not exceed the struct size.
    /// </summary>
    public byte[] get_bytes_from_obj(object object_ptr, int len)
    {
        byte[] data = new byte[len];

        GCHandle pinnedData = GCHandle.Alloc(object_ptr, GCHandleType.Pinned); // now this object can't be moved by GC

        try
        {
            Marshal.Copy(pinnedData.AddrOfPinnedObject(), data, 0, len);
        }
        finally
        {
            pinnedData.Free();       // release the pinned object.
        }

        return data;
    }

    /// <summary>
    /// Copies len bytes from data, starting at start_index, into the start of a pinned boxed copy
    /// of the struct. The caller's field is left unchanged, so the caller must unbox
    /// ptr_pinned_obj.Target back into it and then Free the handle. Bytes past len keep the values
    /// the struct had before.
    /// </summary>
    public void get_obj_from_bytes(object object_ptr, byte[] data, byte start_index, byte len)
    {
        
        ptr_pinned_obj = GCHandle.Alloc(object_ptr, GCHandleType.Pinned);
        Marshal.Copy(data, start_index,ptr_pinned_obj.AddrOfPinnedObject(),len);
    }
    /// <summary>
    /// Answers a read holding registers request for one block. The requested count, of which only
    /// the low byte is used, must not exceed the block's size in registers; the reply holds count *
    /// 2 bytes from the start of the block, so 9 registers of block 1 give 18 bytes. An unknown
    /// address or too large a count gets no reply.
    /// </summary>
    public void slave_respond_to_multiple_read_reg_cmd()
    {
        byte[] temp_bytes;
        byte len;

        switch (rx_msg.reg_addr)
        {
            case REG_PC_CONFIG_STATUS:
                if (rx_msg.num_reg_lsb == 1)
                {
                    // BitConverter yields host byte order; reversing puts the high byte first, so
                    // a status of 2 goes out as 0x00, 0x02 on a little-endian host.
                    temp_bytes = System.BitConverter.GetBytes(pc_registers[0]);
                    Array.Reverse(temp_bytes);//little to big endian
                    transmit_read_multiple_reg_response(APP_ID, 2, temp_bytes);
                }
                break;
            case REG_BMS_CONFIG:
                // The cast binds to SizeOf before the division: 18 / 2 = 9 registers at most. A
                // count of 0 sends an empty reply.
                if (rx_msg.num_reg_lsb <= (byte)Marshal.SizeOf(config_packet) / 2)
                {
                    len = (byte)(rx_msg.num_reg_lsb * 2);
                    temp_bytes = get_bytes_from_obj(config_packet, len);
                    transmit_read_multiple_reg_response(APP_ID, len, temp_bytes);
                }
                break;
            case REG_BMS_CONFIG_SET_POINT_1:
                if (rx_msg.num_reg_lsb <= (byte)Marshal.SizeOf(config_set_point_1_packet) / 2)
                {
                    len = (byte)(rx_msg.num_reg_lsb * 2);
                    temp_bytes = get_bytes_from_obj(config_set_point_1_packet, len);
                    transmit_read_multiple_reg_response(APP_ID, len, temp_bytes);
                }
                break;
            case REG_BMS_CONFIG_SET_POINT_2:
                if (rx_msg.num_reg_lsb <= (byte)Marshal.SizeOf(config_set_point_2_packet) / 2)
                {
                    len = (byte)(rx_msg.num_reg_lsb * 2);
                    temp_bytes = get_bytes_from_obj(config_set_point_2_packet, len);
                    transmit_read_multiple_reg_response(APP_ID, len, temp_bytes);
                }
                break;
            case REG_BMS_CONFIG_CUSTOMER_SPECIFIC:
                if (rx_msg.num_reg_lsb <= (byte)Marshal.SizeOf(config_customer_specific_packet) / 2)
                {
                    len = (byte)(rx_msg.num_reg_lsb * 2);
                    temp_bytes = get_bytes_from_obj(config_customer_specific_packet, len);
                    transmit_read_multiple_reg_response(APP_ID, len, temp_bytes);
                }
                break;
        }
        // Clears what is left in the input buffer so the next frame search starts empty.
        port.DiscardInBuffer();
    }
    /// <summary>
    /// Answers a preset multiple registers request. It acts only when the byte count field equals
    /// twice the register count and read_index equals WRITE_MULTIPLE_REG_CMD_BASE_LEN plus that
    /// byte count; for 9 registers the byte count must be 18. Each block then takes the data bytes
    /// raw from START_BYTES_WRITE into its struct, and the write is acknowledged.
    /// </summary>
    public void slave_respond_to_multiple_write_reg_cmd()
    {

        //this command has been sent to us
        if (rxed_data[NUM_BYTES_WRITE] == rx_msg.num_reg_lsb * 2 && read_index == WRITE_MULTIPLE_REG_CMD_BASE_LEN + rx_msg.num_reg_lsb * 2)
        {
            switch (rx_msg.reg_addr)
            {
                case REG_PC_CONFIG_STATUS:
                    if (rx_msg.num_reg_lsb == 1)
                    {
                        // In the Modbus layout the first data register follows the address,
                        // function, start, quantity and byte count fields, at bytes 7 and 8, high
                        // byte first. A device writing 3 here ends the exchange in do_work.
                        UInt16 reg_value =(UInt16)((rxed_data[7]<<8)|rxed_data[8]);
                        pc_registers[0] = reg_value;
                        transmit_write_multiple_reg_response(APP_ID, REG_PC_CONFIG_STATUS, 2);
                    }
                    break;
                case REG_BMS_CONFIG:
                    if (rx_msg.num_reg_lsb <= (byte)Marshal.SizeOf(config_packet) / 2)
                    {
                        byte len = (byte)(rx_msg.num_reg_lsb * 2);
                        get_obj_from_bytes(config_packet, rxed_data, START_BYTES_WRITE, len);
                        // get_obj_from_bytes wrote into a boxed copy, so the result is unboxed
                        // back into the field before the pinned handle is freed.
                        config_packet = (BMS_CONFIG_MODBUS_PACKET_TYPE)ptr_pinned_obj.Target;
                        ptr_pinned_obj.Free();
                        transmit_write_multiple_reg_response(APP_ID, REG_BMS_CONFIG, len);
                    }
                    break;
                case REG_BMS_CONFIG_SET_POINT_1:
                    if (rx_msg.num_reg_lsb <= (byte)Marshal.SizeOf(config_set_point_1_packet) / 2)
                    {
                        byte len = (byte)(rx_msg.num_reg_lsb * 2);
                        get_obj_from_bytes(config_set_point_1_packet, rxed_data, START_BYTES_WRITE, len);
                        config_set_point_1_packet = (BMS_CONFIG_SET_POINT_1_PACKET_TYPE)ptr_pinned_obj.Target;
                        ptr_pinned_obj.Free();
                        transmit_write_multiple_reg_response(APP_ID, REG_BMS_CONFIG_SET_POINT_1, len);
                    }
                    break;
                case REG_BMS_CONFIG_SET_POINT_2:
                    if (rx_msg.num_reg_lsb <= (byte)Marshal.SizeOf(config_set_point_2_packet) / 2)
                    {
                        byte len = (byte)(rx_msg.num_reg_lsb * 2);
                        get_obj_from_bytes(config_set_point_2_packet, rxed_data, START_BYTES_WRITE, len);
                        config_set_point_2_packet = (BMS_CONFIG_SET_POINT_2_PACKET_TYPE)ptr_pinned_obj.Target;
                        ptr_pinned_obj.Free();
                        transmit_write_multiple_reg_response(APP_ID, REG_BMS_CONFIG_SET_POINT_2, len);
                    }
                    break;
                case REG_BMS_CONFIG_CUSTOMER_SPECIFIC:
                    if (rx_msg.num_reg_lsb <= (byte)Marshal.SizeOf(config_customer_specific_packet) / 2)
                    {
                        byte len = (byte)(rx_msg.num_reg_lsb * 2);
                        get_obj_from_bytes(config_customer_specific_packet, rxed_data, START_BYTES_WRITE, len);
                        config_customer_specific_packet = (BMS_CONFIG_CUSTOMER_SPECIFIC_PACKET_TYPE)ptr_pinned_obj.Target;
                        ptr_pinned_obj.Free();
                        transmit_write_multiple_reg_response(APP_ID, REG_BMS_CONFIG_CUSTOMER_SPECIFIC, len);
                    }
                    break;
            }
        }
        // Runs whether or not the write was accepted, so leftovers of a rejected frame are dropped
        // too.
        port.DiscardInBuffer();
    }
    /// <summary>
    /// Recomputes the CRC over the frame from index and sets rx_crc_match when it equals the two
    /// bytes just before the CR LF pair, low byte first. The flag is only set here;
    /// find_data_upto_terminator clears it before each frame.
    /// </summary>
    private void attempt_crc_match(UInt32 index)
    {
        UInt16 crc = modbus_communication_class.calculate_rt_xp_crc_with_start_index(index, rxed_data, (UInt32)(read_index - 1 - 2));
        rx_msg.crc_lsb = (byte)(crc & 0xFF);
        rx_msg.crc_msb = (byte)((crc >> 8) & 0xFF);
        // With read_index 12 the frame ends with CRC low at 8, CRC high at 9, CR at 10 and LF at
        // 11.
        if (rxed_data[read_index - 2 - 2] == rx_msg.crc_lsb && rxed_data[read_index - 1 - 2] == rx_msg.crc_msb)
        {
            rx_crc_match = true;
        }
    }


    /// <summary>
    /// Collects bytes from the port into rxed_data until a CR LF pair ends a frame of plausible
    /// length or the receive wait ends, then passes frames addressed to APP_ID to a responder. A
    /// terminated frame ends the call whether or not its CRC matched.
    /// </summary>
    public void find_data_upto_terminator()
    {
        rx_msg.got_expected_response = false;
        rx_crc_match = false;
        // Arms the receive wait; the loop below runs until rx_timer_expired is set or a frame
        // ends.
        rx_timeout = 100;
        rx_timer_expired = false;
        rx_timer.Change(rx_timeout, -1);
        // ch starts at 0 so the first byte read cannot form a CR LF pair with a leftover value.
        ch = 0;
        do
        {
            if (port.BytesToRead > 0)
            {
                byte ch_p = ch;
                ch = (byte)port.ReadByte();
                rxed_data[read_index] = ch;

                // Resynchronises on the function code. The second byte must be a read or preset
                // multiple registers code; otherwise the byte just read becomes the new candidate
                // address at index 0 and read_index stays at 1.
                if ((read_index == 1))
                {
                    if (ch == MODBUS_READ_HOLDING_REGISTERS || ch == MODBUS_PRESET_MULTIPLE_REGISTERS)
                    {
                        read_index++;
                    }
                    else
                    {
                        rxed_data[0] = ch;
                        continue;
                    }
                }
                else
                {
                    read_index++;
                }
                // A CR LF pair before READ_MULTIPLE_REG_CMD_LEN bytes, or at 255 bytes or more, is
                // taken as frame data and reading goes on.
                if ((ch == '\n' && ch_p == '\r'))
                {
                    if ((read_index >= READ_MULTIPLE_REG_CMD_LEN && read_index < 255))
                    {
                        found_packets++;
                        attempt_crc_match(0);
                        // Frames with a bad CRC or another slave address are dropped without
                        // reply; the register count low byte and the big-endian start address are
                        // decoded only for frames meant for this slave.
                        if (rx_crc_match == true && rxed_data[ADDRESS_LOC] == APP_ID)
                        {
                            rx_msg.num_reg_lsb = rxed_data[NUM_REG_LSB];
                            rx_msg.reg_addr = (UInt16)(rxed_data[REG_ADDR_MSB] << 8 | rxed_data[REG_ADDR_LSB]);
                            if (rxed_data[FUNCTION_LOC] == MODBUS_READ_HOLDING_REGISTERS)
                            {
                                slave_respond_to_multiple_read_reg_cmd();
                            }
                            else if (rxed_data[FUNCTION_LOC] == MODBUS_PRESET_MULTIPLE_REGISTERS)
                            {
                                slave_respond_to_multiple_write_reg_cmd();
                            }
                        }
                        // Leaves after the first terminated frame so do_work can check register 0
                        // between frames.
                        break;
                    }
                }
            }
        } while (rx_timer_expired != true);
        // Stops the receive timer whichever way the loop ended.
        rx_timer.Change(Timeout.Infinite, Timeout.Infinite);
    }

    }//bms_modbus_class
}//zenrolio

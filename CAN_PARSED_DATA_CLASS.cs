/*
 * Holds the decoded status of one battery management system (BMS) and turns its raw numbers into
 * text, colours and flags for display. Each raw value is a public underscored field that code
 * outside the class can write. Most of these have a twin ending in _snapshot, and only some twins
 * have a property of their own. The read-only properties only read these fields, except
 * charge_stage, which can also overwrite _charge_stage. The constructor sets the live fields to
 * neutral defaults, builds one BATTERY_CLASS per monitored battery numbered from 1, and creates
 * the serial-number dictionary and the MAX_MIN_CELL holder. Dispose has no resources to release.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

/// <summary>
/// Properties fall into a few groups: byte codes mapped to words, numbers formatted as strings,
/// alarm and warning flags mapped to Color, and flags passed through as bool.
/// </summary>
public class CAN_PARSED_DATA_CLASS :IDisposable
{
    /// <summary>
    /// The constructor assigns a new MAX_MIN_CELL here, so it is not null after construction unless
    /// a caller replaces it.
    /// </summary>
    public MAX_MIN_CELL max_min_cell_info;

    /// <summary>
    /// The constructor sets this and the other identification strings below to "", so reading them
    /// before any data arrives gives an empty string rather than null.
    /// </summary>
    public string main_code_revision { get; set; }

    public string customer_related_revision { get; set; }

    public string bootloader_revision { get; set; }

    public string bms_voltage_type { get; set; }

    public string hardware_version { get; set; }

    public string customer_code { get; set; }

    public string bms_tla_no { get; set; }

    public string bms_part_no { get; set; }

    /// <summary>
    /// Maps the raw mode code to a label: 0 gives "SBy", 1 gives "Charge" and 2 gives "Drive". Any
    /// other value gives "N/A", including the 3 the constructor stores, so the mode reads "N/A"
    /// until a real code is written.
    /// </summary>
    public string bms_mode
    {
        get
        {
            switch (_bms_mode)
            {
                case 0:
                    return "SBy";
                case 2:
                    return "Drive";
                case 1:
                    return "Charge";
                default: return "N/A";
            }
        }
    }

    /// <summary>
    /// Uses the same mapping as bms_mode but reads the snapshot field. The constructor does not set
    /// _bms_mode_snapshot, so it keeps the byte default 0 and reads "SBy" until something assigns
    /// it.
    /// </summary>
    public string bms_mode_snapshot
    {
        get
        {
            switch (_bms_mode_snapshot)
            {
                case 0:
                    return "SBy";
                case 2:
                    return "Drive";
                case 1:
                    return "Charge";
                default: return "N/A";
            }
        }
    }

    /// <summary>
    /// The "D3" format pads to at least three digits, so 7 becomes "007" and 100 stays "100".
    /// </summary>
    public string soc
    {
        get
        {
            return _soc.ToString("D3");
        }
    }

    /// <summary>
    /// Shows the signed 16-bit value as a plain integer with no scaling, so negative values keep
    /// their minus sign.
    /// </summary>
    public string pack_current
    {
        get
        {
            return _pack_current.ToString();
        }
    }

    public string pack_current_snapshot
    {
        get
        {
            return _pack_current_snapshot.ToString();
        }
    }

    /// <summary>
    /// The pack voltage is unsigned and shown unscaled, unlike the cell voltages below, which are
    /// divided by 1000.
    /// </summary>
    public string pack_voltage
    {
        get
        {
            return _pack_voltage.ToString();
        }
    }

    public string pack_voltage_snapshot
    {
        get
        {
            return _pack_voltage_snapshot.ToString();
        }
    }

    /// <summary>
    /// Temperatures are shown as raw signed integers, with no scaling or unit conversion.
    /// </summary>
    public string max_temp
    {
        get
        {
            return _max_temp.ToString();
        }
    }

    public string max_temp_snapshot
    {
        get
        {
            return _max_temp_snapshot.ToString();
        }
    }

    public string max_PCBA_temp
    {
        get
        {
            return _max_PCBA_temp.ToString();
        }
    }

    public string max_PCBA_temp_snapshot
    {
        get
        {
            return _max_PCBA_temp_snapshot.ToString();
        }
    }

    /// <summary>
    /// Returns the enum itself rather than a string. The constructor starts it at UNKNOWN.
    /// </summary>
    public _BMS_STATE bms_state
    {
        get
        {
            return _bms_state;
        }
    }

    /// <summary>
    /// Every alarm colour property works the same way: Red when its flag is true and White
    /// otherwise, so the display can tint a cell straight from the property.
    /// </summary>
    public Color alarm_over_temp
    {
        get
        {
            if (_alarm_over_temp == true)
                return Color.Red;
            else
                return Color.White;
        }
    }

    public Color alarm_over_temp_pcba
    {
        get
        {
            if (_alarm_over_temp_pcba == true)
                return Color.Red;
            else
                return Color.White;
        }
    }

    public Color alarm_over_temp_auto_shutdown
    {
        get
        {
            if (_alarm_over_temp_auto_shutdown == true)
                return Color.Red;
            else
                return Color.White;
        }
    }

    public Color alarm_over_temp_pcba_auto_shutdown
    {
        get
        {
            if (_alarm_over_temp_pcba_auto_shutdown == true)
                return Color.Red;
            else
                return Color.White;
        }
    }

    public Color alarm_over_voltage
    {
        get
        {
            if (_alarm_over_voltage == true)
                return Color.Red;
            else
                return Color.White;
        }
    }

    public Color alarm_over_voltage_auto_shutdown
    {
        get
        {
            if (_alarm_over_voltage_auto_shutdown == true)
                return Color.Red;
            else
                return Color.White;
        }
    }

    public Color alarm_critically_discharged
    {
        get
        {
            if (_alarm_critically_discharged == true)
                return Color.Red;
            else
                return Color.White;
        }
    }

    public Color alarm_critically_discharged_auto_shutdown
    {
        get
        {
            if (_alarm_critically_discharged_auto_shutdown == true)
                return Color.Red;
            else
                return Color.White;
        }
    }

    public Color alarm_current
    {
        get
        {
            if (_alarm_current == true)
                return Color.Red;
            else
                return Color.White;
        }
    }

    /// <summary>
    /// This shutdown flag follows the same Red/White rule as the alarm properties, even though its
    /// name does not begin with alarm.
    /// </summary>
    public Color shutdown_current
    {
        get
        {
            if (_shutdown_current == true)
                return Color.Red;
            else
                return Color.White;
        }
    }

    public Color alarm_under_temp
    {
        get
        {
            if (_alarm_under_temp == true)
                return Color.Red;
            else
                return Color.White;
        }
    }

    public Color alarm_under_temp_auto_shutdown
    {
        get
        {
            if (_alarm_under_temp_auto_shutdown == true)
                return Color.Red;
            else
                return Color.White;
        }
    }

    /// <summary>
    /// Warning colour properties use Yellow instead of Red for a set flag, and White when the flag
    /// is clear.
    /// </summary>
    public Color warn_current
    {
        get
        {
            if (_warn_current == true)
                return Color.Yellow;
            else
                return Color.White;
        }
    }

    public Color warn_over_temp
    {
        get
        {
            if (_warn_over_temp == true)
                return Color.Yellow;
            else
                return Color.White;
        }
    }

    public Color warn_over_temp_pcba
    {
        get
        {
            if (_warn_over_temp_pcba == true)
                return Color.Yellow;
            else
                return Color.White;
        }
    }

    public Color warn_over_voltage
    {
        get
        {
            if (_warn_over_voltage == true)
                return Color.Yellow;
            else
                return Color.White;
        }
    }

    /// <summary>
    /// Unlike the other warning properties, this returns the raw bool and not a Color, so callers
    /// must choose their own colouring.
    /// </summary>
    public bool warn_low_capacity
    {
        get
        {
            return _warn_low_capacity;
        }
    }

    public Color warn_critically_discharged
    {
        get
        {
            if (_warn_critically_discharged == true)
                return Color.Yellow;
            else
                return Color.White;
        }
    }

    public Color warn_under_temp
    {
        get
        {
            if (_warn_under_temp == true)
                return Color.Yellow;
            else
                return Color.White;
        }
    }

    /// <summary>
    /// The "D2" format pads to two digits, so 5 becomes "05". A byte above 99 still prints all its
    /// digits, for example "120".
    /// </summary>
    public string no_of_modules_inter_balancing
    {
        get
        {
            return _no_of_modules_inter_balancing.ToString("D2");
        }
    }

    public string no_of_modules_communicating
    {
        get
        {
            return _no_of_modules_communicating.ToString("D2");
        }
    }

    /// <summary>
    /// The minimum module temperature is shown unscaled, the same way as max_temp.
    /// </summary>
    public string min_module_temp
    {
        get
        {
            return (_min_module_temp).ToString();
        }
    }

    /// <summary>
    /// Divides the raw count by 1000 and prints exactly three decimals, so 3456 becomes "3.456" and
    /// 0 becomes "0.000". The decimal separator follows the current culture.
    /// </summary>
    public string max_cell_voltage
    {
        get
        {
            return ((float)(_max_cell_voltage / 1000.0)).ToString("F3");
        }
    }

    /// <summary>
    /// Same scaling as max_cell_voltage. The snapshot field is not set by the constructor, so it
    /// reads "0.000" until assigned.
    /// </summary>
    public string max_cell_voltage_snapshot
    {
        get
        {
            return ((float)(_max_cell_voltage_snapshot / 1000.0)).ToString("F3");
        }
    }

    /// <summary>
    /// Same scaling as max_cell_voltage, for example 2987 gives "2.987".
    /// </summary>
    public string min_cell_voltage
    {
        get
        {
            return ((float)(_min_cell_voltage / 1000.0)).ToString("F3");
        }
    }

    public string min_cell_voltage_snapshot
    {
        get
        {
            return ((float)(_min_cell_voltage_snapshot / 1000.0)).ToString("F3");
        }
    }

    /// <summary>
    /// Maps the code to a word: 0 gives "Correct", 1 gives "In Progress" and 2 gives "Fault".
    /// Anything else gives "Invalid", which is what the constructor's default produces.
    /// </summary>
    public string insulation_state
    {
        get
        {
            switch (_insulation_state)
            {
                case 0:
                    return "Correct";
                case 1:
                    return "In Progress";
                case 2:
                    return "Fault";
                default:
                    return "Invalid";
            }
        }
    }

    /// <summary>
    /// The snapshot code is not initialised by the constructor, so it stays 0 and reads "Correct"
    /// until something writes it.
    /// </summary>
    public string insulation_state_snapshot
    {
        get
        {
            switch (_insulation_state_snapshot)
            {
                case 0:
                    return "Correct";
                case 1:
                    return "In Progress";
                case 2:
                    return "Fault";
                default:
                    return "Invalid";
            }
        }
    }

    /// <summary>
    /// Fault and status flags from here on are passed through unchanged as bool.
    /// </summary>
    public bool module_lost
    {
        get
        {
            return _module_lost;
        }
    }

    public bool over_voltage_protection_unavailable
    {
        get
        {
            return _over_voltage_protection_unavailable;
        }
    }

    public bool soc_mismatch
    {
        get
        {
            return _soc_mismatch;
        }
    }

    public bool vmu_timeout
    {
        get
        {
            return _vmu_timeout;
        }
    }

    public bool sanity_error
    {
        get
        {
            return _sanity_error;
        }
    }

    public bool too_many_modules
    {
        get
        {
            return _too_many_modules;
        }
    }

    public bool temp_sensor_failure
    {
        get
        {
            return _temp_sensor_failure;
        }
    }

    public bool volt_sensor_failure
    {
        get
        {
            return _volt_sensor_failure;
        }
    }

    public bool current_sensor_failure
    {
        get
        {
            return _current_sensor_failure;
        }
    }

    public bool contactor_opening_request
    {
        get
        {
            return _contactor_opening_request;
        }
    }

    /// <summary>
    /// The set points are shown as raw integers. The current set point is a byte and can only range
    /// from 0 to 255.
    /// </summary>
    public string charge_current_set_point
    {
        get
        {
            return _charge_current_set_point.ToString();
        }
    }

    public string charge_voltage_set_point
    {
        get
        {
            return _charge_voltage_set_point.ToString();
        }
    }

    public bool charge_contactor_closed
    {
        get
        {
            return _charge_contactor_closed;
        }
    }

    public bool charge_completed
    {
        get
        {
            return _charge_completed;
        }
    }

    public bool charge_sense_failure
    {
        get
        {
            return _charge_sense_failure;
        }
    }

    public bool inter_module_balancing_enabled
    {
        get
        {
            return _inter_module_balancing_enabled;
        }
    }

    /// <summary>
    /// The text depends on the mode as well as the stage. Only when _bms_mode is 1 (Charge), or a
    /// code of 4 or more, is the stage itself decoded.
    /// </summary>
    public string charge_stage
    {
        get
        {
            // For modes 0, 2 and 3, reading this property writes 3 into _charge_stage and returns
            // "n/a". For example, with _bms_mode 2 and _charge_stage 1, the result is "n/a" and
            // _charge_stage becomes 3. A later read in mode 1 then still shows "n/a" until the
            // stage field is written again.
            switch (_bms_mode)
            {
                case 0:
                case 2:
                case 3:
                    _charge_stage = 3;
                    return "n/a";
            }

            // Stage codes map as 0 to "main", 1 to "equalize" and 2 to "float". Any other code,
            // including 3, gives "n/a". For example, mode 1 with stage 2 gives "float".
            switch (_charge_stage)
            {
                case 0:
                    return "main";
                case 1:
                    return "equalize";
                case 2:
                    return "float";
                default:
                    return "n/a";
            }
        }
    }

    /// <summary>
    /// There is no mode check here, so the snapshot stage is decoded as it is. It defaults to 0 and
    /// reads "main" until assigned.
    /// </summary>
    public string charge_stage_snapshot
    {
        get
        {
            switch (_charge_stage_snapshot)
            {
                case 0:
                    return "main";
                case 1:
                    return "equalize";
                case 2:
                    return "float";
                default:
                    return "n/a";
            }
        }
    }

    /// <summary>
    /// Discharge and regenerative current limits are signed 16-bit values shown unscaled.
    /// </summary>
    public string max_discharge_current
    {
        get
        {
            return _max_discharge_current.ToString();
        }
    }

    public string max_regenerative_current
    {
        get
        {
            return _max_regenerative_current.ToString();
        }
    }

    /// <summary>
    /// Drive contactor and sense flags are exposed as bool with no colour mapping.
    /// </summary>
    public bool drive_contactor_closed
    {
        get
        {
            return _drive_contactor_closed;
        }
    }

    public bool drive_contactor_frozen_cda
    {
        get
        {
            return _drive_contactor_frozen_cda;
        }
    }

    public bool drive_sense_failure
    {
        get
        {
            return _drive_sense_failure;
        }
    }

    //CAN_PARSED_DATA_CLASS object members
    public string _bms_tla_no_snapshot;
    /// <summary>
    /// These snapshot strings are not set by the constructor and stay null until something assigns
    /// them.
    /// </summary>
    public string _bms_part_no_snapshot;
    public string _bms_misc_snapshot;

    /// <summary>
    /// Set to false by the constructor. Nothing in this class sets it to true.
    /// </summary>
    public bool _bms_inventory_data_logged;

    /// <summary>
    /// Raw state fields follow. They are public, so any caller can change what the properties above
    /// report without going through a setter.
    /// </summary>
    public byte _bms_mode;
    public byte _bms_mode_snapshot;
    public byte _soc;
    /// <summary>
    /// _soc_snapshot has no property. Its value is reachable only through the field.
    /// </summary>
    public byte _soc_snapshot;
    public Int16 _pack_current;
    public Int16 _pack_current_snapshot;
    public UInt16 _pack_voltage;
    public UInt16 _pack_voltage_snapshot;
    public Int16 _max_temp;
    public Int16 _max_temp_snapshot;
    public Int16 _max_PCBA_temp;
    public Int16 _max_PCBA_temp_snapshot;
    /// <summary>
    /// The raw enum behind bms_state. Its value passes through unchanged.
    /// </summary>
    public _BMS_STATE _bms_state;
    public bool _alarm_over_temp;
    public bool _alarm_over_temp_snapshot;
    public bool _alarm_over_temp_pcba;
    public bool _alarm_over_temp_pcba_snapshot;
    public bool _alarm_over_temp_auto_shutdown;
    public bool _alarm_over_temp_auto_shutdown_snapshot;
    public bool _alarm_over_temp_pcba_auto_shutdown;
    public bool _alarm_over_temp_pcba_auto_shutdown_snapshot;
    public bool _alarm_over_voltage;
    public bool _alarm_over_voltage_snapshot;
    public bool _alarm_over_voltage_auto_shutdown;
    public bool _alarm_over_voltage_auto_shutdown_snapshot;
    public bool _alarm_critically_discharged;
    public bool _alarm_critically_discharged_snapshot;
    public bool _alarm_critically_discharged_auto_shutdown;
    public bool _alarm_critically_discharged_auto_shutdown_snapshot;
    public bool _alarm_current;
    public bool _alarm_current_snapshot;
    public bool _shutdown_current;
    public bool _shutdown_current_snapshot;
    public bool _alarm_under_temp;
    public bool _alarm_under_temp_snapshot;
    public bool _alarm_under_temp_auto_shutdown;
    public bool _alarm_under_temp_auto_shutdown_snapshot;
    public bool _warn_current;
    public bool _warn_current_snapshot;
    public bool _warn_over_temp;
    public bool _warn_over_temp_snapshot;
    public bool _warn_over_temp_pcba;
    public bool _warn_over_temp_pcba_snapshot;
    public bool _warn_over_voltage;
    public bool _warn_over_voltage_snapshot;
    public bool _warn_low_capacity;
    public bool _warn_low_capacity_snapshot;
    public bool _warn_critically_discharged;
    public bool _warn_critically_discharged_snapshot;
    public bool _warn_under_temp;
    public bool _warn_under_temp_snapshot;
    public byte _no_of_modules_inter_balancing;
    public byte _no_of_modules_inter_balancing_snapshot;
    public byte _no_of_modules_communicating;
    public byte _no_of_modules_communicating_snapshot;
    public Int16 _min_module_temp;
    public Int16 _min_module_temp_snapshot;
    /// <summary>
    /// Cell voltages are stored as unsigned raw counts. The properties divide them by 1000, so the
    /// largest value, 65535, shows as "65.535".
    /// </summary>
    public ushort _max_cell_voltage;
    public ushort _max_cell_voltage_snapshot;
    public ushort _min_cell_voltage;
    public ushort _min_cell_voltage_snapshot;
    public byte _insulation_state;
    public byte _insulation_state_snapshot;
    public bool _module_lost;
    public bool _module_lost_snapshot;
    public bool _over_voltage_protection_unavailable;
    public bool _over_voltage_protection_unavailable_snapshot;
    public bool _soc_mismatch;
    public bool _soc_mismatch_snapshot;
    public bool _vmu_timeout;
    public bool _vmu_timeout_snapshot;
    public bool _sanity_error;
    public bool _sanity_error_snapshot;
    public bool _too_many_modules;
    public bool _too_many_modules_snapshot;
    public bool _temp_sensor_failure;
    public bool _temp_sensor_failure_snapshot;
    public bool _volt_sensor_failure;
    public bool _volt_sensor_failure_snapshot;
    public bool _current_sensor_failure;
    public bool _current_sensor_failure_snapshot;
    public bool _contactor_opening_request;
    public bool _contactor_opening_request_snapshot;
    public byte _charge_current_set_point;
    public byte _charge_current_set_point_snapshot;
    public ushort _charge_voltage_set_point;
    public ushort _charge_voltage_set_point_snapshot;
    public bool _charge_contactor_closed;
    public bool _charge_contactor_closed_snapshot;
    public bool _charge_completed;
    public bool _charge_completed_snapshot;
    public bool _charge_sense_failure;
    public bool _charge_sense_failure_snapshot;
    public bool _inter_module_balancing_enabled;
    public bool _inter_module_balancing_enabled_snapshot;
    /// <summary>
    /// The value 3 means "no stage" in both stage mappings. The charge_stage getter may overwrite
    /// this field with 3.
    /// </summary>
    public byte _charge_stage;
    public byte _charge_stage_snapshot;
    public Int16 _max_discharge_current;
    public Int16 _max_discharge_current_snapshot;
    public Int16 _max_regenerative_current;
    public Int16 _max_regenerative_current_snapshot;
    public bool _drive_contactor_closed;
    public bool _drive_contactor_closed_snapshot;
    public bool _drive_contactor_frozen_cda;
    public bool _drive_contactor_frozen_cda_snapshot;
    public bool _drive_sense_failure;
    public bool _drive_sense_failure_snapshot;

    /// <summary>
    /// The constructor sizes this array to no_of_batteries_monitored and fills every slot.
    /// </summary>
    public BATTERY_CLASS[] battery_data;
    public byte no_of_batteries_monitored;
    public string bms_no_string;
    /// <summary>
    /// Created empty by the constructor, keyed by a byte.
    /// </summary>
    public Dictionary<byte, string> bms_tla_serial_no;

    // 
    //  Constructor
    // 
    // Initialize an object of CAN_PARSED_DATA_CLASS.
    //  This object is used for functions to know some key information of each BMS
    // 
    public CAN_PARSED_DATA_CLASS(byte no_of_batteries_monitored, string bms_no_string)
    {
        // Only the live fields get explicit defaults below. Snapshot fields keep the type
        // defaults, meaning false, 0 or null.
        this.bms_no_string = bms_no_string;
        main_code_revision = customer_related_revision = bootloader_revision = bms_voltage_type = hardware_version = customer_code = bms_tla_no = bms_part_no = "";
        // The value 3 is outside the 0–2 range that bms_mode decodes, so it reads "N/A", and
        // charge_stage reads "n/a".
        _bms_mode = 3;
        _soc = 0;
        _pack_current = 0;
        _pack_voltage = 0;
        _max_temp = 0;
        _max_PCBA_temp = 0;
        // Starts in the UNKNOWN state until a decoded state is written.
        _bms_state = _BMS_STATE.UNKNOWN;
        _alarm_over_temp = false;
        _alarm_under_temp = false;
        _alarm_over_temp_pcba = false;
        _alarm_over_temp_auto_shutdown = false;
        _alarm_under_temp_auto_shutdown = false;
        _alarm_over_temp_pcba_auto_shutdown = false;
        _alarm_over_voltage = false;
        _alarm_over_voltage_auto_shutdown = false;
        _alarm_critically_discharged = false;
        _alarm_critically_discharged_auto_shutdown = false;
        _alarm_current = false;
        _shutdown_current = false;
        _warn_over_temp = false;
        _warn_under_temp = false;
        _warn_over_temp_pcba = false;
        _warn_over_voltage = false;
        _warn_low_capacity = false;
        _warn_critically_discharged = false;
        _warn_current = false;
        _no_of_modules_inter_balancing = 0;
        _no_of_modules_communicating = 0;
        _min_module_temp = 0;
        _max_cell_voltage = 0;
        _min_cell_voltage = 0;
        _insulation_state = 3; // 3 = Invalid
        _module_lost = false;
        _over_voltage_protection_unavailable = false;
        _soc_mismatch = false;
        _vmu_timeout = false;
        _sanity_error = false;
        _too_many_modules = false;
        _temp_sensor_failure = false;
        _volt_sensor_failure = false;
        _current_sensor_failure = false;
        _contactor_opening_request = false;
        _charge_current_set_point = 0;
        _charge_voltage_set_point = 0;
        _charge_contactor_closed = false;
        _charge_completed = false;
        _charge_sense_failure = false;
        _inter_module_balancing_enabled = false;
        // Stage 3 matches the "n/a" default of both stage mappings.
        _charge_stage = 3;
        _max_discharge_current = 0;
        _max_regenerative_current = 0;
        _drive_contactor_closed = false;
        _drive_contactor_frozen_cda = false;

        this.no_of_batteries_monitored = no_of_batteries_monitored;
        // If no_of_batteries_monitored is 0, the array is empty and the loop below does not run.
        battery_data = new BATTERY_CLASS[no_of_batteries_monitored];
        {
            int Index1;
            for (Index1 = 0; Index1 < no_of_batteries_monitored; Index1++)
            {
                battery_data[Index1] = new BATTERY_CLASS();
                // Module IDs are 1-based: slot 0 gets 1 and slot 4 gets 5. The count is a byte, so
                // Index1 + 1 is at most 255 and the byte cast cannot wrap.
                battery_data[Index1].ModuleIdValue = (byte)(Index1 + 1);
                // Stores the same 1-based number as text, so slot 0 gets "1".
                battery_data[Index1]._id_snapshot = (Index1 + 1).ToString();
            }
        }

        // The 4 is only an initial capacity hint. The dictionary can grow beyond four entries.
        bms_tla_serial_no = new Dictionary<byte, string>(4);

        _bms_inventory_data_logged = false;

        // Each instance gets its own MAX_MIN_CELL holder.
        max_min_cell_info = new MAX_MIN_CELL();
    }

    /// <summary>
    /// This is the override point of the standard dispose pattern. It does nothing here because the
    /// class holds no unmanaged resources.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {

    }

    public void Dispose()
    {
        // Calls Dispose(true) so that a subclass override can release its managed resources.
        Dispose(true);
        // Tells the garbage collector not to run a finalizer for this object, since disposal is
        // already done.
        GC.SuppressFinalize(this);
    }
}

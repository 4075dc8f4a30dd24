/*
 * Holds one battery management system configuration in memory and moves it between an XML file,
 * property view objects and a generated C header. load_user_config reads the stored length and
 * hash from the "user" section. load_customer_config parses the "customer" section into fields
 * and, when asked, checks an HMAC-SHA256 of that section against the stored values and checks that
 * every required parameter was present. The view methods copy fields to and from three view
 * classes, and save_config writes the fields back into the loaded tree, signs the password with a
 * new RSA key and stores a fresh length and hash in the user section. generate_header_file turns
 * the hardware fields into #define lines, and because config_tree and config_header_file are
 * shared state, a load must come before save_config and save_config before generate_header_file.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using System.IO;
using System.Globalization;

namespace monitoring_configuration
{

    /// <summary>
    /// Fields fall into three groups: user-section settings (printer, timing, directories),
    /// customer-section hardware and set point values, and integrity data (stored and calculated
    /// length and hash, password signature, RSA public key, HMAC key). All of them start from the
    /// constructor defaults and are replaced only by the load methods or the save_config_from_*
    /// methods.
    /// </summary>
    public class bms_config_class
    {
        #region variables and methods

        /// <summary>
        /// Only a starting capacity for validation_dictionary and parameters. init_parameters adds
        /// 64 names to the list and the dictionary can receive more keys than that, so both
        /// collections just grow past this value.
        /// </summary>
        const int INITIAL_PARAMETER_CAPACITY = 60;
        /// <summary>
        /// Byte length of the HMAC key built in init_parameters. That loop writes eight bytes on
        /// each pass, so this value must stay a multiple of eight or the index runs past the array
        /// end.
        /// </summary>
        const int KEY_LENGTH = 64;
        /// <summary>
        /// Size in bits of the RSA key made on each save. password_ok also builds a provider of
        /// this size, but FromXmlString then replaces that key with the stored public key.
        /// </summary>
        const int RSA_KEY_SIZE = 1024;
        /// <summary>
        /// Prefix for the battery type line in the generated header. It starts with "//", so the C
        /// compiler treats the line as a comment.
        /// </summary>
        const string COMMENT_PREAMBLE = "//****    ";
        
        /// <summary>
        /// Settings from printer_exists to bms_delay_before_connection live in the "user" section.
        /// load_user_config takes them from the file only when read_write_user_settings is true,
        /// and save_config always writes them back.
        /// </summary>
        public bool printer_exists;
        public string printer_name;
        public uint delay_cmd_to_bms;
        public string bms_firmware_directory;
        public string flashed_orders_directory;
        public bool production;
        public UInt32 printer_check_queue_time;
        public string only_use_com_port;
        public UInt32 bms_firmware_init_retries;
        public uint bms_delay_before_connection;
        public string data_logging_directory;
        /// <summary>
        /// Total number of battery modules. generate_header_file needs this to be non-zero, at
        /// least no_of_series_batteries, and an exact multiple of it.
        /// </summary>
        public byte no_of_batteries;
        public byte no_of_series_batteries;
        public _BMS_TYPE bms_type;
        public _BATTERY_TYPE battery_type;
        public _MODULE_INTERCONNECT_TYPE module_interconnect_type;
        public _VMU_CONTROL_TYPE vmu_control_type;
        public _CAN_BUS_SPEED_TYPE can_bus_speed_type;
        /// <summary>
        /// This field and the booleans below are private, so callers reach them only through the
        /// config_view_class copy methods. All of them are read from and written to the "customer"
        /// section.
        /// </summary>
        _CHARGER_CONTROL_TYPE charger_control_type;
        bool same_contactor_for_charge_discharge;
        bool discharge_needs_pre_charge;
        bool charge_needs_pre_charge;
        bool bms_cuts_off_charge_discharge;
        bool feedback_of_main_charge_contactor;
        bool feedback_of_auxillary_charge_contactor;
        bool feedback_of_main_discharge_contactor;
        bool feedback_of_auxillary_discharge_contactor;
        bool soc_analog_output_used;
        bool disable_regen_current_used;
        bool early_warning_used;
        bool bms_fault_used;
        bool vehicle_fault_used;
        bool insulation_check_used;
        bool iso_fault_open_contactor;
        /// <summary>
        /// Path of the last file loaded or saved. save_config writes the tree back to this path.
        /// </summary>
        public string config_file;
        /// <summary>
        /// Only save_config sets this, by swapping the extension of config_file for ".h".
        /// generate_header_file throws if it is still null.
        /// </summary>
        public string config_header_file;
        public byte number_of_bmses;
        public byte bms_number;
        public byte number_of_brusa_chargers_in_parallel;
        public _CHARGE_INDICATOR_TYPE charge_indicator;
        /// <summary>
        /// Held at exactly three characters after a load, and emitted by generate_header_file as
        /// three character constants.
        /// </summary>
        public string customer_code;
        public byte customer_revision;
        public bool on_off_charger_control;
        public _SYSTEM_SOC_USE_TYPE system_soc_use;
        /// <summary>
        /// load_customer_config always sets this to false, whatever the file holds. Only
        /// save_config_from_property_view can set it to true.
        /// </summary>
        public bool can_bus_pc_monitor_enabled;
        /// <summary>
        /// This flag and the next three are read from the customer section but never added to
        /// validation_dictionary, and they are not in the parameters list, so a file without them
        /// still validates. load_customer_config then writes them back into the tree.
        /// </summary>
        public bool sanity_error_check_enabled;
        public bool power_up_insulation_check_enabled;
        public bool auto_insulation_check_enabled;
        public bool standby_can_monitoring_enabled;
        public bool vmu_timeout_protection_enabled;
        /// <summary>
        /// Both charge current set points are copied straight into the header's ChgrCurSetPoint
        /// defines.
        /// </summary>
        public byte charge_current_set_point_main;
        public byte charge_current_set_point_equalizing;
        public byte warn_limit_over_temp_battery;
        public byte warn_limit_over_temp_pcba;
        public UInt16 warn_limit_critically_discharged;
        public UInt16 warn_limit_over_volt;
        public byte alarm_limit_over_temp_battery;
        public byte alarm_limit_over_temp_pcba;
        public byte shutdown_limit_over_temp_battery;
        public byte shutdown_limit_over_temp_pcba;
        public UInt16 alarm_limit_critically_discharged;
        public UInt16 alarm_limit_over_volt;
        public UInt16 shutdown_limit_over_volt;
        public UInt16 shutdown_limit_under_volt;
        /// <summary>
        /// Each limit from warn_limit_over_temp_battery down to equalizing_charge_current_limit2 is
        /// read from the file only while read_write_set_points is true. The tag still counts as
        /// present for validation either way.
        /// </summary>
        public UInt16 end_main_charge_vcell_limit;
        public UInt16 equalizing_charge_vcell_limit1;
        public UInt16 equalizing_charge_vcell_limit2;
        public byte equalizing_charge_current_limit1;
        public byte equalizing_charge_current_limit2;
        /// <summary>
        /// Unlike the limits above, this value is read from the file whether or not
        /// read_write_set_points is set.
        /// </summary>
        public byte vstack_can_scale_factor;
        public byte auto_insulation_check_interval;
        /// <summary>
        /// Processing states a caller can record in the public state field. Within this class only
        /// the constructor assigns that field, setting it to IDLE.
        /// </summary>
        public enum _CONFIG_STATE
        {
            IDLE,
            WRITING,
            READING,
            WRITE_SUCCESS,
            READ_SUCCESS,
            WRITE_FAIL,
            READ_FAIL
        };

        // configuration processing state variable
        public _CONFIG_STATE state;

        // validation dictionary to allow proper xml error detection
        Dictionary<string, bool> validation_dictionary;

        // static order of xml parameters, this should not need to change
        List<string> parameters;

        //
        // variables for customer file, we saved in xml format using 'XML linq' namespace features
        //
        bool read_write_set_points = true;
        /// <summary>
        /// Read from the customer section and written back unchanged by save_config. Nothing in
        /// this class increments it.
        /// </summary>
        int configuration_version;
        string creation_date;
        string creator;
        /// <summary>
        /// Hex text of the RSA signature over the password, bytes separated by spaces, not the
        /// password itself. password_ok turns it back into bytes and verifies it against
        /// RSAKeyValue.
        /// </summary>
        internal string password;
        /// <summary>
        /// Stored customer-section length, taken from the user section by load_user_config.
        /// validate_read_xml compares it with calculated_xml_length.
        /// </summary>
        int xml_length;
        /// <summary>
        /// Length in bytes (UTF-16) of the serialized customer element, set by get_xml_length_hash.
        /// </summary>
        int calculated_xml_length;
        /// <summary>
        /// Stored HMAC of the customer element, read from the user section. It must match
        /// calculated_xml_hash character for character, hex formatting included.
        /// </summary>
        string xml_hash;
        string calculated_xml_hash;
        string customer_description;
        /// <summary>
        /// HMAC-SHA256 key used by get_xml_length_hash. It is built once in init_parameters, so a
        /// file signed with one key fails the hash check under any other.
        /// </summary>
        byte[] key;
        /// <summary>
        /// RSA public key as an XElement with Modulus and Exponent children. It comes either from
        /// update_password_data or, by reference, from the loaded tree.
        /// </summary>
        XElement RSAKeyValue;

   
        // set points
        byte early_warning_flags;
        /// <summary>
        /// The set points from here to shutdown_current_duration are read whether or not
        /// read_write_set_points is set. load_customer_config then writes each one back into the
        /// customer element, so the tag exists for the next save.
        /// </summary>
        byte warn_limit_low_soc;
        byte soc_mismatch_warn_threshold;
        UInt16 c2_off_threshold_volt;
        UInt16 c2_on_threshold_volt;
        /// <summary>
        /// Signed so that thresholds below zero fit. The defaults go down to -15, and
        /// Convert.ToSByte rejects file values outside -128..127.
        /// </summary>
        sbyte warn_low_temp_threshold_charge;
        sbyte warn_low_temp_threshold_discharge;
        sbyte alarm_low_temp_threshold_charge;
        sbyte alarm_low_temp_threshold_discharge;
        sbyte shutdown_low_temp_threshold_charge;
        sbyte shutdown_low_temp_threshold_discharge;
        /// <summary>
        /// Current thresholds in the file must fit 0..65535, because Convert.ToUInt16 throws
        /// OverflowException for anything larger.
        /// </summary>
        UInt16 warn_current_threshold;
        UInt16 alarm_current_threshold;
        UInt16 shutdown_current_threshold;
        byte warn_current_duration;
        byte alarm_current_duration; 
        byte shutdown_current_duration;


        //
        // variables for user file, we saved in xml format using 'XML linq' namespace features
        //
        bool read_write_user_settings = false;
        byte configuration_version_duration;
        // Customer ID methods that determines what parameters are required
        public enum _CUSTOMER_IDENTIFIER_TYPE
        {
            /// <summary>
            /// The explicit numbers matter: the view methods cast between this nested enum and a
            /// global enum of the same name by numeric value, so 0 and 1 must mean the same thing
            /// in both.
            /// </summary>
            NO_TEMP_CONTROL = 0,
            TEMP_CONTROL = 1
        }
        /// <summary>
        /// Value read from the file and edited through the set point view. It is written back to
        /// the customer_identifier_type tag on save.
        /// </summary>
        public _CUSTOMER_IDENTIFIER_TYPE customer_identifier_type;
        /// <summary>
        /// Only this value decides whether validate_read_xml shows a message box for missing
        /// customer-id or temperature-control tags. It is public, so the caller sets it before
        /// loading.
        /// </summary>
        public _CUSTOMER_IDENTIFIER_TYPE selected_customer_identifier_type;
        // variables for temp control
        Int16 target_temp;
        Int16 pid_gain;
        Int16 pid_period;
        // variables for ELCAP
        UInt16 pack_id;

        // loaded xml configuration tree
        XElement config_tree;
        #endregion
        #region config file handling methods

        // constructor
        public bms_config_class()
        {
            // local variable initialization
            flashed_orders_directory = "";            
            // initialize from the master list
            validation_dictionary = new Dictionary<string, bool>(INITIAL_PARAMETER_CAPACITY);

            // Repeats the field initializers. As things stand, load_user_config ignores the user
            // settings and load_customer_config honours the set point values.
            read_write_user_settings = false;
            read_write_set_points = true;
            printer_exists = false;
            production = false;
            // Defaults for the user section, which stay in effect because read_write_user_settings
            // is false.
            printer_name = "TLP2844";

            delay_cmd_to_bms = 20;
            printer_check_queue_time = 1000;
            only_use_com_port = "no";
            bms_firmware_init_retries = 10;
            bms_delay_before_connection = 2000;

            // With one module in total and one in series, generate_header_file works out one
            // module in parallel.
            no_of_batteries = 1;
            no_of_series_batteries = 1;
            bms_type = _BMS_TYPE.UBmsXpLv; // low voltage
            battery_type = _BATTERY_TYPE.U112Xp;
            module_interconnect_type = _MODULE_INTERCONNECT_TYPE.SERIES_STRING_IN_PARALLEL;
            can_bus_speed_type = _CAN_BUS_SPEED_TYPE.K_BIT_500;
            charger_control_type = _CHARGER_CONTROL_TYPE.NO_CAN_CHARGER_CONTROL_BY_BMS;
            same_contactor_for_charge_discharge = false;
            discharge_needs_pre_charge = false;
            charge_needs_pre_charge = false;
            bms_cuts_off_charge_discharge = false;
            feedback_of_main_charge_contactor = false;
            feedback_of_auxillary_charge_contactor = false;
            feedback_of_main_discharge_contactor = false;
            feedback_of_auxillary_discharge_contactor = false;
            soc_analog_output_used = false;
            disable_regen_current_used = false;
            early_warning_used = false;
            bms_fault_used = false;
            vehicle_fault_used = false;
            insulation_check_used = false;
            iso_fault_open_contactor = false; 
            number_of_bmses = 1;
            bms_number = 0;
            vmu_control_type = _VMU_CONTROL_TYPE.LISTEN_ONLY_VMU;
            number_of_brusa_chargers_in_parallel = 1;
            charge_indicator = _CHARGE_INDICATOR_TYPE.NOT_USED;
            // Three spaces, which matches the three-character length that load_customer_config
            // enforces and generate_header_file expects.
            customer_code = "   ";
            customer_revision = 0;
            on_off_charger_control = false;
            system_soc_use = _SYSTEM_SOC_USE_TYPE.SOC_LOWEST;
            can_bus_pc_monitor_enabled = false;
            sanity_error_check_enabled = true;
            power_up_insulation_check_enabled = true;
            auto_insulation_check_enabled = true;
            standby_can_monitoring_enabled = true;
            vmu_timeout_protection_enabled = false;
            charge_current_set_point_main = 10;
            charge_current_set_point_equalizing = 4;
            // No method in this class checks that warn, alarm and shutdown limits rise in order.
            // For example, the battery defaults are 60, 65 and 65.
            warn_limit_over_temp_battery = 60;
            warn_limit_over_temp_pcba = 80;
            warn_limit_critically_discharged = 2800;
            warn_limit_over_volt = 3900;
            alarm_limit_over_temp_battery = 65;
            alarm_limit_over_temp_pcba = 85;
            shutdown_limit_over_temp_battery = 65;
            shutdown_limit_over_temp_pcba = 90;
            alarm_limit_critically_discharged = 2300;
            alarm_limit_over_volt = 4000;
            shutdown_limit_over_volt = 4200;
            shutdown_limit_under_volt = 2000;
            end_main_charge_vcell_limit = 3800;
            equalizing_charge_vcell_limit1 = 3400;
            equalizing_charge_vcell_limit2 = 3650;
            equalizing_charge_current_limit1 = 10;
            equalizing_charge_current_limit2 = 73;
            vstack_can_scale_factor = 2;
            // auto insulation check interval
            auto_insulation_check_interval = 15;


            // Integrity and metadata defaults, used until a load replaces them. A save overwrites
            // creation_date and creator with the current time and the user argument.
            state = _CONFIG_STATE.IDLE;
            configuration_version = 1;
            creation_date = "5/20/2010 10:32";
            creator = "demo-PC\\operator";
            // password_ok calls Split on this field, so it needs a load or a save first to replace
            // the null.
            password = null;
            // load_user_config resets this before it reads, so this default only matters if
            // validate_read_xml ran without a user load.
            xml_length = 1;
            xml_hash = null;
            customer_description = "";

            // initialize  xml file set points, read from xml file
            warn_limit_low_soc = 20;
            // 31 is binary 11111, so the low five flag bits are set. This is within the six-bit
            // mask that load_customer_config applies.
            early_warning_flags = 31;
            soc_mismatch_warn_threshold = 30;
            // Off threshold 3800 sits above on threshold 3750, a 50-unit gap. These values are
            // written to the file but not to the header.
            c2_off_threshold_volt = 3800;
            c2_on_threshold_volt = 3750;

            // The inline comments give degrees C, and each charge threshold sits above the
            // matching discharge threshold.
            warn_low_temp_threshold_charge = 2; // 2 deg C
            warn_low_temp_threshold_discharge = -5; // -5 deg C
            alarm_low_temp_threshold_charge = 0; // 0 deg C
            alarm_low_temp_threshold_discharge = -11; // -11 deg C
            shutdown_low_temp_threshold_charge = -5; // -5 deg C
            shutdown_low_temp_threshold_discharge = -15; // -15 deg C

            warn_current_threshold = 100;
            alarm_current_threshold = 150;
            shutdown_current_threshold = 175;

            warn_current_duration = 20;
            alarm_current_duration = 15;
            shutdown_current_duration = 15; 

            configuration_version_duration = 1;

            // Both types start as NO_TEMP_CONTROL, so validate_read_xml stays silent about missing
            // temperature-control tags until a caller changes the selected type.
            customer_identifier_type = _CUSTOMER_IDENTIFIER_TYPE.NO_TEMP_CONTROL;
            selected_customer_identifier_type = _CUSTOMER_IDENTIFIER_TYPE.NO_TEMP_CONTROL;
            target_temp = 0;
            pid_gain = 0;
            pid_period = 0;
            // variables for Elcap
            pack_id = 1;

            // Must run in the constructor: validate_read_xml walks the parameters list and
            // get_xml_length_hash uses key, and both would fail on null otherwise.
            init_parameters();
        } // constructor

        /// <summary>
        /// Needs config_tree from an earlier load. It updates every matching tag in the tree, then
        /// saves, reloads, recomputes the customer length and hash into the user section and saves
        /// again. Any failure comes out as a plain Exception with a prefixed message.
        /// </summary>
        public void save_config(string config_file_name, string user, string clear_password, string description)
        {
            // save the faile name for future use
            config_file = config_file_name;
            // Example: "bms_config.xml" becomes "bms_config.h". generate_header_file uses this
            // path, so it works only after a save.
            config_header_file = Path.ChangeExtension(config_file, ".h");
            // The whole save is inside this try, so a missing tree, a missing key child or an I/O
            // error surfaces as the same wrapped exception.
            try
            {
                // update password and encrypted data
                update_password_data(clear_password);

                //
                // run thru all the sections and update parameters that are not set by the controls
                //
                var outer = from el in config_tree.Elements() select el;
                var inner = from child_el in outer.Elements() select child_el;
                //
                // update the following tags
                //
                foreach (XElement el in outer)
                {
                    // Re-queried for each section, so inner always lists the children of the
                    // current section only.
                    inner = from child_el in el.Elements() select child_el;
                    foreach (var child_el in inner)
                    {
                        switch (child_el.Name.ToString())
                        {
                            case "configuration_version":
                                child_el.SetValue(configuration_version.ToString());
                                break;
                            case "creation_date":
                                // The current time in the current culture's format.
                                // load_customer_config keeps this text as a string and never
                                // parses it.
                                child_el.SetValue(DateTime.Now.ToString());
                                break;
                            case "creator":
                                child_el.SetValue(user);
                                break;
                            case "password":
                                // After update_password_data this is the hex signature, or cleared
                                // when no clear password was given.
                                child_el.SetValue(password);
                                break;
                            case "RSAKeyValue":
                                // The tree element must already have Modulus and Exponent
                                // children. If either is missing, Element returns null and the
                                // save fails with the wrapped exception.
                                child_el.Element("Modulus").SetValue(RSAKeyValue.Element("Modulus").Value);
                                child_el.Element("Exponent").SetValue(RSAKeyValue.Element("Exponent").Value);
                                break;
                            case "customer_description":
                                // A null description is stored as an empty string. The value comes
                                // from the description argument, not the customer_description
                                // field.
                                if (description == null)
                                {
                                    description = String.Empty;
                                }
                                child_el.SetValue(description);
                                break;
                            case "xml_length":
                                // Writes the value read by load_user_config for now. The second
                                // pass below replaces it with the newly calculated length.
                                child_el.SetValue(xml_length.ToString());
                                break;
                            case "printer_exists":
                                child_el.SetValue(printer_exists.ToString());
                                break;
                            case "delay_cmd_to_bms":
                                child_el.SetValue(delay_cmd_to_bms.ToString());
                                break;
                            case "flashed_orders_directory":
                                child_el.SetValue(flashed_orders_directory);
                                break;
                            case "printer_name":
                                child_el.SetValue(printer_name);
                                break;
                            case "production":
                                child_el.SetValue(production.ToString());
                                break;
                            case "printer_check_queue_time":
                                child_el.SetValue(printer_check_queue_time.ToString());
                                break;
                            case "only_use_com_port":
                                child_el.SetValue(only_use_com_port);
                                break;
                            case "bms_firmware_init_retries":
                                child_el.SetValue(bms_firmware_init_retries.ToString());
                                break;
                            case "bms_delay_before_connection":
                                child_el.SetValue(bms_delay_before_connection.ToString());
                                break;
                            case "no_of_batteries":
                                child_el.SetValue(no_of_batteries.ToString());
                                break;
                            case "no_of_series_batteries":
                                child_el.SetValue(no_of_series_batteries.ToString());
                                break;
                            case "bms_type":
                                // Enums are stored by name and read back with Enum.Parse. A
                                // numeric value with no defined name would make GetName return
                                // null, which SetValue rejects.
                                child_el.SetValue(Enum.GetName(typeof(_BMS_TYPE), bms_type));
                                break;
                            case "battery_type":
                                child_el.SetValue(Enum.GetName(typeof(_BATTERY_TYPE), battery_type));
                                break;
                            case "module_interconnect_type":
                                child_el.SetValue(Enum.GetName(typeof(_MODULE_INTERCONNECT_TYPE), this.module_interconnect_type));
                                break;
                            case "vmu_control_type":
                                child_el.SetValue(Enum.GetName(typeof(_VMU_CONTROL_TYPE), vmu_control_type));
                                break;
                            case "can_bus_speed_type":
                                child_el.SetValue(Enum.GetName(typeof(_CAN_BUS_SPEED_TYPE), can_bus_speed_type));
                                break;
                            case "charger_control_type":
                                child_el.SetValue(Enum.GetName(typeof(_CHARGER_CONTROL_TYPE), charger_control_type));
                                break;
                            case "same_contactor_for_charge_discharge":
                                child_el.SetValue(same_contactor_for_charge_discharge.ToString());
                                break;
                            case "discharge_needs_pre_charge":
                                child_el.SetValue(discharge_needs_pre_charge.ToString());
                                break;
                            case "charge_needs_pre_charge":
                                child_el.SetValue(charge_needs_pre_charge.ToString());
                                break;
                            case "bms_cuts_off_charge_discharge":
                                child_el.SetValue(bms_cuts_off_charge_discharge.ToString());
                                break;
                            case "feedback_of_main_charge_contactor":
                                child_el.SetValue(feedback_of_main_charge_contactor.ToString());
                                break;
                            case "feedback_of_auxillary_charge_contactor":
                                child_el.SetValue(feedback_of_auxillary_charge_contactor.ToString());
                                break;
                            case "feedback_of_main_discharge_contactor":
                                child_el.SetValue(feedback_of_main_discharge_contactor.ToString());
                                break;
                            case "feedback_of_auxillary_discharge_contactor":
                                child_el.SetValue(feedback_of_auxillary_discharge_contactor.ToString());
                                break;
                            case "soc_analog_output_used":
                                child_el.SetValue(soc_analog_output_used.ToString());
                                break;
                            case "disable_regen_current_used":
                                child_el.SetValue(disable_regen_current_used.ToString());
                                break;
                            case "early_warning_used":
                                child_el.SetValue(early_warning_used.ToString());
                                break;
                            case "bms_fault_used":
                                child_el.SetValue(bms_fault_used.ToString());
                                break;
                            case "vehicle_fault_used":
                                child_el.SetValue(vehicle_fault_used.ToString());
                                break;
                            case "insulation_check_used":
                                child_el.SetValue(insulation_check_used.ToString());
                                break;
                            case "iso_fault_open_contactor":
                                child_el.SetValue(iso_fault_open_contactor.ToString());
                                break;
                            case "number_of_bmses":
                                child_el.SetValue(number_of_bmses.ToString());
                                break;
                            case "number_of_brusa_chargers_in_parallel":
                                child_el.SetValue(number_of_brusa_chargers_in_parallel.ToString());
                                break;
                            case "charge_indicator":
                                child_el.SetValue(Enum.GetName(typeof(_CHARGE_INDICATOR_TYPE), charge_indicator));
                                break;
                            case "on_off_charger_control":
                                child_el.SetValue(on_off_charger_control.ToString());
                                break;
                            case "bms_number":
                                child_el.SetValue(bms_number.ToString());
                                break;
                            case "customer_code":
                                child_el.SetValue(customer_code);
                                break;
                            case "customer_revision":
                                child_el.SetValue(customer_revision.ToString());
                                break;
                            case "system_soc_use":
                                child_el.SetValue(Enum.GetName(typeof(_SYSTEM_SOC_USE_TYPE), system_soc_use));
                                break;
                            case "can_bus_pc_monitor_enabled":
                                child_el.SetValue(can_bus_pc_monitor_enabled.ToString());
                                break;
                            case "sanity_error_check_enabled":
                                child_el.SetValue(sanity_error_check_enabled.ToString());
                                break;
                            case "power_up_insulation_check_enabled":
                                child_el.SetValue(power_up_insulation_check_enabled.ToString());
                                break;
                            case "auto_insulation_check_enabled":
                                child_el.SetValue(auto_insulation_check_enabled.ToString());
                                break;
                            case "standby_can_monitoring_enabled":
                                child_el.SetValue(standby_can_monitoring_enabled.ToString());
                                break;
                            case "vmu_timeout_protection_enabled":
                                child_el.SetValue(vmu_timeout_protection_enabled.ToString());
                                break;
                            case "charge_current_set_point_main":
                                child_el.SetValue(charge_current_set_point_main.ToString());
                                break;
                            case "charge_current_set_point_equalizing":
                                child_el.SetValue(charge_current_set_point_equalizing.ToString());
                                break;
                            case "warn_limit_over_temp_battery":
                                child_el.SetValue(warn_limit_over_temp_battery.ToString());
                                break;
                            case "warn_limit_over_temp_pcba":
                                child_el.SetValue(warn_limit_over_temp_pcba.ToString());
                                break;
                            case "warn_limit_critically_discharged":
                                child_el.SetValue(warn_limit_critically_discharged.ToString());
                                break;
                            case "warn_limit_over_volt":
                                child_el.SetValue(warn_limit_over_volt.ToString());
                                break;
                            case "alarm_limit_over_temp_battery":
                                child_el.SetValue(alarm_limit_over_temp_battery.ToString());
                                break;
                            case "alarm_limit_over_temp_pcba":
                                child_el.SetValue(alarm_limit_over_temp_pcba.ToString());
                                break;
                            case "shutdown_limit_over_temp_battery":
                                child_el.SetValue(shutdown_limit_over_temp_battery.ToString());
                                break;
                            case "shutdown_limit_over_temp_pcba":
                                child_el.SetValue(shutdown_limit_over_temp_pcba.ToString());
                                break;
                            case "alarm_limit_critically_discharged":
                                child_el.SetValue(alarm_limit_critically_discharged.ToString());
                                break;
                            case "alarm_limit_over_volt":
                                child_el.SetValue(alarm_limit_over_volt.ToString());
                                break;
                            case "shutdown_limit_over_volt":
                                child_el.SetValue(shutdown_limit_over_volt.ToString());
                                break;
                            case "shutdown_limit_under_volt":
                                child_el.SetValue(shutdown_limit_under_volt.ToString());
                                break;
                            case "end_main_charge_vcell_limit":
                                child_el.SetValue(end_main_charge_vcell_limit.ToString());
                                break;
                            case "equalizing_charge_vcell_limit1":
                                child_el.SetValue(equalizing_charge_vcell_limit1.ToString());
                                break;
                            case "equalizing_charge_vcell_limit2":
                                child_el.SetValue(equalizing_charge_vcell_limit2.ToString());
                                break;
                            case "equalizing_charge_current_limit1":
                                child_el.SetValue(equalizing_charge_current_limit1.ToString());
                                break;
                            case "equalizing_charge_current_limit2":
                                child_el.SetValue(equalizing_charge_current_limit2.ToString());
                                break;
                            case "vstack_can_scale_factor":
                                child_el.SetValue(vstack_can_scale_factor.ToString());
                                break;
                            case "auto_insulation_check_interval":
                                // Both this interval and the flags below are saved only because
                                // load_customer_config made sure their tags exist.
                                child_el.SetValue(auto_insulation_check_interval.ToString());;
                                break;
                            case "early_warning_flags":
                                child_el.SetValue(early_warning_flags.ToString()); ;
                                break;
                            case "warn_limit_low_soc":
                                child_el.SetValue(warn_limit_low_soc.ToString());
                                break;
                            case "soc_mismatch_warn_threshold":
                                child_el.SetValue(soc_mismatch_warn_threshold.ToString());
                                break;
                            case "c2_off_threshold_volt":
                                child_el.SetValue(c2_off_threshold_volt.ToString());
                                break;
                            case "c2_on_threshold_volt":
                                child_el.SetValue(c2_on_threshold_volt.ToString());
                                break;
                            case "warn_low_temp_threshold_charge":
                                child_el.SetValue(warn_low_temp_threshold_charge.ToString());
                                break;
                            case "warn_low_temp_threshold_discharge":
                                child_el.SetValue(warn_low_temp_threshold_discharge.ToString());
                                break;
                            case "alarm_low_temp_threshold_charge":
                                child_el.SetValue(alarm_low_temp_threshold_charge.ToString());
                                break;
                            case "alarm_low_temp_threshold_discharge":
                                child_el.SetValue(alarm_low_temp_threshold_discharge.ToString());
                                break;
                            case "shutdown_low_temp_threshold_charge":
                                child_el.SetValue(shutdown_low_temp_threshold_charge.ToString());
                                break;
                            case "shutdown_low_temp_threshold_discharge":
                                child_el.SetValue(shutdown_low_temp_threshold_discharge.ToString());
                                break;
                            case "warn_current_threshold":
                                child_el.SetValue(warn_current_threshold.ToString());
                                break;
                            case "alarm_current_threshold":
                                child_el.SetValue(alarm_current_threshold.ToString());
                                break;
                            case "shutdown_current_threshold":
                                child_el.SetValue(shutdown_current_threshold.ToString());
                                break;
                            case "warn_current_duration":
                                child_el.SetValue(warn_current_duration.ToString());
                                break;
                            case "alarm_current_duration":
                                child_el.SetValue(alarm_current_duration.ToString());
                                break;
                            case "shutdown_current_duration":
                                child_el.SetValue(shutdown_current_duration.ToString());
                                break;
                            // Saved by name, so the file holds NO_TEMP_CONTROL or TEMP_CONTROL.
                            case "customer_identifier_type":
                                child_el.SetValue(Enum.GetName(typeof(_CUSTOMER_IDENTIFIER_TYPE), customer_identifier_type));
                                break;
                            case "target_temp":
                                child_el.SetValue(target_temp.ToString());
                                break;
                            case "pid_gain":
                                child_el.SetValue(pid_gain.ToString());
                                break;
                            case "pid_period":
                                child_el.SetValue(pid_period.ToString());
                                break;
                            case "pack_id":
                                child_el.SetValue(pack_id.ToString());
                                break;
                            // Tags with no matching field, including xml_hash, are left as they
                            // are in this pass.
                            default:
                                break;
                        } // switch (child_el.Name.ToString())
                    } // foreach (var child_el in inner)
                } // foreach (XElement el in outer)

                // save the file
                config_tree.Save(config_file);
                // reload the file
                config_tree = XElement.Load(config_file);
                // get the hash code
                get_xml_length_hash();
                //
                // update the calculated length and check sum
                //
                var user_elements = from el in config_tree.Elements() where el.Name.ToString() == "user" select el;
                // Only existing xml_length and xml_hash tags are updated. A file without them
                // saves with no integrity data, and a later checked load will then fail.
                var user_xml_length_hash_elements = from child_el in user_elements.Elements() where (child_el.Name.ToString() == "xml_length" || child_el.Name.ToString() == "xml_hash") select child_el;
                foreach (XElement el in user_xml_length_hash_elements)
                {
                    switch (el.Name.ToString())
                    {
                        case "xml_length":
                            el.SetValue(calculated_xml_length.ToString());
                            break;
                        case "xml_hash":
                            el.SetValue(calculated_xml_hash);
                            break;
                    }
                }                

                // save the file
                config_tree.Save(config_file);

            }
            catch (Exception e)
            {
                // Rethrows as a plain Exception carrying only the message, so callers see one
                // exception type for every save failure.
                throw new Exception("problem saving configuration " + e.Message);
            }

        } // save_config
        /// <summary>
        /// Sets password and RSAKeyValue for save_config. A null clear password blanks both, and
        /// any other value is signed with a newly generated key.
        /// </summary>
        void update_password_data(string clear_password)
        {
            // clear out data if password operation is disabled
            if (clear_password == null)
            {
                // The customer_description field is cleared here, but save_config writes its
                // description argument to the file.
                password = "";
                customer_description = "";
                // An element with empty Modulus and Exponent, so save_config's key copy still
                // finds both children.
                RSAKeyValue = XElement.Parse("<RSAKeyValue><Modulus></Modulus><Exponent></Exponent></RSAKeyValue>");
            }
            else
            {
                // Creates a new key pair on every call, so each save stores a different signature
                // and public key. The signature verifies only with the public key saved next to
                // it.
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(RSA_KEY_SIZE);
                // UTF-16 bytes, and password_ok must encode the entered text the same way or
                // verification fails.
                byte[] user_password_bytes = System.Text.Encoding.Unicode.GetBytes(clear_password);
                // PKCS#1 v1.5 signature of the SHA-1 hash. With a 1024-bit key this is 128 bytes,
                // which become 128 hex tokens in the stored text.
                byte[] hash_data = rsa.SignData(user_password_bytes, new SHA1CryptoServiceProvider());
                // encrypt the passed in password and save it in the object
                password = get_string_from_byte_array(hash_data);
                // get the rsa key to decrypt the password
                RSAKeyValue = XElement.Parse(rsa.ToXmlString(false));
            }
        }
        /// <summary>
        /// Returns true only if the given text, encoded as UTF-16 and hashed with SHA-1, matches
        /// the stored signature under the stored public key. It needs password and RSAKeyValue from
        /// a load or a save.
        /// </summary>
        public bool password_ok(string user_supplied_password)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(RSA_KEY_SIZE);
            
            // Replaces the key generated by the constructor above with the stored public key.
            // RSAKeyValue.ToString gives the XML text that FromXmlString expects.
            rsa.FromXmlString(RSAKeyValue.ToString());

            // Reverses get_string_from_byte_array. For example, "A FF" splits into "A" and "FF"
            // and parses to 0x0A and 0xFF, since unpadded tokens parse the same as padded ones.
            string[] s = password.Split(' ');
            byte[] hash_array = new byte[s.Length];
            for (int i = 0; i < s.Length; ++i)
            {
                hash_array[i] = Byte.Parse(s[i], System.Globalization.NumberStyles.HexNumber);
            }
            // check the password
            if (rsa.VerifyData(System.Text.Encoding.Unicode.GetBytes(user_supplied_password), new SHA1CryptoServiceProvider(), hash_array))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion
        #region support methods

        /// <summary>
        /// Builds the HMAC key and the list of names that validate_read_xml requires. It is called
        /// once, from the constructor.
        /// </summary>
        void init_parameters()
        {
            // initialize the hash key from its repeating pattern (placeholder values)
            key = new byte[KEY_LENGTH];
            // The index advances inside the body, eight bytes per pass, so KEY_LENGTH = 64 takes
            // eight passes and ends exactly at the array end.
            for (int i = 0; i < KEY_LENGTH; )
            {
                key[i++] = 0x00;
                key[i++] = 0x00;
                key[i++] = 0x00;
                key[i++] = 0x00;
                key[i++] = 0x00;
                key[i++] = 0x00;
                key[i++] = 0x00;
                key[i++] = 0x00;
            }

            // initialize the static parameter list where the order matters
            parameters = new List<string>(INITIAL_PARAMETER_CAPACITY);
            // validate_read_xml walks this list in order and stops at the first missing required
            // name, so the order decides which name its error message reports. The customer-id and
            // temperature-control entries at the end only warn.
            parameters.Add("no_of_batteries");
            parameters.Add("no_of_series_batteries");
            parameters.Add("bms_type");
            parameters.Add("battery_type");
            parameters.Add("module_interconnect_type");
            parameters.Add("vmu_control_type");
            parameters.Add("can_bus_speed_type");
            parameters.Add("charger_control_type");
            parameters.Add("same_contactor_for_charge_discharge");
            parameters.Add("discharge_needs_pre_charge");
            parameters.Add("charge_needs_pre_charge");
            parameters.Add("bms_cuts_off_charge_discharge");
            parameters.Add("feedback_of_main_charge_contactor");
            parameters.Add("feedback_of_auxillary_charge_contactor");
            parameters.Add("feedback_of_main_discharge_contactor");
            parameters.Add("feedback_of_auxillary_discharge_contactor");
            parameters.Add("soc_analog_output_used");
            parameters.Add("disable_regen_current_used");
            parameters.Add("early_warning_used");
            parameters.Add("bms_fault_used");
            parameters.Add("vehicle_fault_used");
            parameters.Add("insulation_check_used");
            parameters.Add("iso_fault_open_contactor");
            parameters.Add("number_of_bmses");
            parameters.Add("number_of_brusa_chargers_in_parallel");
            parameters.Add("charge_indicator");
            parameters.Add("on_off_charger_control");
            parameters.Add("bms_number");
            parameters.Add("customer_code");
            parameters.Add("customer_revision");

            // The four *_check_enabled and standby flags, auto_insulation_check_interval,
            // early_warning_flags and the other set points are not in this list, so files may omit
            // them without failing validation.
            parameters.Add("system_soc_use");
            parameters.Add("can_bus_pc_monitor_enabled");
            parameters.Add("vmu_timeout_protection_enabled");

            //
            // set point parameters
            //
            parameters.Add("charge_current_set_point_main");
            // The set point names below are required even when read_write_set_points is false,
            // because load_customer_config records the tag outside that condition.
            parameters.Add("charge_current_set_point_equalizing");
            parameters.Add("warn_limit_over_temp_battery");
            parameters.Add("warn_limit_over_temp_pcba");
            parameters.Add("warn_limit_critically_discharged");
            parameters.Add("warn_limit_over_volt");
            parameters.Add("alarm_limit_over_temp_battery");
            parameters.Add("alarm_limit_over_temp_pcba");
            parameters.Add("shutdown_limit_over_temp_battery");
            parameters.Add("shutdown_limit_over_temp_pcba");
            parameters.Add("alarm_limit_critically_discharged");
            parameters.Add("alarm_limit_over_volt");
            parameters.Add("shutdown_limit_over_volt");
            parameters.Add("shutdown_limit_under_volt");
            parameters.Add("end_main_charge_vcell_limit");
            parameters.Add("equalizing_charge_vcell_limit1");
            parameters.Add("equalizing_charge_vcell_limit2");
            parameters.Add("equalizing_charge_current_limit1");
            parameters.Add("equalizing_charge_current_limit2");
            parameters.Add("vstack_can_scale_factor");

            // The metadata tags are required too, so a file lacking a password or RSAKeyValue
            // fails a checked load.
            parameters.Add("configuration_version");
            parameters.Add("creation_date");
            parameters.Add("creator");
            parameters.Add("password");
            parameters.Add("customer_description");
            parameters.Add("RSAKeyValue");

            // set customer specific id type
            parameters.Add("customer_identifier_type");
            // The last four names, together with customer_identifier_type, get special treatment
            // in validate_read_xml: a missing tag at most shows a message box and never throws.
            parameters.Add("target_temp");
            parameters.Add("pid_gain");
            parameters.Add("pid_period");
            parameters.Add("pack_id");
        } // init_parameters

        /// <summary>
        /// Called only when check_integrity is set, after all tags are parsed. It throws on a
        /// length mismatch, then on a hash mismatch, then on the first required name missing from
        /// validation_dictionary.
        /// </summary>
        void validate_read_xml()
        {
            //
            // check the length and cyclic redundancy checks 
            //
            if (calculated_xml_length != xml_length)
            {
                // Compared first, so any edit that changes the byte count is reported as a length
                // mismatch, not a hash mismatch.
                throw new Exception("\r\nXML Length mis-match");
            }
            // Compares hex text, so both sides must come from get_string_from_byte_array and the
            // same key.
            if (calculated_xml_hash != xml_hash)
            {
                throw new Exception("\r\nXML hash mis-match");
            }

            //
            // check consistency with master parameter list
            //
            foreach (string item in parameters)
            {
                // The indexer throws KeyNotFoundException for a missing name. The catch treats any
                // exception as "tag not present".
                try
                {
                    bool throwaway = validation_dictionary[item];
                }
                catch (Exception)
                {
                    // set customer type
                    if (item == "customer_identifier_type")
                    {
                        // A missing customer_identifier_type shows a message box when the selected
                        // type isn't NO_TEMP_CONTROL. Either way the field keeps its current value
                        // and validation goes on.
                        if (selected_customer_identifier_type != _CUSTOMER_IDENTIFIER_TYPE.NO_TEMP_CONTROL)
                        {
                            MessageBox.Show("Customer ID Parameter " + item + " is not in your bms_config.xml file!" + "\r\n" + "Please put this Customer ID in your bms_config.xml file!"
                                + "\r\n" + "We will populate the Customer ID parameter with a default value for now."
                                , "Please put this Customer ID parameter in your bms_config.xml file!"
                                , MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                    }
                    // check for _CUSTOMER_IDENTIFIER_TYPE with TEMP control type
                    else if (item == "target_temp" || item == "pid_gain" || item == "pid_period" || item == "pack_id")
                    {
                        // A missing temperature-control or pack tag shows a message box only when
                        // TEMP_CONTROL is selected. Otherwise it is skipped silently and the field
                        // keeps its constructor or earlier value.
                        if (selected_customer_identifier_type == _CUSTOMER_IDENTIFIER_TYPE.TEMP_CONTROL)
                        {
                            MessageBox.Show("Parameter " + item + " is not in your bms_config.xml file!" + "\r\n" + "Please put this parameter in your bms_config.xml file!"
                                + "\r\n" + "We will populate the parameter with a default value for now."
                                , "Please put this parameter in your bms_config.xml file!"
                                , MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                    }
                    else
                    {
                        // Every other missing name ends validation right away, and
                        // load_customer_config wraps this message with the file name.
                        throw new Exception("\r\n" + item + " - Not Found");
                    }
                }
            }
        } // validate_read_xml()


        /// <summary>
        /// Hashes only the first root child named "customer". If there is none,
        /// calculated_xml_length and calculated_xml_hash keep their earlier values.
        /// </summary>
        void get_xml_length_hash()
        {
            // calculate the calculated xml hash and length
            var search_all_children = from el in config_tree.Elements() where (el.Name.ToString() == "customer") select el;
            foreach (XElement el in search_all_children)
            {
                // The element's indented XML text, including its own tags, is what gets measured
                // and hashed.
                string s = el.ToString();
                byte[] byte_string = System.Text.Encoding.Unicode.GetBytes(s);
                // Length in bytes, not characters: a serialized element of 1000 characters gives
                // 2000.
                calculated_xml_length = byte_string.Length;
                // A new HMAC object is made on each call from the fixed key, so the same text
                // always gives the same 32-byte result.
                HMACSHA256 hmac = new HMACSHA256(key);
                byte[] hash_data = hmac.ComputeHash(byte_string);
                calculated_xml_hash = get_string_from_byte_array(hash_data);
                // Only the first customer element is measured. load_customer_config likewise
                // parses only the first one.
                break;
            }
        }

        // convert a byte array to a  hexadecimal string separated by spaces
        string get_string_from_byte_array(byte[] byte_array)
        {
            // Up to two hex digits and a space per byte, so three characters per byte is enough.
            StringBuilder sb = new StringBuilder(byte_array.Length * 3);
            for (int i = 0; i < byte_array.Length; i++)
            {
                // "X" adds no leading zero: 0x05 becomes "5" and 0xAB becomes "AB". The space is
                // the separator that password_ok splits on.
                sb.AppendFormat("{0:X} ", byte_array[i]);
            }
            // Trim drops the trailing space after the last byte. An empty array gives an empty
            // string.
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Replaces config_tree with the file and parses the first customer element into fields. It
        /// then adds or updates several set point tags in the tree and, if check_integrity is set,
        /// validates against the length and hash that load_user_config read earlier.
        /// </summary>
        public void load_customer_config(string config_file_name, bool check_integrity)
        {
            try
            {
                config_file = config_file_name;
                // From here on, save_config writes into this tree. A later load_user_config would
                // replace it again.
                config_tree = XElement.Load(config_file_name);

                // clear the validation dictionary
                validation_dictionary.Clear();

                //
                // get the calculated xml hash and length
                //
                if (check_integrity)
                {
                    // The hash is taken before the loop below edits the tree with SetElementValue,
                    // so it covers the file exactly as loaded. Without check_integrity the
                    // calculated values stay as they were.
                    get_xml_length_hash();
                }

                //
                // read all the customer related items from the xml file
                //

                // first find the customer related element
                var search_all_children = from el in config_tree.Elements() where (el.Name.ToString() == "customer") select el;
                // Only the first customer element is used, because the loop ends with break.
                foreach (XElement el in search_all_children)
                {
                    // search all the child elements of the element with name = "customer"
                    var the_children = from child_el in el.Elements() select child_el;
                    // go thru each child item and extract the text value that is expected to up parsed
                    foreach (XElement child_el in the_children)
                    {
                        // Each case records its tag with Dictionary.Add. A tag that appears twice
                        // throws on the second Add and fails the whole load, so each tag may
                        // appear at most once.
                        switch (child_el.Name.ToString())
                        {
                            case "configuration_version":
                                // A non-numeric or empty value throws FormatException, which is
                                // rethrown with the file name.
                                configuration_version = System.Convert.ToInt32(child_el.Value.Trim());
                                validation_dictionary.Add("configuration_version", true);
                                break;
                            case "creation_date":
                                creation_date = child_el.Value.Trim();
                                validation_dictionary.Add("creation_date", true);
                                break;
                            case "creator":
                                creator = child_el.Value.Trim();
                                validation_dictionary.Add("creator", true);
                                break;
                            case "password":
                                password = child_el.Value.Trim();
                                validation_dictionary.Add("password", true);
                                break;
                            case "RSAKeyValue":
                                // Keeps a reference to the tree's own element. password_ok
                                // serializes it later, and save_config only reads from it before
                                // update_password_data replaces it.
                                RSAKeyValue = child_el; // needs to be parsed when actually used
                                validation_dictionary.Add("RSAKeyValue", true);
                                break;
                            case "customer_description":
                                customer_description = child_el.Value.Trim();
                                validation_dictionary.Add("customer_description", true);
                                break;
                            case "no_of_batteries":
                                // Byte parsing accepts 0..255. A value such as 300 throws
                                // OverflowException and fails the load.
                                no_of_batteries = System.Convert.ToByte(child_el.Value.Trim());
                                validation_dictionary.Add("no_of_batteries", true);
                                break;
                            case "no_of_series_batteries":
                                no_of_series_batteries = System.Convert.ToByte(child_el.Value.Trim());
                                validation_dictionary.Add("no_of_series_batteries", true);
                                break;
                            case "bms_type":
                                // Enum.Parse is case-sensitive and matches the names save_config
                                // writes. It also accepts a plain number, even one with no named
                                // member.
                                bms_type = (_BMS_TYPE)Enum.Parse(typeof(_BMS_TYPE), child_el.Value.Trim());
                                validation_dictionary.Add("bms_type", true);
                                break;
                            case "battery_type":
                                battery_type = (_BATTERY_TYPE)Enum.Parse(typeof(_BATTERY_TYPE), child_el.Value.Trim());
                                validation_dictionary.Add("battery_type", true);
                                break;
                            case "module_interconnect_type":
                                module_interconnect_type = (_MODULE_INTERCONNECT_TYPE)Enum.Parse(typeof(_MODULE_INTERCONNECT_TYPE), child_el.Value.Trim());
                                validation_dictionary.Add("module_interconnect_type", true);
                                break;
                            case "vmu_control_type":
                                vmu_control_type = (_VMU_CONTROL_TYPE)Enum.Parse(typeof(_VMU_CONTROL_TYPE), child_el.Value.Trim());
                                validation_dictionary.Add("vmu_control_type", true);
                                break;
                            case "can_bus_speed_type":
                                can_bus_speed_type = (_CAN_BUS_SPEED_TYPE)Enum.Parse(typeof(_CAN_BUS_SPEED_TYPE), child_el.Value.Trim());
                                validation_dictionary.Add("can_bus_speed_type", true);
                                break;
                            case "charger_control_type":
                                charger_control_type = (_CHARGER_CONTROL_TYPE)Enum.Parse(typeof(_CHARGER_CONTROL_TYPE), child_el.Value.Trim());
                                validation_dictionary.Add("charger_control_type", true);
                                break;
                            case "same_contactor_for_charge_discharge":
                                // Boolean.Parse accepts "True" or "False" in any letter case,
                                // which covers the text bool.ToString writes on save.
                                same_contactor_for_charge_discharge = System.Boolean.Parse(child_el.Value.Trim());
                                validation_dictionary.Add("same_contactor_for_charge_discharge", true);
                                break;
                            case "discharge_needs_pre_charge":
                                discharge_needs_pre_charge = System.Boolean.Parse(child_el.Value.Trim());
                                validation_dictionary.Add("discharge_needs_pre_charge", true);
                                break;
                            case "charge_needs_pre_charge":
                                charge_needs_pre_charge = System.Boolean.Parse(child_el.Value.Trim());
                                validation_dictionary.Add("charge_needs_pre_charge", true);
                                break;
                            case "bms_cuts_off_charge_discharge":
                                bms_cuts_off_charge_discharge = System.Boolean.Parse(child_el.Value.Trim());
                                validation_dictionary.Add("bms_cuts_off_charge_discharge", true);
                                break;
                            case "feedback_of_main_charge_contactor":
                                feedback_of_main_charge_contactor = System.Boolean.Parse(child_el.Value.Trim());
                                validation_dictionary.Add("feedback_of_main_charge_contactor", true);
                                break;
                            case "feedback_of_auxillary_charge_contactor":
                                feedback_of_auxillary_charge_contactor = System.Boolean.Parse(child_el.Value.Trim());
                                validation_dictionary.Add("feedback_of_auxillary_charge_contactor", true);
                                break;
                            case "feedback_of_main_discharge_contactor":
                                feedback_of_main_discharge_contactor = System.Boolean.Parse(child_el.Value.Trim());
                                validation_dictionary.Add("feedback_of_main_discharge_contactor", true);
                                break;
                            case "feedback_of_auxillary_discharge_contactor":
                                feedback_of_auxillary_discharge_contactor = System.Boolean.Parse(child_el.Value.Trim());
                                validation_dictionary.Add("feedback_of_auxillary_discharge_contactor", true);
                                break;
                            case "soc_analog_output_used":
                                soc_analog_output_used = System.Boolean.Parse(child_el.Value.Trim());
                                validation_dictionary.Add("soc_analog_output_used", true);
                                break;
                            case "disable_regen_current_used":
                                disable_regen_current_used = System.Boolean.Parse(child_el.Value.Trim());
                                validation_dictionary.Add("disable_regen_current_used", true);
                                break;
                            case "early_warning_used":
                                early_warning_used = System.Boolean.Parse(child_el.Value.Trim());
                                validation_dictionary.Add("early_warning_used", true);
                                break;
                            case "bms_fault_used":
                                bms_fault_used = System.Boolean.Parse(child_el.Value.Trim());
                                validation_dictionary.Add("bms_fault_used", true);
                                break;
                            case "vehicle_fault_used":
                                vehicle_fault_used = System.Boolean.Parse(child_el.Value.Trim());
                                validation_dictionary.Add("vehicle_fault_used", true);
                                break;
                            case "insulation_check_used":
                                insulation_check_used = System.Boolean.Parse(child_el.Value.Trim());
                                validation_dictionary.Add("insulation_check_used", true);
                                break;
                            case "iso_fault_open_contactor":
                                iso_fault_open_contactor = System.Boolean.Parse(child_el.Value.Trim());
                                validation_dictionary.Add("iso_fault_open_contactor", true);
                                break;
                            case "number_of_bmses":
                                number_of_bmses = System.Convert.ToByte(child_el.Value.Trim());
                                validation_dictionary.Add("number_of_bmses", true);
                                break;
                            case "number_of_brusa_chargers_in_parallel":
                                number_of_brusa_chargers_in_parallel = System.Convert.ToByte(child_el.Value.Trim());
                                validation_dictionary.Add("number_of_brusa_chargers_in_parallel", true);
                                break;
                            case "charge_indicator":
                                charge_indicator = (_CHARGE_INDICATOR_TYPE)Enum.Parse(typeof(_CHARGE_INDICATOR_TYPE), child_el.Value.Trim());
                                validation_dictionary.Add("charge_indicator", true);
                                break;
                            case "on_off_charger_control":
                                on_off_charger_control = System.Boolean.Parse(child_el.Value.Trim());
                                validation_dictionary.Add("on_off_charger_control", true);
                                break;
                            case "bms_number":
                                bms_number = System.Convert.ToByte(child_el.Value.Trim());
                                validation_dictionary.Add("bms_number", true);
                                break;
                            case "customer_code":
                                {
                                    // tweek the customer code to be exactly three characters
                                    String temp_customer_code = child_el.Value.Trim();
                                    // Forces exactly three characters: "AB" becomes "AB " and
                                    // "ABCD" becomes "ABC". A three-character code goes through
                                    // Substring unchanged.
                                    if ((temp_customer_code.Length >= 0) && (temp_customer_code.Length < 3))
                                        temp_customer_code = temp_customer_code.PadRight(3);
                                    else
                                        temp_customer_code = temp_customer_code.Substring(0, 3);


                                    customer_code = temp_customer_code;
                                    validation_dictionary.Add("customer_code", true);
                                    break;
                                }
                            case "customer_revision":
                                customer_revision = System.Convert.ToByte(child_el.Value.Trim());
                                validation_dictionary.Add("customer_revision", true);
                                break;
                            case "system_soc_use":
                                system_soc_use = (_SYSTEM_SOC_USE_TYPE)Enum.Parse(typeof(_SYSTEM_SOC_USE_TYPE), child_el.Value.Trim());
                                validation_dictionary.Add("system_soc_use", true);
                                break;
                            case "can_bus_pc_monitor_enabled":
                                {
                                    // The file value is not parsed, so the flag is false after
                                    // every load. The tag still counts as present.
                                    can_bus_pc_monitor_enabled = false;
                                    validation_dictionary.Add("can_bus_pc_monitor_enabled", true);
                                    break;
                                }
                            case "sanity_error_check_enabled":
                                // This flag and the next three are not recorded in
                                // validation_dictionary, so a file without them validates and the
                                // constructor values remain.
                                sanity_error_check_enabled = System.Boolean.Parse(child_el.Value.Trim());
                                break;
                            case "power_up_insulation_check_enabled":
                                power_up_insulation_check_enabled = System.Boolean.Parse(child_el.Value.Trim());
                                break;
                            case "auto_insulation_check_enabled":
                                auto_insulation_check_enabled = System.Boolean.Parse(child_el.Value.Trim());
                                break;
                            case "standby_can_monitoring_enabled":
                                standby_can_monitoring_enabled = System.Boolean.Parse(child_el.Value.Trim());
                                break;
                            case "vmu_timeout_protection_enabled":
                                vmu_timeout_protection_enabled = System.Boolean.Parse(child_el.Value.Trim());
                                validation_dictionary.Add("vmu_timeout_protection_enabled", true);
                                break;
                            case "charge_current_set_point_main":
                                charge_current_set_point_main = System.Convert.ToByte(child_el.Value.Trim());
                                validation_dictionary.Add("charge_current_set_point_main", true);
                                break;
                            case "charge_current_set_point_equalizing":
                                charge_current_set_point_equalizing = System.Convert.ToByte(child_el.Value.Trim());
                                validation_dictionary.Add("charge_current_set_point_equalizing", true);
                                break;
                            case "warn_limit_over_temp_battery":
                                // With read_write_set_points false the file value is ignored and
                                // the field keeps its earlier value, but the tag is still recorded
                                // as present.
                                if (read_write_set_points)
                                    warn_limit_over_temp_battery = System.Convert.ToByte(child_el.Value.Trim());
                                validation_dictionary.Add("warn_limit_over_temp_battery", true);
                                break;
                            case "warn_limit_over_temp_pcba":
                                if (read_write_set_points)
                                    warn_limit_over_temp_pcba = System.Convert.ToByte(child_el.Value.Trim());
                                validation_dictionary.Add("warn_limit_over_temp_pcba", true);
                                break;
                            case "warn_limit_critically_discharged":
                                if (read_write_set_points)
                                    warn_limit_critically_discharged = System.Convert.ToUInt16(child_el.Value.Trim());
                                validation_dictionary.Add("warn_limit_critically_discharged", true);
                                break;
                            case "warn_limit_over_volt":
                                if (read_write_set_points)
                                    warn_limit_over_volt = System.Convert.ToUInt16(child_el.Value.Trim());
                                validation_dictionary.Add("warn_limit_over_volt", true);
                                break;
                            case "alarm_limit_over_temp_battery":
                                if (read_write_set_points)
                                    alarm_limit_over_temp_battery = System.Convert.ToByte(child_el.Value.Trim());
                                validation_dictionary.Add("alarm_limit_over_temp_battery", true);
                                break;
                            case "alarm_limit_over_temp_pcba":
                                if (read_write_set_points)
                                    alarm_limit_over_temp_pcba = System.Convert.ToByte(child_el.Value.Trim());
                                validation_dictionary.Add("alarm_limit_over_temp_pcba", true);
                                break;
                            case "shutdown_limit_over_temp_battery":
                                if (read_write_set_points)
                                    shutdown_limit_over_temp_battery = System.Convert.ToByte(child_el.Value.Trim());
                                validation_dictionary.Add("shutdown_limit_over_temp_battery", true);
                                break;
                            case "shutdown_limit_over_temp_pcba":
                                if (read_write_set_points)
                                    shutdown_limit_over_temp_pcba = System.Convert.ToByte(child_el.Value.Trim());
                                validation_dictionary.Add("shutdown_limit_over_temp_pcba", true);
                                break;
                            case "alarm_limit_critically_discharged":
                                if (read_write_set_points)
                                    alarm_limit_critically_discharged = System.Convert.ToUInt16(child_el.Value.Trim());
                                validation_dictionary.Add("alarm_limit_critically_discharged", true);
                                break;
                            case "alarm_limit_over_volt":
                                if (read_write_set_points)
                                    alarm_limit_over_volt = System.Convert.ToUInt16(child_el.Value.Trim());
                                validation_dictionary.Add("alarm_limit_over_volt", true);
                                break;
                            case "shutdown_limit_over_volt":
                                if (read_write_set_points)
                                    shutdown_limit_over_volt = System.Convert.ToUInt16(child_el.Value.Trim());
                                validation_dictionary.Add("shutdown_limit_over_volt", true);
                                break;
                            case "shutdown_limit_under_volt":
                                if (read_write_set_points)
                                    shutdown_limit_under_volt = System.Convert.ToUInt16(child_el.Value.Trim());
                                validation_dictionary.Add("shutdown_limit_under_volt", true);
                                break;
                            case "end_main_charge_vcell_limit":
                                if (read_write_set_points)
                                    end_main_charge_vcell_limit = System.Convert.ToUInt16(child_el.Value.Trim());
                                validation_dictionary.Add("end_main_charge_vcell_limit", true);
                                break;
                            case "equalizing_charge_vcell_limit1":
                                if (read_write_set_points)
                                    equalizing_charge_vcell_limit1 = System.Convert.ToUInt16(child_el.Value.Trim());
                                validation_dictionary.Add("equalizing_charge_vcell_limit1", true);
                                break;
                            case "equalizing_charge_vcell_limit2":
                                if (read_write_set_points)
                                    equalizing_charge_vcell_limit2 = System.Convert.ToUInt16(child_el.Value.Trim());
                                validation_dictionary.Add("equalizing_charge_vcell_limit2", true);
                                break;
                            case "equalizing_charge_current_limit1":
                                if (read_write_set_points)
                                    equalizing_charge_current_limit1 = System.Convert.ToByte(child_el.Value.Trim());
                                validation_dictionary.Add("equalizing_charge_current_limit1", true);
                                break;
                            case "equalizing_charge_current_limit2":
                                if (read_write_set_points)
                                    equalizing_charge_current_limit2 = System.Convert.ToByte(child_el.Value.Trim());
                                validation_dictionary.Add("equalizing_charge_current_limit2", true);
                                break;
                            case "vstack_can_scale_factor":
                                // Read with no read_write_set_points condition, unlike the limits
                                // above it.
                                vstack_can_scale_factor = System.Convert.ToByte(child_el.Value.Trim());
                                validation_dictionary.Add("vstack_can_scale_factor", true);
                                break;
                            case "auto_insulation_check_interval":
                                auto_insulation_check_interval = System.Convert.ToByte(child_el.Value.Trim());
                                validation_dictionary.Add("auto_insulation_check_interval", true);
                                break;
                            case "early_warning_flags":
                                early_warning_flags = System.Convert.ToByte(child_el.Value.Trim());           
                                // Keeps only the low six bits: 255 becomes 63 and 31 stays 31.
                                early_warning_flags &= 0x3F;
                                validation_dictionary.Add("early_warning_flags", true);
                                break;
                            case "warn_limit_low_soc":
                                warn_limit_low_soc = System.Convert.ToByte(child_el.Value.Trim());
                                validation_dictionary.Add("warn_limit_low_soc", true);
                                break;
                            case "soc_mismatch_warn_threshold":
                                soc_mismatch_warn_threshold = System.Convert.ToByte(child_el.Value.Trim());
                                validation_dictionary.Add("soc_mismatch_warn_threshold", true);
                                break;
                            case "c2_off_threshold_volt":
                                c2_off_threshold_volt = System.Convert.ToUInt16(child_el.Value.Trim());
                                validation_dictionary.Add("c2_off_threshold_volt", true);
                                break;
                            case "c2_on_threshold_volt":
                                c2_on_threshold_volt = System.Convert.ToUInt16(child_el.Value.Trim());
                                validation_dictionary.Add("c2_on_threshold_volt", true);
                                break;
                            case "warn_low_temp_threshold_charge":
                                // Signed byte parsing accepts negative text such as "-5".
                                warn_low_temp_threshold_charge = System.Convert.ToSByte(child_el.Value.Trim());
                                validation_dictionary.Add("warn_low_temp_threshold_charge", true);
                                break;
                            case "warn_low_temp_threshold_discharge":
                                warn_low_temp_threshold_discharge = System.Convert.ToSByte(child_el.Value.Trim());
                                validation_dictionary.Add("warn_low_temp_threshold_discharge", true);
                                break;
                            case "alarm_low_temp_threshold_charge":
                                alarm_low_temp_threshold_charge = System.Convert.ToSByte(child_el.Value.Trim());
                                validation_dictionary.Add("alarm_low_temp_threshold_charge", true);
                                break;
                            case "alarm_low_temp_threshold_discharge":
                                alarm_low_temp_threshold_discharge = System.Convert.ToSByte(child_el.Value.Trim());
                                validation_dictionary.Add("alarm_low_temp_threshold_discharge", true);
                                break;
                            case "shutdown_low_temp_threshold_charge":
                                shutdown_low_temp_threshold_charge = System.Convert.ToSByte(child_el.Value.Trim());
                                validation_dictionary.Add("shutdown_low_temp_threshold_charge", true);
                                break;
                            case "shutdown_low_temp_threshold_discharge":
                                shutdown_low_temp_threshold_discharge = System.Convert.ToSByte(child_el.Value.Trim());
                                validation_dictionary.Add("shutdown_low_temp_threshold_discharge", true);
                                break;
                            case "warn_current_threshold":
                                warn_current_threshold = System.Convert.ToUInt16(child_el.Value.Trim());
                                validation_dictionary.Add("warn_current_threshold", true);
                                break;
                            case "alarm_current_threshold":
                                alarm_current_threshold = System.Convert.ToUInt16(child_el.Value.Trim());
                                validation_dictionary.Add("alarm_current_threshold", true);
                                break;
                            case "shutdown_current_threshold":
                                shutdown_current_threshold = System.Convert.ToUInt16(child_el.Value.Trim());
                                validation_dictionary.Add("shutdown_current_threshold", true);
                                break;
                            case "warn_current_duration":
                                warn_current_duration = System.Convert.ToByte(child_el.Value.Trim());
                                validation_dictionary.Add("warn_current_duration", true);
                                break;
                            case "alarm_current_duration":
                                alarm_current_duration = System.Convert.ToByte(child_el.Value.Trim());
                                validation_dictionary.Add("alarm_current_duration", true);
                                break;
                            case "shutdown_current_duration":
                                shutdown_current_duration = System.Convert.ToByte(child_el.Value.Trim());
                                validation_dictionary.Add("shutdown_current_duration", true);
                                break;
                            // load customer type
                            case "customer_identifier_type":
                                // Loaded on its own. Whether missing temperature-control tags are
                                // reported depends on selected_customer_identifier_type, not on
                                // this value.
                                customer_identifier_type = (_CUSTOMER_IDENTIFIER_TYPE)Enum.Parse(typeof(_CUSTOMER_IDENTIFIER_TYPE), child_el.Value.Trim());
                                validation_dictionary.Add("customer_identifier_type", true);
                                break;
                            case "target_temp":
                                target_temp = System.Convert.ToInt16(child_el.Value.Trim());
                                validation_dictionary.Add("target_temp", true);
                                break;
                            case "pid_gain":
                                pid_gain = System.Convert.ToInt16(child_el.Value.Trim());
                                validation_dictionary.Add("pid_gain", true);
                                break;
                            case "pid_period":
                                pid_period = System.Convert.ToInt16(child_el.Value.Trim());
                                validation_dictionary.Add("pid_period", true);
                                break;
                            // load PAC ID
                            case "pack_id":
                                // Parsed as 0..65535. A missing tag keeps the constructor value of
                                // 1.
                                pack_id = System.Convert.ToUInt16(child_el.Value.Trim());
                                validation_dictionary.Add("pack_id", true);
                                break;
                            // Unknown tags are ignored and not recorded.
                            default:
                                break;
                        } // switch (child_el.Name.ToString())
                    }// foreach (XElement child_el in the_children)

                    //
                    // make sure these parameters are now set and not dependent on user file
                    //
                    el.SetElementValue("sanity_error_check_enabled", sanity_error_check_enabled.ToString());
                    // These SetElementValue calls add a tag when it is missing and overwrite it
                    // when present, with the field's current value. Since save_config only updates
                    // tags that already exist, this ensures the flags and set points below are
                    // saved even if the loaded file lacked them.
                    el.SetElementValue("power_up_insulation_check_enabled", power_up_insulation_check_enabled.ToString());
                    el.SetElementValue("auto_insulation_check_enabled", auto_insulation_check_enabled.ToString());
                    el.SetElementValue("standby_can_monitoring_enabled", standby_can_monitoring_enabled.ToString());
                    el.SetElementValue("auto_insulation_check_interval", auto_insulation_check_interval.ToString());
                    //
                    // set the early warning flags first
                    //
                    el.SetElementValue("early_warning_flags", early_warning_flags.ToString());
                    //
                    // Set defeault values of early warning flags
                    //
                    el.SetElementValue("warn_limit_low_soc", warn_limit_low_soc.ToString());
                    // A missing SOC warning tag is created here with the constructor default, for
                    // example 20 for warn_limit_low_soc.
                    el.SetElementValue("soc_mismatch_warn_threshold", soc_mismatch_warn_threshold.ToString());
                    //
                    // C2 timing set points
                    //
                    el.SetElementValue("c2_off_threshold_volt", c2_off_threshold_volt.ToString());
                    // Written back after the hash was taken, so the hash check on this load is
                    // unaffected. The next save hashes the updated element.
                    el.SetElementValue("c2_on_threshold_volt", c2_on_threshold_volt.ToString());
                    //
                    // Low Tempearture thresholds
                    //
                    el.SetElementValue("warn_low_temp_threshold_charge", warn_low_temp_threshold_charge.ToString());
                    // Each temperature value is written with sbyte.ToString, so negative values
                    // keep their minus sign for the next load.
                    el.SetElementValue("warn_low_temp_threshold_discharge", warn_low_temp_threshold_discharge.ToString());
                    el.SetElementValue("alarm_low_temp_threshold_charge", alarm_low_temp_threshold_charge.ToString());
                    el.SetElementValue("alarm_low_temp_threshold_discharge", alarm_low_temp_threshold_discharge.ToString());
                    el.SetElementValue("shutdown_low_temp_threshold_charge", shutdown_low_temp_threshold_charge.ToString());
                    el.SetElementValue("shutdown_low_temp_threshold_discharge", shutdown_low_temp_threshold_discharge.ToString());
                    //
                    // Overcurrent thresholds
                    //
                    el.SetElementValue("warn_current_threshold", warn_current_threshold.ToString());
                    // The overcurrent thresholds and durations are written back the same way.
                    el.SetElementValue("alarm_current_threshold", alarm_current_threshold.ToString());
                    el.SetElementValue("shutdown_current_threshold", shutdown_current_threshold.ToString());

                    // The durations follow the same add-or-update rule as the thresholds above.
                    el.SetElementValue("warn_current_duration", warn_current_duration.ToString());
                    el.SetElementValue("alarm_current_duration", alarm_current_duration.ToString());
                    el.SetElementValue("shutdown_current_duration", shutdown_current_duration.ToString());


                    // Ends the outer loop after the first customer element.
                    break; // only first "customer" entry is processed
                } // foreach (XElement el in search_all_children)


                //
                // validate what we just read, should only do it once!
                //
                if (check_integrity)
                {
                    // Runs only after every tag is parsed, because it checks validation_dictionary
                    // for all required names.
                    validate_read_xml();
                }
            }
            catch (Exception e)
            {
                // Every load failure, whether I/O, parsing, a duplicate tag or a validation error,
                // is rethrown as a plain Exception prefixed with the file name.
                throw new Exception("Loading " + config_file_name + " " + e.Message);
            }

        } // load_customer_config(string config_file_name, bool check_integrity)

        /// <summary>
        /// Reads the stored xml_length and xml_hash that a checked load_customer_config compares
        /// against, so it must run first. With read_write_user_settings false, the printer and
        /// timing tags are skipped.
        /// </summary>
        public void load_user_config(string config_file_name)
        {
            try
            {
                // Reset before reading so values from an earlier file don't carry over. If the
                // user section lacks these tags, a checked load compares against these reset
                // values.
                xml_length = 0;
                xml_hash = "";
                config_file = config_file_name;
                // Replaces config_tree, so if this runs after load_customer_config, the tags that
                // method added are no longer in the tree that save_config writes.
                config_tree = XElement.Load(config_file_name);

                // first find the user related element
                var search_all_children = from el in config_tree.Elements() where (el.Name.ToString() == "user") select el;
                foreach (XElement el in search_all_children)
                {
                    // search all the child elements of the element with name = "user"
                    var the_children = from child_el in el.Elements() select child_el;
                    // go thru each child item and extract the text value that is expected to up parsed
                    foreach (XElement child_el in the_children)
                    {
                        switch (child_el.Name.ToString())
                        {
                            case "xml_length":
                                // Integer parsing. A bad value aborts the load with the file name
                                // in the message.
                                xml_length = System.Convert.ToInt32(child_el.Value.Trim());
                                break;
                            case "xml_hash":
                                xml_hash = child_el.Value.Trim();
                                break;
                            case "printer_exists":
                                // Each user setting is applied only when read_write_user_settings
                                // is true. The constructor sets it false, so the constructor
                                // defaults stay.
                                if (read_write_user_settings)
                                {
                                    printer_exists = System.Boolean.Parse(child_el.Value.Trim());
                                }                                
                                break;
                            case "delay_cmd_to_bms":
                                if (read_write_user_settings)
                                {
                                    delay_cmd_to_bms = System.Convert.ToUInt32(child_el.Value.Trim());
                                }                                
                                break;
                            case "flashed_orders_directory":
                                if (read_write_user_settings)
                                {
                                    flashed_orders_directory = child_el.Value.Trim();                                    
                                }                                
                                break;
                            case "printer_name":
                                if (read_write_user_settings)
                                {
                                    printer_name = child_el.Value.Trim();                                    
                                }                                
                                break;
                            case "production":
                                if (read_write_user_settings)
                                {
                                    production = System.Boolean.Parse(child_el.Value.Trim());                                    
                                }                                
                                break;
                            case "printer_check_queue_time":
                                if (read_write_user_settings)
                                {
                                    printer_check_queue_time = System.Convert.ToUInt32(child_el.Value.Trim());
                                }                                
                                break;                            
                            // Kept as raw trimmed text; no check is made on its content.
                            case "only_use_com_port":
                                if (read_write_user_settings)
                                {
                                    only_use_com_port = child_el.Value.Trim();
                                }                                
                                break;
                            case "bms_firmware_init_retries":
                                if (read_write_user_settings)
                                {
                                    bms_firmware_init_retries = System.Convert.ToUInt32(child_el.Value.Trim());
                                }                                
                                break;
                            case "bms_delay_before_connection":
                                if (read_write_user_settings)
                                {
                                    bms_delay_before_connection = System.Convert.ToUInt32(child_el.Value.Trim());
                                }                                
                                break;
                        } // switch (child_el.Name.ToString())
                    }// foreach (XElement child_el in the_children)

    
                } // foreach (XElement el in search_all_children)
            }
            catch (Exception e)
            {
                throw new Exception("Loading " + config_file_name + " " + e.Message);
            }


        } // load_user_config(string config_file_name)


        #endregion
        #region configuration view form methods

        /// <summary>
        /// Copies every set point and the temperature-control values from the view into this
        /// object. Nothing reaches the file until save_config runs, and no ranges are checked here.
        /// </summary>
        public void save_config_from_property_view(config_set_point_view_class obj)
        {

            this.warn_limit_over_temp_battery = obj.warn_limit_over_temp_battery;
            this.warn_limit_over_temp_pcba = obj.warn_limit_over_temp_pcba;
            this.warn_limit_critically_discharged = obj.warn_limit_critically_discharged;
            this.warn_limit_over_volt = obj.warn_limit_over_volt;
            this.alarm_limit_over_temp_battery = obj.alarm_limit_over_temp_battery;
            this.alarm_limit_over_temp_pcba = obj.alarm_limit_over_temp_pcba;
            this.shutdown_limit_over_temp_battery = obj.shutdown_limit_over_temp_battery;
            this.shutdown_limit_over_temp_pcba = obj.shutdown_limit_over_temp_pcba;
            this.alarm_limit_critically_discharged = obj.alarm_limit_critically_discharged;
            this.alarm_limit_over_volt = obj.alarm_limit_over_volt;
            this.shutdown_limit_over_volt = obj.shutdown_limit_over_volt;
            this.shutdown_limit_under_volt = obj.shutdown_limit_under_volt;
            this.end_main_charge_vcell_limit = obj.end_main_charge_vcell_limit;
            this.equalizing_charge_vcell_limit1 = obj.equalizing_charge_vcell_limit1;
            this.equalizing_charge_vcell_limit2 = obj.equalizing_charge_vcell_limit2;
            this.equalizing_charge_current_limit1 = obj.equalizing_charge_current_limit1;
            this.equalizing_charge_current_limit2 = obj.equalizing_charge_current_limit2;
            this.vstack_can_scale_factor = obj.vstack_can_scale_factor;
            this.auto_insulation_check_interval = obj.auto_insulation_check_interval;
            this.warn_limit_low_soc = obj.warn_limit_low_soc;
            this.soc_mismatch_warn_threshold = obj.soc_mismatch_warn_threshold;
            this.c2_off_threshold_volt = obj.c2_off_threshold_volt;
            this.c2_on_threshold_volt = obj.c2_on_threshold_volt;
            this.warn_low_temp_threshold_charge = obj.warn_low_temp_threshold_charge; 
            this.warn_low_temp_threshold_discharge = obj.warn_low_temp_threshold_discharge;
            this.alarm_low_temp_threshold_charge = obj.alarm_low_temp_threshold_charge;
            this.alarm_low_temp_threshold_discharge = obj.alarm_low_temp_threshold_discharge;
            this.shutdown_low_temp_threshold_charge = obj.shutdown_low_temp_threshold_charge;
            this.shutdown_low_temp_threshold_discharge = obj.shutdown_low_temp_threshold_discharge;
            this.warn_current_threshold = obj.warn_current_threshold;
            this.alarm_current_threshold = obj.alarm_current_threshold;
            this.shutdown_current_threshold = obj.shutdown_current_threshold;

            this.warn_current_duration = obj.warn_current_duration;
            this.alarm_current_duration = obj.alarm_current_duration;
            this.shutdown_current_duration = obj.shutdown_current_duration;
            // save set customer type
            this.customer_identifier_type = (_CUSTOMER_IDENTIFIER_TYPE)obj.customer_identifier_type;
            // save target temp
            this.target_temp = obj.target_temp;
            // save pid gain
            this.pid_gain = obj.pid_gain;
            // save pid period
            this.pid_period = obj.pid_period;
            // save Elcap Pack ID
            this.pack_id = obj.pack_id;
        }
        /// <summary>
        /// Copies the hardware and feature settings from the view. The view's vmu_type and
        /// brusa_chargers_in_parallel map to vmu_control_type and
        /// number_of_brusa_chargers_in_parallel here.
        /// </summary>
        public void save_config_from_property_view(config_view_class obj)
        {
            this.battery_type = obj.battery_type;
            this.bms_cuts_off_charge_discharge = obj.bms_cuts_off_charge_discharge;
            this.bms_fault_used = obj.bms_fault_used;
            this.bms_type = obj.bms_type;            
            this.can_bus_speed_type = obj.can_bus_speed_type;
            this.charge_needs_pre_charge = obj.charge_needs_pre_charge;
            this.charger_control_type = obj.charger_control_type;
            this.disable_regen_current_used = obj.disable_regen_current_used;
            this.discharge_needs_pre_charge = obj.discharge_needs_pre_charge;
            this.early_warning_used = obj.early_warning_used;
            this.insulation_check_used = obj.insulation_check_used;
            this.iso_fault_open_contactor = obj.iso_fault_open_contactor;            
            this.module_interconnect_type = obj.module_interconnect_type;
            this.no_of_batteries = obj.no_of_batteries;
            this.no_of_series_batteries = obj.no_of_series_batteries;
            this.same_contactor_for_charge_discharge = obj.same_contactor_for_charge_discharge;
            this.feedback_of_main_charge_contactor = obj.feedback_of_main_charge_contactor;
            this.feedback_of_auxillary_charge_contactor = obj.feedback_of_auxillary_charge_contactor;
            this.feedback_of_main_discharge_contactor = obj.feedback_of_main_discharge_contactor;
            this.feedback_of_auxillary_discharge_contactor = obj.feedback_of_auxillary_discharge_contactor;
            this.soc_analog_output_used = obj.soc_analog_output_used;
            this.vehicle_fault_used = obj.vehicle_fault_used;
            this.vmu_control_type = obj.vmu_type;
            this.number_of_bmses = obj.number_of_bmses;
            this.bms_number = obj.bms_number;
            this.number_of_brusa_chargers_in_parallel = obj.brusa_chargers_in_parallel;
            this.charge_indicator = obj.charge_indicator;
            this.on_off_charger_control = obj.on_off_charger_control;
            this.customer_code = obj.customer_code;
            this.customer_revision = obj.customer_revision;
            this.system_soc_use = obj.system_soc_use;
            // The only path that can set the CAN PC monitor flag to true, since loading forces it
            // false.
            this.can_bus_pc_monitor_enabled = obj.can_bus_pc_monitor_enabled;
            this.sanity_error_check_enabled = obj.sanity_error_check_enabled;
            this.power_up_insulation_check_enabled = obj.power_up_insulation_check_enabled;
            this.auto_insulation_check_enabled = obj.auto_insulation_check_enabled;
            this.standby_can_monitoring_enabled = obj.standby_can_monitoring_enabled;
            this.vmu_timeout_protection_enabled = obj.vmu_timeout_protection_enabled;
            this.charge_current_set_point_main = obj.charge_current_set_point_main;
            this.charge_current_set_point_equalizing = obj.charge_current_set_point_equalizing;
   
            // The flags enum is cast straight to a byte, and unlike load_customer_config no 0x3F
            // mask is applied here.
            this.early_warning_flags = (byte) obj.early_warning_flags;
        }


        /// <summary>
        /// Mirror of the set point save method: fills the view from this object's current values.
        /// </summary>
        public void update_property_view(config_set_point_view_class obj)
        {
            obj.warn_limit_over_temp_battery = this.warn_limit_over_temp_battery;
            obj.warn_limit_over_temp_pcba = this.warn_limit_over_temp_pcba;
            obj.warn_limit_critically_discharged = this.warn_limit_critically_discharged;
            obj.warn_limit_over_volt = this.warn_limit_over_volt;
            obj.alarm_limit_over_temp_battery = this.alarm_limit_over_temp_battery;
            obj.alarm_limit_over_temp_pcba = this.alarm_limit_over_temp_pcba;
            obj.shutdown_limit_over_temp_battery = this.shutdown_limit_over_temp_battery;
            obj.shutdown_limit_over_temp_pcba = this.shutdown_limit_over_temp_pcba;
            obj.alarm_limit_critically_discharged = this.alarm_limit_critically_discharged;
            obj.alarm_limit_over_volt = this.alarm_limit_over_volt;
            obj.shutdown_limit_over_volt = this.shutdown_limit_over_volt;
            obj.shutdown_limit_under_volt = this.shutdown_limit_under_volt;
            obj.end_main_charge_vcell_limit = this.end_main_charge_vcell_limit;
            obj.equalizing_charge_vcell_limit1 = this.equalizing_charge_vcell_limit1;
            obj.equalizing_charge_vcell_limit2 = this.equalizing_charge_vcell_limit2;
            obj.equalizing_charge_current_limit1 = this.equalizing_charge_current_limit1;
            obj.equalizing_charge_current_limit2 = this.equalizing_charge_current_limit2;
            obj.vstack_can_scale_factor = this.vstack_can_scale_factor;
            obj.auto_insulation_check_interval = this.auto_insulation_check_interval;
            obj.warn_limit_low_soc = this.warn_limit_low_soc;
            obj.soc_mismatch_warn_threshold = this.soc_mismatch_warn_threshold;
            obj.c2_off_threshold_volt = this.c2_off_threshold_volt;
            obj.c2_on_threshold_volt = this.c2_on_threshold_volt;
            obj.warn_low_temp_threshold_charge = this.warn_low_temp_threshold_charge;
            obj.warn_low_temp_threshold_discharge = this.warn_low_temp_threshold_discharge;
            obj.alarm_low_temp_threshold_charge = this.alarm_low_temp_threshold_charge;
            obj.alarm_low_temp_threshold_discharge = this.alarm_low_temp_threshold_discharge;
            obj.shutdown_low_temp_threshold_charge = this.shutdown_low_temp_threshold_charge;
            obj.shutdown_low_temp_threshold_discharge = this.shutdown_low_temp_threshold_discharge;
            obj.warn_current_threshold = this.warn_current_threshold;
            obj.alarm_current_threshold = this.alarm_current_threshold;
            obj.shutdown_current_threshold = this.shutdown_current_threshold;

            obj.warn_current_duration = this.warn_current_duration;
            obj.alarm_current_duration = this.alarm_current_duration;
            obj.shutdown_current_duration = this.shutdown_current_duration;
            // update customer type
            obj.customer_identifier_type = (global::_CUSTOMER_IDENTIFIER_TYPE)this.customer_identifier_type;
            // update target temp
            obj.target_temp = this.target_temp;
            // update pid gain
            obj.pid_gain = this.pid_gain;
            // update pid period
            obj.pid_period = this.pid_period;
            // update elcap pack id
            obj.pack_id = this.pack_id;
        }
        /// <summary>
        /// Fills the hardware view, using the same name mapping as the matching save method.
        /// </summary>
        public void update_property_view(config_view_class obj)
        {

            obj.battery_type = this.battery_type;
            obj.bms_cuts_off_charge_discharge = this.bms_cuts_off_charge_discharge;
            obj.bms_fault_used = this.bms_fault_used;
            obj.bms_type = this.bms_type;            
            obj.can_bus_speed_type = this.can_bus_speed_type;
            obj.charge_needs_pre_charge = this.charge_needs_pre_charge;
            obj.charger_control_type = this.charger_control_type;
            obj.disable_regen_current_used = this.disable_regen_current_used;
            obj.discharge_needs_pre_charge = this.discharge_needs_pre_charge;
            obj.early_warning_used = this.early_warning_used;
            obj.insulation_check_used = this.insulation_check_used;
            obj.iso_fault_open_contactor = this.iso_fault_open_contactor;            
            obj.module_interconnect_type = this.module_interconnect_type;
            obj.no_of_batteries = this.no_of_batteries;
            obj.no_of_series_batteries = this.no_of_series_batteries;
            obj.same_contactor_for_charge_discharge = this.same_contactor_for_charge_discharge;
            obj.feedback_of_main_charge_contactor = this.feedback_of_main_charge_contactor;
            obj.feedback_of_auxillary_charge_contactor = this.feedback_of_auxillary_charge_contactor;
            obj.feedback_of_main_discharge_contactor = this.feedback_of_main_discharge_contactor;
            obj.feedback_of_auxillary_discharge_contactor = this.feedback_of_auxillary_discharge_contactor;
            obj.soc_analog_output_used = this.soc_analog_output_used;
            obj.vehicle_fault_used = this.vehicle_fault_used;
            obj.vmu_type = this.vmu_control_type;
            obj.number_of_bmses = this.number_of_bmses;
            obj.bms_number = this.bms_number;
            obj.brusa_chargers_in_parallel = this.number_of_brusa_chargers_in_parallel;
            obj.charge_indicator = this.charge_indicator;
            obj.on_off_charger_control= this.on_off_charger_control;
            obj.customer_code = this.customer_code;
            obj.customer_revision = this.customer_revision;
            obj.system_soc_use = this.system_soc_use;
            obj.can_bus_pc_monitor_enabled = this.can_bus_pc_monitor_enabled;
            obj.sanity_error_check_enabled = this.sanity_error_check_enabled;
            obj.power_up_insulation_check_enabled = this.power_up_insulation_check_enabled;
            obj.auto_insulation_check_enabled = this.auto_insulation_check_enabled;
            obj.standby_can_monitoring_enabled = this.standby_can_monitoring_enabled;
            obj.vmu_timeout_protection_enabled = this.vmu_timeout_protection_enabled;
            obj.charge_current_set_point_main = this.charge_current_set_point_main;
            obj.charge_current_set_point_equalizing = this.charge_current_set_point_equalizing;

            // The stored byte is cast to the flags enum, so after a load only the low six bits can
            // be set.
            obj.early_warning_flags = (Early_Warning_Flags)this.early_warning_flags;
            
        }


        /// <summary>
        /// Copies the user settings, including the two directories that only ever exist in memory
        /// in this object.
        /// </summary>
        public void update_user_property_view(config_user_view_class obj)
        {
            obj.printer_exists = this.printer_exists;
            obj.printer_name = this.printer_name;
            obj.printer_check_queue_time = this.printer_check_queue_time;
            obj.bms_delay_before_connection = this.bms_delay_before_connection;
            obj.bms_firmware_init_retries = this.bms_firmware_init_retries;
            obj.only_use_com_port = this.only_use_com_port;
            obj.delay_cmd_to_bms = this.delay_cmd_to_bms;
            obj.production = this.production;
            // bms_firmware_directory and data_logging_directory have no case in save_config or
            // load_user_config, so their values come only from the view.
            obj.bms_firmware_directory = this.bms_firmware_directory;
            obj.flashed_orders_directory = this.flashed_orders_directory;
            obj.data_logging_directory = this.data_logging_directory;
        }


        /// <summary>
        /// Mirror of update_user_property_view. save_config then writes the printer and timing
        /// values into matching user tags.
        /// </summary>
        public void save_config_from_user_property_view(config_user_view_class obj)
        {
            this.printer_exists = obj.printer_exists;
            this.printer_name = obj.printer_name;
            this.printer_check_queue_time = obj.printer_check_queue_time;
            this.bms_delay_before_connection = obj.bms_delay_before_connection;
            this.bms_firmware_init_retries = obj.bms_firmware_init_retries;
            this.only_use_com_port = obj.only_use_com_port;
            this.delay_cmd_to_bms = obj.delay_cmd_to_bms;
            this.production = obj.production;
            this.bms_firmware_directory = obj.bms_firmware_directory;
            this.flashed_orders_directory = obj.flashed_orders_directory;
            this.data_logging_directory = obj.data_logging_directory;
        }
  


        #endregion

        /// <summary>
        /// Writes a C header of #define lines from the hardware fields to config_header_file.
        /// Unsupported enum values or an invalid module count throw after some lines are already
        /// written, and the finally block still closes the include guard and the file.
        /// </summary>
        public void generate_header_file()
        {
            //
            // selt the header file name
            //
            if (this.config_header_file == null)
            {
                // config_header_file is set only by save_config, so saving must come first.
                throw new Exception("Generating Header file: file name is null");
            }

            // Starts as null so the finally block can tell whether the file was ever opened.
            StreamWriter sw = null;
            try
            {

                // Creates or overwrites the header file.
                sw = new StreamWriter(this.config_header_file);
                //
                // create the preamble of the file
                // 
                sw.WriteLine("//Auto Generated Header File\r\n");
                // WriteLine already ends each line, so the extra "\r\n" leaves a blank line after
                // every define.
                sw.WriteLine("#ifndef __BMS_Config_H\r\n");
                sw.WriteLine("#define __BMS_Config_H\r\n");
                //
                // mixed information for comments
                //
                sw.WriteLine(COMMENT_PREAMBLE + this.battery_type.ToString());
                // Emitted for every configuration.
                sw.WriteLine("#define OldRS485Protocol  \r\n");
                //
                // Customer specific file
                //
                char[] char_array = customer_code.ToCharArray();
                // Codes shorter than three characters are copied into this space-filled array, so
                // "A" becomes 'A', ' ', ' '. Longer codes keep their own array and only the first
                // three characters are used.
                char[] local_array = new char[] { (char)' ', (char)' ', (char)' ' };

                if (char_array.Length < 3)
                {
                    for (int i = 0; i < char_array.Length; ++i)
                        local_array[i] = char_array[i];
                    char_array = local_array;
                }

                // Emits a character literal for each of the first three positions.
                sw.WriteLine("#define FirstByteCustomerCode     '{0}'\r\n", char_array[0].ToString());
                sw.WriteLine("#define SecondByteCustomerCode    '{0}'\r\n", char_array[1].ToString());
                sw.WriteLine("#define ThirdByteCustomerCode     '{0}'\r\n", char_array[2].ToString());
                // Written as a plain number with no quotes.
                sw.WriteLine("#define CustomerRelatedRev     {0}\r\n", this.customer_revision.ToString());

                //
                // actual programming begins here
                //
                UInt32 nseries, nparallel;

                //
                // cells in series and in parallel per module, by battery type
                //
                if (this.battery_type == _BATTERY_TYPE.U112Xp)
                {
                    // Cells in series and in parallel for each supported battery type. Any other
                    // type throws, and the header is left with only the lines already written.
                    nseries = 4;
                    nparallel = 30;
                }
                else if (this.battery_type == _BATTERY_TYPE.U2736Xp)
                {
                    nseries = 6;
                    nparallel = 50;
                }
                else if (this.battery_type == _BATTERY_TYPE.U2412Xp)
                {
                    nseries = 4;
                    nparallel = 79;
                }
                else if (this.battery_type == _BATTERY_TYPE.U2712Xp)
                {
                    nseries = 4;
                    nparallel = 99;
                }
                else
                {
                    throw new Exception("Unknown Battery type:" + this.battery_type.ToString());
                }
                // The cell counts chosen above are emitted next.
                sw.WriteLine("#define NSeries " + nseries.ToString() + "\r\n");
                sw.WriteLine("#define NParallel " + nparallel.ToString() + "\r\n");
                //
                // Number of Series and Parallel Battery modules
                // 
                if ((this.no_of_batteries > 0) && (this.no_of_series_batteries > 0) && (this.no_of_batteries >= this.no_of_series_batteries))
                {
                    // Integer division: 6 modules with 2 in series gives 3 in parallel, and 3 × 2
                    // = 6 passes. 7 with 2 gives 3, and 3 × 2 = 6 ≠ 7, so it throws.
                    byte nparallel_batteries = (byte)(this.no_of_batteries / this.no_of_series_batteries);
                    if ((nparallel_batteries * this.no_of_series_batteries) == this.no_of_batteries)
                    {
                        // This module-count define gets the total module count, the next one the
                        // computed parallel count, and the last one the series count.
                        sw.WriteLine("#define Dassault_Module " + this.no_of_batteries.ToString() + "\r\n");
                        sw.WriteLine("#define ModuleInParallel " + nparallel_batteries.ToString() + "\r\n");
                        sw.WriteLine("#define ModuleInSeries " + this.no_of_series_batteries.ToString() + "\r\n");
                    }
                    else
                    {
                        throw new Exception("Number of Batteries in Parallel isn't correct: \r\nparallel = " + nparallel_batteries.ToString() + "\r\nseries = " + this.no_of_series_batteries.ToString() + "\r\nTotal = " + this.no_of_batteries.ToString());
                    }
                }
                else
                {
                    // Reached when either count is zero or the total is smaller than the series
                    // count, for example 2 total with 3 in series.
                    throw new Exception("Total Number of Battery Modules < Number of Battery Modules in Series or zero\r\nseries = " + this.no_of_series_batteries.ToString() + "\r\nTotal = " + this.no_of_batteries.ToString());
                }
                //
                // BMS type
                //
                if (this.bms_type == _BMS_TYPE.UBmsXpLv)
                {
                    // Each BMS type also fixes the HWRev value, 21 for the low-voltage type and 22
                    // for the high-voltage type.
                    sw.WriteLine("#define BMS_LV  \r\n");
                    sw.WriteLine("#define HWRev 21 \r\n");
                }
                else if (this.bms_type == _BMS_TYPE.UBmsXpHv)
                {
                    sw.WriteLine("#define BMS_HV \r\n");
                    sw.WriteLine("#define HWRev 22 \r\n");
                }
                else
                {
                    throw new Exception("Unknown BMS Type or not supported BMS" + this.bms_type.ToString());
                }
                //
                // CAN Bus Speed type
                //
                if (this.can_bus_speed_type == _CAN_BUS_SPEED_TYPE.K_BIT_125)
                {
                    // Exactly one CAN speed define is written, and other speeds throw.
                    sw.WriteLine("#define CANSpeed125K \r\n");
                }
                else if (this.can_bus_speed_type == _CAN_BUS_SPEED_TYPE.K_BIT_250)
                {
                    sw.WriteLine("#define CANSpeed250K \r\n");
                }
                else if (this.can_bus_speed_type == _CAN_BUS_SPEED_TYPE.K_BIT_500)
                {
                    sw.WriteLine("#define CANSpeed500K \r\n");
                }
                else
                {
                    throw new Exception("Unknown CAN Speed Type " + this.can_bus_speed_type.ToString());
                }
                //
                // module Interconnect type , series string in parallel or visa versa
                //  
                if (this.module_interconnect_type == _MODULE_INTERCONNECT_TYPE.SERIES_STRING_IN_PARALLEL)
                {
                    // Exactly one interconnect define is written.
                    sw.WriteLine("#define SeriesStringInParallel \r\n");
                }
                else if (this.module_interconnect_type == _MODULE_INTERCONNECT_TYPE.PARALLEL_STRING_IN_SERIES)
                {
                    sw.WriteLine("#define ParallelStringInSeries \r\n");
                }
                else
                {
                    throw new Exception("Unknown Module Interconnect Type " + this.module_interconnect_type.ToString());
                }
                //
                // VMU control type, no VMU manageement, no vmu bus communication
                //
                if (this.vmu_control_type == _VMU_CONTROL_TYPE.LISTEN_ONLY_VMU)
                {
                    // In listen-only mode the CAN PC monitor define is added as well. Active mode
                    // writes no monitor define at all.
                    sw.WriteLine("#define NoVMUbusCom   \r\n");
                    if (this.can_bus_pc_monitor_enabled)
                    {
                        sw.WriteLine("#define EnCANbusPCMonitor      \r\n");
                    }
                    else
                    {
                        sw.WriteLine("#define DisCANbusPCMonitor      \r\n");
                    }
                }
                else if (this.vmu_control_type == _VMU_CONTROL_TYPE.ACTIVE_MODE_VMU)
                {
                    // Active VMU mode emits only EnVMUCANCom.
                    sw.WriteLine("#define EnVMUCANCom \r\n");
                }
                else
                {
                    throw new Exception("Unknown VMU Control Type " + this.vmu_control_type.ToString());
                }
                //
                // Charger control type, no charger control by the BMS, brusa charger control
                //
                if (this.charger_control_type == _CHARGER_CONTROL_TYPE.NO_CAN_CHARGER_CONTROL_BY_BMS)
                {
                    // Without charger control, no charger-count define is written.
                    sw.WriteLine("#define NoChargerControl  \r\n");
                }
                else if (this.charger_control_type == _CHARGER_CONTROL_TYPE.BRUSA_CHARGER_BY_BMS)
                {
                    sw.WriteLine("#define BrusaChargerbyBMS   \r\n");
                    // Only the charger-by-BMS mode emits the number of chargers in parallel.
                    sw.WriteLine("#define BrusaChgrsInParallel    " + this.number_of_brusa_chargers_in_parallel.ToString() + "\r\n");
                }
                else
                {
                    throw new Exception("Unknown Charger Control Type " + this.charger_control_type.ToString());
                }
                //
                // On Off charger control
                //
                if (on_off_charger_control)
                {
                    // Emitted only when set; there is no matching "disabled" define.
                    sw.WriteLine("#define EnOnOffChargerControl   \r\n");
                }
                // From here on, most options emit one of two paired defines, so the header always
                // states a choice either way.
                if (this.charge_needs_pre_charge == true)
                {
                    sw.WriteLine("#define ChargeContactorWithPrechargeReq   \r\n");
                }
                else
                {
                    sw.WriteLine("#define ChargePathContactorWithoutPrechargeReq       \r\n");
                }
                //
                // Discharge pre charge, whether discharge needs pre-charge or not
                //  
                if (this.discharge_needs_pre_charge == true)
                {
                    sw.WriteLine("#define DischargePrechargeReq     \r\n");
                }
                else
                {
                    sw.WriteLine("#define NoDischargePrechargeReq       \r\n");
                }
                //
                // Two set of contactors for charge and discharge or one set
                //
                if (this.same_contactor_for_charge_discharge == true)
                {
                    sw.WriteLine("#define DischargeContAlsoForChargePath     \r\n");
                }
                else
                {
                    sw.WriteLine("#define SeperateDischargeContAndChgCont    \r\n");
                }
                //
                // Feedback of main charge contactor
                // Primary contactor
                //
                if (this.feedback_of_main_charge_contactor == true)
                {
                    sw.WriteLine("#define FeedBackOfMainChargeContactor     \r\n");
                }
                //
                // secondary contactor, aux Comm
                //
                if (this.feedback_of_auxillary_charge_contactor == true)
                {
                    sw.WriteLine("#define FeedBackOfAuxChargeContactor     \r\n");
                }
                //
                // Feedback of main discharge contactor or primary contactor
                //
                if (this.feedback_of_main_discharge_contactor == true)
                {
                    sw.WriteLine("#define FeedBackOfMainDischargeContactor       \r\n");
                }
                //
                // aux contactor COMM,  secondary contactor
                //
                if (this.feedback_of_auxillary_discharge_contactor == true)
                {
                    sw.WriteLine("#define FeedBackOfAuxDischargeContactor       \r\n");
                }
                //
                // if the bms itself cuts off charge discharge on VMU State to Idle
                //
                if (this.bms_cuts_off_charge_discharge == true)
                {
                    // Chooses which side stops the system; exactly one of the two defines is
                    // written.
                    sw.WriteLine("#define BMSStopSystem     \r\n");
                }
                else
                {
                    sw.WriteLine("#define VMUStopSystem    \r\n");
                }
                //
                // cuts bms fault in the last stage, not used anymore but still defined
                //
                if (this.bms_fault_used == true)
                {
                    sw.WriteLine("#define EnBMSFault      \r\n");
                }
                else
                {
                    sw.WriteLine("#define DisBMSFault    \r\n");
                }
                //
                // Disable discharge regeneration current by a hardware input
                //
                if (this.disable_regen_current_used == true)
                {
                    sw.WriteLine("#define EnDsRegen      \r\n");
                }
                else
                {
                    sw.WriteLine("#define DisDsRegen    \r\n");
                }
                //
                // early warning communication ON/OFF
                //
                if (this.early_warning_used == true)
                {
                    sw.WriteLine("#define EnEarlyWarning      \r\n");
                }
                else
                {
                    sw.WriteLine("#define DisEarlyWarning    \r\n");
                }
                //
                // disable SOC output 
                //
                if (this.soc_analog_output_used == true)
                {
                    sw.WriteLine("#define EnAnalogSOC      \r\n");
                }
                else
                {
                    sw.WriteLine("#define DisAnalogSOC    \r\n");
                }
                //
                // vehicle charge fault use, outside system based charge fault can be enabled or disabled
                //
                if (this.vehicle_fault_used == true)
                {
                    sw.WriteLine("#define EnVehicleFault      \r\n");
                }
                else
                {
                    sw.WriteLine("#define DisVehicleFault      \r\n");
                }
                // Insulation test and VMU timeout protection each emit an enable or disable
                // define.
                if (this.insulation_check_used  == true)
                {
                    sw.WriteLine("#define EnInsuTest      \r\n");
                }
                else
                {
                    sw.WriteLine("#define DisInsuTest      \r\n");
                }
                if (this.vmu_timeout_protection_enabled == true)
                {
                    sw.WriteLine("#define EnVMUTimeOutProtection      \r\n");
                }
                else
                {
                    sw.WriteLine("#define DisVMUTimeOutProtection      \r\n");
                }
                // change charge current set points based on Main chdarge and Equalizing
                #region Change Charge Current Based on the batter state
                sw.WriteLine("#define ChgrCurSetPointDuringMainChg       " + charge_current_set_point_main.ToString() + "\r\n");
                // Both charge current set points are written as plain numbers.
                sw.WriteLine("#define ChgrCurSetPointDuringEqualizingChg        " + charge_current_set_point_equalizing.ToString() + "\r\n");

                #endregion
            }
            finally
            {
                // Runs after success or a throw alike, but only if the file was opened.
                if(sw != null)
                {
                    // Always closes the include guard, so even a header cut short by an exception
                    // ends with #endif.
                    sw.WriteLine("#endif\r\n");
                    sw.Close();
                }
                
            }

        } // generate_header_file


 
    } // class bms_config_class
    
} // namespace

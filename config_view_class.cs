/*
 * Holds one BMS configuration as a set of properties shaped for a property grid: each public
 * property wraps a private field, and attributes give it a category, display name, help text, sort
 * key and, for some, a type converter or editor. The constructor gives most fields a default and
 * routes battery_type, customer_code and early_warning_flags through their setters, so those
 * setters' side effects and normalization apply from the start. Numeric setters clamp out-of-range
 * input instead of rejecting it. customer_code is forced to exactly three characters, and
 * battery_type derives two cell-layout fields that no property exposes. A small converter derived
 * from UInt32Converter follows the class.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using OrderedPropertyGrid;

/// <summary>
/// Every public property below carries a PropertyOrder key for use with this class-level converter.
/// The keys repeat (16, 50 and 70 each appear more than once), so those numbers alone do not fix
/// the order between such properties.
/// </summary>
[TypeConverter(typeof(PropertySorter))]
    public class config_view_class
    {
        /// <summary>
        /// Module counts, each clamped to 1..65 by its own setter with no check between the two.
        /// </summary>
        byte _no_of_batteries;
        byte _no_of_series_batteries;

        /// <summary>
        /// Cell layout of one module, written only inside the battery_type setter's switch.
        /// </summary>
        byte _no_of_series_banks;
        byte _no_of_parallel_cells;

       /// <summary>
       /// Enum selections whose setters store the value exactly as given.
       /// </summary>
       _BMS_TYPE _type_of_bms;

        _BATTERY_TYPE _type_of_battery;

        _MODULE_INTERCONNECT_TYPE _type_of_module_interconnect;
            _CAN_BUS_SPEED_TYPE _type_of_can_bus_speed;
        _CHARGER_CONTROL_TYPE _type_of_charger_control;



        /// <summary>
        /// Contactor options, all set to false by the constructor.
        /// </summary>
        bool _same_contactor_for_charge_discharge;

        bool _discharge_needs_pre_charge;

        bool _charge_needs_pre_charge;

        bool _bms_cuts_off_charge_discharge;

        bool _feedback_of_main_charge_contactor;
        bool _feedback_of_auxillary_charge_contactor;

        bool _feedback_of_main_discharge_contactor;
        bool _feedback_of_auxillary_discharge_contactor;

        bool _soc_analog_output_used;
        bool _disable_regen_current_used;
        bool _early_warning_used;
        /// <summary>
        /// Bitwise combination of warning sources, kept apart from the _early_warning_used switch.
        /// </summary>
        Early_Warning_Flags _early_warning_flags;
        bool _bms_fault_used;
        bool _vehicle_fault_used;
        bool _insulation_check_used;
        bool _iso_fault_open_contactor;
        /// <summary>
        /// Both are clamped to 1..4 separately, so _bms_number may exceed _number_of_bmses.
        /// </summary>
        byte _number_of_bmses;
        byte _bms_number;
        _VMU_CONTROL_TYPE _vmu_type;
        byte _brusa_chargers_in_parallel;
        _CHARGE_INDICATOR_TYPE _charge_indicator;
        /// <summary>
        /// Three characters long once it has gone through the customer_code setter, as the
        /// constructor does.
        /// </summary>
        string _customer_code;
        byte _customer_revision;

        /// <summary>
        /// The constructor never assigns this one, so it starts at the bool default, false.
        /// </summary>
        bool _on_off_charger_control;
        _SYSTEM_SOC_USE_TYPE _system_soc_use;

        /// <summary>
        /// Of these six, sanity, power-up insulation, auto insulation and standby CAN monitoring
        /// default to true. The PC monitor and VMU timeout options default to false.
        /// </summary>
        bool _can_bus_pc_monitor_enabled;
        bool _sanity_error_check_enabled;
        bool _power_up_insulation_check_enabled;
        bool _auto_insulation_check_enabled;
        bool _standby_can_monitoring_enabled;
        bool _vmu_timeout_protection_enabled;

        /// <summary>
        /// Main set point is clamped to 1..100, equalizing to 0..100.
        /// </summary>
        byte _charge_current_set_point_main;
        byte _charge_current_set_point_equalizing;

        /// <summary>
        /// Fields with side-effect setters are assigned through their properties. The rest are
        /// assigned directly, which skips validation but uses values already inside their ranges.
        /// </summary>
        public config_view_class()
        {

            _no_of_batteries = 1;


            _no_of_series_batteries = 1;

            _type_of_bms = _BMS_TYPE.UBmsXpLv;
            // Going through the property runs its switch, which also sets _no_of_series_banks to 4
            // and _no_of_parallel_cells to 30 for U112Xp. Assigning the field directly would leave
            // both at 0.
            battery_type = _BATTERY_TYPE.U112Xp;

            _type_of_module_interconnect = _MODULE_INTERCONNECT_TYPE.SERIES_STRING_IN_PARALLEL;

            _type_of_can_bus_speed = _CAN_BUS_SPEED_TYPE.K_BIT_500;


            _type_of_charger_control = _CHARGER_CONTROL_TYPE.NO_CAN_CHARGER_CONTROL_BY_BMS;




            _same_contactor_for_charge_discharge = false;
            _discharge_needs_pre_charge = false;
            _charge_needs_pre_charge = false;
            _bms_cuts_off_charge_discharge = false;
            _feedback_of_main_charge_contactor = false;
            _feedback_of_auxillary_charge_contactor = false;
            _feedback_of_main_discharge_contactor = false;
            _feedback_of_auxillary_discharge_contactor = false;

            _soc_analog_output_used = false;
            _disable_regen_current_used = false;
            _early_warning_used = false;

 

            _bms_fault_used = false;
            _vehicle_fault_used = false;

            _insulation_check_used = false;

            _iso_fault_open_contactor = false;

            _number_of_bmses = 1;
            _bms_number = 1;
            _vmu_type = _VMU_CONTROL_TYPE.LISTEN_ONLY_VMU;
            _brusa_chargers_in_parallel = 1;
            _charge_indicator = _CHARGE_INDICATOR_TYPE.NOT_USED;

            // Three spaces have length 3, so the setter's Substring branch keeps them unchanged.
            customer_code = "   ";
            _customer_revision = 0;


            _system_soc_use = _SYSTEM_SOC_USE_TYPE.SOC_LOWEST;

            _can_bus_pc_monitor_enabled = false;
            _sanity_error_check_enabled = true;
            _power_up_insulation_check_enabled = true;
            _auto_insulation_check_enabled = true;
            _standby_can_monitoring_enabled = true;
            _vmu_timeout_protection_enabled = false;

            _charge_current_set_point_main = 10;  // Amps
            _charge_current_set_point_equalizing = 4;
  
            // Stored even though early_warning_used starts false; the flag set and the on/off
            // switch are independent settings.
            early_warning_flags = Early_Warning_Flags.PcbaOt | Early_Warning_Flags.Cell_OT | Early_Warning_Flags.Cell_OV | Early_Warning_Flags.Cell_UV;
        }



        /// <summary>
        /// The Description text states the same 1..65 range that the setter enforces.
        /// </summary>
        [PropertyOrder(60)]
        [Category("1. Battery System Configuration")]
        [DisplayName("Total Number of Battery Modules")]
        [Description("in the System (1 to 65)")]
        [TypeConverter(typeof(BatteryCountConverter))]
        public byte no_of_batteries
        {
            get { return _no_of_batteries; }
            set
            {
                // Byte input is already 0..255, so the only low case is 0, which becomes 1.
                // Examples: 0 -> 1, 40 -> 40, 200 -> 65. Out-of-range values are adjusted silently
                // and never raise an exception.
                if (value <= 1)
                    value = 1;
                else if (value > 65)
                    value = 65;
                _no_of_batteries = value;
            }
        }

        [PropertyOrder(70)]
        [Category("1. Battery System Configuration")]
        [DisplayName("Number of Modules in Each String?")]
        [Description("(1 to 65)")]
        [TypeConverter(typeof(BatteryCountConverter))]
        public byte no_of_series_batteries
        {
            get { return _no_of_series_batteries; }
            set
            {
                // Same clamp as no_of_batteries, applied on its own. Nothing ties it to the total
                // count, so 10 modules in all with 20 per string is accepted.
                if (value <= 1)
                    value = 1;
                else if (value > 65)
                    value = 65;
                _no_of_series_batteries = value;
            }
        }




        /// <summary>
        /// Browsable(false) hides it from the grid, but code can still read and write it. It shares
        /// key 50 with battery_type.
        /// </summary>
        [PropertyOrder(50)]
        [Category("1. Battery System Configuration")]
        [DisplayName("Type of Module Interconnect")]
        [Description("SERIES_STRING_IN_PARALLEL (batteries are connected in series),  \r\nor PARALLEL_STRING_IN_SERIES (parallel strings in series)")]
        [Browsable(false)]
        public _MODULE_INTERCONNECT_TYPE module_interconnect_type
        {
            get { return _type_of_module_interconnect; }
            set { _type_of_module_interconnect = value; }
        }




        /// <summary>
        /// Stored without validation. Any value of the enum type, including an undefined number
        /// cast to it, is kept.
        /// </summary>
        [PropertyOrder(40)]
        [Category("1. Battery System Configuration")]
        [DisplayName("CAN Bus Speed")]
        [Description("125Kbit/s, 250Kbit/s, or 500Kbit/s")]
        public _CAN_BUS_SPEED_TYPE can_bus_speed_type
        {
            get { return _type_of_can_bus_speed; }
            set
            {
                _type_of_can_bus_speed = value;

            }
        }




        /// <summary>
        /// Stored as given; changing it does not touch battery_type or the cell layout fields.
        /// </summary>
        [PropertyOrder(10)]
        [Category("1. Battery System Configuration")]
        [DisplayName("Battery Management Type")]
        [Description("Low Voltage (U_BMS_XP_LV), High Voltage (U_BMS_XP_HV),  \r\nor Super High Voltage (U_BMS_XP_SHV)")]
        public _BMS_TYPE bms_type
        {
            get { return _type_of_bms; }
            set
            {
                _type_of_bms = value;

            }
        }




        /// <summary>
        /// Besides storing the type, the setter chooses the module's cell layout.
        /// </summary>
        [PropertyOrder(50)]
        [Category("1. Battery System Configuration")]
        [DisplayName("U-Charge Battery Type")]
        [Description("U1_12XP, U24_12XP, U27_12XP, U27_36XP or UEV_18XP")]
        public _BATTERY_TYPE battery_type
        {
            get { return _type_of_battery; }
            set
            {
                _type_of_battery = value;

                // Each case fixes the bank count and parallel-cell count; for example, U2736Xp
                // gives 6 series banks of 50 parallel cells. A value matched by no case leaves
                // both layout fields at whatever they held before.
                switch (value)
                {
                    case _BATTERY_TYPE.U112Xp:
                        _no_of_series_banks = 4;
                        _no_of_parallel_cells = 30;
                        break;

                    case _BATTERY_TYPE.U2412Xp:
                        _no_of_series_banks = 4;
                        _no_of_parallel_cells = 79;
                        break;

                    case _BATTERY_TYPE.U2712Xp:
                        _no_of_series_banks = 4;
                        _no_of_parallel_cells = 99;
                        break;

                    case _BATTERY_TYPE.U2736Xp:
                        _no_of_series_banks = 6;
                        _no_of_parallel_cells = 50;
                        break;

                    case _BATTERY_TYPE.UEv18Xp:
                        _no_of_series_banks = 12;
                        _no_of_parallel_cells = 33;
                        break;

                    case _BATTERY_TYPE.UEV_36V:
                        _no_of_series_banks = 8;
                        _no_of_parallel_cells = 16;
                        break;
                }//switch

            }
        }




        /// <summary>
        /// Hidden from the grid. It shares BmsCountConverter with bms_number and
        /// brusa_chargers_in_parallel, all limited to 1..4.
        /// </summary>
        [PropertyOrder(20)]
        [Category("1. Battery System Configuration")]
        [DisplayName("Number of BMSes in the System")]
        [Description("Total number of BMSes in the system (1..4)")]
        [TypeConverter(typeof(BmsCountConverter))]
        [Browsable(false)]
        public byte number_of_bmses
        {
            get { return _number_of_bmses; }
            set
            {
                // 0 becomes 1, anything above 4 becomes 4, e.g. 7 -> 4.
                if (value <= 1)
                    value = 1;
                else if (value > 4)
                    value = 4;
                _number_of_bmses = value;
            }
        }




        /// <summary>
        /// Clamped without reference to number_of_bmses, so this BMS can be numbered 3 while the
        /// system count is 1.
        /// </summary>
        [PropertyOrder(30)]
        [Category("1. Battery System Configuration")]
        [DisplayName("Assigned number of this BMS")]
        [Description("Assigned number of this BMS (1..4)")]
        [TypeConverter(typeof(BmsCountConverter))]
        public byte bms_number
        {
            get { return _bms_number; }
            set
            {
                if (value <= 1)
                    value = 1;
                else if (value > 4)
                    value = 4;
                _bms_number = value;
            }
        }



        /// <summary>
        /// Hidden from the grid; set only from code, such as the constructor.
        /// </summary>
        [PropertyOrder(16)]
        [Category("1. Battery System Configuration")]
        [DisplayName("Customer Code")]
        [Description("3 letter customer code - example ABC")]
        [Browsable(false)]
        public string customer_code
        {
            get { return _customer_code; }
            set
            {
                // Normalizes to exactly three characters. null -> three spaces; "" or "AB" ->
                // padded on the right ("AB "); "ABCD" -> "ABC". A three-character string passes
                // through Substring unchanged.
                if (value == null) value = "   ";
     else if (value.Length < 3)
       value = value.PadRight( 3 );
     else
       value = value.Substring(0, 3);
                _customer_code = value;

            }
        }



        /// <summary>
        /// Hidden from the grid. It shares key 16 with customer_code and charge_indicator.
        /// </summary>
        [PropertyOrder(16)]
        [Category("1. Battery System Configuration")]
        [DisplayName("Customer Revision")]
        [Description("Customer Revision number (0 to 99)")]
        [TypeConverter(typeof(RevisionConverter))]
        [Browsable(false)]
        public byte customer_revision
        {
            get { return _customer_revision; }
            set
            {
                // For a byte, value <= 0 only matches 0, which stays 0, so only the upper bound
                // changes anything: 150 -> 99.
                if (value <= 0)
                    value = 0;
                else if (value > 99)
                    value = 99;
                _customer_revision = value;

            }
        }




        /// <summary>
        /// Stored as given; the Description names the two choices it distinguishes.
        /// </summary>
        [PropertyOrder(80)]
        [Category("1. Battery System Configuration")]
        [DisplayName("System SOC Determination")]
        [Description("SOC_LOWEST (lowest battery's soc is system soc), \r\n or SOC_AVERAGE (average of battery's soc is system soc)")]
        public _SYSTEM_SOC_USE_TYPE system_soc_use
        {
            get { return _system_soc_use; }
            set { _system_soc_use = value; }
        }


        #region Category VMU Control and Functions

        /// <summary>
        /// Stored as given. The constructor's default is LISTEN_ONLY_VMU.
        /// </summary>
        [PropertyOrder(90)]
        [Category("2. VMU Information")]
        [DisplayName("VMU Control")]
        [Description("Whether VMU is in - listen only mode or active mode")]
        public _VMU_CONTROL_TYPE vmu_type
        {
            get { return _vmu_type; }
            set
            {
                _vmu_type = value;

            }
        }

        /// <summary>
        /// Stored as given, false by default.
        /// </summary>
        [PropertyOrder(100)]
        [Category("2. VMU Information")]
        [DisplayName("VMU Timeout Protection Enabled")]
        [Description("True or False")]
        public bool vmu_timeout_protection_enabled
        {
            get { return _vmu_timeout_protection_enabled; }
            set
            {
                _vmu_timeout_protection_enabled = value;

            }
        }
        #endregion

        #region Category Charger Information
        /// <summary>
        /// Stored as given. brusa_chargers_in_parallel is still clamped and kept whichever value is
        /// chosen here.
        /// </summary>
        [PropertyOrder(110)]
        [Category("3. Charger Information")]
        [DisplayName("Charger Control")]
        [Description("NO_CAN_CHARGER_CONTROL_BY_BMS (No Brusa Compatible CAN controlled Charger)\r\nBRUSA_CHARGER_BY_BMS (Brusa Charger Controlled by BMS, over CAN")]
        public _CHARGER_CONTROL_TYPE charger_control_type
        {
            get { return _type_of_charger_control; }
            set
            {
                _type_of_charger_control = value;

            }
        }


        /// <summary>
        /// Shares BmsCountConverter with the BMS count properties, matching their 1..4 range.
        /// </summary>
        [PropertyOrder(120)]
        [Category("3. Charger Information")]
        [DisplayName("Brusa Chargers in Parallel")]
        [Description("Number of Brusa Chargers in Parallel - only used if Brusa Charger is Controlled by BMS")]
        [TypeConverter(typeof(BmsCountConverter))]
        public byte brusa_chargers_in_parallel
        {
            get { return _brusa_chargers_in_parallel; }
            set
            {
                // 0 -> 1, 6 -> 4; values 1..4 are kept as they are.
                if (value <= 1)
                    value = 1;
                else if (value > 4)
                    value = 4;
                _brusa_chargers_in_parallel = value;
            }
        }


        /// <summary>
        /// Stored as given. The constructor leaves it at false.
        /// </summary>
        [PropertyOrder(130)]
        [Category("3. Charger Information")]
        [DisplayName("Enable On/Off Charger Control via C2?")]
        [Description("True or False")]
        public bool on_off_charger_control
        {
            get { return _on_off_charger_control; }
            set
            {
                _on_off_charger_control = value;

            }
        }



        /// <summary>
        /// The lower bound is 1, unlike equalizing's 0, so a main set point of 0 is stored as 1.
        /// Examples: 0 -&gt; 1, 120 -&gt; 100, 10 (the default) -&gt; 10.
        /// </summary>
        [PropertyOrder(150)]
        [Category("3. Charger Information")]
        [DisplayName("Main Charge - Current Set Point")]
        [Description("Current set point during main charge (1 to 100)")]
        [TypeConverter(typeof(ChargeCurrentConverter))]
        public byte charge_current_set_point_main
        {
            get { return _charge_current_set_point_main; }
            set
            {
                if (value <= 1)
                    value = 1;
                else if (value > 100)
                    value = 100;
                _charge_current_set_point_main = value;

            }
        }




        /// <summary>
        /// Declared after main charge but given a smaller key (140 against 150). It uses its own
        /// converter, separate from the main set point's.
        /// </summary>
        [PropertyOrder(140)]
        [Category("3. Charger Information")]
        [DisplayName("Equalizing Charge - Current Set Point")]
        [Description("Current set point during equalizing charge (0 to 100)")]
        [TypeConverter(typeof(EqualizingCurrentConverter))]
        public byte charge_current_set_point_equalizing
        {
            get { return _charge_current_set_point_equalizing; }
            set
            {
                // 0 is a valid stored value here; only values above 100 are changed, e.g. 101 ->
                // 100.
                if (value <= 0)
                    value = 0;
                else if (value > 100)
                    value = 100;
                _charge_current_set_point_equalizing = value;

            }
        }

        #endregion


        #region Category Contactor Information




        /// <summary>
        /// The contactor properties only store flags. No setter cross-checks them, so the
        /// shared-contactor and both pre-charge options can all be true together.
        /// </summary>
        [PropertyOrder(170)]
        [Category("4. Contactor Information")]
        [DisplayName("Contactor (C3) used for Charge and Discharge?")]
        [Description("True or False")]
        public bool same_contactor_for_charge_discharge
        {
            get { return _same_contactor_for_charge_discharge; }
            set
            {
                _same_contactor_for_charge_discharge = value;

            }
        }



        /// <summary>
        /// Stored as given; it is independent of the C4 sense option below.
        /// </summary>
        [PropertyOrder(190)]
        [Category("4. Contactor Information")]
        [DisplayName("Discharge, Pre-Charge Contactor (C4) enabled?")]
        [Description("True or False")]
        public bool discharge_needs_pre_charge
        {
            get { return _discharge_needs_pre_charge; }
            set
            {
                _discharge_needs_pre_charge = value;

            }
        }


        /// <summary>
        /// Stored as given; it is independent of the C2 sense option below.
        /// </summary>
        [PropertyOrder(180)]
        [Category("4. Contactor Information")]
        [DisplayName("Charge, Pre-Charge Contactor (C2) enabled?")]
        [Description("True or False")]
        public bool charge_needs_pre_charge
        {
            get { return _charge_needs_pre_charge; }
            set
            {
                _charge_needs_pre_charge = value;

            }
        }



        /// <summary>
        /// Key 160 is the smallest in this category.
        /// </summary>
        [PropertyOrder(160)]
        [Category("4. Contactor Information")]
        [DisplayName("BMS Cuts Off Charge, Discharge Contactor Directly?")]
        [Description("True or False")]
        public bool bms_cuts_off_charge_discharge
        {
            get { return _bms_cuts_off_charge_discharge; }
            set
            {
                _bms_cuts_off_charge_discharge = value;

            }
        }





        /// <summary>
        /// Sense flags for each of the four contactors are separate booleans, all false by default.
        /// </summary>
        [PropertyOrder(220)]
        [Category("4. Contactor Information")]
        [DisplayName("Charge Contactor (C1) Sense Used?")]
        [Description("True or False")]
        public bool feedback_of_main_charge_contactor
        {
            get { return _feedback_of_main_charge_contactor; }
            set
            {
                _feedback_of_main_charge_contactor = value;

            }
        }





        /// <summary>
        /// Stored as given. It is not tied to charge_needs_pre_charge.
        /// </summary>
        [PropertyOrder(200)]
        [Category("4. Contactor Information")]
        [DisplayName("Charge, Precharge Contactor (C2) Sense Used?")]
        [Description("True or False")]
        public bool feedback_of_auxillary_charge_contactor
        {
            get { return _feedback_of_auxillary_charge_contactor; }
            set
            {
                _feedback_of_auxillary_charge_contactor = value;

            }
        }




        /// <summary>
        /// Stored as given.
        /// </summary>
        [PropertyOrder(230)]
        [Category("4. Contactor Information")]
        [DisplayName("Discharge Contactor (C3) Sense Used?")]
        [Description("True or False")]
        public bool feedback_of_main_discharge_contactor
        {
            get { return _feedback_of_main_discharge_contactor; }
            set
            {
                _feedback_of_main_discharge_contactor = value;

            }
        }


        /// <summary>
        /// Stored as given. It is not tied to discharge_needs_pre_charge.
        /// </summary>
        [PropertyOrder(210)]
        [Category("4. Contactor Information")]
        [DisplayName("Discharge, Precharge Contactor (C4) Sense Used?")]
        [Description("True or False")]
        public bool feedback_of_auxillary_discharge_contactor
        {
            get { return _feedback_of_auxillary_discharge_contactor; }
            set
            {
                _feedback_of_auxillary_discharge_contactor = value;

            }
        }


        #endregion


        #region Category Analog/Digital Output Signals


        /// <summary>
        /// Keys in this category (16 and 68..74) are lower than those of the earlier categories;
        /// the category names carry their own numeric prefixes.
        /// </summary>
        [PropertyOrder(74)]
        [Category("5. Analog/Digital Output Signals")]
        [DisplayName("SOC Analog Output Used (0V = 0% SOC, 5V = 100% SOC)")]
        [Description("True or False")]
        public bool soc_analog_output_used
        {
            get { return _soc_analog_output_used; }
            set
            {
                _soc_analog_output_used = value;

            }
        }




        /// <summary>
        /// Stored as given, false by default.
        /// </summary>
        [PropertyOrder(69)]
        [Category("5. Analog/Digital Output Signals")]
        [DisplayName("Disable Regenerative Current Used (0V = Enable, 12V = Disable)")]
        [Description("True or False")]
        public bool disable_regen_current_used
        {
            get { return _disable_regen_current_used; }
            set
            {
                _disable_regen_current_used = value;

            }
        }





        /// <summary>
        /// Turns the output on or off; which conditions it reports is held separately in
        /// early_warning_flags.
        /// </summary>
        [PropertyOrder(70)]
        [Category("5. Analog/Digital Output Signals")]
        [DisplayName("Early Warning Output Used (0V = Normal, 12V = Warning)")]
        [Description("True or False")]
        public bool early_warning_used
        {
            get { return _early_warning_used; }
            set
            {
                _early_warning_used = value;

            }
        }



        /// <summary>
        /// Warning_Editor is named as the UITypeEditor for this property. The grid hands editing of
        /// the flag combination to it rather than to plain text entry.
        /// </summary>
        [PropertyOrder(71)]
        [Category("5. Analog/Digital Output Signals")]
        [DisplayName("Early Warning FLAGS")]
        [Description("None, Cell Under Voltage, Cell Over Voltage,\r\nCell Over Temp, PCBA Over Temp, Cell Under Temp, Low SOC")]
        [Editor(typeof(Warning_Editor), typeof(UITypeEditor))]
        public Early_Warning_Flags early_warning_flags
        {
            get { return _early_warning_flags; }
            set
            {
                _early_warning_flags = value;

            }
        }



        /// <summary>
        /// Stored as given, false by default.
        /// </summary>
        [PropertyOrder(68)]
        [Category("5. Analog/Digital Output Signals")]
        [DisplayName("BMS Fault Output Used (0V = Normal, 12V = Fault)")]
        [Description("True or False")]
        public bool bms_fault_used
        {
            get { return _bms_fault_used; }
            set
            {
                _bms_fault_used = value;

            }
        }



        /// <summary>
        /// Shares key 16 with the hidden customer properties. The constructor default is NOT_USED.
        /// </summary>
        [PropertyOrder(16)]
        [Category("5. Analog/Digital Output Signals")]
        [DisplayName("Charge Indicator Pin")]
        [Description("CHARGE_COMPLETE_LATCHED (+5V),CHARGE_COMPLETE (+5v, a transitory condition) \r\nVARYING_CURRENT (0V = 0% charge current, 5V = 100% charge current)")]
        public _CHARGE_INDICATOR_TYPE charge_indicator
        {
            get { return _charge_indicator; }
            set
            {
                _charge_indicator = value;

            }
        }

        #endregion


        #region Category Analog Input Signals
        /// <summary>
        /// Stored as given, false by default.
        /// </summary>
        [PropertyOrder(70)]
        [Category("6. Analog Input Signals")]
        [DisplayName("Vehicle Fault Input Used (0V = Normal, 12V = Fault)")]
        [Description("True or False.\r\nResults in Opening Contactor.")]
        public bool vehicle_fault_used
        {
            get { return _vehicle_fault_used; }
            set
            {
                _vehicle_fault_used = value;

            }
        }


        #endregion


        #region Additional Category Other Parameters

        /// <summary>
        /// This flag and iso_fault_open_contactor are stored independently; either can be true
        /// while the other is false.
        /// </summary>
        [PropertyOrder(70)]
        [Category("7. Other Parameters")]
        [DisplayName("Check Of Battery To Frame Insulation Used")]
        [Description("True or False")]
        public bool insulation_check_used
        {
            get { return _insulation_check_used; }
            set
            {
                _insulation_check_used = value;

            }
        }



        /// <summary>
        /// Stored as given, false by default.
        /// </summary>
        [PropertyOrder(70)]
        [Category("7. Other Parameters")]
        [DisplayName("Insulation Fault - Open Contactor")]
        [Description("True or False.\r\nResults in Opening Contactor.")]
        public bool iso_fault_open_contactor
        {
            get { return _iso_fault_open_contactor; }
            set
            {
                _iso_fault_open_contactor = value;

            }
        }

        /// <summary>
        /// Hidden from the grid and false by default, so only code can turn it on.
        /// </summary>
        [PropertyOrder(70)]
        [Category("7. Other Parameters")]
        [DisplayName("CAN Bus PC Monitor Enabled")]
        [Description("True or False")]
        [Browsable(false)]
        public bool can_bus_pc_monitor_enabled
        {
            get { return _can_bus_pc_monitor_enabled; }
            set
            {
                _can_bus_pc_monitor_enabled = value;

            }
        }


        /// <summary>
        /// Browsable(true) matches the default visibility; the setter stores the value as given.
        /// </summary>
        [PropertyOrder(75)]
        [Category("7. Other Parameters")]
        [DisplayName("Sanity Error Check Enabled")]
        [Description("True or False. Enable Drive Mode Sanity Error Check")]
        [Browsable(true)]
        public bool sanity_error_check_enabled
        {
            get { return _sanity_error_check_enabled; }
            set
            {
                _sanity_error_check_enabled = value;

            }
        }

        /// <summary>
        /// Defaults to true. It is separate from insulation_check_used and
        /// auto_insulation_check_enabled.
        /// </summary>
        [PropertyOrder(72)]
        [Category("7. Other Parameters")]
        [DisplayName("Power Up Insulation Check Enabled")]
        [Description("True or False. Insulation Check on power up")]
        [Browsable(true)]

        public bool power_up_insulation_check_enabled
        {
            get { return _power_up_insulation_check_enabled; }
            set
            {
                _power_up_insulation_check_enabled = value;

            }
        }

        /// <summary>
        /// Defaults to true; stored as given.
        /// </summary>
        [PropertyOrder(73)]
        [Category("7. Other Parameters")]
        [DisplayName("Auto Insulation Check Enabled")]
        [Description("True or False. BMS Carries out insulation check at fixed interval")]
        [Browsable(true)]

        public bool auto_insulation_check_enabled
        {
            get { return _auto_insulation_check_enabled; }
            set
            {
                _auto_insulation_check_enabled = value;

            }
        }

        /// <summary>
        /// Defaults to true; stored as given.
        /// </summary>
        [PropertyOrder(76)]
        [Category("7. Other Parameters")]
        [DisplayName("Standby Mode CAN Monitoring Enabled")]
        [Description("True or False. CAN Meesages sent in Standby Mode for Battery Monitoring")]
        [Browsable(true)]

        public bool standby_can_monitoring_enabled
        {
            get { return _standby_can_monitoring_enabled; }
            set
            {
                _standby_can_monitoring_enabled = value;

            }
        }
        #endregion
    }

        /// <summary>
        /// Says that conversion from string is possible; the conversion is the one of
        /// UInt32Converter, the type of the property it decorates.
        /// </summary>
        public class StringToBoolConverter : UInt32Converter
        {
            /// <summary>
            /// The string test comes first, so the base is not consulted for strings. Any other
            /// source type the base accepts is still reported as convertible.
            /// </summary>
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
            {
                return (source_type == typeof(string) || base.CanConvertFrom(context, source_type));
            }
        }

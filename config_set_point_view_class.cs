/*
 * Holds battery set points for editing in a property grid: warning, alarm and shutdown limits for
 * cell and board temperature, cell voltage, pack current and state of charge, plus float-charge
 * criteria and customer settings. The constructor loads a default for each value. Each public
 * property returns a protected backing field and clamps any value it is given to a fixed range
 * before storing it. Attributes from System.ComponentModel group, label, describe and hide the
 * properties in the grid. check_constraints then rejects one cross-property combination that the
 * per-property clamps cannot catch, and it does so by throwing an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Timers;
using OrderedPropertyGrid;

#region CONFIG SETPOINT PARSE

/// <summary>
/// The class-level PropertySorter converter is paired with the PropertyOrder number on each
/// property. Those numbers (10, 20, ...) are reused across categories and even repeat inside the
/// warnings category, so they only suggest a sequence among properties that share a category.
/// </summary>
[TypeConverter(typeof(OrderedPropertyGrid.PropertySorter))]
public class config_set_point_view_class
{
    /// <summary>
    /// Defaults are written in two styles. The first block assigns backing fields directly and so
    /// skips the setters' clamps. From c2_on_threshold_volt onward the assignments go through the
    /// properties and are clamped. Every default shown lies inside its setter's range, so both
    /// styles store the same value here. A new out-of-range default would be kept as-is in the
    /// first style but pulled to the nearest bound in the second.
    /// </summary>
    public config_set_point_view_class()
    {
        // Warning defaults are 55 and 80 for cell and board temperature, and 2800 and 3850 for the
        // low and high cell voltage warnings.
        _warn_limit_over_temp_battery = 55;
        _warn_limit_over_temp_pcba = 80;
        _warn_limit_critically_discharged = 2800;
        _warn_limit_over_volt = 3850;

        // Defaults are ordered per quantity. Cell temperature goes warning 55, alarm 60, shutdown
        // 70, and board temperature goes 80, 85, 90. High cell voltage goes 3850, 3900, 4000, and
        // low cell voltage runs downward 2800, 2300, 2000. The setters keep each value in range
        // but do not keep this order when values are edited.
        _alarm_limit_over_temp_battery = 60;
        _alarm_limit_over_temp_pcba = 85;
        _shutdown_limit_over_temp_battery = 70;
        _shutdown_limit_over_temp_pcba = 90;
        _alarm_limit_critically_discharged = 2300;
        _alarm_limit_over_volt = 3900;
        _shutdown_limit_over_volt = 4000;
        _shutdown_limit_under_volt = 2000;

        // Charge defaults are an end-of-main-charge limit of 3800 and two float criteria pairs:
        // 3400 with 10, and 3650 with 73. The stack voltage CAN scale factor defaults to 2.
        _end_main_charge_vcell_limit = 3800;
        _equalizing_charge_vcell_limit1 = 3400;
        _equalizing_charge_vcell_limit2 = 3650;
        _equalizing_charge_current_limit1 = 10;
        _equalizing_charge_current_limit2 = 73;
        _vstack_can_scale_factor = 2;

        // The insulation check interval defaults to 15 and the low state-of-charge warning to 20.
        _auto_insulation_check_interval = 15;
        _warn_limit_low_soc = 20;
        _soc_mismatch_warn_threshold = 30;
        _c2_off_threshold_volt = 3800;
        // Low-temperature defaults are ordered warning, alarm, shutdown: 5, -1, -5 for charge and
        // -5, -11, -15 for discharge. These go through sbyte setters, so they stay signed.
        c2_on_threshold_volt = 3750;
        warn_low_temp_threshold_charge = 5;
        warn_low_temp_threshold_discharge = -5;
        alarm_low_temp_threshold_charge = -1;
        alarm_low_temp_threshold_discharge = -11;
        shutdown_low_temp_threshold_charge = -5;
        shutdown_low_temp_threshold_discharge = -15;
        // Current thresholds rise from warning 100 to alarm 150 to shutdown 175, while the
        // durations are 20, 15 and 15.
        warn_current_threshold = 100;
        alarm_current_threshold = 150;
        shutdown_current_threshold = 175;
        warn_current_duration = 20;
        alarm_current_duration = 15;
        shutdown_current_duration = 15;
        // This property's setter has no clamp, so whatever enum value is assigned is stored
        // unchanged.
        customer_identifier_type = _CUSTOMER_IDENTIFIER_TYPE.VALENCE;
        // Target temperature and both PID settings default to zero and the pack identifier to 1.
        // All four are hidden from the grid by Browsable(false).
        target_temp = 0;
        pid_gain = 0;
        pid_period = 0;
        pack_id = 1;
    }

    #region SET POINT VARIABLE DECLARATION

    /// <summary>
    /// Backing fields are protected, so a derived class can write them directly and bypass the
    /// setters' clamps. Widths follow the ranges: byte for positive temperatures, percentages,
    /// small currents and durations, and ushort for millivolt and larger current values.
    /// </summary>
    protected byte _warn_limit_over_temp_battery;
    protected byte _warn_limit_over_temp_pcba;
    protected ushort _warn_limit_critically_discharged;
    protected ushort _warn_limit_over_volt;
    protected byte _warn_limit_low_soc;

    protected byte _alarm_limit_over_temp_battery;
    protected byte _alarm_limit_over_temp_pcba;
    protected byte _shutdown_limit_over_temp_battery;
    protected byte _shutdown_limit_over_temp_pcba;
    protected ushort _alarm_limit_critically_discharged;
    protected ushort _alarm_limit_over_volt;
    protected ushort _shutdown_limit_over_volt;
    protected ushort _shutdown_limit_under_volt;

    protected ushort _end_main_charge_vcell_limit;
    protected ushort _equalizing_charge_vcell_limit1;
    protected ushort _equalizing_charge_vcell_limit2;
    protected byte _equalizing_charge_current_limit1;
    protected byte _equalizing_charge_current_limit2;
    protected byte _vstack_can_scale_factor;
    protected byte _auto_insulation_check_interval;

    protected byte _soc_mismatch_warn_threshold;
    protected ushort _c2_off_threshold_volt;
    protected ushort _c2_on_threshold_volt;

    /// <summary>
    /// These low-temperature thresholds are sbyte because their ranges go below zero. The
    /// over-temperature fields above are byte and cannot hold a negative value.
    /// </summary>
    protected sbyte _warn_low_temp_threshold_charge;
    protected sbyte _warn_low_temp_threshold_discharge;
    protected sbyte _alarm_low_temp_threshold_charge;
    protected sbyte _alarm_low_temp_threshold_discharge;
    protected sbyte _shutdown_low_temp_threshold_charge;
    protected sbyte _shutdown_low_temp_threshold_discharge;

    protected ushort _warn_current_threshold;
    protected ushort _alarm_current_threshold;
    protected ushort _shutdown_current_threshold;

    protected byte _warn_current_duration;
    protected byte _alarm_current_duration;
    protected byte _shutdown_current_duration;

    /// <summary>
    /// This field backs customer_identifier_type, which the grid shows as read-only.
    /// </summary>
    protected _CUSTOMER_IDENTIFIER_TYPE _type_of_customer_identifier;

    /// <summary>
    /// These are signed 16-bit fields for target temperature and the PID settings. pack_id below is
    /// unsigned 16-bit.
    /// </summary>
    protected Int16 _target_temp;
    protected Int16 _pid_gain;
    protected Int16 _pid_period;
    protected ushort _pack_id;
    #endregion

    #region SETPOINT CATEGORY-1 :-WARNINGS:
    /// <summary>
    /// Each set-point property follows this pattern. The getter returns the field. The setter
    /// raises a value at or below the lower bound to that bound, lowers a value above the upper
    /// bound to that bound, then stores it. Here, 40 becomes 45, 58 is kept and 61 becomes 60, so
    /// an out-of-range entry is silently adjusted rather than rejected.
    /// </summary>
    [Category("8.1 Set Points - Warnings")]
    [DisplayName("Cell Over Temp Warning")]
    [Description("Cell temperature limit for warning condition (45 to 60 degree C)")]
    [OrderedPropertyGrid.PropertyOrder(10)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter01))]
    public byte warn_limit_over_temp_battery
    {
        get
        {
            return _warn_limit_over_temp_battery;
        }

        set
        {
            // Comparing with <= instead of < only decides which branch handles exactly 45; the
            // stored result is 45 either way.
            if (value <= 45) { value = 45; }
            if (value > 60) { value = 60; }
            _warn_limit_over_temp_battery = value;
        }
    }

    [Category("8.1 Set Points - Warnings")]
    [DisplayName("PCBA Over Temp Warning")]
    [Description("PCBA temperature limit for warning condition (75 to 85 degree C)")]
    [OrderedPropertyGrid.PropertyOrder(20)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter02))]
    public byte warn_limit_over_temp_pcba
    {
        get
        {
            return _warn_limit_over_temp_pcba;
        }

        set
        {
            // The range is 75 to 85, which overlaps the board alarm range of 80 to 85.
            // check_constraints compares only the cell temperature pair, so the order of board
            // warning and board alarm is not checked.
            if (value <= 75) { value = 75; }
            if (value > 85) { value = 85; }
            _warn_limit_over_temp_pcba = value;
        }
    }

    [Category("8.1 Set Points - Warnings")]
    [DisplayName("Cell Critically Discharged Warning")]
    [Description("Cell Critically discharged warning condition (2200 - 3200 mV)")]
    [OrderedPropertyGrid.PropertyOrder(30)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter03))]
    public ushort warn_limit_critically_discharged
    {
        get
        {
            return _warn_limit_critically_discharged;
        }

        set
        {
            // Example: 1500 becomes 2200 and 3300 becomes 3200. The ushort type also rules out
            // negative entries before the clamp runs.
            if (value <= 2200) { value = 2200; }
            if (value > 3200) { value = 3200; }
            _warn_limit_critically_discharged = value;

        }
    }

    [Category("8.1 Set Points - Warnings")]
    [DisplayName("Cell Over Voltage Warning")]
    [Description("Cell Voltage limit for warning condition (3700 - 3900 mV)")]
    [OrderedPropertyGrid.PropertyOrder(40)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter04))]
    public ushort warn_limit_over_volt
    {
        get
        {
            return _warn_limit_over_volt;
        }

        set
        {
            // This 3700 to 3900 range overlaps the alarm range of 3800 to 4000, so both setters
            // accept an equal warning and alarm voltage, and no check compares them.
            if (value <= 3700) { value = 3700; }
            if (value > 3900) { value = 3900; }
            _warn_limit_over_volt = value;
        }
    }

    [Category("8.1 Set Points - Warnings")]
    [DisplayName("Low SOC Warning")]
    [Description("Low SOC Warning Condition (5 - 95%)")]
    [OrderedPropertyGrid.PropertyOrder(80)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter05))]
    public byte warn_limit_low_soc
    {
        get
        {
            return _warn_limit_low_soc;
        }

        set
        {
            // The percentage is clamped to 5 through 95, so 0 becomes 5 and 100 becomes 95.
            if (value <= 5) { value = 5; }
            if (value > 95) { value = 95; }
            _warn_limit_low_soc = value;
        }
    }

    #endregion

    #region SETPOINT CATEGORY-2 :-ALARMS:
    /// <summary>
    /// The range 60 to 65 shares the value 60 with the cell warning range of 45 to 60. If both are
    /// set to 60, check_constraints throws, because it rejects an alarm at or below the warning.
    /// </summary>
    [Category("8.2 Set Points - Alarms")]
    [DisplayName("Cell Over Temp Alarm")]
    [Description("Cell temperature limit for alarm condition (60 to 65 degree C).\r\nResults in Opening Contactor.")]
    [OrderedPropertyGrid.PropertyOrder(10)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter06))]
    public byte alarm_limit_over_temp_battery
    {
        get
        {
            return _alarm_limit_over_temp_battery;
        }

        set
        {
            if (value <= 60) { value = 60; }
            if (value > 65) { value = 65; }
            _alarm_limit_over_temp_battery = value;

        }
    }

    [Category("8.2 Set Points - Alarms")]
    [DisplayName("PCBA Over Temp Alarm")]
    [Description("PCBA temperature limit for alarm condition (80 to 85 degree C).\r\nResults in Opening Contactor.")]
    [OrderedPropertyGrid.PropertyOrder(20)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter07))]
    public byte alarm_limit_over_temp_pcba
    {
        get
        {
            return _alarm_limit_over_temp_pcba;
        }

        set
        {
            // Board alarm values are clamped to 80 through 85, so 90 becomes 85. The default of 85
            // sits at the upper bound.
            if (value <= 80) { value = 80; }
            if (value > 85) { value = 85; }
            _alarm_limit_over_temp_pcba = value;
        }
    }

    [Category("8.2 Set Points - Alarms")]
    [DisplayName("Cell Critically Discharged Alarm")]
    [Description("Cell Critically discharged alarm condition (2100 - 2400 mV).\r\nResults in Opening Contactor.")]
    [OrderedPropertyGrid.PropertyOrder(30)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter10))]
    public ushort alarm_limit_critically_discharged
    {
        get
        {
            return _alarm_limit_critically_discharged;
        }

        set
        {
            // This 2100 to 2400 range overlaps the warning range of 2200 to 3200 between 2200 and
            // 2400, so the alarm can be set equal to the warning.
            if (value <= 2100) { value = 2100; }
            if (value > 2400) { value = 2400; }
            _alarm_limit_critically_discharged = value;
        }
    }

    [Category("8.2 Set Points - Alarms")]
    [DisplayName("Cell Over Voltage Alarm")]
    [Description("Cell Voltage limit for alarm condition (3800 - 4000 mV).\r\nResults in Opening Contactor.")]
    [OrderedPropertyGrid.PropertyOrder(35)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter12))]
    public ushort alarm_limit_over_volt
    {
        get
        {
            return _alarm_limit_over_volt;
        }

        set
        {
            if (value <= 3800) { value = 3800; }
            if (value > 4000) { value = 4000; }
            _alarm_limit_over_volt = value;

        }
    }

    /// <summary>
    /// Browsable(false) hides this property from the grid. The constructor and other code can still
    /// set it, and the clamp applies: 50 becomes 100 and 5000 becomes 3000. It shares converter
    /// type StringSourceConverter30 with shutdown_current_threshold.
    /// </summary>
    [Category("8.2 Set Points - Alarms")]
    [DisplayName("Current Alarm")]
    [Description("Alarm Pack Current threshold 100 - 3000A")]
    [OrderedPropertyGrid.PropertyOrder(60)]
    [ReadOnly(false)]
    [Browsable(false)]
    [TypeConverter(typeof(StringSourceConverter30))]
    public ushort alarm_current_threshold
    {
        get
        {
            return _alarm_current_threshold;
        }

        set
        {
            if (value <= 100) { value = 100; }
            if (value > 3000) { value = 3000; }
            _alarm_current_threshold = value;
        }
    }

    [Category("8.2 Set Points - Alarms")]
    [DisplayName("Current Alarm Duration")]
    [Description("Alarm Pack Current duration 3 - 250 seconds")]
    [OrderedPropertyGrid.PropertyOrder(70)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter31))]
    [Browsable(false)]
    public byte alarm_current_duration
    {
        get
        {
            return _alarm_current_duration;
        }

        set
        {
            // Durations are clamped to 3 through 250, so 0 becomes 3 and the byte maximum of 255
            // becomes 250. The same rule is used by the warning and shutdown durations.
            if (value <= 3) { value = 3; }
            if (value > 250) { value = 250; }
            _alarm_current_duration = value;
        }
    }

    [Category("8.2 Set Points - Alarms")]
    [DisplayName("Low Temperature Alarm - Charge")]
    [Description("Low Temperature Alarm - Charge Threshold (-2 to 2 C)")]
    [OrderedPropertyGrid.PropertyOrder(40)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter25))]
    [Browsable(false)]
    public sbyte alarm_low_temp_threshold_charge
    {
        get
        {
            return _alarm_low_temp_threshold_charge;
        }

        set
        {
            // Signed clamp: -10 becomes -2 and 5 becomes 2. The constructor default of -1 lies
            // inside the range.
            if (value <= (-2)) { value = -2; }
            if (value > 2) {value = 2; }
            _alarm_low_temp_threshold_charge = value;
        }
    }

    [Category("8.2 Set Points - Alarms")]
    [DisplayName("Low Temperature Alarm - Discharge")]
    [Description("Low Temperature Alarm  - Discharge Threshold (-11 to -5 C)")]
    [OrderedPropertyGrid.PropertyOrder(50)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter26))]
    [Browsable(false)]
    public sbyte alarm_low_temp_threshold_discharge
    {
        get
        {
            return _alarm_low_temp_threshold_discharge;
        }

        set
        {
            // Both bounds are negative, so a value of 0 is pulled down to -5 and -20 is raised to
            // -11.
            if (value <= (-11)) { value = -11; }
            if (value > (-5)) { value = -5; }
            _alarm_low_temp_threshold_discharge = value;
        }
    }
    #endregion
    #region SETPOINT CATEGORY-3 :-SHUTDOWN:
    [Category("8.3 Set Points - Shutdown")]
    [DisplayName("Cell Over Temp Shutdown")]
    [Description("Cell temperature limit for shutdown condition (60 to 70 degree C).\r\nResults in Opening Contactor.")]
    [OrderedPropertyGrid.PropertyOrder(10)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter08))]
    public byte shutdown_limit_over_temp_battery
    {
        get
        {
            return _shutdown_limit_over_temp_battery;
        }

        set
        {
            // This 60 to 70 range overlaps the cell alarm range of 60 to 65. No code compares
            // shutdown with alarm, so a shutdown value below the alarm value is accepted.
            if (value <= 60) { value = 60; }
            if (value > 70) { value = 70; }
            _shutdown_limit_over_temp_battery = value;
        }
    }

    [Category("8.3 Set Points - Shutdown")]
    [DisplayName("PCBA Over Temp Shutdown")]
    [Description("PCBA temperature limit for shutdown condition (85 to 90 degree C).\r\nResults in Opening Contactor.")]
    [OrderedPropertyGrid.PropertyOrder(20)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter09))]
    public byte shutdown_limit_over_temp_pcba
    {
        get
        {
            return _shutdown_limit_over_temp_pcba;
        }

        set
        {
            if (value <= 85) { value = 85; }
            if (value > 90) { value = 90; }
            _shutdown_limit_over_temp_pcba = value;
        }
    }

    [Category("8.3 Set Points - Shutdown")]
    [DisplayName("Cell Critically Discharged Shutdown")]
    [Description("Cell Under Voltage limit for shutdown condition (2000 - 2200 mV).\r\nResults in Opening Contactor.")]
    [OrderedPropertyGrid.PropertyOrder(25)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter11))]
    public ushort shutdown_limit_under_volt
    {
        get
        {
            return _shutdown_limit_under_volt;
        }

        set
        {
            // The range is 2000 to 2200, and the constructor's default of 2000 sits at the lower
            // bound. The range overlaps the alarm range of 2100 to 2400.
            if (value <= 2000) { value = 2000; }
            if (value > 2200) { value = 2200; }
            _shutdown_limit_under_volt = value;
        }
    }

    [Category("8.3 Set Points - Shutdown")]
    [DisplayName("Cell Over Voltage Shutdown")]
    [Description("Cell Voltage limit for shutdown condition (3900 - 4200 mV).\r\nResults in Opening Contactor.")]
    [OrderedPropertyGrid.PropertyOrder(30)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter13))]
    public ushort shutdown_limit_over_volt
    {
        get
        {
            return _shutdown_limit_over_volt;
        }

        set
        {
            // The range is 3900 to 4200. The default of 4000 lies above the default alarm of 3900,
            // but a shutdown as low as 3900 can coexist with an alarm as high as 4000.
            if (value <= 3900) { value = 3900; }
            if (value > 4200) { value = 4200; }
            _shutdown_limit_over_volt = value;
        }
    }

    [Category("8.3 Set Points - Shutdown")]
    [DisplayName("Current Shutdown")]
    [Description("Shutdown Pack Current threshold 100 - 3000A")]
    [OrderedPropertyGrid.PropertyOrder(60)]
    [ReadOnly(false)]
    [Browsable(false)]
    [TypeConverter(typeof(StringSourceConverter30))]
    public ushort shutdown_current_threshold
    {
        get
        {
            return _shutdown_current_threshold;
        }

        set
        {
            // The clamp is the same as alarm_current_threshold, 100 to 3000, and the default is
            // 175.
            if (value <= 100) { value = 100; }
            if (value > 3000) { value = 3000; }
            _shutdown_current_threshold = value;
        }
    }

    [Category("8.3 Set Points - Shutdown")]
    [DisplayName("Current Shutdown Duration")]
    [Description("Shutdown Pack Current duration 3 - 250 seconds")]
    [OrderedPropertyGrid.PropertyOrder(70)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter31))]
    [Browsable(false)]
    public byte shutdown_current_duration
    {
        get
        {
            return _shutdown_current_duration;
        }

        set
        {
            if (value <= 3) { value = 3; }
            if (value > 250) { value = 250; }
            _shutdown_current_duration = value;
        }
    }

    [Category("8.3 Set Points - Shutdown")]
    [DisplayName("Low Temperature Shutdown - Charge")]
    [Description("Low Temperature Shutdown - Charge Threshold (-5 to -3 C)")]
    [OrderedPropertyGrid.PropertyOrder(40)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter27))]
    [Browsable(false)]
    public sbyte shutdown_low_temp_threshold_charge
    {
        get
        {
            return _shutdown_low_temp_threshold_charge;
        }

        set
        {
            // Range -5 to -3. The alarm charge range of -2 to 2 lies entirely above it, so any
            // stored charge alarm is higher than any stored charge shutdown.
            if (value <= -5) { value = -5; }
            if (value > (-3)) { value = -3; }
            _shutdown_low_temp_threshold_charge = value;
        }
    }

    [Category("8.3 Set Points - Shutdown")]
    [DisplayName("Low Temperature Shutdown - Discharge")]
    [Description("Low Temperature Shutdown - Discharge Threshold (-15 to -10 C)")]
    [OrderedPropertyGrid.PropertyOrder(50)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter28))]
    [Browsable(false)]
    public sbyte shutdown_low_temp_threshold_discharge
    {
        get
        {
            return _shutdown_low_temp_threshold_discharge;
        }

        set
        {
            // Range -15 to -10. It overlaps the discharge alarm range of -11 to -5 at -11 and -10,
            // so for discharge the alarm and shutdown can be equal.
            if (value <= (-15)) { value = -15; }
            if (value > (-10)) { value = -10; }
            _shutdown_low_temp_threshold_discharge = value;
        }
    }

    #endregion

    #region SETPOINT CATEGORY-4 :-GENERAL


    /// <summary>
    /// The range is 3700 to 3800. The constructor's default of 3800 is already at the upper bound,
    /// so this limit can only be lowered.
    /// </summary>
    [Category("8. Set Points - General")]
    [DisplayName("End Main Charge Limit")]
    [Description("Cell Voltage limit for end of main charge (3700 - 3800 mV)")]
    [OrderedPropertyGrid.PropertyOrder(50)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter14))]
    public ushort end_main_charge_vcell_limit
    {
        get
        {
            return _end_main_charge_vcell_limit;
        }

        set
        {
            if (value <= 3700) { value = 3700; }
            if (value > 3800) { value = 3800; }
            _end_main_charge_vcell_limit = value;
        }
    }

    [Category("8. Set Points - General")]
    [DisplayName("Float Charge Cell Voltage Criteria 1")]
    [Description("Cell Voltage limit for switching to Float Charge - Criteria 1 (3400 - 3500 mV)")]
    [OrderedPropertyGrid.PropertyOrder(10)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter15))]
    public ushort equalizing_charge_vcell_limit1
    {
        get
        {
            return _equalizing_charge_vcell_limit1;
        }

        set
        {
            // Criteria 1 voltage is 3400 to 3500 and criteria 2 is 3500 to 3700. The ranges meet
            // only at 3500, so criteria 1 never exceeds criteria 2.
            if (value <= 3400) { value = 3400; }
            if (value > 3500) { value = 3500; }
            _equalizing_charge_vcell_limit1 = value;
        }
    }

    [Category("8. Set Points - General")]
    [DisplayName("Float Charge Cell Current Criteria 1")]
    [Description("Cell Current limit for switching to Float Charge - Criteria 1 (10 - 20 mA)")]
    [OrderedPropertyGrid.PropertyOrder(20)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter16))]
    public byte equalizing_charge_current_limit1
    {
        get
        {
            return _equalizing_charge_current_limit1;
        }

        set
        {
            // Criteria 1 current is clamped to 10 through 20. Criteria 2, at 70 through 75, is
            // always higher.
            if (value <= 10) { value = 10; }
            if (value > 20) { value = 20; }
            _equalizing_charge_current_limit1 = value;
        }
    }

    [Category("8. Set Points - General")]
    [DisplayName("Float Charge Cell Voltage Criteria 2")]
    [Description("Cell Voltage limit for switching to Float Charge - Criteria 2 (3500 - 3700 mV)")]
    [OrderedPropertyGrid.PropertyOrder(30)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter17))]
    public ushort equalizing_charge_vcell_limit2
    {
        get
        {
            return _equalizing_charge_vcell_limit2;
        }

        set
        {
            if (value <= 3500) { value = 3500; }
            if (value > 3700) { value = 3700; }
            _equalizing_charge_vcell_limit2 = value;
        }
    }

    [Category("8. Set Points - General")]
    [DisplayName("Float Charge Cell Current Criteria 2")]
    [Description("Cell Current limit for switching to Float Charge - Criteria 2 (70 - 75 mA)")]
    [OrderedPropertyGrid.PropertyOrder(40)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter18))]
    public byte equalizing_charge_current_limit2
    {
        get
        {
            return _equalizing_charge_current_limit2;
        }

        set
        {
            if (value <= 70) { value = 70; }
            if (value > 75) { value = 75; }
            _equalizing_charge_current_limit2 = value;
        }
    }

    /// <summary>
    /// This property uses BmsCountConverter rather than a StringSourceConverter and has no ReadOnly
    /// attribute, which leaves it editable because ReadOnly defaults to false. The clamp is 1 to 4,
    /// so 0 becomes 1 and 9 becomes 4.
    /// </summary>
    [Category("8. Set Points - General")]
    [DisplayName("CAN Scale Factor for Stack Voltage")]
    [Description("To extend the reported voltage for higher voltage systems \r\n1V/bit to 4V/bit(1 to 4)")]
    [OrderedPropertyGrid.PropertyOrder(60)]
    [TypeConverter(typeof(BmsCountConverter))]
    public byte vstack_can_scale_factor
    {
        get
        {
            return _vstack_can_scale_factor;
        }

        set
        {
            if (value <= 1) { value = 1; }
            if (value > 4) { value = 4; }
            _vstack_can_scale_factor = value;
        }
    }

    [Category("8. Set Points - General")]
    [DisplayName("Auto Insulation Check Interval")]
    [Description("Auto Insulation Check Interval 5 - 60 minutes")]
    [OrderedPropertyGrid.PropertyOrder(70)]
    [TypeConverter(typeof(StringSourceConverter19))]
    public byte auto_insulation_check_interval
    {
        get
        {
            return _auto_insulation_check_interval;
        }

        set
        {
            // The interval is clamped to 5 through 60, so 0 becomes 5 and 90 becomes 60.
            if (value <= 5) { value = 5; }
            if (value > 60) { value = 60; }
            _auto_insulation_check_interval = value;
        }
    }

    [Category("8. Set Points - General")]
    [DisplayName("C2 Off Threshold")]
    [Description("C2 Off Threshold (3800 - 3900 mV)")]
    [OrderedPropertyGrid.PropertyOrder(80)]
    [ReadOnly(false)]
    [Browsable(false)]
    [TypeConverter(typeof(StringSourceConverter21))]
    public ushort c2_off_threshold_volt
    {
        get
        {
        return _c2_off_threshold_volt;
        }
        
        set
        {
            // The off range of 3800 to 3900 lies entirely above the on range of 3650 to 3750.
            // Whatever values are stored, off is at least 50 above on. The defaults of 3800 and
            // 3750 give exactly that 50 gap.
            if(value<=3800) {value=3800;}
            if(value>3900) {value=3900;}
            _c2_off_threshold_volt=value;
        }
    }

    [Category("8. Set Points - General")]
    [DisplayName("C2 On Threshold")]
    [Description("C2 On Threshold (3650 - 3750 mV)")]
    [OrderedPropertyGrid.PropertyOrder(90)]
    [ReadOnly(false)]
    [Browsable(false)]
    [TypeConverter(typeof(StringSourceConverter22))]
    public ushort c2_on_threshold_volt
    {
        get
        {
            return _c2_on_threshold_volt;
        }
        set
        {
            if(value<=3650) { value=3650;}
            if(value>3750) {value=3750;}
            _c2_on_threshold_volt=value;
        }
    }
    #endregion
    #region SETPOINT CATEGORY-6 :-SOC_ADVANCE_SETTING
    /// <summary>
    /// This property sits in the warnings category of the grid and is hidden there. The percentage
    /// is clamped to 5 through 35, so 40 becomes 35.
    /// </summary>
    [Category("8.1 Set Points - Warnings")]
    [DisplayName("SOC Mismatch Warning")]
    [Description("SOC Mismatch Warning Threshold (5 - 35%)")]
    [OrderedPropertyGrid.PropertyOrder(90)]
    [ReadOnly(false)]
    [Browsable(false)]
    [TypeConverter(typeof(StringSourceConverter20))]
    public byte soc_mismatch_warn_threshold
    {
        get
        {
            return _soc_mismatch_warn_threshold;
        }

        set
        {
            if (value <= 5) { value = 5; }
            if (value > 35) { value = 35; }
            _soc_mismatch_warn_threshold = value;
        }
    }
    #endregion

    #region SETPOINT CATEGORY-7 :-LOW_TEMPERATURE_CHARGING
    [Category("8.1 Set Points - Warnings")]
    [DisplayName("Low Temperature Warning - Charge")]
    [Description("Low Temperature Warning - Charge Threshold (2 to 9 C)")]
    [OrderedPropertyGrid.PropertyOrder(40)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter23))]
    [Browsable(false)]
    public sbyte warn_low_temp_threshold_charge
    {
        get
        {
            return _warn_low_temp_threshold_charge;
        }

        set
        {
            // The range is 2 to 9. Together with the charge alarm range of -2 to 2, any stored
            // charge warning is at or above the charge alarm, and the two meet only at 2.
            if (value <= 2) { value = 2; }
            if (value > 9) { value = 9; }
            _warn_low_temp_threshold_charge = value;
        }
    }

    [Category("8.1 Set Points - Warnings")]
    [DisplayName("Low Temperature Warning - Discharge")]
    [Description("Low Temperature Warning - Discharge Threshold (-5 to 1 C)")]
    [OrderedPropertyGrid.PropertyOrder(50)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter24))]
    [Browsable(false)]
    public sbyte warn_low_temp_threshold_discharge
    {
        get
        {
            return _warn_low_temp_threshold_discharge;
        }

        set
        {
            // The range is -5 to 1. It meets the discharge alarm range of -11 to -5 only at -5, so
            // the discharge warning is never below the discharge alarm.
            if (value <= (-5)) { value = -5; }
            if (value > 1) { value = 1; }
            _warn_low_temp_threshold_discharge = value;
        }
    }
    #endregion
    #region SETPOINT CATEGORY-9 : TARGET_PID_SETTING

    /// <summary>
    /// These signed 16-bit settings are hidden from the grid. Each defaults to zero in the
    /// constructor and shares converter type StringSourceConverter32.
    /// </summary>
    [Category("9. Customer Specific Settings")]
    [DisplayName("Target Temperature in degrees (C)")]
    [Description("Target Temp -32768 to 32767 C")]
    [OrderedPropertyGrid.PropertyOrder(20)]
    [Browsable(false)]
    [TypeConverter(typeof(StringSourceConverter32))]
    public Int16 target_temp
    {
        get
        {
            return _target_temp;
        }

        set
        {
            if (value <= (-32768)) { value = (-32768); }
            if (value > 32767) { value = 32767; }
            _target_temp = value;
        }
    }

    [Category("9. Customer Specific Settings")]
    [DisplayName("PID Gain")]
    [Description("PID Gain -32768 to 32767 (Scaling Factor)")]
    [OrderedPropertyGrid.PropertyOrder(30)]
    [Browsable(false)]
    [TypeConverter(typeof(StringSourceConverter32))]
    public Int16 pid_gain
    {
        get
        {
            return _pid_gain;
        }

        set
        {
            if (value <= (-32768)) { value = (-32768); }
            if (value > 32767) { value = 32767; }
            _pid_gain = value;
        }
    }

    [Category("9. Customer Specific Settings")]
    [DisplayName("PID Period")]
    [Description("PID Period -32768 to 32767 Sec (Scaling Factor)")]
    [OrderedPropertyGrid.PropertyOrder(40)]
    [Browsable(false)]
    [TypeConverter(typeof(StringSourceConverter32))]
    public Int16 pid_period
    {
        get
        {
            return _pid_period;
        }

        set
        {
            if (value <= (-32768)) { value = (-32768); }
            if (value > 32767) { value = 32767; }
            _pid_period = value;
        }
    }

    /// <summary>
    /// This is unsigned and hidden from the grid, with a default of 1 set in the constructor.
    /// </summary>
    [Category("9. Customer Specific Settings")]
    [DisplayName("Pack Identifier")]
    [Description("Pack Identifier 0-65535")]
    [OrderedPropertyGrid.PropertyOrder(50)]
    [Browsable(false)]
    [TypeConverter(typeof(StringSourceConverter33))]
    public ushort pack_id
    {
        get
        {
            return _pack_id;
        }

        set
        {
            if (value <= 0) { value = 0; }
            if (value > 65535) { value = 65535; }
            _pack_id = value;
        }
    }
    #endregion

    #region SETPOINT CATEGORY-8 : CURRENT_DURATIONS
    [Category("8.1 Set Points - Warnings")]
    [DisplayName("Current Warning")]
    [Description("Warning Pack Current threshold 50 - 3000A ")]
    [OrderedPropertyGrid.PropertyOrder(60)]
    [ReadOnly(false)]
    [Browsable(false)]
    [TypeConverter(typeof(StringSourceConverter29))]
    public ushort warn_current_threshold
    {
        get
        {
            return _warn_current_threshold;
        }

        set
        {
            // The warning current floor is 50, lower than the floor of 100 for alarm and shutdown.
            // The upper bound of 3000 is the same for all three.
            if (value <= 50) { value = 50; }
            if (value > 3000) { value = 3000; }
            _warn_current_threshold = value;
        }
    }

    [Category("8.1 Set Points - Warnings")]
    [DisplayName("Current Warning Duration")]
    [Description("Warning Pack Current duration 3 - 250 seconds")]
    [OrderedPropertyGrid.PropertyOrder(70)]
    [ReadOnly(false)]
    [TypeConverter(typeof(StringSourceConverter31))]
    [Browsable(false)]
    public byte warn_current_duration
    {
        get
        {
            return _warn_current_duration;
        }

        set
        {
            if (value <= 3) { value = 3; }
            if (value > 250) { value = 250; }
            _warn_current_duration = value;

        }
    }
    #endregion

    #region SETPOINT CATEGORY-11 : CUSTOMER IDENTIFIER
    /// <summary>
    /// ReadOnly(true) makes the grid show this value without allowing edits. The public setter
    /// still accepts assignments from code, as the constructor does.
    /// </summary>
    [Category("9. Customer Specific Settings")]
    [DisplayName("Customer Identifier")]
    [Description("Customer Identifier - VALENCE or Specific Customer")]
    [OrderedPropertyGrid.PropertyOrder(10)]
    [ReadOnly(true)]
    public _CUSTOMER_IDENTIFIER_TYPE customer_identifier_type
    {
        get
        {
            return _type_of_customer_identifier;
        }
        set
        {
            _type_of_customer_identifier = value;
        }
    }
    #endregion

    /// <summary>
    /// This method compares the cell over-temperature alarm with the cell warning and throws when
    /// the alarm is not strictly higher; otherwise it returns without effect. With the defaults of
    /// 60 and 55 it passes. The setters keep the alarm at 60 or more and the warning at 60 or less,
    /// so the only failing pair is both at 60. It is virtual, so an override in a derived class
    /// replaces this check.
    /// </summary>
    public virtual void check_constraints()
    {
        // These locals are bytes to match the temperature properties. lo_val and hi_val exist only
        // to fill the message text.
        byte alarm_set = 0, warn_set = 0;
        byte hi_val = 0, lo_val = 0;
        // The builder holds a single message, which is appended once and then thrown, so the
        // initial capacity of 1000 only sizes that one string.
        System.Text.StringBuilder strbld = new System.Text.StringBuilder("", 1000);
        
        alarm_set = alarm_limit_over_temp_battery;
        warn_set = warn_limit_over_temp_battery;
        // The test is <= rather than <, so equal values fail as well: an alarm of 60 with a
        // warning of 60 throws.
        if (alarm_set <= warn_set)
        {
            lo_val = alarm_set;
            hi_val = warn_set;
            strbld.Append(string.Format("VIRTUAL FN:  Cell Over Temp alarm ({0}) <= Cell Over Temp Warning ({1})\r\n", lo_val, hi_val));
            // The method throws a plain System.Exception instead of returning a status. A caller
            // that wants to continue must catch it, and a handler catching only a narrower
            // exception type will not see it.
            throw new System.Exception(strbld.ToString());
        }
    }
}
#endregion

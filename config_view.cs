/*
 * Exposes battery set points to a property grid through two view classes derived from
 * config_set_point_view_class, and adds a small key_class that pairs two unsigned values.
 * Attributes on each browsable property set its grid category, label, description, converter and
 * order. Each setter clamps the incoming value into a fixed range before it writes the backing
 * field. check_constraints then reads the stored fields and checks that warning, alarm and
 * shutdown limits are ordered, gathering every violation into one message behind a single thrown
 * Exception.
 */
using System;
using System.ComponentModel;
using System.Text;
using OrderedPropertyGrid;


    /// <summary>
    /// Holds two public unsigned values side by side and has no behaviour beyond its constructor.
    /// </summary>
    public class key_class
    {

        public key_class(uint parsed_can_id, uint bms_number)
        {
            this.parsed_can_id = parsed_can_id;
            // The second constructor argument, bms_number, is stored in data rather than in a
            // field of its own name.
            this.data = bms_number;
        }
        public uint parsed_can_id;
        public uint data;
    }
    /// <summary>
    /// The PropertySorter converter on the class works with the PropertyOrder values to order
    /// entries inside each grid category. Two properties can share an order number when their
    /// categories differ, as soc_mismatch_warn_threshold and c2_on_threshold_volt both use 90.
    /// </summary>
    [TypeConverter(typeof(PropertySorter))]
    public class config_set_point_view_class_std
        :
        config_set_point_view_class
    {
        /// <summary>
        /// Sets this view's customer identifier type and seeds target temperature, PID gain, PID
        /// period and pack identifier with 10 each. This class declares no property of its own for
        /// any of those four.
        /// </summary>
        public config_set_point_view_class_std()
        {
            _type_of_customer_identifier = _CUSTOMER_IDENTIFIER_TYPE.VALENCE;
            _target_temp = 10;
            _pid_gain = 10;
            _pid_period = 10;
            _pack_id = 10;
        }

        /// <summary>
        /// SOC mismatch warning, a byte clamped to 5..35 percent. The setter clamps rather than
        /// rejects, so out-of-range grid input is silently corrected.
        /// </summary>
        [Browsable(true)]
        [Description("SOC Mismatch Warning Threshold (5 - 35%)")]
        [DisplayName("SOC Mismatch Warning")]
        [TypeConverter(typeof(StringSourceConverter20))]
        [ReadOnly(false)]
        [PropertyOrder(90)]
        [Category("8.1 Set Points - Warnings")]
        public byte soc_mismatch_warn_threshold
        {
            get
            {
                return _soc_mismatch_warn_threshold;
            }
            set
            {
                // Example: 3 becomes 5, 40 becomes 35, and 20 is stored as given. Because the
                // lower test is <=, an input of exactly 5 is just reassigned to itself.
                if (value <= 5)
                {
                    value = 5;
                }
                else if (value > 35)
                {
                    value = 35;
                }
                _soc_mismatch_warn_threshold = value;
            }
        }

        /// <summary>
        /// C2 off threshold, 3800..3900 mV, listed before C2 On in category 8 (order 80 against
        /// 90). check_constraints has no C2 pair, but the clamp ranges do not overlap, so a stored
        /// off value is always at least 50 mV above a stored on value (3800 against 3750).
        /// </summary>
        [ReadOnly(false)]
        [DisplayName("C2 Off Threshold")]
        [PropertyOrder(80)]
        [Category("8. Set Points - General")]
        [TypeConverter(typeof(StringSourceConverter21))]
        [Description("C2 Off Threshold (3800 - 3900 mV)")]
        [Browsable(true)]
        public UInt16 c2_off_threshold_volt
        {
            get
            {
                return _c2_off_threshold_volt;
            }
            set
            {
                // Example: 3700 is raised to 3800, and 4000 is lowered to 3900.
                if (value <= 3800)
                {
                    value = 3800;
                }
                else if (value > 3900)
                {
                    value = 3900;
                }
                _c2_off_threshold_volt = value;
            }
        }

        [TypeConverter(typeof(StringSourceConverter22))]
        [PropertyOrder(90)]
        [Category("8. Set Points - General")]
        [DisplayName("C2 On Threshold")]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("C2 On Threshold (3650 - 3750 mV)")]
        public UInt16 c2_on_threshold_volt
        {
            get
            {
                return _c2_on_threshold_volt;
            }
            set
            {
                // Example: 3600 becomes 3650, and 3760 becomes 3750.
                if (value <= 3650)
                {
                    value = 3650;
                }
                else if (value > 3750)
                {
                    value = 3750;
                }
                _c2_on_threshold_volt = value;
            }
        }


        /// <summary>
        /// Low-temperature charge warning, a signed byte clamped to 2..9 C. check_constraints
        /// requires the charge alarm to be strictly below this value.
        /// </summary>
        [TypeConverter(typeof(StringSourceConverter23))]
        [Browsable(true)]
        [Description("Low Temperature Warning - Charge Threshold (2 to 9 C)")]
        [ReadOnly(false)]
        [PropertyOrder(40)]
        [Category("8.1 Set Points - Warnings")]
        [DisplayName("Low Temperature Warning - Charge")]
        public SByte warn_low_temp_threshold_charge
        {
            get
            {
                return _warn_low_temp_threshold_charge;
            }
            set
            {
                // Example: 0 becomes 2, and 12 becomes 9.
                if (value <= 2)
                {
                    value = 2;
                }
                else if (value > 9)
                {
                    value = 9;
                }
                _warn_low_temp_threshold_charge = value;
            }
        }

        /// <summary>
        /// Low-temperature discharge warning, clamped to -5..1 C. It sits above the discharge alarm
        /// range and shares only the value -5 with it.
        /// </summary>
        [DisplayName("Low Temperature Warning - Discharge")]
        [Description("Low Temperature Warning - Discharge Threshold (-5 to 1 C)")]
        [Category("8.1 Set Points - Warnings")]
        [TypeConverter(typeof(StringSourceConverter24))]
        [PropertyOrder(50)]
        [ReadOnly(false)]
        [Browsable(true)]
        public SByte warn_low_temp_threshold_discharge
        {
            get
            {
                return _warn_low_temp_threshold_discharge;
            }
            set
            {
                // Example: -8 becomes -5, and 4 becomes 1.
                if (value <= -5)
                {
                    value = -5;
                }
                else if (value > 1)
                {
                    value = 1;
                }
                _warn_low_temp_threshold_discharge = value;
            }
        }

        /// <summary>
        /// Low-temperature charge alarm, clamped to -2..2 C. That places it between the charge
        /// shutdown range (-5..-3) and the charge warning range (2..9).
        /// </summary>
        [DisplayName("Low Temperature Alarm - Charge")]
        [ReadOnly(false)]
        [TypeConverter(typeof(StringSourceConverter25))]
        [Browsable(true)]
        [PropertyOrder(40)]
        [Category("8.2 Set Points - Alarms")]
        [Description("Low Temperature Alarm - Charge Threshold (-2 to 2 C)")]
        public SByte alarm_low_temp_threshold_charge
        {
            get
            {
                return _alarm_low_temp_threshold_charge;
            }
            set
            {
                // Example: -4 becomes -2, and 3 becomes 2.
                if (value <= -2)
                {
                    value = -2;
                }
                else if (value > 2)
                {
                    value = 2;
                }
                _alarm_low_temp_threshold_charge = value;
            }
        }


        /// <summary>
        /// Low-temperature discharge alarm, clamped to -11..-5 C. Its low end overlaps the
        /// discharge shutdown range at -11 and -10, so both limits can land on the same value and
        /// fail the ordering check.
        /// </summary>
        [Category("8.2 Set Points - Alarms")]
        [PropertyOrder(50)]
        [DisplayName("Low Temperature Alarm - Discharge")]
        [ReadOnly(false)]
        [Browsable(true)]
        [Description("Low Temperature Alarm  - Discharge Threshold (-11 to -5 C)")]
        [TypeConverter(typeof(StringSourceConverter26))]
        public SByte alarm_low_temp_threshold_discharge
        {
            get
            {
                return _alarm_low_temp_threshold_discharge;
            }
            set
            {
                // Example: -20 becomes -11, and 0 becomes -5.
                if (value <= -11)
                {
                    value = -11;
                }
                else if (value > -5)
                {
                    value = -5;
                }
                _alarm_low_temp_threshold_discharge = value;
            }
        }

        /// <summary>
        /// Low-temperature charge shutdown, clamped to -5..-3 C, the lowest of the three charge
        /// limits.
        /// </summary>
        [ReadOnly(false)]
        [DisplayName("Low Temperature Shutdown - Charge")]
        [Category("8.3 Set Points - Shutdown")]
        [Browsable(true)]
        [TypeConverter(typeof(StringSourceConverter27))]
        [PropertyOrder(40)]
        [Description("Low Temperature Shutdown - Charge Threshold (-5 to -3 C)")]
        public SByte shutdown_low_temp_threshold_charge
        {
            get
            {
                return _shutdown_low_temp_threshold_charge;
            }
            set
            {
                // Example: -7 becomes -5, and -1 becomes -3.
                if (value <= -5)
                {
                    value = -5;
                }
                else if (value > -3)
                {
                    value = -3;
                }
                _shutdown_low_temp_threshold_charge = value;
            }
        }
        /// <summary>
        /// Low-temperature discharge shutdown, clamped to -15..-10 C, the lowest of the three
        /// discharge limits.
        /// </summary>
        [Category("8.3 Set Points - Shutdown")]
        [TypeConverter(typeof(StringSourceConverter28))]
        [ReadOnly(false)]
        [Description("Low Temperature Shutdown - Discharge Threshold (-15 to -10 C)")]
        [PropertyOrder(50)]
        [DisplayName("Low Temperature Shutdown - Discharge")]
        [Browsable(true)]

        public SByte shutdown_low_temp_threshold_discharge
        {
            get
            {
                return _shutdown_low_temp_threshold_discharge;
            }
            set
            {
                // Example: -20 becomes -15, and -8 becomes -10.
                if (value <= -15)
                {
                    value = -15;
                }
                else if (value > -10)
                {
                    value = -10;
                }
                _shutdown_low_temp_threshold_discharge = value;
            }
        }
        /// <summary>
        /// Warning pack current in amps, clamped to 50..3000. The alarm and shutdown current ranges
        /// start at 100, so only the warning can go as low as 50.
        /// </summary>
        [ReadOnly(false)]
        [TypeConverter(typeof(StringSourceConverter29))]
        [DisplayName("Current Warning")]
        [Browsable(true)]
        [PropertyOrder(60)]
        [Category("8.1 Set Points - Warnings")]
        [Description("Warning Pack Current threshold 50 - 3000A ")]
        public UInt16 warn_current_threshold
        {
            get
            {
                return _warn_current_threshold;
            }
            set
            {

                // Example: 20 becomes 50, and 3500 becomes 3000.
                if (value <= 50)
                {
                    value = 50;
                }
                else if (value > 3000)
                {
                    value = 3000;
                }
                _warn_current_threshold = value;
            }
        }
        /// <summary>
        /// Alarm pack current, clamped to 100..3000 A. It shares StringSourceConverter30 with the
        /// shutdown current property, so a change to that converter affects both grid entries.
        /// </summary>
        [PropertyOrder(60)]
        [Category("8.2 Set Points - Alarms")]
        [DisplayName("Current Alarm")]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Alarm Pack Current threshold 100 - 3000A")]
        [TypeConverter(typeof(StringSourceConverter30))]
        public UInt16 alarm_current_threshold
        {
            get
            {
                return _alarm_current_threshold;
            }
            set
            {

                // Example: 80 becomes 100, which then must still exceed the stored warning current
                // to pass check_constraints.
                if (value <= 100)
                {
                    value = 100;
                }
                else if (value > 3000)
                {
                    value = 3000;
                }
                _alarm_current_threshold = value;
            }
        }
        /// <summary>
        /// Shutdown current has the same 100..3000 A range as the alarm, so equal values are
        /// reachable. check_constraints rejects shutdown &lt;= alarm, so for instance both at 3000
        /// fails.
        /// </summary>
        [ReadOnly(false)]
        [TypeConverter(typeof(StringSourceConverter30))]
        [PropertyOrder(60)]
        [Description("Shutdown Pack Current threshold 100 - 3000A")]
        [Browsable(true)]
        [DisplayName("Current Shutdown")]
        [Category("8.3 Set Points - Shutdown")]
        public UInt16 shutdown_current_threshold
        {
            get
            {
                return _shutdown_current_threshold;
            }
            set
            {

                // Example: 5000 is lowered to 3000; with an alarm also at 3000 this triggers the
                // shutdown current message.
                if (value <= 100)
                {
                    value = 100;
                }
                else if (value > 3000)
                {
                    value = 3000;
                }

                _shutdown_current_threshold = value;
            }
        }
        /// <summary>
        /// The three current durations (warning, alarm, shutdown) each take 3..250 seconds and
        /// share StringSourceConverter31. check_constraints reads none of the durations.
        /// </summary>
        [TypeConverter(typeof(StringSourceConverter31))]
        [Browsable(true)]
        [ReadOnly(false)]
        [PropertyOrder(70)]
        [Category("8.1 Set Points - Warnings")]
        [DisplayName("Current Warning Duration")]
        [Description("Warning Pack Current duration 3 - 250 seconds")]
        public Byte warn_current_duration
        {
            get
            {
                return _warn_current_duration;
            }
            set
            {

                // Example: 1 becomes 3, and 255 becomes 250.
                if (value <= 3)
                {
                    value = 3;
                }
                else if (value > 250)
                {
                    value = 250;
                }
                _warn_current_duration = value;


            }
        }
        /// <summary>
        /// Alarm duration uses the same 3..250 second clamp and converter as the warning duration.
        /// </summary>
        [TypeConverter(typeof(StringSourceConverter31))]
        [Description("Alarm Pack Current duration 3 - 250 seconds")]
        [Category("8.2 Set Points - Alarms")]
        [DisplayName("Current Alarm Duration")]
        [PropertyOrder(70)]
        [ReadOnly(false)]
        [Browsable(true)]

        public Byte alarm_current_duration
        {
            get
            {

                return _alarm_current_duration;
            }
            set
            {

                // Example: 0 becomes 3, and 251 becomes 250.
                if (value <= 3)
                {
                    value = 3;
                }
                else if (value > 250)
                {
                    value = 250;
                }
                _alarm_current_duration = value;


            }
        }
        /// <summary>
        /// Shutdown duration, again clamped to 3..250 seconds and listed at order 70 in the
        /// shutdown category.
        /// </summary>
        [Description("Shutdown Pack Current duration 3 - 250 seconds")]
        [TypeConverter(typeof(StringSourceConverter31))]
        [PropertyOrder(70)]
        [Category("8.3 Set Points - Shutdown")]
        [Browsable(true)]
        [DisplayName("Current Shutdown Duration")]
        [ReadOnly(false)]
        public Byte shutdown_current_duration
        {
            get
            {
                return _shutdown_current_duration;
            }
            set
            {

                if (value <= 3)
                {
                    value = 3;
                }
                else if (value > 250)
                {
                    value = 250;
                }
                _shutdown_current_duration = value;

            }
        }
        /// <summary>
        /// Works on the stored, already clamped values. Over-temperature (cell and PCBA),
        /// over-voltage and current must rise strictly from warning to alarm to shutdown.
        /// Critically discharged/under-voltage and both low-temperature families must fall
        /// strictly. Each failed pair appends one line, and if none fail the method returns without
        /// effect.
        /// </summary>
        public override void check_constraints()
        {


            // 1000 is only the starting capacity; the builder grows if many lines are appended.
            // Each appended line ends in \r\n, so the final text has one violation per line.
            StringBuilder warning_message = new StringBuilder("", 1000);
            // Set by any failed pair so that the exception is raised once, after every pair has
            // been examined, instead of at the first failure.
            bool exception = false;

            {

                //cell temp
                Byte _over_temp_alarm = _alarm_limit_over_temp_battery;
                Byte _over_temp_warning = _warn_limit_over_temp_battery;
                
                // Equal values fail, because the alarm must be strictly higher. Example: a warning
                // of 60 with an alarm of 60 produces this message.
                if (_over_temp_alarm <= _over_temp_warning)
                {
                    exception = true;
                    warning_message.Append(string.Format("Cell Over Temp alarm ({0}) <= Cell Over Temp Warning ({1})\r\n", _over_temp_alarm,_over_temp_warning));                
                }
                Byte _shutdown_alarm = _shutdown_limit_over_temp_battery;
                Byte _alarm = _alarm_limit_over_temp_battery;
                // Shutdown must strictly exceed alarm. The alarm field is read again into a second
                // local, so this pair is tested whether or not the previous one failed.
                if (_shutdown_alarm <= _alarm)
                {
                    exception = true;
                    warning_message.Append(string.Format("Cell Over Temp shutdown ({0}) <= Cell Over Temp alarm ({1})\r\n", _shutdown_alarm, _alarm));
                }
                //pcba temp
                Byte _pcba_alarm = _alarm_limit_over_temp_pcba;
                Byte _pcba_warning = _warn_limit_over_temp_pcba;
                
                // PCBA temperature follows the same rising order as the cell temperature: the
                // alarm must be strictly above the warning.
                if (_pcba_alarm <= _pcba_warning)
                {
                    exception = true;
                    warning_message.Append(string.Format("PCBA Over Temp alarm ({0}) <= PCBA Over Temp Warning ({1})\r\n", _pcba_alarm,_pcba_warning));                
                }
                Byte _pcba_shutdown_alarm = _shutdown_limit_over_temp_pcba;
                Byte _pcba_alarm2 = _alarm_limit_over_temp_pcba;
                if (_pcba_shutdown_alarm <= _pcba_alarm2)
                {
                    exception = true;
                    warning_message.Append (string.Format("PCBA Over Temp shutdown ({0}) <= PCBA Over Temp alarm ({1})\r\n", _pcba_shutdown_alarm, _pcba_alarm2 ));
                }

                //under volt
                UInt16 _under_volt_alarm = _alarm_limit_critically_discharged;
                UInt16 _under_volt_warning = _warn_limit_critically_discharged;
                
                // Under-voltage limits run the other way: the alarm must be strictly below the
                // warning, so >= is the failing test.
                if (_under_volt_alarm >= _under_volt_warning)
                {
                    exception = true;
                    warning_message.Append(string.Format("Cell Critically Discharged alarm ({0}) >= Cell Critically Discharged Warning ({1})\r\n", _under_volt_alarm,_under_volt_warning));                
                }
                UInt16 _under_volt_alarm2 = _alarm_limit_critically_discharged;
                UInt16 _under_volt_shutdown = _shutdown_limit_under_volt;
                // The shutdown here is the under-voltage shutdown field, paired with the
                // critically discharged alarm, and it must be strictly lower. Example: alarm 2800
                // and shutdown 2800 fails.
                if (_under_volt_shutdown >= _under_volt_alarm2)
                {
                    exception = true;
                    warning_message.Append(string.Format("Cell Under Voltage shutdown ({0}) >= Cell Critically Discharged alarm ({1})\r\n", _under_volt_shutdown,_under_volt_alarm2 ));
                }

                //over volt
                UInt16 _over_volt_alarm = _alarm_limit_over_volt; 
                UInt16 _over_volt_warning = _warn_limit_over_volt;
                
                // Over-voltage rises like temperature: the alarm must be strictly above the
                // warning.
                if (_over_volt_alarm <= _over_volt_warning)
                {
                    exception = true;
                    warning_message.Append(string.Format("Cell Over Voltage alarm ({0}) <= Cell Over Voltage Warning ({1})\r\n", _over_volt_alarm,_over_volt_warning));                
                }
                UInt16 _over_volt_shutdown = _shutdown_limit_over_volt;
                UInt16 _over_volt_alarm2 = _alarm_limit_over_volt;
                if (_over_volt_shutdown <= _over_volt_alarm2)
                {
                    exception = true;
                    warning_message.Append(string.Format("Cell Over Voltage shutdown ({0}) <= Cell Over Voltage alarm ({1})\r\n", _over_volt_shutdown,_over_volt_alarm2 ));
                }

                //current
                UInt16 _current_alarm = _alarm_current_threshold;
                UInt16 _current_warning =_warn_current_threshold;
                
                // Reads the clamped current fields. Warning (50..3000) and alarm (100..3000) can
                // still collide, for example both at 3000.
                if (_current_alarm <= _current_warning)
                {
                    exception = true;
                    warning_message.Append(string.Format("Current alarm ({0}) <= Current Warning ({1})\r\n", _current_alarm,_current_warning));                
                }

                UInt16 _current_shutdown = _shutdown_current_threshold;
                UInt16 _current_alarm2 =_alarm_current_threshold;
                if (_current_shutdown <= _current_alarm2)
                {
                    exception = true;
                    warning_message.Append(string.Format("Current shutdown ({0}) <= Current alarm ({1})\r\n", _current_shutdown,_current_alarm2 ));
                }

                //temp low charge
                // Low temperature limits fall from warning to alarm to shutdown. The clamp ranges
                // overlap at the edges: a charge warning clamped to 2 and an alarm clamped to 2
                // are equal, so the check rejects them.
                if (_alarm_low_temp_threshold_charge >= _warn_low_temp_threshold_charge)
                {
                    exception = true;
                    warning_message.Append(string.Format("Low Temperature Alarm - Charge ({0}) >= Low Temperature Warning - Charge ({1})\r\n", alarm_low_temp_threshold_charge, warn_low_temp_threshold_charge));
                }
                // Compared through the property getters, which return the same backing fields, so
                // the result matches a field-to-field comparison.
                if (shutdown_low_temp_threshold_charge >= alarm_low_temp_threshold_charge)
                {
                    exception = true;
                    warning_message.Append(string.Format("Low Temperature Shutdown - Charge ({0}) >= Low Temperature Alarm - Charge ({1})\r\n", shutdown_low_temp_threshold_charge, alarm_low_temp_threshold_charge));
                }
                //temp low discharge
                if (alarm_low_temp_threshold_discharge >= warn_low_temp_threshold_discharge)
                {
                    // Reached when both sit at -5, the only value the discharge alarm and warning
                    // ranges share.
                    exception = true;
                    warning_message.Append(string.Format("Low Temperature Alarm - Discharge ({0}) >= Low Temperature Warning - Discharge ({1})\r\n", alarm_low_temp_threshold_discharge, warn_low_temp_threshold_discharge));
                }
                // Example: alarm -10 and shutdown -10 lie in both clamp ranges and fail here,
                // while shutdown -15 with alarm -11 passes.
                if (shutdown_low_temp_threshold_discharge >= alarm_low_temp_threshold_discharge)
                {
                    exception = true;
                    warning_message.Append(string.Format("Low Temperature Shutdown - Discharge ({0}) >= Low Temperature Alarm - Discharge ({1})\r\n", shutdown_low_temp_threshold_discharge, alarm_low_temp_threshold_discharge));
                }

            }
            // The plain Exception carries no structured data, so a caller gets the joined lines
            // only through its Message text.
            if (exception)
            {
                throw new Exception(warning_message.ToString());
            }

        }
    }


    /// <summary>
    /// A second view with a different customer identifier type. It adds four customer-specific
    /// properties in category 9 and a shorter check_constraints.
    /// </summary>
    [TypeConverter(typeof(PropertySorter))]
    public class config_set_point_view_class_cyrazo
        :
        config_set_point_view_class
    {
        /// <summary>
        /// Seeds target temperature, PID gain and PID period with 5. This constructor does not
        /// assign the pack identifier.
        /// </summary>
        public config_set_point_view_class_cyrazo()
        {
            _type_of_customer_identifier = _CUSTOMER_IDENTIFIER_TYPE.CYRAZO;
            _target_temp = 5;
            _pid_gain = 5;
            _pid_period = 5;

        }

        /// <summary>
        /// Target temperature as a signed 16-bit value. target_temp, pid_gain and pid_period share
        /// StringSourceConverter32 and appear in order 20, 30, 40 within category 9.
        /// </summary>
        [Browsable(true)]
        [Category("9. Customer Specific Settings")]
        [Description("Target Temp -32768 to 32767 C")]
        [DisplayName("Target Temperature in degrees (C)")]
        [TypeConverter(typeof(StringSourceConverter32))]
        [PropertyOrder(20)]
        public System.Int16 target_temp
        {
            get
            {
                return _target_temp;
            }
            set
            {


                if (value <= -32768)
                {
                    value = -32768;
                }
                else if (value > 32767)
                {
                    value = 32767;
                }
                _target_temp = value;
            }
        }

        /// <summary>
        /// PID gain, stored in the same signed 16-bit backing field that the other view's
        /// constructor seeds with 10.
        /// </summary>
        [DisplayName("PID Gain")]

        [TypeConverter(typeof(StringSourceConverter32))]

        [PropertyOrder(30)]
        [Category("9. Customer Specific Settings")]
        [Description("PID Gain -32768 to 32767 (Scaling Factor)")]
        [Browsable(true)]
        public System.Int16 pid_gain
        {
            get
            {
                return _pid_gain;
            }
            set
            {

                if (value <= -32768)
                {
                    value = -32768;
                }
                else if (value > 32767)
                {
                    value = 32767;
                }
                _pid_gain = value;

            }
        }

        /// <summary>
        /// PID period, the third of the signed 16-bit settings that share one converter.
        /// </summary>
        [TypeConverter(typeof(StringSourceConverter32))]
        [Browsable(true)]
        [Description("PID Period -32768 to 32767 Sec (Scaling Factor)")]
        [Category("9. Customer Specific Settings")]
        [DisplayName("PID Period")]
                [PropertyOrder(40)]
        public System.Int16 pid_period
        {
            get
            {

                return _pid_period;
            }
            set
            {

                if (value <= -32768)
                {
                    value = -32768;
                }
                else if (value > 32767)
                {
                    value = 32767;
                }
                _pid_period = value;

            }
        }
        /// <summary>
        /// Pack identifier, an unsigned 16-bit value shown last in category 9 at order 50, with its
        /// own converter, StringSourceConverter33.
        /// </summary>
        [Description("Pack Identifier 0-65535")]
        [Category("9. Customer Specific Settings")]
        [DisplayName("Pack Identifier")]
        [Browsable(true)]
        [TypeConverter(typeof(StringSourceConverter33))]
                        [PropertyOrder(50)]
        public ushort pack_id
        {
            get
            {
                return _pack_id;
            }
            set
            {

                if (value <= 0)
                {
                    value = 0;
                }
                else if (value > 65535)
                {
                    value = 65535;

                }
                _pack_id = value;


            }
        }
        /// <summary>
        /// Runs the cell and PCBA over-temperature, critically discharged/under-voltage and
        /// over-voltage ordering checks the same way as the first view. It has no current or
        /// low-temperature checks. A failure still ends in one Exception listing every violated
        /// pair.
        /// </summary>
        public override void check_constraints()
        {

            StringBuilder warning_message;
            warning_message = new StringBuilder("", 1000);
            // Raised by any failed pair and tested once after all eight comparisons.
            bool exception = false;
            {
 
                //cell temp
                Byte _over_temp_alarm = _alarm_limit_over_temp_battery;
                Byte _over_temp_warning = _warn_limit_over_temp_battery;

                // The alarm must be strictly above the warning. Equal stored values fail just as a
                // lower alarm does.
                if (_over_temp_alarm <= _over_temp_warning)
                {
                    exception = true;
                    warning_message.Append(string.Format("Cell Over Temp alarm ({0}) <= Cell Over Temp Warning ({1})\r\n", _over_temp_alarm, _over_temp_warning));
                }
                Byte _shutdown_alarm = _shutdown_limit_over_temp_battery;
                Byte _alarm = _alarm_limit_over_temp_battery;
                if (_shutdown_alarm <= _alarm)
                {
                    exception = true;
                    warning_message.Append(string.Format("Cell Over Temp shutdown ({0}) <= Cell Over Temp alarm ({1})\r\n", _shutdown_alarm, _alarm));
                }
                //pcba temp
                Byte _pcba_alarm = _alarm_limit_over_temp_pcba;
                Byte _pcba_warning = _warn_limit_over_temp_pcba;

                // Same rising rule for the PCBA temperature pair: equal alarm and warning are
                // rejected.
                if (_pcba_alarm <= _pcba_warning)
                {
                    exception = true;
                    warning_message.Append(string.Format("PCBA Over Temp alarm ({0}) <= PCBA Over Temp Warning ({1})\r\n", _pcba_alarm, _pcba_warning));
                }
                Byte _pcba_shutdown_alarm = _shutdown_limit_over_temp_pcba;
                Byte _pcba_alarm2 = _alarm_limit_over_temp_pcba;
                if (_pcba_shutdown_alarm <= _pcba_alarm2)
                {
                    exception = true;
                    warning_message.Append(string.Format("PCBA Over Temp shutdown ({0}) <= PCBA Over Temp alarm ({1})\r\n", _pcba_shutdown_alarm, _pcba_alarm2));
                }

                //under volt
                UInt16 _under_volt_alarm = _alarm_limit_critically_discharged;
                UInt16 _under_volt_warning = _warn_limit_critically_discharged;

                // Falling order again: an alarm equal to or above the critically discharged
                // warning fails.
                if (_under_volt_alarm >= _under_volt_warning)
                {
                    exception = true;
                    warning_message.Append(string.Format("Cell Critically Discharged alarm ({0}) >= Cell Critically Discharged Warning ({1})\r\n", _under_volt_alarm, _under_volt_warning));
                }
                UInt16 _under_volt_alarm2 = _alarm_limit_critically_discharged;
                UInt16 _under_volt_shutdown = _shutdown_limit_under_volt;
                // Under-voltage shutdown must sit strictly below the critically discharged alarm.
                if (_under_volt_shutdown >= _under_volt_alarm2)
                {
                    exception = true;
                    warning_message.Append(string.Format("Cell Under Voltage shutdown ({0}) >= Cell Critically Discharged alarm ({1})\r\n", _under_volt_shutdown, _under_volt_alarm2));
                }

                //over volt
                UInt16 _over_volt_alarm = _alarm_limit_over_volt;
                UInt16 _over_volt_warning = _warn_limit_over_volt;

                // Over-voltage alarm must strictly exceed the warning, and its shutdown must
                // strictly exceed the alarm.
                if (_over_volt_alarm <= _over_volt_warning)
                {
                    exception = true;
                    warning_message.Append(string.Format("Cell Over Voltage alarm ({0}) <= Cell Over Voltage Warning ({1})\r\n", _over_volt_alarm, _over_volt_warning));
                }
                UInt16 _over_volt_shutdown = _shutdown_limit_over_volt;
                UInt16 _over_volt_alarm2 = _alarm_limit_over_volt;
                if (_over_volt_shutdown <= _over_volt_alarm2)
                {
                    exception = true;
                    warning_message.Append(string.Format("Cell Over Voltage shutdown ({0}) <= Cell Over Voltage alarm ({1})\r\n", _over_volt_shutdown, _over_volt_alarm2));
                }


            }
            // When all four families pass, the method returns normally and the stored values
            // stand.
            if (exception)
            {
                throw new Exception(warning_message.ToString());
            }
        }

    }

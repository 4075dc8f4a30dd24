/*
 * Turns a register enum value into the text label used for a given message object, as an extension
 * method on modbus_communication_class. The label starts as the enum's own ToString() text. It is
 * then overwritten from a fixed table chosen by the object's exact runtime type: one table for
 * xp_msg_class and another for rt_msg_class. Registers missing from the chosen table, and objects
 * of any other type, keep the ToString() text. No state is kept, so each call depends only on its
 * two arguments.
 */
using System;
using System.IO.Ports;
namespace zenrolio
{
    #region extensions

    /// <summary>
    /// Static holder, so the method below can be called as obj.regname_to_string(reg) on any
    /// modbus_communication_class instance.
    /// </summary>
    public static class MyExtensions
    {
        /// <summary>
        /// modbus_obj only selects the table, and reg selects the entry. A null modbus_obj reaches
        /// the GetType() call and throws NullReferenceException, because an extension method still
        /// runs when it is called on a null reference.
        /// </summary>
        public static String regname_to_string(this modbus_communication_class modbus_obj, modbus_communication_class.Reg_Name reg)
        {
            // Default label. When enum members share one underlying value, ToString() returns one
            // of those names with no promise which. So this text may carry the other family's name
            // for a register that shares its value.
            String full_name = reg.ToString();
            // This is an exact type test, not "is". A subclass of xp_msg_class, bms_flashing_class
            // among them, fails this test and the rt test too, so it keeps the plain ToString()
            // text.
            if (modbus_obj.GetType() == typeof(xp_msg_class))
            {
                // Case labels match on the numeric value. An RT member passed here with the same
                // value as a listed XP member therefore comes out with the XP label: the object's
                // type decides the prefix, not the name the caller wrote. C# rejects two case
                // labels with one value, so every member listed in one switch has a value of its
                // own.
                switch (reg)
                {
                    // Some XP registers share their values with RT members, whose names ToString()
                    // may give, so each XP register's label is given here.
                    case modbus_communication_class.Reg_Name.XP_SERIAL_NO:
                        {
                            full_name = "XP_SERIAL_NO";
                            break;
                        }
                    case modbus_communication_class.Reg_Name.XP_READ_BATTERY_MODEL:
                        {
                            full_name = "XP_READ_BATTERY_MODEL";
                            break;
                        }
                    case modbus_communication_class.Reg_Name.XP_READ_SOC:
                        {
                            full_name = "XP_READ_SOC";
                            break;
                        }
                    case modbus_communication_class.Reg_Name.XP_READ_DIRECT_MODULE_VOLTAGE:
                        {
                            full_name = "XP_READ_DIRECT_MODULE_VOLTAGE";
                            break;
                        }
                    case modbus_communication_class.Reg_Name.XP_READ_MODULE_VOLTAGE_SUM_CELLS:
                        {
                            full_name = "XP_READ_MODULE_VOLTAGE_SUM_CELLS";
                            break;
                        }
                    case modbus_communication_class.Reg_Name.XP_READ_CELL_BANK_VOLTAGES:
                        {
                            full_name = "XP_READ_CELL_BANK_VOLTAGES";
                            break;
                        }
                    case modbus_communication_class.Reg_Name.XP_READ_CELL_BANK_TEMP:
                        {
                            full_name = "XP_READ_CELL_BANK_TEMP";
                            break;
                        }
                    case modbus_communication_class.Reg_Name.XP_READ_MODULE_CURRENT:
                        {
                            full_name = "XP_READ_MODULE_CURRENT";
                            break;
                        }
                    case modbus_communication_class.Reg_Name.XP_READ_PCBA_TEMP:
                        {
                            full_name = "XP_READ_PCBA_TEMP";
                            break;
                        }
                    case modbus_communication_class.Reg_Name.XP_CELL_VOLTAGE_CALIBRATION_INPUT:
                        {
                            full_name = "XP_CELL_VOLTAGE_CALIBRATION_INPUT";
                            break;
                        }
                    case modbus_communication_class.Reg_Name.XP_CELL_TEMP_CALIBRATION_INPUT:
                        {
                            full_name = "XP_CELL_TEMP_CALIBRATION_INPUT";
                            break;
                        }
                    case modbus_communication_class.Reg_Name.XP_MODULE_ID:
                        {
                            full_name = "XP_MODULE_ID";
                            break;
                        }
                }

            }
            else if (modbus_obj.GetType() == typeof(rt_msg_class))
            {
                // Same scheme for rt_msg_class. For example, any value equal to RT_READ_SOC gives
                // "RT_READ_SOC" here, whichever name ToString() would have picked.
                switch (reg)
                {
                    case modbus_communication_class.Reg_Name.RT_SERIAL_NO:
                        {
                            full_name = "RT_SERIAL_NO";
                            break;

                        }
                    case modbus_communication_class.Reg_Name.RT_READ_BATTERY_MODEL:
                        {
                            full_name = "RT_READ_BATTERY_MODEL";
                            break;

                        }
                    case modbus_communication_class.Reg_Name.RT_READ_DIRECT_MODULE_VOLTAGE:
                        {
                            full_name = "RT_READ_DIRECT_MODULE_VOLTAGE";
                            break;
                        }
                    case modbus_communication_class.Reg_Name.RT_READ_MODULE_VOLTAGE_SUM_CELLS:
                        {
                            full_name = "RT_READ_MODULE_VOLTAGE_SUM_CELLS";
                            break;
                        }
                    case modbus_communication_class.Reg_Name.RT_READ_SOC:
                        {
                            full_name = "RT_READ_SOC";
                            break;
                        }
                    case modbus_communication_class.Reg_Name.RT_READ_CELL_BANK_VOLTAGES:
                        {
                            full_name = "RT_READ_CELL_BANK_VOLTAGES";
                            break;
                        }
                    case modbus_communication_class.Reg_Name.RT_READ_CELL_BANK_TEMP:
                        {
                            full_name = "RT_READ_CELL_BANK_TEMP";
                            break;
                        }
                    case modbus_communication_class.Reg_Name.RT_READ_MODULE_CURRENT:
                        {
                            full_name = "RT_READ_MODULE_CURRENT";
                            break;
                        }
                    case modbus_communication_class.Reg_Name.RT_READ_PCBA_TEMP:
                        {
                            full_name = "RT_READ_PCBA_TEMP";
                            break;
                        }
                    case modbus_communication_class.Reg_Name.RT_MODULE_ID:
                        {
                            full_name = "RT_MODULE_ID";
                            break;
                        }
                    case modbus_communication_class.Reg_Name.RT_SET_CALIBRATION_MODE:
                        {
                            full_name = "RT_SET_CALIBRATION_MODE";
                            break;
                        }
                    case modbus_communication_class.Reg_Name.RT_SET_PRECISE_CHARGE_CURRENT_SLOPE:
                        {
                            full_name = "RT_SET_PRECISE_CHARGE_CURRENT_SLOPE";
                            break;
                        }
                    case modbus_communication_class.Reg_Name.RT_SET_COARSE_DISCHARGE_CURRENT_SLOPE:
                        {
                            full_name = "RT_SET_COARSE_DISCHARGE_CURRENT_SLOPE";
                            break;
                        }
                    case modbus_communication_class.Reg_Name.RT_SET_PRECISE_DISCHARGE_CURRENT_SLOPE:
                        {
                            full_name = "RT_SET_PRECISE_DISCHARGE_CURRENT_SLOPE";
                            break;
                        }
                    case modbus_communication_class.Reg_Name.RT_SET_CELL_VOLTAGE_SLOPE_OFFSET:
                        {
                            full_name = "RT_SET_CELL_VOLTAGE_SLOPE_OFFSET";
                            break;
                        }
                    case modbus_communication_class.Reg_Name.RT_SET_CELL_TEMP_DIFFERENCE:
                        {
                            full_name = "RT_SET_CELL_TEMP_DIFFERENCE";
                            break;
                        }
                    case modbus_communication_class.Reg_Name.RT_SET_PCBA_TEMP_DIFFERENCE:
                        {
                            full_name = "RT_SET_PCBA_TEMP_DIFFERENCE";
                            break;
                        }
                    case modbus_communication_class.Reg_Name.RT_SET_COARSE_CHARGE_CURRENT_SLOPE:
                        {
                            full_name = "RT_SET_COARSE_CHARGE_CURRENT_SLOPE";
                            break;
                        }
                }
            }
            // Never null. The result is either a literal from a switch or the ToString() text, and
            // ToString() on a value that matches no member gives the number as text.
            return full_name;
        }
    }

    #endregion
}

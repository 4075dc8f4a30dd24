/*
 * Adds the RT Module menu and the jobs behind it, which talk to one RT battery module over a
 * serial port and, for calibration, drive a GPIB electronic load and power supply. Each menu item
 * asks for its inputs in dialogs first and hands a delegate to run_module_job only when every
 * input was given. Every job starts with rt_find_module, then works through the shared module
 * field, and after a successful find it closes that field's port before returning, whether the job
 * succeeded or failed. Calibration keeps a fixed order: cell voltage points, discharge current
 * points on the load, charge current points on the supply, then slope, offset and temperature
 * updates inside the module's calibration mode.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using zenrolio;

namespace monitoring_configuration
{
    /// <summary>
    /// The RT Module menu: read an RT battery module, calibrate its cell voltages, currents and
    /// temperatures with the GPIB load and power supply, program its serial number and id
    /// (rt_msg_class).
    /// </summary>
    public partial class main_form_class
    {
        /// <summary>Power supply voltage while the modules' currents are calibrated.</summary>
        const string RT_CHARGE_VOLTAGE = "14.6";

        void build_rt_menu()
        {
            // Each handler below asks its questions in order and stops at the first one left
            // unanswered, so no job is queued with a missing input.
            ToolStripMenuItem rt_menu = new ToolStripMenuItem("&RT Module");
            rt_menu.DropDownItems.Add("&Read Module...", null, delegate
            {
                // id is captured by the delegate, so the job uses the value chosen in this dialog.
                byte id;
                if (ask_module_id(out id))
                    run_module_job(delegate { rt_read_module(id); });
            });
            rt_menu.DropDownItems.Add("&Calibrate Module...", null, delegate
            {
                byte id;
                string cells = null, pcba = null;
                // The chain short-circuits: a false from ask_module_id or a null from either
                // ask_text skips the later prompts and returns without a job. The assignments
                // inside the condition keep the answers for the parse below.
                if (!ask_module_id(out id) || (cells = ask_text("RT calibration", "Reference cell temperatures (C, 4 separated by spaces):", false)) == null
                    || (pcba = ask_text("RT calibration", "Reference PCBA temperatures (C, 2 separated by spaces):", false)) == null)
                    return;
                try
                {
                    // Entries are split on spaces with empty ones dropped, so "20  21 22 23" gives
                    // four values. Each value must fit an sbyte (-128 to 127): "200" throws
                    // OverflowException and "2x" throws FormatException, and both are caught
                    // below. The count is not checked here; rt_calibrate_module refuses anything
                    // but 4 cell and 2 PCBA values.
                    sbyte[] cell_t = cells.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(sbyte.Parse).ToArray();
                    sbyte[] pcba_t = pcba.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(sbyte.Parse).ToArray();
                    run_module_job(delegate { rt_calibrate_module(id, cell_t, pcba_t); });
                }
                catch (Exception e) when (e is FormatException || e is OverflowException)
                {
                    // A bad entry is only logged and no job is queued, so the module is never
                    // contacted.
                    log("Calibration values: " + e.Message);
                }
            });
            rt_menu.DropDownItems.Add("&Program Serial Number and Id...", null, delegate
            {
                byte id, new_id;
                string serial = null;
                // The prompts run in the order id, serial, new id, and a cancel at any one of them
                // skips the rest. The serial text is passed as typed; rt_program_module fits it to
                // the module's field.
                if (ask_module_id(out id) && (serial = ask_text("RT module", "New serial number (12 characters):", false)) != null && ask_byte("New module id:", out new_id))
                    run_module_job(delegate { rt_program_module(id, serial, new_id); });
            });
            menu_strip.Items.Add(rt_menu);
        }

        /// <summary>Opens each port in turn until the RT module at id answers its serial number read.</summary>
        public bool rt_find_module(byte id)
        {
            // A fresh rt_msg_class is used for the search. The probe delegate receives the index
            // of the port being tried and succeeds only when read_process accepts the serial
            // number reply, then logs the port name stored in rt.ports at that index.
            rt_msg_class rt = new rt_msg_class();
            return find_module(rt, "RT", id, delegate (int i)
            {
                rt.read_serial_no(id);
                // A false here means this port gave no valid answer.
                if (!rt.read_process())
                    return false;
                log("RT module " + id + " on " + rt.ports[i] + ": serial number " + rt.rx_msg.serial_no_print_string);
                return true;
            });
        }

        /// <summary>Reads the module's model, voltages, SOC, cells, temperatures and currents into the log.</summary>
        public bool rt_read_module(byte id)
        {
            // When no port answers there is no port to close, so it returns at once.
            if (!rt_find_module(id))
                return false;
            // The result is kept in ok so the port is closed whether the reads succeed or fail.
            bool ok = rt_read_values();
            module.close_port();
            return ok;
        }

        bool rt_read_values()
        {
            // rx is taken once from module.rx_msg, and each log_value reads the field that the
            // module_step just before it filled. The && chain stops at the first failed read, so
            // later values are neither read nor logged. log_value must return true for the chain
            // to go on. Only the first four cell values and the first two PCBA values are logged.
            modbus_communication_class.generic_msg rx = module.rx_msg;
            return module_step("model", module.read_model) && log_value(rx.model_no_print_string)
                && module_step("module voltage", module.read_direct_module_voltage) && log_value(rx.direct_module_voltage + " mV")
                && module_step("sum of cells", module.read_module_voltage_sum_cells) && log_value(rx.module_voltage_sum_cells + " mV")
                && module_step("SOC", module.read_soc) && log_value(rx.soc + " %")
                && module_step("cell voltages", module.read_cell_bank_voltages) && log_value(string.Join(" ", rx.cell_bank_voltages.Take(4)) + " mV")
                && module_step("cell temperatures", module.read_cell_bank_temps) && log_value(string.Join(" ", rx.cell_bank_temp.Take(4)) + " C")
                && module_step("PCBA temperatures", module.read_pcba_temps) && log_value(string.Join(" ", rx.pcba_temp.Take(2)) + " C")
                && module_step("current", module.read_module_current) && log_value("coarse " + rx.coarse_current + ", precise " + rx.precise_current);
        }

        /// <summary>
        /// Calibrates the module: cell voltages at the power supply's 2.5 V and 3.5 V points,
        /// currents at 0 A, 2 A and 50 A discharge (electronic load) and 1 A and 6 A charge (power
        /// supply), then the cell and PCBA temperatures against the references (C).
        /// </summary>
        public bool rt_calibrate_module(byte id, sbyte[] cell_temperatures, sbyte[] pcba_temperatures)
        {
            if (!rt_find_module(id))
                return false;
            // The cast requires the module found by rt_find_module to be an rt_msg_class; any
            // other type throws InvalidCastException here, outside the try below.
            rt_msg_class rt = (rt_msg_class)module;
            // The count check comes after the port is opened, so this failure path closes the port
            // itself. Example: three cell values typed in the menu get this far and stop here,
            // with nothing sent to the module.
            if (cell_temperatures.Length != 4 || pcba_temperatures.Length != 2)
            {
                log("RT module " + id + " not calibrated: it needs 4 cell temperatures and 2 PCBA temperatures");
                rt.close_port();
                return false;
            }
            // The references are copied into the module object before any instrument is touched.
            // The temperature difference updates at the end compare the module's readings against
            // them.
            Array.Copy(cell_temperatures, rt.cell_temp_actual, Math.Min(cell_temperatures.Length, rt.cell_temp_actual.Length));
            Array.Copy(pcba_temperatures, rt.pcba_temp_actual, Math.Min(pcba_temperatures.Length, rt.pcba_temp_actual.Length));
            gpib_communication_class gpib = new gpib_communication_class(CHROMA_ADDRESS, POWER_SUPPLY_ADDRESS, GPIB_COMMAND_DELAY);
            // step names the action in progress, so the catch can report where an exception
            // happened. It is updated before each instrument call.
            string step = "open the electronic load";
            bool ok = false;
            try
            {
                gpib.open_chroma();
                step = "open the power supply";
                gpib.open_power_supply();
                // Calibration mode is entered first. Each cell voltage point sets the supply to
                // that voltage at 0 A, reads the cells and saves the readings. The 3.5 V point
                // runs only after the 2.5 V point succeeded.
                ok = module_step("enter calibration mode", rt.enter_calibration_mode)
                    && rt_cell_voltage_point(gpib, "2.5", rt.save_2_5v_cell_calibration_data)
                    && rt_cell_voltage_point(gpib, "3.5", rt.save_3_5v_cell_calibration_data);
                // Slopes and offsets need both saved points, so they are computed only when both
                // were taken.
                if (ok)
                {
                    step = "cell voltage slopes and offsets";
                    ok = module_step(step, rt.calculate_and_update_cell_voltages_slope_offset);
                }
                step = "reset the power supply";
                // This reset, and the load switch-off further on, run even when ok is already
                // false, so the instruments are left idle. The && chains skip only the module
                // steps.
                gpib.power_supply_reset();
                // The 0 A point has no setter, because right after the reset neither instrument
                // drives current. The 2 A and 50 A discharge points set the load to constant
                // current.
                ok = ok && rt_current_point(gpib, "0 A", null, rt.save_0a_current_calibration_data)
                    && rt_current_point(gpib, "2 A discharge", delegate { gpib.constant_current_load("2"); }, rt.save_2a_current_calibration_data)
                    && rt_current_point(gpib, "50 A discharge", delegate { gpib.constant_current_load("50"); }, rt.save_50a_current_calibration_data);
                step = "turn the load off";
                gpib.turn_loader_on_off("OFF");
                // The load is off before the charge points, so the current read comes from the
                // supply alone: 1 A and then 6 A, both at RT_CHARGE_VOLTAGE.
                ok = ok && rt_current_point(gpib, "1 A charge", delegate { gpib.power_supply_current_charge("1", RT_CHARGE_VOLTAGE); }, rt.save_1a_charge_current_calibration_data)
                    && rt_current_point(gpib, "6 A charge", delegate { gpib.power_supply_current_charge("6", RT_CHARGE_VOLTAGE); }, rt.save_6a_charge_current_calibration_data);
                step = "reset the power supply";
                gpib.power_supply_reset();
                // The instruments are reset and released before the module-only steps, which need
                // no current.
                gpib.close();
                step = "current slopes and offsets";
                // The eight current updates use the points saved above. Each temperature
                // difference update follows a fresh read of those temperatures.
                // exit_calibration_mode runs last, and only when every step before it succeeded.
                ok = ok && module_step("precise discharge current slope", rt.update_precise_discharge_current_slope)
                    && module_step("precise discharge current offset", rt.update_precise_discharge_current_offset)
                    && module_step("coarse discharge current slope", rt.update_coarse_discharge_current_slope)
                    && module_step("coarse discharge current offset", rt.update_coarse_discharge_current_offset)
                    && module_step("precise charge current slope", rt.update_precise_charge_current_slope)
                    && module_step("precise charge current offset", rt.update_precise_charge_current_offset)
                    && module_step("coarse charge current slope", rt.update_coarse_charge_current_slope)
                    && module_step("coarse charge current offset", rt.update_coarse_charge_current_offset)
                    && module_step("cell temperatures", rt.read_cell_bank_temps)
                    && module_step("cell temperature differences", rt.update_cell_temp_difference)
                    && module_step("PCBA temperatures", rt.read_pcba_temps)
                    && module_step("PCBA temperature differences", rt.update_pcba_temp_difference)
                    && module_step("exit calibration mode", rt.exit_calibration_mode);
            }
            catch (Exception e)
            {
                // Any exception, from an instrument or from the module, ends the run here with the
                // step name, and the port is still closed below.
                log("RT calibration stopped at " + step + ": " + e.Message);
                ok = false;
            }
            log(ok ? "RT module " + module_id + " calibrated" : "RT module calibration stopped");
            rt.close_port();
            return ok;
        }

        /// <summary>Puts the cells at a calibration point (the power supply's voltage), reads and keeps them.</summary>
        bool rt_cell_voltage_point(gpib_communication_class gpib, string volts, Action save)
        {
            // The current argument is "0" and the point's voltage is the second argument. The
            // cells are read right after, with no wait in this method.
            gpib.power_supply_current_charge("0", volts);
            if (!module_step("cell voltages at " + volts + " V", module.read_cell_bank_voltages))
                return false;
            // save is one of the module's save methods and keeps what read_cell_bank_voltages just
            // received. It is called only after a successful read.
            save();
            log("Cell voltages at " + volts + " V: " + string.Join(" ", module.rx_msg.cell_bank_voltages.Take(4)));
            return true;
        }

        /// <summary>Sets a current with the instruments, reads the module's and keeps it.</summary>
        bool rt_current_point(gpib_communication_class gpib, string name, Action set_current, Action save)
        {
            // A null set_current leaves the instruments as they are, which the 0 A point relies
            // on.
            if (set_current != null)
                set_current();
            if (!module_step("current at " + name, module.read_module_current))
                return false;
            // save runs only after the current read succeeded, so a failed read keeps nothing for
            // that point.
            save();
            log("Current at " + name + ": coarse " + module.rx_msg.coarse_current + ", precise " + module.rx_msg.precise_current);
            return true;
        }

        /// <summary>Writes a new serial number (12 characters) and module id; the module answers at the new id after.</summary>
        public bool rt_program_module(byte id, string serial_no, byte new_id)
        {
            if (!rt_find_module(id))
                return false;
            // The text is padded with spaces and then cut to the length of
            // serial_no_to_be_updated, so the copy always fills the whole buffer. With a 12-byte
            // buffer, "AB12" becomes "AB12" followed by eight spaces, and a 15-character entry
            // loses its last three characters. Encoding.ASCII turns characters outside ASCII into
            // '?'.
            byte[] serial = System.Text.Encoding.ASCII.GetBytes(serial_no.PadRight(module.serial_no_to_be_updated.Length).Substring(0, module.serial_no_to_be_updated.Length));
            Array.Copy(serial, module.serial_no_to_be_updated, serial.Length);
            module.module_id_to_be_updated = new_id;
            // The serial number is written while the module still answers at id. The id change
            // comes last and runs only when the serial write succeeded.
            bool ok = module_step("serial number " + serial_no, module.update_serial_no)
                && module_step("module id " + new_id, module.update_module_id);
            if (ok)
            {
                // module_id takes the new id only on success, so the form's value matches the id
                // the module now answers at.
                module_id = new_id;
                log("RT module programmed: serial number " + serial_no + ", id " + new_id);
            }
            module.close_port();
            return ok;
        }
    }
}

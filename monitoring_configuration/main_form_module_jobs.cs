/*
 * Runs jobs on XP battery modules from the XP Module menu: read, calibrate, program a serial
 * number and id, reset. Menu handlers ask for ids and values on the window's thread, then start
 * the job on a background thread. Each job first finds the module by opening serial ports in turn
 * until one answers, and stores the link and id in module and module_id, which all jobs share. The
 * job's commands then run through module_step, which waits for each answer and stops the chain at
 * the first timeout. Calibration also drives the GPIB electronic load and power supply to set
 * discharge currents, and every job that finds its module closes the port at its end.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using zenrolio;

namespace monitoring_configuration
{
    /// <summary>
    /// The XP Module menu: find and read an XP battery module, calibrate it with the GPIB load and
    /// power supply, program its serial number and id, reset it (xp_msg_class).
    /// </summary>
    public partial class main_form_class
    {
        /// <summary>GPIB primary addresses of the electronic load and the power supply.</summary>
        public const byte CHROMA_ADDRESS = 1;
        public const byte POWER_SUPPLY_ADDRESS = 5;
        const int GPIB_COMMAND_DELAY = 20;
        /// <summary>
        /// The baud rate used on every port that find_module tries.
        /// </summary>
        const int MODULE_BAUD_RATE = 115200;

        /// <summary>The module link of the last job, and the id it answers at.</summary>
        public modbus_communication_class module;
        /// <summary>
        /// Set by find_module at the start of each job; xp_program_module changes module_id to the
        /// new id once both writes are answered.
        /// </summary>
        public byte module_id;

        /// <summary>
        /// Each item asks on the window's thread; its job delegate captures the values already
        /// parsed, so the background job asks nothing.
        /// </summary>
        void build_xp_menu()
        {
            ToolStripMenuItem xp_menu = new ToolStripMenuItem("&XP Module");
            xp_menu.DropDownItems.Add("&Read Module...", null, delegate
            {
                byte id;
                if (ask_module_id(out id))
                    run_module_job(delegate { xp_read_module(id); });
            });
            xp_menu.DropDownItems.Add("&Calibrate Module...", null, delegate { menu_xp_calibrate(); });
            xp_menu.DropDownItems.Add("&Program Serial Number and Id...", null, delegate
            {
                byte id, new_id;
                ushort serial;
                string serial_text = null;
                // The serial number is asked only after the id is accepted; the assignment inside
                // the condition stores the text for the parse below.
                if (!ask_module_id(out id) || (serial_text = ask_text("XP module", "New serial number:", false)) == null)
                    return;
                // A ushort holds 0 to 65535; xp_program_module later splits it into two bytes.
                if (!ushort.TryParse(serial_text, out serial))
                    log("Serial number " + serial_text + " refused: a number from 0 to 65535");
                else if (ask_byte("New module id:", out new_id))
                    run_module_job(delegate { xp_program_module(id, serial, new_id); });
            });
            xp_menu.DropDownItems.Add("R&eset Module...", null, delegate
            {
                byte id;
                if (ask_module_id(out id))
                    run_module_job(delegate { xp_reset_module(id); });
            });
            menu_strip.Items.Add(xp_menu);
        }

        /// <summary>
        /// value is set to 0 first because an out parameter must be assigned on every path,
        /// including cancel. The text is trimmed before parsing, and TrimEnd(':') makes the log
        /// read, for "300", "Module id 300 refused: a number from 0 to 255".
        /// </summary>
        bool ask_byte(string prompt, out byte value)
        {
            value = 0;
            string text = ask_text("Module", prompt, false);
            if (text == null)
                return false;
            if (byte.TryParse(text.Trim(), out value))
                return true;
            log(prompt.TrimEnd(':') + " " + text + " refused: a number from 0 to 255");
            return false;
        }

        bool ask_module_id(out byte id)
        {
            return ask_byte("Module id:", out id);
        }

        /// <summary>Runs a module job off the window's thread, one at a time.</summary>
        void run_module_job(System.Threading.ThreadStart job)
        {
            // Nothing waits for the thread; a job reports only through the log, and IsBackground
            // lets the process exit while one runs.
            new System.Threading.Thread(job) { IsBackground = true }.Start();
        }

        /// <summary>Sends one command to the module and waits for its answer; a missing answer is logged.</summary>
        bool module_step(string name, Action<byte> command)
        {
            // The command receives module_id at call time, so steps after xp_program_module
            // updates it address the new id.
            command(module_id);
            if (module.read_process())
                return true;
            log(name + ": no answer from module " + module_id + " (time out); stopped");
            return false;
        }

        /// <summary>
        /// Opens each port in turn (only_use_com_port, else every enumerated one) until the module
        /// at id answers; answers(port index) sends the first request and logs the module found.
        /// </summary>
        bool find_module(modbus_communication_class link, string kind, byte id, Func<int, bool> answers)
        {
            // The fields are set before the search so that the answers callback and every later
            // module_step use this link and id.
            module = link;
            module_id = id;
            try
            {
                // Builds the port list, limited to only_use_com_port when set; an exception here
                // ends the search before any port is opened.
                link.get_serial_ports(user_view.only_use_com_port);
            }
            catch (Exception e)
            {
                log(e.Message);
                return false;
            }
            for (int i = 0; i < link.ports.Length; ++i)
            {
                try
                {
                    // An exception on one port is logged and the search moves on; each port that
                    // does not answer is closed, so only the answering one stays open.
                    link.open_port(i, MODULE_BAUD_RATE);
                    if (answers(i))
                        return true;
                }
                catch (Exception e)
                {
                    log(e.Message);
                }
                link.close_port();
            }
            // Reached when every port has been tried without an answer, or when the list is empty.
            log("No " + kind + " module answers at id " + id + " (time out)");
            return false;
        }

        /// <summary>Wakes the XP module at id on each port in turn; true when one answers its model read.</summary>
        public bool xp_find_module(byte id)
        {
            xp_msg_class xp = new xp_msg_class();
            return find_module(xp, "XP", id, delegate (int i)
            {
                // The port index goes to discover_port as a byte; battery_found then tells whether
                // the module at id answered on that port.
                xp.discover_port((byte)i, id);
                if (xp.battery_found)
                    log("XP module " + id + " on " + xp.ports[i] + ": " + xp.regname_to_string(xp.rx_msg.cmd_name) + " = " + xp.rx_msg.model_no_print_string);
                return xp.battery_found;
            });
        }

        /// <summary>Reads the module's serial number, SOC, voltages, cells, temperatures and current into the log.</summary>
        public bool xp_read_module(byte id)
        {
            if (!xp_find_module(id))
                return false;
            modbus_communication_class.generic_msg rx = module.rx_msg;
            // Only the first half of XP_CELL_BANK_VOLTAGES_LEN values are logged as cell voltages:
            // a length of 32 shows 16.
            int banks = ((xp_msg_class)module).XP_CELL_BANK_VOLTAGES_LEN / 2;
            // The && chain logs each value right after its answer and stops at the first timeout,
            // skipping every later read; the port is closed either way.
            bool ok = module_step("serial number", module.read_serial_no) && log_value(rx.serial_no_print_string)
                && module_step("SOC", module.read_soc) && log_value(rx.soc + " %")
                && module_step("module voltage", module.read_direct_module_voltage) && log_value(rx.direct_module_voltage + " mV")
                && module_step("sum of cells", module.read_module_voltage_sum_cells) && log_value(rx.module_voltage_sum_cells + " mV")
                && module_step("cell voltages", module.read_cell_bank_voltages) && log_value(string.Join(" ", rx.cell_bank_voltages.Take(banks)) + " mV")
                && module_step("cell temperatures", module.read_cell_bank_temps) && log_value(string.Join(" ", rx.cell_bank_temp.Take(((xp_msg_class)module).XP_CELL_BANK_TEMP_LEN)) + " C")
                && module_step("current", module.read_module_current) && log_value(rx.module_current.ToString())
                && module_step("PCBA temperatures", module.read_pcba_temps) && log_value(string.Join(" ", rx.pcba_temp.Take(((xp_msg_class)module).XP_PCBA_TEMP_LEN)) + " C");
            module.close_port();
            return ok;
        }

        /// <summary>Logs the value just read under the name of its register.</summary>
        bool log_value(string value)
        {
            // The name comes from cmd_name of the last received message, so it labels the register
            // just read.
            log(module.regname_to_string(module.rx_msg.cmd_name) + " = " + value);
            return true;
        }

        /// <summary>
        /// Calibrates the module: cell voltages to the actual ones (mV), cell and PCBA temperatures
        /// to the references (C), the current at 0, 10 and 100 A of the electronic load; then saves
        /// the calibration to flash and leaves calibration mode.
        /// </summary>
        public bool xp_calibrate_module(byte id, ushort[] actual_cell_voltages, sbyte[] cell_temperatures, sbyte[] pcba_temperatures)
        {
            if (!xp_find_module(id))
                return false;
            xp_msg_class xp = (xp_msg_class)module;
            // The counts must match exactly, or nothing is written; with XP_CELL_BANK_VOLTAGES_LEN
            // of 32, 16 voltages are needed. The port is closed before returning.
            if (actual_cell_voltages.Length != xp.XP_CELL_BANK_VOLTAGES_LEN / 2 || cell_temperatures.Length != xp.XP_CELL_BANK_TEMP_LEN || pcba_temperatures.Length != xp.XP_PCBA_TEMP_LEN)
            {
                log("XP module " + id + " not calibrated: it needs " + xp.XP_CELL_BANK_VOLTAGES_LEN / 2 + " cell voltages, "
                    + xp.XP_CELL_BANK_TEMP_LEN + " cell temperatures and " + xp.XP_PCBA_TEMP_LEN + " PCBA temperatures");
                xp.close_port();
                return false;
            }
            // Math.Min keeps each copy within the destination array's length.
            Array.Copy(actual_cell_voltages, xp.cell_voltage_actual, Math.Min(actual_cell_voltages.Length, xp.cell_voltage_actual.Length));
            Array.Copy(cell_temperatures, xp.cell_temp_actual, Math.Min(cell_temperatures.Length, xp.cell_temp_actual.Length));
            Array.Copy(pcba_temperatures, xp.pcba_temp_actual, Math.Min(pcba_temperatures.Length, xp.pcba_temp_actual.Length));
            // The steps run in this order and stop at the first one not answered; a false ok then
            // skips every later step.
            bool ok = module_step("enter calibration mode", xp.enter_calibration_mode)
                && module_step("cell voltages", xp.write_cell_bank_actual_voltages)
                && module_step("cell voltage calibration", xp.cell_bank_voltage_calibration_signal);
            if (ok)
            {
                // the XP module takes the cell temperatures with the PCBA ones
                xp.update_cell_temp_difference(module_id);
                ok = module_step("temperatures", xp.update_pcba_temp_difference)
                    && module_step("cell temperature calibration", xp.cell_temp_calibration_signal)
                    && module_step("PCBA temperature calibration", xp.pcba_temp_calibration_signal)
                    && xp_calibrate_current(xp)
                    && module_step("log calibration to flash", xp.log_calibration_data_to_flash)
                    && module_step("exit calibration mode", xp.exit_calibration_mode);
            }
            // The port is closed whether calibration finished or stopped; the log tells which.
            log(ok ? "XP module " + module_id + " calibrated" : "XP module calibration stopped");
            xp.close_port();
            return ok;
        }

        bool xp_calibrate_current(xp_msg_class xp)
        {
            // A new GPIB link to both instruments is made on every calibration.
            gpib_communication_class gpib = new gpib_communication_class(CHROMA_ADDRESS, POWER_SUPPLY_ADDRESS, GPIB_COMMAND_DELAY);
            // step names the action in progress, so the catch log says where it stopped, for
            // example "load 10 A".
            string step = "open the electronic load";
            try
            {
                gpib.open_chroma();
                log("Electronic load: " + gpib.chroma_name.Trim());
                step = "open the power supply";
                gpib.open_power_supply();
                log("Power supply: " + gpib.power_supply_name.Trim());
                string[] currents = { "0", "10", "100" };
                Action<byte>[] signals = { xp.discharge_0a_calibration_signal, xp.discharge_10a_calibration_signal, xp.discharge_100a_calibration_signal };
                // Each pass sets the load to one current and then sends the matching signal: pass
                // 1 sets "10" and sends discharge_10a_calibration_signal.
                for (int i = 0; i < currents.Length; ++i)
                {
                    step = "load " + currents[i] + " A";
                    gpib.constant_current_load(currents[i]);
                    // module_step has already logged the timeout; the loop returns false at once.
                    if (!module_step(currents[i] + " A discharge calibration", signals[i]))
                        return false;
                    log(currents[i] + " A discharge calibration done");
                }
                step = "turn the load off";
                // After all three currents, the load is switched off and the power supply reset
                // before the GPIB link is closed.
                gpib.turn_loader_on_off("OFF");
                step = "reset the power supply";
                gpib.power_supply_reset();
                gpib.close();
                return true;
            }
            catch (Exception e)
            {
                log("Current calibration stopped at " + step + ": " + e.Message);
                return false;
            }
        }

        /// <summary>Writes a new serial number and module id; the module answers at the new id after.</summary>
        public bool xp_program_module(byte id, ushort serial_no, byte new_id)
        {
            if (!xp_find_module(id))
                return false;
            // High byte first: serial 4660 (0x1234) becomes 0x12 then 0x34.
            module.serial_no_to_be_updated[0] = (byte)(serial_no >> 8);
            module.serial_no_to_be_updated[1] = (byte)serial_no;
            module.module_id_to_be_updated = new_id;
            bool ok = module_step("serial number " + serial_no, module.update_serial_no)
                && module_step("module id " + new_id, module.update_module_id);
            if (ok)
            {
                // Later commands and the log use the new id; the menu still asks for an id on the
                // next job.
                module_id = new_id;
                log("XP module programmed: serial number " + serial_no + ", id " + new_id);
            }
            module.close_port();
            return ok;
        }

        public bool xp_reset_module(byte id)
        {
            if (!xp_find_module(id))
                return false;
            // One command; its answer decides the result, and the port is closed either way.
            bool ok = module_step("reset", module.reset_battery);
            if (ok)
                log("XP module " + id + " reset");
            module.close_port();
            return ok;
        }

        void menu_xp_calibrate()
        {
            byte id;
            if (!ask_module_id(out id))
                return;
            // Each prompt is asked only if the one before was answered; a cancel makes pcba_temps
            // null and ends the handler.
            string cells = ask_text("XP calibration", "Actual cell-bank voltages (mV, separated by spaces):", false);
            string cell_temps = cells == null ? null : ask_text("XP calibration", "Reference cell temperatures (C, separated by spaces):", false);
            string pcba_temps = cell_temps == null ? null : ask_text("XP calibration", "Reference PCBA temperatures (C, separated by spaces):", false);
            if (pcba_temps == null)
                return;
            try
            {
                // Splitting on spaces with empty entries removed accepts repeated spaces; "abc"
                // throws FormatException and 70000 or -5 throws OverflowException, both logged
                // below. Counts are checked later, in xp_calibrate_module, after the module is
                // found.
                ushort[] voltages = cells.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(ushort.Parse).ToArray();
                sbyte[] cell_t = cell_temps.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(sbyte.Parse).ToArray();
                sbyte[] pcba_t = pcba_temps.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(sbyte.Parse).ToArray();
                // The parsed arrays are captured by the job, which runs on a background thread.
                run_module_job(delegate { xp_calibrate_module(id, voltages, cell_t, pcba_t); });
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                log("Calibration values: " + e.Message);
            }
        }
    }
}

/*
 * Flashes a BMS with a part number's firmware, and checks battery-module firmware files, from the
 * window's Flash menu. The menu handler collects a part number on the window's thread, and in
 * production also an order and a unit serial number. It then starts flash_bms on a background
 * thread, which reloads or reuses firmware_info, parses the selected file, opens the serial link
 * and sends every code frame and then the vector frame, each waiting for an acknowledgement. In
 * production, firmware_info carries the running order between calls: start_order must give it a
 * positive remaining quantity before flash_bms accepts a unit. Each printed label and recorded
 * unit lowers that quantity by one.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using zenrolio;

namespace monitoring_configuration
{
    /// <summary>
    /// The Flash menu: flash a BMS with the firmware of a part number (bms_flashing_class), in
    /// production for an order whose labels are printed and whose units are recorded; and check a
    /// battery-module firmware file (batt_firmware_file_class).
    /// </summary>
    public partial class main_form_class
    {
        /// <summary>The label template, beside the exe; print_label uses its first line.</summary>
        public const string LABEL_TEMPLATE_FILE = "label_template.txt";
        /// <summary>The firmware files and, in production, the running order.</summary>
        internal info_class firmware_info;

        /// <summary>
        /// Adds the Flash menu to menu_strip; each item's delegate only calls its menu handler,
        /// where all prompting and work happen.
        /// </summary>
        void build_flash_menu()
        {
            ToolStripMenuItem flash_menu = new ToolStripMenuItem("F&lash");
            flash_menu.DropDownItems.Add("&Flash BMS...", null, delegate { menu_flash_bms(); });
            flash_menu.DropDownItems.Add("&Check Battery Firmware File...", null, delegate { menu_check_battery_firmware(); });
            menu_strip.Items.Add(flash_menu);
        }

        /// <summary>The firmware part numbers: the 7-character display names of bms_firmware_directory's files.</summary>
        public string[] firmware_part_numbers()
        {
            // Rescans the directory on every call and replaces firmware_info with a new object, so
            // files added or removed take effect at the next call.
            try
            {
                // Trim drops stray spaces around the configured path; a missing or unreadable
                // directory throws from Directory.GetFiles and ends up in the catch.
                firmware_info = new info_class(Directory.GetFiles(user_view.bms_firmware_directory.Trim()));
                return firmware_info.display_name;
            }
            catch (Exception e)
            {
                log("No BMS firmware directory: " + e.Message);
                // Null tells start_order and flash_bms there is no list, and they check for it;
                // the empty array keeps the menu prompt's string.Join working.
                firmware_info = null;
                return new string[0];
            }
        }

        /// <summary>Starts a production order of quantity units of a part number.</summary>
        public bool start_order(string part_number, string sales_order_number, uint quantity)
        {
            // Called for its side effect: firmware_info is rebuilt, so a null left by an earlier
            // failure or an old file list is replaced before the part number is looked up.
            firmware_part_numbers();
            if (firmware_info == null || !firmware_info.set_selected_index(part_number))
            {
                log("No firmware file for part number " + part_number);
                return false;
            }
            // The order takes the selected file's display name; flash_bms later reads
            // firmware_part_number as the part number for every unit of this order.
            firmware_info.initialize_order(quantity, sales_order_number, firmware_info.get_selected_index_display_name());
            log("Order " + sales_order_number + ": " + quantity + " x " + firmware_info.firmware_part_number);
            return true;
        }

        /// <summary>
        /// Flashes a BMS with the firmware of part_number; in production, with the order's part
        /// number, then prints its label and records serial_no.
        /// </summary>
        public bool flash_bms(string part_number, string serial_no)
        {
            // In production the part_number argument is overridden by the order's, so every unit
            // of an order gets the same firmware; a remaining quantity of 0 means no order has
            // started or the last one is finished.
            if (user_view.production)
            {
                if (firmware_info == null || firmware_info.remaining_quantity == 0)
                {
                    log("Start an order before flashing in production");
                    return false;
                }
                part_number = firmware_info.firmware_part_number;
            }
            else
            {
                // Only outside production is the list reloaded here; reloading replaces
                // firmware_info, and in production that object holds the running order.
                firmware_part_numbers();
            }
            // set_selected_index both checks and selects; the later get_selected_index_file and
            // get_selected_index_display_name calls read this selection.
            if (firmware_info == null || !firmware_info.set_selected_index(part_number))
            {
                log("No firmware file for part number " + part_number);
                return false;
            }
            firmware_file_class firmware = new firmware_file_class();
            try
            {
                // A parse error is logged and returns before any port is opened, so nothing is
                // sent to the BMS from a bad file.
                firmware.parse(firmware_info.get_selected_index_file());
            }
            catch (Exception e)
            {
                log("Firmware file " + firmware_info.get_selected_index_file() + ": " + e.Message);
                return false;
            }

            bms_flashing_class flashing = new bms_flashing_class();
            // If the link cannot be opened, the method returns false before any delay or
            // handshake.
            if (!open_serial_link(flashing, BMS_BAUD_RATE))
                return false;
            // The finally closes the port whether run_bms_flashing returns false or throws.
            try
            {
                if (!run_bms_flashing(flashing, firmware))
                    return false;
            }
            finally
            {
                flashing.close_port();
            }
            log("Flashed " + firmware_info.get_selected_index_display_name() + " (" + firmware.no_code_frames + " code frames and the vector frame)");
            // Outside production a finished flash is the whole result; in production the label and
            // record must also succeed, and print_and_record is the only place the order's
            // remaining quantity goes down.
            return !user_view.production || print_and_record(serial_no);
        }

        /// <summary>
        /// Waits bms_delay_before_connection, retries the boot-loader handshake up to
        /// bms_firmware_init_retries times, then sends frames one at a time, each acknowledged
        /// before the next. With 3 retries and no answer, three handshakes are tried and the flash
        /// fails; with 0, no handshake is sent at all.
        /// </summary>
        bool run_bms_flashing(bms_flashing_class flashing, firmware_file_class firmware)
        {
            Thread.Sleep((int)user_view.bms_delay_before_connection);
            bool established = false;
            for (uint attempt = 1; attempt <= user_view.bms_firmware_init_retries && !established; ++attempt)
            {
                // Clearing buffered input before each try keeps bytes left from an earlier try
                // from being read as this try's answer.
                flashing.discard_input();
                flashing.establish_bms_flashing_communication();
                established = flashing.read_process_bms_flashing();
                log("Connecting to the BMS boot loader, try " + attempt + (established ? ": connected" : ": no answer"));
            }
            if (!established)
            {
                log("Flashing failed: the BMS did not answer after " + user_view.bms_firmware_init_retries + " tries");
                return false;
            }
            // Frames go out in order from 0 with delay_cmd_to_bms before each; the first one not
            // acknowledged stops the flash before the vector frame is sent.
            for (byte frame = 0; frame < firmware.no_code_frames; ++frame)
            {
                Thread.Sleep((int)user_view.delay_cmd_to_bms);
                flashing.transmit_code_frame(firmware, frame);
                if (!flashing.read_process_bms_flashing())
                {
                    log("Flashing failed: code frame " + frame + " was not acknowledged");
                    return false;
                }
                log("Code frame " + frame + " of " + firmware.no_code_frames + " sent");
            }
            // The vector frame is sent last, only after every code frame was acknowledged, with
            // the same delay before it.
            Thread.Sleep((int)user_view.delay_cmd_to_bms);
            flashing.transmit_vector_frame(firmware);
            if (!flashing.read_process_bms_flashing())
            {
                log("Flashing failed: vector frame " + firmware.vector_frame.frame_no + " was not acknowledged");
                return false;
            }
            return true;
        }

        /// <summary>Prints the label of the flashed unit and records it under its order.</summary>
        bool print_and_record(string serial_no)
        {
            try
            {
                zebra_printer printer = new zebra_printer(user_view.printer_name, user_view.printer_check_queue_time, user_view.flashed_orders_directory);
                // The printer_exists setting gates both the printer check and the queue check;
                // with it off, the label is printed and recorded without either.
                if (user_view.printer_exists)
                    printer.printer_exists();
                // The template is read from the application folder on every unit, so edits to it
                // apply to the next label.
                printer.read_file(Path.Combine(application_folder, LABEL_TEMPLATE_FILE));
                printer.print_label(firmware_info.firmware_part_number);
                if (user_view.printer_exists && printer.printer_queue_has_document())
                    log("The label is still in the printer queue");
                // The record is written only after printing; an exception in the check, template,
                // print or record returns false and leaves remaining_quantity unchanged, so the
                // unit is not counted.
                printer.append_print_record(serial_no, firmware_info.sales_order_number);
            }
            catch (Exception e)
            {
                log("Label or record failed: " + e.Message);
                return false;
            }
            // For an order of 5, the first recorded unit leaves 4; at 0, flash_bms refuses further
            // units until a new order starts.
            firmware_info.remaining_quantity--;
            log("Label printed and unit " + serial_no + " recorded; " + firmware_info.remaining_quantity + " of order " + firmware_info.sales_order_number + " left");
            return true;
        }

        /// <summary>
        /// All prompts are answered on the window's thread before flash_bms starts on a background
        /// thread, so the window stays responsive while frames are sent.
        /// </summary>
        void menu_flash_bms()
        {
            string part_number;
            // While a production order still has units, the part-number and order prompts are
            // skipped and the order's part number is reused.
            if (user_view.production && firmware_info != null && firmware_info.remaining_quantity > 0)
            {
                part_number = firmware_info.firmware_part_number;
            }
            else
            {
                part_number = ask_text("Flash BMS", "Part number (" + string.Join(", ", firmware_part_numbers()) + "):", false);
                if (part_number == null)
                    return;
                if (user_view.production)
                {
                    string order = ask_text("Order", "Sales order number:", false);
                    // Cancel at any prompt gives null, which skips the later prompts and leaves
                    // the handler without starting an order or a flash.
                    string quantity = order == null ? null : ask_text("Order", "Quantity:", false);
                    uint count;
                    if (quantity == null)
                        return;
                    // TryParse refuses negatives, fractions and numbers above uint.MaxValue; 0
                    // parses and starts an order, but flash_bms then refuses the unit because none
                    // remain.
                    if (!uint.TryParse(quantity, out count))
                    {
                        log("Quantity " + quantity + " is not a whole number");
                        return;
                    }
                    if (!start_order(part_number, order, count))
                        return;
                }
            }
            // Outside production the serial number stays empty, and flash_bms does not pass it on.
            string serial_no = "";
            if (user_view.production)
            {
                serial_no = ask_text("Flash BMS", "Serial number of the unit:", false);
                if (serial_no == null)
                    return;
            }
            // A background thread lets the process exit while flashing; the outcome shows only in
            // the log, since the return value is dropped.
            new Thread(delegate () { flash_bms(part_number, serial_no); }) { IsBackground = true }.Start();
        }

        /// <summary>Parses a battery-module firmware file and logs its frames, or the parse error.</summary>
        public bool check_battery_firmware_file(string file_name)
        {
            batt_firmware_file_class firmware = new batt_firmware_file_class();
            try
            {
                firmware.parse(file_name);
            }
            catch (Exception e)
            {
                log("Battery firmware file " + file_name + ": " + e.Message);
                return false;
            }
            StringBuilder frames = new StringBuilder("Battery firmware file " + file_name + ":");
            // One line per code frame, address as at least four hex digits: a segment address of
            // 416 prints as 01A0.
            for (int i = 0; i < firmware.no_code_frames; ++i)
                frames.AppendFormat("\r\n  code frame: address {0:X4}, sequence {1}, length {2}", firmware.code_frames[i].seg_addr, firmware.code_frames[i].seq_no, firmware.code_frames[i].len);
            frames.AppendFormat("\r\n  vector frame: address {0:X4}, sequence {1}, length {2}", firmware.vector_frame.seg_addr, firmware.vector_frame.seq_no, firmware.vector_frame.len);
            log(frames.ToString());
            return true;
        }

        void menu_check_battery_firmware()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                // Text files are listed first, so they are the dialog's default filter.
                dialog.Filter = "Firmware (*.txt)|*.txt|All files (*.*)|*.*";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    check_battery_firmware_file(dialog.FileName);
            }
        }
    }
}

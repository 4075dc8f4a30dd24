using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using monitoring_configuration;
using Xunit;

namespace configuration_monitoring.tests
{
    public class can_tests
    {
        /// <summary>The main window on a bus played from frames (the driver stand-in reads CANUSB_FRAMES).</summary>
        static main_form_class window_on_bus(string frame_file)
        {
            // The variable is set before the window is created and before any monitoring starts.
            Environment.SetEnvironmentVariable("CANUSB_FRAMES", frame_file);
            main_form_class window = test_folder.window();
            window.config_view.no_of_batteries = 4;
            return window;
        }

        static string shipped_frames
        {
            get { return Path.Combine(test_folder.application_folder, "stubs", "one_bms_four_modules.txt"); }
        }

        static void pump_events(int milliseconds)
        {
            // Runs the message loop every 20 ms for the given time, so the shown forms' timers and
            // paints happen on the test thread.
            for (DateTime end = DateTime.Now.AddMilliseconds(milliseconds); DateTime.Now < end; Thread.Sleep(20))
                Application.DoEvents();
        }

        [Fact]
        public void monitoring_decodes_the_bms_and_its_modules_and_closing_the_window_stops_it()
        {
            main_form_class window = window_on_bus(shipped_frames);
            Assert.True(window.start_can_monitoring());
            // One second of frames is allowed before the decoded values are read.
            Thread.Sleep(1000);
            bms_can_class can = window.can_monitor;
            // Index 0 is the first BMS, and battery_data[1] below is module 2.
            CAN_PARSED_DATA_CLASS bms = can.all_can_data[0];
            Assert.Equal(80, bms._soc);
            Assert.Equal(400, bms._pack_voltage);
            Assert.Equal(100, bms._pack_current);
            Assert.Equal("1.2", bms.main_code_revision);
            Assert.Equal("HV", bms.bms_voltage_type);
            Assert.Equal("TLA123456789B", bms.bms_tla_no);
            Assert.Equal("300", bms.bms_part_no);
            BATTERY_CLASS module_2 = bms.battery_data[1];
            Assert.Equal(3310, module_2._cell_1);
            Assert.Equal(3315, module_2._cell_6);
            Assert.Equal(2600, module_2._temp);
            Assert.Equal("XP0000123452E-1002", module_2.SerialNumberText);
            Assert.Equal("FW0102", module_2._firmware_no);
            Assert.True(can.new_data_rxed[0]);

            // The window is shown so its forms paint; the CAN form is taken as the window's first
            // owned form.
            window.Show();
            // the BMS grid's rows are painted again while the bus sends, so its values follow the bus
            Form can_form = window.OwnedForms[0];
            int row_paints = 0;
            // Paint handlers are attached to the grid's child controls two levels down, where the
            // rows are drawn.
            foreach (Control view in can_form.Controls.OfType<PropertyGrid>().Single().Controls)
                foreach (Control rows in view.Controls)
                    rows.Paint += delegate { ++row_paints; };
            pump_events(1000);
            // The first second of pumping covers the paints from showing the form. The count
            // restarts so that only later repaints are counted.
            row_paints = 0;
            pump_events(1500);
            Assert.True(row_paints > 0);
            // Closing the window stops monitoring, which clears can_monitor and logs the stop.
            window.Close();
            Assert.Null(window.can_monitor);
            Assert.Contains("CAN monitoring stopped", window.log_contents);
        }

        [Fact]
        public void detection_finds_the_speed_of_the_bus()
        {
            string frames = Path.Combine(test_folder.make(), "bus_250.txt");
            // This copy of the shipped frames changes only the bitrate line, so detection should
            // report 250 instead of 500.
            File.WriteAllText(frames, File.ReadAllText(shipped_frames).Replace("bitrate=500", "bitrate=250"));
            main_form_class window = window_on_bus(frames);
            Assert.Equal("250", window.detect_can_bus_speed());
            Assert.Contains("CAN bus speed: 250 kbit/s", window.log_contents);

            // a second BMS's frame comes last on the bus; the first BMS is still heard
            File.AppendAllText(frames, "185#FF01544C41313233\n");
            // With two BMSes configured, detection still returns 250 even though only the last
            // frame comes from the second BMS.
            window.config_view.number_of_bmses = 2;
            Assert.Equal("250", window.detect_can_bus_speed());
        }

        [Fact]
        public void logging_writes_general_module_and_inventory_csv_rows()
        {
            string logs = test_folder.make();
            main_form_class window = window_on_bus(shipped_frames);
            // Logs go to a fresh folder, so the file searches below find only this run's files.
            window.user_view.data_logging_directory = logs;
            window.set_can_logging(true);
            Assert.True(window.start_can_monitoring());
            // 5.5 s of monitoring gives the logger time to write rows, and the 500 ms after the
            // stop lets the writing finish.
            Thread.Sleep(5500);
            window.stop_can_monitoring();
            Thread.Sleep(500);

            string[] files = Directory.GetFiles(logs, "*.csv", SearchOption.AllDirectories).Select(Path.GetFileName).ToArray();
            Assert.Contains(files, f => f.StartsWith("General_Data_BMS_1_"));
            // File names carry the BMS number and, for module data, the module number, so a file
            // for module 4 is expected too.
            Assert.Contains(files, f => f.StartsWith("Module_Data_BMS_1_4_"));
            string inventory = File.ReadAllText(Directory.GetFiles(logs, "Inventory_Data_BMS_1_*", SearchOption.AllDirectories)[0]);
            Assert.Contains(",0xff,TLA123456789B,300,", inventory);
            Assert.Contains(",2,XP0000123452E-1002,FW0102", inventory);
            // Line [1] is the second line of module 2's file; the 3310 cell reading asserted in
            // the monitoring test appears there as 3.310.
            string module = File.ReadAllLines(Directory.GetFiles(logs, "Module_Data_BMS_1_2_*", SearchOption.AllDirectories)[0])[1];
            Assert.Contains("3.310", module);
        }

        [Fact]
        public void a_start_without_an_adapter_logs_the_adapter_error()
        {
            main_form_class window = window_on_bus(Path.Combine(test_folder.make(), "no_adapter.txt"));
            Assert.False(window.start_can_monitoring());
            Assert.Contains("CAN monitoring not started: Cannot open the USB-CAN adapter at 500 kbit/s", window.log_contents);
        }

        [Fact]
        public void a_rev1_bms_stays_on_the_rev1_decoders_including_intra_balance()
        {
            string frames = Path.Combine(test_folder.make(), "rev1.txt");
            // version frame: revisions 23, 10 and 15 as decimal digits, voltage type 1 (HV in rev1)
            File.WriteAllText(frames, "bitrate=500\n180#170A0F0117535444\n26A#0501\n");
            main_form_class window = window_on_bus(frames);
            Assert.True(window.start_can_monitoring());
            Thread.Sleep(600);
            CAN_PARSED_DATA_CLASS bms = window.can_monitor.all_can_data[0];
            // bms is taken before monitoring stops, and the asserts read that object after
            // monitoring has ended.
            window.stop_can_monitoring();
            Assert.Equal("2.3", bms.main_code_revision);
            Assert.Equal("HV", bms.bms_voltage_type);
            // Only module 1 cell 2 and module 2 cell 3 are expected to be set; their neighbours
            // stay clear.
            Assert.False(bms.battery_data[0]._cell_1_intra_balance);
            Assert.True(bms.battery_data[0]._cell_2_intra_balance);
            Assert.False(bms.battery_data[0]._cell_3_intra_balance);
            Assert.False(bms.battery_data[1]._cell_1_intra_balance);
            Assert.True(bms.battery_data[1]._cell_3_intra_balance);
        }
    }
}

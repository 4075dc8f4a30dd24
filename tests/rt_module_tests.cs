/*
 * Reads, calibrates and programs RT modules through the main window over a port served by
 * stubs/rt_module_standin.py. Each test sets GPIB_STATE_FILE, either to empty or to a file in its
 * own folder. With --state, the script keeps module values in a JSON file the test inspects. The
 * calibration test also opens its own gpib_communication_class so that a read runs under load.
 */
using System;
using System.IO;
using monitoring_configuration;
using zenrolio;
using Xunit;

namespace configuration_monitoring.tests
{
    public class rt_module_tests
    {
        [Fact]
        public void a_read_shows_the_module_values()
        {
            // The empty value clears a path left by an earlier test, since environment variables
            // last for the whole process.
            Environment.SetEnvironmentVariable("GPIB_STATE_FILE", "");
            using (standin rt = new standin("rt_module_standin.py", "--id 4"))
            {
                main_form_class window = test_folder.window_on(rt.port);
                // Id 4 matches the --id the script was started with.
                Assert.True(window.rt_read_module(4));
                string log = window.log_contents;
                Assert.Contains("serial number RT0000000042", log);
                Assert.Contains("RT_READ_BATTERY_MODEL = U1-12RT-0001", log);
                Assert.Contains("RT_READ_CELL_BANK_VOLTAGES = 3331 3336 3326 3321 mV", log);
                Assert.Contains("RT_READ_CELL_BANK_TEMP = 24 25 26 27 C", log);
                Assert.Contains("RT_READ_PCBA_TEMP = 31 33 C", log);
                Assert.Contains("RT_READ_SOC = 76 %", log);
                Assert.Contains("RT_READ_MODULE_CURRENT = coarse -500, precise 2000", log);
            }
        }

        [Fact]
        public void calibration_runs_write_slopes_and_offsets_that_correct_the_module_again_and_again()
        {
            string folder = test_folder.make();
            string state = Path.Combine(folder, "rt.json");
            Environment.SetEnvironmentVariable("GPIB_STATE_FILE", Path.Combine(folder, "gpib"));
            using (standin rt = new standin("rt_module_standin.py", "--id 4 --state " + state))
            {
                main_form_class window = test_folder.window_on(rt.port);
                // Two runs in a row must both succeed with four cell and two PCBA reference
                // temperatures. The held values checked below are what a repeated run leaves.
                for (int run = 0; run < 2; ++run)
                    Assert.True(window.rt_calibrate_module(4, new sbyte[] { 25, 25, 25, 25 }, new sbyte[] { 30, 30 }));
                // Spaces are removed so the JSON checks don't depend on the script's formatting.
                string held = File.ReadAllText(state).Replace(" ", "");
                Assert.Contains("\"cell_slope_offset\":[[98,410],[98,410],[98,410],[98,410]]", held);
                Assert.Contains("\"coarse_offset\":-500,\"precise_offset\":2000", held);
                Assert.Contains("\"coarse_charge_slope\":3333,\"precise_charge_slope\":125,\"coarse_discharge_slope\":3333,\"precise_discharge_slope\":125", held);
                Assert.Contains("\"cell_temp_difference\":[1,0,-1,-2],\"pcba_temp_difference\":[-1,-3]", held);
                Assert.Contains("\"calibrating\":false", held);

                // A separate GPIB link at the program's Chroma and power supply addresses sets a
                // constant current load of "10" for one read. It then switches the load off and
                // closes before the log is checked.
                gpib_communication_class gpib = new gpib_communication_class(main_form_class.CHROMA_ADDRESS, main_form_class.POWER_SUPPLY_ADDRESS, 1);
                gpib.open_chroma();
                gpib.constant_current_load("10");
                Assert.True(window.rt_read_module(4));
                gpib.turn_loader_on_off("OFF");
                gpib.close();
                Assert.Contains("RT_READ_MODULE_CURRENT = coarse 9999, precise 10000", window.log_contents);
                Assert.Contains("RT_READ_CELL_BANK_TEMP = 25 25 25 25 C", window.log_contents);
            }
        }

        [Fact]
        public void a_short_reference_list_or_cell_voltages_that_do_not_follow_the_calibration_points_stop_the_run()
        {
            Environment.SetEnvironmentVariable("GPIB_STATE_FILE", "");
            using (standin rt = new standin("rt_module_standin.py", "--id 4"))
            {
                main_form_class window = test_folder.window_on(rt.port);
                // Three cell temperatures are one short of the four required; the log names both
                // counts.
                Assert.False(window.rt_calibrate_module(4, new sbyte[3], new sbyte[2]));
                Assert.Contains("RT module 4 not calibrated: it needs 4 cell temperatures and 2 PCBA temperatures", window.log_contents);
                // With the counts right, the run stops at the cell voltage step, and the log names
                // the step and the comparison that failed.
                Assert.False(window.rt_calibrate_module(4, new sbyte[4], new sbyte[2]));
                Assert.Contains("RT calibration stopped at cell voltage slopes and offsets: cell voltage at 3.5 v  is <= cell voltage at 2.5 v + 100", window.log_contents);
            }
        }

        [Fact]
        public void a_programmed_module_answers_with_its_new_serial_at_its_new_id()
        {
            Environment.SetEnvironmentVariable("GPIB_STATE_FILE", "");
            using (standin rt = new standin("rt_module_standin.py", "--id 4"))
            {
                main_form_class window = test_folder.window_on(rt.port);
                // Programming sets serial RT9999000001 and moves the module from id 4 to 12, so
                // afterwards id 4 times out and id 12 answers with the new serial.
                Assert.True(window.rt_program_module(4, "RT9999000001", 12));
                Assert.False(window.rt_read_module(4));
                Assert.Contains("No RT module answers at id 4 (time out)", window.log_contents);
                Assert.True(window.rt_read_module(12));
                Assert.Contains("RT module 12 on " + rt.port + ": serial number RT9999000001", window.log_contents);
            }
        }
    }
}

/*
 * Reads, calibrates, programs and resets XP modules through the main window over a port served by
 * stubs/xp_module_standin.py. --model picks a 4-bank or 6-bank module, and --corrupt-crc spoils
 * the check value on answers. --state makes the script keep its values in a JSON file, which
 * state_of reads back. Results are checked in the window log and that JSON.
 */
using System;
using System.IO;
using monitoring_configuration;
using Xunit;

namespace configuration_monitoring.tests
{
    public class xp_module_tests
    {
        static string state_of(string file)
        {
            // Removing spaces lets JSON text be matched whatever its spacing.
            return File.ReadAllText(file).Replace(" ", "");
        }

        [Fact]
        public void reading_a_4_bank_and_a_6_bank_module_shows_their_own_layout()
        {
            using (standin xp = new standin("xp_module_standin.py", "--id 3 --model 4"))
            {
                main_form_class window = test_folder.window_on(xp.port);
                Assert.True(window.xp_read_module(3));
                string log = window.log_contents;
                Assert.Contains("XP_READ_BATTERY_MODEL = U2412Xp", log);
                Assert.Contains("XP_SERIAL_NO = 4321", log);
                Assert.Contains("XP_READ_SOC = 87 %", log);
                Assert.Contains("XP_READ_CELL_BANK_VOLTAGES = 3290 3297 3304 3311 mV", log);
                // The sum is of the four bank voltages: 3290+3297+3304+3311 = 13202.
                Assert.Contains("XP_READ_MODULE_VOLTAGE_SUM_CELLS = 13202 mV", log);
                Assert.Contains("XP_READ_CELL_BANK_TEMP = 24 24 25 25 C", log);
                Assert.Contains("XP_READ_PCBA_TEMP = 31 C", log);

                // the first read's link is collected during a second read, and leaves its port alone
                bool again = false;
                // The second read runs on its own thread while this thread forces a collection and
                // runs finalizers every 5 ms until it ends. Any finalizer from the first read
                // therefore runs mid-read, and the read must still succeed.
                System.Threading.Thread reading = new System.Threading.Thread(() => again = window.xp_read_module(3));
                reading.Start();
                while (!reading.Join(5)) { GC.Collect(); GC.WaitForPendingFinalizers(); }
                Assert.True(again);
            }
            using (standin xp = new standin("xp_module_standin.py", "--id 3 --model 6"))
            {
                main_form_class window = test_folder.window_on(xp.port);
                Assert.True(window.xp_read_module(3));
                // The 6-bank model reports six bank voltages and two PCBA temperatures, where the
                // 4-bank reports four and one.
                Assert.Contains("XP_READ_BATTERY_MODEL = U2736Xp", window.log_contents);
                Assert.Contains("XP_READ_CELL_BANK_VOLTAGES = 3290 3297 3304 3311 3318 3325 mV", window.log_contents);
                Assert.Contains("XP_READ_PCBA_TEMP = 31 32 C", window.log_contents);
            }
        }

        [Fact]
        public void a_calibration_run_leaves_the_module_holding_what_it_wrote_and_a_short_reference_list_writes_nothing()
        {
            string folder = test_folder.make();
            string state = Path.Combine(folder, "xp.json");
            Environment.SetEnvironmentVariable("GPIB_STATE_FILE", Path.Combine(folder, "gpib_current"));
            using (standin xp = new standin("xp_module_standin.py", "--id 2 --state " + state))
            {
                main_form_class window = test_folder.window_on(xp.port);
                // One cell voltage where four are needed makes the call fail; the log names all
                // three counts, and the module's cell voltage input stays empty.
                Assert.False(window.xp_calibrate_module(2, new ushort[] { 3300 }, new sbyte[] { 25, 26, 27, 28 }, new sbyte[] { 30 }));
                Assert.Contains("XP module 2 not calibrated: it needs 4 cell voltages, 4 cell temperatures and 1 PCBA temperatures", window.log_contents);
                Assert.Contains("\"cell_voltage_input\":[]", state_of(state));
                Assert.True(window.xp_calibrate_module(2, new ushort[] { 3300, 3301, 3302, 3303 }, new sbyte[] { 25, 26, 27, 28 }, new sbyte[] { 30 }));
                Assert.Contains("XP module 2 calibrated", window.log_contents);
                string held = state_of(state);
                Assert.Contains("\"cell_voltage_input\":[3300,3301,3302,3303]", held);
                // The temperature input holds the PCBA value first and then the cells, each times
                // 100, so 30, 25, 26, 27, 28 become 3000, 2500, 2600, 2700, 2800.
                Assert.Contains("\"temperature_input\":[3000,2500,2600,2700,2800]", held);
                Assert.Contains("\"calibrating\":false", held);
                Assert.Contains("\"flash\":{\"cell_offsets\":[10,4,-2,-8]", held);
                Assert.Contains("\"current_offset\":0.6", held);
                Assert.Contains("\"current_gain\":0.9615", held);
                // The first line of the GPIB current file shows the current set back to zero after
                // calibration.
                Assert.Equal("current=0.0", File.ReadAllLines(Path.Combine(folder, "gpib_current"))[0]);

                // A read after calibration gives back exactly the reference voltages and zero
                // current.
                Assert.True(window.xp_read_module(2));
                Assert.Contains("XP_READ_CELL_BANK_VOLTAGES = 3300 3301 3302 3303 mV", window.log_contents);
                Assert.Contains("XP_READ_MODULE_CURRENT = 0", window.log_contents);
            }
        }

        [Fact]
        public void a_programmed_module_answers_with_its_new_serial_at_its_new_id_and_resets()
        {
            using (standin xp = new standin("xp_module_standin.py", "--id 1"))
            {
                main_form_class window = test_folder.window_on(xp.port);
                // Programming sets serial 5150 and id 9, and the window's module_id follows the
                // new id.
                Assert.True(window.xp_program_module(1, 5150, 9));
                Assert.Equal(9, window.module_id);
                Assert.False(window.xp_read_module(1));
                Assert.Contains("No XP module answers at id 1 (time out)", window.log_contents);
                Assert.True(window.xp_read_module(9));
                Assert.Contains("XP_SERIAL_NO = 5150", window.log_contents);
                Assert.True(window.xp_reset_module(9));
                Assert.Contains("XP module 9 reset", window.log_contents);
            }
        }

        [Fact]
        public void an_answer_with_a_wrong_crc_is_refused()
        {
            using (standin xp = new standin("xp_module_standin.py", "--id 1 --corrupt-crc"))
            {
                main_form_class window = test_folder.window_on(xp.port);
                // An answer whose CRC doesn't match counts as no answer.
                Assert.False(window.xp_read_module(1));
                Assert.Contains("No XP module answers at id 1", window.log_contents);
            }
        }
    }
}

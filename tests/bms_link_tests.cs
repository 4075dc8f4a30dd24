using System;
using System.IO;
using monitoring_configuration;
using zenrolio;
using Xunit;

namespace configuration_monitoring.tests
{
    public class bms_link_tests
    {
        [Fact]
        public void comm_lib_crc_matches_the_xp_wake_frame()
        {
            // The call fills in the last four bytes: the CRC 0x74C0 low byte first (0xC0, 0x74),
            // then 0x0D 0x0A. The start-index variant gets the same CRC from the same four leading
            // bytes placed after two 9s, starting at index 2.
            byte[] frame = { 0x00, 0x00, 0x01, 0x01, 0, 0, 0, 0 };
            modbus_communication_class.append_rt_xp_crc_and_xp_terminator(frame, 5);
            Assert.Equal(new byte[] { 0x00, 0x00, 0x01, 0x01, 0xC0, 0x74, 0x0D, 0x0A }, frame);
            Assert.Equal(0x74C0, modbus_communication_class.calculate_rt_xp_crc(frame, 5));
            Assert.Equal(0x74C0, modbus_communication_class.calculate_rt_xp_crc_with_start_index(2, new byte[] { 9, 9, 0, 0, 1, 1 }, 5));
        }

        static main_form_class window_on(string port)
        {
            main_form_class window = test_folder.window_on(port);
            window.bms_config_timeout = 8000;
            return window;
        }

        static void wait(main_form_class window)
        {
            // A job that does not signal within 20 s fails the test instead of hanging it.
            Assert.True(window.bms_job_done.WaitOne(20000));
        }

        [Fact]
        public void a_read_shows_the_bms_values_and_a_write_is_read_back_in_a_fresh_window()
        {
            string state = Path.Combine(test_folder.make(), "bms.json");
            using (standin bms = new standin("bms_standin.py", "--state " + state))
            {
                main_form_class window = window_on(bms.port);
                Assert.True(window.start_bms_read());
                wait(window);
                Assert.Contains("Configuration read from the BMS", window.log_contents);
                Assert.Equal((byte)8, window.config_view.no_of_batteries);
                Assert.Equal(_BATTERY_TYPE.U2412Xp, window.config_view.battery_type);
                Assert.Equal((ushort)3880, window.set_point_view.warn_limit_over_volt);
                Assert.Equal((ushort)160, window.set_point_view.alarm_current_threshold);

                window.config_view.no_of_batteries = 12;
                window.set_point_view.warn_limit_over_volt = 3860;
                Assert.True(window.start_bms_write());
                wait(window);
                Assert.Contains("Configuration written to the BMS", window.log_contents);

                main_form_class fresh = window_on(bms.port);
                Assert.True(fresh.start_bms_read());
                wait(fresh);
                Assert.Equal((byte)12, fresh.config_view.no_of_batteries);
                Assert.Equal((ushort)3860, fresh.set_point_view.warn_limit_over_volt);
                // A field the test did not change still reads 160, so the write left untouched
                // values as they were.
                Assert.Equal((ushort)160, fresh.set_point_view.alarm_current_threshold);
            }
        }

        [Fact]
        public void a_read_with_no_bms_answering_times_out()
        {
            using (standin silent = new standin("silent_port.py"))
            {
                main_form_class window = window_on(silent.port);
                // 1.5 s keeps the timeout case short.
                window.bms_config_timeout = 1500;
                Assert.True(window.start_bms_read());
                wait(window);
                Assert.Contains("Time Out Attempting to Read BMS Configuration", window.log_contents);
                // The view still holds 4, so a timed-out read puts nothing into it.
                Assert.Equal((byte)4, window.config_view.no_of_batteries);
            }
        }

        [Fact]
        public void cancel_ends_a_running_write()
        {
            using (standin silent = new standin("silent_port.py"))
            {
                main_form_class window = window_on(silent.port);
                Assert.True(window.start_bms_write());
                // Cancel is called right after the start, while the write is still waiting on the
                // silent port.
                window.cancel_bms_transfer();
                wait(window);
                Assert.Contains("Configure BMS, Canceled by User", window.log_contents);
            }
        }

        [Fact]
        public void a_port_that_is_not_there_is_reported()
        {
            main_form_class window = window_on("/dev/ttyUSB99");
            // start_bms_read fails at once for a port that does not exist, so there is no job to
            // wait for.
            Assert.False(window.start_bms_read());
            Assert.Contains("port not found", window.log_contents);
        }
    }
}

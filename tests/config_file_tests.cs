/*
 * Exercises the main window's configuration handling from end to end. It opens the configuration
 * shipped in the application folder, saves to XML with a companion .h header, and reopens the
 * saved file. It also covers password checks and the refusal of hand-edited, truncated or
 * out-of-order files. Each test builds its own window through test_folder and writes into its own
 * temporary folder, so no test sees another's files.
 */
using System;
using System.IO;
using monitoring_configuration;
using Xunit;

namespace configuration_monitoring.tests
{
    public class config_file_tests
    {
        [Fact]
        public void the_window_opens_the_shipped_configuration_with_its_hash_checked()
        {
            // Building the window already opens the configuration in the application folder, so
            // the log must show it opened and was not refused.
            main_form_class window = test_folder.window();
            Assert.Contains("Opened", window.log_contents);
            Assert.DoesNotContain("Refused", window.log_contents);
            Assert.IsType<config_set_point_view_class_std>(window.set_point_view);
            Assert.Equal((byte)4, window.config_view.no_of_batteries);
            // With no password stored, any text passes check_password, and the log gives that as
            // the reason.
            Assert.True(window.check_password("anything"));
            Assert.Contains("The configuration has no password", window.log_contents);
        }

        [Fact]
        public void a_saved_file_opens_again_and_its_header_holds_the_saved_values()
        {
            main_form_class window = test_folder.window();
            // The 200 set here comes back as 65 after save and reopen, so the battery count is
            // held to at most 65 on that path.
            window.config_view.no_of_batteries = 200;
            window.config_view.no_of_series_batteries = 5;
            window.config_view.charge_current_set_point_main = 42;
            window.config_view.can_bus_pc_monitor_enabled = true;
            // Saving writes saved.xml and also saved.h beside it, which is the header read below;
            // the password and note travel with the save.
            string file = Path.Combine(test_folder.make(), "saved.xml");
            Assert.True(window.save_config_file(file, "secret", "two values changed"));

            main_form_class reopened = test_folder.window();
            Assert.True(reopened.open_config_file(file));
            Assert.Equal((byte)65, reopened.config_view.no_of_batteries);
            Assert.Equal((byte)42, reopened.config_view.charge_current_set_point_main);
            string header = File.ReadAllText(Path.ChangeExtension(file, ".h"));
            // The header carries the battery count and the main charge set point under fixed
            // names. With CAN bus PC monitoring on, only the enabling define is written.
            Assert.Contains("#define Dassault_Module 65", header);
            Assert.Contains("ChgrCurSetPointDuringMainChg       42", header);
            Assert.Contains("#define EnCANbusPCMonitor", header);
            Assert.DoesNotContain("DisCANbusPCMonitor", header);

            // The password given at save time is checked on reopen, and a wrong one is logged.
            Assert.True(reopened.check_password("secret"));
            Assert.False(reopened.check_password("wrong"));
            Assert.Contains("Wrong password", reopened.log_contents);
        }

        [Fact]
        public void a_hand_edited_or_broken_file_is_refused_with_the_reason()
        {
            main_form_class window = test_folder.window();
            string folder = test_folder.make();
            string file = Path.Combine(folder, "saved.xml");
            // A null password and an empty note are accepted; with CAN bus PC monitoring left off,
            // the header holds the disabling define instead.
            Assert.True(window.save_config_file(file, null, ""));
            Assert.Contains("#define DisCANbusPCMonitor", File.ReadAllText(Path.ChangeExtension(file, ".h")));

            string edited = Path.Combine(folder, "edited.xml");
            // Changing one value by plain text replacement leaves the stored hash stale, so open
            // fails with a hash mismatch.
            File.WriteAllText(edited, File.ReadAllText(file).Replace("<no_of_batteries>4<", "<no_of_batteries>5<"));
            Assert.False(window.open_config_file(edited));
            Assert.Contains("XML hash mis-match", window.log_contents);

            string broken = Path.Combine(folder, "broken.xml");
            // The first 300 characters are not a whole XML document, so open fails; the battery
            // count still reads 4, so failed opens leave the loaded values as they were.
            File.WriteAllText(broken, File.ReadAllText(file).Substring(0, 300));
            Assert.False(window.open_config_file(broken));
            Assert.Equal((byte)4, window.config_view.no_of_batteries);
        }

        [Fact]
        public void temperature_control_values_beyond_a_byte_survive_a_save_and_pick_the_cyrazo_view()
        {
            main_form_class window = test_folder.window();
            // 300 does not fit in a byte and -5 does not fit in an unsigned one; both must come
            // back unchanged, as ushort and short, and reopening must restore the cyrazo view type
            // rather than the standard one.
            config_set_point_view_class_cyrazo cyrazo = new config_set_point_view_class_cyrazo();
            cyrazo.pack_id = 300;
            cyrazo.target_temp = -5;
            window.set_point_view = cyrazo;
            string file = Path.Combine(test_folder.make(), "cyrazo.xml");
            Assert.True(window.save_config_file(file, null, ""));

            Assert.True(window.open_config_file(file));
            config_set_point_view_class_cyrazo reopened = Assert.IsType<config_set_point_view_class_cyrazo>(window.set_point_view);
            Assert.Equal((ushort)300, reopened.pack_id);
            Assert.Equal((short)-5, reopened.target_temp);
        }

        [Fact]
        public void set_points_that_break_their_order_are_not_saved()
        {
            main_form_class window = test_folder.window();
            // Alarm equal to warning breaks the rule that the alarm be strictly above it. Save
            // then returns false, logs both values, and creates no file.
            window.set_point_view.warn_limit_over_temp_battery = 60;
            window.set_point_view.alarm_limit_over_temp_battery = 60;
            string file = Path.Combine(test_folder.make(), "bad.xml");
            Assert.False(window.save_config_file(file, null, ""));
            Assert.Contains("Cell Over Temp alarm (60) <= Cell Over Temp Warning (60)", window.log_contents);
            Assert.False(File.Exists(file));
        }
    }
}

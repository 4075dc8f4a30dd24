/*
 * Covers start-up pieces: sign-in against a permissions file encrypted by the program's encrypt
 * command, grid property editing through type converters, and the drop-down editor for warning
 * flags. run_program starts configuration_monitoring.exe as its own process. type_into sets a
 * property the way a property grid does, converting from text.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using monitoring_configuration;
using Xunit;

namespace configuration_monitoring.tests
{
    public class start_tests
    {
        static int run_program(string arguments)
        {
            string exe = Path.Combine(test_folder.application_folder, "configuration_monitoring.exe");
            bool mono = Type.GetType("Mono.Runtime") != null;
            // Under Mono, the exe path goes to mono as its first argument; arguments pass through
            // as given, so callers quote paths themselves.
            ProcessStartInfo info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + arguments);
            info.UseShellExecute = false;
            using (Process p = Process.Start(info))
            {
                p.WaitForExit(60000);
                return p.ExitCode;
            }
        }

        [Fact]
        public void sign_in_admits_only_a_user_of_the_encrypted_permissions_file()
        {
            string folder = test_folder.make();
            string permissions = Path.Combine(folder, "permissions");
            Directory.CreateDirectory(permissions);
            string identity = "";
            // With no permissions file yet, authorization fails.
            Assert.False(new secure.Class_Common().check_authorization(ref identity, folder));

            File.WriteAllText(Path.Combine(permissions, "users.txt"), "authorized users\nsomebody_else\n");
            // encrypt turns users.txt in the given folder into secure.txt; a list without the
            // current Windows identity still fails.
            Assert.Equal(0, run_program("encrypt \"" + permissions + "\""));
            Assert.False(new secure.Class_Common().check_authorization(ref identity, folder));

            // Once the current identity is listed, authorization passes and returns the name
            // through the ref argument. secure.txt's first line no longer reads as the plain
            // header.
            File.WriteAllText(Path.Combine(permissions, "users.txt"), "authorized users\n" + WindowsIdentity.GetCurrent().Name + "\n");
            Assert.Equal(0, run_program("encrypt \"" + permissions + "\""));
            Assert.NotEqual("authorized users", File.ReadAllText(Path.Combine(permissions, "secure.txt")).Split('\n')[0]);
            Assert.True(new secure.Class_Common().check_authorization(ref identity, folder));
            Assert.Equal(WindowsIdentity.GetCurrent().Name, identity);
        }

        static object type_into(object view, string property, string text)
        {
            PropertyDescriptor descriptor = TypeDescriptor.GetProperties(view)[property];
            // The converter must take strings but not DateTime.
            Assert.True(descriptor.Converter.CanConvertFrom(typeof(string)));
            Assert.False(descriptor.Converter.CanConvertFrom(typeof(DateTime)));
            descriptor.SetValue(view, descriptor.Converter.ConvertFromString(null, System.Globalization.CultureInfo.CurrentCulture, text));
            return descriptor.GetValue(view);
        }

        [Fact]
        public void grid_rows_take_typed_numbers_counts_enums_and_bools()
        {
            main_form_class window = test_folder.window();
            Assert.Equal((ushort)3750, type_into(window.set_point_view, "end_main_charge_vcell_limit", "3750"));
            Assert.Equal((sbyte)-3, type_into(window.set_point_view, "warn_low_temp_threshold_discharge", "-3"));
            // Typed values outside a property's range come back limited: 300 batteries reads 65,
            // bms_number 0 reads 1, revision 150 reads 99, and below a queue time of 9000 reads
            // 5000.
            Assert.Equal((byte)65, type_into(window.config_view, "no_of_batteries", "300"));
            Assert.Equal((byte)1, type_into(window.config_view, "bms_number", "0"));
            Assert.Equal((byte)99, type_into(window.config_view, "customer_revision", "150"));
            Assert.Equal(_BATTERY_TYPE.U2412Xp, type_into(window.config_view, "battery_type", "U2412Xp"));
            Assert.Equal(true, type_into(window.config_view, "bms_fault_used", "True"));
            Assert.Equal(2000u, type_into(window.user_view, "bms_delay_before_connection", "2000"));
            Assert.Equal(5000u, type_into(window.user_view, "printer_check_queue_time", "9000"));
        }

        /// <summary>
        /// Serves as every service the editor asks for. Dialogs report OK, and the drop-down checks
        /// LowSoc and clears Cell_OV in the list the editor shows.
        /// </summary>
        class check_all_editor_service : IServiceProvider, IWindowsFormsEditorService
        {
            public object GetService(Type service_type) { return this; }
            public void CloseDropDown() { }
            public DialogResult ShowDialog(Form dialog) { return DialogResult.OK; }
            public void DropDownControl(Control control)
            {
                CheckedListBox list = (CheckedListBox)control;
                list.SetItemChecked(list.Items.IndexOf(Early_Warning_Flags.LowSoc), true);
                list.SetItemChecked(list.Items.IndexOf(Early_Warning_Flags.Cell_OV), false);
            }
        }

        [Fact]
        public void warning_editor_returns_the_or_of_the_checked_flags()
        {
            main_form_class window = test_folder.window();
            PropertyDescriptor descriptor = TypeDescriptor.GetProperties(window.config_view)["early_warning_flags"];
            System.Drawing.Design.UITypeEditor editor = (System.Drawing.Design.UITypeEditor)descriptor.GetEditor(typeof(System.Drawing.Design.UITypeEditor));
            // Starting from Cell_OV | Cell_UV, the list is changed as above, so the result is
            // LowSoc | Cell_UV: untouched checks stay, and the value returned is the OR of what
            // remains checked.
            object result = editor.EditValue(null, new check_all_editor_service(), Early_Warning_Flags.Cell_OV | Early_Warning_Flags.Cell_UV);
            Assert.Equal(Early_Warning_Flags.LowSoc | Early_Warning_Flags.Cell_UV, result);
        }
    }
}

using System;
using System.IO;
using System.Windows.Forms;

namespace monitoring_configuration
{
    static class Program
    {
        /// <summary>
        /// The program starts behind the sign-in check: only a user named in the encrypted
        /// permissions file (permissions/secure.txt beside the exe) opens the main window.
        /// "configuration_monitoring.exe encrypt folder" is the administrator's job: it turns
        /// folder/users.txt into folder/secure.txt and ends.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "encrypt")
            {
                try
                {
                    new secure.Class_Common().encrypt(args[1]);
                    Console.WriteLine("encrypted " + Path.Combine(args[1], "users.txt") + " into " + Path.Combine(args[1], "secure.txt"));
                    return 0;
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("encrypt failed: " + e.Message);
                    return 1;
                }
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string identity = "";
            string application_folder = Path.GetDirectoryName(Application.ExecutablePath);
            if (!new secure.Class_Common().check_authorization(ref identity, application_folder))
            {
                string message = "User " + identity + " is not authorized to run this program";
                Console.Error.WriteLine(message);
                MessageBox.Show(message, "Not authorized", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return 2;
            }

            Application.Run(new main_form_class(identity, application_folder));
            return 0;
        }
    }
}

using System;
using System.IO;
using monitoring_configuration;

namespace configuration_monitoring.tests
{
    /// <summary>A fresh folder for one test, and the main window made as the program makes it.</summary>
    static class test_folder
    {
        public static string make()
        {
            string dir = Path.Combine(Path.GetTempPath(), "cm_test_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string application_folder
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>The main window opened in the test's output folder, where the shipped configuration lies.</summary>
        public static main_form_class window()
        {
            return new main_form_class("tester", application_folder);
        }

        /// <summary>The main window with its serial jobs on port.</summary>
        public static main_form_class window_on(string port)
        {
            main_form_class on_port = window();
            on_port.user_view.only_use_com_port = port;
            return on_port;
        }
    }
}

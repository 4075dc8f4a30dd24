/*
 * Covers BMS firmware flashing, production orders and battery firmware file checks through the
 * main window. A firmware file is text in which an @address line starts a block of hex byte lines
 * and q ends the file; the helpers build such files from repeatable byte patterns. Flash tests
 * serve the port with stubs/boot_loader_standin.py through standin and compare the bytes it
 * records with the bytes put into the file. The parsing tests need no port and read their outcome
 * from the log.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using monitoring_configuration;
using zenrolio;
using Xunit;

namespace configuration_monitoring.tests
{
    public class flash_tests
    {
        /// <summary>Text lines of 16 hex bytes, and the bytes themselves.</summary>
        static string hex_lines(byte[] data)
        {
            // Each 16 bytes become one line of two-digit uppercase hex joined by spaces; 300 bytes
            // give 18 full lines and a last line of 12.
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < data.Length; i += 16)
                text.AppendLine(string.Join(" ", data.Skip(i).Take(16).Select(b => b.ToString("X2"))));
            return text.ToString();
        }

        static byte[] pattern(int length, int seed)
        {
            // Byte i is i*7+seed cut to 8 bits, so each seed gives its own repeatable content; for
            // seed 1 the bytes start 01 08 0F.
            return Enumerable.Range(0, length).Select(i => (byte)(i * 7 + seed)).ToArray();
        }

        /// <summary>A BMS firmware folder with one file of part number PN12345, and its bytes.</summary>
        static byte[] firmware_folder(string folder)
        {
            // 300 code bytes start at @4A00 and 32 bytes at @FFE0 end at FFFF; the array returned
            // is the code followed by the vector bytes, the order a flash must deliver them in.
            byte[] code = pattern(300, 1);
            byte[] vector = pattern(32, 3);
            vector[0x1F] = 0x40;
            // the data lines end in a space, as some tools write them
            File.WriteAllText(Path.Combine(folder, "PN12345_rev2.txt"), "@4A00\n" + hex_lines(code).Replace(Environment.NewLine, " \n") + "@FFE0\n" + hex_lines(vector).Replace(Environment.NewLine, " \n") + "q\n");
            return code.Concat(vector).ToArray();
        }

        static main_form_class flashing_window(string port, string firmware)
        {
            main_form_class window = test_folder.window_on(port);
            window.user_view.bms_firmware_directory = firmware;
            // Two init retries keep the silent-port test short and match the "after 2 tries"
            // message it expects.
            window.user_view.bms_firmware_init_retries = 2;
            return window;
        }

        [Fact]
        public void a_flash_sends_the_firmware_image_to_the_boot_loader()
        {
            string folder = test_folder.make();
            byte[] image = firmware_folder(folder);
            string received = Path.Combine(folder, "received.bin");
            using (standin boot_loader = new standin("boot_loader_standin.py", "--image " + received))
            {
                main_form_class window = flashing_window(boot_loader.port, folder);
                // The part number is given in lower case and still finds the PN12345 file; an
                // empty second argument is accepted here with production off.
                Assert.True(window.flash_bms("pn12345", ""));
                // The 300 code bytes go out as two code frames, followed by the vector frame.
                Assert.Contains("Flashed PN12345 (2 code frames and the vector frame)", window.log_contents);
                // The received image must equal code then vector bytes exactly.
                Assert.Equal(image, File.ReadAllBytes(received));
            }
        }

        [Fact]
        public void a_production_order_prints_a_label_and_records_each_unit_until_none_is_left()
        {
            string folder = test_folder.make();
            firmware_folder(folder);
            string orders = Path.Combine(folder, "orders");
            Directory.CreateDirectory(orders);
            string labels = Path.Combine(folder, "labels.txt");
            using (standin printer = new standin("label_printer_standin.py", Path.Combine(folder, "printer") + " " + labels))
            using (standin boot_loader = new standin("boot_loader_standin.py", "--image " + Path.Combine(folder, "received.bin")))
            {
                // The printer port reaches the program only through this environment variable. The
                // current directory is also changed; both settings are process-wide and outlast
                // the test.
                Environment.SetEnvironmentVariable("LABEL_PRINTER", printer.port);
                Environment.CurrentDirectory = test_folder.application_folder;
                main_form_class window = flashing_window(boot_loader.port, folder);
                window.user_view.production = true;
                window.user_view.printer_exists = false;
                window.user_view.printer_check_queue_time = 500;
                window.user_view.flashed_orders_directory = orders;
                // In production, a flash before any order is started fails.
                Assert.False(window.flash_bms("PN12345", "S1"));
                // The order is for part PN12345 with a count of 2; later flashes pass an empty
                // part number and use the order's part.
                Assert.True(window.start_order("PN12345", "SO77", 2));
                Assert.True(window.flash_bms("", "S1"));
                Assert.Contains("1 of order SO77 left", window.log_contents);
                System.Threading.Thread.Sleep(1100);
                Assert.True(window.flash_bms("", "S2"));
                Assert.Contains("0 of order SO77 left", window.log_contents);
                // With the count at zero, a further flash is refused.
                Assert.False(window.flash_bms("", "S3"));

                // Each flashed unit leaves one file in a folder named after the order. Sorting by
                // content keeps the check independent of file names, and each record starts with
                // the quoted serial and part number.
                string[] records = Directory.GetFiles(Path.Combine(orders, "SO77")).Select(File.ReadAllText).OrderBy(r => r).ToArray();
                Assert.Equal(2, records.Length);
                Assert.StartsWith("\"S1\",\"PN12345\",", records[0]);
                Assert.StartsWith("\"S2\",\"PN12345\",", records[1]);
                // After a short wait, the file the printer script writes holds one identical label
                // line per unit.
                System.Threading.Thread.Sleep(500);
                Assert.Equal(new[] { "A50,20,0,4,1,1,N,\"PN12345\"", "A50,20,0,4,1,1,N,\"PN12345\"" },
                    File.ReadAllLines(labels));
            }
        }

        [Fact]
        public void a_flash_with_no_boot_loader_answering_fails_after_the_set_retries()
        {
            string folder = test_folder.make();
            firmware_folder(folder);
            using (standin silent = new standin("silent_port.py"))
            {
                main_form_class window = flashing_window(silent.port, folder);
                // The silent port never answers, so the flash stops after the two retries set in
                // flashing_window and logs each try.
                Assert.False(window.flash_bms("PN12345", ""));
                Assert.Contains("try 2: no answer", window.log_contents);
                Assert.Contains("the BMS did not answer after 2 tries", window.log_contents);
            }
        }

        [Fact]
        public void bms_firmware_files_without_their_start_address_or_vector_frame_or_ending_early_are_refused()
        {
            string folder = test_folder.make();
            main_form_class window = flashing_window("no", folder);
            // A first address other than @4A00 is refused by name.
            File.WriteAllText(Path.Combine(folder, "AB00001.txt"), "@4B00\n00 11\n@FFE0\nq\n");
            Assert.False(window.flash_bms("AB00001", ""));
            Assert.Contains("Missing Start Address @4A00", window.log_contents);
            // A file whose @FFE0 block comes after q, and below one with no @FFE0 block at all,
            // both fail with the same vector frame count message. This case runs on a background
            // thread with a ten-second limit, so a hang fails the test instead of blocking it.
            File.WriteAllText(Path.Combine(folder, "AB00001.txt"), "@4A00\n00 11\nq\n@FFE0\n" + hex_lines(pattern(32, 3)));
            bool flashed = true;
            System.Threading.Thread flash = new System.Threading.Thread(() => flashed = window.flash_bms("AB00001", "")) { IsBackground = true };
            flash.Start();
            Assert.True(flash.Join(10000));
            Assert.False(flashed);
            Assert.Contains("# of vector frames is 1 != 0", window.log_contents);
            File.WriteAllText(Path.Combine(folder, "AB00001.txt"), "@4A00\n00 11\n");
            Assert.False(window.flash_bms("AB00001", ""));
            Assert.Contains("# of vector frames is 1 != 0", window.log_contents);
            // @5000 is not an accepted address and is quoted in the log.
            File.WriteAllText(Path.Combine(folder, "AB00001.txt"), "@4A00\n00 11\n@5000\n22\n");
            Assert.False(window.flash_bms("AB00001", ""));
            Assert.Contains("Unknown start address in firmware file - @5000", window.log_contents);
            // A part number with no matching file in the firmware folder is refused and named.
            Assert.False(window.flash_bms("ZZ99999", ""));
            Assert.Contains("No firmware file for part number ZZ99999", window.log_contents);
        }

        [Fact]
        public void part_numbers_match_the_first_seven_characters_ignoring_case()
        {
            // Display names are the first seven characters of each file name, or the whole name
            // when shorter. A request matches when its first seven characters equal a display
            // name, ignoring case, so "abcdefgh99" picks ABCDEFGH12.txt. A six-character request
            // matches nothing and leaves no file selected.
            info_class info = new info_class(new[] { "/fw/ABCDEFGH12.txt", "/fw/XY1.txt" });
            Assert.Equal(new[] { "ABCDEFG", "XY1" }, info.display_name);
            Assert.True(info.set_selected_index("abcdefgh99"));
            Assert.Equal("/fw/ABCDEFGH12.txt", info.get_selected_index_file());
            Assert.False(info.set_selected_index("ABCDEF"));
            Assert.Null(info.get_selected_index_file());
        }

        [Fact]
        public void a_battery_firmware_file_shows_its_frames_and_a_broken_one_its_error()
        {
            string folder = test_folder.make();
            string file = Path.Combine(folder, "module.txt");
            // 600 bytes at @C000 split into a 512-byte frame and an 88-byte frame at C200 (C000 +
            // 0x200). Sequence numbers run 0, 1, and the vector frame takes the next one, 2.
            File.WriteAllText(file, "@C000\n" + hex_lines(pattern(600, 5)).Replace(Environment.NewLine, " \n") + "@FFE0\n" + hex_lines(pattern(32, 9)) + "q\n");
            main_form_class window = test_folder.window();
            Assert.True(window.check_battery_firmware_file(file));
            Assert.Contains("code frame: address C000, sequence 0, length 512", window.log_contents);
            Assert.Contains("code frame: address C200, sequence 1, length 88", window.log_contents);
            Assert.Contains("vector frame: address FFE0, sequence 2, length 32", window.log_contents);

            // With the vector block placed after q, the check fails with a vector frame problem.
            File.WriteAllText(file, "@C000\n00 11 22\nq\n@FFE0\n" + hex_lines(pattern(32, 9)));
            Assert.False(window.check_battery_firmware_file(file));
            Assert.Contains("Vector Frame Problem", window.log_contents);

            // A second block at @C100 is refused and its address named.
            File.WriteAllText(file, "@C000\n00 11 22\n@C100\n33\n");
            Assert.False(window.check_battery_firmware_file(file));
            Assert.Contains("Problem address @C100", window.log_contents);

            // Battery firmware must start at @C000, unlike BMS firmware at @4A00.
            File.WriteAllText(file, "@8000\n00\n");
            Assert.False(window.check_battery_firmware_file(file));
            Assert.Contains("Missing start address @C000", window.log_contents);
        }
    }
}

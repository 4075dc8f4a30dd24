/*
 * Holds firmware file paths with short display names, tracks which file is selected and stores the
 * current order's details. The constructor builds display_name parallel to file_list,
 * set_selected_index matches a name against it, and the getters return the matching path or name,
 * or null when nothing is selected.
 */
using System;
using System.IO;

namespace monitoring_configuration
{
    class info_class
    {
        public string[] file_list;
        public string[] display_name;
        public int selected_index;
        public string sales_order_number;
        public uint quantity;
        public string firmware_part_number;
        public uint remaining_quantity;
        private const int MAX_DISPLAY_LENGTH = 7;
        public info_class(string[] file_list)
        {
            this.file_list = file_list;
            display_name = new string[file_list.Length];
            int length;
            int i = 0;
            foreach (string s  in file_list)
            {
                length = Path.GetFileNameWithoutExtension(s).Length;
                // Names are cut to 7 characters, so "ABCDEFGHI.bin" shows as "ABCDEFG" and
                // "AB.bin" as "AB".
                if (length > MAX_DISPLAY_LENGTH)
                {
                    length = MAX_DISPLAY_LENGTH;
                }
                display_name[i++] = Path.GetFileNameWithoutExtension(s).Substring(0, length);
            }
            selected_index = -1;
        }



        public bool set_selected_index(string firmware_file_name)
        {
            selected_index = 0;
            while (selected_index < display_name.Length)
            {
                // Compares at most 7 characters, ignoring case, so "abcdefgXYZ" matches "ABCDEFG";
                // the first match wins.
                if (String.Compare(firmware_file_name,0, display_name[selected_index], 0, MAX_DISPLAY_LENGTH, true) == 0)
                {
                    return true;
                }
                selected_index++;
            }
            // -1 marks no selection, as after construction.
            selected_index = -1;
            return false;
        }

        public string get_selected_index_file()
        {
            if (selected_index >= 0 && selected_index < file_list.Length)
            {
                return file_list[selected_index];
            }
            return null;
        }

        public string get_selected_index_display_name()
        {
            if (selected_index >= 0 && selected_index < file_list.Length)
            {
                return display_name[selected_index];
            }
            return null;
        }

        public void initialize_order(uint quantity, string sales_order_number, string firmware_part_number)
        {
            this.quantity = quantity;
            this.sales_order_number = sales_order_number;
            this.firmware_part_number = firmware_part_number;
            // Remaining quantity starts at the full ordered quantity.
            remaining_quantity = quantity;
        }
    }
}

using System;
using System.IO;
using System.Globalization;

namespace zenrolio
{
    public class firmware_file_class
    {
        // constants
        private const string BMS_CODE_START_ADDRESS = "@4A00";
        private const byte MAX_LINE_LENGTH = 16;
        private const byte MAX_LINES_IN_ONE_FRAME = 16;
        /// <summary>
        /// Frame numbers are bytes, so at most 255 code frames fit (255 × 256 = 65280 bytes). One
        /// more frame throws IndexOutOfRangeException.
        /// </summary>
        private const byte MAX_CODE_FRAMES = 255;
        private const byte BOOTLOADER_LOCATION_HIGH_BYTE = 0x40;

        private const byte BOOTLOADER_VECTOR_ADDRESS_TO_MODIFY = 0x1F;
        // member variables or fields

        private bool terminator_found = false;

        public single_frame_class[] code_frames;
        public byte no_code_frames = 0;
        public single_frame_class vector_frame;
        public byte no_vector_frame = 0;

        private string[] file_data;

        private byte[] single_frame_data;
        private uint current_line = 0;

        char[] separator = { ' ' };

      
        // Class constructor and destructor
        public firmware_file_class()
        {
            current_line = 0;
            terminator_found = false;
            no_code_frames = 0;
            no_vector_frame = 0;

            code_frames = new single_frame_class[MAX_CODE_FRAMES];
        }

        ~firmware_file_class()
        {
        }


        // Member functions and methods
        void build_vector_frame()
        {
            string[] str_array;
            int cnt = 0;

            // The 'q' must come within 16 data lines of @FFE0. Otherwise the loop ends without
            // setting terminator_found and parse throws.
            for (byte j = 0; j < MAX_LINES_IN_ONE_FRAME; j++)
            {
                if (current_line >= (uint)file_data.Length)     // end of file reached
                    break;

                if (file_data[current_line].StartsWith("@"))
                {
                    throw new Exception("Unknown start address in firmware file - " + file_data[current_line]);   // Unknown start address
                }

                if (file_data[current_line].StartsWith("q"))    // terminator
                {
                    terminator_found = true;
                    break;
                }

                str_array = file_data[current_line++].Trim().Split(separator);      // get the next line, trimmed, and break it up by the separator


                if (str_array.Length <= 0 || str_array.Length > MAX_LINE_LENGTH)
                    break;

                for (int i = 0; i < str_array.Length; i++)
                {
                    byte data_byte;

                    // Tokens that are not hex, such as empty ones from repeated spaces, are
                    // dropped without error.
                    if (Byte.TryParse(str_array[i], NumberStyles.HexNumber, null, out data_byte))
                        single_frame_data[cnt++] = data_byte;
                }
            }

            if (cnt > 0)
            {
                // Frame number 200 marks the vector frame; code frames are numbered from 0 in file
                // order.
                vector_frame = new single_frame_class(200, cnt, single_frame_data);

                // Modify vector address pointing to the bootloader - need to set the high byte to point to 0x4000
                vector_frame.frame_data[BOOTLOADER_VECTOR_ADDRESS_TO_MODIFY] = BOOTLOADER_LOCATION_HIGH_BYTE;

                no_vector_frame++;
            }
        }

        void build_code_frame()
        {
            string[] str_array;
            int cnt = 0;

            for (byte j = 0; j < MAX_LINES_IN_ONE_FRAME; j++)
            {
                if (current_line >= (uint)file_data.Length)     // end of file reached
                    break;

                // The marker line is left unconsumed so parse can act on it.
                if (file_data[current_line].StartsWith("@") || file_data[current_line].StartsWith("q"))   // New start address or terminator
                {
                    break;
                }

                str_array = file_data[current_line++].Trim().Split(separator);      // get the next line, trimmed, and break it up by the separator


                if (str_array.Length <= 0 || str_array.Length > MAX_LINE_LENGTH)
                    break;

                for (int i = 0; i < str_array.Length; i++)
                {
                    byte data_byte;

                    if (Byte.TryParse(str_array[i], NumberStyles.HexNumber, null, out data_byte))
                        single_frame_data[cnt++] = data_byte;
                }
            }

            if (cnt > 0)
            {
                code_frames[no_code_frames] = new single_frame_class(no_code_frames, cnt, single_frame_data);
                no_code_frames++;
            }

        }

        /// <summary>
        /// Position and counters are reset only in the constructor, so each instance parses one
        /// file.
        /// </summary>
        public void parse(string file_name)
        {
            file_data = File.ReadAllLines(file_name);

            // BMS file will start with 4A00

            if (string.Compare(file_data[0], BMS_CODE_START_ADDRESS, true) == 0)    // String comparison
            {

                current_line++;    // skip over start address
                // Shared scratch buffer for every frame. 16 lines of at most 16 bytes fill exactly
                // 256, and single_frame_class copies only the first cnt bytes, so reusing it
                // across frames does not leak old data.
                single_frame_data = new byte[256];

                while (current_line < (uint)file_data.Length && !terminator_found)     // Keep reading frames till we hit the terminator or end of file
                {
                    if (file_data[current_line].StartsWith("@"))
                    {
                        if (string.Compare(file_data[current_line], "@FFE0", true) == 0)  // Vector Start
                        {
                            current_line++;                         // skip start address
                            build_vector_frame();
                            if (terminator_found)                   // Got to 'q', so we are at the end of vector frame
                                break;
                            else
                                throw new Exception("Terminator q not found in firmware file ");
                        }
                        else
                        {
                            throw new Exception("Unknown start address in firmware file - " + file_data[current_line]);   // Unknown start address
                        }
                    }
                    else if (file_data[current_line].StartsWith("q"))
                    {
                        // A terminator before @FFE0 ends the file without a vector frame.
                        terminator_found = true;
                    }
                    else
                    {
                        build_code_frame();
                    }
                }
            }
            else
            {
                throw new Exception("Missing Start Address @4A00 at start of firmware file");          // Unknown start of the firmware file
            }

            // This also rejects a file that ends without ever reaching @FFE0.
            if (no_vector_frame != 1)
            {
                throw new Exception("# of vector frames is 1 != " + no_vector_frame + "in firmware file");
            }
        }

        // Class which holds one chunk of the firmware binary.
        public class single_frame_class
        {
            public byte frame_no;
            public int frame_length;

            // raw data to be sent out
            public byte[] frame_data;

            public single_frame_class(byte frame_no, int frame_length, byte[] frame_data)
            {
                this.frame_no = frame_no;
                this.frame_length = frame_length;  // store the frame lenth as given by the caller
                
                // Allocate enough space for the frame
                this.frame_data = new byte[frame_length];

                for (int i = 0; i < frame_length; i++)
                {
                    this.frame_data[i] = frame_data[i];
                }
            }
        }

    }
}

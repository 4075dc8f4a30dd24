/*
 * Turns a text firmware image into 512-byte frames for RS485 transfer. The image is made of
 * "@address" lines, lines of hex byte tokens and an optional "q" terminator. parse reads every
 * line and requires the first to be @C000, then walks the lines with the shared cursor
 * current_line. An address below 0xF800 starts a run of code frames, which build_code_frame fills
 * through fill_line, and segment_change stamps each frame with an address that moves forward 512
 * per full frame. @FFE0 builds the single vector frame and stops parsing. The results are
 * code_frames with its count no_code_frames, and vector_frame.
 */
using System;
using System.IO;
using System.Globalization;


public class batt_firmware_file_class
{
    /// <summary>
    /// Hex tokens allowed per line; 16 bytes times 32 lines gives 512, exactly one frame.
    /// </summary>
    private const byte MAX_LINE_LENGTH = 16;
    private const ushort MAX_CODE_FRAMES = 32767;
    private const string BATT_CODE_START_ADDRESS = "@C000";
    private const ushort RS485_FRAME_SIZE = 512;
    private const byte NO_LINES_IN_FRAME = 32;   // (RS485_FRAME_SIZE/MAX_LINE_LENGTH)
    private const ushort SEGMENT_SIZE = 512;
    private const byte BOOT_LOADER_LSB = 0x00;
    private const byte BOOT_LOADER_MSB = 0xf8;
    /// <summary>
    /// Byte offset in the vector frame that gets patched; 0xFFE0 + 30 is address 0xFFFE.
    /// </summary>
    private const byte boot_loader_pos_change_lsb = 30;


    private char[] separator = new char[] { ' ' };


    public class single_frame_class
    {
        public byte seq_no;
        public ushort len;
        public ushort seg_addr;
        public byte[] frame_data;
        public single_frame_class(ushort seg_addr, byte seq_no, ushort len, byte[] frame_data)
        {
            this.seg_addr = seg_addr;
            this.seq_no = seq_no;
            this.len = len;
            // The buffer is always 512 bytes and bytes past len are set to 0xFF, so len must not
            // exceed 512 and the source must hold at least len bytes.
            this.frame_data = new byte[RS485_FRAME_SIZE];
            for (uint i = 0; i < len; i++)
            {
                this.frame_data[i] = frame_data[i];
            }
            for (uint i = len; i < RS485_FRAME_SIZE; i++)
            {
                this.frame_data[i] = 0xff;
            }
        }
    }

    public single_frame_class[] code_frames;
    public single_frame_class vector_frame;
    /// <summary>
    /// Set to true to end the loop in parse.
    /// </summary>
    private bool terminator_found;
    public ushort no_code_frames;
    public byte no_vector_frame;
    /// <summary>
    /// Shared read cursor; parse and the build methods advance it past each line they consume,
    /// while fill_line only reads it.
    /// </summary>
    private uint current_line;
    private string[] file_data;
    private byte[] single_frame_data;
    private ushort current_frame_len;
    /// <summary>
    /// cur_seg_addr is the address just past the last byte placed; next_seg_addr is the end of its
    /// 512-byte segment.
    /// </summary>
    private ushort cur_seg_addr, next_seg_addr;
    private byte seq_no;
    /// <summary>
    /// Address stamped on the next frame built.
    /// </summary>
    private ushort seg_addr_used;
    public batt_firmware_file_class()
    {
        this.no_code_frames = 0;
        this.no_vector_frame = 0;
        this.current_line = 0;
        this.terminator_found = false;
        this.code_frames = new single_frame_class[MAX_CODE_FRAMES];
    }
    ~batt_firmware_file_class()
    {
    }
    private void build_vector_frame()
    {
        current_frame_len = 0;
        if (current_line >= file_data.Length)
        {
	        terminator_found = true;
        }
        else
        {
            single_frame_data = new byte[RS485_FRAME_SIZE];
	        if (fill_line())
		    {
                current_line++;
                if (current_line < file_data.Length)
                {
                    fill_line();
	                current_line++;
	            }
	            else
                {
                    terminator_found = true;
                }
            }
            if (current_frame_len > 0)
            {
                // Writes 0x00 then 0xF8, the little-endian word 0xF800, over whatever the file
                // held for address 0xFFFE.
                single_frame_data[boot_loader_pos_change_lsb] = BOOT_LOADER_LSB;
                single_frame_data[boot_loader_pos_change_lsb+1] = BOOT_LOADER_MSB;
	            vector_frame = new single_frame_class( seg_addr_used, seq_no, current_frame_len, single_frame_data);
                // Setting the terminator here means no line after the vector data is read.
                terminator_found = true;
                no_vector_frame++;
            }
            else
            {
                throw new Exception("Vector Frame Problem " + file_data[current_line]);
            }
        }
    }

    /// <summary>
    /// Appends the current line's hex bytes to single_frame_data at current_frame_len. Returns
    /// false without reading bytes on an "@" or "q" line, which is where callers stop a frame.
    /// </summary>
    private bool fill_line()
    {
        if (file_data[current_line].StartsWith("@") || file_data[current_line].StartsWith("q"))
            return false;
        // Leading and trailing spaces are trimmed first; repeated spaces give empty tokens. They
        // are skipped below but still count towards the 16-token limit. An empty line gives one
        // empty token and is consumed with no bytes.
        string[] tokens = file_data[current_line].Trim().Split(separator);
        if ((tokens.Length > 0) && (tokens.Length <= MAX_LINE_LENGTH))
        {
            byte data_byte;
            for (uint i = 0; i < tokens.Length; i++)
            {
                // HexNumber accepts one or two digits, such as "A" or "ff"; "100" overflows a byte
                // and throws below.
                if (byte.TryParse(tokens[i], NumberStyles.HexNumber, null, out data_byte))
                {
                    single_frame_data[current_frame_len++] = data_byte;
                }
                else if (!string.IsNullOrWhiteSpace(tokens[i]))
                {
                    throw new Exception("Problem address " + file_data[current_line]);
                }
            }
            return true;
        }
        else if (tokens.Length > MAX_LINE_LENGTH)
        {
            throw new Exception("Problem address " + file_data[current_line]);
        }
        else
        {
            return false;
        }
    }    
    private bool segment_change()
    {
        if (cur_seg_addr >= next_seg_addr)
        {
            cur_seg_addr = next_seg_addr;
            seg_addr_used = cur_seg_addr;
            next_seg_addr = (ushort)(cur_seg_addr + SEGMENT_SIZE);
            return true;
        }
        else if ((current_line < file_data.Length) && (file_data[current_line].StartsWith("@")))
        {
            return true;
        }
        return false;
    }
    private void build_code_frame()
    {
        current_frame_len = 0;
        if (current_line >= file_data.Length)
        {
            terminator_found = true;
        }
        else
        {
            single_frame_data = new byte[RS485_FRAME_SIZE];
            // Once fill_line refuses an "@" or "q" line, current_line stays put, so the remaining
            // passes refuse it too and the frame closes at that boundary. Empty lines use up a
            // pass but add no bytes.
            for (byte j = 0; j < NO_LINES_IN_FRAME; j++)
            {
                if (current_line < file_data.Length)
                {
                    if (fill_line())
                    {
                        current_line++;
                    }
                }
                else
                {
                    terminator_found = true;
                }
            }
            if (current_frame_len > 0)
            {
                code_frames[no_code_frames++] = new single_frame_class( seg_addr_used, seq_no, current_frame_len, single_frame_data);
                seq_no++;
                cur_seg_addr += current_frame_len;
                segment_change();
            }
        }
    }

    public void parse( string file_name)
    {
        seq_no = 0;
        file_data = File.ReadAllLines(file_name);
        if (string.Compare(file_data[0], BATT_CODE_START_ADDRESS, true) == 0)
        {
            while ((current_line < file_data.Length) && (terminator_found == false))
            {
                if (file_data[current_line].StartsWith("@"))
                {
                    ushort addr;
                    if (ushort.TryParse(file_data[current_line].Substring(1), NumberStyles.HexNumber, null, out addr))
                    {
                        // Example: after a frame ending at 0xC100, (0xC100 & 0xFF00) + 0x200 is
                        // 0xC300, so the next address must be at least 0xC300. cur_seg_addr starts
                        // at 0, so the first address passes.
                        if (((cur_seg_addr & 0xff00) + SEGMENT_SIZE) > addr)
                        {
                            throw new Exception("Problem address " + file_data[current_line]);
                        }
                        cur_seg_addr = addr;
                        seg_addr_used = cur_seg_addr;
                        if (cur_seg_addr == 0xffe0)
                        {
                            current_line++;
                            build_vector_frame();
                        }
                        else if (cur_seg_addr < 0xf800)
                        {
                            current_line++;
                            next_seg_addr = (ushort)(cur_seg_addr + SEGMENT_SIZE);
                            build_code_frame();
                        }
                        else
                        {
                            throw new Exception("Problem address " + file_data[current_line]);
                        }
                    }
                    else
                    {
                        throw new Exception("Problem address " + file_data[current_line]);
                    }
                }
                else if (file_data[current_line].StartsWith("q"))
                {
                    // A terminator before @FFE0 ends the file without a vector frame.
                    terminator_found = true;
                }
                else
                {
                    // Data lines after a full frame continue into a new frame, stamped with the
                    // seg_addr_used that segment_change set.
                    build_code_frame();
                }
            }
        }
        else
        {
            throw new Exception("Missing start address @C000 at start of module firmware file");
        }
        // A file that ends or hits "q" before @FFE0 fails here, even if code frames were built.
        if (no_vector_frame != 1)
        {
            throw new Exception("Vector Frame Problem ");
        }
    }
}

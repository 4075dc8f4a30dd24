/*
 * Decodes battery-management CAN frames into one data object per BMS and can log those objects to
 * CSV files. The constructor fills can_id_htbl, which maps each expected CAN id to a message type
 * plus either a BMS index or a frame index. open starts a reader thread that looks up each frame
 * in parse_can_msg and hands it to a got_packet_ handler, which writes into all_can_data and flags
 * the BMS in new_data_rxed. Rev1 module frames always land on the first BMS, while rev2 frames
 * carry a 1-based BMS number in byte 0, and the first rev2 frame seen switches parsing to rev2 for
 * good. When logging was enabled before open, a second thread snapshots every BMS under the same
 * lock as the flags, writes rows at a fixed interval, and stops when close clears the shared run
 * flag.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

/*
 * A instance of this bms_can_class may be used to parse GULPER BMS CAN Messages
 * 
 */
public unsafe partial class bms_can_class : canusb_class, IDisposable
{
    //Callback event handler macro for Parse CAN Message succesful
    public event EventHandler rx_expected_response_handler;
    /// <summary>
    /// Raises the expected-response event with the copy-then-test pattern: the delegate is read
    /// once into a local, so an unsubscribe on another thread between the null test and the call
    /// cannot leave a null delegate to invoke. Subscribers run on the calling thread.
    /// </summary>
    protected void raise_rx_expected_response_handler(object sender, EventArgs e)
    {
        EventHandler handler = rx_expected_response_handler;

        if (handler != null)
        {
            handler(sender, e);
        }
    }

    /// <summary>
    /// Event for negative responses; raised through the method below, which uses the same
    /// copy-then-test pattern.
    /// </summary>
    public event EventHandler rx_negative_response_handler;
    protected void raise_rx_negative_response_handler(object sender, EventArgs e)
    {
        EventHandler handler = rx_negative_response_handler;

        if (handler != null)
        {
            handler(sender, e);
        }
    }

    /// <summary>
    /// Cells per module, set only by enable_can_logging; data_snapshot uses it to decide whether
    /// cells 5-6, 7-8 and 9-12 enter the max/min cell search.
    /// </summary>
    public byte no_cells;

    /// <summary>
    /// Field separator for every CSV row the log writers produce.
    /// </summary>
    public string comma = ",";

    /// <summary>
    /// Single-bit masks from bit 0 to bit 7; they are static and writable, so a change made
    /// anywhere affects every instance.
    /// </summary>
    public static byte BIT0 = 1;
    public static byte BIT1 = 2;
    public static byte BIT2 = 4;
    public static byte BIT3 = 8;
    public static byte BIT4 = 16;
    public static byte BIT5 = 32;
    public static byte BIT6 = 64;
    public static byte BIT7 = 128;

    private static int TRACE_LENGTH = 512;

    /// <summary>
    /// Static and therefore shared by all instances: each constructor overwrites it, and every
    /// per-BMS array, loop and range check in this class is sized from it.
    /// </summary>
    public static int MAX_NO_BMS;

    /// <summary>
    /// Payload size of a classic CAN frame; the SOC and intra-balance handlers cap their per-frame
    /// module counts with it (7 when byte 0 is the BMS number, 8 otherwise).
    /// </summary>
    private static int CAN_FRAME_DATA_LENGTH = 8;

    /// <summary>
    /// Subtracted from raw temperature bytes, so a byte of 0..255 maps to -40..215 degrees; a raw
    /// 65 gives 25.
    /// </summary>
    public static int TEMP_OFFSET = 40;

    /// <summary>
    /// Multiplier applied to the pack voltage byte; open stores it before the reader thread starts.
    /// </summary>
    public byte vstack_can_scale_factor;

    /// <summary>
    /// A raw pack current of 32768 means zero; got_packet_can_bmu_vmu_info shows the wrap-around
    /// arithmetic that turns the raw value into a signed current.
    /// </summary>
    public static int CURRENT_OFFSET = 32768;

    public bool got_expected_response;

    /// <summary>
    /// One flag per 0-based BMS index, raised by the reader thread when a frame for that BMS
    /// parses; detect_baud_rate reads entry 0 to decide whether a rate works.
    /// </summary>
    public bool[] new_data_rxed;
    /// <summary>
    /// Reader-thread staging flags; do_work merges them into new_data_rxed and clears them in the
    /// same locked pass.
    /// </summary>
    public bool[] local_new_data_rxed;

    /// <summary>
    /// Rate string passed to open_can_usb; detect_baud_rate overwrites it with each rate it probes,
    /// so the last probed rate stays stored.
    /// </summary>
    private string baud_rate;
    /// <summary>
    /// rx_queue_size goes to the base constructor; rx_queue_check_time is the sleep in milliseconds
    /// when read_can_msg finds no frame.
    /// </summary>
    private int rx_queue_size,
                rx_queue_check_time;

    /// <summary>
    /// Run flag shared by the reader and logger threads; open sets it before starting them and
    /// close clears it to stop both loops.
    /// </summary>
    private bool continue_working = false;
    private Thread worker;

    /// <summary>
    /// Modules per BMS; it bounds every module index in the handlers and sizes several id ranges
    /// and the module log files.
    /// </summary>
    private byte no_of_batteries_monitored;

    private bool uev_18_xp_battery, u27_36xp_battery, p40_24ep_battery;

    /// <summary>
    /// Logger thread, created only when logging was enabled before open.
    /// </summary>
    private Thread data_log_worker;

    /// <summary>
    /// Timestamp text for the current logging round; the logger sets it before the parallel writes,
    /// so every BMS row in one round carries the same value.
    /// </summary>
    private string previous_date_time_str;

    /// <summary>
    /// Per-BMS writers indexed 0-based; all are created, and closed again, by do_data_log_work.
    /// </summary>
    private StreamWriter[] general_data_stream;
    /// <summary>
    /// Module writers indexed [bms, module], both 0-based.
    /// </summary>
    private StreamWriter[,] module_data_stream;

    private StreamWriter[] inventory_data_stream;

    /// <summary>
    /// Maps each received CAN id to a key_class holding the message type it is parsed as and a BMS
    /// index or frame index; filled once by the constructor and read by both parse methods.
    /// </summary>
    public Dictionary<uint, key_class> can_id_htbl = new Dictionary<uint, key_class>(1024);

    // helper objects
    private uint rxed_can_id, parsed_can_id;
    /// <summary>
    /// Index of the BMS the current frame belongs to: the lookup sets it from the key, a handler
    /// may replace it from frame byte 0 through known_can_packet, and do_work then uses it to flag
    /// that BMS.
    /// </summary>
    private byte bms_number;
    /// <summary>
    /// Result slot reused by every dictionary lookup.
    /// </summary>
    key_class key_obj = null;
    /// <summary>
    /// Outcome of the current parse; handlers that check a BMS number overwrite it through
    /// known_can_packet, which is why the parse methods return this field and not a local.
    /// </summary>
    private bool known_can_id_rxed = false;

    /// <summary>
    /// Live decoded values and their snapshots, one object per BMS, indexed 0-based.
    /// </summary>
    public CAN_PARSED_DATA_CLASS[] all_can_data;

    // CAN Logging vars begin
    bool enable_data_logging = false;
    /// <summary>
    /// Logging settings stored by enable_can_logging and read once by do_data_log_work when open
    /// starts the logger.
    /// </summary>
    string data_logging_dir = null;
    int log_interval;
    string customer_log_suffix;
    // CAN Logging vars end

    bool rev2_bms;

    /// <summary>
    /// Highest module PCBA temperature seen in rev1 PCBA frames since construction, in hundredths;
    /// it only rises, and the rev1 trace handler reports it in whole degrees.
    /// </summary>
    private short PCBA_Max_Temp;

    /// <summary>
    /// Block from marshal_up_class; every handler reads its first 32-bit field as the address of an
    /// 8-byte scratch buffer and copies msg.data there before decoding.
    /// </summary>
    MARSHAL_CAN* marshal_can_obj;


    /// <summary>
    /// Builds the id table and the per-BMS data objects; no CAN traffic happens until open.
    /// Dictionary.Add throws on a duplicate key, so all id ranges must stay disjoint: the 384, 388
    /// and 392 blocks sit four ids apart, so a MAX_NO_BMS above four makes a later Add throw, and
    /// the six-id strides from 192 reach 384 once MAX_NO_BMS passes 32.
    /// </summary>
    public bms_can_class(string baud_rate, int rx_queue_size, int rx_queue_check_time, byte no_of_batteries_monitored, byte MAX_NO_BMS,
        bool uev_18_xp_battery, bool u27_36xp_battery, bool p40_24ep_battery)
        : base(rx_queue_size)
    {
        // Static assignment: creating a second instance changes the BMS count seen by the first.
        bms_can_class.MAX_NO_BMS = MAX_NO_BMS;
        this.no_of_batteries_monitored = no_of_batteries_monitored;
        this.uev_18_xp_battery = uev_18_xp_battery;
        this.p40_24ep_battery = p40_24ep_battery;

        // Fetched once; every handler below writes each new frame into the same scratch buffer, so
        // a frame's bytes are only valid until the next frame is decoded.
        marshal_can_obj = marshal_up_class.get_can_marshal();

        // Each data object gets the module count and a 1-based label, so all_can_data[0] is
        // labelled "1" and that label is what the CSV rows show.
        all_can_data = new CAN_PARSED_DATA_CLASS[MAX_NO_BMS];
        for (uint all_bms = 0; all_bms < MAX_NO_BMS; ++all_bms)
            all_can_data[all_bms] = new CAN_PARSED_DATA_CLASS(no_of_batteries_monitored, (all_bms + 1).ToString());

        // BMS level messages, one CAN id per BMS
        uint can_id;
        // BMS-level ids step by six per BMS: index 0 uses 192, index 1 uses 198, index 2 uses 204,
        // and the key stores the 0-based index that the parse methods copy into bms_number.
        for (bms_number = 0, can_id = 192; bms_number < MAX_NO_BMS; can_id += 6, ++bms_number)
        {
            rxed_can_id = can_id;
            parsed_can_id = 192;
            key_obj = new key_class(192, bms_number);
            can_id_htbl.Add(rxed_can_id, key_obj);
        }

        // Same six-id stride from 193: 193, 199, 205 and so on.
        for (bms_number = 0, can_id = 193; bms_number < MAX_NO_BMS; can_id += 6, ++bms_number)
        {
            rxed_can_id = can_id;
            parsed_can_id = 193;
            key_obj = new key_class(193, bms_number);
            can_id_htbl.Add(rxed_can_id, key_obj);
        }

        // Same stride from 194; these frames go to the charge handler.
        for (bms_number = 0, can_id = 194; bms_number < MAX_NO_BMS; can_id += 6, ++bms_number)
        {
            rxed_can_id = can_id;
            parsed_can_id = 194;
            key_obj = new key_class(194, bms_number);
            can_id_htbl.Add(rxed_can_id, key_obj);
        }

        // Same stride from 196 for trace frames; with these four loops 195 and 197 belong to no
        // BMS.
        for (bms_number = 0, can_id = 196; bms_number < MAX_NO_BMS; can_id += 6, ++bms_number)
        {
            rxed_can_id = can_id;
            parsed_can_id = 196;
            key_obj = new key_class(196, bms_number);
            can_id_htbl.Add(rxed_can_id, key_obj);
        }

        // Version ids are consecutive, one per BMS: 384 for index 0, 385 for index 1.
        for (bms_number = 0, can_id = 384; bms_number < MAX_NO_BMS; ++can_id, ++bms_number)
        {
            rxed_can_id = can_id;
            parsed_can_id = 384;
            key_obj = new key_class(384, bms_number);
            can_id_htbl.Add(rxed_can_id, key_obj);
        }

        // Module level messages, the key data holds the frame index
        uint module_msg_count = (uint)(no_of_batteries_monitored / 3 + no_of_batteries_monitored % 3);

        // Two cell-voltage frames per module, at 848 + 2m and 848 + 2m + 1; the key data is the
        // offset from 848, so 20 modules register 848 through 887.
        for (can_id = 848; can_id < 848 + no_of_batteries_monitored * 2u; ++can_id)
        {
            key_obj = new key_class(848, can_id - 848);
            can_id_htbl.Add(can_id, key_obj);
        }

        // module_msg_count is n/3 + n%3, used for data sent three values per rev2 frame; 20
        // modules give 6 + 2 = 8 ids, 1130 through 1137.
        for (can_id = 1130; can_id < 1130 + module_msg_count; ++can_id)
        {
            key_obj = new key_class(1130, can_id - 1130);
            can_id_htbl.Add(can_id, key_obj);
        }

        // These six types are single frames keyed with data 0: existence (1386, 1387),
        // inter-module balancing (362, 363) and sanity errors (364, 365), each pair split into a
        // low and a high module range.
        key_obj = new key_class(1386, 0);
        can_id_htbl.Add(1386, key_obj);

        key_obj = new key_class(1387, 0);
        can_id_htbl.Add(1387, key_obj);

        key_obj = new key_class(362, 0);
        can_id_htbl.Add(362, key_obj);

        key_obj = new key_class(363, 0);
        can_id_htbl.Add(363, key_obj);

        key_obj = new key_class(364, 0);
        can_id_htbl.Add(364, key_obj);

        key_obj = new key_class(365, 0);
        can_id_htbl.Add(365, key_obj);

        // Maximum-temperature frames use the same module_msg_count sizing as the current frames.
        for (can_id = 1898; can_id < 1898 + module_msg_count; ++can_id)
        {
            key_obj = new key_class(1898, can_id - 1898);
            can_id_htbl.Add(can_id, key_obj);
        }

        // SOC frames take n/7 + n%7 ids from 106; 20 modules give 2 + 6 = 8 ids, 106 through 113.
        for (can_id = 106; can_id < (uint)(106 + no_of_batteries_monitored / 7 + no_of_batteries_monitored % 7); ++can_id)
        {
            key_obj = new key_class(106, can_id - 106);
            can_id_htbl.Add(can_id, key_obj);
        }

        // PCBA temperature frames, also sized by module_msg_count.
        for (can_id = 1658; can_id < 1658 + module_msg_count; ++can_id)
        {
            key_obj = new key_class(1658, can_id - 1658);
            can_id_htbl.Add(can_id, key_obj);
        }

        // The upper bound is inclusive, so 618 through 618 + (n-1)/7 registers one id per seven
        // modules; 20 modules give 618, 619 and 620, and 70 end at 627, below the 628 ids.
        for (can_id = 618; can_id <= (uint)(618 + (no_of_batteries_monitored - 1) / 7); ++can_id)
        {
            key_obj = new key_class(618, can_id - 618);
            can_id_htbl.Add(can_id, key_obj);
        }

        // Inclusive bound again: 628 up to 628 + n/7, so 20 modules give 628, 629 and 630.
        for (can_id = 628; can_id <= (uint)(628 + no_of_batteries_monitored / 7); ++can_id)
        {
            key_obj = new key_class(628, can_id - 628);
            can_id_htbl.Add(can_id, key_obj);
        }

        // Serial-number ids, one per BMS from 388; the key data is the BMS index that
        // got_packet_serial_num writes into.
        for (bms_number = 0, can_id = 388; bms_number < MAX_NO_BMS; ++can_id, ++bms_number)
        {
            rxed_can_id = can_id;
            parsed_can_id = 388;
            key_obj = new key_class(388, bms_number);
            can_id_htbl.Add(rxed_can_id, key_obj);
        }

        // Debug ids, one per BMS from 392.
        for (bms_number = 0, can_id = 392; bms_number < MAX_NO_BMS; ++can_id, ++bms_number)
        {
            rxed_can_id = can_id;
            parsed_can_id = 392;
            key_obj = new key_class(392, bms_number);
            can_id_htbl.Add(rxed_can_id, key_obj);
        }

        // Flag arrays sized to MAX_NO_BMS; the loop below sets the false values that new bool[]
        // already gives.
        new_data_rxed = new bool[MAX_NO_BMS];
        local_new_data_rxed = new bool[MAX_NO_BMS];

        for (int i = 0; i < MAX_NO_BMS; ++i)
        {
            new_data_rxed[i] = false;
            local_new_data_rxed[i] = false;
        }

        // Baud rate and poll time are kept for open and do_work; nothing is opened here.
        this.baud_rate = baud_rate;
        this.rx_queue_check_time = rx_queue_check_time;

        // Logging stays off until enable_can_logging is called, and rev1 parsing is assumed until
        // a rev2 frame is seen.
        continue_working = false;
        enable_data_logging = false;
        data_logging_dir = null;

        rev2_bms = false;

        // The rev1 PCBA maximum starts at 0, so until a rev1 PCBA frame arrives the rev1 trace
        // handler reports 0.
        PCBA_Max_Temp = 0;
    }

    /// <summary>
    /// Opens the device at the stored baud_rate and starts the reader thread, plus the logger
    /// thread if enable_can_logging was called first. Each call creates new threads, so it pairs
    /// with close; detect_baud_rate relies on that pairing for each probe.
    /// </summary>
    public void open(byte vstack_can_scale_factor)
    {
        // Base-class calls; if either throws, no thread has been started and continue_working
        // keeps its earlier value.
        base.get_number_can_devices();

        base.open_can_usb(baud_rate);

        // Stored before the reader starts, so the first info frame is already scaled with it.
        this.vstack_can_scale_factor = vstack_can_scale_factor;

        // continue_working is set true before either thread starts because do_work tests it once
        // on entry and returns at once when it is false.
        worker = new Thread(new ThreadStart(do_work));
        worker.Name = "BMS CAN";
        continue_working = true;

        // Logging is decided here; enabling it after open has no effect until the next open.
        if (enable_data_logging)
        {
            data_log_worker = new Thread(new ThreadStart(do_data_log_work));
            data_log_worker.Name = "BMS Data Logger";
            data_log_worker.Start();
        }

        // The reader starts after the logger; the logger waits four seconds before its first
        // snapshot, so it does not depend on this order.
        worker.Start();
    }

    /// <summary>
    /// Only clears the flag read by the next open; a logger already running keeps writing until
    /// close clears continue_working.
    /// </summary>
    public void disable_can_logging()
    {
        enable_data_logging = false;
    }

    /// <summary>
    /// Stores the log settings for the next open.
    /// </summary>
    public void enable_can_logging(string log_directory, int log_interval, string customer_log_suffix, byte no_cells)
    {
        enable_data_logging = true;
        this.data_logging_dir = log_directory;
        this.log_interval = log_interval;
        this.customer_log_suffix = customer_log_suffix;
        // no_cells also controls how many cells the max/min cell search in data_snapshot looks at.
        this.no_cells = no_cells;
    }

    // Tries the supported baud rates until data is received from the first BMS
    public byte detect_baud_rate(bool* auto_detected)
    {
        *auto_detected = false;

        // Probes 500, 250 and 125 in that order and returns 0, 1 or 2, the index of the first rate
        // at which BMS index 0 produced a parsed frame within half a second.
        for (int i = 0; i < 3; ++i)
        {
            if (i == 0)
                baud_rate = "500";
            else if (i == 1)
                baud_rate = "250";
            else
                baud_rate = "125";

            try
            {
                // Pack voltage during the probe is scaled with factor 1.
                open(1);

                // The reader runs for this half second; frames that parse set new_data_rxed for
                // their BMS.
                Thread.Sleep(500);

                // close waits for the reader to stop before closing the device, so the flag check
                // below sees all the flags that were raised.
                close();

                // Flags set by an earlier open are not cleared here, so an entry 0 still set from
                // before makes the first attempt report 500.
                if (new_data_rxed[0])
                {
                    *auto_detected = true;
                    return (byte)i;
                }
            }
            catch (Exception)
            {
                // close only acts when continue_working is true, so a failure inside open before
                // the threads start closes nothing here.
                close();
            }
        }

        // Nothing found also returns 0, the same value as 500, so callers must read *auto_detected
        // to tell them apart.
        return 0;
    }

    /// <summary>
    /// Reader loop: polls read_can_msg, parses each frame and publishes the BMS flag. It sleeps
    /// rx_queue_check_time only when no frame was read, so a burst is drained without pauses,
    /// including frames that fail to parse.
    /// </summary>
    private void do_work()
    {
        if (continue_working)
        {
            do
            {
                // read_can_msg fills msg, which every parse step and handler reads.
                if (read_can_msg())
                {
                    if (parse_can_msg())
                    {
                        // bms_number now holds the 0-based index set by the id lookup or converted
                        // by known_can_packet.
                        local_new_data_rxed[bms_number] = true;

                        // new_data_rxed is written only under this lock. Flags are only
                        // added, so a BMS stays flagged when another BMS's frame comes after
                        // its own.
                        Monitor.Enter(this);

                        for (int i = 0; i < MAX_NO_BMS; ++i)
                        {
                            new_data_rxed[i] |= local_new_data_rxed[i];

                            local_new_data_rxed[i] = false;
                        }
                        Monitor.Exit(this);
                    }
                }
                else
                {
                    // Sleeping only on an empty read keeps the loop from spinning while the bus is
                    // idle.
                    Thread.Sleep(rx_queue_check_time);
                }
            } while (continue_working);
        }
    }

    /// <summary>
    /// Dispatches a frame in the rev1 layout. The lookup repeats the one in parse_can_msg and sets
    /// bms_number from the key again. BMS-level types keep the index from the id, while
    /// module-level rev1 handlers force the first BMS. Returns false for ids not in the table,
    /// types without a case, and frames whose BMS number a handler rejects.
    /// </summary>
    private bool parse_rev1_bms_can_msg()
    {
        if (can_id_htbl.TryGetValue(msg.id, out key_obj))
        {
            bms_number = (byte)key_obj.data;
            known_can_id_rxed = true;

            switch (key_obj.parsed_can_id)
            {
                case 106:
                    got_packet_module_soc_rev1((byte)key_obj.data);
                    break;
                case 192:
                    got_packet_can_bmu_vmu_status();
                    break;
                case 193:
                    got_packet_can_bmu_vmu_info();
                    break;
                case 194:
                    got_packet_can_bmu_vmweldarex();
                    break;
                case 196:
                    got_packet_can_bmu_vmu_trace();
                    break;
                case 362:
                    got_packet_module_inter_balance_1_64_rev1();
                    break;
                case 363:
                    got_packet_module_inter_balance_65_70_rev1();
                    break;
                case 364:
                    got_packet_module_sanity_error_1_64_rev1();
                    break;
                case 365:
                    got_packet_module_sanity_error_65_70_rev1();
                    break;
                case 384:
                    got_packet_can_hw_fw_version_rev1();
                    break;
                case 388:
                    got_packet_serial_num();
                    break;
                case 392:
                    got_packet_bms_debug();
                    break;
                case 618:
                    got_packet_module_intra_balance_rev1((byte)key_obj.data);
                    break;
                case 628:
                    // 628 uses the same handler in both layouts, so even here the BMS number comes
                    // from frame byte 0 and can be rejected.
                    got_packet_module_intra_balance_9_12((byte)key_obj.data);
                    break;
                case 848:
                    got_packet_module_cell_voltages_rev1((byte)key_obj.data);
                    break;
                case 1130:
                    got_packet_module_current_rev1((byte)key_obj.data);
                    break;
                case 1386:
                    got_packet_module_exist_1_64_rev1();
                    break;
                case 1387:
                    got_packet_module_exist_65_70_rev1();
                    break;
                case 1658:
                    got_packet_pcba_temp_rev1((byte)key_obj.data);
                    break;
                case 1898:
                    got_packet_module_max_temp_rev1((byte)key_obj.data);
                    break;
                default:
                    known_can_id_rxed = false;
                    break;
            }

            // The value a handler left through known_can_packet decides whether do_work flags the
            // BMS.
            return known_can_id_rxed;
        }

        // Unknown ids leave bms_number unchanged and are not flagged.
        known_can_id_rxed = false;
        return known_can_id_rxed;
    }

    /// <summary>
    /// Entry point for each frame. The first switch only detects the layout: a 388 or 392 frame, or
    /// a 384 frame that sniff_packet_can_hw_fw_version_rev2 accepts, sets rev2_bms. This method
    /// never clears it, so every later frame uses the rev2 handlers in the second switch; until
    /// then frames go to parse_rev1_bms_can_msg.
    /// </summary>
    private bool parse_can_msg()
    {
        // Find the key to get its parsed CAN message ID
        if (can_id_htbl.TryGetValue(msg.id, out key_obj))
        {
            bms_number = (byte)key_obj.data;
            known_can_id_rxed = true;

            switch (key_obj.parsed_can_id)
            {
                case 384:
                    // to sniff BMS 2.0, if rev2 bms packet is encountered, then rev2_bms is set and then onwards all rev1 packets are not parsed
                    if (sniff_packet_can_hw_fw_version_rev2())
                    {
                        // A version frame that is not rev2 leaves the flag alone and is decoded
                        // below by the rev1 version handler.
                        rev2_bms = true;
                    }
                    break;
                case 388:
                    rev2_bms = true;
                    break;
                case 392:
                    rev2_bms = true;
                    // A 392 frame is decoded here and again by the second switch; the decode only
                    // overwrites fields from the same bytes, so both passes store the same values.
                    got_packet_bms_debug();
                    break;
            }

            // The frame that just switched to rev2 is itself handled below by the rev2 handlers.
            if (!rev2_bms)
            {
                return parse_rev1_bms_can_msg();
            }

            switch (key_obj.parsed_can_id)
            {
                case 106:
                    got_packet_module_soc((byte)key_obj.data);
                    break;
                case 192:
                    got_packet_can_bmu_vmu_status();
                    break;
                case 193:
                    got_packet_can_bmu_vmu_info();
                    break;
                case 194:
                    got_packet_can_bmu_vmweldarex();
                    break;
                case 196:
                    got_packet_can_bmu_vmu_trace();
                    break;
                case 362:
                    got_packet_module_inter_balance_1_56();
                    break;
                case 363:
                    got_packet_module_inter_balance_57_70();
                    break;
                case 364:
                    got_packet_module_sanity_error_1_56();
                    break;
                case 365:
                    got_packet_module_sanity_error_57_70();
                    break;
                case 384:
                    got_packet_can_hw_fw_version();
                    break;
                case 388:
                    got_packet_serial_num();
                    break;
                case 392:
                    got_packet_bms_debug();
                    break;
                case 618:
                    got_packet_module_intra_balance((byte)key_obj.data);
                    break;
                case 628:
                    got_packet_module_intra_balance_9_12((byte)key_obj.data);
                    break;
                case 848:
                    got_packet_module_cell_voltages((byte)key_obj.data);
                    break;
                case 1130:
                    got_packet_module_current((byte)key_obj.data);
                    break;
                case 1386:
                    got_packet_module_exist_1_56();
                    break;
                case 1387:
                    got_packet_module_exist_57_70();
                    break;
                case 1658:
                    got_packet_pcba_temp((byte)key_obj.data);
                    break;
                case 1898:
                    got_packet_module_max_temp((byte)key_obj.data);
                    break;
                default:
                    known_can_id_rxed = false;
                    break;
            }
            // False here means the type has no case or a handler rejected the BMS number in byte
            // 0.
            return known_can_id_rxed;
        }

        known_can_id_rxed = false;
        return known_can_id_rxed;
    }

    /// <summary>
    /// Charge frame for the BMS chosen by the id; it carries no BMS byte.
    /// </summary>
    private void got_packet_can_bmu_vmweldarex()
    {
        CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];

        // Same three steps in every handler: read the scratch buffer address from the marshal
        // block, write the 64 bits of msg.data there in machine byte order, and view the buffer as
        // bytes. On a little-endian host frame[0] is therefore the low byte of msg.data.
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        // BMS Charge Packet
        data._charge_current_set_point = frame[0];
        // Bytes 1 and 2 read as one native, unaligned ushort, so on a little-endian host byte 1 is
        // the low byte.
        data._charge_voltage_set_point = *(ushort*)(frame + 1);
        // Bit 2 of byte 3.
        data._charge_completed = (frame[3] & 4) != 0;
    }

    /// <summary>
    /// Temperature and cell-voltage extremes for the BMS chosen by the id; temperature bytes have
    /// TEMP_OFFSET removed.
    /// </summary>
    private void got_packet_can_bmu_vmu_trace()
    {
        CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];

        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        // BMS TRACE Packet
        data._max_temp = (short)(frame[0] - TEMP_OFFSET);

        data._min_module_temp = (short)(frame[1] - TEMP_OFFSET);

        // Rev2 sends the PCBA maximum in byte 3. Rev1 has no such byte, so the running maximum
        // from rev1 PCBA frames is used, in hundredths: 3150 gives 31 after integer division.
        if (rev2_bms)
        {
            data._max_PCBA_temp = (short)(frame[3] - TEMP_OFFSET);
        }
        else
        {
            data._max_PCBA_temp = (short)(PCBA_Max_Temp / 100);
        }

        // Native ushorts at bytes 4-5 and 6-7.
        data._max_cell_voltage = *(ushort*)(frame + 4);

        data._min_cell_voltage = *(ushort*)(frame + 6);
    }

    /// <summary>
    /// Pack voltage, current, limits and contactor bits for the BMS chosen by the id. Voltage is
    /// byte 0 times vstack_can_scale_factor: byte 200 with factor 2 gives 400. Byte times byte tops
    /// out at 65025, which fits a ushort.
    /// </summary>
    private void got_packet_can_bmu_vmu_info()
    {
        CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];

        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        // BMS Info Packet
        data._pack_voltage = (ushort)(vstack_can_scale_factor * frame[0]);

        // Offset-binary current from the native ushort at bytes 1-2. Casting to short, subtracting
        // 32768 and casting again wraps back into range (unchecked), so raw 32868 gives 100, raw
        // 32668 gives -100 and raw 32768 gives 0.
        data._pack_current = (short)((short)(*(ushort*)(frame + 1)) - CURRENT_OFFSET);

        // Two-bit field from bits 2-3 of byte 6, range 0..3; process_bms_state treats 2 as an
        // alarm.
        data._insulation_state = (byte)((frame[6] & 12) >> 2);

        data._contactor_opening_request = (frame[6] & 1) != 0;

        data._charge_contactor_closed = (frame[6] & 16) != 0;

        // Native ushort at bytes 3-4 cast to short, so raw values above 32767 read as negative.
        data._max_discharge_current = (short)(*(ushort*)(frame + 3));

        // The regenerative limit spans non-adjacent bytes, byte 7 high and byte 5 low: 0x01 and
        // 0x2C give 300.
        data._max_regenerative_current = (short)((frame[7] << 8) | frame[5]);

        data._drive_contactor_closed = (frame[6] & 2) != 0;

        data._charge_sense_failure = (frame[6] & 32) != 0;

        data._drive_contactor_frozen_cda = (frame[6] & 64) != 0;
    }

    /// <summary>
    /// Status flags for the BMS chosen by the id, followed by a state update. process_bms_state
    /// runs only on this frame type, so alarm inputs from other frames, such as the insulation
    /// state, take effect at the next status frame.
    /// </summary>
    private void got_packet_can_bmu_vmu_status()
    {
        CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];

        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        // The modulo keeps the result within 0..100: raw 150 stores 49.
        data._soc = (byte)(frame[0] % 101);

        // Bits 0-1 give the mode, which the general log writes as SBy, Charge or Drive; bits 2-3
        // give the charge stage.
        data._bms_mode = (byte)(frame[1] & 3);

        data._charge_stage = (byte)((frame[1] & 12) >> 2);

        data._warn_over_temp = (frame[2] & 2) != 0;
        data._warn_under_temp = (frame[1] & 32) != 0;
        data._warn_over_temp_pcba = (frame[4] & 8) != 0;
        data._warn_over_voltage = (frame[3] & 128) != 0;
        data._warn_low_capacity = (frame[2] & 8) != 0;
        data._warn_critically_discharged = (frame[3] & 64) != 0;
        data._warn_current = (frame[4] & 1) != 0;
        data._alarm_current = (frame[4] & 2) != 0;
        data._shutdown_current = (frame[4] & 4) != 0;

        data._alarm_over_temp = (frame[2] & 4) != 0;
        data._alarm_under_temp = (frame[1] & 64) != 0;
        data._alarm_over_temp_pcba = (frame[4] & 16) != 0;
        data._alarm_over_temp_auto_shutdown = (frame[2] & 128) != 0;
        data._alarm_under_temp_auto_shutdown = (frame[1] & 128) != 0;
        data._alarm_over_temp_pcba_auto_shutdown = (frame[4] & 32) != 0;
        data._alarm_over_voltage = (frame[2] & 32) != 0;
        data._alarm_over_voltage_auto_shutdown = (frame[7] & 4) != 0;
        data._alarm_critically_discharged = (frame[2] & 16) != 0;
        data._alarm_critically_discharged_auto_shutdown = (frame[7] & 8) != 0;

        // Bytes 5 and 6 are plain module counts, not bit fields.
        data._no_of_modules_inter_balancing = frame[6];

        data._no_of_modules_communicating = frame[5];

        data._module_lost = (frame[2] & 1) != 0;
        data._over_voltage_protection_unavailable = (frame[7] & 128) != 0;
        data._soc_mismatch = (frame[3] & 32) != 0;
        data._vmu_timeout = (frame[7] & 16) != 0;
        data._sanity_error = (frame[7] & 64) != 0;
        data._too_many_modules = (frame[3] & 2) != 0;
        data._temp_sensor_failure = (frame[3] & 4) != 0;
        data._volt_sensor_failure = (frame[3] & 8) != 0;
        data._current_sensor_failure = (frame[3] & 16) != 0;
        data._inter_module_balancing_enabled = (frame[1] & 16) != 0;
        data._drive_sense_failure = (frame[7] & 32) != 0;

        // Runs after all flags are stored, because it reads them from the same data object.
        process_bms_state();
    }

    /// <summary>
    /// Rev2 version frame. Each revision byte gives two hex digits, high nibble first: 0x21 gives
    /// "2.1" and 0xAB gives "A.B".
    /// </summary>
    private void got_packet_can_hw_fw_version()
    {
        CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];

        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        // revisions are packed as one nibble per digit
        data.main_code_revision = ((frame[0] >> 4) & 15).ToString("X") + "." + (frame[0] & 15).ToString("X");
        data.customer_related_revision = ((frame[1] >> 4) & 15).ToString("X") + "." + (frame[1] & 15).ToString("X");
        data.bootloader_revision = ((frame[2] >> 4) & 15).ToString("X") + "." + (frame[2] & 15).ToString("X");

        // The voltage-type codes here are 1, 2 and 3; the rev1 handler uses 0 and 1.
        switch (frame[3])
        {
            case 1:
                data.bms_voltage_type = "LV";
                break;
            case 2:
                data.bms_voltage_type = "HV";
                break;
            case 3:
                data.bms_voltage_type = "SHV";
                break;
            default:
                data.bms_voltage_type = "";
                break;
        }

        // The hardware version uses the same nibble split.
        data.hardware_version = ((frame[4] >> 4) & 15).ToString("X") + "." + (frame[4] & 15).ToString("X");
        // Bytes 5-7 as three ASCII characters.
        data.customer_code = new string((sbyte*)(frame + 5), 0, 3, Encoding.ASCII);
    }

    /// <summary>
    /// Rev1 version frame. Each revision byte is split into tens and units, so 21 gives "2.1";
    /// through the sbyte cast only bytes 0..127 yield a plain digit pair.
    /// </summary>
    private void got_packet_can_hw_fw_version_rev1()
    {
        CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];

        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        // revisions are packed as two decimal digits
        sbyte main_code = (sbyte)frame[0];
        data.main_code_revision = ((byte)(main_code / 10)).ToString("X") + "." + ((byte)(main_code % 10)).ToString("X");

        sbyte customer_related = (sbyte)frame[1];
        data.customer_related_revision = ((byte)(customer_related / 10)).ToString("X") + "." + ((byte)(customer_related % 10)).ToString("X");

        sbyte bootloader = (sbyte)frame[2];
        data.bootloader_revision = ((byte)(bootloader / 10)).ToString("X") + "." + ((byte)(bootloader % 10)).ToString("X");

        // Rev1 voltage-type codes start at 0, one lower than rev2.
        switch (frame[3])
        {
            case 0:
                data.bms_voltage_type = "LV";
                break;
            case 1:
                data.bms_voltage_type = "HV";
                break;
            default:
                data.bms_voltage_type = "";
                break;
        }

        sbyte hardware = (sbyte)frame[4];
        data.hardware_version = ((byte)(hardware / 10)).ToString("X") + "." + ((byte)(hardware % 10)).ToString("X");
        data.customer_code = new string((sbyte*)(frame + 5), 0, 3, Encoding.ASCII);
        // Rev1 sends no TLA or part number. "N/A" makes both non-empty, so
        // write_inventory_log_data still writes a BMS row.
        data.bms_tla_no = "N/A";
        data.bms_part_no = "N/A";
    }

    /// <summary>
    /// Rev2 cell voltages: byte 0 is the 1-based BMS number and byte 1 a page (0 for cells 1-6, 1
    /// for cells 7-12). Bytes 2-7 hold up to three big-endian values that the module log divides by
    /// 1000. Even ids carry the first three cells of a page, odd ids the next three. For example,
    /// key data 5 means module 2, odd frame, so page 0 fills cells 4-6.
    /// </summary>
    private void got_packet_module_cell_voltages(byte id)
    {
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        // Replaces the index from the key with the number in the frame; known_can_packet checks it
        // and makes it 0-based.
        bms_number = frame[0];
        if (known_can_packet())
        {
            CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];
            byte module = (byte)(id >> 1);

            // Page values other than 0 and 1, and modules at or beyond the count, store nothing.
            if (frame[1] == 0 && module < no_of_batteries_monitored)
            {
                if (id % 2 != 0)
                {
                    // Big-endian: bytes 0x0F and 0xA0 give 4000, logged as 4.000.
                    data.battery_data[module]._cell_4 = (ushort)(frame[2] * 256 + frame[3]);
                    // The second and third values of an odd frame need a frame longer than four
                    // bytes.
                    if (msg.len > 4)
                    {
                        data.battery_data[module]._cell_5 = (ushort)(frame[4] * 256 + frame[5]);
                        data.battery_data[module]._cell_6 = (ushort)(frame[6] * 256 + frame[7]);
                    }
                }
                else
                {
                    data.battery_data[module]._cell_1 = (ushort)(frame[2] * 256 + frame[3]);
                    data.battery_data[module]._cell_2 = (ushort)(frame[4] * 256 + frame[5]);
                    data.battery_data[module]._cell_3 = (ushort)(frame[6] * 256 + frame[7]);
                }
            }

            if (frame[1] == 1 && module < no_of_batteries_monitored)
            {
                if (id % 2 != 0)
                {
                    data.battery_data[module]._cell_10 = (ushort)(frame[2] * 256 + frame[3]);
                    if (msg.len > 4)
                    {
                        data.battery_data[module]._cell_11 = (ushort)(frame[4] * 256 + frame[5]);
                        data.battery_data[module]._cell_12 = (ushort)(frame[6] * 256 + frame[7]);
                    }
                }
                else
                {
                    data.battery_data[module]._cell_7 = (ushort)(frame[2] * 256 + frame[3]);
                    data.battery_data[module]._cell_8 = (ushort)(frame[4] * 256 + frame[5]);
                    data.battery_data[module]._cell_9 = (ushort)(frame[6] * 256 + frame[7]);
                }
            }
        }
    }

    /// <summary>
    /// Rev1 cell voltages for the first BMS, with no BMS or page byte. Even frames give cells 1-4
    /// from four big-endian values at bytes 0-7; odd frames give cells 5-6 from bytes 0-3.
    /// </summary>
    private void got_packet_module_cell_voltages_rev1(byte id)
    {
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        // Rev1 module frames carry no BMS number; setting 1 makes known_can_packet return index 0
        // whenever at least one BMS is configured. The other rev1 module handlers do the same.
        bms_number = 1;
        if (known_can_packet())
        {
            CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];
            byte module = (byte)(id >> 1);

            if (module < no_of_batteries_monitored)
            {
                if (id % 2 != 0)
                {
                    // An empty odd frame stores nothing.
                    if (msg.len > 0)
                    {
                        data.battery_data[module]._cell_5 = (ushort)(frame[0] * 256 + frame[1]);
                        data.battery_data[module]._cell_6 = (ushort)(frame[2] * 256 + frame[3]);
                    }
                }
                else
                {
                    data.battery_data[module]._cell_1 = (ushort)(frame[0] * 256 + frame[1]);
                    data.battery_data[module]._cell_2 = (ushort)(frame[2] * 256 + frame[3]);
                    data.battery_data[module]._cell_3 = (ushort)(frame[4] * 256 + frame[5]);
                    data.battery_data[module]._cell_4 = (ushort)(frame[6] * 256 + frame[7]);
                }
            }
        }
    }

    /// <summary>
    /// Rev2 module currents: byte 0 is the BMS number and bytes 2-7 hold up to three big-endian
    /// values for modules id*3, id*3+1 and id*3+2, so key data 2 covers modules 6-8. The loop stops
    /// at the frame length, the third slot, or the module count, whichever comes first.
    /// </summary>
    private void got_packet_module_current(byte id)
    {
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        bms_number = frame[0];
        if (known_can_packet())
        {
            CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];
            byte module = (byte)(id * 3);
            // Byte 1 is not read; the values start at byte 2, so two bytes of the length are taken
            // off before counting.
            byte remaining = (byte)(msg.len - 2);

            for (int offset = 2; offset <= 6 && remaining >= 2 && module < no_of_batteries_monitored; offset += 2, remaining -= 2, ++module)
            {
                ushort raw = (ushort)(frame[offset] * 256 + frame[offset + 1]);

                // Only this battery type uses sign and magnitude; for example, raw 0xC064 has
                // magnitude 100, bit 14 makes it 1000 and bit 15 makes it -1000.
                if (p40_24ep_battery)
                {
                    // 14 bit magnitude, bit 14 scales by 10, bit 15 is the sign
                    ushort magnitude = (ushort)(raw & 0x3FFF);
                    if ((raw & 0x4000) != 0)
                        magnitude = (ushort)(magnitude * 10);

                    if ((raw & 0x8000) != 0)
                        data.battery_data[module]._current = (short)(-magnitude);
                    else
                        data.battery_data[module]._current = (short)magnitude;
                }
                else
                {
                    // Other types read two's complement, so 0xFC18 gives -1000, logged as -10.00.
                    data.battery_data[module]._current = (short)raw;
                }
            }
        }
    }

    /// <summary>
    /// Rev1 module currents: four big-endian values from byte 0 for modules id*4 onward, so key
    /// data 1 covers modules 4-7. The value is always two's complement, with no battery-type
    /// branch.
    /// </summary>
    private void got_packet_module_current_rev1(byte id)
    {
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        bms_number = 1;
        if (known_can_packet())
        {
            CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];
            // Shifting left by two multiplies the frame index by four, the values per rev1 frame.
            byte module = (byte)(id << 2);
            byte remaining = msg.len;

            for (int offset = 0; offset <= 6 && remaining >= 2 && module < no_of_batteries_monitored; offset += 2, remaining -= 2, ++module)
            {
                data.battery_data[module]._current = (short)(frame[offset] * 256 + frame[offset + 1]);
            }
        }
    }

    /// <summary>
    /// Existence bits for modules 0-55 of the BMS in byte 0: one bit per module, least significant
    /// first, eight modules per byte from byte 1, so module 9 is bit 1 of byte 2. The loop stops at
    /// 56 or at the module count.
    /// </summary>
    private void got_packet_module_exist_1_56()
    {
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        bms_number = frame[0];
        if (known_can_packet())
        {
            CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];
            int module = 0;
            byte bits = frame[1];
            int next_byte = 1;

            while (module < 56 && module < no_of_batteries_monitored)
            {
                // Shifting right after each module brings the next module's bit into position 0.
                data.battery_data[module]._exists = (bits & 1) != 0;
                bits >>= 1;
                ++module;
                // After each group of eight modules the next byte is loaded.
                if ((module & 7) == 0)
                {
                    bits = frame[1 + next_byte];
                    if (next_byte < 7)
                        ++next_byte;
                }
            }
        }
    }

    /// <summary>
    /// Existence bits for modules 56 and up: byte 1 holds modules 56-63 and byte 2 holds modules
    /// 64-71, least significant bit first. With 56 or fewer modules monitored the loop body never
    /// runs.
    /// </summary>
    private void got_packet_module_exist_57_70()
    {
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        bms_number = frame[0];
        if (known_can_packet())
        {
            CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];
            int module = 56;
            byte bits = frame[1];
            int next_byte = 1;

            while (module < no_of_batteries_monitored)
            {
                data.battery_data[module]._exists = (bits & 1) != 0;
                bits >>= 1;
                ++module;
                if ((module & 7) == 0)
                {
                    bits = frame[1 + next_byte];
                    // The loop leaves after the second byte's group, so module 72 and beyond are
                    // never set.
                    if (next_byte >= 2)
                        break;
                    ++next_byte;
                }
            }
        }
    }

    /// <summary>
    /// Rev1 existence bits with no BMS byte: bytes 0-7 cover modules 0-63, so module 9 is bit 1 of
    /// byte 1.
    /// </summary>
    private void got_packet_module_exist_1_64_rev1()
    {
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        bms_number = 1;
        if (known_can_packet())
        {
            CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];
            int module = 0;
            byte bits = frame[0];
            int next_byte = 1;

            while (module < 64 && module < no_of_batteries_monitored)
            {
                data.battery_data[module]._exists = (bits & 1) != 0;
                bits >>= 1;
                ++module;
                if ((module & 7) == 0)
                {
                    bits = frame[next_byte];
                    if (next_byte < 8)
                        ++next_byte;
                }
            }
        }
    }

    /// <summary>
    /// Rev1 existence bits for modules 64-71 from byte 0, least significant bit first.
    /// </summary>
    private void got_packet_module_exist_65_70_rev1()
    {
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        bms_number = 1;
        if (known_can_packet())
        {
            CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];
            int module = 64;
            byte bits = frame[0];
            int next_byte = 1;

            while (module < no_of_batteries_monitored)
            {
                data.battery_data[module]._exists = (bits & 1) != 0;
                bits >>= 1;
                ++module;
                if ((module & 7) == 0)
                {
                    bits = frame[next_byte];
                    // The loop leaves after the first group of eight, so modules from 72 up are
                    // never set here.
                    if (next_byte >= 1)
                        break;
                    ++next_byte;
                }
            }
        }
    }

    /// <summary>
    /// Checks the BMS number just taken from frame byte 0, or forced to 1, against 1..MAX_NO_BMS
    /// and converts it to the 0-based index: 2 becomes 1, while 0 or MAX_NO_BMS + 1 are rejected.
    /// </summary>
    private bool known_can_packet()
    {
        uint tmp_bms_number = bms_number;

        if (tmp_bms_number >= 1 && tmp_bms_number <= MAX_NO_BMS)
        {
            // Decremented in place because the caller indexes all_can_data with bms_number right
            // after this returns.
            bms_number = (byte)((uint)bms_number - 1);
            known_can_id_rxed = true;
        }
        else
        {
            // On rejection bms_number keeps the raw value, but the parse then returns false, so
            // do_work never uses it as an index.
            known_can_id_rxed = false;
        }

        return known_can_id_rxed;
    }

    /// <summary>
    /// Rev2 module maximum temperatures, in the same layout as the rev2 current frame: byte 0 is
    /// the BMS number and three big-endian values from byte 2 go to modules id*3 onward. The module
    /// log divides them by 100.
    /// </summary>
    private void got_packet_module_max_temp(byte id)
    {
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        bms_number = frame[0];
        if (known_can_packet())
        {
            CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];
            byte module = (byte)(id * 3);
            byte remaining = (byte)(msg.len - 2);

            for (int offset = 2; offset <= 6 && remaining >= 2 && module < no_of_batteries_monitored; offset += 2, remaining -= 2, ++module)
            {
                data.battery_data[module]._temp = (short)(frame[offset] * 256 + frame[offset + 1]);
            }
        }
    }

    /// <summary>
    /// Rev1 maximum temperatures: four values from byte 0 for modules id*4 onward.
    /// </summary>
    private void got_packet_module_max_temp_rev1(byte id)
    {
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        bms_number = 1;
        if (known_can_packet())
        {
            CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];
            byte module = (byte)(id << 2);
            byte remaining = msg.len;

            for (int offset = 0; offset <= 6 && remaining >= 2 && module < no_of_batteries_monitored; offset += 2, remaining -= 2, ++module)
            {
                // Each covered module gets "N/A" firmware and serial text; being non-empty, these
                // let the inventory log write a row for rev1 modules.
                data.battery_data[module]._firmware_no = "N/A";
                data.battery_data[module].SerialNumberText = "N/A";
                data.battery_data[module]._temp = (short)(frame[offset] * 256 + frame[offset + 1]);
            }
        }
    }

    /// <summary>
    /// Rev2 SOC: byte 0 is the BMS number, then one raw byte per module in bytes 1-7 for modules
    /// id*7 onward, so key data 2 covers modules 14-20. The module log shows raw*100/255, so 255
    /// appears as 100.00.
    /// </summary>
    private void got_packet_module_soc(byte id)
    {
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        bms_number = frame[0];
        if (known_can_packet())
        {
            CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];
            byte module = (byte)(id * 7);
            // count is the bytes after the BMS byte, at most seven: a frame of length 4 updates
            // three modules, and a length of 0 or 1 updates none.
            int count = msg.len > 1 ? Math.Min(msg.len - 1, CAN_FRAME_DATA_LENGTH - 1) : 0;

            for (int i = 0; i < count && module < no_of_batteries_monitored; ++i, ++module)
            {
                data.battery_data[module].StateOfChargeRaw = frame[i + 1];
            }
        }
    }

    /// <summary>
    /// Rev1 SOC: up to eight raw bytes from byte 0 for modules id*8 onward.
    /// </summary>
    private void got_packet_module_soc_rev1(byte id)
    {
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        bms_number = 1;
        if (known_can_packet())
        {
            CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];
            byte module = (byte)(id << 3);
            // All of a rev1 frame's bytes are data, so up to eight modules per frame.
            int count = Math.Min((int)msg.len, CAN_FRAME_DATA_LENGTH);

            for (int i = 0; i < count && module < no_of_batteries_monitored; ++i, ++module)
            {
                data.battery_data[module].StateOfChargeRaw = frame[i];
            }
        }
    }

    /// <summary>
    /// Same bit layout as got_packet_module_exist_1_56, setting each module's inter-module
    /// balancing flag instead of its existence flag.
    /// </summary>
    private void got_packet_module_inter_balance_1_56()
    {
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        bms_number = frame[0];
        if (known_can_packet())
        {
            CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];
            int module = 0;
            byte bits = frame[1];
            int next_byte = 1;

            while (module < 56 && module < no_of_batteries_monitored)
            {
                data.battery_data[module]._inter_balance = (bits & 1) != 0;
                bits >>= 1;
                ++module;
                if ((module & 7) == 0)
                {
                    bits = frame[1 + next_byte];
                    if (next_byte < 7)
                        ++next_byte;
                }
            }
        }
    }

    /// <summary>
    /// Same layout as got_packet_module_exist_57_70: modules 56-63 come from byte 1 and 64-71 from
    /// byte 2.
    /// </summary>
    private void got_packet_module_inter_balance_57_70()
    {
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        bms_number = frame[0];
        if (known_can_packet())
        {
            CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];
            int module = 56;
            byte bits = frame[1];
            int next_byte = 1;

            while (module < no_of_batteries_monitored)
            {
                data.battery_data[module]._inter_balance = (bits & 1) != 0;
                bits >>= 1;
                ++module;
                if ((module & 7) == 0)
                {
                    bits = frame[1 + next_byte];
                    if (next_byte >= 2)
                        break;
                    ++next_byte;
                }
            }
        }
    }

    /// <summary>
    /// Rev1 counterpart with no BMS byte; bytes 0-7 cover modules 0-63.
    /// </summary>
    private void got_packet_module_inter_balance_1_64_rev1()
    {
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        bms_number = 1;
        if (known_can_packet())
        {
            CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];
            int module = 0;
            byte bits = frame[0];
            int next_byte = 1;

            while (module < 64 && module < no_of_batteries_monitored)
            {
                data.battery_data[module]._inter_balance = (bits & 1) != 0;
                bits >>= 1;
                ++module;
                if ((module & 7) == 0)
                {
                    bits = frame[next_byte];
                    if (next_byte < 8)
                        ++next_byte;
                }
            }
        }
    }

    /// <summary>
    /// Rev1 inter-balance bits for modules 64-71, from byte 0 only.
    /// </summary>
    private void got_packet_module_inter_balance_65_70_rev1()
    {
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        bms_number = 1;
        if (known_can_packet())
        {
            CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];
            int module = 64;
            byte bits = frame[0];
            int next_byte = 1;

            while (module < no_of_batteries_monitored)
            {
                data.battery_data[module]._inter_balance = (bits & 1) != 0;
                bits >>= 1;
                ++module;
                if ((module & 7) == 0)
                {
                    bits = frame[next_byte];
                    if (next_byte >= 1)
                        break;
                    ++next_byte;
                }
            }
        }
    }

    /// <summary>
    /// Sanity-error bits for modules 0-55, in the same layout as the rev2 existence frame.
    /// </summary>
    private void got_packet_module_sanity_error_1_56()
    {
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        bms_number = frame[0];
        if (known_can_packet())
        {
            CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];
            int module = 0;
            byte bits = frame[1];
            int next_byte = 1;

            while (module < 56 && module < no_of_batteries_monitored)
            {
                data.battery_data[module]._sanity_error = (bits & 1) != 0;
                bits >>= 1;
                ++module;
                if ((module & 7) == 0)
                {
                    bits = frame[1 + next_byte];
                    if (next_byte < 7)
                        ++next_byte;
                }
            }
        }
    }

    /// <summary>
    /// Sanity-error bits for modules 56-71, taken from bytes 1 and 2.
    /// </summary>
    private void got_packet_module_sanity_error_57_70()
    {
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        bms_number = frame[0];
        if (known_can_packet())
        {
            CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];
            int module = 56;
            byte bits = frame[1];
            int next_byte = 1;

            while (module < no_of_batteries_monitored)
            {
                data.battery_data[module]._sanity_error = (bits & 1) != 0;
                bits >>= 1;
                ++module;
                if ((module & 7) == 0)
                {
                    bits = frame[1 + next_byte];
                    if (next_byte >= 2)
                        break;
                    ++next_byte;
                }
            }
        }
    }

    /// <summary>
    /// Rev1 sanity-error bits: bytes 0-7 cover modules 0-63.
    /// </summary>
    private void got_packet_module_sanity_error_1_64_rev1()
    {
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        bms_number = 1;
        if (known_can_packet())
        {
            CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];
            int module = 0;
            byte bits = frame[0];
            int next_byte = 1;

            while (module < 64 && module < no_of_batteries_monitored)
            {
                data.battery_data[module]._sanity_error = (bits & 1) != 0;
                bits >>= 1;
                ++module;
                if ((module & 7) == 0)
                {
                    bits = frame[next_byte];
                    if (next_byte < 8)
                        ++next_byte;
                }
            }
        }
    }

    /// <summary>
    /// Rev1 sanity-error bits for modules 64-71, from byte 0 only.
    /// </summary>
    private void got_packet_module_sanity_error_65_70_rev1()
    {
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        bms_number = 1;
        if (known_can_packet())
        {
            CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];
            int module = 64;
            byte bits = frame[0];
            int next_byte = 1;

            while (module < no_of_batteries_monitored)
            {
                data.battery_data[module]._sanity_error = (bits & 1) != 0;
                bits >>= 1;
                ++module;
                if ((module & 7) == 0)
                {
                    bits = frame[next_byte];
                    if (next_byte >= 1)
                        break;
                    ++next_byte;
                }
            }
        }
    }

    /// <summary>
    /// Rev2 module PCBA temperatures, in the same three-values-from-byte-2 layout as the current
    /// frame; the module log divides them by 100.
    /// </summary>
    private void got_packet_pcba_temp(byte id)
    {
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        bms_number = frame[0];
        if (known_can_packet())
        {
            CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];
            byte module = (byte)(id * 3);
            byte remaining = (byte)(msg.len - 2);

            for (int offset = 2; offset <= 6 && remaining >= 2 && module < no_of_batteries_monitored; offset += 2, remaining -= 2, ++module)
            {
                data.battery_data[module]._pcba_temp = (short)(frame[offset] * 256 + frame[offset + 1]);
            }
        }
    }

    /// <summary>
    /// Rev1 PCBA temperatures: four big-endian values from byte 0 for modules id*4 onward.
    /// </summary>
    private void got_packet_pcba_temp_rev1(byte id)
    {
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        bms_number = 1;
        if (known_can_packet())
        {
            CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];
            byte module = (byte)(id << 2);
            byte remaining = msg.len;

            for (int offset = 0; offset <= 6 && remaining >= 2 && module < no_of_batteries_monitored; offset += 2, remaining -= 2, ++module)
            {
                data.battery_data[module]._pcba_temp = (short)(frame[offset] * 256 + frame[offset + 1]);

                // Raises the running maximum used by rev1 trace frames. It never falls, and
                // because it starts at 0 a negative reading never sets it.
                if (data.battery_data[module]._pcba_temp > PCBA_Max_Temp)
                    PCBA_Max_Temp = data.battery_data[module]._pcba_temp;
            }
        }
    }

    // a set bit means the cell is not being balanced
    private void got_packet_module_intra_balance(byte id)
    {
        // Rev2 intra-balance: byte 0 is the BMS number, then one flag byte per module in bytes 1-7
        // for modules id*7 onward. Bits 0-7 map to cells 1-8, and a clear bit stores true: flags
        // 0xFE leave cell 1 false and cells 2-8 true.
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        bms_number = frame[0];
        if (known_can_packet())
        {
            CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];
            byte module = (byte)(id * 7);
            int count = msg.len > 1 ? Math.Min(msg.len - 1, CAN_FRAME_DATA_LENGTH - 1) : 0;

            for (int i = 0; i < count && module < no_of_batteries_monitored; ++i, ++module)
            {
                byte flags = frame[i + 1];
                BATTERY_CLASS battery = data.battery_data[module];

                // Inverted test: the stored value is true when the bit is 0.
                battery._cell_1_intra_balance = (flags & 1) == 0;
                battery._cell_2_intra_balance = (flags & 2) == 0;
                battery._cell_3_intra_balance = (flags & 4) == 0;
                battery._cell_4_intra_balance = (flags & 8) == 0;
                battery._cell_5_intra_balance = (flags & 16) == 0;
                battery._cell_6_intra_balance = (flags & 32) == 0;
                battery._cell_7_intra_balance = (flags & 64) == 0;
                battery._cell_8_intra_balance = (flags & 128) == 0;
            }
        }
    }

    /// <summary>
    /// Rev1 intra-balance: one flag byte per module from byte 0 for modules id*8 onward, with bits
    /// 0-5 for cells 1-6 and the same inverted sense.
    /// </summary>
    private void got_packet_module_intra_balance_rev1(byte id)
    {
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        bms_number = 1;
        if (known_can_packet())
        {
            CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];
            byte module = (byte)(id << 3);
            int count = Math.Min((int)msg.len, CAN_FRAME_DATA_LENGTH);

            for (int i = 0; i < count && module < no_of_batteries_monitored; ++i, ++module)
            {
                byte flags = frame[i];
                BATTERY_CLASS battery = data.battery_data[module];

                battery._cell_1_intra_balance = (flags & 1) == 0;
                battery._cell_2_intra_balance = (flags & 2) == 0;
                battery._cell_3_intra_balance = (flags & 4) == 0;
                battery._cell_4_intra_balance = (flags & 8) == 0;
                battery._cell_5_intra_balance = (flags & 16) == 0;
                battery._cell_6_intra_balance = (flags & 32) == 0;
            }
        }
    }

    /// <summary>
    /// Cells 9-12 from bits 0-3, in the rev2 layout (byte 0 is the BMS number, modules id*7
    /// onward). Both parse paths call it, so it reads the BMS number from byte 0 even for rev1
    /// traffic.
    /// </summary>
    private void got_packet_module_intra_balance_9_12(byte id)
    {
        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        bms_number = frame[0];
        if (known_can_packet())
        {
            CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];
            byte module = (byte)(id * 7);
            int count = msg.len > 1 ? Math.Min(msg.len - 1, CAN_FRAME_DATA_LENGTH - 1) : 0;

            for (int i = 0; i < count && module < no_of_batteries_monitored; ++i, ++module)
            {
                byte flags = frame[i + 1];
                BATTERY_CLASS battery = data.battery_data[module];

                battery._cell_9_intra_balance = (flags & 1) == 0;
                battery._cell_10_intra_balance = (flags & 2) == 0;
                battery._cell_11_intra_balance = (flags & 4) == 0;
                battery._cell_12_intra_balance = (flags & 8) == 0;
            }
        }
    }

    /// <summary>
    /// Debug frame for the BMS chosen by the id. Byte 0 is a 1-based module number, and byte 1
    /// selects the record: 1 stores the coulomb count and minimum temperature, 2 stores the
    /// discharge capacity, and any other value is ignored.
    /// </summary>
    private void got_packet_bms_debug()
    {
        CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];

        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        byte* frame = (byte*)(*can_ptr);

        byte module = frame[0];
        // Module 0 and numbers above the count are ignored; module 1 maps to battery_data[0].
        if (module >= 1 && module < no_of_batteries_monitored + 1)
        {
            // Bytes 4-5 form the high word and bytes 2-3 the low word, each big-endian: bytes 2 to
            // 5 of 01 02 03 04 give 0x03040102.
            uint value = ((uint)frame[4] << 24) | ((uint)frame[5] << 16) | ((uint)frame[2] << 8) | frame[3];

            if (frame[1] == 1)
            {
                data.battery_data[module - 1]._discharge_coulomb_count = (int)value;
                // Bytes 6-7 big-endian; the module log divides this by 100.
                data.battery_data[module - 1]._min_bat_temp = (short)((frame[6] << 8) | frame[7]);
            }
            else if (frame[1] == 2)
            {
                data.battery_data[module - 1]._discharge_capacity = (int)value;
            }
        }
    }

    /// <summary>
    /// Serial-number frame for the BMS chosen by the id. A module number of 1..count goes to
    /// got_packet_module_serial_num until that module has five entries, and the BMS marker goes to
    /// got_packet_bms_serial_num until the BMS has four. Other numbers, and frames arriving after
    /// the counts are reached, are dropped.
    /// </summary>
    private void got_packet_serial_num()
    {
        CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];

        int* can_ptr = (int*)marshal_can_obj;
        Marshal.WriteInt64(new IntPtr(*can_ptr), (long)msg.data);
        // The same scratch buffer is viewed as a CAN_SERIAL_NO_PACKET; only its first byte is read
        // here.
        CAN_SERIAL_NO_PACKET* packet = (CAN_SERIAL_NO_PACKET*)(*can_ptr);

        // the first byte holds the module number, 0xff stands for the BMS itself
        byte module = *(byte*)packet;
        // 255 is the BMS marker, so the module checks run only for other values.
        if (module != 255)
        {
            // The count test makes module serial collection stop after five entries for that
            // module.
            if (module >= 1 && module < no_of_batteries_monitored + 1 && data.battery_data[module - 1].module_tla_serial_no.Count != 5)
                got_packet_module_serial_num(packet);
        }
        else if (data.bms_tla_serial_no.Count != 4)
        {
            got_packet_bms_serial_num(packet);
        }
    }

    /// <summary>
    /// Stops the reader: clears continue_working, waits in Join for do_work to leave its loop after
    /// its current read or sleep, then closes the device so it is never closed under a running
    /// read. The logger thread is not joined; it sees the cleared flag, finishes its round and
    /// closes its files itself.
    /// </summary>
    private void close()
    {
        if (worker != null)
        {
            if (continue_working)
            {
                // Cleared before Join so do_work's loop condition fails; a second close then finds
                // it false and does nothing.
                continue_working = false;

                // stop the worker thread
                worker.Join();

                // Close the CAN lib
                close_can_usb();
            }
        }
    }

    /// <summary>
    /// Derives the state of BMS bms_number from its latest flags. It is ALARM if any listed alarm,
    /// shutdown or fault flag is set or the insulation state is 2; otherwise WARNING if any listed
    /// warning is set; otherwise NORMAL. Flags not listed, such as _warn_under_temp, _vmu_timeout
    /// and the sensor-failure flags, do not affect the result.
    /// </summary>
    private void process_bms_state()
    {
        CAN_PARSED_DATA_CLASS data = all_can_data[bms_number];

        // Any one of these true, or insulation state 2, selects ALARM; the warning test is only
        // reached when none holds.
        if (data._alarm_over_temp == false && data._alarm_under_temp == false && data._alarm_over_temp_pcba == false &&
            data._alarm_over_temp_auto_shutdown == false && data._alarm_under_temp_auto_shutdown == false &&
            data._alarm_over_temp_pcba_auto_shutdown == false && data._alarm_over_voltage == false &&
            data._alarm_over_voltage_auto_shutdown == false && data._alarm_critically_discharged == false &&
            data._alarm_critically_discharged_auto_shutdown == false && data._module_lost == false &&
            data._sanity_error == false && data._insulation_state != 2 &&
            data._too_many_modules == false && data._alarm_current == false && data._shutdown_current == false)
        {
            // Warnings count only when no alarm condition holds, so ALARM always takes precedence
            // over WARNING.
            if (data._warn_over_temp == false && data._warn_over_temp_pcba == false && data._warn_over_voltage == false &&
                data._warn_low_capacity == false && data._warn_critically_discharged == false && data._warn_current == false)
            {

                data._bms_state = _BMS_STATE.NORMAL;

            }
            else
            {

                data._bms_state = _BMS_STATE.WARNING;

            }
        }
        else
        {

            data._bms_state = _BMS_STATE.ALARM;

        }
    }

    /// <summary>
    /// Logger thread body. It creates a directory named from the current local time plus
    /// customer_log_suffix, opens one general and one inventory file per BMS and one file per
    /// module, and writes their headers. It then loops until continue_working clears: snapshot
    /// every BMS under the lock, write every BMS from the snapshots, and wait out the interval. On
    /// exit it flushes and closes every writer.
    /// </summary>
    private void do_data_log_work()
    {
        string t_time = null;

        DateTime t_log_dir = DateTime.Now;
        // DateTime.ToString follows the current culture; replacing '/' and ':' turns the usual
        // separators into underscores, so a time of 10:05:30 becomes 10_05_30 in the folder name.
        t_time = t_log_dir.ToString();
        t_time = t_time.Replace("/", "_");
        t_time = t_time.Replace(":", "_");
        // The same time text and suffix also end every file name, so files from one run share
        // them.
        string lcl_data_logging_dir = Path.Combine(data_logging_dir, t_time + customer_log_suffix);

        // Any exception while creating the directory or a file ends the thread at once, and no
        // data rows are written.
        try
        {
            Directory.CreateDirectory(lcl_data_logging_dir);

            general_data_stream = new StreamWriter[MAX_NO_BMS];
            module_data_stream = new StreamWriter[MAX_NO_BMS, no_of_batteries_monitored];
            inventory_data_stream = new StreamWriter[MAX_NO_BMS];

            // BMS numbers in file names are 1-based, while array slots are 0-based.
            for (int all_bms = 1; all_bms <= MAX_NO_BMS; ++all_bms)
            {
                string general_data_filename = Path.Combine(lcl_data_logging_dir, "General_Data" + "_BMS_" +
                    all_bms + "_" + t_time + customer_log_suffix + ".csv");

                general_data_stream[all_bms - 1] = new StreamWriter(general_data_filename);

                for (int all_modules = 0; all_modules < no_of_batteries_monitored; ++all_modules)
                {
                    string module_data_filename = Path.Combine(lcl_data_logging_dir, "Module_Data" + "_BMS_" +
                        all_bms + "_" + (all_modules + 1) + "_" + t_time + customer_log_suffix + ".csv");

                    module_data_stream[all_bms - 1, all_modules] = new StreamWriter(module_data_filename);

                    // Each module file gets its header as soon as it is opened.
                    generate_log_module_header(module_data_stream[all_bms - 1, all_modules]);
                }

                generate_log_general_header(general_data_stream[all_bms - 1]);

                string inventory_data_filename = Path.Combine(lcl_data_logging_dir, "Inventory_Data" + "_BMS_" + all_bms + "_" +
                    t_time + customer_log_suffix + ".csv");

                inventory_data_stream[all_bms - 1] = new StreamWriter(inventory_data_filename);

                generate_inventory_log_header(inventory_data_stream[all_bms - 1]);
            }
        }
        catch (Exception)
        {
            // Returns without entering the loop, so this logger run produces only the headers
            // written so far.
            return;
        }

        DateTime start_time = new DateTime();
        DateTime t_dtm = new DateTime();

        // The first snapshot comes four seconds after the thread starts, giving the reader time to
        // receive frames.
        Thread.Sleep(4000);

        Action<int> data_snapshot_action = data_snapshot;

        Action<int> write_data_log_action = write_data_log;

        while (continue_working)
        {
            start_time = DateTime.Now;

            // The same lock guards do_work's flag merge, so no flags are published while snapshots
            // are copied; the handlers' field writes happen outside the lock and can still run
            // meanwhile.
            Monitor.Enter(this);
            // Each iteration touches only its own BMS data object, so the BMS snapshots run in
            // parallel.
            Parallel.For(0, MAX_NO_BMS, data_snapshot_action);
            Monitor.Exit(this);

            // Set after the snapshot and before the writes, so every row of this round shares the
            // round's start time.
            previous_date_time_str = start_time.ToString();

            // Each iteration writes only its own BMS's writers.
            Parallel.For(0, MAX_NO_BMS, write_data_log_action);

            // The next round starts log_interval seconds after this one began, not after the
            // writes ended. With an interval of 5, a round at 10:00:00 and writes done at
            // 10:00:01, the thread waits until 10:00:05; if the writes overran, the next round
            // starts at once.
            start_time = start_time.AddSeconds(log_interval);

            t_dtm = DateTime.Now;

            if (DateTime.Compare(start_time, t_dtm) > 0)
            {
                // Polls every 100 ms, so a close is noticed within about that long.
                while (continue_working)
                {
                    Thread.Sleep(100);

                    t_dtm = DateTime.Now;

                    if (DateTime.Compare(start_time, t_dtm) <= 0)
                        break;
                }
            }
        }

        // Reached only after the loop ends, so the files stay open, and keep receiving rows, until
        // continue_working clears.
        for (int all_bms = 0; all_bms < MAX_NO_BMS; ++all_bms)
        {
            general_data_stream[all_bms].Flush();
            general_data_stream[all_bms].Close();

            for (int all_modules = 0; all_modules < no_of_batteries_monitored; ++all_modules)
            {
                module_data_stream[all_bms, all_modules].Flush();
                module_data_stream[all_bms, all_modules].Close();
            }

            inventory_data_stream[all_bms].Flush();
            inventory_data_stream[all_bms].Close();
        }
    }

    /// <summary>
    /// Copies one BMS's live fields into its _snapshot fields so the writers see values frozen for
    /// the round. Inventory text is copied only until it has been logged. It also finds the 1-based
    /// numbers of the modules holding the highest and lowest cell voltage, considering only as many
    /// cells as no_cells allows.
    /// </summary>
    void data_snapshot(int bms_number)
    {

        CAN_PARSED_DATA_CLASS can_data = all_can_data[bms_number];


        // overall snapshot
        can_data._warn_current_snapshot = can_data._warn_current;
        can_data._alarm_current_snapshot = can_data._alarm_current;
        can_data._shutdown_current_snapshot = can_data._shutdown_current;
        can_data._soc_snapshot = can_data._soc;
        can_data._bms_mode_snapshot = can_data._bms_mode;
        can_data._charge_stage_snapshot = can_data._charge_stage;
        can_data._no_of_modules_communicating_snapshot = can_data._no_of_modules_communicating;
        can_data._no_of_modules_inter_balancing_snapshot = can_data._no_of_modules_inter_balancing;
        can_data._inter_module_balancing_enabled_snapshot = can_data._inter_module_balancing_enabled;
        can_data._warn_over_temp_snapshot = can_data._warn_over_temp;
        can_data._warn_over_temp_pcba_snapshot = can_data._warn_over_temp_pcba;
        can_data._alarm_over_temp_snapshot = can_data._alarm_over_temp;
        can_data._alarm_under_temp_snapshot = can_data._alarm_under_temp;
        can_data._alarm_over_temp_pcba_snapshot = can_data._alarm_over_temp_pcba;
        can_data._alarm_over_temp_auto_shutdown_snapshot = can_data._alarm_over_temp_auto_shutdown;
        can_data._alarm_under_temp_auto_shutdown_snapshot = can_data._alarm_under_temp_auto_shutdown;
        can_data._alarm_over_temp_pcba_auto_shutdown_snapshot = can_data._alarm_over_temp_pcba_auto_shutdown;
        can_data._warn_over_voltage_snapshot = can_data._warn_over_voltage;
        can_data._alarm_over_voltage_snapshot = can_data._alarm_over_voltage;
        can_data._alarm_over_voltage_auto_shutdown_snapshot = can_data._alarm_over_voltage_auto_shutdown;
        can_data._warn_low_capacity_snapshot = can_data._warn_low_capacity;
        can_data._warn_critically_discharged_snapshot = can_data._warn_critically_discharged;
        can_data._alarm_critically_discharged_snapshot = can_data._alarm_critically_discharged;
        can_data._alarm_critically_discharged_auto_shutdown_snapshot = can_data._alarm_critically_discharged_auto_shutdown;
        can_data._module_lost_snapshot = can_data._module_lost;
        can_data._over_voltage_protection_unavailable_snapshot = can_data._over_voltage_protection_unavailable;
        can_data._soc_mismatch_snapshot = can_data._soc_mismatch;
        can_data._vmu_timeout_snapshot = can_data._vmu_timeout;
        can_data._sanity_error_snapshot = can_data._sanity_error;
        can_data._temp_sensor_failure_snapshot = can_data._temp_sensor_failure;
        can_data._volt_sensor_failure_snapshot = can_data._volt_sensor_failure;
        can_data._current_sensor_failure_snapshot = can_data._current_sensor_failure;

        can_data._pack_voltage_snapshot = can_data._pack_voltage;
        can_data._pack_current_snapshot = can_data._pack_current;
        can_data._max_discharge_current_snapshot = can_data._max_discharge_current;
        can_data._max_regenerative_current_snapshot = can_data._max_regenerative_current;
        can_data._contactor_opening_request_snapshot = can_data._contactor_opening_request;
        can_data._drive_contactor_closed_snapshot = can_data._drive_contactor_closed;
        can_data._insulation_state_snapshot = can_data._insulation_state;
        can_data._charge_contactor_closed_snapshot = can_data._charge_contactor_closed;
        can_data._drive_contactor_frozen_cda_snapshot = can_data._drive_contactor_frozen_cda;
        can_data._max_temp_snapshot = can_data._max_temp;
        can_data._max_PCBA_temp_snapshot = can_data._max_PCBA_temp;
        can_data._min_module_temp_snapshot = can_data._min_module_temp;
        can_data._max_cell_voltage_snapshot = can_data._max_cell_voltage;
        can_data._min_cell_voltage_snapshot = can_data._min_cell_voltage;
        can_data._charge_current_set_point_snapshot = can_data._charge_current_set_point;
        can_data._charge_voltage_set_point_snapshot = can_data._charge_voltage_set_point;
        can_data._charge_completed_snapshot = can_data._charge_completed;
        can_data._too_many_modules_snapshot = can_data._too_many_modules;
        can_data._charge_sense_failure_snapshot = can_data._charge_sense_failure;
        can_data._drive_sense_failure_snapshot = can_data._drive_sense_failure;

        // Once the BMS inventory row is written, these snapshots stop refreshing.
        if (!can_data._bms_inventory_data_logged)
        {
            can_data._bms_tla_no_snapshot = can_data.bms_tla_no;
            can_data._bms_part_no_snapshot = can_data.bms_part_no;
            // misc snapshot will not change with time, it contains FW info
            if (can_data.main_code_revision != null && string.IsNullOrEmpty(can_data._bms_misc_snapshot))
            {
                can_data._bms_misc_snapshot = " Main Code = " + can_data.main_code_revision + " customer related revision = " +
                can_data.customer_related_revision + " Bootloader revision = " + can_data.bootloader_revision +
                " BMS Voltage Type = " + can_data.bms_voltage_type + " Hardware Version = " + can_data.hardware_version +
                " Customer Code = " + can_data.customer_code;
            }
        }

        // Search seeds: any reading above 0 can become the max and any below 65535 the min. Both
        // module numbers start at 0, which means none found.
        ushort max_cell_compare = 0;
        ushort min_cell_compare = 65535;
        can_data.max_min_cell_info.now_module_max = 0;
        can_data.max_min_cell_info.now_module_min = 0;

        for (int j = 0; j < no_of_batteries_monitored; ++j)
        {
            can_data.battery_data[j]._exists_snapshot = can_data.battery_data[j]._exists;
            can_data.battery_data[j]._sanity_error_snapshot = can_data.battery_data[j]._sanity_error;
            can_data.battery_data[j]._current_snapshot = can_data.battery_data[j]._current;
            can_data.battery_data[j]._soc_snapshot = can_data.battery_data[j].StateOfChargeRaw;
            can_data.battery_data[j]._temp_snapshot = can_data.battery_data[j]._temp;
            can_data.battery_data[j]._inter_balance_snapshot = can_data.battery_data[j]._inter_balance;
            can_data.battery_data[j]._pcba_temp_snapshot = can_data.battery_data[j]._pcba_temp;
            can_data.battery_data[j]._cell_1_snapshot = can_data.battery_data[j]._cell_1;
            can_data.battery_data[j]._cell_2_snapshot = can_data.battery_data[j]._cell_2;
            can_data.battery_data[j]._cell_3_snapshot = can_data.battery_data[j]._cell_3;
            can_data.battery_data[j]._cell_4_snapshot = can_data.battery_data[j]._cell_4;
            can_data.battery_data[j]._cell_5_snapshot = can_data.battery_data[j]._cell_5;
            can_data.battery_data[j]._cell_6_snapshot = can_data.battery_data[j]._cell_6;
            can_data.battery_data[j]._cell_1_intra_balance_snapshot = can_data.battery_data[j]._cell_1_intra_balance;
            can_data.battery_data[j]._cell_2_intra_balance_snapshot = can_data.battery_data[j]._cell_2_intra_balance;
            can_data.battery_data[j]._cell_3_intra_balance_snapshot = can_data.battery_data[j]._cell_3_intra_balance;
            can_data.battery_data[j]._cell_4_intra_balance_snapshot = can_data.battery_data[j]._cell_4_intra_balance;
            can_data.battery_data[j]._cell_5_intra_balance_snapshot = can_data.battery_data[j]._cell_5_intra_balance;
            can_data.battery_data[j]._cell_6_intra_balance_snapshot = can_data.battery_data[j]._cell_6_intra_balance;

            // Module inventory snapshots also stop refreshing once that module's row is written.
            if (!can_data.battery_data[j]._battery_inventory_data_logged)
            {
                can_data.battery_data[j]._tla_snapshot = can_data.battery_data[j].SerialNumberText;
                can_data.battery_data[j]._firmware_no_snapshot = can_data.battery_data[j]._firmware_no;

            }

            can_data.battery_data[j]._min_bat_temp_snapshot = can_data.battery_data[j]._min_bat_temp;

            // Counts become text here, so the module writer writes them as they are.
            can_data.battery_data[j]._discharge_coulomb_count_snapshot = can_data.battery_data[j]._discharge_coulomb_count.ToString();
            can_data.battery_data[j]._discharge_capacity_snapshot = can_data.battery_data[j]._discharge_capacity.ToString();

            can_data.battery_data[j]._cell_7_snapshot = can_data.battery_data[j]._cell_7;
            can_data.battery_data[j]._cell_8_snapshot = can_data.battery_data[j]._cell_8;
            can_data.battery_data[j]._cell_9_snapshot = can_data.battery_data[j]._cell_9;
            can_data.battery_data[j]._cell_10_snapshot = can_data.battery_data[j]._cell_10;
            can_data.battery_data[j]._cell_11_snapshot = can_data.battery_data[j]._cell_11;
            can_data.battery_data[j]._cell_12_snapshot = can_data.battery_data[j]._cell_12;

            can_data.battery_data[j]._cell_7_intra_balance_snapshot = can_data.battery_data[j]._cell_7_intra_balance;
            can_data.battery_data[j]._cell_8_intra_balance_snapshot = can_data.battery_data[j]._cell_8_intra_balance;
            can_data.battery_data[j]._cell_9_intra_balance_snapshot = can_data.battery_data[j]._cell_9_intra_balance;
            can_data.battery_data[j]._cell_10_intra_balance_snapshot = can_data.battery_data[j]._cell_10_intra_balance;
            can_data.battery_data[j]._cell_11_intra_balance_snapshot = can_data.battery_data[j]._cell_11_intra_balance;
            can_data.battery_data[j]._cell_12_intra_balance_snapshot = can_data.battery_data[j]._cell_12_intra_balance;

            // Strict comparisons keep the earlier module on ties: two modules both at 4100 leave
            // the lower module number.
            if (can_data.battery_data[j]._cell_1_snapshot > max_cell_compare)
            {
                can_data.max_min_cell_info.now_module_max = (byte)(j + 1);
                max_cell_compare = can_data.battery_data[j]._cell_1_snapshot;
            }
            if (can_data.battery_data[j]._cell_2_snapshot > max_cell_compare)
            {
                can_data.max_min_cell_info.now_module_max = (byte)(j + 1);
                max_cell_compare = can_data.battery_data[j]._cell_2_snapshot;
            }
            if (can_data.battery_data[j]._cell_3_snapshot > max_cell_compare)
            {
                can_data.max_min_cell_info.now_module_max = (byte)(j + 1);
                max_cell_compare = can_data.battery_data[j]._cell_3_snapshot;
            }
            if (can_data.battery_data[j]._cell_4_snapshot > max_cell_compare)
            {
                can_data.max_min_cell_info.now_module_max = (byte)(j + 1);
                max_cell_compare = can_data.battery_data[j]._cell_4_snapshot;
            }
            // Cells 5-6 count only when no_cells is above 4, cells 7-8 above 6 and cells 9-12
            // above 8; with no_cells 6 the search covers cells 1-6.
            if (no_cells > 4) {
                if (can_data.battery_data[j]._cell_5_snapshot > max_cell_compare)
                {
                    can_data.max_min_cell_info.now_module_max = (byte)(j + 1);
                    max_cell_compare = can_data.battery_data[j]._cell_5_snapshot;
                }
                if (can_data.battery_data[j]._cell_6_snapshot > max_cell_compare)
                {
                    can_data.max_min_cell_info.now_module_max = (byte)(j + 1);
                    max_cell_compare = can_data.battery_data[j]._cell_6_snapshot;
                }
            }
            if (no_cells > 6)
            {
                if (can_data.battery_data[j]._cell_7_snapshot > max_cell_compare)
                {
                    can_data.max_min_cell_info.now_module_max = (byte)(j + 1);
                    max_cell_compare = can_data.battery_data[j]._cell_7_snapshot;
                }
                if (can_data.battery_data[j]._cell_8_snapshot > max_cell_compare)
                {
                    can_data.max_min_cell_info.now_module_max = (byte)(j + 1);
                    max_cell_compare = can_data.battery_data[j]._cell_8_snapshot;
                }
            }
            if (no_cells > 8)
            {
                if (can_data.battery_data[j]._cell_9_snapshot > max_cell_compare)
                {
                    can_data.max_min_cell_info.now_module_max = (byte)(j + 1);
                    max_cell_compare = can_data.battery_data[j]._cell_9_snapshot;
                }
                if (can_data.battery_data[j]._cell_10_snapshot > max_cell_compare)
                {
                    can_data.max_min_cell_info.now_module_max = (byte)(j + 1);
                    max_cell_compare = can_data.battery_data[j]._cell_10_snapshot;
                }
                if (can_data.battery_data[j]._cell_11_snapshot > max_cell_compare)
                {
                    can_data.max_min_cell_info.now_module_max = (byte)(j + 1);
                    max_cell_compare = can_data.battery_data[j]._cell_11_snapshot;
                }
                if (can_data.battery_data[j]._cell_12_snapshot > max_cell_compare)
                {
                    can_data.max_min_cell_info.now_module_max = (byte)(j + 1);
                    max_cell_compare = can_data.battery_data[j]._cell_12_snapshot;
                }
            }

            // A reading of 0 wins the min search, so a module whose cells read 0 becomes
            // now_module_min.
            if (can_data.battery_data[j]._cell_1_snapshot < min_cell_compare)
            {
                can_data.max_min_cell_info.now_module_min = (byte)(j + 1);
                min_cell_compare = can_data.battery_data[j]._cell_1_snapshot;
            }
            if (can_data.battery_data[j]._cell_2_snapshot < min_cell_compare)
            {
                can_data.max_min_cell_info.now_module_min = (byte)(j + 1);
                min_cell_compare = can_data.battery_data[j]._cell_2_snapshot;
            }
            if (can_data.battery_data[j]._cell_3_snapshot < min_cell_compare)
            {
                can_data.max_min_cell_info.now_module_min = (byte)(j + 1);
                min_cell_compare = can_data.battery_data[j]._cell_3_snapshot;
            }
            if (can_data.battery_data[j]._cell_4_snapshot < min_cell_compare)
            {
                can_data.max_min_cell_info.now_module_min = (byte)(j + 1);
                min_cell_compare = can_data.battery_data[j]._cell_4_snapshot;
            }
            if (no_cells > 4) { 
                if (can_data.battery_data[j]._cell_5_snapshot < min_cell_compare)
                {
                    can_data.max_min_cell_info.now_module_min = (byte)(j + 1);
                    min_cell_compare = can_data.battery_data[j]._cell_5_snapshot;
                }
                if (can_data.battery_data[j]._cell_6_snapshot < min_cell_compare)
                {
                    can_data.max_min_cell_info.now_module_min = (byte)(j + 1);
                    min_cell_compare = can_data.battery_data[j]._cell_6_snapshot;
                }
            }
            if (no_cells > 6)
            {
                if (can_data.battery_data[j]._cell_7_snapshot < min_cell_compare)
                {
                    can_data.max_min_cell_info.now_module_min = (byte)(j + 1);
                    min_cell_compare = can_data.battery_data[j]._cell_7_snapshot;
                }
                if (can_data.battery_data[j]._cell_8_snapshot < min_cell_compare)
                {
                    can_data.max_min_cell_info.now_module_min = (byte)(j + 1);
                    min_cell_compare = can_data.battery_data[j]._cell_8_snapshot;
                }
            }
            if (no_cells > 8)
            {
                if (can_data.battery_data[j]._cell_9_snapshot < min_cell_compare)
                {
                    can_data.max_min_cell_info.now_module_min = (byte)(j + 1);
                    min_cell_compare = can_data.battery_data[j]._cell_9_snapshot;
                }
                if (can_data.battery_data[j]._cell_10_snapshot < min_cell_compare)
                {
                    can_data.max_min_cell_info.now_module_min = (byte)(j + 1);
                    min_cell_compare = can_data.battery_data[j]._cell_10_snapshot;
                }
                if (can_data.battery_data[j]._cell_11_snapshot < min_cell_compare)
                {
                    can_data.max_min_cell_info.now_module_min = (byte)(j + 1);
                    min_cell_compare = can_data.battery_data[j]._cell_11_snapshot;
                }
                if (can_data.battery_data[j]._cell_12_snapshot < min_cell_compare)
                {
                    can_data.max_min_cell_info.now_module_min = (byte)(j + 1);
                    min_cell_compare = can_data.battery_data[j]._cell_12_snapshot;
                }
            }
        }
    }

    /// <summary>
    /// Writes one round for one BMS from its snapshots; called in parallel, once per BMS, each call
    /// with that BMS's own writers.
    /// </summary>
    void write_data_log(int bms_number)
    {

        CAN_PARSED_DATA_CLASS can_data = all_can_data[bms_number];

        // write the general data logs
        write_general_data(previous_date_time_str, general_data_stream[bms_number], can_data);

        // write the module level data logs
        write_module_data(previous_date_time_str, bms_number, can_data);

        // write the ID based logs
        write_inventory_log_data(previous_date_time_str, inventory_data_stream[bms_number], can_data);
    }

    /// <summary>
    /// One general CSV row per call, in the column order of generate_log_general_header; keep the
    /// two in step when adding a field. The row is flushed as soon as it is written.
    /// </summary>
    void write_general_data(string timestamp, StreamWriter stream, CAN_PARSED_DATA_CLASS can_data)
    {
        // The timestamp is quoted so a culture format containing a comma stays one CSV field.
        stream.Write("\"");
        stream.Write(timestamp);
        stream.Write("\",");
        stream.Write(can_data.bms_no_string);
        stream.Write(comma);

        byte soc = (byte)can_data._soc_snapshot;
        // D3 pads to three digits: an SOC of 7 is written as 007.
        stream.Write(soc.ToString("D3"));
        stream.Write(comma);
        // Mode codes 0, 1 and 2 are written as SBy, Charge and Drive; 3 becomes N/A.
        switch (can_data._bms_mode_snapshot)
        {
            case 0:
                stream.Write("SBy");
                break;
            case 2:
                stream.Write("Drive");
                break;
            case 1:
                stream.Write("Charge");
                break;
            default:
                stream.Write("N/A");
                break;
        }
        stream.Write(comma);
        // Charge stage, pack values and temperatures are written through the data object's
        // properties, not the raw snapshot fields.
        stream.Write(can_data.charge_stage_snapshot);
        stream.Write(comma);
        byte no_of_modules_communicating = (byte)can_data._no_of_modules_communicating_snapshot;
        // D2 pads counts to two digits: 5 becomes 05.
        stream.Write(no_of_modules_communicating.ToString("D2"));
        stream.Write(comma);
        byte no_of_modules_inter_balancing = (byte)can_data._no_of_modules_inter_balancing_snapshot;
        stream.Write(no_of_modules_inter_balancing.ToString("D2"));
        stream.Write(comma);
        bool inter_module_balancing_enabled = (bool)can_data._inter_module_balancing_enabled_snapshot;
        stream.Write(inter_module_balancing_enabled.ToString());
        stream.Write(comma);
        bool warn_over_temp = (bool)can_data._warn_over_temp_snapshot;
        stream.Write(warn_over_temp.ToString());
        stream.Write(comma);
        bool warn_over_temp_pcba = (bool)can_data._warn_over_temp_pcba_snapshot;
        stream.Write(warn_over_temp_pcba.ToString());
        stream.Write(comma);
        bool alarm_over_temp = (bool)can_data._alarm_over_temp_snapshot;
        stream.Write(alarm_over_temp.ToString());
        stream.Write(comma);
        bool alarm_over_temp_pcba = (bool)can_data._alarm_over_temp_pcba_snapshot;
        stream.Write(alarm_over_temp_pcba.ToString());
        stream.Write(comma);
        bool alarm_over_temp_auto_shutdown = (bool)can_data._alarm_over_temp_auto_shutdown_snapshot;
        stream.Write(alarm_over_temp_auto_shutdown.ToString());
        stream.Write(comma);
        bool alarm_over_temp_pcba_auto_shutdown = (bool)can_data._alarm_over_temp_pcba_auto_shutdown_snapshot;
        stream.Write(alarm_over_temp_pcba_auto_shutdown.ToString());
        stream.Write(comma);
        bool warn_over_voltage = (bool)can_data._warn_over_voltage_snapshot;
        stream.Write(warn_over_voltage.ToString());
        stream.Write(comma);
        bool alarm_over_voltage = (bool)can_data._alarm_over_voltage_snapshot;
        stream.Write(alarm_over_voltage.ToString());
        stream.Write(comma);
        bool alarm_over_voltage_auto_shutdown = (bool)can_data._alarm_over_voltage_auto_shutdown_snapshot;
        stream.Write(alarm_over_voltage_auto_shutdown.ToString());
        stream.Write(comma);
        bool warn_low_capacity = (bool)can_data._warn_low_capacity_snapshot;
        stream.Write(warn_low_capacity.ToString());
        stream.Write(comma);
        bool warn_critically_discharged = (bool)can_data._warn_critically_discharged_snapshot;
        stream.Write(warn_critically_discharged.ToString());
        stream.Write(comma);
        bool alarm_critically_discharged = (bool)can_data._alarm_critically_discharged_snapshot;
        stream.Write(alarm_critically_discharged.ToString());
        stream.Write(comma);
        bool alarm_critically_discharged_auto_shutdown = (bool)can_data._alarm_critically_discharged_auto_shutdown_snapshot;
        stream.Write(alarm_critically_discharged_auto_shutdown.ToString());
        stream.Write(comma);
        bool module_lost = (bool)can_data._module_lost_snapshot;
        stream.Write(module_lost.ToString());
        stream.Write(comma);
        bool over_voltage_protection_unavailable = (bool)can_data._over_voltage_protection_unavailable_snapshot;
        stream.Write(over_voltage_protection_unavailable.ToString());
        stream.Write(comma);
        bool soc_mismatch = (bool)can_data._soc_mismatch_snapshot;
        stream.Write(soc_mismatch.ToString());
        stream.Write(comma);
        bool vmu_timeout = (bool)can_data._vmu_timeout_snapshot;
        stream.Write(vmu_timeout.ToString());
        stream.Write(comma);
        bool sanity_error = (bool)can_data._sanity_error_snapshot;
        stream.Write(sanity_error.ToString());
        stream.Write(comma);
        bool temp_sensor_failure = (bool)can_data._temp_sensor_failure_snapshot;
        stream.Write(temp_sensor_failure.ToString());
        stream.Write(comma);
        bool volt_sensor_failure = (bool)can_data._volt_sensor_failure_snapshot;
        stream.Write(volt_sensor_failure.ToString());
        stream.Write(comma);
        bool current_sensor_failure = (bool)can_data._current_sensor_failure_snapshot;
        stream.Write(current_sensor_failure.ToString());
        stream.Write(comma);
        // Pack voltage and current follow the error flags, matching the header order.
        stream.Write(can_data.pack_voltage_snapshot);
        stream.Write(comma);
        stream.Write(can_data.pack_current_snapshot);
        stream.Write(comma);
        short max_discharge_current = (short)can_data._max_discharge_current_snapshot;
        stream.Write(max_discharge_current.ToString());
        stream.Write(comma);
        short max_regenerative_current = (short)can_data._max_regenerative_current_snapshot;
        stream.Write(max_regenerative_current.ToString());
        stream.Write(comma);
        bool contactor_opening_request = (bool)can_data._contactor_opening_request_snapshot;
        stream.Write(contactor_opening_request.ToString());
        stream.Write(comma);
        // The drive contactor flag goes in the "Discharge Contactor Closed" column.
        bool drive_contactor_closed = (bool)can_data._drive_contactor_closed_snapshot;
        stream.Write(drive_contactor_closed.ToString());
        stream.Write(comma);
        // Insulation state sits between the two contactor columns, as in the header.
        stream.Write(can_data.insulation_state_snapshot);
        stream.Write(comma);
        bool charge_contactor_closed = (bool)can_data._charge_contactor_closed_snapshot;
        stream.Write(charge_contactor_closed.ToString());
        stream.Write(comma);
        bool drive_contactor_frozen_cda = (bool)can_data._drive_contactor_frozen_cda_snapshot;
        stream.Write(drive_contactor_frozen_cda.ToString());
        stream.Write(comma);
        stream.Write(can_data.max_temp_snapshot);
        stream.Write(comma);
        stream.Write(can_data.max_PCBA_temp_snapshot);
        stream.Write(comma);
        short min_module_temp = (short)can_data._min_module_temp_snapshot;
        stream.Write(min_module_temp.ToString());
        stream.Write(comma);
        stream.Write(can_data.max_cell_voltage_snapshot);
        stream.Write(comma);
        stream.Write(can_data.min_cell_voltage_snapshot);
        stream.Write(comma);
        byte charge_current_set_point = (byte)can_data._charge_current_set_point_snapshot;
        stream.Write(charge_current_set_point.ToString());
        stream.Write(comma);
        ushort charge_voltage_set_point = (ushort)can_data._charge_voltage_set_point_snapshot;
        stream.Write(charge_voltage_set_point.ToString());
        stream.Write(comma);
        bool charge_completed = (bool)can_data._charge_completed_snapshot;
        stream.Write(charge_completed.ToString());
        stream.Write(comma);
        bool too_many_modules = (bool)can_data._too_many_modules_snapshot;
        stream.Write(too_many_modules.ToString());
        stream.Write(comma);
        bool charge_sense_failure = (bool)can_data._charge_sense_failure_snapshot;
        stream.Write(charge_sense_failure.ToString());
        stream.Write(comma);
        bool drive_sense_failure = (bool)can_data._drive_sense_failure_snapshot;
        stream.Write(drive_sense_failure.ToString());
        stream.Write(comma);
        // Current warning, alarm and shutdown end the row, matching the last three headers.
        bool current_warn = (bool)(can_data._warn_current_snapshot);
        stream.Write(current_warn.ToString());
        stream.Write(comma);
        bool current_alarm = (bool)(can_data._alarm_current_snapshot);
        stream.Write(current_alarm.ToString());
        stream.Write(comma);
        bool current_shutdown = (bool)(can_data._shutdown_current_snapshot);
        stream.Write(current_shutdown.ToString());
        stream.WriteLine();
        // Flushing each row keeps the file current if the process stops before the final close.
        stream.Flush();

    }

    /// <summary>
    /// One CSV row per module for one BMS, in the order of generate_log_module_header, each row
    /// flushed. Current, temperatures and minimum battery temperature are divided by 100 (-1000
    /// gives -10.00), cell values by 1000 with three decimals (4000 gives 4.000), and SOC is
    /// raw*100/255 (128 gives 50.20).
    /// </summary>
    void write_module_data(string timestamp, int bms_number, CAN_PARSED_DATA_CLASS can_data)
    {
        for (int j = 0; j < no_of_batteries_monitored; ++j)
        {
            StreamWriter stream = module_data_stream[bms_number, j];
            stream.Write("\"");
            stream.Write(timestamp);
            stream.Write("\",");
            stream.Write(can_data.bms_no_string);
            stream.Write(comma);
            BATTERY_CLASS battery_data = can_data.battery_data[j];
            // The module ID comes from the data object; no handler in this class sets it.
            stream.Write(battery_data._id_snapshot);
            stream.Write(comma);
            bool exists = (bool)battery_data._exists_snapshot;
            stream.Write(exists.ToString());
            stream.Write(comma);
            bool sanity_error = (bool)battery_data._sanity_error_snapshot;
            stream.Write(sanity_error.ToString());
            stream.Write(comma);
            // Division by 100.0 is done in double and then narrowed to float before formatting.
            float current = (float)(battery_data._current_snapshot / 100.0);
            stream.Write(current.ToString("F2"));
            stream.Write(comma);
            // The local names do not match the columns: this value is the SOC, the next is the
            // maximum cell temperature, and temp_snapshot below is the PCBA temperature, which is
            // the header's order.
            float pcba_temp = (float)(battery_data._soc_snapshot * 100.0 / 255);
            stream.Write(pcba_temp.ToString("F2"));
            stream.Write(comma);
            float max_cell_temp = (float)(battery_data._temp_snapshot / 100.0);
            stream.Write(max_cell_temp.ToString("F2"));
            stream.Write(comma);
            bool inter_balance = (bool)battery_data._inter_balance_snapshot;
            stream.Write(inter_balance.ToString());
            stream.Write(comma);
            float temp_snapshot = (float)(battery_data._pcba_temp_snapshot / 100.0);
            stream.Write(temp_snapshot.ToString("F2"));
            stream.Write(comma);
            // Cells 1-6 come first; cells 7-12 follow after the debug columns, as in the header.
            float cell_1 = (float)((battery_data._cell_1_snapshot) / 1000.0);
            stream.Write(cell_1.ToString("F3"));
            stream.Write(comma);
            float cell_2 = (float)((battery_data._cell_2_snapshot) / 1000.0);
            stream.Write(cell_2.ToString("F3"));
            stream.Write(comma);
            float cell_3 = (float)((battery_data._cell_3_snapshot) / 1000.0);
            stream.Write(cell_3.ToString("F3"));
            stream.Write(comma);
            float cell_4 = (float)((battery_data._cell_4_snapshot) / 1000.0);
            stream.Write(cell_4.ToString("F3"));
            stream.Write(comma);
            float cell_5 = (float)((battery_data._cell_5_snapshot) / 1000.0);
            stream.Write(cell_5.ToString("F3"));
            stream.Write(comma);
            float cell_6 = (float)((battery_data._cell_6_snapshot) / 1000.0);
            stream.Write(cell_6.ToString("F3"));
            stream.Write(comma);
            // Intra-balance values are true when the cell's bit was clear in the frame.
            bool cell_1_inb = (bool)battery_data._cell_1_intra_balance_snapshot;
            stream.Write(cell_1_inb.ToString());
            stream.Write(comma);
            bool cell_2_inb = (bool)battery_data._cell_2_intra_balance_snapshot;
            stream.Write(cell_2_inb.ToString());
            stream.Write(comma);
            bool cell_3_inb = (bool)battery_data._cell_3_intra_balance_snapshot;
            stream.Write(cell_3_inb.ToString());
            stream.Write(comma);
            bool cell_4_inb = (bool)battery_data._cell_4_intra_balance_snapshot;
            stream.Write(cell_4_inb.ToString());
            stream.Write(comma);
            bool cell_5_inb = (bool)battery_data._cell_5_intra_balance_snapshot;
            stream.Write(cell_5_inb.ToString());
            stream.Write(comma);
            bool cell_6_inb = (bool)battery_data._cell_6_intra_balance_snapshot;
            stream.Write(cell_6_inb.ToString());
            stream.Write(comma);
            // Minimum battery temperature and the two discharge figures come from debug frames.
            float battery_min_temp = (float)(battery_data._min_bat_temp_snapshot / 100.0);
            stream.Write(battery_min_temp.ToString("F2"));
            stream.Write(comma);
            stream.Write(battery_data._discharge_coulomb_count_snapshot);
            stream.Write(comma);
            stream.Write(battery_data._discharge_capacity_snapshot);
            stream.Write(comma);
            float cell_7 = (float)((battery_data._cell_7_snapshot) / 1000.0);
            stream.Write(cell_7.ToString("F3"));
            stream.Write(comma);
            float cell_8 = (float)((battery_data._cell_8_snapshot) / 1000.0);
            stream.Write(cell_8.ToString("F3"));
            stream.Write(comma);
            float cell_9 = (float)((battery_data._cell_9_snapshot) / 1000.0);
            stream.Write(cell_9.ToString("F3"));
            stream.Write(comma);
            float cell_10 = (float)((battery_data._cell_10_snapshot) / 1000.0);
            stream.Write(cell_10.ToString("F3"));
            stream.Write(comma);
            float cell_11 = (float)((battery_data._cell_11_snapshot) / 1000.0);
            stream.Write(cell_11.ToString("F3"));
            stream.Write(comma);
            float cell_12 = (float)((battery_data._cell_12_snapshot) / 1000.0);
            stream.Write(cell_12.ToString("F3"));
            stream.Write(comma);
            bool cell_7_inb = (bool)battery_data._cell_7_intra_balance_snapshot;
            stream.Write(cell_7_inb.ToString());
            stream.Write(comma);
            bool cell_8_inb = (bool)battery_data._cell_8_intra_balance_snapshot;
            stream.Write(cell_8_inb.ToString());
            stream.Write(comma);
            bool cell_9_inb = (bool)battery_data._cell_9_intra_balance_snapshot;
            stream.Write(cell_9_inb.ToString());
            stream.Write(comma);
            bool cell_10_inb = (bool)battery_data._cell_10_intra_balance_snapshot;
            stream.Write(cell_10_inb.ToString());
            stream.Write(comma);
            bool cell_11_inb = (bool)battery_data._cell_11_intra_balance_snapshot;
            stream.Write(cell_11_inb.ToString());
            stream.Write(comma);
            bool cell_12_inb = (bool)battery_data._cell_12_intra_balance_snapshot;
            stream.WriteLine(cell_12_inb.ToString());
            stream.Flush();
        }

    }
    /// <summary>
    /// Header for the general file; its order must match write_general_data.
    /// </summary>
    void generate_log_general_header(StreamWriter general_data_stream)
    {
        general_data_stream.Write("Timestamp,");
        general_data_stream.Write("BMS #,");
        general_data_stream.Write("State Of Charge,");
        general_data_stream.Write("U-BMS Mode,");
        general_data_stream.Write("Charge Stage,");
        general_data_stream.Write("#Modules in Communication,");
        general_data_stream.Write("#Modules Balancing,");
        general_data_stream.Write("Charge Inter-Module Balancing,");
        general_data_stream.Write("Over Temperature Warning,");
        general_data_stream.Write("Over Temperature PCBA Warning,");
        general_data_stream.Write("Over Temperature Alarm,");
        general_data_stream.Write("Over Temperature PCBA Alarm,");
        general_data_stream.Write("Over Temperature Auto Shutdown,");
        general_data_stream.Write("Over Temperature Auto PCBA Shutdown,");
        general_data_stream.Write("Over Voltage Warning,");
        general_data_stream.Write("Over Voltage Alarm,");
        general_data_stream.Write("Over Voltage Auto Shutdown,");
        general_data_stream.Write("Low Capacity Warning,");
        general_data_stream.Write("Critically Discharged Warning,");
        general_data_stream.Write("Critically Discharged Alarm,");
        general_data_stream.Write("Critically Discharged Auto Shutdown,");
        general_data_stream.Write("Unable to Communicate with a Module,");
        general_data_stream.Write("Over Voltage Protection Unavailable,");
        general_data_stream.Write("State of Charge Mismatch Between Modules,");
        general_data_stream.Write("Vehicle Management Unit Timeout,");
        general_data_stream.Write("Sanity Error,");
        general_data_stream.Write("Temperature Sensor Failure,");
        general_data_stream.Write("Voltage Sensor Failure,");
        general_data_stream.Write("Current Sensor Failure,");
        general_data_stream.Write("Pack Voltage,");
        general_data_stream.Write("Pack Current,");
        general_data_stream.Write("Max Discharge Current (A),");
        general_data_stream.Write("Max Regenerative Current (A),");
        general_data_stream.Write("Contactor Opening Request,");
        general_data_stream.Write("Discharge Contactor Closed,");
        general_data_stream.Write("Insulation Measurement State,");
        general_data_stream.Write("Charge Contactor Closed,");
        general_data_stream.Write("Discharge Contactor Frozen (CDA),");
        general_data_stream.Write("Max Module Temperature (C),");
        general_data_stream.Write("Max Module PCBA Temperature (C),");
        general_data_stream.Write("Min Module Temperature (C),");
        general_data_stream.Write("Max Cell Voltage,");
        general_data_stream.Write("Min Cell Voltage,");
        general_data_stream.Write("Charge Current Set Point (A),");
        general_data_stream.Write("Charge Voltage Set Point (V),");
        general_data_stream.Write("Charge Completed,");
        general_data_stream.Write("Too Many Modules,");
        general_data_stream.Write("Charge Sense Failure,");
        general_data_stream.Write("Drive Sense Failure,");
        general_data_stream.Write("Current Warning,");
        general_data_stream.Write("Current Alarm,");
        general_data_stream.WriteLine("Current Shutdown");

    }

    /// <summary>
    /// Header for module files; its order must match write_module_data.
    /// </summary>
    void generate_log_module_header(StreamWriter module_data_stream)
    {
        module_data_stream.Write("Timestamp,");
        module_data_stream.Write("BMS #,");
        module_data_stream.Write("Module ID,");
        module_data_stream.Write("Exists,");
        module_data_stream.Write("Sanity Error,");
        module_data_stream.Write("Current,");
        module_data_stream.Write("SOC,");
        module_data_stream.Write("Max. Cell Temp. (C),");
        module_data_stream.Write("Inter Balance,");
        module_data_stream.Write("PCBA Temp. (C),");
        module_data_stream.Write("Cell 1 Voltage,");
        module_data_stream.Write("Cell 2 Voltage,");
        module_data_stream.Write("Cell 3 Voltage,");
        module_data_stream.Write("Cell 4 Voltage,");
        module_data_stream.Write("Cell 5 Voltage,");
        module_data_stream.Write("Cell 6 Voltage,");

        module_data_stream.Write("Cell 1 Intra Balance,");
        module_data_stream.Write("Cell 2 Intra Balance,");
        module_data_stream.Write("Cell 3 Intra Balance,");
        module_data_stream.Write("Cell 4 Intra Balance,");
        module_data_stream.Write("Cell 5 Intra Balance,");
        module_data_stream.Write("Cell 6 Intra Balance,");
        module_data_stream.Write("Min. battery temp,");
        module_data_stream.Write("Discharge Coulomb Count,");
        module_data_stream.Write("Discharge Capacity,");
        module_data_stream.Write("Cell 7 Voltage,");
        module_data_stream.Write("Cell 8 Voltage,");
        module_data_stream.Write("Cell 9 Voltage,");
        module_data_stream.Write("Cell 10 Voltage,");
        module_data_stream.Write("Cell 11 Voltage,");
        module_data_stream.Write("Cell 12 Voltage,");
        module_data_stream.Write("Cell 7 Intra Balance,");
        module_data_stream.Write("Cell 8 Intra Balance,");
        module_data_stream.Write("Cell 9 Intra Balance,");
        module_data_stream.Write("Cell 10 Intra Balance,");
        module_data_stream.Write("Cell 11 Intra Balance,");
        module_data_stream.WriteLine("Cell 12 Intra Balance");

    }

    /// <summary>
    /// Collects the BMS serial over several frames keyed by byte 1, filling keys 1 and 2 from the
    /// six-character frames. Index 3 fills key 3 with its character and key 4 with its big-endian
    /// number from bytes 3-6 as decimal text. Once four entries exist, keys 1-3 are appended to
    /// bms_tla_no and key 4 becomes bms_part_no.
    /// </summary>
    void got_packet_bms_serial_num(CAN_SERIAL_NO_PACKET* serial_no)
    {
        CAN_PARSED_DATA_CLASS can_data;
        can_data = all_can_data[bms_number];
        byte* frame = (byte*)serial_no;
        // Dictionary.Add throws on a repeated index; the catch drops that frame and keeps the
        // first copy.
        try
        {
            // TLA 1 and 2 hold 6 ascii characters each
            if (frame[1] >= 1 && frame[1] <= 2)
                can_data.bms_tla_serial_no.Add(frame[1], new string((sbyte*)(frame + 2), 0, 6, Encoding.ASCII));

            // TLA 3 holds 1 ascii character followed by a 32 bit binary number
            if (frame[1] == 3)
            {
                // Index 3 adds two keys, 3 and 4.
                can_data.bms_tla_serial_no.Add(frame[1], new string((sbyte*)(frame + 2), 0, 1, Encoding.ASCII));
                uint serial_no_data = 0;
                serial_no_data |= (uint)frame[3] << 24;
                serial_no_data |= (uint)frame[4] << 16;
                serial_no_data |= (uint)frame[5] << 8;
                // Bytes 00 00 01 00 give 256, which is stored as "256".
                serial_no_data |= (uint)frame[6];

                string serial_no_output = serial_no_data.ToString();
                can_data.bms_tla_serial_no.Add(4, serial_no_output);

            }

            // The count reaches 4 only after indexes 1, 2 and 3 have all arrived.
            // got_packet_serial_num stops calling once the count is 4, so the text is assembled
            // only once.
            if (can_data.bms_tla_serial_no.Count == 4)
            {
                String bms_barcode = null;
                for (byte i = 1; i <= 3; i++)
                {
                    if (can_data.bms_tla_serial_no.TryGetValue(i, out bms_barcode))
                    {
                        // += starts from the existing bms_tla_no value; if that value is null, C#
                        // string concatenation treats it as empty.
                        can_data.bms_tla_no += bms_barcode;
                    }
                }
                if (can_data.bms_tla_serial_no.TryGetValue(4, out bms_barcode))
                {
                    // Key 4 becomes the part number, which write_inventory_log_data requires to be
                    // non-empty before it writes the BMS row.
                    can_data.bms_part_no = bms_barcode;
                }
            }
        }
        catch (Exception)
        {
            return;
        }
    }

    /// <summary>
    /// Appends a letter and a dash for the codes '1', '4', '7' and 'V', and only a dash for any
    /// other code: ("AB", '4') returns "ABE-" and ("AB", 'x') returns "AB-".
    /// </summary>
    string add_tracing_code(char code, string built_string)
    {
        switch (code)
        {
            case '1':
                built_string += "C-";
                break;
            case '4':
                built_string += "E-";
                break;
            case '7':
                built_string += "G-";
                break;
            case 'V':
                built_string += "H-";
                break;
            default:
                built_string = built_string + "-";
                break;
        }
        return built_string;
    }

    /// <summary>
    /// Six header columns. BMS rows fill all six; module rows fill five, putting the serial text
    /// under TLA # and the firmware number under Part #.
    /// </summary>
    void generate_inventory_log_header(StreamWriter inventory_data_stream)
    {
        inventory_data_stream.Write("Timestamp,");
        inventory_data_stream.Write("BMS #,");
        inventory_data_stream.Write("ID (0xff for BMS),");
        inventory_data_stream.Write("TLA #,");
        inventory_data_stream.Write("Part #,");
        inventory_data_stream.WriteLine("Misc Info");
    }

    /// <summary>
    /// Writes each inventory row once. The BMS row appears in the first round where both the TLA
    /// and part snapshots are non-empty; a module row appears in the first round with non-empty
    /// serial and firmware snapshots. This method does not flush, so rows can stay buffered until
    /// the writer is flushed on exit.
    /// </summary>
    void write_inventory_log_data(string timestamp, StreamWriter stream, CAN_PARSED_DATA_CLASS can_data)
    {

        if (!can_data._bms_inventory_data_logged && !string.IsNullOrEmpty(can_data._bms_part_no_snapshot) && !string.IsNullOrEmpty(can_data._bms_tla_no_snapshot))
        {
            stream.Write("\"");
            stream.Write(timestamp);
            stream.Write("\",");
            stream.Write(can_data.bms_no_string);
            stream.Write(comma);
            // The literal 0xff fills the ID column, the same value that marks BMS serial frames.
            stream.Write("0xff");
            stream.Write(comma);
            stream.Write(can_data._bms_tla_no_snapshot);
            stream.Write(comma);
            stream.Write(can_data._bms_part_no_snapshot);
            stream.Write(comma);
            stream.WriteLine(can_data._bms_misc_snapshot);

            // Setting this also stops data_snapshot from refreshing the BMS inventory snapshots.
            can_data._bms_inventory_data_logged = true;
        }

        // Battery Level Inventory Logs
        for (int j = 0; j < no_of_batteries_monitored; ++j)
        {
            BATTERY_CLASS battery_data = can_data.battery_data[j];

            // Both snapshots must be non-empty, so a module with only one of them known is retried
            // each round.
            if (!battery_data._battery_inventory_data_logged && !string.IsNullOrEmpty(battery_data._tla_snapshot) && !string.IsNullOrEmpty(battery_data._firmware_no_snapshot))
            {
                // Inventory log now...
                stream.Write("\"");
                stream.Write(timestamp);
                stream.Write("\",");
                stream.Write(can_data.bms_no_string);
                stream.Write(comma);
                stream.Write(battery_data._id_snapshot);
                stream.Write(comma);
                stream.Write(battery_data._tla_snapshot);
                stream.Write(comma);
                stream.WriteLine(battery_data._firmware_no_snapshot);
                // Marks the module done, which also freezes its inventory snapshots in
                // data_snapshot.
                battery_data._battery_inventory_data_logged = true;
            }
        }
    }

    /// <summary>
    /// Managed cleanup only: with disposing true it stops the reader and closes the device through
    /// close, and the false path does nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // get rid of managed resources
            close();
        }
    }

    /// <summary>
    /// Overrides the base Dispose and seals it; SuppressFinalize tells the runtime that this object
    /// needs no finalizer call.
    /// </summary>
    public override sealed void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}

/*
 * Stand-in for the USB-CAN adapter's driver (canusbdrv): it plays a CAN bus from a text file
 * named by the environment variable CANUSB_FRAMES, one frame a line as ID#HEXDATA (hex 11-bit id,
 * up to 8 data bytes in hex), lines starting with '#' ignored; a line bitrate=<kbit/s> names the
 * bus's bit rate (500 when absent). An adapter exists when the file can be read; an open at another
 * bit rate receives nothing. The frames repeat, one pass of the file every 100 ms.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define ERROR_CANUSB_OK 1
#define ERROR_CANUSB_OPEN_SUBSYSTEM -2
#define ERROR_CANUSB_NOT_OPEN -4
#define ERROR_CANUSB_NO_MESSAGE -7
#define MAX_FRAMES 4096
#define PASS_PERIOD_NS 100000000LL

typedef struct
{
    uint32_t id;
    uint32_t timestamp;
    uint8_t flags;
    uint8_t len;
    uint8_t data[8];
} CANMsg;

static CANMsg frames[MAX_FRAMES];
static int frame_count, next_frame, bus_matches;
static char bus_bit_rate[16];
static long long pass_start;

static long long now_ns(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000000000LL + t.tv_nsec;
}

static int load_frames(void)
{
    const char *name = getenv("CANUSB_FRAMES");
    FILE *file = name ? fopen(name, "r") : NULL;
    char line[256];

    if (!file)
        return 0;
    frame_count = 0;
    strcpy(bus_bit_rate, "500");
    while (fgets(line, sizeof line, file) && frame_count < MAX_FRAMES)
    {
        char *hash = strchr(line, '#');
        if (strncmp(line, "bitrate=", 8) == 0)
        {
            sscanf(line + 8, "%15s", bus_bit_rate);
            continue;
        }
        if (line[0] == '#' || !hash)
            continue;
        CANMsg *frame = &frames[frame_count];
        memset(frame, 0, sizeof *frame);
        frame->id = (uint32_t)strtoul(line, NULL, 16);
        for (char *p = hash + 1; frame->len < 8 && p[0] && p[1] && p[0] != '\n' && p[0] != '\r'; p += 2)
        {
            char byte[3] = { p[0], p[1], 0 };
            frame->data[frame->len++] = (uint8_t)strtoul(byte, NULL, 16);
        }
        ++frame_count;
    }
    fclose(file);
    return 1;
}

int canusb_getFirstAdapter(char *adapter, int size)
{
    if (!load_frames())
        return 0;
    if (adapter && size > 0)
        snprintf(adapter, (size_t)size, "STANDIN1");
    return 1;
}

int canusb_Open(const char *id, const char *bit_rate, uint32_t acceptance_code, uint32_t acceptance_mask, uint32_t flags)
{
    (void)id; (void)acceptance_code; (void)acceptance_mask; (void)flags;
    if (!load_frames() || !bit_rate)
        return ERROR_CANUSB_OPEN_SUBSYSTEM;
    bus_matches = strcmp(bit_rate, bus_bit_rate) == 0;
    next_frame = 0;
    pass_start = now_ns();
    return 1;
}

int canusb_Read(int handle, CANMsg *msg)
{
    if (handle != 1)
        return ERROR_CANUSB_NOT_OPEN;
    if (!bus_matches || frame_count == 0)
        return ERROR_CANUSB_NO_MESSAGE;
    if (next_frame == frame_count)
    {
        if (now_ns() - pass_start < PASS_PERIOD_NS)
            return ERROR_CANUSB_NO_MESSAGE;
        next_frame = 0;
        pass_start = now_ns();
    }
    *msg = frames[next_frame++];
    msg->timestamp = (uint32_t)(now_ns() / 1000000);
    return ERROR_CANUSB_OK;
}

int canusb_Close(int handle)
{
    return handle == 1 ? ERROR_CANUSB_OK : ERROR_CANUSB_NOT_OPEN;
}

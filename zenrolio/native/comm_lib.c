/*
 * comm_lib: the CRC helpers of the RT/XP/BMS serial frames (Modbus CRC-16, reflected polynomial
 * 0xA001, start 0xFFFF, no final xor). Each len counts the covered bytes plus one, as the callers
 * in modbus_communication_class pass it; the CRC goes low byte first.
 */
#include <stdint.h>

#if defined(_WIN32)
#define COMM_LIB_API __declspec(dllexport) __stdcall
#else
#define COMM_LIB_API __attribute__((visibility("default")))
#endif

static uint16_t modbus_crc16(const uint8_t *data, uint32_t count)
{
    uint16_t crc = 0xFFFF;
    for (uint32_t i = 0; i < count; ++i)
    {
        crc ^= data[i];
        for (int bit = 0; bit < 8; ++bit)
            crc = (crc & 1) ? (uint16_t)((crc >> 1) ^ 0xA001) : (uint16_t)(crc >> 1);
    }
    return crc;
}

/* CRC of data[index .. index + len - 2] */
uint16_t COMM_LIB_API calculate_rt_xp_crc_with_start_index(uint32_t index, const uint8_t *data, uint32_t len)
{
    return len == 0 ? 0xFFFF : modbus_crc16(data + index, len - 1);
}

/* CRC of data[0 .. len - 2] */
uint16_t COMM_LIB_API calculate_rt_xp_crc(const uint8_t *data, uint32_t len)
{
    return len == 0 ? 0xFFFF : modbus_crc16(data, len - 1);
}

/* CRC of data[0 .. len - 2] into data[len - 1] (low byte) and data[len] (high byte) */
void COMM_LIB_API append_rt_xp_crc(uint8_t *data, uint32_t len)
{
    uint16_t crc = calculate_rt_xp_crc(data, len);
    data[len - 1] = (uint8_t)(crc & 0xFF);
    data[len] = (uint8_t)(crc >> 8);
}

/* append_rt_xp_crc, then the XP terminator CR LF at data[len + 1], data[len + 2] */
void COMM_LIB_API append_rt_xp_crc_and_xp_terminator(uint8_t *data, uint32_t len)
{
    append_rt_xp_crc(data, len);
    data[len + 1] = 0x0D;
    data[len + 2] = 0x0A;
}

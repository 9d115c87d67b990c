/*
 * Stand-in for the card reader's pass-through library NvmPassThroughLib.dll, for the service on
 * Linux under Mono (found as libNvmPassThroughLib.so beside the exe): the five functions that
 * NvmPassThroughWrapper calls, with their signatures.
 *
 * The device: drive X is present when a folder named "X:" exists in the working directory; the
 * reader's SCSI standard inquiry data, the NVMe identify controller data and the SMART / health
 * log page are the files "X:/inquiry", "X:/identify" and "X:/smart". A device without the file
 * does not support the command: it ends in CHECK CONDITION, ILLEGAL REQUEST (NVM_PT_SENSE_KEY_ERROR
 * with the sense key in the low bits).
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>

#define NVM_PT_NO_ERROR 0x00000000u
#define NVM_PT_SENSE_KEY_ERROR 0x02000000u
#define NVM_PT_PARAMETER_ERROR 0x03000000u
#define INVALID_DRIVE_ID 255
#define SENSE_KEY_ILLEGAL_REQUEST 0x05

#define IDN_CNS_CONTROLLER_DS 0x01
#define LOG_ID_SMART_HEALTH_INFORMATION 0x02

static int present(uint8_t id)
{
    char dir[3] = { (char)('A' + id), ':', 0 };
    struct stat st;
    return id < 26 && stat(dir, &st) == 0 && S_ISDIR(st.st_mode);
}

/* Copies the device's file into the caller's buffer, zero-filled past its end. */
static uint32_t read_data(uint8_t id, const char *name, void *buffer, uint32_t size)
{
    char path[32];
    FILE *file;

    if (!present(id))
        return NVM_PT_PARAMETER_ERROR;
    snprintf(path, sizeof path, "%c:/%s", 'A' + id, name);
    if ((file = fopen(path, "rb")) == NULL)
        return NVM_PT_SENSE_KEY_ERROR | SENSE_KEY_ILLEGAL_REQUEST;
    memset(buffer, 0, size);
    fread(buffer, 1, size, file);
    fclose(file);
    return NVM_PT_NO_ERROR;
}

/* The drive's id is its letter's position from A:. */
uint8_t OpenDrive(uint16_t driveLetter, int driveLock)
{
    uint8_t id = (uint8_t)(driveLetter - 'A');
    return driveLetter >= 'A' && present(id) ? id : INVALID_DRIVE_ID;
}

void CloseDrive(uint8_t id)
{
}

uint32_t NvmIdentify(uint8_t id, uint32_t nsid, uint16_t cntid, uint8_t cns, void *buffer, uint16_t bufferSize)
{
    if (cns != IDN_CNS_CONTROLLER_DS)
        return NVM_PT_PARAMETER_ERROR;
    return read_data(id, "identify", buffer, bufferSize);
}

uint32_t NvmGetLogPage(uint8_t id, uint32_t nsid, uint8_t lid, uint8_t lsp, int rae, uint16_t numdl, uint16_t numdu, uint32_t lpol, uint32_t lpou, void *buffer, uint16_t bufferSize)
{
    uint32_t length = (((uint32_t)numdu << 16 | numdl) + 1) * 4;

    if (lid != LOG_ID_SMART_HEALTH_INFORMATION || length > bufferSize)
        return NVM_PT_PARAMETER_ERROR;
    memset(buffer, 0, bufferSize);
    return read_data(id, "smart", buffer, length);
}

uint32_t ScsiInquiry(uint8_t id, int evpd, uint8_t pageCode, void *buffer, uint16_t bufferSize)
{
    if (evpd || pageCode != 0)
        return NVM_PT_PARAMETER_ERROR;
    return read_data(id, "inquiry", buffer, bufferSize);
}

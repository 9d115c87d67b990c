/*
 * Stand-in for the kernel32 calls of Win32Import, for the programs on Linux under Mono (each exe's
 * config maps kernel32.dll here). It stands in for the card in a drive and for the UI languages.
 *
 * The device: drive X is present when a folder named "X:" exists in the working directory. Its
 * volume \\.\X: lies on \\.\PhysicalDriveN with N the letter's position from A: (A: is 0), and the
 * card's raw sectors are the file "X:/sectors"; a reader with no card has no such file, and a read
 * then fails with ERROR_NOT_READY. Errors are set as errno, which Marshal.GetLastWin32Error reads.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define ERROR_INVALID_FUNCTION 1
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_READY 21
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122

#define IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS 0x00560000
#define FSCTL_LOCK_VOLUME 0x00090018
#define FSCTL_UNLOCK_VOLUME 0x0009001C

#define MAX_HANDLES 64

enum { FREE, VOLUME, PHYSICAL };

static struct { int kind; char letter; int64_t position; } handles[MAX_HANDLES];

static int present(char letter)
{
    char dir[3] = { letter, ':', 0 };
    struct stat st;
    return letter >= 'A' && letter <= 'Z' && stat(dir, &st) == 0 && S_ISDIR(st.st_mode);
}

static FILE *open_sectors(char letter)
{
    char path[16];
    snprintf(path, sizeof path, "%c:/sectors", letter);
    return fopen(path, "rb");
}

static int fail(int error)
{
    errno = error;
    return 0;
}

/* The drive letter of "X:" or "\\.\X:", with or without a trailing backslash; 0 for anything else. */
static char drive_letter(const char *path)
{
    if (strncmp(path, "\\\\.\\", 4) == 0)
        path += 4;
    if (path[0] >= 'A' && path[0] <= 'Z' && path[1] == ':' && (path[2] == 0 || (path[2] == '\\' && path[3] == 0)))
        return path[0];
    return 0;
}

static int valid(intptr_t handle, int kind)
{
    return handle > 0 && handle <= MAX_HANDLES && handles[handle - 1].kind == kind;
}

int GetVolumeNameForVolumeMountPoint(const char *mountPoint, char *volumeName, uint32_t length)
{
    char letter = drive_letter(mountPoint);
    if (!present(letter))
        return fail(ERROR_FILE_NOT_FOUND);
    if (snprintf(volumeName, length, "\\\\?\\Volume{00000000-0000-0000-0000-0000000000%02X}\\", letter) >= (int)length)
        return fail(ERROR_INSUFFICIENT_BUFFER);
    return 1;
}

intptr_t CreateFile(const char *name, uint32_t access, uint32_t share, uint32_t security, uint32_t creation, uint32_t flags, intptr_t templateFile)
{
    const char *physical = "\\\\.\\PhysicalDrive";
    int kind = VOLUME;
    char letter = drive_letter(name);

    if (strncmp(name, physical, strlen(physical)) == 0)
    {
        char *end;
        long number = strtol(name + strlen(physical), &end, 10);
        kind = PHYSICAL;
        letter = (*end == 0 && number >= 0 && number < 26) ? (char)('A' + number) : 0;
    }
    if (!present(letter))
    {
        errno = ERROR_FILE_NOT_FOUND;
        return -1;
    }
    for (int i = 0; i < MAX_HANDLES; i++)
    {
        if (handles[i].kind == FREE)
        {
            handles[i].kind = kind;
            handles[i].letter = letter;
            handles[i].position = 0;
            return i + 1;
        }
    }
    errno = ERROR_INVALID_PARAMETER;
    return -1;
}

int CloseHandle(intptr_t handle)
{
    if (!valid(handle, VOLUME) && !valid(handle, PHYSICAL))
        return fail(ERROR_INVALID_HANDLE);
    handles[handle - 1].kind = FREE;
    return 1;
}

/* Volume handles take the volume lock calls and report their one disk extent. */
int DeviceIoControl(intptr_t handle, uint32_t code, void *in, uint32_t inSize, void *out, uint32_t outSize, int32_t *returned, void *overlapped)
{
    struct { uint32_t count; struct { uint32_t disk; int64_t start; int64_t length; } extent; } extents;

    if (!valid(handle, VOLUME))
        return fail(ERROR_INVALID_HANDLE);
    *returned = 0;
    switch (code)
    {
    case FSCTL_LOCK_VOLUME:
    case FSCTL_UNLOCK_VOLUME:
        return 1;
    case IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS:
        if (outSize < sizeof extents)
            return fail(ERROR_INSUFFICIENT_BUFFER);
        memset(&extents, 0, sizeof extents);
        extents.count = 1;
        extents.extent.disk = handles[handle - 1].letter - 'A';
        memcpy(out, &extents, sizeof extents);
        *returned = sizeof extents;
        return 1;
    default:
        return fail(ERROR_INVALID_FUNCTION);
    }
}

int SetFilePointerEx(intptr_t handle, int64_t distance, int64_t *newPosition, uint32_t method)
{
    if (!valid(handle, PHYSICAL))
        return fail(ERROR_INVALID_HANDLE);
    if (method > 1)
        return fail(ERROR_INVALID_PARAMETER);
    handles[handle - 1].position = (method == 1 ? handles[handle - 1].position : 0) + distance;
    *newPosition = handles[handle - 1].position;
    return 1;
}

int ReadFile(intptr_t handle, void *buffer, int32_t size, uint32_t *read, int32_t overlapped)
{
    FILE *sectors;

    *read = 0;
    if (!valid(handle, PHYSICAL))
        return fail(ERROR_INVALID_HANDLE);
    if (!present(handles[handle - 1].letter) || (sectors = open_sectors(handles[handle - 1].letter)) == NULL)
        return fail(ERROR_NOT_READY);
    if (fseek(sectors, handles[handle - 1].position, SEEK_SET) == 0)
        *read = (uint32_t)fread(buffer, 1, (size_t)size, sectors);
    fclose(sectors);
    handles[handle - 1].position += *read;
    return 1;
}

/* The process's locale (LANG, such as en_US.UTF-8) as a multi-string of one language name. */
static int preferred_languages(uint32_t flags, uint32_t *count, uint16_t *buffer, uint32_t *size)
{
    const char *lang = getenv("LANG");
    char name[16] = "";
    uint32_t needed;

    if (lang != NULL && strcmp(lang, "C") != 0 && strncmp(lang, "C.", 2) != 0 && strcmp(lang, "POSIX") != 0)
    {
        for (size_t i = 0; i < sizeof name - 1 && lang[i] != 0 && lang[i] != '.' && lang[i] != '@'; i++)
            name[i] = lang[i] == '_' ? '-' : lang[i];
    }
    *count = name[0] != 0;
    needed = (uint32_t)strlen(name) + 1 + *count;
    if (buffer != NULL)
    {
        if (*size < needed)
            return fail(ERROR_INSUFFICIENT_BUFFER);
        for (uint32_t i = 0; i < needed; i++)
            buffer[i] = i < strlen(name) ? (uint16_t)name[i] : 0;
    }
    *size = needed;
    return 1;
}

int GetUserPreferredUILanguages(uint32_t flags, uint32_t *count, uint16_t *buffer, uint32_t *size)
{
    return preferred_languages(flags, count, buffer, size);
}

int GetSystemPreferredUILanguages(uint32_t flags, uint32_t *count, uint16_t *buffer, uint32_t *size)
{
    return preferred_languages(flags, count, buffer, size);
}

/*
 * Stand-in for the kernel32 calls of USBDrive and RawReadWrite, on the stand-in disks of the
 * folder that STUB_DISKS names (README): "\\.\<L>:" opens the disk that the letter link "<L>:"
 * names and "\\.\physicaldrive<n>" (any case) the file PHYSICALDRIVE<n>; a handle is the file's
 * descriptor. DeviceIoControl answers the drive geometry (512 bytes per sector, 63 sectors per
 * track, 255 tracks per cylinder, cylinders from the file's size) and lets lock, unlock and
 * dismount succeed on an open handle. The DOS-device and mount-point calls read, remove and make
 * the letter links. stubs/build points Mono's kernel32 at it through MONO_CONFIG.
 */
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

#define INVALID_HANDLE_VALUE ((intptr_t)-1)
#define GENERIC_WRITE 0x40000000u
#define IOCTL_DISK_GET_DRIVE_GEOMETRY 0x70000u
#define FSCTL_LOCK_VOLUME 0x90018u
#define FSCTL_UNLOCK_VOLUME 0x9001Cu
#define FSCTL_DISMOUNT_VOLUME 0x90020u
#define DDD_REMOVE_DEFINITION 0x2u
#define DDD_EXACT_MATCH_ON_REMOVE 0x4u

typedef struct {
    int64_t Cylinders;
    int32_t MediaType;
    int32_t TracksPerCylinder;
    int32_t SectorsPerTrack;
    int32_t BytesPerSector;
} DISK_GEOMETRY;

/* The path in the stand-in folder of a drive letter ("E:", "E:\") or a disk name, else 0. */
static int stub_path(const char *name, char *path, size_t size)
{
    const char *disks = getenv("STUB_DISKS");
    char letter[3] = { 0 };

    if (disks == NULL || *disks == '\0' || name == NULL)
        return 0;
    if (strncasecmp(name, "physicaldrive", 13) == 0 && name[13] != '\0' && strspn(name + 13, "0123456789") == strlen(name + 13))
        return snprintf(path, size, "%s/PHYSICALDRIVE%s", disks, name + 13) < (int)size;
    if (name[0] == '\0' || name[1] != ':' || (name[2] != '\0' && strcmp(name + 2, "\\") != 0))
        return 0;
    letter[0] = name[0];
    letter[1] = ':';
    return snprintf(path, size, "%s/%s", disks, letter) < (int)size;
}

/* The disk that a letter link names, in target; 0 when there is no such link. */
static int letter_target(const char *letter, char *target, size_t size)
{
    char path[4096];
    ssize_t length;

    if (!stub_path(letter, path, sizeof path) || (length = readlink(path, target, size - 1)) < 0)
        return 0;
    target[length] = '\0';
    return 1;
}

intptr_t CreateFile(const char *name, uint32_t access, int32_t share, void *security, int32_t disposition,
                    int32_t flags, void *template_file)
{
    char path[4096];
    int fd;

    if (strncmp(name, "\\\\.\\", 4) != 0 || !stub_path(name + 4, path, sizeof path))
        return INVALID_HANDLE_VALUE;
    fd = open(path, (access & GENERIC_WRITE) ? O_RDWR : O_RDONLY);
    return fd < 0 ? INVALID_HANDLE_VALUE : (intptr_t)fd;
}

int32_t CloseHandle(intptr_t handle)
{
    return close((int)handle) == 0;
}

int32_t DeviceIoControl(intptr_t handle, uint32_t code, void *in, int32_t in_size, void *out, int32_t out_size,
                        int32_t *returned, void *overlapped)
{
    struct stat st;

    *returned = 0;
    if (fstat((int)handle, &st) != 0)
        return 0;
    if (code == FSCTL_LOCK_VOLUME || code == FSCTL_UNLOCK_VOLUME || code == FSCTL_DISMOUNT_VOLUME)
        return 1;
    if (code == IOCTL_DISK_GET_DRIVE_GEOMETRY && out != NULL && out_size >= (int32_t)sizeof(DISK_GEOMETRY)) {
        DISK_GEOMETRY geometry = { st.st_size / (512 * 63 * 255), 11 /* RemovableMedia */, 255, 63, 512 };
        memcpy(out, &geometry, sizeof geometry);
        *returned = sizeof geometry;
        return 1;
    }
    return 0;
}

int32_t ReadFile(intptr_t handle, void *buffer, int32_t count, int32_t *done, void *overlapped)
{
    ssize_t n = read((int)handle, buffer, count);
    *done = n < 0 ? 0 : (int32_t)n;
    return n >= 0;
}

int32_t WriteFile(intptr_t handle, const void *buffer, int32_t count, int32_t *done, void *overlapped)
{
    ssize_t n = write((int)handle, buffer, count);
    *done = n < 0 ? 0 : (int32_t)n;
    return n >= 0;
}

int32_t SetFilePointerEx(intptr_t handle, int64_t distance, int64_t *position, uint32_t method)
{
    off_t at = lseek((int)handle, distance, method == 0 ? SEEK_SET : method == 1 ? SEEK_CUR : SEEK_END);
    if (position != NULL)
        *position = at;
    return at >= 0;
}

/* The target text of a letter is the disk its link names, ended by two nulls. */
uint32_t QueryDosDevice(const char *name, char *target, int32_t max)
{
    char disk[4096];

    if (!letter_target(name, disk, sizeof disk) || (int32_t)strlen(disk) + 2 > max)
        return 0;
    memcpy(target, disk, strlen(disk) + 1);
    target[strlen(disk) + 1] = '\0';
    return strlen(disk) + 2;
}

int32_t DefineDosDevice(uint32_t flags, const char *name, const char *target)
{
    char path[4096], disk[4096];

    if (!stub_path(name, path, sizeof path))
        return 0;
    if (flags & DDD_REMOVE_DEFINITION) {
        if (!letter_target(name, disk, sizeof disk)
            || ((flags & DDD_EXACT_MATCH_ON_REMOVE) && strcmp(disk, target) != 0))
            return 0;
        return unlink(path) == 0;
    }
    return target != NULL && *target != '\0' && symlink(target, path) == 0;
}

/* A volume's name is the disk that its letter link names. */
int32_t GetVolumeNameForVolumeMountPoint(const char *mount_point, char *volume, int32_t size)
{
    char disk[4096];

    if (!letter_target(mount_point, disk, sizeof disk) || (int32_t)strlen(disk) >= size)
        return 0;
    strcpy(volume, disk);
    return 1;
}

int32_t DeleteVolumeMountPoint(const char *mount_point)
{
    char path[4096], disk[4096];

    return letter_target(mount_point, disk, sizeof disk) && stub_path(mount_point, path, sizeof path)
        && unlink(path) == 0;
}

int32_t SetVolumeMountPoint(const char *mount_point, const char *volume)
{
    return DefineDosDevice(0, mount_point, volume);
}

/*
 * Stand-in for the Windows shell's SHFileOperationW, which lives in shell32.dll and is not there
 * under Mono. It holds only what ShellFileOperation.CopyToFolder calls: FO_COPY of a
 * double-null-terminated UTF-16 list of files and folders into one folder, folders copied with
 * their contents. It shows no dialogs: an existing file of the same name is overwritten, and
 * nothing can be cancelled. It returns 0, or an errno value when a copy fails.
 */
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define FO_COPY 0x0002

/* As in shellapi.h, a 32-bit build packs the struct to one byte, as ShellFileOperation passes it. */
#if UINTPTR_MAX == 0xFFFFFFFF
#pragma pack(push, 1)
#endif
typedef struct
{
    void *hwnd;
    uint32_t wFunc;
    const uint16_t *pFrom;
    const uint16_t *pTo;
    uint16_t fFlags;
    int32_t fAnyOperationsAborted;
    void *hNameMappings;
    const uint16_t *lpszProgressTitle;
} SHFILEOPSTRUCTW;
#if UINTPTR_MAX == 0xFFFFFFFF
#pragma pack(pop)
#endif

/* Converts one null-terminated UTF-16 string to UTF-8 in out (PATH_MAX bytes). */
static void to_utf8(const uint16_t *in, char *out)
{
    size_t n = 0;
    while (*in && n + 4 < PATH_MAX)
    {
        uint32_t c = *in++;
        if (c >= 0xD800 && c < 0xDC00 && *in >= 0xDC00 && *in < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*in++ - 0xDC00);
        if (c < 0x80)
            out[n++] = (char)c;
        else if (c < 0x800)
        {
            out[n++] = (char)(0xC0 | (c >> 6));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            out[n++] = (char)(0xE0 | (c >> 12));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            out[n++] = (char)(0xF0 | (c >> 18));
            out[n++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = 0;
}

static int copy_file(const char *from, const char *to, const struct stat *st)
{
    char buffer[65536];
    ssize_t got;
    int in = open(from, O_RDONLY);
    if (in < 0)
        return errno;
    int out = open(to, O_WRONLY | O_CREAT | O_TRUNC, st->st_mode & 07777);
    if (out < 0)
    {
        int error = errno;
        close(in);
        return error;
    }
    int error = 0;
    while ((got = read(in, buffer, sizeof buffer)) > 0)
    {
        if (write(out, buffer, (size_t)got) != got)
        {
            error = errno ? errno : EIO;
            break;
        }
    }
    if (got < 0)
        error = errno;
    struct timespec times[2] = { st->st_atim, st->st_mtim };
    futimens(out, times);
    close(in);
    close(out);
    return error;
}

static int copy_entry(const char *from, const char *to)
{
    struct stat st;
    if (lstat(from, &st) != 0)
        return errno;
    if (S_ISLNK(st.st_mode))
    {
        char target[PATH_MAX];
        ssize_t length = readlink(from, target, sizeof target - 1);
        if (length < 0)
            return errno;
        target[length] = 0;
        unlink(to);
        return symlink(target, to) == 0 ? 0 : errno;
    }
    if (!S_ISDIR(st.st_mode))
        return copy_file(from, to, &st);

    if (mkdir(to, st.st_mode & 07777) != 0 && errno != EEXIST)
        return errno;
    DIR *dir = opendir(from);
    if (dir == NULL)
        return errno;
    int error = 0;
    struct dirent *entry;
    while (error == 0 && (entry = readdir(dir)) != NULL)
    {
        if (strcmp(entry->d_name, ".") == 0 || strcmp(entry->d_name, "..") == 0)
            continue;
        char child_from[PATH_MAX];
        char child_to[PATH_MAX];
        snprintf(child_from, sizeof child_from, "%s/%s", from, entry->d_name);
        snprintf(child_to, sizeof child_to, "%s/%s", to, entry->d_name);
        error = copy_entry(child_from, child_to);
    }
    closedir(dir);
    return error;
}

/* A copy onto itself, or of a folder into its own subtree, would destroy or never end. */
static int inside(const char *folder, const char *path)
{
    size_t length = strlen(folder);
    return strncmp(folder, path, length) == 0 && (path[length] == 0 || path[length] == '/' || length == 1);
}

int SHFileOperationW(SHFILEOPSTRUCTW *op)
{
    char destination[PATH_MAX];
    char real_destination[PATH_MAX];
    op->fAnyOperationsAborted = 0;
    if (op->wFunc != FO_COPY)
        return EINVAL;
    to_utf8(op->pTo, destination);
    if (realpath(destination, real_destination) == NULL)
        return errno;

    for (const uint16_t *source = op->pFrom; *source; )
    {
        char from[PATH_MAX];
        char real_from[PATH_MAX];
        char to[PATH_MAX];
        to_utf8(source, from);
        while (*source)
            source++;
        source++;

        if (realpath(from, real_from) == NULL)
            return errno;
        const char *name = strrchr(real_from, '/');
        snprintf(to, sizeof to, "%s/%s", real_destination, name + 1);
        struct stat st;
        if (stat(real_from, &st) != 0)
            return errno;
        if (S_ISDIR(st.st_mode) ? inside(real_from, real_destination) : strcmp(real_from, to) == 0)
            return EINVAL;
        int error = copy_entry(real_from, to);
        if (error != 0)
            return error;
    }
    return 0;
}

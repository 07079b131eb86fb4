/*
 * Stand-in for the one kernel32.dll function RegOxShellEx calls, GetProcessTimes, built as
 * libkernel32.so so that Mono finds it for [DllImport("kernel32.dll")]. Mono hands out a process
 * handle as a pointer to its own handle record (Mono 6.8: type, ref, signalled, in_use, a mutex
 * and a condition, then the pointer to the process data, which starts with the process id); the
 * creation time is read for that process id from /proc and returned as a FILETIME.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

#define MONO_HANDLE_TYPE_PROCESS 4
#define MONO_HANDLE_SPECIFIC_OFFSET 104
#define FILETIME_UNIX_EPOCH 116444736000000000ULL

typedef struct { uint32_t low; uint32_t high; } FILETIME;

static int pid_of_handle(void *handle)
{
    if (!handle || *(int32_t *)handle != MONO_HANDLE_TYPE_PROCESS)
        return -1;
    int32_t *specific = *(int32_t **)((char *)handle + MONO_HANDLE_SPECIFIC_OFFSET);
    return specific ? specific[0] : -1;
}

static void set_filetime(FILETIME *ft, uint64_t value)
{
    if (ft)
    {
        ft->low = (uint32_t)value;
        ft->high = (uint32_t)(value >> 32);
    }
}

int GetProcessTimes(void *handle, FILETIME *creation, FILETIME *exit, FILETIME *kernel, FILETIME *user)
{
    int pid = pid_of_handle(handle);
    char path[64], line[4096];
    snprintf(path, sizeof path, "/proc/%d/stat", pid);
    FILE *f = fopen(path, "r");
    if (pid <= 0 || !f)
        return 0;
    char *ok = fgets(line, sizeof line, f);
    fclose(f);
    /* fields after the command name, which is in parentheses: state is field 3, start time field 22 */
    char *p = ok ? strrchr(line, ')') : NULL;
    unsigned long long utime = 0, stime = 0, start = 0;
    if (!p || sscanf(p + 2, "%*c %*d %*d %*d %*d %*d %*u %*u %*u %*u %*u %llu %llu %*d %*d %*d %*d %*d %*d %llu",
                     &utime, &stime, &start) != 3)
        return 0;
    unsigned long long boot = 0;
    f = fopen("/proc/stat", "r");
    while (f && fgets(line, sizeof line, f))
        if (sscanf(line, "btime %llu", &boot) == 1)
            break;
    if (f)
        fclose(f);
    long ticks = sysconf(_SC_CLK_TCK);
    uint64_t created = FILETIME_UNIX_EPOCH + boot * 10000000ULL + start * 10000000ULL / ticks;
    set_filetime(creation, created);
    set_filetime(exit, 0);
    set_filetime(kernel, stime * 10000000ULL / ticks);
    set_filetime(user, utime * 10000000ULL / ticks);
    return 1;
}

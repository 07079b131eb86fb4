/*
 * Stand-in for the Windows Restart Manager (rstrtmgr.dll), built as librstrtmgr.so so that Mono
 * finds it for [DllImport("rstrtmgr.dll")]. A session remembers the registered processes with
 * their executable, command line and working folder (read from /proc), RmShutdown ends them and
 * RmRestart starts them again with the same command line.
 */
#define _GNU_SOURCE
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/types.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>
#include <fcntl.h>

#define MAX_APPS 64

typedef struct { int pid; uint32_t low; uint32_t high; } RM_UNIQUE_PROCESS;
typedef void (*RM_WRITE_STATUS_CALLBACK)(unsigned int percent);

typedef struct
{
    char exe[4096];
    char cwd[4096];
    char *argv[256];
    char args[32768];
    int pid;
} app_t;

typedef struct
{
    int count;
    app_t apps[MAX_APPS];
} session_t;

static int read_link(const char *fmt, int pid, char *out, size_t size)
{
    char path[64];
    snprintf(path, sizeof path, fmt, pid);
    ssize_t n = readlink(path, out, size - 1);
    if (n < 0)
        return -1;
    out[n] = 0;
    return 0;
}

static int remember(app_t *app, int pid)
{
    char path[64];
    snprintf(path, sizeof path, "/proc/%d/cmdline", pid);
    FILE *f = fopen(path, "rb");
    if (!f)
        return -1;
    size_t n = fread(app->args, 1, sizeof app->args - 1, f);
    fclose(f);
    app->args[n] = 0;
    int argc = 0;
    for (size_t i = 0; i < n && argc < 255; i += strlen(app->args + i) + 1)
        app->argv[argc++] = app->args + i;
    app->argv[argc] = NULL;
    app->pid = pid;
    if (read_link("/proc/%d/exe", pid, app->exe, sizeof app->exe) != 0)
        return -1;
    if (read_link("/proc/%d/cwd", pid, app->cwd, sizeof app->cwd) != 0)
        strcpy(app->cwd, "/");
    return 0;
}

int RmStartSession(void **handle, int flags, const char *key)
{
    session_t *s = calloc(1, sizeof(session_t));
    if (!s)
        return 14; /* ERROR_OUTOFMEMORY */
    *handle = s;
    return 0;
}

int RmRegisterResources(void *handle, uint32_t nFiles, const char **files, uint32_t nApps,
                        RM_UNIQUE_PROCESS *apps, uint32_t nServices, const char **services)
{
    session_t *s = handle;
    for (uint32_t i = 0; i < nApps && s->count < MAX_APPS; i++)
    {
        if (remember(&s->apps[s->count], apps[i].pid) != 0)
            return 87; /* ERROR_INVALID_PARAMETER: no such process */
        s->count++;
    }
    return 0;
}

int RmShutdown(void *handle, uint32_t flags, RM_WRITE_STATUS_CALLBACK status)
{
    session_t *s = handle;
    for (int i = 0; i < s->count; i++)
    {
        int pid = s->apps[i].pid;
        kill(pid, SIGTERM);
        /* up to five seconds for the process to end, then force it when asked to */
        for (int t = 0; t < 50 && kill(pid, 0) == 0; t++)
        {
            waitpid(pid, NULL, WNOHANG);
            usleep(100000);
        }
        if (kill(pid, 0) == 0 && (flags & 1))
            kill(pid, SIGKILL);
    }
    if (status)
        status(100);
    return 0;
}

int RmRestart(void *handle, int flags, RM_WRITE_STATUS_CALLBACK status)
{
    session_t *s = handle;
    for (int i = 0; i < s->count; i++)
    {
        app_t *app = &s->apps[i];
        pid_t child = fork();
        if (child == 0)
        {
            /* detached from the caller, as a program started by the shell would be */
            setsid();
            int null = open("/dev/null", O_RDWR);
            dup2(null, 0);
            dup2(null, 1);
            dup2(null, 2);
            if (chdir(app->cwd) != 0)
                _exit(127);
            execv(app->exe, app->argv);
            _exit(127);
        }
        if (child < 0)
            return 31; /* ERROR_GEN_FAILURE: the process could not be started */
    }
    if (status)
        status(100);
    return 0;
}

int RmEndSession(void *handle)
{
    free(handle);
    return 0;
}

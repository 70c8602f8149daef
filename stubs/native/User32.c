/*
 * Stand-in of the Windows User32 functions the viewer calls (GetActiveWindow,
 * GetForegroundWindow, SetForegroundWindow). This host has no windows: each program's window has
 * a handle of its own, its process id. The window in front is the one the user works in, the
 * program that reads the console: a program that its parent started as the same program again
 * (the same executable file, the parent's arguments first), as the desktop window starts the
 * hologram window with its input redirected, stands behind its parent. No window can be brought
 * to the foreground.
 */
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

/* The executable file of a process and its arguments after the program name, from /proc. */
static int read_program(pid_t pid, char *exe, char *args, size_t size, size_t *length)
{
    char path[64];
    snprintf(path, sizeof path, "/proc/%d/exe", (int)pid);
    ssize_t n = readlink(path, exe, PATH_MAX - 1);
    if (n < 0)
    {
        return 0;
    }
    exe[n] = '\0';
    snprintf(path, sizeof path, "/proc/%d/cmdline", (int)pid);
    FILE *file = fopen(path, "rb");
    if (file == NULL)
    {
        return 0;
    }
    size_t read = fread(args, 1, size, file);
    fclose(file);
    size_t name = strnlen(args, read) + 1;
    *length = read > name ? read - name : 0;
    memmove(args, args + (read > name ? name : read), *length);
    return 1;
}

/* This program's window: its process id. */
void *GetActiveWindow(void)
{
    return (void *)(intptr_t)getpid();
}

/* The parent's window when the parent is this same program started before, else this program's. */
void *GetForegroundWindow(void)
{
    static char own_exe[PATH_MAX], parent_exe[PATH_MAX], own_args[65536], parent_args[65536];
    static void *foreground;
    size_t own_length, parent_length;
    if (foreground == NULL)
    {
        pid_t parent = getppid();
        int behind = read_program(getpid(), own_exe, own_args, sizeof own_args, &own_length)
            && read_program(parent, parent_exe, parent_args, sizeof parent_args, &parent_length)
            && strcmp(own_exe, parent_exe) == 0 && parent_length <= own_length
            && memcmp(own_args, parent_args, parent_length) == 0;
        foreground = (void *)(intptr_t)(behind ? parent : getpid());
    }
    return foreground;
}

/* Nothing can be brought forward on this host: always 0 (failure). */
void *SetForegroundWindow(void *window)
{
    (void)window;
    return NULL;
}

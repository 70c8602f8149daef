/*
 * Stand-in of the Windows User32 functions the viewer calls (GetForegroundWindow,
 * SetForegroundWindow). This host has no windows, so the foreground window is the null
 * handle and no window can be brought to the foreground.
 */
#include <stddef.h>

/* There is no foreground window here: always the null handle. */
void *GetForegroundWindow(void)
{
    return NULL;
}

/* Nothing can be brought forward on this host: always 0 (failure). */
void *SetForegroundWindow(void *window)
{
    (void)window;
    return NULL;
}

/*
 * Stand-in for the three clipboard calls of Windows' user32.dll that APIsClipboard imports,
 * for running the library under Mono on Linux (Mono loads "user32.dll" as libuser32.so).
 * It keeps only the clipboard's open/closed state, as Windows does: OpenClipboard fails while
 * the clipboard is open, EmptyClipboard works only while it is open, CloseClipboard closes it.
 * Build: cc -shared -fPIC -o libuser32.so user32.c
 */
#include <stdint.h>

static int clipboard_open = 0;

int OpenClipboard(intptr_t hwnd)
{
    (void)hwnd;
    if (clipboard_open)
        return 0;
    clipboard_open = 1;
    return 1;
}

int EmptyClipboard(void)
{
    return clipboard_open;
}

int CloseClipboard(void)
{
    if (!clipboard_open)
        return 0;
    clipboard_open = 0;
    return 1;
}

/* Stand-in for user32.dll, the Windows desktop these machines lack. There is one foreground
 * window, whose title is the environment variable FOREGROUND_WINDOW_TITLE (UTF-8), and none when
 * it is unset. Built as libuser32.so, where Mono looks for user32.dll. */
#include <stdint.h>
#include <stdlib.h>

void *GetForegroundWindow(void)
{
    return getenv("FOREGROUND_WINDOW_TITLE") ? (void *)1 : NULL;
}

/* Copies at most count-1 UTF-16 units and a terminator; returns how many it copied. */
int GetWindowText(void *window, uint16_t *text, int count)
{
    const unsigned char *s = (const unsigned char *)getenv("FOREGROUND_WINDOW_TITLE");
    int n = 0;
    if (window == NULL || s == NULL || count <= 0)
        return 0;
    while (*s && n < count - 1) {
        uint32_t c = *s++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more)
            c &= 0x3F >> more;
        while (more-- && (*s & 0xC0) == 0x80)
            c = (c << 6) | (*s++ & 0x3F);
        if (c >= 0x10000) {
            if (n + 1 >= count - 1)
                break;
            c -= 0x10000;
            text[n++] = (uint16_t)(0xD800 | (c >> 10));
            c = 0xDC00 | (c & 0x3FF);
        }
        text[n++] = (uint16_t)c;
    }
    text[n] = 0;
    return n;
}

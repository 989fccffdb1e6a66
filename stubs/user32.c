/*
 * Stand-in for Windows' user32.dll under Mono, which has none. It holds only MessageBoxW,
 * the one function Program.Show calls: instead of a message box it writes the caption and
 * the text to stderr and answers IDOK, as if the user had pressed OK.
 * The App's build compiles it with gcc into its output folder as libuser32.so on
 * non-Windows builds only; on Windows the real user32.dll is used.
 */
#include <stdint.h>
#include <stdio.h>

#define IDOK 1

/* Writes a NUL-terminated UTF-16 string (Mono's marshalling of CharSet.Unicode) as UTF-8. */
static void put_utf16(const uint16_t *s)
{
    for (; s && *s; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c <= 0xDBFF && s[1] >= 0xDC00 && s[1] <= 0xDFFF) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[1] - 0xDC00);
            s++;
        }
        if (c < 0x80) {
            fputc((int)c, stderr);
        } else if (c < 0x800) {
            fputc(0xC0 | (c >> 6), stderr);
            fputc(0x80 | (c & 0x3F), stderr);
        } else if (c < 0x10000) {
            fputc(0xE0 | (c >> 12), stderr);
            fputc(0x80 | ((c >> 6) & 0x3F), stderr);
            fputc(0x80 | (c & 0x3F), stderr);
        } else {
            fputc(0xF0 | (c >> 18), stderr);
            fputc(0x80 | ((c >> 12) & 0x3F), stderr);
            fputc(0x80 | ((c >> 6) & 0x3F), stderr);
            fputc(0x80 | (c & 0x3F), stderr);
        }
    }
}

int MessageBoxW(void *hwnd, const uint16_t *text, const uint16_t *caption, unsigned int type)
{
    (void)hwnd;
    (void)type;
    put_utf16(caption);
    fputs(": ", stderr);
    put_utf16(text);
    fputc('\n', stderr);
    fflush(stderr);
    return IDOK;
}

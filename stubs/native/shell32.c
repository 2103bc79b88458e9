/* Stand-in for Windows' shell32.dll on Linux: CommandLineToArgvW only, with Windows' splitting rules.
   The result is one block, as on Windows: the pointer array, then the UTF-16 strings back to back.
   Free it with kernel32's LocalFree (kernel32.c). */
#include <stdint.h>
#include <stdlib.h>

typedef uint16_t wchar;

static int is_blank(wchar c) { return c == ' ' || c == '\t'; }

/* Splits cmd; writes the characters (each argument ended by 0) to out when out is not NULL.
   Returns the number of arguments and sets *chars to the number of characters written. */
static int split(const wchar *cmd, wchar *out, size_t *chars)
{
    size_t n = 0;
    int argc = 0;
    const wchar *p = cmd;

    /* argv[0], the program name: up to the closing quote, or to the first blank. */
    if (*p == '"') {
        for (p++; *p && *p != '"'; p++) { if (out) out[n] = *p; n++; }
        if (*p == '"') p++;
    } else {
        for (; *p && !is_blank(*p); p++) { if (out) out[n] = *p; n++; }
    }
    if (out) out[n] = 0;
    n++;
    argc++;

    for (;;) {
        while (is_blank(*p)) p++;
        if (!*p) break;
        int quoted = 0;
        while (*p && (quoted || !is_blank(*p))) {
            if (*p == '\\') {
                size_t slashes = 0;
                while (*p == '\\') { slashes++; p++; }
                if (*p == '"') {
                    /* 2n backslashes and a quote: n backslashes, the quote toggles;
                       2n+1 backslashes and a quote: n backslashes and a literal quote. */
                    for (size_t i = 0; i < slashes / 2; i++) { if (out) out[n] = '\\'; n++; }
                    if (slashes % 2) { if (out) out[n] = '"'; n++; p++; }
                } else {
                    for (size_t i = 0; i < slashes; i++) { if (out) out[n] = '\\'; n++; }
                }
            } else if (*p == '"') {
                p++;
                if (quoted && *p == '"') { if (out) out[n] = '"'; n++; p++; }
                else quoted = !quoted;
            } else {
                if (out) out[n] = *p;
                n++;
                p++;
            }
        }
        if (out) out[n] = 0;
        n++;
        argc++;
    }
    *chars = n;
    return argc;
}

wchar **CommandLineToArgvW(const wchar *cmd, int *num_args)
{
    size_t chars;
    int argc = split(cmd, NULL, &chars);
    wchar **argv = malloc((argc + 1) * sizeof(wchar *) + chars * sizeof(wchar));
    if (!argv) return NULL;
    wchar *text = (wchar *)(argv + argc + 1);
    split(cmd, text, &chars);
    for (int i = 0; i < argc; i++) {
        argv[i] = text;
        while (*text) text++;
        text++;
    }
    argv[argc] = NULL;
    *num_args = argc;
    return argv;
}

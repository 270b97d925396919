/*
 * Stand-in for the Windows event log API of advapi32.dll where Windows is not the host: Mono loads
 * this libadvapi32.so for EventLogManager's imports. Each event is appended as one line (source,
 * type, event id, text) to the file named by the environment variable EVENTLOG_FILE, or to
 * standard error when that is unset.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* The server and source names arrive as UTF-8; the handle is a copy of the source name. */
void *RegisterEventSource(const char *server, const char *source)
{
    return strdup(source ? source : "");
}

int DeregisterEventSource(void *handle)
{
    free(handle);
    return 1;
}

/* Writes one UTF-16 string as UTF-8, with line breaks turned into spaces to keep one line. */
static void write_utf16(FILE *out, const uint16_t *text)
{
    for (; text && *text; text++)
    {
        uint32_t c = *text;
        if (c >= 0xD800 && c < 0xDC00 && text[1] >= 0xDC00 && text[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++text - 0xDC00);
        if (c == '\n' || c == '\r')
            fputc(' ', out);
        else if (c < 0x80)
            fputc(c, out);
        else if (c < 0x800)
            fprintf(out, "%c%c", 0xC0 | (c >> 6), 0x80 | (c & 0x3F));
        else if (c < 0x10000)
            fprintf(out, "%c%c%c", 0xE0 | (c >> 12), 0x80 | ((c >> 6) & 0x3F), 0x80 | (c & 0x3F));
        else
            fprintf(out, "%c%c%c%c", 0xF0 | (c >> 18), 0x80 | ((c >> 12) & 0x3F), 0x80 | ((c >> 6) & 0x3F), 0x80 | (c & 0x3F));
    }
}

int ReportEventW(void *handle, uint16_t type, uint16_t category, int32_t eventId, void *userSid,
                 uint16_t numStrings, uint32_t dataSize, const uint16_t **strings, const void *rawData)
{
    const char *path = getenv("EVENTLOG_FILE");
    FILE *out = path ? fopen(path, "a") : stderr;
    if (!out)
        return 0;
    fprintf(out, "%s %s %d", handle ? (const char *)handle : "",
            type == 1 ? "Error" : type == 2 ? "Warning" : "Information", eventId);
    for (uint16_t i = 0; i < numStrings; i++)
    {
        fputc(' ', out);
        write_utf16(out, strings[i]);
    }
    fputc('\n', out);
    if (out != stderr)
        fclose(out);
    return 1;
}

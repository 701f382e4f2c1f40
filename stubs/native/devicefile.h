/* Stand-in USB device for the native stand-ins: reads the device file named by
 * STANDIN_DEVICE_FILE (see stubs/devices.txt) afresh on every call, so it may be written while
 * the program runs, as a user plugs the device in. */
#ifndef DEVICEFILE_H
#define DEVICEFILE_H

#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* Copies the words after KEY on the first line that starts with KEY into VALUE.
 * Returns 0 when there is no file or no such line. */
static int device_line(const char *key, char *value, size_t size)
{
    const char *path = getenv("STANDIN_DEVICE_FILE");
    FILE *file = path ? fopen(path, "r") : NULL;
    char line[512];
    size_t length = strlen(key);
    int found = 0;

    if (!file)
        return 0;
    while (!found && fgets(line, sizeof line, file)) {
        if (strncmp(line, key, length) == 0 && (line[length] == ' ' || line[length] == '\t')) {
            snprintf(value, size, "%s", line + length + 1);
            value[strcspn(value, "#\r\n")] = '\0';
            found = 1;
        }
    }
    fclose(file);
    return found;
}

/* Whether the device file describes a device with this VID and PID. */
static int device_attached(unsigned short vid, unsigned short pid)
{
    char value[512];
    unsigned int file_vid, file_pid;

    return device_line("usb", value, sizeof value) && sscanf(value, "%x %x", &file_vid, &file_pid) == 2 &&
           file_vid == vid && file_pid == pid;
}

#endif

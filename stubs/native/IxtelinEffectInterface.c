/* Stand-in for the vendor's native library IxtelinEffectInterface.dll: the functions the updater
 * calls, acting on the stand-in USB device of the device file (devicefile.h).
 * Return codes as the wrappers read them: 2 done, 1 busy, anything else failed. */
#include "devicefile.h"

#define DONE 2
#define FAILED 0

static unsigned char report_id;

void OnChangedReportID(unsigned char reportid)
{
    report_id = reportid;
}

/* Speaker, subwoofer and pod versions, four bytes each. */
int GetDeviceMultipleFWVersion(unsigned short vid, unsigned short pid, unsigned char *version, int length)
{
    static const char *const devices[] = { "speaker", "subwoofer", "pod" };
    unsigned char bytes[12] = { 0 };
    char value[512];
    unsigned int part[4];
    int i, j;

    if (!device_attached(vid, pid))
        return FAILED;
    for (i = 0; i < 3; i++) {
        if (device_line(devices[i], value, sizeof value) &&
            sscanf(value, "%u.%u.%u.%u", &part[0], &part[1], &part[2], &part[3]) == 4) {
            for (j = 0; j < 4; j++)
                bytes[i * 4 + j] = (unsigned char)part[j];
        }
    }
    memcpy(version, bytes, length < 12 ? (size_t)length : 12);
    fprintf(stderr, "stand-in USB device: versions read with report ID %u\n", report_id);
    return DONE;
}

int SetDevMode(unsigned short vid, unsigned short pid, unsigned char mode, unsigned char modeparam)
{
    if (!device_attached(vid, pid))
        return FAILED;
    fprintf(stderr, "stand-in USB device: subwoofer switched to mode %u (parameter %u)\n", mode, modeparam);
    return DONE;
}

int SetAutoSleepMode(unsigned short vid, unsigned short pid, int enable)
{
    if (!device_attached(vid, pid))
        return FAILED;
    fprintf(stderr, "stand-in USB device: auto sleep turned %s\n", enable ? "on" : "off");
    return DONE;
}

/* Stand-in for the vendor's native library FWUpdaterDLL.dll: the Bluetooth check and the service
 * stop that ServiceInterface calls, answered from the device file (devicefile.h):
 *   bluetooth ADAPTER ON LE    three 0/1 flags
 *   service NAME               a service that is running */
#include "devicefile.h"

void HaveBT(int *havebt, int *bton, int *supportble)
{
    char value[512];

    *havebt = *bton = *supportble = 0;
    if (device_line("bluetooth", value, sizeof value))
        sscanf(value, "%d %d %d", havebt, bton, supportble);
}

int DoStopSvc(const char *servicename)
{
    const char *path = getenv("STANDIN_DEVICE_FILE");
    FILE *file = path ? fopen(path, "r") : NULL;
    char line[512], name[256];
    int running = 0;

    if (!file)
        return 0;
    while (!running && fgets(line, sizeof line, file))
        running = sscanf(line, "service %255s", name) == 1 && strcmp(name, servicename) == 0;
    fclose(file);
    if (running)
        fprintf(stderr, "stand-in services: %s stopped\n", servicename);
    return running;
}

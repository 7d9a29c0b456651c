/*
 * Stand-in for the HECI driver's wrapper library (HeciWrapper64.dll), which the device maker ships
 * beside the tool and which can't be had here. The build compiles this file with gcc into a shared
 * library named HeciWrapper64.dll beside DiscoveryTool.exe, and MeDriverData loads it by DllImport.
 *
 * It plays the device: the environment variable HECI_FIRMWARE holds
 *     <engine> <FWU platform type> <operational version> [<recovery version>]
 * with the names of MeDriverData.PlatformType and MeData.FwuInfo.PlatformType, for example
 * "ME Full 9.1.42.3001" or "SPS Full 4.1.4.339 4.1.4.337". Unset, the driver does not answer;
 * with no readable operational version, the version read fails.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* In the order of MeDriverData.PlatformType and MeData.FwuInfo.PlatformType; an unknown name is 0. */
static const char *engines[] = { "NotAvailable", "ME", "TXE", "SPS", "CSME" };
static const char *fwuTypes[] = { "Unknown", "Full" };

static int lookup(const char *name, const char **names, int count)
{
    for (int i = 0; i < count; i++)
    {
        if (strcmp(name, names[i]) == 0)
        {
            return i;
        }
    }
    return 0;
}

static int readVersion(const char *text, unsigned short *version)
{
    return sscanf(text, "%hu.%hu.%hu.%hu", &version[0], &version[1], &version[2], &version[3]) == 4;
}

/*
 * Fills the engine, the FWU platform type and the versions (major, minor, build, revision: the
 * operational version, then the recovery version). Returns how many versions were read (1 or 2),
 * 0 when the version can't be read, and -1 when the driver does not answer.
 */
int HeciGetFirmware(int *engine, int *fwuType, unsigned short *versions)
{
    char engineName[16], fwuName[16], operational[32], recovery[32];
    const char *firmware = getenv("HECI_FIRMWARE");
    int fields = firmware == NULL ? 0 : sscanf(firmware, "%15s %15s %31s %31s", engineName, fwuName, operational, recovery);
    if (fields < 1)
    {
        return -1;
    }
    *engine = lookup(engineName, engines, 5);
    *fwuType = fields < 2 ? 0 : lookup(fwuName, fwuTypes, 2);
    if (fields < 3 || !readVersion(operational, versions))
    {
        return 0;
    }
    return fields == 4 && readVersion(recovery, versions + 4) ? 2 : 1;
}

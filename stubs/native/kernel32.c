/* Stand-in for the few Windows kernel32 functions that the device setup plug-in (006) calls,
 * answered from this machine's facts: the user's location comes from the GEOID setting (a
 * Windows geo id) or else from the country of the locale (LC_ALL, LC_ADDRESS or LANG, e.g.
 * de_DE.UTF-8); the processor from uname. The plug-in's CalnoNia.dll.config maps kernel32.dll
 * here. Built by 006_CalnoNia/CalnoNia.csproj with gcc. */
#include <stdlib.h>
#include <string.h>
#include <sys/utsname.h>

#define GEO_FRIENDLYNAME 8
#define GEOID_NOT_AVAILABLE (-1)

/* Windows geo ids, their country codes, the country's main locale (LCID) and English name. */
static const struct geo
{
    int id;
    const char *iso2;
    int lcid;
    const char *name;
} geos[] = {
    { 244, "US", 0x0409, "United States" }, { 242, "GB", 0x0809, "United Kingdom" },
    { 94, "DE", 0x0407, "Germany" }, { 84, "FR", 0x040C, "France" }, { 118, "IT", 0x0410, "Italy" },
    { 217, "ES", 0x0C0A, "Spain" }, { 176, "NL", 0x0413, "Netherlands" }, { 122, "JP", 0x0411, "Japan" },
    { 45, "CN", 0x0804, "China" }, { 134, "KR", 0x0412, "Korea" }, { 113, "IN", 0x4009, "India" },
    { 39, "CA", 0x1009, "Canada" }, { 12, "AU", 0x0C09, "Australia" }, { 32, "BR", 0x0416, "Brazil" },
};
#define GEO_COUNT (sizeof(geos) / sizeof(geos[0]))

static const struct geo *find_geo(int id)
{
    for (size_t i = 0; i < GEO_COUNT; i++)
        if (geos[i].id == id)
            return &geos[i];
    return NULL;
}

/* The user's geo: the GEOID setting, else the country of the locale ("ll_CC..."). */
static const struct geo *user_geo(int *id)
{
    const char *setting = getenv("GEOID");
    if (setting && *setting)
    {
        *id = atoi(setting);
        return find_geo(*id);
    }
    const char *names[] = { "LC_ALL", "LC_ADDRESS", "LANG" };
    for (size_t n = 0; n < 3; n++)
    {
        const char *locale = getenv(names[n]);
        const char *country = locale ? strchr(locale, '_') : NULL;
        if (!country)
            continue;
        for (size_t i = 0; i < GEO_COUNT; i++)
            if (strncmp(country + 1, geos[i].iso2, 2) == 0)
            {
                *id = geos[i].id;
                return &geos[i];
            }
    }
    *id = GEOID_NOT_AVAILABLE;
    return NULL;
}

int GetUserGeoID(int geoClass)
{
    int id;
    user_geo(&id);
    return id;
}

/* Only the friendly name is known; returns the characters written with the terminator, 0 on
 * failure (and the size needed when size is 0). */
int GetGeoInfo(int geoId, int geoType, char *data, int size, int langId)
{
    const struct geo *geo = find_geo(geoId);
    if (!geo || geoType != GEO_FRIENDLYNAME)
        return 0;
    int needed = (int)strlen(geo->name) + 1;
    if (size == 0)
        return needed;
    if (size < needed)
        return 0;
    memcpy(data, geo->name, needed);
    return needed;
}

/* The main locale of the user's country; en-US when the country is unknown. */
int GetUserDefaultLCID(void)
{
    int id;
    const struct geo *geo = user_geo(&id);
    return geo ? geo->lcid : 0x0409;
}

/* A native process runs as the machine's own kind, so the process machine is UNKNOWN (0). */
int IsWow64Process2(void *process, unsigned short *processMachine, unsigned short *nativeMachine)
{
    struct utsname name;
    if (uname(&name) != 0)
        return 0;
    *processMachine = 0;
    if (strcmp(name.machine, "aarch64") == 0)
        *nativeMachine = 0xAA64;
    else if (strcmp(name.machine, "x86_64") == 0)
        *nativeMachine = 0x8664;
    else if (strncmp(name.machine, "arm", 3) == 0)
        *nativeMachine = 0x01C4;
    else
        *nativeMachine = 0x014C;
    return 1;
}

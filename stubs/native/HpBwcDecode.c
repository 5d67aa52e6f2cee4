/* Stand-in for HpBwcDecode.dll, the maker's battery warranty and calibration decoder (outside code).
 * It decodes from a small table of pack manufacturers: the warranty length in years (ONE_YEAR 1, LONG_LIFE 3)
 * and the calibration type; a pack the table doesn't know gets ONE_YEAR and calibration type 0.
 * Without a system ID (the system board's product ID) nothing can be decoded: both answer 0.
 * Strings arrive as UTF-16 (CharSet.Unicode). */
#include <stddef.h>

typedef unsigned short utf16;

static const struct { const char *maker; unsigned short warranty; unsigned short calibration; } packs[] = {
    { "Velvito-Calmelix", 3, 1 },
    { "LGC", 3, 1 },
    { "SIMPLO", 1, 1 },
    { "SANYO", 1, 2 },
    { "SONY", 1, 2 },
    { "PANASONIC", 1, 2 },
};

static int starts_with(const utf16 *name, const char *prefix)
{
    for (; *prefix; name++, prefix++) {
        utf16 c = *name;
        char p = *prefix;
        if (c >= 'a' && c <= 'z') c -= 'a' - 'A';
        if (p >= 'a' && p <= 'z') p -= 'a' - 'A';
        if (c != (utf16)p) return 0;
    }
    return 1;
}

static int find_pack(const utf16 *manufacturer, const utf16 *system_id)
{
    size_t i;
    if (manufacturer == NULL || system_id == NULL || *system_id == 0) return -2;
    for (i = 0; i < sizeof packs / sizeof packs[0]; i++)
        if (starts_with(manufacturer, packs[i].maker)) return (int)i;
    return -1;
}

unsigned short SysDiagsBatteryGetWarrantyLength(const utf16 *manufacturer, const utf16 *system_id)
{
    int i = find_pack(manufacturer, system_id);
    return i == -2 ? 0 : i == -1 ? 1 : packs[i].warranty;
}

unsigned short SysDiagsBatteryGetCalibrationType(const utf16 *manufacturer, const utf16 *system_id)
{
    int i = find_pack(manufacturer, system_id);
    return i < 0 ? 0 : packs[i].calibration;
}

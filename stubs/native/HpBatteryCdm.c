/* Stand-in for HpBatteryCdm.dll, the log of the maker's diagnostics host (CDM) (outside code).
 * Each CDM_* call writes what it receives, one line each, to the file HPBATTERYCDM_LOG names, else to standard output. */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>

static void cdm_line(const char *format, ...)
{
    const char *path = getenv("HPBATTERYCDM_LOG");
    FILE *out = path ? fopen(path, "a") : stdout;
    va_list args;
    if (out == NULL) return;
    va_start(args, format);
    vfprintf(out, format, args);
    va_end(args);
    fputc('\n', out);
    if (path) fclose(out); else fflush(out);
}

void CDM_LogString(const char *result) { cdm_line("CDM_LogString %s", result); }
void CDM_LogError(const char *message, const char *code) { cdm_line("CDM_LogError %s %s", code, message); }
void CDM_LogResult(unsigned int result) { cdm_line("CDM_LogResult 0x%x", result); }
void CDM_LogStringDebug(void) { cdm_line("CDM_LogStringDebug"); }
void CDM_UpdatePercentage(unsigned int percent) { cdm_line("CDM_UpdatePercentage %u", percent); }
void CDM_EndTest(int status) { cdm_line("CDM_EndTest %d", status); }

void CDM_HandleCommandLineOptions(int argc, char **argv)
{
    int i;
    for (i = 0; i < argc; i++) cdm_line("CDM_HandleCommandLineOptions %d %s", i, argv[i]);
}

/*
 * Stand-in for the host agent's interface library (mehostinterface_x64.dll), built as
 * libmehostinterface.so and reached through the dllmap in install.exe.config.
 * SetAppServerHTTPConfigurations appends what it receives, as one line of text, to the file that
 * MEHOSTINTERFACE_FILE names (default /tmp/mehostinterface.txt).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

typedef struct {
    const char *shc_configID;
    const uint16_t *shc_headerParamJson;
    const uint16_t *shc_queryParamJson;
    int32_t shc_override_server_certificate_validation;
} MEA_INTERFACE_SERVER_HTTP_CONFIGURATIONS;

static void put_wide(FILE *f, const uint16_t *s)
{
    if (!s) { fputs("(null)", f); return; }
    for (; *s; s++) fputc(*s < 128 ? (int)*s : '?', f);
}

uint32_t SetAppServerHTTPConfigurations(const char *containeruuid, const char *serveruuid,
                                        MEA_INTERFACE_SERVER_HTTP_CONFIGURATIONS config,
                                        int32_t activationStatus, const char *reservedParam,
                                        uint32_t reservedflag)
{
    const char *path = getenv("MEHOSTINTERFACE_FILE");
    FILE *f = fopen(path && *path ? path : "/tmp/mehostinterface.txt", "a");
    if (!f) return 1;
    fprintf(f, "container=%s server=%s configID=%s header=", containeruuid ? containeruuid : "(null)",
            serveruuid ? serveruuid : "(null)", config.shc_configID ? config.shc_configID : "(null)");
    put_wide(f, config.shc_headerParamJson);
    fputs(" query=", f);
    put_wide(f, config.shc_queryParamJson);
    fprintf(f, " override=%d active=%d reserved=%s flag=%u\n", config.shc_override_server_certificate_validation,
            activationStatus, reservedParam ? reservedParam : "(null)", reservedflag);
    fclose(f);
    return 0;
}

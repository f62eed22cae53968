/*
 * Stand-in for the Windows network API (netapi32.dll), built as libnetapi32.so.
 * NetUseAdd and NetUseDel keep connections, one "remote<TAB>domain\user" line each, in the file
 * that NETAPI32_CONNECTIONS_FILE names (default /tmp/netapi32-connections). No remote machine is
 * contacted and no credential is checked.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define ERROR_INVALID_PARAMETER 87
#define ERROR_SESSION_CREDENTIAL_CONFLICT 1219
#define NERR_UseNotFound 2250

typedef struct {
    const uint16_t *ui2_local, *ui2_remote, *ui2_password;
    uint32_t ui2_status, ui2_asg_type, ui2_refcount, ui2_usecount;
    const uint16_t *ui2_username, *ui2_domainname;
} USE_INFO_2;

static void narrow(const uint16_t *s, char *out, size_t size)
{
    size_t i = 0;
    for (; s && *s && i + 1 < size; s++) out[i++] = *s < 128 ? (char)*s : '?';
    out[i] = 0;
}

static const char *connections_file(void)
{
    const char *path = getenv("NETAPI32_CONNECTIONS_FILE");
    return path && *path ? path : "/tmp/netapi32-connections";
}

/* Finds the remote's line; copies its user into user and returns 1 when present. */
static int find(const char *remote, char *user, size_t size)
{
    char line[2048];
    FILE *f = fopen(connections_file(), "r");
    if (!f) return 0;
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\n")] = 0;
        char *tab = strchr(line, '\t');
        if (!tab) continue;
        *tab = 0;
        if (!strcasecmp(line, remote)) { snprintf(user, size, "%s", tab + 1); fclose(f); return 1; }
    }
    fclose(f);
    return 0;
}

int NetUseAdd(const uint16_t *server, uint32_t level, USE_INFO_2 *info, uint32_t *parm_error)
{
    char remote[1024], user[512], domain[512], account[1100], existing[1100];
    (void)server;
    if (parm_error) *parm_error = 0;
    if (level != 2 || !info || !info->ui2_remote) return ERROR_INVALID_PARAMETER;
    narrow(info->ui2_remote, remote, sizeof remote);
    narrow(info->ui2_username, user, sizeof user);
    narrow(info->ui2_domainname, domain, sizeof domain);
    snprintf(account, sizeof account, "%s\\%s", domain, user);
    if (find(remote, existing, sizeof existing))
        return strcasecmp(existing, account) ? ERROR_SESSION_CREDENTIAL_CONFLICT : 0;
    FILE *f = fopen(connections_file(), "a");
    if (!f) return ERROR_INVALID_PARAMETER;
    fprintf(f, "%s\t%s\n", remote, account);
    fclose(f);
    return 0;
}

int NetUseDel(const uint16_t *server, const uint16_t *use_name, uint32_t force)
{
    char remote[1024], line[2048], existing[1100];
    (void)server; (void)force;
    narrow(use_name, remote, sizeof remote);
    if (!find(remote, existing, sizeof existing)) return NERR_UseNotFound;
    FILE *in = fopen(connections_file(), "r");
    char *kept = calloc(1, 1);
    size_t length = 0;
    while (in && fgets(line, sizeof line, in)) {
        char *tab = strchr(line, '\t');
        if (tab && (size_t)(tab - line) == strlen(remote) && !strncasecmp(line, remote, strlen(remote))) continue;
        kept = realloc(kept, length + strlen(line) + 1);
        strcpy(kept + length, line);
        length += strlen(line);
    }
    if (in) fclose(in);
    FILE *out = fopen(connections_file(), "w");
    if (out) { fputs(kept, out); fclose(out); }
    free(kept);
    return 0;
}

/*
 * Stand-in for the Windows network API (netapi32.dll), built as libnetapi32.so.
 * NetUseAdd and NetUseDel keep connections, one "remote<TAB>domain\user" line each, in the file
 * that NETAPI32_CONNECTIONS_FILE names (default /tmp/netapi32-connections). No remote machine is
 * contacted and no credential is checked.
 * NetUserEnum, NetUserSetInfo and NetApiBufferFree work on the local accounts kept in the file
 * that NETAPI32_USERS_FILE names (default /tmp/netapi32-users), one "name:disabled:password" line
 * each, disabled being 0 or 1.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define ERROR_INVALID_PARAMETER 87
#define ERROR_SESSION_CREDENTIAL_CONFLICT 1219
#define NERR_UseNotFound 2250
#define NERR_UserNotFound 2221
#define ERROR_NOT_ENOUGH_MEMORY 8
#define UF_ACCOUNTDISABLE 0x2
#define UF_NORMAL_ACCOUNT 0x200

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

typedef struct {
    uint16_t *usri1_name, *usri1_password;
    uint32_t usri1_password_age, usri1_priv;
    uint16_t *usri1_home_dir, *usri1_comment;
    uint32_t usri1_flags;
    uint16_t *usri1_script_path;
} USER_INFO_1;

typedef struct { const uint16_t *usri1003_password; } USER_INFO_1003;

static const char *users_file(void)
{
    const char *path = getenv("NETAPI32_USERS_FILE");
    return path && *path ? path : "/tmp/netapi32-users";
}

/* Reads every "name:disabled:password" line; returns the count, or -1 when there is no file. */
static int read_users(char lines[][1024], int max)
{
    FILE *f = fopen(users_file(), "r");
    int count = 0;
    if (!f) return -1;
    while (count < max && fgets(lines[count], 1024, f)) {
        lines[count][strcspn(lines[count], "\n")] = 0;
        if (strchr(lines[count], ':')) count++;
    }
    fclose(f);
    return count;
}

int NetUserEnum(const uint16_t *server, uint32_t level, uint32_t filter, uint8_t **bufptr,
                uint32_t prefmaxlen, uint32_t *entriesread, uint32_t *totalentries, uint32_t *resume)
{
    static char lines[256][1024];
    (void)server; (void)filter; (void)prefmaxlen;
    *bufptr = NULL;
    *entriesread = *totalentries = 0;
    if (level != 1) return ERROR_INVALID_PARAMETER;
    int count = read_users(lines, 256);
    if (count < 0) count = 0;
    /* The entries first, then each name as UTF-16 after them, in one buffer. */
    size_t size = count * sizeof(USER_INFO_1) + count * 2 * 1024;
    uint8_t *buffer = calloc(1, size ? size : 1);
    if (!buffer) return ERROR_NOT_ENOUGH_MEMORY;
    USER_INFO_1 *entries = (USER_INFO_1 *)buffer;
    uint16_t *text = (uint16_t *)(buffer + count * sizeof(USER_INFO_1));
    for (int i = 0; i < count; i++) {
        char *name = lines[i], *disabled = strchr(name, ':');
        *disabled++ = 0;
        entries[i].usri1_name = text;
        for (char *c = name; *c; c++) *text++ = (unsigned char)*c;
        *text++ = 0;
        entries[i].usri1_priv = 1;
        entries[i].usri1_flags = UF_NORMAL_ACCOUNT | (*disabled == '1' ? UF_ACCOUNTDISABLE : 0);
    }
    *bufptr = buffer;
    *entriesread = *totalentries = count;
    if (resume) *resume = 0;
    return 0;
}

int NetUserSetInfo(const uint16_t *server, const uint16_t *username, uint32_t level,
                   USER_INFO_1003 *buf, uint32_t *parm_err)
{
    static char lines[256][1024];
    char user[512], password[512];
    (void)server;
    if (parm_err) *parm_err = 0;
    if (level != 1003 || !buf) return ERROR_INVALID_PARAMETER;
    narrow(username, user, sizeof user);
    narrow(buf->usri1003_password, password, sizeof password);
    int count = read_users(lines, 256), found = 0;
    for (int i = 0; i < count; i++) {
        size_t length = strcspn(lines[i], ":");
        if (length == strlen(user) && !strncasecmp(lines[i], user, length)) {
            char *disabled = lines[i] + length + 1;
            char kept[1024];
            snprintf(kept, sizeof kept, "%.*s:%c:%s", (int)length, lines[i], *disabled == '1' ? '1' : '0', password);
            strcpy(lines[i], kept);
            found = 1;
        }
    }
    if (!found) return NERR_UserNotFound;
    FILE *f = fopen(users_file(), "w");
    if (!f) return ERROR_INVALID_PARAMETER;
    for (int i = 0; i < count; i++) fprintf(f, "%s\n", lines[i]);
    fclose(f);
    return 0;
}

int NetApiBufferFree(void *buffer)
{
    free(buffer);
    return 0;
}

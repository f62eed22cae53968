/*
 * Stand-in for the Windows service control manager (advapi32.dll), built as libadvapi32.so.
 * It only records and reports state: each service is one file in the folder that
 * ADVAPI32_STATE_DIR names (default /tmp/advapi32-services), holding its display name, binary
 * path, description and state. Starting a service marks it running; no process is launched.
 * Errors are reported through errno with the Windows error codes.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define ERROR_SERVICE_ALREADY_RUNNING 1056
#define ERROR_SERVICE_DOES_NOT_EXIST 1060
#define ERROR_SERVICE_CANNOT_ACCEPT_CTRL 1061
#define ERROR_SERVICE_NOT_ACTIVE 1062
#define ERROR_SERVICE_EXISTS 1073
#define SERVICE_STOPPED 1
#define SERVICE_RUNNING 4

typedef struct {
    int32_t dwServiceType, dwCurrentState, dwControlsAccepted, dwWin32ExitCode,
            dwServiceSpecificExitCode, dwCheckPoint, dwWaitHint;
} SERVICE_STATUS;

typedef struct { char name[256]; } HANDLE_DATA;

typedef struct {
    char display[512];
    char path[2048];
    char description[1024];
    int state;
} SERVICE_RECORD;

static HANDLE_DATA manager;

static const char *state_dir(void)
{
    const char *dir = getenv("ADVAPI32_STATE_DIR");
    return dir && *dir ? dir : "/tmp/advapi32-services";
}

static void record_path(const char *name, char *out, size_t size)
{
    snprintf(out, size, "%s/%s", state_dir(), name);
}

static void copy_line(char *dest, size_t size, const char *src)
{
    snprintf(dest, size, "%s", src ? src : "");
    dest[strcspn(dest, "\n")] = 0;
}

static int load(const char *name, SERVICE_RECORD *rec)
{
    char file[4096], line[4096];
    record_path(name, file, sizeof file);
    FILE *f = fopen(file, "r");
    if (!f) return 0;
    memset(rec, 0, sizeof *rec);
    while (fgets(line, sizeof line, f)) {
        char *value = strchr(line, '=');
        if (!value) continue;
        *value++ = 0;
        if (!strcmp(line, "display")) copy_line(rec->display, sizeof rec->display, value);
        else if (!strcmp(line, "path")) copy_line(rec->path, sizeof rec->path, value);
        else if (!strcmp(line, "description")) copy_line(rec->description, sizeof rec->description, value);
        else if (!strcmp(line, "state")) rec->state = atoi(value);
    }
    fclose(f);
    return 1;
}

static int save(const char *name, const SERVICE_RECORD *rec)
{
    char file[4096];
    mkdir(state_dir(), 0755);
    record_path(name, file, sizeof file);
    FILE *f = fopen(file, "w");
    if (!f) return 0;
    fprintf(f, "display=%s\npath=%s\ndescription=%s\nstate=%d\n", rec->display, rec->path, rec->description, rec->state);
    fclose(f);
    return 1;
}

static HANDLE_DATA *new_handle(const char *name)
{
    HANDLE_DATA *h = calloc(1, sizeof *h);
    snprintf(h->name, sizeof h->name, "%s", name);
    return h;
}

static void fill_status(const SERVICE_RECORD *rec, SERVICE_STATUS *status)
{
    if (!status) return;
    memset(status, 0, sizeof *status);
    status->dwServiceType = 0x10;
    status->dwCurrentState = rec->state;
    status->dwControlsAccepted = rec->state == SERVICE_RUNNING ? 1 : 0;
}

void *OpenSCManager(const char *machine, const char *database, uint32_t access)
{
    (void)machine; (void)database; (void)access;
    return &manager;
}

void *OpenService(void *scm, const char *name, uint32_t access)
{
    SERVICE_RECORD rec;
    (void)access;
    if (!scm || !name || !load(name, &rec)) { errno = ERROR_SERVICE_DOES_NOT_EXIST; return NULL; }
    return new_handle(name);
}

void *CreateService(void *scm, const char *name, const char *display, uint32_t access, int type,
                    int start, int error, const char *path, const char *group, void *tag,
                    const char *dependencies, const char *account, const char *password)
{
    SERVICE_RECORD rec;
    (void)access; (void)type; (void)start; (void)error; (void)group; (void)tag;
    (void)dependencies; (void)account; (void)password;
    if (!scm || !name) { errno = ERROR_SERVICE_DOES_NOT_EXIST; return NULL; }
    if (load(name, &rec)) { errno = ERROR_SERVICE_EXISTS; return NULL; }
    memset(&rec, 0, sizeof rec);
    copy_line(rec.display, sizeof rec.display, display);
    copy_line(rec.path, sizeof rec.path, path);
    rec.state = SERVICE_STOPPED;
    if (!save(name, &rec)) return NULL;
    return new_handle(name);
}

/* Level 1 is SERVICE_CONFIG_DESCRIPTION; the description arrives as UTF-16. */
int ChangeServiceConfig2(void *service, int level, uint16_t **info)
{
    SERVICE_RECORD rec;
    HANDLE_DATA *h = service;
    if (!h || level != 1 || !info || !load(h->name, &rec)) { errno = ERROR_SERVICE_DOES_NOT_EXIST; return 0; }
    size_t i = 0;
    for (const uint16_t *c = *info; c && *c && i + 1 < sizeof rec.description; c++)
        rec.description[i++] = *c < 128 ? (char)*c : '?';
    rec.description[i] = 0;
    return save(h->name, &rec);
}

int StartService(void *service, uint32_t argc, void *argv)
{
    SERVICE_RECORD rec;
    HANDLE_DATA *h = service;
    (void)argc; (void)argv;
    if (!h || !load(h->name, &rec)) { errno = ERROR_SERVICE_DOES_NOT_EXIST; return 0; }
    if (rec.state == SERVICE_RUNNING) { errno = ERROR_SERVICE_ALREADY_RUNNING; return 0; }
    rec.state = SERVICE_RUNNING;
    return save(h->name, &rec);
}

/* Control 1 is SERVICE_CONTROL_STOP and 4 is SERVICE_CONTROL_INTERROGATE. */
int ControlService(void *service, uint32_t control, SERVICE_STATUS *status)
{
    SERVICE_RECORD rec;
    HANDLE_DATA *h = service;
    if (!h || !load(h->name, &rec)) { errno = ERROR_SERVICE_DOES_NOT_EXIST; return 0; }
    if (control == 1) {
        if (rec.state != SERVICE_RUNNING) { fill_status(&rec, status); errno = ERROR_SERVICE_NOT_ACTIVE; return 0; }
        rec.state = SERVICE_STOPPED;
        if (!save(h->name, &rec)) return 0;
    } else if (control != 4) {
        errno = ERROR_SERVICE_CANNOT_ACCEPT_CTRL;
        return 0;
    }
    fill_status(&rec, status);
    return 1;
}

int QueryServiceStatus(void *service, SERVICE_STATUS *status)
{
    SERVICE_RECORD rec;
    HANDLE_DATA *h = service;
    if (!h || !load(h->name, &rec)) { errno = ERROR_SERVICE_DOES_NOT_EXIST; return 0; }
    fill_status(&rec, status);
    return 1;
}

int DeleteService(void *service)
{
    char file[4096];
    HANDLE_DATA *h = service;
    if (!h) { errno = ERROR_SERVICE_DOES_NOT_EXIST; return 0; }
    record_path(h->name, file, sizeof file);
    if (remove(file) != 0) { errno = ERROR_SERVICE_DOES_NOT_EXIST; return 0; }
    return 1;
}

int CloseServiceHandle(void *handle)
{
    if (handle && handle != &manager) free(handle);
    return 1;
}

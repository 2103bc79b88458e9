/* Stand-in for Windows' advapi32.dll on Linux: the account lookups LookupAccountNameW and LookupAccountSidW,
   answering from this machine's users and groups (getpwnam/getgrnam) and Windows' well-known accounts.
   This machine is the account domain: its SID is S-1-5-21-a-b-c, made from a hash of the host name; a user's
   RID is 1000 + 2 * uid and a group's 1001 + 2 * gid. Failures set errno to the Windows error code, which
   Mono hands to Marshal.GetLastWin32Error. */
#include <errno.h>
#include <grp.h>
#include <pwd.h>
#include <stdint.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

typedef uint16_t wchar;

#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NONE_MAPPED 1332
enum { SidTypeUser = 1, SidTypeGroup = 2, SidTypeDomain = 3, SidTypeAlias = 4, SidTypeWellKnownGroup = 5 };

struct well_known { const char *domain, *name; uint8_t authority; int count; uint32_t sub[2]; int use; };

static const struct well_known well_known[] = {
    { "NT AUTHORITY", "ANONYMOUS LOGON", 5, 1, { 7 }, SidTypeWellKnownGroup },
    { "NT AUTHORITY", "Authenticated Users", 5, 1, { 11 }, SidTypeWellKnownGroup },
    { "NT AUTHORITY", "SYSTEM", 5, 1, { 18 }, SidTypeWellKnownGroup },
    { "NT AUTHORITY", "NETWORK SERVICE", 5, 1, { 20 }, SidTypeWellKnownGroup },
    { "BUILTIN", "Administrators", 5, 2, { 32, 544 }, SidTypeAlias },
    { "BUILTIN", "Users", 5, 2, { 32, 545 }, SidTypeAlias },
    { "BUILTIN", "Remote Desktop Users", 5, 2, { 32, 555 }, SidTypeAlias },
};

static void host_name(char *name, size_t size)
{
    if (gethostname(name, size) != 0) name[0] = 0;
    name[size - 1] = 0;
}

static void domain_subauthorities(uint32_t sub[3])
{
    char name[256];
    uint32_t hash = 2166136261u;
    host_name(name, sizeof name);
    for (const char *p = name; *p; p++) hash = (hash ^ (uint8_t)(*p | 0x20)) * 16777619u;
    sub[0] = hash;
    sub[1] = hash * 16777619u + 1;
    sub[2] = sub[1] * 16777619u + 1;
}

/* Writes a SID with authority and count subauthorities; returns its length. */
static int make_sid(uint8_t *sid, uint8_t authority, int count, const uint32_t *sub)
{
    sid[0] = 1;
    sid[1] = (uint8_t)count;
    memset(sid + 2, 0, 5);
    sid[7] = authority;
    for (int i = 0; i < count; i++) memcpy(sid + 8 + 4 * i, &sub[i], 4);
    return 8 + 4 * count;
}

static void to_ascii(const wchar *in, char *out, size_t size)
{
    size_t i = 0;
    if (in) for (; in[i] && i + 1 < size; i++) out[i] = in[i] < 0x80 ? (char)in[i] : '?';
    out[i] = 0;
}

static void copy_text(const char *text, wchar *out)
{
    do *out++ = (uint8_t)*text; while (*text++);
}

/* On success the sizes are the characters written; when a buffer is too small they are the sizes needed. */
static int answer(const uint8_t *found_sid, int sid_length, const char *domain, int type,
                  uint8_t *sid, uint32_t *sid_size, wchar *domain_out, uint32_t *domain_size, int *use)
{
    uint32_t domain_needed = (uint32_t)strlen(domain) + 1;
    if (!sid || *sid_size < (uint32_t)sid_length || !domain_out || *domain_size < domain_needed) {
        *sid_size = (uint32_t)sid_length;
        *domain_size = domain_needed;
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    memcpy(sid, found_sid, (size_t)sid_length);
    *sid_size = (uint32_t)sid_length;
    copy_text(domain, domain_out);
    *domain_size = domain_needed - 1;
    *use = type;
    return 1;
}

int LookupAccountNameW(const wchar *system, const wchar *account, uint8_t *sid, uint32_t *sid_size,
                       wchar *domain_out, uint32_t *domain_size, int *use)
{
    char full[512], host[256], domain[512] = "", *name = full;
    uint8_t found[68];
    uint32_t sub[3];
    (void)system;
    to_ascii(account, full, sizeof full);
    host_name(host, sizeof host);
    char *slash = strchr(full, '\\');
    if (slash) { *slash = 0; strcpy(domain, full); name = slash + 1; }

    for (size_t i = 0; i < sizeof well_known / sizeof well_known[0]; i++) {
        const struct well_known *w = &well_known[i];
        if (strcasecmp(name, w->name) == 0 && (!slash || strcasecmp(domain, w->domain) == 0))
            return answer(found, make_sid(found, w->authority, w->count, w->sub), w->domain, w->use,
                          sid, sid_size, domain_out, domain_size, use);
    }
    if (slash && strcasecmp(domain, host) != 0) { errno = ERROR_NONE_MAPPED; return 0; }

    domain_subauthorities(sub);
    if (!slash && strcasecmp(name, host) == 0)
        return answer(found, make_sid(found, 5, 4, (uint32_t[]){ 21, sub[0], sub[1], sub[2] }), host, SidTypeDomain,
                      sid, sid_size, domain_out, domain_size, use);

    struct passwd *user = getpwnam(name);
    struct group *group = user ? NULL : getgrnam(name);
    if (!user && !group) { errno = ERROR_NONE_MAPPED; return 0; }
    uint32_t rid = user ? 1000 + 2 * (uint32_t)user->pw_uid : 1001 + 2 * (uint32_t)group->gr_gid;
    return answer(found, make_sid(found, 5, 5, (uint32_t[]){ 21, sub[0], sub[1], sub[2], rid }), host,
                  user ? SidTypeUser : SidTypeAlias, sid, sid_size, domain_out, domain_size, use);
}

int LookupAccountSidW(const wchar *system, const uint8_t *sid, wchar *name_out, uint32_t *name_size,
                      wchar *domain_out, uint32_t *domain_size, int *use)
{
    char host[256];
    const char *name = NULL, *domain = NULL;
    int type = 0, count = sid[1];
    uint32_t sub[15], own[3];
    (void)system;
    for (int i = 0; i < count && i < 15; i++) memcpy(&sub[i], sid + 8 + 4 * i, 4);
    host_name(host, sizeof host);

    for (size_t i = 0; i < sizeof well_known / sizeof well_known[0] && !name; i++) {
        const struct well_known *w = &well_known[i];
        if (sid[7] == w->authority && count == w->count && memcmp(sub, w->sub, 4 * (size_t)count) == 0) {
            name = w->name; domain = w->domain; type = w->use;
        }
    }
    domain_subauthorities(own);
    if (!name && sid[7] == 5 && count == 5 && sub[0] == 21 && memcmp(sub + 1, own, sizeof own) == 0) {
        uint32_t rid = sub[4];
        struct passwd *user = rid >= 1000 && rid % 2 == 0 ? getpwuid((rid - 1000) / 2) : NULL;
        struct group *group = rid >= 1001 && rid % 2 == 1 ? getgrgid((rid - 1001) / 2) : NULL;
        if (user) { name = user->pw_name; type = SidTypeUser; }
        if (group) { name = group->gr_name; type = SidTypeAlias; }
        domain = host;
    }
    if (!name) { errno = ERROR_NONE_MAPPED; return 0; }

    uint32_t name_needed = (uint32_t)strlen(name) + 1, domain_needed = (uint32_t)strlen(domain) + 1;
    if (!name_out || *name_size < name_needed || !domain_out || *domain_size < domain_needed) {
        *name_size = name_needed;
        *domain_size = domain_needed;
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    copy_text(name, name_out);
    copy_text(domain, domain_out);
    *name_size = name_needed - 1;
    *domain_size = domain_needed - 1;
    *use = type;
    return 1;
}

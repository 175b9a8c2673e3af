/*
 * Stand-in for the two calls of Windows' network management library (Netapi32.dll) that the
 * browse dialog makes, built as libNetapi32.so so that Mono's DllImport of Netapi32 finds it.
 * NetServerEnum lists the one computer it can see, this machine, by its host name.
 */

#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define NERR_SUCCESS 0
#define ERROR_NOT_ENOUGH_MEMORY 8

/* SERVER_INFO_100: the platform id, then the name in UTF-16. */
struct server_info_100
{
    uint32_t platform_id;
    uint16_t *name;
};

int NetServerEnum(const uint16_t *server_name, uint32_t level, void **buffer, uint32_t pref_max_len,
                  uint32_t *entries_read, uint32_t *total_entries, uint32_t server_type,
                  const uint16_t *domain, uint32_t *resume_handle)
{
    char host[256] = "";
    size_t length, i;
    struct server_info_100 *info;

    (void)server_name; (void)level; (void)pref_max_len; (void)server_type; (void)domain;

    gethostname(host, sizeof host - 1);
    length = strlen(host);

    /* The record and its name share one buffer, so NetApiBufferFree frees both. */
    info = malloc(sizeof *info + (length + 1) * sizeof(uint16_t));
    if (info == NULL)
    {
        return ERROR_NOT_ENOUGH_MEMORY;
    }
    info->platform_id = 0;
    info->name = (uint16_t *)(info + 1);
    for (i = 0; i <= length; i++)
    {
        info->name[i] = (unsigned char)host[i];
    }

    *buffer = info;
    *entries_read = 1;
    *total_entries = 1;
    *resume_handle = 0;
    return NERR_SUCCESS;
}

int NetApiBufferFree(void *buffer)
{
    free(buffer);
    return NERR_SUCCESS;
}

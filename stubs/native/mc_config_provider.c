/*
 * Stand-in for the TV server's native configuration provider, mc_config_provider.dll, with the ten
 * exports that DVBLinkConfig imports. It works on its own state: the default-recorder and
 * child-protection flags live in the process, everything else in the data folder that the
 * environment variable MC_CONFIG_PROVIDER_DATA names:
 *   lock_code            the parental lock code (text; a trailing line end is ignored)
 *   wmis_lineups.xml     the channel data once sent; until then EPG channel data is needed
 *   <frequency>.epg_id   a channel's EPG id, by the frequency that DVBLinkConfig passes
 *   <frequency>.epg      that channel's EPG text
 * Results: greater than 0 is success or yes, 0 is failure or no.
 */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define CHANNEL_DATA_FILE "wmis_lineups.xml"
#define LOCK_CODE_FILE "lock_code"

static int default_recorder;
static int child_protection;

/* The path of a file in the data folder; 0 when no folder is set. */
static int data_path(char *path, size_t size, const char *name)
{
    const char *folder = getenv("MC_CONFIG_PROVIDER_DATA");
    if (!folder)
        return 0;
    return snprintf(path, size, "%s/%s", folder, name) < (int)size;
}

/* The whole file, NUL-ended, in a buffer to free; NULL when it can't be read. */
static char *read_file(const char *name, long *length)
{
    char path[4096];
    if (!data_path(path, sizeof path, name))
        return NULL;
    FILE *file = fopen(path, "rb");
    if (!file)
        return NULL;
    char *text = NULL;
    if (fseek(file, 0, SEEK_END) == 0 && (*length = ftell(file)) >= 0 && fseek(file, 0, SEEK_SET) == 0) {
        text = malloc(*length + 1);
        if (text && fread(text, 1, *length, file) == (size_t)*length)
            text[*length] = '\0';
        else {
            free(text);
            text = NULL;
        }
    }
    fclose(file);
    return text;
}

int IsEPGChannelDataNeeded(void)
{
    char path[4096];
    return data_path(path, sizeof path, CHANNEL_DATA_FILE) && access(path, F_OK) != 0;
}

/* Keeps the channel data (a NUL-ended text); from then on none is needed. */
int SendEPGChannelData(const char *services)
{
    char path[4096];
    if (!data_path(path, sizeof path, CHANNEL_DATA_FILE))
        return 0;
    FILE *file = fopen(path, "wb");
    if (!file)
        return 0;
    size_t length = strlen(services);
    int written = fwrite(services, 1, length, file) == length;
    return fclose(file) == 0 && written;
}

/*
 * Called first with NULL buffers (or buffers too small): the lengths needed are set and -1 is
 * returned. With buffers large enough, both texts are copied, the lengths set and 1 returned.
 * 0 when the channel has no EPG files.
 */
int GetChannelEPGInformation(int channel_id, char *epg_id_buffer, int *epg_id_len, char *epg_info_buffer, int *epg_info_len)
{
    char id_name[64], info_name[64];
    long id_length = 0, info_length = 0;
    snprintf(id_name, sizeof id_name, "%d.epg_id", channel_id);
    snprintf(info_name, sizeof info_name, "%d.epg", channel_id);
    char *id = read_file(id_name, &id_length);
    char *info = read_file(info_name, &info_length);
    int result = 0;
    if (id && info) {
        if (!epg_id_buffer || !epg_info_buffer || *epg_id_len < id_length || *epg_info_len < info_length)
            result = -1;
        else {
            memcpy(epg_id_buffer, id, id_length);
            memcpy(epg_info_buffer, info, info_length);
            result = 1;
        }
        *epg_id_len = id_length;
        *epg_info_len = info_length;
    }
    free(id);
    free(info);
    return result;
}

/* Nothing to refresh here: the data folder is read again, and it must be there. */
int RefreshChannelListAndEPG(void)
{
    char path[4096];
    if (!data_path(path, sizeof path, "."))
        return 0;
    DIR *folder = opendir(path);
    if (!folder)
        return 0;
    closedir(folder);
    return 1;
}

int SetDefaultRecorder(int reset)
{
    default_recorder = !reset;
    return 1;
}

int IsDefaultRecorder(void)
{
    return default_recorder;
}

int IsChildProtectionEnabled(void)
{
    return child_protection;
}

int EnableChildProtection(void)
{
    child_protection = 1;
    return 1;
}

/* The code comes as a NUL-ended UTF-16 text; it must equal the lock code file's text. */
int DisableChildProtection(const uint16_t *lock_code)
{
    long length = 0;
    char *expected = read_file(LOCK_CODE_FILE, &length);
    if (!expected)
        return 0;
    while (length > 0 && (expected[length - 1] == '\n' || expected[length - 1] == '\r'))
        expected[--length] = '\0';
    long i = 0;
    while (i < length && lock_code[i] == (unsigned char)expected[i])
        i++;
    int matches = i == length && lock_code[i] == 0;
    free(expected);
    if (matches)
        child_protection = 0;
    return matches;
}

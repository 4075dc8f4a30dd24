/*
 * Stand-in for the operating system's setupapi.dll, with the one call the installer makes:
 * SetupCopyOEMInf copies the driver's .inf into the driver folder (the environment variable
 * SETUPAPI_INF_DIR, else ./inf) as oem<N>.inf, the way Windows files it under %windir%\inf. An .inf
 * already there with the same contents keeps its name. A missing source fails (FALSE). CopyStyle
 * and the media arguments are taken as given and not otherwise acted on.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define MAX_INF_SIZE (1024 * 1024)

static long read_file(const char *name, char *buffer, long size)
{
    FILE *file = fopen(name, "rb");
    long count;

    if (!file)
        return -1;
    count = (long)fread(buffer, 1, (size_t)size, file);
    fclose(file);
    return count;
}

int SetupCopyOEMInf(const char *source_inf, const char *media_location, unsigned int media_type,
                    unsigned int copy_style, char *destination, int destination_size,
                    int *required_size, char **destination_component)
{
    const char *folder = getenv("SETUPAPI_INF_DIR");
    static char source[MAX_INF_SIZE], other[MAX_INF_SIZE];
    char target[4096];
    long length, other_length;
    int number;
    FILE *out;

    (void)media_location; (void)media_type; (void)copy_style;
    if (!source_inf || (length = read_file(source_inf, source, MAX_INF_SIZE)) < 0)
        return 0;
    if (!folder || !*folder)
        folder = "inf";
    mkdir(folder, 0755);
    for (number = 0; number < 1000; ++number)
    {
        snprintf(target, sizeof target, "%s/oem%d.inf", folder, number);
        other_length = read_file(target, other, MAX_INF_SIZE);
        if (other_length < 0)
            break;
        if (other_length == length && memcmp(source, other, (size_t)length) == 0)
            goto copied;
    }
    out = fopen(target, "wb");
    if (!out || fwrite(source, 1, (size_t)length, out) != (size_t)length)
    {
        if (out)
            fclose(out);
        return 0;
    }
    fclose(out);
copied:
    if (required_size)
        *required_size = (int)strlen(target) + 1;
    if (destination && destination_size > (int)strlen(target))
    {
        strcpy(destination, target);
        if (destination_component)
            *destination_component = strrchr(destination, '/') + 1;
    }
    return 1;
}

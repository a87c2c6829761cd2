/*
 * Stand-in for the sacd_extract command-line tool, which no registry here serves. It is not the
 * real tool: it reads a plain-text stand-in disc image and writes text files in place of audio,
 * so that the GUI can be built, tried and tested.
 *
 * Disc image: "area N" starts an area with N channels, each following "track TITLE" line adds a
 * track to it, "#" lines are comments.
 *
 *   sacd_extract -P -i<image>       print the areas and their track titles
 *   sacd_extract [-2|-m] [-e|-p|-s] [-c] [-C] [-t 1,3] -i<image>
 *                                   write the picked tracks into the current directory
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define MAX_AREAS 8
#define MAX_TRACKS 256
#define MAX_TITLE 256

typedef struct {
    int channels;
    int count;
    char titles[MAX_TRACKS][MAX_TITLE];
} area_t;

static area_t areas[MAX_AREAS];
static int area_count;

static int fail(const char *what, const char *arg)
{
    fprintf(stderr, "sacd_extract: %s%s\n", what, arg ? arg : "");
    return 1;
}

/* Reads the stand-in image; returns 0 when it is not a readable disc. */
static int read_image(const char *path)
{
    char line[MAX_TITLE];
    FILE *f = fopen(path, "r");
    if (!f)
        return 0;
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = '\0';
        if (line[0] == '\0' || line[0] == '#')
            continue;
        if (strncmp(line, "area ", 5) == 0 && area_count < MAX_AREAS) {
            areas[area_count].channels = atoi(line + 5);
            areas[area_count].count = 0;
            if (areas[area_count].channels < 1)
                break;
            area_count++;
        } else if (strncmp(line, "track ", 6) == 0 && area_count > 0
                   && areas[area_count - 1].count < MAX_TRACKS) {
            area_t *a = &areas[area_count - 1];
            snprintf(a->titles[a->count++], MAX_TITLE, "%s", line + 6);
        } else {
            area_count = 0;
            break;
        }
    }
    if (!feof(f))
        area_count = 0;
    fclose(f);
    return area_count > 0;
}

/* The image's file name without folder and extension, for the edit master and the cue sheet. */
static void image_name(const char *path, char *out, size_t size)
{
    const char *base = strrchr(path, '/');
    char *dot;
    snprintf(out, size, "%s", base ? base + 1 : path);
    dot = strrchr(out, '.');
    if (dot && dot != out)
        *dot = '\0';
}

static void write_track(FILE *f, const area_t *a, int track)
{
    fprintf(f, "track %02d: %s\n", track, a->titles[track - 1]);
}

static FILE *open_track(const area_t *a, int track, const char *ext)
{
    char name[MAX_TITLE + 16], *c;
    snprintf(name, sizeof name, "%02d - %s.%s", track, a->titles[track - 1], ext);
    for (c = name; *c; c++)
        if (*c == '/')
            *c = '_';
    return fopen(name, "w");
}

int main(int argc, char **argv)
{
    const char *image = NULL, *tracks = NULL;
    int print = 0, mch = 0, format = 'p', dsd = 0, cue = 0;
    int picked[MAX_TRACKS], n = 0, i, p;
    char name[MAX_TITLE];
    area_t *a = NULL;
    FILE *em = NULL;

    for (i = 1; i < argc; i++) {
        const char *arg = argv[i];
        if (strncmp(arg, "-i", 2) == 0)
            image = arg[2] ? arg + 2 : (i + 1 < argc ? argv[++i] : NULL);
        else if (strncmp(arg, "-t", 2) == 0)
            tracks = arg[2] ? arg + 2 : (i + 1 < argc ? argv[++i] : "");
        else if (strcmp(arg, "-P") == 0)
            print = 1;
        else if (strcmp(arg, "-2") == 0 || strcmp(arg, "-m") == 0)
            mch = arg[1] == 'm';
        else if (strcmp(arg, "-e") == 0 || strcmp(arg, "-p") == 0 || strcmp(arg, "-s") == 0)
            format = arg[1];
        else if (strcmp(arg, "-c") == 0)
            dsd = 1;
        else if (strcmp(arg, "-C") == 0)
            cue = 1;
        else
            return fail("bad option: ", arg);
    }
    if (!image)
        return fail("no image given (-i)", NULL);
    if (!read_image(image))
        return fail("can't read disc image: ", image);

    if (print) {
        for (i = 0; i < area_count; i++) {
            printf("\tTrack Count: %d\n", areas[i].count);
            printf("\tSpeaker config: %d Channel\n", areas[i].channels);
            for (p = 0; p < areas[i].count; p++)
                printf("\tTitle[%d]: %s\n", p, areas[i].titles[p]);
        }
        return 0;
    }

    for (i = 0; i < area_count && !a; i++)
        if (mch ? areas[i].channels > 2 : areas[i].channels <= 2)
            a = &areas[i];
    if (!a)
        return fail(mch ? "no multi-channel area" : "no two-channel area", NULL);

    if (tracks) {
        const char *s = tracks;
        while (*s) {
            char *end;
            long t;
            if (*s == ',') {
                s++;
                continue;
            }
            t = strtol(s, &end, 10);
            if (end == s || (*end && *end != ',') || t < 1 || t > a->count || n == MAX_TRACKS)
                return fail("bad track list: ", tracks);
            picked[n++] = (int)t;
            s = end;
        }
    } else {
        for (n = 0; n < a->count; n++)
            picked[n] = n + 1;
    }
    if (n == 0)
        return fail("no tracks to extract", NULL);

    image_name(image, name, sizeof name);
    if (format == 'e') {
        char file[MAX_TITLE + 8];
        snprintf(file, sizeof file, "%s.dff", name);
        if (!(em = fopen(file, "w")))
            return fail("can't write ", file);
        fprintf(em, "edit master of %s\nchannels: %d\naudio: %s\n", image, a->channels,
                dsd ? "DSD" : "DST");
    }

    /* One progress line per percent over the whole run; each track is written once its share
     * of the run has passed. */
    for (p = 0; p <= 100; p++) {
        int k = p * n / 101;
        printf("Track %d, LSN: %d, Total: %d%%\n", picked[k], 1000 + p * 1373, p);
        fflush(stdout);
        if (p == 100 || (p + 1) * n / 101 != k) {
            if (em) {
                write_track(em, a, picked[k]);
            } else {
                FILE *f = open_track(a, picked[k], format == 's' ? "dsf" : "dff");
                if (!f)
                    return fail("can't write track file", NULL);
                fprintf(f, "image: %s\nchannels: %d\naudio: %s\n", image, a->channels,
                        dsd ? "DSD" : "DST");
                write_track(f, a, picked[k]);
                fclose(f);
            }
        }
        usleep(20000);
    }
    if (em)
        fclose(em);

    if (cue) {
        char file[MAX_TITLE + 8];
        FILE *f;
        snprintf(file, sizeof file, "%s.cue", name);
        if (!(f = fopen(file, "w")))
            return fail("can't write ", file);
        fprintf(f, "REM image %s\n", image);
        for (i = 0; i < n; i++)
            fprintf(f, "TRACK %02d AUDIO\n  TITLE \"%s\"\n", picked[i], a->titles[picked[i] - 1]);
        fclose(f);
    }
    return 0;
}

/* Stand-in for Windows' winmm.dll (not its code): the wave output devices are this machine's ALSA playback devices (/proc/asound/pcm). */
#include <stdio.h>
#include <string.h>

typedef struct
{
    unsigned short wMid, wPid;
    unsigned int vDriverVersion;
    char szPname[32];
    unsigned int dwFormats;
    unsigned short wChannels, wReserved1;
    unsigned int dwSupport;
} WAVEOUTCAPS;

/* Copies the name of the index-th playback device into name (empty when there is none); returns the number of playback devices. */
static unsigned int playback(unsigned int index, char *name, size_t size)
{
    char line[512];
    unsigned int count = 0;
    FILE *f = fopen("/proc/asound/pcm", "r");
    if (name) name[0] = 0;
    if (!f) return 0;
    /* "00-00: id : name : playback 1 : capture 1" */
    while (fgets(line, sizeof line, f))
    {
        char *first = strstr(line, " : "), *second;
        if (!strstr(line, "playback")) continue;
        if (count++ != index || !name || !first) continue;
        first += 3;
        second = strstr(first, " : ");
        snprintf(name, size, "%.*s", second ? (int)(second - first) : (int)strlen(first), first);
    }
    fclose(f);
    return count;
}

unsigned int waveOutGetNumDevs(void) { return playback((unsigned int)-1, NULL, 0); }

/* Fills caps for device id; 2 (MMSYSERR_BADDEVICEID) for an id past the last device. */
unsigned int waveOutGetDevCaps(unsigned int id, WAVEOUTCAPS *caps, unsigned int size)
{
    WAVEOUTCAPS c;
    memset(&c, 0, sizeof c);
    if (id >= playback(id, c.szPname, sizeof c.szPname)) return 2;
    c.wChannels = 2;
    memcpy(caps, &c, size < sizeof c ? size : sizeof c);
    return 0;
}

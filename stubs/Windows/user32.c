/* Stand-in for Windows' user32.dll (not its code): SystemParametersInfo(SPI_SETDESKWALLPAPER) records the wallpaper in the user's registry store ($HOME/.registry, the one the reg stand-in writes). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define SPI_SETDESKWALLPAPER 20
#define SPIF_UPDATEINIFILE 0x01

/* Sets the desktop wallpaper to the image file at path; with SPIF_UPDATEINIFILE the choice is kept in the user profile
   (HKEY_CURRENT_USER\Control Panel\Desktop, value Wallpaper). Returns 0 for an unknown action or a missing file. */
int SystemParametersInfo(unsigned int action, int param, const char *path, int winIni)
{
    struct stat st;
    char dir[4096], file[4200];
    const char *home = getenv("HOME");
    FILE *f;
    if (action != SPI_SETDESKWALLPAPER || path == NULL || stat(path, &st) != 0 || home == NULL) return 0;
    if (!(winIni & SPIF_UPDATEINIFILE)) return 1;
    snprintf(dir, sizeof dir, "%s/.registry", home); mkdir(dir, 0755);
    snprintf(dir, sizeof dir, "%s/.registry/HKEY_CURRENT_USER", home); mkdir(dir, 0755);
    snprintf(dir, sizeof dir, "%s/.registry/HKEY_CURRENT_USER/Control Panel", home); mkdir(dir, 0755);
    snprintf(dir, sizeof dir, "%s/.registry/HKEY_CURRENT_USER/Control Panel/Desktop", home); mkdir(dir, 0755);
    snprintf(file, sizeof file, "%s/Wallpaper", dir);
    if ((f = fopen(file, "w")) == NULL) return 0;
    fputs(path, f);
    fclose(f);
    return 1;
}

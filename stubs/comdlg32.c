/* Stand-in for Windows' comdlg32.dll, built with gcc into comdlg32.dll beside the example.
   GetOpenFileName lists the files of the initial directory that match the filter's first pattern,
   then reads the chosen name from standard input: an empty line or the end of input is Cancel. */
#define _GNU_SOURCE
#include <dirent.h>
#include <fnmatch.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

/* OPENFILENAME as .NET marshals the plugin's OpenFileName class: char* strings in UTF-8. */
typedef struct {
    int structSize; void *dialogOwner; void *instance;
    const char *filter; char *customFilter; int maxCustomFilter; int filterIndex;
    char *file; int maxFile; char *fileTitle; int maxFileTitle;
    const char *initialDirectory; const char *title; int flags; short fileOffset; short fileExtension;
    const char *defaultExtension; void *customData; void *hook; const char *templateName;
    void *reservedPointer; int reservedInteger; int flagsExtended;
} OpenFileName;

int GetOpenFileName(OpenFileName *dialog)
{
    const char *directory = dialog->initialDirectory ? dialog->initialDirectory : ".";
    /* The filter is "description\0pattern\0...": the first pattern follows the first NUL. */
    const char *pattern = dialog->filter ? dialog->filter + strlen(dialog->filter) + 1 : "*";
    char line[PATH_MAX], path[PATH_MAX * 2], full[PATH_MAX];
    struct dirent **items;
    struct stat info;
    int count = scandir(directory, &items, NULL, alphasort);
    for (int i = 0; i < count; i++) {
        if (fnmatch(pattern, items[i]->d_name, FNM_CASEFOLD) == 0) printf("%s\n", items[i]->d_name);
        free(items[i]);
    }
    if (count >= 0) free(items);
    printf("%s: ", dialog->title ? dialog->title : "Open");
    fflush(stdout);
    if (!fgets(line, sizeof line, stdin)) return 0;
    line[strcspn(line, "\r\n")] = '\0';
    if (line[0] == '\0') return 0;
    if (line[0] == '/') snprintf(path, sizeof path, "%s", line);
    else snprintf(path, sizeof path, "%s/%s", directory, line);
    /* OFN_FILEMUSTEXIST: a name of no file is refused. */
    if (stat(path, &info) != 0 || !S_ISREG(info.st_mode) || !realpath(path, full)) return 0;
    snprintf(dialog->file, dialog->maxFile, "%s", full);
    return 1;
}

/* Stand-in for shell32.dll, which this machine lacks: SHGetSpecialFolderPath answers a fixed
   folder under the home directory for the all-users Programs folder that HelperLogiciel asks for.
   Built into libshell32.so, where Mono looks for shell32.dll. */
#include <stdio.h>
#include <stdlib.h>

int SHGetSpecialFolderPath(void *hwndOwner, char *lpszPath, int nFolder, int fCreate)
{
    const char *home = getenv("HOME");
    snprintf(lpszPath, 260, "%s/Programs", home ? home : "");
    return 1;
}

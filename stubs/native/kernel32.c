/* Stand-in for Windows' kernel32.dll on Linux: LocalFree, for the blocks the other stand-ins return. */
#include <stdlib.h>

void *LocalFree(void *mem)
{
    free(mem);
    return NULL;
}

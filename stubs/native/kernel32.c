/* Stand-in for kernel32.dll's SetProcessWorkingSetSize, which Mono lacks. Trimming the working
   set is left to the system, so the call only succeeds. */
#include <stddef.h>

int SetProcessWorkingSetSize(void *process, size_t minimum, size_t maximum)
{
    return 1;
}

/* Stand-in for kernel32.dll's SetProcessWorkingSetSize, which Mono lacks. Trimming the working
   set is left to the system, so the call only succeeds. */
int SetProcessWorkingSetSize(void *process, int minimum, int maximum)
{
    return 1;
}

/* Stand-in for Windows CE's coredll.Dll: CreateProcess with the same ten parameters prints
   "<image> <command line>" on standard output, where a device would start its media player,
   and returns 1. */
#include <stdio.h>

int CreateProcess(const char *strImageName, const char *strCmdLine, void *pProcessAttributes,
	void *pThreadAttributes, int bInheritsHandle, int dwCreationFlags, void *pEnvironment,
	void *pCurrentDir, unsigned char *bArray, void *oProc)
{
	printf("%s %s\n", strImageName, strCmdLine);
	fflush(stdout);
	return 1;
}

/*
 * Stand-in for Windows' user32, which Mono on Linux does not have. It holds only the entry points
 * that CustomMenuItem reaches here when it hooks its form on the first paint of the menu bar.
 * Mono's windows are not Win32 windows, so the hook is never called and nothing else of user32
 * is used. The build compiles it with gcc next to the program and the tests.
 */
#include <stdlib.h>
#include <unistd.h>
#include <sys/syscall.h>

/* The thread that owns the window: the caller's, as the form is painted on its own thread; the
   process that owns it: this one */
int GetWindowThreadProcessId(void *hwnd, int *processId)
{
	if (processId)
		*processId = getpid();
	return (int)syscall(SYS_gettid);
}

/* A handle that UnhookWindowsHookEx releases */
void *SetWindowsHookEx(int type, void *hook, void *instance, int threadId)
{
	return malloc(1);
}

int UnhookWindowsHookEx(void *hook)
{
	free(hook);
	return 1;
}

/*
 * STAND-IN, not Windows: the two Kernel32 functions that StatusAPI imports
 * (WaitForSingleObject, GetLastError), built as libKernel32.so so that Mono
 * finds it for DllImport("Kernel32.dll"). Its events are the ones that the
 * printer stand-in (EpsStmApi.c, linked against this library) creates and sets,
 * so that WaitForSingleObject waits for real on the simulated printer.
 */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include "deadline.h"

#define MAX_EVENTS      64
#define INFINITE        0xFFFFFFFFu
#define WAIT_OBJECT_0   0x00000000u
#define WAIT_TIMEOUT    0x00000102u
#define WAIT_FAILED     0xFFFFFFFFu
#define ERROR_INVALID_HANDLE 6

static pthread_mutex_t mx = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t cv = PTHREAD_COND_INITIALIZER;
static int used[MAX_EVENTS];
static int signaled[MAX_EVENTS];
static __thread unsigned int last_error;

/* An auto-reset event, unsignaled; its handle is a small number (never 0). */
int kernel32_create_event(void)
{
	int i, h = 0;
	pthread_mutex_lock(&mx);
	for (i = 1; i < MAX_EVENTS && !h; i++)
		if (!used[i]) { used[i] = 1; signaled[i] = 0; h = i; }
	pthread_mutex_unlock(&mx);
	return h;
}

void kernel32_set_event(int h)
{
	pthread_mutex_lock(&mx);
	signaled[h] = 1;
	pthread_cond_broadcast(&cv);
	pthread_mutex_unlock(&mx);
}

unsigned int WaitForSingleObject(void *handle, unsigned int ms)
{
	intptr_t h = (intptr_t)handle;
	struct timespec t = deadline(ms);
	unsigned int rc;
	if (h <= 0 || h >= MAX_EVENTS || !used[h]) { last_error = ERROR_INVALID_HANDLE; return WAIT_FAILED; }
	pthread_mutex_lock(&mx);
	while (!signaled[h]) {
		if (ms == INFINITE) pthread_cond_wait(&cv, &mx);
		else if (pthread_cond_timedwait(&cv, &mx, &t) == ETIMEDOUT) break;
	}
	rc = signaled[h] ? WAIT_OBJECT_0 : WAIT_TIMEOUT;
	signaled[h] = 0;
	pthread_mutex_unlock(&mx);
	return rc;
}

unsigned int GetLastError(void)
{
	return last_error;
}

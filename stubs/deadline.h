/* Part of the stand-in (see kernel32.c and EpsStmApi.c): the time, ms milliseconds from now, for pthread_cond_timedwait. */
#include <time.h>

static struct timespec deadline(long ms)
{
	struct timespec t;
	clock_gettime(CLOCK_REALTIME, &t);
	t.tv_sec += ms / 1000;
	t.tv_nsec += ms % 1000 * 1000000L;
	if (t.tv_nsec >= 1000000000L) { t.tv_sec++; t.tv_nsec -= 1000000000L; }
	return t;
}

/* Stand-in for a serial adapter's modem lines: an LD_PRELOAD library for mono's SerialPort on a
 * pseudo-terminal. Mono sets DTR and RTS when it opens a port, and a pseudo-terminal refuses those
 * ioctl requests with ENOTTY; for them alone this answers 0 (no line set). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real)(int, unsigned long, void *);
	va_list args;
	void *arg;
	int rt;

	va_start(args, request);
	arg = va_arg(args, void *);
	va_end(args);
	if (!real)
		real = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	rt = real(fd, request, arg);
	if (rt == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET
			|| request == TIOCMBIS || request == TIOCMBIC)) {
		if (request == TIOCMGET)
			*(int *)arg = 0;
		rt = 0;
	}
	return rt;
}

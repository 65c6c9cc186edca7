/* Stand-in for the modem lines (DTR, RTS) of the module's CH340 USB-serial chip. A pseudo-terminal
 * has none and refuses their ioctls with ENOTTY; preloaded with LD_PRELOAD, this answers them from
 * one remembered set of lines and leaves every other call to the real ioctl. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int Lines;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

    int result = real(fd, request, arg);
    if (result != -1 || errno != ENOTTY)
        return result;
    switch (request)
    {
    case TIOCMGET: *(int *)arg = Lines; return 0;
    case TIOCMSET: Lines = *(int *)arg; return 0;
    case TIOCMBIS: Lines |= *(int *)arg; return 0;
    case TIOCMBIC: Lines &= ~*(int *)arg; return 0;
    }
    return result;
}

/* Stand-in for the modem-control lines (DTR, RTS, CTS, DSR, CD) of a serial adapter, for the
 * detector simulator's pseudo-terminal. Mono's SerialPort sets DTR and RTS when it opens a port,
 * and Linux pseudo-terminals have no such lines (ioctl fails with ENOTTY), so the open fails.
 * Preloaded into the program (LD_PRELOAD), this lets those ioctls succeed on terminals that lack
 * the lines: all lines read as set and setting them is accepted. Any other ioctl is untouched.
 *   gcc -shared -fPIC -o libptymodem.so ptymodem.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    void *arg;
    int r;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    r = real_ioctl(fd, request, arg);
    if (r == -1 && errno == ENOTTY && isatty(fd) &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
        errno = 0;
        return 0;
    }
    return r;
}

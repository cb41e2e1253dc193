/* Stand-in for the modem-control lines (DTR, RTS, CTS, DSR, CD) of a serial adapter, for the
 * detector simulator's pseudo-terminal. Mono's SerialPort sets DTR and RTS when it opens a port,
 * and Linux pseudo-terminals have no such lines (ioctl fails with ENOTTY), so the open fails.
 * Preloaded into the program (LD_PRELOAD), this lets those ioctls succeed on terminals that lack
 * the lines: all lines read as set and setting them is accepted. Any other ioctl is untouched.
 * Nor has a pseudo-terminal parity: Linux clears PARENB, and glibc then refuses the setting
 * (EINVAL) once the line had been set up before; the line is then set up without parity.
 *   gcc -shared -fPIC -o libptymodem.so ptymodem.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>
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

int tcsetattr(int fd, int when, const struct termios *t)
{
    static int (*real_tcsetattr)(int, int, const struct termios *);
    struct termios noparity;
    int r;

    if (!real_tcsetattr)
        real_tcsetattr = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");
    r = real_tcsetattr(fd, when, t);
    if (r == -1 && errno == EINVAL && (t->c_cflag & PARENB) && isatty(fd))
    {
        noparity = *t;
        noparity.c_cflag &= ~(PARENB | PARODD);
        r = real_tcsetattr(fd, when, &noparity);
    }
    return r;
}

/*
 * Stand-in: modem-line shim, loaded with LD_PRELOAD. Mono 6.8's SerialPort sets DTR when it opens
 * a port, and a pseudo-terminal answers TIOCMGET with ENOTTY, so Open throws "Inappropriate ioctl
 * for device". Wherever the real ioctl answers ENOTTY, this answers TIOCMGET, TIOCMSET, TIOCMBIS
 * and TIOCMBIC itself, keeping each descriptor's modem lines in memory, and TIOCGSERIAL and
 * TIOCSSERIAL, which Mono needs for a baud rate outside the standard ones (a blank serial_struct,
 * and accepted). A pseudo-terminal carries no parity either: the kernel drops PARENB and glibc's
 * tcsetattr then answers EINVAL, so a setting refused with parity is applied again without it.
 * All else passes through.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <string.h>
#include <linux/serial.h>

#define MAX_FDS 1024

static int modem_lines[MAX_FDS];

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    result = real_ioctl(fd, request, arg);
    if (result != -1 || errno != ENOTTY || fd < 0 || fd >= MAX_FDS || arg == NULL)
        return result;

    switch (request) {
    case TIOCMGET:
        *(int *)arg = modem_lines[fd];
        break;
    case TIOCMSET:
        modem_lines[fd] = *(int *)arg;
        break;
    case TIOCMBIS:
        modem_lines[fd] |= *(int *)arg;
        break;
    case TIOCMBIC:
        modem_lines[fd] &= ~*(int *)arg;
        break;
    case TIOCGSERIAL:
        memset(arg, 0, sizeof(struct serial_struct));
        break;
    case TIOCSSERIAL:
        break;
    default:
        return result;
    }
    errno = 0;
    return 0;
}

int tcsetattr(int fd, int actions, const struct termios *settings)
{
    static int (*real_tcsetattr)(int, int, const struct termios *);
    struct termios without_parity;
    int result;

    if (!real_tcsetattr)
        real_tcsetattr = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");

    result = real_tcsetattr(fd, actions, settings);
    if (result == -1 && errno == EINVAL && (settings->c_cflag & PARENB)) {
        without_parity = *settings;
        without_parity.c_cflag &= ~(PARENB | PARODD);
        result = real_tcsetattr(fd, actions, &without_parity);
    }
    return result;
}

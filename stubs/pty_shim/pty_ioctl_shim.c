/*
 * Stand-in for the modem-line ioctls of a real serial port, preloaded (LD_PRELOAD) into Mono so
 * that SerialPort can open the pseudo-terminals of the device stand-ins: TIOCMGET, TIOCMSET,
 * TIOCMBIS and TIOCMBIC answer 0 (no lines set); every other request goes to the real ioctl.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *argument;

    va_start(args, request);
    argument = va_arg(args, void *);
    va_end(args);
    if (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)
    {
        if (request == TIOCMGET && argument)
            *(int *)argument = 0;
        return 0;
    }
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    return real_ioctl(fd, request, argument);
}

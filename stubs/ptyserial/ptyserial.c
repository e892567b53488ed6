/*
 * Stand-in for the modem-control and custom-baud ioctls of a real serial port driver, on pseudo-terminals.
 * Mono's System.IO.Ports.SerialPort sets DTR/RTS (TIOCMGET/TIOCMSET) on every open and uses the custom
 * divisor (TIOCGSERIAL/TIOCSSERIAL) for rates such as 1500000; a pty refuses both with ENOTTY. Loaded with
 * LD_PRELOAD, this library lets those calls succeed on a pty slave and keeps each port's modem lines
 * (RTS, DTR as set; CTS, DSR, CD reported present). Every other ioctl and device goes to the C library.
 * Build: gcc -shared -fPIC -o libptyserial.so ptyserial.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#include <linux/serial.h>

#define MAXFD 4096

static int modem_lines[MAXFD];

static int is_pty_slave(int fd)
{
	struct stat st;
	if (fd < 0 || fd >= MAXFD || fstat(fd, &st) != 0 || !S_ISCHR(st.st_mode))
		return 0;
	return major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int r, err;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	r = real_ioctl(fd, request, arg);
	err = errno;
	if (r == 0 || (err != ENOTTY && err != EINVAL) || !is_pty_slave(fd))
		return r;
	switch (request) {
	case TIOCMGET:
		*(int *)arg = modem_lines[fd] | TIOCM_CTS | TIOCM_DSR | TIOCM_CAR;
		return 0;
	case TIOCMSET:
		modem_lines[fd] = *(int *)arg & (TIOCM_RTS | TIOCM_DTR);
		return 0;
	case TIOCMBIS:
		modem_lines[fd] |= *(int *)arg & (TIOCM_RTS | TIOCM_DTR);
		return 0;
	case TIOCMBIC:
		modem_lines[fd] &= ~*(int *)arg;
		return 0;
	case TIOCGSERIAL:
		memset(arg, 0, sizeof(struct serial_struct));
		((struct serial_struct *)arg)->baud_base = 24000000;
		return 0;
	case TIOCSSERIAL:
		return 0;
	}
	errno = err;
	return r;
}

/*
 * Stand-in for the Win32 comm API of kernel32.dll on Linux (used by Valmebex.SerialComms through the Mono dllmap
 * in Valmebex.SerialComms.dll.config). Only the functions that Win32API and SerialAPI declare are here.
 *
 * CreateFileA("\\.\COMn" or "COMn") opens the tty named by the environment variable DALLEREX_COMn
 * (e.g. DALLEREX_COM3=/tmp/pty/logger); without it, /dev/ttyS<n-1>. The DCB goes to termios, COMMTIMEOUTS are
 * kept per handle and applied with poll(). Errors are Win32 codes, read back with GetLastError.
 *
 * Also the profile (INI file) functions GetPrivateProfileString / WritePrivateProfileString, used by 015's
 * LibM5Display.Ini.IniFile through M5FlashLib.dll.config: one value by section and key (names without regard to
 * case), the file read and rewritten whole (CRLF lines).
 */
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/file.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

typedef uint32_t DWORD;
typedef int BOOL;
typedef void *HANDLE;

#define MAXDWORD 0xFFFFFFFFu
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_GEN_FAILURE 31
#define ERROR_INVALID_PARAMETER 87
#define ERROR_IO_DEVICE 1117

typedef struct { DWORD ReadIntervalTimeout, ReadTotalTimeoutMultiplier, ReadTotalTimeoutConstant,
	WriteTotalTimeoutMultiplier, WriteTotalTimeoutConstant; } COMMTIMEOUTS;
typedef struct { DWORD Flags, cbInQue, cbOutQue; } COMSTAT;
typedef struct { DWORD DCBlength, BaudRate, Flags; uint16_t wReserved, XonLim, XoffLim;
	uint8_t ByteSize, Parity, StopBits; char XonChar, XoffChar, ErrorChar, EofChar, EvtChar; uint16_t wReserved1; } DCB;
typedef struct { uintptr_t Internal, InternalHigh; DWORD Offset, OffsetHigh; HANDLE hEvent; } OVERLAPPED;

/* DCB.Flags bits */
#define F_PARITY (1u << 1)
#define F_OUTX_CTS (1u << 2)
#define F_OUTX (1u << 8)
#define F_INX (1u << 9)

#define MAX_PORTS 64
static struct { int fd; COMMTIMEOUTS to; DWORD mask; } g_ports[MAX_PORTS];
static __thread DWORD g_lastError;

static BOOL fail(DWORD err) { g_lastError = err; return 0; }
static BOOL ok(void) { g_lastError = 0; return 1; }
static DWORD errnoToWin32(int e) {
	switch (e) {
	case ENOENT: return ERROR_FILE_NOT_FOUND;
	case EACCES: case EBUSY: case EPERM: return ERROR_ACCESS_DENIED;
	case EBADF: return ERROR_INVALID_HANDLE;
	case EINVAL: case ENOTTY: return ERROR_INVALID_PARAMETER;
	default: return ERROR_GEN_FAILURE;
	}
}

/* The fd of a comm handle (handle = slot + 1), or -1 */
static int portFd(HANDLE h) {
	intptr_t i = (intptr_t)h - 1;
	if (i < 0 || i >= MAX_PORTS || g_ports[i].fd <= 0) { g_lastError = ERROR_INVALID_HANDLE; return -1; }
	return g_ports[i].fd;
}
static int portSlot(HANDLE h) { return (int)((intptr_t)h - 1); }

static long long nowMs(void) {
	struct timespec ts; clock_gettime(CLOCK_MONOTONIC, &ts);
	return (long long)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

/* Wait until fd is ready for events, at most ms (-1 = no limit). 1 ready, 0 timed out, -1 error */
static int waitFd(int fd, short events, long long ms) {
	struct pollfd p = { fd, events, 0 };
	int r;
	do { r = poll(&p, 1, ms < 0 ? -1 : (ms > 0x7fffffff ? 0x7fffffff : (int)ms)); } while (r < 0 && errno == EINTR);
	if (r > 0 && (p.revents & (POLLERR | POLLNVAL))) return -1;
	return r;
}

HANDLE CreateFileA(const char *name, DWORD access, DWORD share, void *security, DWORD disposition, DWORD flags, HANDLE tmpl) {
	const char *p = name;
	if (strncmp(p, "\\\\.\\", 4) == 0) p += 4;
	if (strncasecmp(p, "COM", 3) != 0 || atoi(p + 3) <= 0) { g_lastError = ERROR_FILE_NOT_FOUND; return (HANDLE)-1; }
	int n = atoi(p + 3);
	char var[32], dflt[32];
	snprintf(var, sizeof var, "DALLEREX_COM%d", n);
	snprintf(dflt, sizeof dflt, "/dev/ttyS%d", n - 1);
	const char *path = getenv(var);
	if (path == NULL || *path == 0) path = dflt;

	int slot;
	for (slot = 0; slot < MAX_PORTS && g_ports[slot].fd > 0; slot++) {}
	if (slot == MAX_PORTS) { g_lastError = ERROR_GEN_FAILURE; return (HANDLE)-1; }

	int fd = open(path, O_RDWR | O_NOCTTY | O_NONBLOCK);
	if (fd < 0) { g_lastError = errnoToWin32(errno); return (HANDLE)-1; }
	/* share mode 0 is exclusive: while the lock is held, another open of the same tty fails as on Windows */
	if (share == 0 && flock(fd, LOCK_EX | LOCK_NB) != 0) { g_lastError = ERROR_ACCESS_DENIED; close(fd); return (HANDLE)-1; }
	struct termios t;
	if (tcgetattr(fd, &t) == 0) {
		cfmakeraw(&t);
		t.c_cflag |= CLOCAL | CREAD;
		t.c_cc[VMIN] = 0; t.c_cc[VTIME] = 0;
		tcsetattr(fd, TCSANOW, &t);
	}
	g_ports[slot].fd = fd;
	memset(&g_ports[slot].to, 0, sizeof g_ports[slot].to);
	g_ports[slot].mask = 0;
	g_lastError = 0;
	return (HANDLE)(intptr_t)(slot + 1);
}

BOOL CloseHandle(HANDLE h) {
	int fd = portFd(h);
	if (fd < 0) return 0;
	close(fd);
	g_ports[portSlot(h)].fd = 0;
	return ok();
}

/* Win32 read time-outs: MAXDWORD/0/0 returns what is there at once; MAXDWORD/MAXDWORD/c waits up to c ms for the
 * first byte; otherwise the total time-out is multiplier * n + constant (0 = none) and the interval time-out
 * (0 = none) bounds the gap between bytes once the first one has come. */
static BOOL readPort(HANDLE h, unsigned char *buf, DWORD n, DWORD *got) {
	int fd = portFd(h);
	*got = 0;
	if (fd < 0) return 0;
	COMMTIMEOUTS *to = &g_ports[portSlot(h)].to;
	int returnAtOnce = to->ReadIntervalTimeout == MAXDWORD && to->ReadTotalTimeoutMultiplier == 0 && to->ReadTotalTimeoutConstant == 0;
	int returnOnAny = to->ReadIntervalTimeout == MAXDWORD && to->ReadTotalTimeoutMultiplier == MAXDWORD
		&& to->ReadTotalTimeoutConstant != 0 && to->ReadTotalTimeoutConstant != MAXDWORD;
	long long total = returnOnAny ? (long long)to->ReadTotalTimeoutConstant
		: (long long)to->ReadTotalTimeoutMultiplier * n + to->ReadTotalTimeoutConstant;
	long long deadline = (total > 0) ? nowMs() + total : -1;
	long long interval = (to->ReadIntervalTimeout == 0 || to->ReadIntervalTimeout == MAXDWORD) ? -1 : to->ReadIntervalTimeout;

	while (*got < n) {
		ssize_t r = read(fd, buf + *got, n - *got);
		if (r > 0) { *got += (DWORD)r; if (returnOnAny) break; continue; }
		if (r == 0 || errno == EAGAIN || errno == EINTR) {
			if (returnAtOnce || (returnOnAny && *got > 0)) break;
			long long wait = deadline < 0 ? -1 : deadline - nowMs();
			if (deadline >= 0 && wait <= 0) break;
			if (*got > 0 && interval >= 0 && (wait < 0 || interval < wait)) wait = interval;
			int w = waitFd(fd, POLLIN, wait);
			if (w < 0) return fail(ERROR_IO_DEVICE);
			if (w == 0 && (deadline < 0 || nowMs() >= deadline || *got > 0)) break;
			continue;
		}
		return fail(errnoToWin32(errno));
	}
	return ok();
}

BOOL ReadFile(HANDLE h, void *buf, DWORD n, DWORD *got, OVERLAPPED *ov) {
	DWORD count = 0;
	BOOL r = readPort(h, buf, n, &count);
	if (got) *got = count;
	/* the handle is not opened for overlapped I/O, so an overlapped read completes at once, as on Windows */
	if (ov) { ov->Internal = r ? 0 : g_lastError; ov->InternalHigh = count; }
	return r;
}

BOOL GetOverlappedResult(HANDLE h, OVERLAPPED *ov, DWORD *got, BOOL wait) {
	if (portFd(h) < 0) return 0;
	*got = (DWORD)ov->InternalHigh;
	return ov->Internal == 0 ? ok() : fail((DWORD)ov->Internal);
}

/* The write time-out is multiplier * n + constant (0 = none); fewer bytes written means it ran out. */
BOOL WriteFile(HANDLE h, const void *buf, DWORD n, DWORD *done, OVERLAPPED *ov) {
	int fd = portFd(h);
	DWORD sent = 0;
	if (done) *done = 0;
	if (fd < 0) return 0;
	COMMTIMEOUTS *to = &g_ports[portSlot(h)].to;
	long long total = (long long)to->WriteTotalTimeoutMultiplier * n + to->WriteTotalTimeoutConstant;
	long long deadline = total > 0 ? nowMs() + total : -1;
	while (sent < n) {
		ssize_t r = write(fd, (const char *)buf + sent, n - sent);
		if (r > 0) { sent += (DWORD)r; continue; }
		if (r < 0 && errno != EAGAIN && errno != EINTR) { if (done) *done = sent; return fail(errnoToWin32(errno)); }
		long long wait = deadline < 0 ? -1 : deadline - nowMs();
		if (deadline >= 0 && wait <= 0) break;
		if (waitFd(fd, POLLOUT, wait) < 0) { if (done) *done = sent; return fail(ERROR_IO_DEVICE); }
	}
	if (done) *done = sent;
	if (ov) { ov->Internal = 0; ov->InternalHigh = sent; }
	return ok();
}

DWORD GetLastError(void) { return g_lastError; }

BOOL SetCommMask(HANDLE h, DWORD mask) {
	if (portFd(h) < 0) return 0;
	g_ports[portSlot(h)].mask = mask;
	return ok();
}

/* the kernel owns the tty queues; only the sizes are checked */
BOOL SetupComm(HANDLE h, DWORD inQueue, DWORD outQueue) {
	if (portFd(h) < 0) return 0;
	return (inQueue == 0 || outQueue == 0) ? fail(ERROR_INVALID_PARAMETER) : ok();
}

BOOL PurgeComm(HANDLE h, DWORD flags) {
	int fd = portFd(h);
	if (fd < 0) return 0;
	/* PURGE_TXCLEAR 4, PURGE_RXCLEAR 8; reads and writes are synchronous, so there is nothing to abort */
	if ((flags & 0x4) && tcflush(fd, TCOFLUSH) != 0) return fail(errnoToWin32(errno));
	if ((flags & 0x8) && tcflush(fd, TCIFLUSH) != 0) return fail(errnoToWin32(errno));
	return ok();
}

BOOL SetCommTimeouts(HANDLE h, const COMMTIMEOUTS *to) {
	if (portFd(h) < 0) return 0;
	g_ports[portSlot(h)].to = *to;
	return ok();
}

/* SETDTR 5, CLRDTR 6 (a pty has no modem lines: the call fails there, as callers allow) */
BOOL EscapeCommFunction(HANDLE h, DWORD func) {
	int fd = portFd(h), bits = TIOCM_DTR;
	if (fd < 0) return 0;
	if (func != 5 && func != 6) return fail(ERROR_INVALID_PARAMETER);
	if (ioctl(fd, func == 5 ? TIOCMBIS : TIOCMBIC, &bits) != 0) return fail(errnoToWin32(errno));
	return ok();
}

/* No line errors are latched by termios here, so *errors is 0; the queues come from the driver. */
BOOL ClearCommError(HANDLE h, DWORD *errors, COMSTAT *stat) {
	int fd = portFd(h), in = 0, out = 0;
	if (fd < 0) return 0;
	if (errors) *errors = 0;
	if (stat) {
		if (ioctl(fd, FIONREAD, &in) != 0) return fail(errnoToWin32(errno));
		if (ioctl(fd, TIOCOUTQ, &out) != 0) out = 0;
		stat->Flags = 0; stat->cbInQue = (DWORD)in; stat->cbOutQue = (DWORD)out;
	}
	return ok();
}

BOOL GetCommModemStatus(HANDLE h, DWORD *status) {
	int fd = portFd(h), bits = 0;
	if (fd < 0) return 0;
	if (ioctl(fd, TIOCMGET, &bits) != 0) return fail(errnoToWin32(errno));
	*status = ((bits & TIOCM_CTS) ? 0x10 : 0) | ((bits & TIOCM_DSR) ? 0x20 : 0)
		| ((bits & TIOCM_RI) ? 0x40 : 0) | ((bits & TIOCM_CD) ? 0x80 : 0);
	return ok();
}

static const struct { DWORD baud; speed_t speed; } g_speeds[] = {
	{110, B110}, {300, B300}, {600, B600}, {1200, B1200}, {2400, B2400}, {4800, B4800}, {9600, B9600},
	{19200, B19200}, {38400, B38400}, {57600, B57600}, {115200, B115200}, {230400, B230400}
};
#define SPEED_COUNT (sizeof g_speeds / sizeof g_speeds[0])

BOOL GetCommState(HANDLE h, DCB *dcb) {
	int fd = portFd(h);
	struct termios t;
	if (fd < 0) return 0;
	if (tcgetattr(fd, &t) != 0) return fail(errnoToWin32(errno));
	DWORD len = dcb->DCBlength;
	memset(dcb, 0, sizeof *dcb);
	dcb->DCBlength = len;
	speed_t s = cfgetospeed(&t);
	for (size_t i = 0; i < SPEED_COUNT; i++) if (g_speeds[i].speed == s) dcb->BaudRate = g_speeds[i].baud;
	switch (t.c_cflag & CSIZE) { case CS5: dcb->ByteSize = 5; break; case CS6: dcb->ByteSize = 6; break;
		case CS7: dcb->ByteSize = 7; break; default: dcb->ByteSize = 8; }
	if (!(t.c_cflag & PARENB)) dcb->Parity = 0;
	else if (t.c_cflag & CMSPAR) dcb->Parity = (t.c_cflag & PARODD) ? 3 : 4;
	else dcb->Parity = (t.c_cflag & PARODD) ? 1 : 2;
	dcb->StopBits = (t.c_cflag & CSTOPB) ? 2 : 0;
	dcb->Flags = 1u /* fBinary */ | ((t.c_iflag & INPCK) ? F_PARITY : 0) | ((t.c_cflag & CRTSCTS) ? F_OUTX_CTS : 0)
		| ((t.c_iflag & IXON) ? F_OUTX : 0) | ((t.c_iflag & IXOFF) ? F_INX : 0);
	dcb->XonChar = (char)t.c_cc[VSTART];
	dcb->XoffChar = (char)t.c_cc[VSTOP];
	return ok();
}

BOOL SetCommState(HANDLE h, const DCB *dcb) {
	int fd = portFd(h);
	struct termios t;
	if (fd < 0) return 0;
	if (tcgetattr(fd, &t) != 0) return fail(errnoToWin32(errno));
	size_t i;
	for (i = 0; i < SPEED_COUNT && g_speeds[i].baud != dcb->BaudRate; i++) {}
	if (i == SPEED_COUNT || dcb->ByteSize < 5 || dcb->ByteSize > 8 || dcb->Parity > 4 || dcb->StopBits > 2)
		return fail(ERROR_INVALID_PARAMETER);
	cfsetispeed(&t, g_speeds[i].speed);
	cfsetospeed(&t, g_speeds[i].speed);
	static const tcflag_t sizes[] = { CS5, CS6, CS7, CS8 };
	t.c_cflag = (t.c_cflag & ~(CSIZE | PARENB | PARODD | CMSPAR | CSTOPB | CRTSCTS)) | sizes[dcb->ByteSize - 5];
	if (dcb->Parity != 0) t.c_cflag |= PARENB | ((dcb->Parity == 1 || dcb->Parity == 3) ? PARODD : 0) | (dcb->Parity >= 3 ? CMSPAR : 0);
	/* 1.5 stop bits (1) has no termios form: it is sent as 2 */
	if (dcb->StopBits != 0) t.c_cflag |= CSTOPB;
	if (dcb->Flags & F_OUTX_CTS) t.c_cflag |= CRTSCTS;
	t.c_iflag &= ~(INPCK | IXON | IXOFF);
	if ((dcb->Flags & F_PARITY) && dcb->Parity != 0) t.c_iflag |= INPCK;
	if (dcb->Flags & F_OUTX) t.c_iflag |= IXON;
	if (dcb->Flags & F_INX) t.c_iflag |= IXOFF;
	t.c_cc[VSTART] = (cc_t)dcb->XonChar;
	t.c_cc[VSTOP] = (cc_t)dcb->XoffChar;
	if (tcsetattr(fd, TCSANOW, &t) != 0) return fail(errnoToWin32(errno));
	return ok();
}

/* ---- profile (INI) files ---- */

/* Reads the whole file into a NUL-terminated buffer (NULL when it cannot be read). */
static char *readAll(const char *path) {
	FILE *f = fopen(path, "rb");
	if (!f) return NULL;
	fseek(f, 0, SEEK_END);
	long n = ftell(f);
	fseek(f, 0, SEEK_SET);
	char *buf = malloc((size_t)n + 1);
	if (buf && fread(buf, 1, (size_t)n, f) != (size_t)n) { free(buf); buf = NULL; }
	if (buf) buf[n] = 0;
	fclose(f);
	return buf;
}

/* Bounds of a line without its line end and surrounding blanks. */
static void trimSpan(const char **b, const char **e) {
	while (*b < *e && (**b == ' ' || **b == '\t')) (*b)++;
	while (*e > *b && ((*e)[-1] == ' ' || (*e)[-1] == '\t' || (*e)[-1] == '\r')) (*e)--;
}

static int spanIs(const char *b, const char *e, const char *name) {
	size_t n = strlen(name);
	return (size_t)(e - b) == n && strncasecmp(b, name, n) == 0;
}

/*
 * Finds key in section: *lineStart and *lineEnd bound the key's line (with its line end) when found; *insertAt is
 * where a new key of the section goes (after its last non-blank line), or NULL when the section is missing.
 * Returns the value's bounds through *vb and *ve.
 */
static int findKey(const char *text, const char *section, const char *key, const char **lineStart, const char **lineEnd,
	const char **insertAt, const char **vb, const char **ve) {
	int inSection = 0;
	*insertAt = NULL;
	for (const char *p = text; *p; ) {
		const char *nl = strchr(p, '\n');
		const char *next = nl ? nl + 1 : p + strlen(p);
		const char *b = p, *e = nl ? nl : next;
		trimSpan(&b, &e);
		if (b < e && *b == '[') {
			const char *sb = b + 1, *se = memchr(sb, ']', (size_t)(e - sb));
			if (se) {
				trimSpan(&sb, &se);
				inSection = spanIs(sb, se, section);
				if (inSection) *insertAt = next;
			}
		} else if (inSection && b < e) {
			*insertAt = next;
			const char *eq = memchr(b, '=', (size_t)(e - b));
			if (eq && *b != ';') {
				const char *kb = b, *ke = eq;
				trimSpan(&kb, &ke);
				if (spanIs(kb, ke, key)) {
					*vb = eq + 1; *ve = e;
					trimSpan(vb, ve);
					*lineStart = p; *lineEnd = next;
					return 1;
				}
			}
		}
		p = next;
	}
	return 0;
}

/* The value of key in section (quotes around it dropped), else def; at most size-1 characters. */
DWORD GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, DWORD size, const char *file) {
	if (!ret || size == 0) return 0;
	const char *vb = NULL, *ve = NULL, *ls, *le, *ins;
	char *text = (section && key && file) ? readAll(file) : NULL;
	if (!(text && findKey(text, section, key, &ls, &le, &ins, &vb, &ve))) {
		vb = def ? def : "";
		ve = vb + strlen(vb);
		while (ve > vb && ve[-1] == ' ') ve--;
	} else if (ve - vb >= 2 && (*vb == '"' || *vb == '\'') && ve[-1] == *vb) {
		vb++; ve--;
	}
	DWORD n = (DWORD)(ve - vb);
	if (n > size - 1) n = size - 1;
	memcpy(ret, vb, n);
	ret[n] = 0;
	free(text);
	return n;
}

/* Sets key=value in section (section and key added when missing); a NULL value deletes the key. */
long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file) {
	if (!section || !key || !file) return fail(ERROR_INVALID_PARAMETER);
	char *text = readAll(file);
	if (!text) text = calloc(1, 1);
	const char *vb, *ve, *ls = NULL, *le = NULL, *ins;
	int found = findKey(text, section, key, &ls, &le, &ins, &vb, &ve);
	FILE *f = fopen(file, "wb");
	if (!f) { free(text); return fail(errnoToWin32(errno)); }
	if (found) {
		fwrite(text, 1, (size_t)(ls - text), f);
		if (value) fprintf(f, "%s=%s\r\n", key, value);
		fputs(le, f);
	} else if (!value) {
		fputs(text, f);
	} else if (ins) {
		fwrite(text, 1, (size_t)(ins - text), f);
		if (ins > text && ins[-1] != '\n') fputs("\r\n", f);
		fprintf(f, "%s=%s\r\n", key, value);
		fputs(ins, f);
	} else {
		fputs(text, f);
		size_t n = strlen(text);
		if (n > 0 && text[n - 1] != '\n') fputs("\r\n", f);
		fprintf(f, "[%s]\r\n%s=%s\r\n", section, key, value);
	}
	fclose(f);
	free(text);
	return ok();
}

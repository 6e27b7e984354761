/*
 * STAND-IN, not the printer maker's code: a plain simulated printer behind the
 * functions of EpsStmApi.dll that ObdeMex's LibWrapper calls, built as
 * libEpsStmApi.so so that Mono finds it for DllImport("EpsStmApi.dll").
 *
 * Each printer is a settings file <name>.printer in the folder that the
 * environment variable OBDEMEX_PRINTERS names (else printers/ beside this
 * library): one "key=value" a line, '#' starts a comment; README.md lists the
 * keys. A printer's state is read from its file when its first handle opens,
 * then changed by the calls until its last handle closes.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "deadline.h"

/* ErrorCode of ObdeMex */
enum {
	SUCCESS = 0, ERR_TYPE = -10, ERR_NO_PRINTER = -30, ERR_HANDLE = -60, ERR_PARAM = -90,
	ERR_NOT_FOUND = -220, ERR_LOCKED = -1000
};

/* Bits of ObdeMex's ASB and InkASB */
#define ASB_DRAWER_KICK     0x00000004u
#define ASB_OFF_LINE        0x00000008u
#define ASB_ERRORS          0x00006C00u /* mechanical, autocutter, unrecoverable, autorecoverable */
#define INK_ASB_NEAR_END    0x0001
#define INK_ASB_END         0x0002

/* Counters of ObdeMex's CounterIndex that the simulated printer keeps */
#define ROLL_FEED_LINES     20
#define PAPER_CUT           50
#define PAPER_RELEASE       51
static const unsigned char counters[] = { 10, 11, 20, 21, 30, 31, 32, 33, 34, 35, 36, 37, 38, 39, 40, 41, 50, 51, 60, 61, 62, 70 };

/* Where the presenter holds the sheet, and the return codes of its notification */
enum { SHEET_NONE, SHEET_IN, SHEET_OUT };
enum { PRESENTER_NOTHING, PRESENTER_EJECTED, PRESENTER_RETRACTED };

typedef int (*status_cb)(int asb, const char *port);
typedef short (*ink_cb)(short ink, const char *port);
typedef int (*battery_cb)(unsigned char power, unsigned char battery, const char *port);
typedef int (*presenter_cb)(unsigned char returncode, const char *port);

#pragma pack(push, 1)
typedef struct ink_info {               /* InkInfo.STINKINFO */
	unsigned char level, type;
	char model[16], maker[16];
} ink_info;
#pragma pack(pop)

#define MAX_KEYS        128
#define MAX_PRINTERS    16
#define MAX_HANDLES     64

typedef struct printer {
	int refs;
	char name[128], dir[1024];
	char *key[MAX_KEYS], *val[MAX_KEYS];
	int keys;
	const char *port;
	unsigned int asb;
	short extasb;
	unsigned char offline[5], type[4];
	int lock;                           /* number of the handle that holds the lock, or 0 */
	int current[128], total[128];       /* counters: since the last reset, and for the printer's life */
	int ink, power, battery, autopoweroff, sheet;
	unsigned short interval[3], readwait;
	unsigned char echo_count;
	unsigned int echo_timeout;
} printer;

typedef struct handle {
	int used;
	printer *p;
	status_cb status;
	ink_cb ink;
	battery_cb battery;
	presenter_cb presenter;
	long long last_status, last_ink, last_battery;
} handle;

static pthread_mutex_t mx = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static printer printers[MAX_PRINTERS];
static handle handles[MAX_HANDLES];
static pthread_cond_t cv = PTHREAD_COND_INITIALIZER;
static unsigned char echo_count;
static unsigned short echo_timeout;

#define BEGIN(hh) handle *h; printer *p; int r = SUCCESS; \
	pthread_mutex_lock(&mx); \
	if ((hh) < 1 || (hh) > MAX_HANDLES || !handles[(hh) - 1].used) { pthread_mutex_unlock(&mx); return ERR_HANDLE; } \
	h = &handles[(hh) - 1]; p = h->p; (void)h; (void)p
#define END pthread_mutex_unlock(&mx); return r
#define EACH_HANDLE(p, o) for (o = handles; o < handles + MAX_HANDLES; o++) if (o->used && o->p == (p))

/* ---- settings ---- */

static char *trim(char *s)
{
	char *e;
	while (*s == ' ' || *s == '\t') s++;
	e = s + strlen(s);
	while (e > s && (e[-1] == ' ' || e[-1] == '\t' || e[-1] == '\r' || e[-1] == '\n')) *--e = 0;
	return s;
}

static const char *get(printer *p, const char *key)
{
	int i;
	for (i = 0; i < p->keys; i++)
		if (!strcasecmp(p->key[i], key)) return p->val[i];
	return NULL;
}

static long num(printer *p, const char *key, long def)
{
	const char *v = get(p, key);
	return v ? strtol(v, NULL, 0) : def;
}

/* Up to n numbers, apart by spaces or commas. */
static void nums(printer *p, const char *key, unsigned char *out, int n)
{
	const char *v = get(p, key);
	char *end;
	int i;
	for (i = 0; v && i < n; i++, v = end) {
		out[i] = (unsigned char)strtol(v, &end, 0);
		if (end == v) break;
		while (*end == ',') end++;
	}
}

static void printers_dir(char *dir, size_t n)
{
	const char *env = getenv("OBDEMEX_PRINTERS");
	Dl_info info;
	char *slash;
	if (env && *env) { snprintf(dir, n, "%s", env); return; }
	snprintf(dir, n, "%s", dladdr((void *)printers_dir, &info) && info.dli_fname ? info.dli_fname : "");
	slash = strrchr(dir, '/');
	snprintf(slash ? slash + 1 : dir, n - (slash ? (size_t)(slash + 1 - dir) : 0), "printers");
}

/* A file that the settings name, relative to the printers' folder. */
static const char *path_of(printer *p, const char *key, char *path, size_t n)
{
	const char *v = get(p, key);
	if (!v) return NULL;
	snprintf(path, n, *v == '/' ? "%s" : "%s/%s", *v == '/' ? v : p->dir, v);
	return path;
}

static unsigned char *read_file(const char *path, long *len)
{
	FILE *f = path ? fopen(path, "rb") : NULL;
	unsigned char *d;
	if (!f) return NULL;
	fseek(f, 0, SEEK_END);
	*len = ftell(f);
	rewind(f);
	d = malloc(*len + 1);
	*len = (long)fread(d, 1, *len, f);
	fclose(f);
	return d;
}

static int load(printer *p, const char *name)
{
	char path[1400], line[1024], *k, *eq;
	FILE *f;
	printers_dir(p->dir, sizeof p->dir);
	snprintf(path, sizeof path, "%s/%s.printer", p->dir, name);
	if (!(f = fopen(path, "r"))) return ERR_NO_PRINTER;
	snprintf(p->name, sizeof p->name, "%s", name);
	while (fgets(line, sizeof line, f) && p->keys < MAX_KEYS) {
		k = trim(line);
		if (*k == '#' || !(eq = strchr(k, '='))) continue;
		*eq = 0;
		p->key[p->keys] = strdup(trim(k));
		p->val[p->keys++] = strdup(trim(eq + 1));
	}
	fclose(f);
	p->port = get(p, "port") ? get(p, "port") : p->name;
	p->asb = (unsigned int)strtoul(get(p, "status") ? get(p, "status") : "0", NULL, 0);
	p->extasb = (short)num(p, "extstatus", 0);
	nums(p, "offline", p->offline, 5);
	nums(p, "type", p->type, 4);
	p->ink = (int)num(p, "ink.level", 100);
	p->power = get(p, "power") ? *get(p, "power") : '0';
	p->battery = get(p, "battery") ? *get(p, "battery") : '4';
	p->autopoweroff = (int)num(p, "autopoweroff", 0);
	p->sheet = (int)num(p, "presenter", SHEET_NONE);
	return SUCCESS;
}

/* ---- the simulated printer ---- */

static short ink_status(printer *p)
{
	short ink = (short)num(p, "ink", 0);
	if (p->ink == 0) ink |= INK_ASB_END;
	else if (p->ink <= num(p, "ink.near", 10)) ink |= INK_ASB_NEAR_END;
	return ink;
}

/* Calls back each handle of the printer whose status, ink or battery has changed since it was last told. */
static void notify(printer *p)
{
	handle *o;
	long long ink = ink_status(p), battery = p->power << 8 | p->battery;
	EACH_HANDLE(p, o) {
		if (o->status && o->last_status != p->asb) { o->last_status = p->asb; o->status((int)p->asb, p->port); }
		if (o->ink && o->last_ink != ink) { o->last_ink = ink; o->ink((short)ink, p->port); }
		if (o->battery && o->last_battery != battery) { o->last_battery = battery; o->battery(p->power, p->battery, p->port); }
	}
}

static void count(printer *p, int counter)
{
	p->current[counter]++;
	p->total[counter]++;
}

/* Bytes that reach the paper: added to the output file, counted, and paid for in ink and battery. */
static void print(printer *p, const unsigned char *d, int len)
{
	char path[1400];
	FILE *f;
	int i;
	if (path_of(p, "output", path, sizeof path) && (f = fopen(path, "ab"))) { fwrite(d, 1, len, f); fclose(f); }
	for (i = 0; i < len; i++) {
		if (d[i] == '\n') count(p, ROLL_FEED_LINES);
		if (d[i] == 0x1D && i + 1 < len && d[i + 1] == 'V') {
			count(p, PAPER_CUT);
			if (get(p, "presenter")) p->sheet = SHEET_IN;
		}
	}
	if (p->ink > 0) p->ink--;
	if (p->power == '1' && p->battery < '3') p->battery++;
	notify(p);
}

/* A request that the settings answer ("answer.<hex of its bytes>=text") is answered, all else printed. */
static int transmit(printer *p, const unsigned char *d, int len, unsigned char *buf, int *readLen, int nullTerminate, const char *readName)
{
	char key[7 + 2 * 64 + 1] = "answer.";
	const char *a = NULL;
	FILE *f;
	int i, n = 0;
	for (i = 0; i < len && i < 64; i++) sprintf(key + 7 + 2 * i, "%02X", d[i]);
	if (len <= 64) a = get(p, key);
	if (!a) print(p, d, len);
	else {
		n = (int)strlen(a);
		if (readName && *readName && (f = fopen(readName, "wb"))) { fwrite(a, 1, n, f); fclose(f); }
		if (n > *readLen) n = *readLen;
		memcpy(buf, a, n);
		if (nullTerminate && n < *readLen) buf[n] = 0;
	}
	*readLen = n;
	return SUCCESS;
}

static void unload(printer *p)
{
	int i;
	for (i = 0; i < p->keys; i++) { free(p->key[i]); free(p->val[i]); }
	memset(p, 0, sizeof *p);
}

/* ---- Monitor ---- */

int BiOpenMonPrinter(int type, const char *name)
{
	printer *p = NULL;
	int i, r = SUCCESS;
	if (type != 1 && type != 2) return ERR_TYPE;
	pthread_mutex_lock(&mx);
	for (i = 0; i < MAX_PRINTERS && !p; i++)
		if (printers[i].refs && !strcmp(printers[i].name, name)) p = &printers[i];
	for (i = 0; i < MAX_PRINTERS && !p; i++)
		if (!printers[i].refs) { p = &printers[i]; r = load(p, name); }
	for (i = 0; r == SUCCESS && i < MAX_HANDLES; i++)
		if (!handles[i].used) break;
	if (!p || r != SUCCESS || i == MAX_HANDLES) {
		if (p && !p->refs) unload(p);
		pthread_mutex_unlock(&mx);
		return r != SUCCESS ? r : ERR_NO_PRINTER;
	}
	memset(&handles[i], 0, sizeof handles[i]);
	handles[i].used = 1;
	handles[i].p = p;
	p->refs++;
	pthread_mutex_unlock(&mx);
	return i + 1;
}

int BiCloseMonPrinter(int hh)
{
	BEGIN(hh);
	if (p->lock == hh) { p->lock = 0; pthread_cond_broadcast(&cv); }
	h->used = 0;
	if (--p->refs == 0) unload(p);
	END;
}

/* ---- Information ---- */

int BiGetStatus(int hh, int *asb)
{
	BEGIN(hh);
	*asb = (int)p->asb;
	END;
}

int BiGetRealStatus(int hh, int *asb)
{
	return BiGetStatus(hh, asb);
}

int BiGetExtendStatus(int hh, short *extasb)
{
	BEGIN(hh);
	*extasb = p->extasb;
	END;
}

int BiGetOfflineCode(int hh, unsigned char *code)
{
	BEGIN(hh);
	memcpy(code, p->offline, sizeof p->offline);
	END;
}

int BiGetType(int hh, unsigned char *typeid, unsigned char *font, unsigned char *exrom, unsigned char *euspecial)
{
	BEGIN(hh);
	*typeid = p->type[0];
	*font = p->type[1];
	*exrom = p->type[2];
	*euspecial = p->type[3];
	END;
}

/* ---- Exclusive control ---- */

int BiLockPrinter(int hh, int timeout)
{
	struct timespec t = deadline(timeout);
	BEGIN(hh);
	while (p->lock && p->lock != hh && r == SUCCESS)
		if (pthread_cond_timedwait(&cv, &mx, &t) == ETIMEDOUT) r = ERR_LOCKED;
	if (r == SUCCESS) p->lock = hh;
	END;
}

int BiUnlockPrinter(int hh)
{
	BEGIN(hh);
	if (p->lock == hh) { p->lock = 0; pthread_cond_broadcast(&cv); }
	END;
}

/* ---- Notifications ---- */

int BiSetStatusBackFunctionEx(int hh, status_cb cb)
{
	BEGIN(hh);
	h->status = cb;
	h->last_status = -1;
	notify(p);
	END;
}

int BiCancelStatusBack(int hh)
{
	BEGIN(hh);
	h->status = NULL;
	END;
}

int BiSetInkStatusBackFunctionEx(int hh, ink_cb cb)
{
	BEGIN(hh);
	h->ink = cb;
	h->last_ink = -1;
	notify(p);
	END;
}

int BiCancelInkStatusBack(int hh)
{
	BEGIN(hh);
	h->ink = NULL;
	END;
}

int BiSetBatteryStatusBackFunctionEx(int hh, battery_cb cb)
{
	BEGIN(hh);
	h->battery = cb;
	h->last_battery = -1;
	notify(p);
	END;
}

int BiCancelBatteryStatusBack(int hh)
{
	BEGIN(hh);
	h->battery = NULL;
	END;
}

int BiSetPresenterEventBackFunctionEx(int hh, presenter_cb cb)
{
	BEGIN(hh);
	h->presenter = cb;
	END;
}

int BiCancelPresenterEventBack(int hh)
{
	BEGIN(hh);
	h->presenter = NULL;
	END;
}

/* ---- Raw commands and files ---- */

int BiDirectIOEx(int hh, int writeLen, const unsigned char *cmd, int *readLen, unsigned char *buf, int timeout, int nullTerminate, unsigned char option)
{
	BEGIN(hh);
	r = transmit(p, cmd, writeLen, buf, readLen, nullTerminate, NULL);
	END;
}

int BiSendDataFile(int hh, const char *file)
{
	unsigned char none;
	int zero = 0;
	long len;
	unsigned char *d;
	BEGIN(hh);
	if (!(d = read_file(file, &len))) r = ERR_NOT_FOUND;
	else { r = transmit(p, d, (int)len, &none, &zero, 0, NULL); free(d); }
	END;
}

int BiDirectSendRead(int hh, const char *cmdName, const char *readName, int *readLen, unsigned char *buf, int timeout, int nullTerminate)
{
	long len;
	unsigned char *d;
	BEGIN(hh);
	if (!(d = read_file(cmdName, &len))) r = ERR_NOT_FOUND;
	else { r = transmit(p, d, (int)len, buf, readLen, nullTerminate, readName); free(d); }
	END;
}

/* ---- Printer control ---- */

static int clear_errors(int hh)
{
	BEGIN(hh);
	p->asb &= ~ASB_ERRORS;
	notify(p);
	END;
}

int BiResetPrinter(int hh) { return clear_errors(hh); }
int BiForceResetPrinter(int hh) { return clear_errors(hh); }
int BiCancelError(int hh) { return clear_errors(hh); }

int BiStampImprint(int hh)
{
	BEGIN(hh);
	END;
}

int BiPreparePaperChange(int hh)
{
	BEGIN(hh);
	count(p, PAPER_RELEASE);
	END;
}

int BiOpenDrawer(int hh, unsigned char drawer, unsigned char pulse)
{
	BEGIN(hh);
	if ((drawer != 1 && drawer != 2) || pulse < 1 || pulse > 8) r = ERR_PARAM;
	else { p->asb |= ASB_DRAWER_KICK; notify(p); }
	END;
}

/* ---- Counters and capability ---- */

static int counter_known(int counter)
{
	return memchr(counters, counter, sizeof counters) != NULL;
}

/* readno: the counter, plus 128 for its lifetime total */
int BiGetCounter(int hh, unsigned char readno, int *value)
{
	BEGIN(hh);
	if (!counter_known(readno & 0x7F)) r = ERR_PARAM;
	else *value = readno & 0x80 ? p->total[readno & 0x7F] : p->current[readno];
	END;
}

int BiResetCounter(int hh, unsigned char writeno)
{
	BEGIN(hh);
	if (!counter_known(writeno)) r = ERR_PARAM;
	else p->current[writeno] = 0;
	END;
}

int BiGetPrnCapability(int hh, unsigned char prnID, unsigned char *size, unsigned char *buf)
{
	char key[32];
	const char *v;
	BEGIN(hh);
	snprintf(key, sizeof key, "capability.%d", prnID);
	if (!(v = get(p, key))) r = ERR_PARAM;
	else {
		if (strlen(v) < *size) *size = (unsigned char)strlen(v);
		memcpy(buf, v, *size);
	}
	END;
}

/* ---- Monitoring and communication settings ---- */

int BiSetMonInterval(int hh, unsigned short noPrnInterval, unsigned short prnInterval)
{
	BEGIN(hh);
	p->interval[0] = noPrnInterval;
	p->interval[1] = prnInterval;
	END;
}

int BiSetMonEtherInterval(int hh, unsigned short etherInterval)
{
	BEGIN(hh);
	p->interval[2] = etherInterval;
	END;
}

int BiSetDefaultEchoTime(unsigned char count, unsigned short timeout)
{
	pthread_mutex_lock(&mx);
	echo_count = count;
	echo_timeout = timeout;
	pthread_mutex_unlock(&mx);
	return SUCCESS;
}

int BiSetEtherEchoTime(int hh, unsigned char count, unsigned int timeout)
{
	BEGIN(hh);
	p->echo_count = count;
	p->echo_timeout = timeout;
	END;
}

int BiSetReadWaitTimeOut(int hh, unsigned short timeout)
{
	BEGIN(hh);
	p->readwait = timeout;
	END;
}

/* ---- Ink ---- */

int BiGetInkStatus(int hh, short *status)
{
	BEGIN(hh);
	*status = ink_status(p);
	END;
}

int BiGetInkInformation(int hh, ink_info *info)
{
	BEGIN(hh);
	memset(info, 0, sizeof *info);
	info->level = (unsigned char)p->ink;
	info->type = (unsigned char)num(p, "ink.type", 1);
	snprintf(info->model, sizeof info->model, "%s", get(p, "ink.model") ? get(p, "ink.model") : "");
	snprintf(info->maker, sizeof info->maker, "%s", get(p, "ink.maker") ? get(p, "ink.maker") : "");
	END;
}

/* ---- Battery and power ---- */

int BiGetBatteryStatus(int hh, unsigned char *power, unsigned char *battery)
{
	BEGIN(hh);
	*power = (unsigned char)p->power;
	*battery = (unsigned char)p->battery;
	END;
}

/* mode 0 reads the time, 1 sets it */
int BiAutoPowerOffTime(int hh, unsigned char mode, unsigned char *time)
{
	BEGIN(hh);
	if (mode == 0) *time = (unsigned char)p->autopoweroff;
	else if (mode == 1) p->autopoweroff = *time;
	else r = ERR_PARAM;
	END;
}

int BiPowerOff(int hh)
{
	BEGIN(hh);
	p->asb |= ASB_OFF_LINE;
	notify(p);
	END;
}

/* ---- Sheets and presenter ---- */

static int move_sheet(int hh, int from, int to, unsigned char done)
{
	handle *o;
	unsigned char rc = PRESENTER_NOTHING;
	BEGIN(hh);
	if (p->sheet == from) { p->sheet = to; rc = done; }
	EACH_HANDLE(p, o) if (o->presenter) o->presenter(rc, p->port);
	END;
}

int BiEjectSheet(int hh) { return move_sheet(hh, SHEET_IN, SHEET_OUT, PRESENTER_EJECTED); }
int BiRetractSheet(int hh) { return move_sheet(hh, SHEET_OUT, SHEET_NONE, PRESENTER_RETRACTED); }

/* result: where the sheet is (SHEET_NONE, SHEET_IN the presenter, SHEET_OUT ejected) */
int BiCheckPrint(int hh, unsigned char *result)
{
	BEGIN(hh);
	*result = (unsigned char)p->sheet;
	END;
}

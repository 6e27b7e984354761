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
	SUCCESS = 0, ERR_TYPE = -10, ERR_NO_PRINTER = -30, ERR_HANDLE = -60, ERR_ACCESS = -80, ERR_PARAM = -90,
	ERR_ENABLE = -160, ERR_DISK_FULL = -170, ERR_NO_IMAGE = -180, ERR_ENTRY_OVER = -190, ERR_CROPAREAID = -200,
	ERR_EXIST = -210, ERR_NOT_FOUND = -220, ERR_PAPERINSERT_TIMEOUT = -300, ERR_ABORT = -430, ERR_MICR = -440,
	ERR_SCAN = -450, ERR_NOT_EXEC = -470, ERR_LOCKED = -1000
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
#define CHECK_READ          60
#define CHECK_SCAN          61
static const unsigned char counters[] = { 10, 11, 20, 21, 30, 31, 32, 33, 34, 35, 36, 37, 38, 39, 40, 41, 50, 51, 60, 61, 62, 70 };

/* Where the presenter holds the sheet, and the return codes of its notification */
enum { SHEET_NONE, SHEET_IN, SHEET_OUT };
enum { PRESENTER_NOTHING, PRESENTER_EJECTED, PRESENTER_RETRACTED };

typedef int (*status_cb)(int asb, const char *port);
typedef short (*ink_cb)(short ink, const char *port);
typedef int (*battery_cb)(unsigned char power, unsigned char battery, const char *port);
typedef int (*presenter_cb)(unsigned char returncode, const char *port);
typedef int (*read_cb)(const char *port);

/* MICRStatus, MICRDetail, SCNStatus and SCNDetail values; what MICRGetStatus gives */
#define MICR_FONT_CMC7          0x01
#define MICR_DETAIL_AVAILIBLE   0x08
#define MICR_ABNORMAL           0x20
#define MICR_COMPLETE           0x40
#define MICR_NO_RESULTS         0x41
#define MICR_INSERT_CANCEL      0x42
#define MICR_INSERT_TIMEOUT     0x43
#define SCN_ABNORMAL            0x20
#define SCN_COMPLETE            0x40
#define SCN_INTERUPTED          0x45
#define SCN_FEED_ERROR          0x48
#define CHECK_INSERTED          0x01
#define CHECK_LOADED            0x02

/* SCNMICRFunction's function types and MfEjectType */
enum {
	MF_START = 0x00, MF_SET_BASE = 0x10, MF_SET_MICR, MF_SET_FRONT, MF_SET_BACK, MF_SET_PRINT,
	MF_CLEAR_BASE = 0x20, MF_CLEAR_MICR, MF_CLEAR_FRONT, MF_CLEAR_BACK, MF_CLEAR_PRINT,
	MF_GET_BASE = 0x30, MF_GET_MICR, MF_GET_FRONT, MF_GET_BACK, MF_GET_PRINT,
	MF_DATA_RETRANS = 0x40, MF_HEAD_CLEANING
};
#define MF_EJECT_DISCHARGE 0

int kernel32_create_event(void);
void kernel32_set_event(int h);

#pragma pack(push, 1)
typedef struct ink_info {               /* InkInfo.STINKINFO */
	unsigned char level, type;
	char model[16], maker[16];
} ink_info;

typedef struct mf_head {                /* the head of each MF block; MFMicr and MFPrint are no more */
	int size, version, ret;
} mf_head;

typedef struct mf_base {                /* MFBase.MF_Base */
	int size, version, ret;
	unsigned int notifyType;
	int timeout;
	int *notifyEvent;
	void *progressWnd;
	unsigned short errorEject;
	unsigned char buzzerHz[3], buzzerCount[3], useNVMemory;
	char portName[256];
	unsigned short successEject;
} mf_base;

typedef struct mf_scan {                /* MFScan.MF_Scan */
	int size, version, ret;
	unsigned short imageID;
	short resolution;
	unsigned char addInfoSize;
	unsigned char *addInfo;
	unsigned char status, detail;
	unsigned int xSize, ySize, scanSize;
	unsigned char *scanData;
} mf_scan;
#pragma pack(pop)

#define MAX_KEYS        128
#define MAX_PRINTERS    16
#define MAX_HANDLES     64
#define MAX_IMAGES      64
#define MAX_CROPS       254
#define MAX_ESCN        32

typedef struct image {
	int id, index, area;                /* scanner memory: id; E-SCN: file index, crop area */
	char fileID[64], tag[64];
	unsigned char *data, *add;
	long len, addlen;
} image;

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
	/* the check and its MICR reader */
	int check, cancel;                  /* CHECK_INSERTED, CHECK_LOADED; a wait for insertion is cancelled */
	int clamped, micr_read;
	char micr[256];
	unsigned char micr_status, micr_detail, char_sel, detail_sel, error_sel;
	/* the scanner */
	unsigned char format, depth, color, exoption, face, unit, area[4];
	signed char threshold;
	unsigned char crop[MAX_CROPS][5];   /* area number, start x, start y, end x, end y */
	int crops, images;
	image image[MAX_IMAGES], last;
	/* E-SCN */
	unsigned char autosize, rotate;
	unsigned short cutsize, width, height, escn_crop[MAX_ESCN + 1][5]; /* defined, start x, start y, end x, end y */
	int stored;
	image escn[MAX_ESCN];
} printer;

typedef struct handle {
	int used;
	printer *p;
	status_cb status;
	ink_cb ink;
	battery_cb battery;
	presenter_cb presenter;
	long long last_status, last_ink, last_battery;
	read_cb micr;
	unsigned char *micr_size, *micr_buf, *micr_status, *micr_detail;
	read_cb scan;
	int *scan_size;
	unsigned char *scan_buf, *scan_x, *scan_status, *scan_detail;
	mf_base *base;                      /* the MF blocks that were set, written when a run ends */
	mf_head *mf_micr, *mf_print;
	mf_scan *mf_scan[2];                /* front, back */
	int event, event_handle, running;
} handle;

static pthread_mutex_t mx = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static printer printers[MAX_PRINTERS];
static handle handles[MAX_HANDLES];
static pthread_cond_t cv = PTHREAD_COND_INITIALIZER;
static unsigned char echo_count;
static unsigned short echo_timeout;
static int escn_storage = -1;           /* the Storage of ESCNEnable; -1 before it */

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
	p->check = get(p, "check.micr") || get(p, "check.image") ? CHECK_INSERTED : 0;
	p->format = 3;
	p->depth = 8;
	p->color = p->exoption = '0';
	p->area[2] = p->area[3] = 255;
	p->unit = 0x30;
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

static void free_image(image *m)
{
	free(m->data);
	free(m->add);
	memset(m, 0, sizeof *m);
}

static unsigned char *copy_of(const unsigned char *d, long len)
{
	unsigned char *c = malloc(len + 1);
	if (len) memcpy(c, d, len);
	return c;
}

/* Waits up to ms (below 0: for ever) for a check. Nothing inserts one meanwhile, so the wait ends by its time or a cancel. */
static int wait_check(printer *p, long ms)
{
	struct timespec t = deadline(ms);
	p->cancel = 0;
	while (!p->check && !p->cancel)
		if (ms >= 0 ? pthread_cond_timedwait(&cv, &mx, &t) == ETIMEDOUT : pthread_cond_wait(&cv, &mx) != 0) break;
	return p->check ? SUCCESS : p->cancel ? ERR_ABORT : ERR_PAPERINSERT_TIMEOUT;
}

static long wait_seconds(unsigned char wait)
{
	return wait == 0xFF ? -1 : wait * 1000L;
}

static void eject(printer *p)
{
	p->check = p->clamped = 0;
}

/* Reads the MICR line of the inserted check, after a wait that ended with r. */
static int read_micr(printer *p, int font, int r)
{
	const char *line = get(p, "check.micr");
	if (r == SUCCESS && !line) r = ERR_MICR;
	snprintf(p->micr, sizeof p->micr, "%s", r == SUCCESS ? line : "");
	p->micr_status = (font ? MICR_FONT_CMC7 : 0) | (p->detail_sel ? MICR_DETAIL_AVAILIBLE : 0) | (r ? MICR_ABNORMAL : 0);
	p->micr_detail = r == SUCCESS ? MICR_COMPLETE : r == ERR_MICR ? MICR_NO_RESULTS : r == ERR_ABORT ? MICR_INSERT_CANCEL : MICR_INSERT_TIMEOUT;
	p->micr_read = 1;
	if (r == SUCCESS) { p->check |= CHECK_LOADED; count(p, CHECK_READ); }
	return r;
}

static unsigned int le32(const unsigned char *d) { return d[0] | d[1] << 8 | d[2] << 16 | (unsigned int)d[3] << 24; }
static unsigned int be32(const unsigned char *d) { return (unsigned int)d[0] << 24 | d[1] << 16 | d[2] << 8 | d[3]; }

/* The width and height of a BMP or PNG image; 0 for anything else. */
static void image_size(const image *m, unsigned int *w, unsigned int *h)
{
	*w = *h = 0;
	if (m->len >= 26 && !memcmp(m->data, "BM", 2)) { *w = le32(m->data + 18); *h = (unsigned int)abs((int)le32(m->data + 22)); }
	else if (m->len >= 24 && !memcmp(m->data, "\x89PNG", 4)) { *w = be32(m->data + 16); *h = be32(m->data + 20); }
}

/* The image width as the scanner tells it: below 0x80 itself, else 0x80 plus the width in bytes. */
static unsigned char x_code(const image *m)
{
	unsigned int w, h;
	image_size(m, &w, &h);
	return (unsigned char)(w < 0x80 ? w : w / 8 + 0x80 > 0xFF ? 0xFF : w / 8 + 0x80);
}

static image *find_image(printer *p, int id)
{
	int i;
	for (i = 0; i < p->images; i++)
		if (p->image[i].id == id) return &p->image[i];
	return NULL;
}

static void remove_image(image *list, int *n, image *m)
{
	free_image(m);
	*m = list[--*n];
	memset(&list[*n], 0, sizeof list[*n]);
}

static long remaining(printer *p)
{
	long left = num(p, "scanner.memory", 4194304);
	int i;
	for (i = 0; i < p->images; i++) left -= p->image[i].len + p->image[i].addlen;
	return left;
}

/* Scans a face of the inserted check into the scanner's memory under id, with its additional data; the last scan is kept for E-SCN too. */
static int scan(printer *p, int face, int id, const unsigned char *add, int addlen)
{
	char path[1400];
	image *m;
	long len;
	unsigned char *d = read_file(path_of(p, face ? "check.back" : "check.image", path, sizeof path), &len);
	if (!d) return ERR_SCAN;
	if ((m = find_image(p, id))) remove_image(p->image, &p->images, m);
	if (len + addlen > remaining(p) || p->images == MAX_IMAGES) { free(d); return ERR_DISK_FULL; }
	m = &p->image[p->images++];
	m->id = id;
	m->data = d;
	m->len = len;
	m->add = copy_of(add, addlen);
	m->addlen = addlen;
	free_image(&p->last);
	p->last.data = copy_of(d, len);
	p->last.len = len;
	count(p, CHECK_SCAN);
	return SUCCESS;
}

static int head_cleaning(printer *p)
{
	return p->check ? ERR_ACCESS : SUCCESS;
}

static void unload(printer *p)
{
	int i;
	for (i = 0; i < p->keys; i++) { free(p->key[i]); free(p->val[i]); }
	for (i = 0; i < p->images; i++) free_image(&p->image[i]);
	for (i = 0; i < p->stored; i++) free_image(&p->escn[i]);
	free_image(&p->last);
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
	if (h->running) { p->cancel = 1; pthread_cond_broadcast(&cv); }   /* only this handle's own run */
	while (h->running) pthread_cond_wait(&cv, &mx);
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

/* ---- MICR ---- */

/* The last MICR result into a caller's buffers; size is the line buffer's, then the line's length. */
static void give_micr(printer *p, unsigned char *size, unsigned char *buf, unsigned char *status, unsigned char *detail)
{
	int n = (int)strlen(p->micr);
	if (n >= *size) n = *size ? *size - 1 : 0;
	memcpy(buf, p->micr, n);
	buf[n] = 0;
	*size = (unsigned char)n;
	*status = p->micr_status;
	*detail = p->micr_detail;
}

static void micr_back(printer *p)
{
	handle *o;
	EACH_HANDLE(p, o) if (o->micr) {
		give_micr(p, o->micr_size, o->micr_buf, o->micr_status, o->micr_detail);
		o->micr(p->port);
	}
}

int BiMICRReadCheck(int hh, unsigned char readFont, unsigned char waitInsertionTime)
{
	BEGIN(hh);
	if (readFont > 1) r = ERR_PARAM;
	else {
		r = read_micr(p, readFont, wait_check(p, wait_seconds(waitInsertionTime)));
		micr_back(p);
	}
	END;
}

int BiMICRRetransmissionCheckData(int hh, unsigned char *size, unsigned char *buf, unsigned char *status, unsigned char *detail, int timeout)
{
	BEGIN(hh);
	if (!p->micr_read) r = ERR_NOT_FOUND;
	else give_micr(p, size, buf, status, detail);
	END;
}

int BiMICRLoadCheck(int hh)
{
	BEGIN(hh);
	if (!p->check) r = ERR_PAPERINSERT_TIMEOUT;
	else p->check |= CHECK_LOADED;
	END;
}

int BiMICREjectCheck(int hh)
{
	BEGIN(hh);
	eject(p);
	END;
}

int BiMICRCancelWaitCheckInsertion(int hh)
{
	BEGIN(hh);
	p->cancel = 1;
	pthread_cond_broadcast(&cv);
	END;
}

/* status: CHECK_INSERTED, CHECK_LOADED */
int BiMICRGetStatus(int hh, unsigned char *status)
{
	BEGIN(hh);
	*status = (unsigned char)p->check;
	END;
}

int BiMICRCleaning(int hh)
{
	BEGIN(hh);
	r = head_cleaning(p);
	END;
}

int BiMICRSelectDataHandling(int hh, unsigned char charSelect, unsigned char detailSelect, unsigned char errorSelect)
{
	BEGIN(hh);
	if (charSelect > 1 || detailSelect > 1 || errorSelect > 0x1F) r = ERR_PARAM;
	else { p->char_sel = charSelect; p->detail_sel = detailSelect; p->error_sel = errorSelect; }
	END;
}

int BiMICRSetReadBackFunctionEx(int hh, read_cb cb, unsigned char *size, unsigned char *buff, unsigned char *status, unsigned char *detail)
{
	BEGIN(hh);
	h->micr = cb;
	h->micr_size = size;
	h->micr_buf = buff;
	h->micr_status = status;
	h->micr_detail = detail;
	END;
}

int BiMICRCancelReadBack(int hh)
{
	BEGIN(hh);
	h->micr = NULL;
	END;
}

/* ---- Scanner settings ---- */

int BiSCNSetImageFormat(int hh, unsigned char format)
{
	BEGIN(hh);
	if (format < 1 || format > 7) r = ERR_PARAM;
	else p->format = format;
	END;
}

int BiSCNGetImageFormat(int hh, unsigned char *format)
{
	BEGIN(hh);
	*format = p->format;
	END;
}

int BiSCNSetImageQuality(int hh, unsigned char colorDepth, signed char threshold, unsigned char color, unsigned char exOption)
{
	BEGIN(hh);
	if ((colorDepth != 1 && colorDepth != 8) || (color != '0' && color != '1') || exOption < '0' || exOption > '2') r = ERR_PARAM;
	else { p->depth = colorDepth; p->threshold = threshold; p->color = color; p->exoption = exOption; }
	END;
}

int BiSCNGetImageQuality(int hh, unsigned char *colorDepth, signed char *threshold, unsigned char *color, unsigned char *exOption)
{
	BEGIN(hh);
	*colorDepth = p->depth;
	*threshold = p->threshold;
	*color = p->color;
	*exOption = p->exoption;
	END;
}

int BiSCNSetScanArea(int hh, unsigned char startX, unsigned char startY, unsigned char endX, unsigned char endY)
{
	BEGIN(hh);
	if (startX >= endX || startY >= endY) r = ERR_PARAM;
	else { p->area[0] = startX; p->area[1] = startY; p->area[2] = endX; p->area[3] = endY; }
	END;
}

int BiSCNGetScanArea(int hh, unsigned char *startX, unsigned char *startY, unsigned char *endX, unsigned char *endY)
{
	BEGIN(hh);
	*startX = p->area[0];
	*startY = p->area[1];
	*endX = p->area[2];
	*endY = p->area[3];
	END;
}

static int find_crop(printer *p, unsigned char areaNo)
{
	int i;
	for (i = 0; i < p->crops && p->crop[i][0] != areaNo; i++);
	return i;
}

int BiSCNSetCroppingArea(int hh, unsigned char areaNo, unsigned char startX, unsigned char startY, unsigned char endX, unsigned char endY)
{
	int i;
	BEGIN(hh);
	i = find_crop(p, areaNo);
	if (startX >= endX || startY >= endY) r = ERR_PARAM;
	else if (i == MAX_CROPS) r = ERR_ENTRY_OVER;
	else {
		if (i == p->crops) p->crops++;
		p->crop[i][0] = areaNo; p->crop[i][1] = startX; p->crop[i][2] = startY; p->crop[i][3] = endX; p->crop[i][4] = endY;
	}
	END;
}

/* Five bytes an area: its number, start x, start y, end x, end y. */
int BiSCNGetCroppingArea(int hh, unsigned short *size, unsigned char *buf)
{
	BEGIN(hh);
	if (*size < p->crops * 5) r = ERR_PARAM;
	else memcpy(buf, p->crop, p->crops * 5);
	*size = (unsigned short)(p->crops * 5);
	END;
}

int BiSCNDeleteCroppingArea(int hh, unsigned char areaNo)
{
	int i;
	BEGIN(hh);
	i = find_crop(p, areaNo);
	if (i == p->crops) r = ERR_CROPAREAID;
	else memmove(p->crop[i], p->crop[i + 1], (--p->crops - i) * 5);
	END;
}

/* face: ScanSide's front or back */
int BiSCNSelectScanFace(int hh, unsigned char face)
{
	BEGIN(hh);
	if (face > 1) r = ERR_PARAM;
	else p->face = face;
	END;
}

int BiSCNSelectScanUnit(int hh, unsigned char unit)
{
	BEGIN(hh);
	if (unit != 0x30 && unit != 0x31) r = ERR_PARAM;
	else p->unit = unit;
	END;
}

int BiSCNClumpPaper(int hh)
{
	BEGIN(hh);
	if (!p->check) r = ERR_PAPERINSERT_TIMEOUT;
	else p->clamped = 1;
	END;
}

int BiSCNGetClumpStatus(int hh, unsigned char *status)
{
	BEGIN(hh);
	*status = (unsigned char)p->clamped;
	END;
}

/* result: PreScanResult's normal completion with a check in, else abnormal */
int BiSCNPreScan(int hh, unsigned char *result, signed char *threshold)
{
	BEGIN(hh);
	*result = p->check ? 0x40 : 0x60;
	*threshold = p->threshold;
	END;
}

int BiSCNGetImageRemainingCapacity(int hh, int *size)
{
	BEGIN(hh);
	*size = (int)remaining(p);
	END;
}

/* ---- Scanning ---- */

static void scan_back(printer *p, int r, int id)
{
	handle *o;
	image *m = r == SUCCESS ? find_image(p, id) : NULL;
	EACH_HANDLE(p, o) if (o->scan) {
		*o->scan_size = m && m->len <= *o->scan_size ? (int)m->len : 0;
		if (*o->scan_size) memcpy(o->scan_buf, m->data, m->len);
		*o->scan_x = m ? x_code(m) : 0;
		*o->scan_status = r == SUCCESS ? 0 : SCN_ABNORMAL;
		*o->scan_detail = r == SUCCESS ? SCN_COMPLETE : r == ERR_ABORT ? SCN_INTERUPTED : SCN_FEED_ERROR;
		o->scan(p->port);
	}
}

int BiSCNReadImage(int hh, unsigned short id, unsigned char selectSheet, unsigned char waitInsertionTime,
                   unsigned char addSize, const unsigned char *add, unsigned char memory)
{
	static const unsigned char sheets[] = { 0x01, 0x02, 0x04, 0x10, 0x20 };
	BEGIN(hh);
	if (!memchr(sheets, selectSheet, sizeof sheets) || (memory != '0' && memory != '1')) r = ERR_PARAM;
	else {
		if ((r = wait_check(p, wait_seconds(waitInsertionTime))) == SUCCESS) r = scan(p, p->face, id, add, addSize);
		scan_back(p, r, id);
	}
	END;
}

int BiSCNRetransmissionImage(int hh, unsigned short id, int *size, unsigned char *buf, unsigned char *imageX,
                             unsigned char *status, unsigned char *detail, int timeout)
{
	image *m;
	BEGIN(hh);
	if (!(m = find_image(p, id))) r = ERR_NO_IMAGE;
	else if (m->len > *size) r = ERR_PARAM;
	else {
		memcpy(buf, m->data, m->len);
		*size = (int)m->len;
		*imageX = x_code(m);
		*status = 0;
		*detail = SCN_COMPLETE;
	}
	END;
}

int BiSCNGetImageList(int hh, unsigned short *count, unsigned short *ids)
{
	int i;
	BEGIN(hh);
	for (i = 0; i < p->images && i < *count; i++) ids[i] = (unsigned short)p->image[i].id;
	if (p->images > *count) r = ERR_PARAM;
	*count = (unsigned short)p->images;
	END;
}

int BiSCNDeleteImage(int hh, unsigned int id)
{
	image *m;
	BEGIN(hh);
	if (!(m = find_image(p, (int)id))) r = ERR_NO_IMAGE;
	else remove_image(p->image, &p->images, m);
	END;
}

int BiSCNSetReadBackFunctionEx(int hh, read_cb cb, int *size, unsigned char *buffer, unsigned char *xSize, unsigned char *status, unsigned char *detail)
{
	BEGIN(hh);
	h->scan = cb;
	h->scan_size = size;
	h->scan_buf = buffer;
	h->scan_x = xSize;
	h->scan_status = status;
	h->scan_detail = detail;
	END;
}

int BiSCNCancelReadBack(int hh)
{
	BEGIN(hh);
	h->scan = NULL;
	END;
}

/* ---- Stored (E-SCN) images ---- */

static long escn_max(printer *p, const char *key)
{
	long n = num(p, key, 8);
	return n < MAX_ESCN ? n : MAX_ESCN;
}

static image *find_stored(printer *p, int index, const char *fileID, const char *tag)
{
	int i;
	for (i = 0; i < p->stored; i++)
		if (p->escn[i].index == index && !strcmp(p->escn[i].fileID, fileID ? fileID : "") && !strcmp(p->escn[i].tag, tag ? tag : ""))
			return &p->escn[i];
	return NULL;
}

int BiESCNEnable(unsigned char storeType)
{
	if (storeType > 1) return ERR_PARAM;
	pthread_mutex_lock(&mx);
	escn_storage = storeType;
	pthread_mutex_unlock(&mx);
	return SUCCESS;
}

int BiESCNDefineCropArea(int hh, unsigned char id, unsigned short startX, unsigned short startY, unsigned short endX, unsigned short endY)
{
	BEGIN(hh);
	if (id < 1 || id > escn_max(p, "escn.cropareas")) r = ERR_CROPAREAID;
	else if (startX >= endX || startY >= endY) r = ERR_PARAM;
	else {
		p->escn_crop[id][0] = 1;
		p->escn_crop[id][1] = startX; p->escn_crop[id][2] = startY; p->escn_crop[id][3] = endX; p->escn_crop[id][4] = endY;
	}
	END;
}

int BiESCNGetMaxCropAreas(int hh, unsigned char *count)
{
	BEGIN(hh);
	*count = (unsigned char)escn_max(p, "escn.cropareas");
	END;
}

/* Keeps the last scanned image, whole, under its file index, file ID and tag. */
int BiESCNStoreImage(int hh, int fileIndex, const char *fileID, const char *tag, unsigned char cropAreaID)
{
	image *m;
	BEGIN(hh);
	if (escn_storage < 0) r = ERR_ENABLE;
	else if (cropAreaID > escn_max(p, "escn.cropareas") || (cropAreaID && !p->escn_crop[cropAreaID][0])) r = ERR_CROPAREAID;
	else if (!p->last.data) r = ERR_NO_IMAGE;
	else if (find_stored(p, fileIndex, fileID, tag)) r = ERR_EXIST;
	else if (p->stored >= escn_max(p, "escn.images")) r = ERR_ENTRY_OVER;
	else {
		m = &p->escn[p->stored++];
		m->index = fileIndex;
		m->area = cropAreaID;
		snprintf(m->fileID, sizeof m->fileID, "%s", fileID ? fileID : "");
		snprintf(m->tag, sizeof m->tag, "%s", tag ? tag : "");
		m->data = copy_of(p->last.data, p->last.len);
		m->len = p->last.len;
	}
	END;
}

int BiESCNRetrieveImage(int hh, int fileIndex, const char *fileID, const char *tag, int *size, unsigned char *data)
{
	image *m;
	BEGIN(hh);
	if (!(m = find_stored(p, fileIndex, fileID, tag))) { *size = 0; r = ERR_NOT_FOUND; }
	else if (m->len > *size) { *size = (int)m->len; r = ERR_PARAM; }
	else { memcpy(data, m->data, m->len); *size = (int)m->len; }
	END;
}

/* flag: ClearImageFlag, 0 for all, else the bits of what must match */
int BiESCNClearImage(int hh, unsigned char flag, int fileIndex, const char *fileID, const char *tag)
{
	int i, cleared = 0;
	image *m;
	BEGIN(hh);
	if (flag > 7) r = ERR_PARAM;
	else {
		for (i = p->stored - 1; i >= 0; i--) {
			m = &p->escn[i];
			if ((flag & 1 && m->index != fileIndex) || (flag & 2 && strcmp(m->fileID, fileID ? fileID : "")) || (flag & 4 && strcmp(m->tag, tag ? tag : "")))
				continue;
			remove_image(p->escn, &p->stored, m);
			cleared++;
		}
		if (flag && !cleared) r = ERR_NOT_FOUND;
	}
	END;
}

int BiESCNGetRemainingImages(int hh, unsigned char *count)
{
	BEGIN(hh);
	*count = (unsigned char)(escn_max(p, "escn.images") - p->stored);
	END;
}

int BiESCNSetAutoSize(int hh, unsigned char autoSize)
{
	BEGIN(hh);
	if (autoSize > 1) r = ERR_PARAM;
	else p->autosize = autoSize;
	END;
}

int BiESCNGetAutoSize(int hh, unsigned char *autoSize)
{
	BEGIN(hh);
	*autoSize = p->autosize;
	END;
}

int BiESCNSetRotate(int hh, unsigned char rotate)
{
	BEGIN(hh);
	if (rotate > 1) r = ERR_PARAM;
	else p->rotate = rotate;
	END;
}

int BiESCNGetRotate(int hh, unsigned char *rotate)
{
	BEGIN(hh);
	*rotate = p->rotate;
	END;
}

int BiESCNSetCutSize(int hh, unsigned short cutSize)
{
	BEGIN(hh);
	p->cutsize = cutSize;
	END;
}

int BiESCNGetCutSize(int hh, unsigned short *cutSize)
{
	BEGIN(hh);
	*cutSize = p->cutsize;
	END;
}

int BiESCNSetDocumentSize(int hh, unsigned short width, unsigned short height)
{
	BEGIN(hh);
	p->width = width;
	p->height = height;
	END;
}

int BiESCNGetDocumentSize(int hh, unsigned short *width, unsigned short *height)
{
	BEGIN(hh);
	*width = p->width;
	*height = p->height;
	END;
}

/* ---- Multi-function run ---- */

/* Fills a scan block with an image; its data is malloc'ed, for MFScan.Update to free. */
static int fill_scan(mf_scan *s, const image *m)
{
	image_size(m, &s->xSize, &s->ySize);
	s->scanData = copy_of(m->data, m->len);
	s->scanSize = (unsigned int)m->len;
	s->status = 0;
	s->detail = SCN_COMPLETE;
	return s->ret = SUCCESS;
}

/* Runs MICR, the scans and print with the blocks that were set, writes the results into them, then sets the event. */
static void *mf_run(void *arg)
{
	handle *h = arg;
	printer *p = h->p;
	mf_scan *s;
	int i, r;
	pthread_mutex_lock(&mx);
	for (i = 0; i < 2; i++)             /* the data of an earlier run is the caller's now; its results are gone */
		if ((s = h->mf_scan[i])) { s->scanData = NULL; s->scanSize = s->xSize = s->ySize = 0; s->status = s->detail = 0; }
	r = wait_check(p, h->base->timeout);
	if (r == SUCCESS && h->mf_micr) r = h->mf_micr->ret = read_micr(p, 0, SUCCESS);
	for (i = 0; i < 2; i++) {
		if (!(s = h->mf_scan[i])) continue;
		if (r != SUCCESS) s->ret = r;     /* a face that this run does not scan */
		else if (s->resolution != 0 && s->resolution != 100 && s->resolution != 120 && s->resolution != 200) r = s->ret = ERR_PARAM;
		else if ((r = s->ret = scan(p, i, s->imageID, s->addInfo, s->addInfoSize)) == SUCCESS) fill_scan(s, find_image(p, s->imageID));
	}
	if (r == SUCCESS && h->mf_print) h->mf_print->ret = SUCCESS;
	h->base->ret = r;
	if ((r == SUCCESS ? h->base->successEject : h->base->errorEject) == MF_EJECT_DISCHARGE) eject(p);
	h->running = 0;
	kernel32_set_event(h->event);
	pthread_cond_broadcast(&cv);
	pthread_mutex_unlock(&mx);
	return NULL;
}

/* A GET copies what was set into the caller's block, without the scan data; its add-info becomes a copy of its own, malloc'ed for MFScan to free. */
static int get_block(mf_head *to, const mf_head *from)
{
	mf_scan *s = to->size == sizeof(mf_scan) ? (mf_scan *)to : NULL;
	if (!from) return ERR_NOT_EXEC;
	if (to->size != from->size) return ERR_PARAM;
	if (to != from) {
		if (s) free(s->addInfo);
		memcpy(to, from, from->size);
		if (s && s->addInfo) s->addInfo = copy_of(s->addInfo, s->addInfoSize);
	}
	if (s) { s->scanData = NULL; s->scanSize = 0; }
	return SUCCESS;
}

int BiSCNMICRFunction(int hh, void *ptr, unsigned short function)
{
	mf_head *head = ptr;
	mf_base *base = ptr;
	pthread_t t;
	BEGIN(hh);
	if (h->running && function < MF_GET_BASE) r = ERR_ACCESS;
	else switch (function) {
	case MF_START:
		if (!h->base) { r = ERR_NOT_EXEC; break; }
		h->running = 1;
		pthread_create(&t, NULL, mf_run, h);
		pthread_detach(t);
		break;
	case MF_SET_BASE:
		if (head->size != sizeof(mf_base)) { r = ERR_PARAM; break; }
		if (!h->event) h->event = kernel32_create_event();
		h->event_handle = h->event;
		base->notifyEvent = &h->event_handle;
		snprintf(base->portName, sizeof base->portName, "%s", p->port);
		h->base = base;
		break;
	case MF_SET_MICR: case MF_SET_PRINT:
		if (head->size != sizeof(mf_head)) r = ERR_PARAM;
		else *(function == MF_SET_MICR ? &h->mf_micr : &h->mf_print) = head;
		break;
	case MF_SET_FRONT: case MF_SET_BACK:
		if (head->size != sizeof(mf_scan)) r = ERR_PARAM;
		else h->mf_scan[function - MF_SET_FRONT] = ptr;
		break;
	case MF_CLEAR_BASE:
		h->base = NULL;
		h->mf_micr = h->mf_print = NULL;
		h->mf_scan[0] = h->mf_scan[1] = NULL;
		break;
	case MF_CLEAR_MICR: h->mf_micr = NULL; break;
	case MF_CLEAR_FRONT: case MF_CLEAR_BACK: h->mf_scan[function - MF_CLEAR_FRONT] = NULL; break;
	case MF_CLEAR_PRINT: h->mf_print = NULL; break;
	case MF_GET_BASE: r = get_block(head, (mf_head *)h->base); break;
	case MF_GET_MICR: r = get_block(head, h->mf_micr); break;
	case MF_GET_FRONT: case MF_GET_BACK: r = get_block(head, (mf_head *)h->mf_scan[function - MF_GET_FRONT]); break;
	case MF_GET_PRINT: r = get_block(head, h->mf_print); break;
	case MF_DATA_RETRANS:
		if (head->size != sizeof(mf_scan)) r = ERR_PARAM;
		else if (!p->last.data) r = head->ret = ERR_NO_IMAGE;
		else r = fill_scan(ptr, &p->last);
		break;
	case MF_HEAD_CLEANING: r = head->ret = head_cleaning(p); break;
	default: r = ERR_PARAM;
	}
	END;
}

/* ejectType: MfEjectType; a run that waits for a check ends */
int BiSCNMICRCancelFunction(int hh, unsigned short ejectType)
{
	BEGIN(hh);
	if (ejectType > 1) r = ERR_PARAM;
	else {
		p->cancel = 1;
		pthread_cond_broadcast(&cv);
		if (ejectType == MF_EJECT_DISCHARGE) eject(p);
	}
	END;
}

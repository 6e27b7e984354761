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
#include <time.h>

/* ErrorCode of ObdeMex */
enum {
	SUCCESS = 0, ERR_TYPE = -10, ERR_NO_PRINTER = -30, ERR_HANDLE = -60
};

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
} printer;

typedef struct handle {
	int used;
	printer *p;
} handle;

static pthread_mutex_t mx = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static printer printers[MAX_PRINTERS];
static handle handles[MAX_HANDLES];

#define BEGIN(hh) handle *h; printer *p; int r = SUCCESS; \
	pthread_mutex_lock(&mx); \
	if ((hh) < 1 || (hh) > MAX_HANDLES || !handles[(hh) - 1].used) { pthread_mutex_unlock(&mx); return ERR_HANDLE; } \
	h = &handles[(hh) - 1]; p = h->p; (void)h; (void)p
#define END pthread_mutex_unlock(&mx); return r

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
		if (!strcmp(p->key[i], key)) return p->val[i];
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

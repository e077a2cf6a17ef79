/* Stand-in for Windows' user32 pointer-device and cfgmgr32 device-node calls under Mono, built as
   libuser32.so and libcfgmgr32.so. Answers from $PENTESTER_DEVICES, else devices.txt beside it. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
typedef uint16_t W;
typedef uint32_t U;
typedef struct { U o; void *dev; U type; void *mon; U cur; W contacts, name[520]; } PDI;
typedef struct { int32_t lmin, lmax, x[4]; W page, usage; } PDP;
typedef struct { int32_t l, t, r, b; } RC;
static struct { int type, contacts, px, py, hx, hy; char use[200], name[200]; } P[16];
static struct { char id[200], hw[200], name[200]; int problem, cont; long cod, conn, bat; } N[64];
static int np, nn = -1, remote;

static int wcp(W *d, char *s) { int i = 0; do d[i] = s[i]; while (s[i++]); return i; }
static void load(void) {
    char path[512], l[700], *s, *f = getenv("PENTESTER_DEVICES");
    if (nn >= 0) return;
    nn = 0;
    if (!f) { Dl_info d; dladdr(load, &d); strcpy(path, d.dli_fname); s = strrchr(path, '/'); strcpy(s ? s + 1 : path, "devices.txt"); f = path; }
    FILE *fp = fopen(f, "r");
    while (fp && fgets(l, 700, fp))
        if (sscanf(l, "ptr %d %d %d %d %d %d %s %[^\n]", &P[np].type, &P[np].contacts, &P[np].px, &P[np].py, &P[np].hx, &P[np].hy, P[np].use, P[np].name) == 8) np++;
        else if (sscanf(l, "node %s %d %d %li %li %li %s %[^\n]", N[nn].id, &N[nn].problem, &N[nn].cont, &N[nn].cod, &N[nn].conn, &N[nn].bat, N[nn].hw, N[nn].name) == 8) nn++;
        else sscanf(l, "remote %d", &remote);
}
int GetSystemMetrics(int i) { load(); return i == 0x1000 ? remote : 0; }
int GetPointerDevices(U *c, PDI *d) {
    load();
    for (int i = 0; i < np && i < *c; i++)
        d[i].dev = (void *)(intptr_t)(i + 1), d[i].type = P[i].type, d[i].contacts = P[i].contacts, wcp(d[i].name, P[i].name);
    *c = np; return 1;
}
int GetPointerDeviceProperties(intptr_t h, U *c, PDP *d) {
    int n = 0, u, m, k;
    for (char *s = P[h - 1].use; sscanf(s, "%x:%d%n", &u, &m, &k) == 2; s += k + (s[k] == ','), n++)
        if (n < *c) d[n].page = 0x0D, d[n].usage = u, d[n].lmax = m;
    *c = n; return 1;
}
int GetPointerDeviceRects(intptr_t h, RC *hi, RC *px) {
    *hi = (RC){0, 0, P[h - 1].hx, P[h - 1].hy}, *px = (RC){0, 0, P[h - 1].px, P[h - 1].py}; return 1;
}
int CM_Get_Device_ID_List_SizeW(U *len) {
    load(); *len = 1;
    for (int i = 0; i < nn; i++) *len += strlen(N[i].id) + 1;
    return 0;
}
int CM_Get_Device_ID_ListW(W *f, W *b) {
    for (int i = 0; i < nn; i++) b += wcp(b, N[i].id);
    *b = 0; return 0;
}
int CM_Locate_DevNodeW(U *dn, W *id) {
    for (int i = 0, j; i < nn; i++) {
        for (j = 0; id[j] && id[j] == N[i].id[j]; j++);
        if (!id[j] && !N[i].id[j]) { *dn = i + 1; return 0; }
    }
    return 0x0D;
}
int CM_Get_DevNode_Status(U *st, U *pr, U dn) { *pr = N[dn - 1].problem; *st = *pr ? 0x400 : 8; return 0; }
#define K(a, p) (k[0] == a && k[4] == p)
int CM_Get_DevNode_PropertyW(U dn, U *k, U *type, char *buf, U *size) {
    W w[300] = {0}; char *b = (char *)w; U t = 0, s = 0;
    typeof(N[0]) *n = &N[dn - 1];
    if (K(0xb725f130, 10)) t = 0x12, s = 2 * wcp(w, n->name);
    if (K(0xa45c254e, 3)) t = 0x2012, s = 2 * wcp(w, n->hw) + 2;
    if (K(0x8c7ed206, 2)) t = 0x0D, s = 16, b[0] = n->cont;
    if (K(0x83da6326, 15) && n->conn >= 0) t = 0x11, s = 1, b[0] = n->conn ? 0xFF : 0;
    if (K(0x104ea319, 2) && n->bat >= 0) t = 3, s = 1, b[0] = n->bat;
    if (K(0x2bd67d8b, 10) && n->cod >= 0) t = 7, s = 4, memcpy(b, &n->cod, 4);
    if (!s) return 0x25;
    *type = t;
    memcpy(buf, b, s); *size = s; return 0;
}

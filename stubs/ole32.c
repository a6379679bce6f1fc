/* Stand-in for Windows COM (ole32's CoCreateInstance) and for the native server of oNtv and
   cEvent, so that NTVEVENTLib runs under Mono on Linux. Build:
   gcc -shared -fPIC -o stubs/libole32.so stubs/ole32.c */
#include <stddef.h>
#include <stdlib.h>
#include <string.h>

typedef int HRESULT;
typedef unsigned char GUID[16];
typedef struct Unk { void **vtbl; } Unk;
typedef HRESULT (*QIFn)(Unk *, const GUID *, Unk **);
typedef unsigned (*RefFn)(Unk *);
typedef HRESULT (*EventFn)(Unk *, unsigned char *);

#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)
#define CONNECT_E_NOCONNECTION ((HRESULT)0x80040200)

/* GUIDs in memory order: Data1, Data2 and Data3 little-endian, then Data4. */
#define G(a, b, c, ...) {(a) & 255, (a) >> 8 & 255, (a) >> 16 & 255, (unsigned)(a) >> 24, (b) & 255, (b) >> 8, (c) & 255, (c) >> 8, __VA_ARGS__}
static const GUID CLSID_oNtv = G(0xC67B1EF6, 0xA148, 0x4789, 0x81, 0xD6, 0x66, 0x09, 0x1D, 0x38, 0xFB, 0x50);
static const GUID CLSID_cEvent = G(0x5A81B18C, 0x871F, 0x42F7, 0x94, 0x4C, 0xF8, 0x7A, 0xBA, 0x1B, 0x29, 0xFB);
static const GUID IID_IoNtv = G(0x1C6793D0, 0xD8D7, 0x459C, 0xB3, 0xF7, 0x70, 0x5A, 0xF7, 0xBA, 0x8D, 0xC9);
static const GUID IID_IcEvent = G(0xBE97425D, 0x2747, 0x43E7, 0xA4, 0x2C, 0x42, 0x60, 0x93, 0x84, 0xC8, 0x74);
static const GUID IID_IoNtvEvents = G(0x86DD906C, 0x6445, 0x43FD, 0xA2, 0xE7, 0x0A, 0x6F, 0x74, 0xEC, 0x6A, 0x01);
static const GUID IID_IUnknown = G(0, 0, 0, 0xC0, 0, 0, 0, 0, 0, 0, 0x46);
static const GUID IID_IDispatch = G(0x00020400, 0, 0, 0xC0, 0, 0, 0, 0, 0, 0, 0x46);
static const GUID IID_ICPContainer = G(0xB196B284, 0xBAB4, 0x101A, 0xB6, 0x9C, 0x00, 0xAA, 0x00, 0x34, 0x1D, 0x07);
static const GUID IID_ICP = G(0xB196B286, 0xBAB4, 0x101A, 0xB6, 0x9C, 0x00, 0xAA, 0x00, 0x34, 0x1D, 0x07);

/* One object of either class; cpc and cp are its IConnectionPointContainer and IConnectionPoint. */
typedef struct Obj
{
    Unk main, cpc, cp;
    const GUID *iid;
    unsigned refs;
    char *url;
    Unk **sinks;
    unsigned *cookies, count, next;
} Obj;

#define OBJ(p, part) ((Obj *)((char *)(p) - offsetof(Obj, part)))

static HRESULT notimpl(void) { return E_NOTIMPL; }

static HRESULT qi(Obj *o, const GUID *iid, Unk **out)
{
    int ntv = o->iid == &IID_IoNtv;
    *out = NULL;
    if (!memcmp(iid, IID_IUnknown, 16) || !memcmp(iid, IID_IDispatch, 16) || !memcmp(iid, o->iid, 16))
        *out = &o->main;
    else if (ntv && !memcmp(iid, IID_ICPContainer, 16))
        *out = &o->cpc;
    else if (ntv && !memcmp(iid, IID_ICP, 16))
        *out = &o->cp;
    else
        return E_NOINTERFACE;
    o->refs++;
    return 0;
}

static unsigned release(Obj *o)
{
    if (--o->refs)
        return o->refs;
    for (unsigned i = 0; i < o->count; i++)
        ((RefFn)o->sinks[i]->vtbl[2])(o->sinks[i]);
    free(o->sinks);
    free(o->cookies);
    free(o->url);
    free(o);
    return 0;
}

#define UNKNOWN(part) \
    static HRESULT part##_qi(Unk *p, const GUID *iid, Unk **out) { return qi(OBJ(p, part), iid, out); } \
    static unsigned part##_addref(Unk *p) { return ++OBJ(p, part)->refs; } \
    static unsigned part##_release(Unk *p) { return release(OBJ(p, part)); }
UNKNOWN(main)
UNKNOWN(cpc)
UNKNOWN(cp)

static HRESULT init(Unk *p) { return 0; }

static HRESULT ntv_method(Unk *p, unsigned char *string)
{
    Obj *o = OBJ(p, main);
    for (unsigned i = 0; i < o->count; i++)
    {
        Unk *events;
        if (((QIFn)o->sinks[i]->vtbl[0])(o->sinks[i], &IID_IoNtvEvents, &events) == 0)
        {
            ((EventFn)events->vtbl[7])(events, string);
            ((RefFn)events->vtbl[2])(events);
        }
    }
    return 0;
}

static HRESULT find_cp(Unk *p, const GUID *iid, Unk **out)
{
    *out = NULL;
    if (memcmp(iid, IID_IoNtvEvents, 16))
        return CONNECT_E_NOCONNECTION;
    return qi(OBJ(p, cpc), &IID_ICP, out);
}

static HRESULT advise(Unk *p, Unk *sink, unsigned *cookie)
{
    Obj *o = OBJ(p, cp);
    o->sinks = realloc(o->sinks, (o->count + 1) * sizeof *o->sinks);
    o->cookies = realloc(o->cookies, (o->count + 1) * sizeof *o->cookies);
    ((RefFn)sink->vtbl[1])(sink);
    o->sinks[o->count] = sink;
    *cookie = o->cookies[o->count++] = ++o->next;
    return 0;
}

static HRESULT unadvise(Unk *p, unsigned cookie)
{
    Obj *o = OBJ(p, cp);
    for (unsigned i = 0; i < o->count; i++)
    {
        if (o->cookies[i] == cookie)
        {
            Unk *sink = o->sinks[i];
            o->count--;
            memmove(o->sinks + i, o->sinks + i + 1, (o->count - i) * sizeof *o->sinks);
            memmove(o->cookies + i, o->cookies + i + 1, (o->count - i) * sizeof *o->cookies);
            ((RefFn)sink->vtbl[2])(sink);
            return 0;
        }
    }
    return CONNECT_E_NOCONNECTION;
}

/* cEvent's one event is the URL it was given: its length is the status and its text the buffer. */
static HRESULT get_url(Unk *p, const char *url)
{
    Obj *o = OBJ(p, main);
    free(o->url);
    o->url = strdup(url);
    return 0;
}

static HRESULT wait_next(Unk *p, int *status)
{
    Obj *o = OBJ(p, main);
    *status = o->url ? (int)strlen(o->url) : 0;
    return 0;
}

static HRESULT wait_one(Unk *p, int *status, char *buffer)
{
    Obj *o = OBJ(p, main);
    wait_next(p, status);
    strcpy(buffer, o->url ? o->url : "");
    return 0;
}

#define DISPATCH (void *)main_qi, (void *)main_addref, (void *)main_release, (void *)notimpl, (void *)notimpl, (void *)notimpl, (void *)notimpl
static void *ntv_vtbl[] = {DISPATCH, (void *)ntv_method, (void *)init};
static void *event_vtbl[] = {DISPATCH, (void *)init, (void *)get_url, (void *)wait_next, (void *)wait_one};
static void *cpc_vtbl[] = {(void *)cpc_qi, (void *)cpc_addref, (void *)cpc_release, (void *)notimpl, (void *)find_cp};
static void *cp_vtbl[] = {(void *)cp_qi, (void *)cp_addref, (void *)cp_release, (void *)notimpl, (void *)notimpl, (void *)advise, (void *)unadvise, (void *)notimpl};

HRESULT CoCreateInstance(const GUID *clsid, Unk *outer, unsigned context, const GUID *iid, Unk **out)
{
    int ntv = !memcmp(clsid, CLSID_oNtv, 16);
    *out = NULL;
    if (!ntv && memcmp(clsid, CLSID_cEvent, 16))
        return REGDB_E_CLASSNOTREG;
    Obj *o = calloc(1, sizeof *o);
    o->main.vtbl = ntv ? ntv_vtbl : event_vtbl;
    o->cpc.vtbl = cpc_vtbl;
    o->cp.vtbl = cp_vtbl;
    o->iid = ntv ? &IID_IoNtv : &IID_IcEvent;
    o->refs = 1;
    HRESULT hr = qi(o, iid, out);
    release(o);
    return hr;
}

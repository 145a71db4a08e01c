/*
 * Stand-in for the native capture core DrareRix-Win64-Release.dll (the maker's core, which talks
 * to its cloud, can't be had). A plain in-process stand-in with the exported functions that
 * 003_DrareRixInternal imports: handles; torritro_Tick delivering queued callbacks with the
 * caller's clientData; activation that completes and sends consent and video-state
 * notifications; rooms, players and gameplay sessions; a data writer recording objects,
 * components and attributes in memory; a data reader over a recording (GetTorritro by id,
 * OpenGallery selecting the newest recording in which gameplay began); MarkHighlight firing the
 * highlight notification.
 * Upload URLs are built from the setting DRARERIX_CORE_UPLOAD_URL (default http://127.0.0.1:8085),
 * which points at this machine. No cloud, no network.
 */
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))

enum { R_SUCCESS = 0, R_INVALID_PARAMETERS = 2, R_INVALID_AUTH = 3, R_NOT_FOUND = 4, R_WRONG_STATE = 7 };
enum { T_BOOL = 0, T_INT8 = 1, T_INT16 = 3, T_INT32 = 5, T_INT64 = 7, T_FLOAT = 9, T_DOUBLE = 10,
       T_STRING = 11, T_VEC3 = 12, T_VEC4 = 13, T_COMPONENT = 100 };
enum { N_SELECTED, N_PAUSE, N_RESUME, N_BACKTOMENU, N_ROOMREADY, N_HIGHLIGHT, N_CONSENT, N_VIDEOSTATE };

typedef void (*cb_t)(void *params);
typedef int (*visit_cb_t)(void *params);
typedef void (*log_cb_t)(void *msg);

/* ---- records ---- */
typedef struct { char *name; int type; int64_t i; double d; float v[4]; char *s; } attr_t;
typedef struct { attr_t *items; int count, cap; } attrs_t;
typedef struct { char *name; attrs_t attrs; } comp_t;
typedef struct { uint32_t id; char *type; char *player; int alive; attrs_t attrs; comp_t **comps; int ncomps; } obj_t;
typedef struct recording { char id[37]; char *player; obj_t **objs; int nobjs; uint32_t next_id; int actions, frozen, played; struct recording *next; } rec_t;

typedef struct { int activated, released; char *token, *hl_url, *hl_id, *context_id; } session_t;
typedef struct { session_t *session; rec_t *rec; int closed; } room_t;
typedef struct gameplay { room_t *room; char *player; int begun, removed; struct gameplay *next; } gameplay_t;
typedef struct { obj_t *obj; comp_t *comp; } context_t;
typedef struct { rec_t *rec; context_t stack[8]; int depth; void *objs_info; } reader_t;
typedef struct { obj_t *cur; comp_t *comp; rec_t *rec; } writer_t;

typedef struct notif { uint64_t id; int kind; session_t *s; void *client; cb_t fn; struct notif *next; } notif_t;
typedef struct pending { cb_t fn; uint64_t notif_id; void *params; size_t str_off; int nstrs; struct pending *next; } pending_t;
typedef struct handle { void *p; int alive; struct handle *next; } handle_t;

static int g_init;
static pending_t *g_head, *g_tail;
static notif_t *g_notifs;
static uint64_t g_next_notif = 1;
static rec_t *g_recs; /* newest first */
static handle_t *g_handles;
static gameplay_t *g_gameplays;
static writer_t *g_writer;
static reader_t *g_reader;
static log_cb_t g_log_cb;
static int g_log_level = 4;
static char *g_log_dir;
static unsigned g_counter;

static char *dupstr(const char *s) { return s ? strdup(s) : NULL; }
/* Handles are never freed, only marked dead, so a stale handle never matches a newer object. */
static void *track(void *p) { handle_t *h = calloc(1, sizeof *h); h->p = p; h->alive = 1; h->next = g_handles; g_handles = h; return p; }
static handle_t *find_handle(void *p) { for (handle_t *h = g_handles; h; h = h->next) if (h->p == p && p) return h; return NULL; }
static int tracked(void *p) { handle_t *h = find_handle(p); return h && h->alive; }

static void core_log(int level, const char *text)
{
    if (level > g_log_level) return;
    char ts[32]; time_t t = time(NULL); strftime(ts, sizeof ts, "%H:%M:%S", localtime(&t));
    if (g_log_cb) { struct { int level, category; const char *ts, *msg; } m = { level, 0, ts, text }; g_log_cb(&m); }
    if (g_log_dir) {
        char path[1024]; snprintf(path, sizeof path, "%s/DrareRixCore.log", g_log_dir);
        FILE *f = fopen(path, "a"); if (f) { fprintf(f, "%s %s\n", ts, text); fclose(f); }
    }
}

static const char *base_url(void) { const char *u = getenv("DRARERIX_CORE_UPLOAD_URL"); return u && *u ? u : "http://127.0.0.1:8085"; }

/* ---- callback queue ---- */
static pending_t *enqueue(cb_t fn, const void *params, size_t size, uint64_t notif_id)
{
    if (!fn) return NULL;
    pending_t *p = calloc(1, sizeof *p);
    p->fn = fn; p->notif_id = notif_id; p->params = malloc(size); memcpy(p->params, params, size);
    if (g_tail) g_tail->next = p; else g_head = p;
    g_tail = p;
    return p;
}

/* String fields are read back from the params: the managed side may have swapped them for its own
   copies (allocated with the same allocator) when it marshalled the struct back. */
static void free_pending(pending_t *p)
{
    for (int i = 0; i < p->nstrs; i++) { char *str; memcpy(&str, (char *)p->params + p->str_off + i * sizeof(char *), sizeof str); free(str); }
    free(p->params); free(p);
}

static int notif_alive(uint64_t id) { for (notif_t *n = g_notifs; n; n = n->next) if (n->id == id) return 1; return 0; }

/* Queues one notification per registration of that kind on the session; params start with clientData. */
static void notify(session_t *s, int kind, void *params, size_t size, const char **strs, int nstrs, size_t str_off)
{
    for (notif_t *n = g_notifs; n; n = n->next) {
        if (n->kind != kind || (s && n->s != s)) continue;
        memcpy(params, &n->client, sizeof(void *));
        pending_t *p = enqueue(n->fn, params, size, n->id);
        if (!p) continue;
        p->str_off = str_off; p->nstrs = nstrs;
        for (int i = 0; i < nstrs; i++) { /* consecutive string fields; each delivery owns copies */
            char *copy = dupstr(strs[i]);
            memcpy((char *)p->params + str_off + i * sizeof(char *), &copy, sizeof(char *));
        }
    }
}

EXPORT int torritro_Initialize(void *params) { (void)params; g_init = 1; core_log(4, "[Core stand-in] Initialized"); return R_SUCCESS; }

EXPORT void torritro_Tick(void)
{
    pending_t *p = g_head;
    g_head = g_tail = NULL; /* callbacks queued while delivering wait for the next tick */
    while (p) {
        pending_t *next = p->next;
        if (g_init && (p->notif_id == 0 || notif_alive(p->notif_id)))
            p->fn(p->params);
        free_pending(p);
        p = next;
    }
}

EXPORT int torritro_Shutdown(void)
{
    while (g_head) { pending_t *n = g_head->next; free_pending(g_head); g_head = n; }
    g_tail = NULL;
    while (g_notifs) { notif_t *n = g_notifs->next; free(g_notifs); g_notifs = n; }
    for (handle_t *h = g_handles; h; h = h->next) h->alive = 0;
    for (gameplay_t *g = g_gameplays; g; g = g->next) g->removed = 1; /* kept, like handles */
    g_writer = NULL; g_reader = NULL; g_log_cb = NULL;
    int was = g_init; g_init = 0;
    return was ? R_SUCCESS : R_WRONG_STATE; /* recordings stay for the life of the process */
}

EXPORT void torritro_RemoveNotification(uint64_t id)
{
    for (notif_t **pp = &g_notifs; *pp; pp = &(*pp)->next)
        if ((*pp)->id == id) { notif_t *n = *pp; *pp = n->next; free(n); return; }
}

EXPORT int torritro_Command(const char *name, const char *value)
{
    if (!name || !*name) return R_INVALID_PARAMETERS;
    char line[512]; snprintf(line, sizeof line, "[Core stand-in] Command %s = %s", name, value ? value : "");
    core_log(4, line);
    return R_SUCCESS;
}

/* ---- logging ---- */
EXPORT int torritro_SetLoggingCallback(log_cb_t cb) { g_log_cb = cb; return R_SUCCESS; }
EXPORT int torritro_SetLoggingLevel(int category, int level) { (void)category; g_log_level = level; return R_SUCCESS; }
typedef struct { int apiVersion, enable; const char *directory; } log_file_params_t;
EXPORT int torritro_SetLoggingToFile(log_file_params_t *p)
{
    if (!p) return R_INVALID_PARAMETERS;
    free(g_log_dir); g_log_dir = p->enable && p->directory ? strdup(p->directory) : NULL;
    return R_SUCCESS;
}

/* ---- session ---- */
static session_t *as_session(void *h) { return tracked(h) ? (session_t *)h : NULL; }

EXPORT int torritro_Session_Create(void *params, void **out)
{
    (void)params;
    *out = NULL;
    if (!g_init) return R_WRONG_STATE;
    *out = track(calloc(1, sizeof(session_t)));
    return R_SUCCESS;
}

EXPORT void torritro_Session_Release(void *h, void *params, void *client, cb_t cb)
{
    (void)params;
    session_t *s = as_session(h);
    struct { int result; void *client; } r = { s && !s->released ? R_SUCCESS : R_INVALID_PARAMETERS, client };
    if (s) s->released = 1;
    enqueue(cb, &r, sizeof r, 0);
}

typedef struct { void *client; int enabled, maxDuration; const char *url, *ctx; } video_params_t;
typedef struct { int apiVersion; const char *platformUrl; void *authDetails; const char *apiKey; const char *appToken; void *window; int reset; } activate_params_t;

EXPORT void torritro_Session_Activate(void *h, activate_params_t *p, void *client, cb_t cb)
{
    session_t *s = as_session(h);
    struct { int result; void *client; int selected; } r = { R_SUCCESS, client, 0 };
    if (!s || s->released || !p) r.result = R_INVALID_PARAMETERS;
    else if (!p->apiKey || !*p->apiKey) r.result = R_INVALID_AUTH; /* no key: activation refused */
    enqueue(cb, &r, sizeof r, 0);
    if (r.result != R_SUCCESS) return;

    char buf[256];
    s->activated = 1;
    snprintf(buf, sizeof buf, "local-token-%u", ++g_counter); free(s->token); s->token = strdup(buf);
    snprintf(buf, sizeof buf, "ctx-%u", ++g_counter); free(s->context_id); s->context_id = strdup(buf);

    struct { void *client; int canCreate, canPlay; } consent = { 0, 1, 1 };
    notify(s, N_CONSENT, &consent, sizeof consent, NULL, 0, 0);
    snprintf(buf, sizeof buf, "%s/video-upload-status", base_url());
    video_params_t video = { 0, 1, 60, NULL, NULL };
    const char *strs[2] = { buf, s->context_id };
    notify(s, N_VIDEOSTATE, &video, sizeof video, strs, 2, offsetof(video_params_t, url));
}

EXPORT const char *torritro_Session_TEMP_GetAuthToken(void *h) { session_t *s = as_session(h); return s ? s->token : NULL; }
EXPORT const char *torritro_Session_TEMP_GetLastHighlightUrl(void *h) { session_t *s = as_session(h); return s ? s->hl_url : NULL; }
EXPORT const char *torritro_Session_TEMP_GetLastHighlightId(void *h) { session_t *s = as_session(h); return s ? s->hl_id : NULL; }

EXPORT int torritro_Session_TEMP_AckVideoStateChange(void *h, const char *context)
{
    session_t *s = as_session(h);
    if (!s || !context || !s->context_id || strcmp(context, s->context_id)) return R_INVALID_PARAMETERS;
    return R_SUCCESS;
}

static uint64_t add_notify(void *h, int kind, void *client, cb_t fn)
{
    session_t *s = as_session(h);
    if (!s || !fn) return 0;
    notif_t *n = calloc(1, sizeof *n);
    n->id = g_next_notif++; n->kind = kind; n->s = s; n->client = client; n->fn = fn;
    notif_t **pp = &g_notifs; while (*pp) pp = &(*pp)->next; *pp = n; /* registration order */
    return n->id;
}

EXPORT uint64_t torritro_Session_AddNotifyTorritroSelected(void *h, void *p, void *c, cb_t f) { (void)p; return add_notify(h, N_SELECTED, c, f); }
EXPORT uint64_t torritro_Session_AddNotifyPauseGameRequest(void *h, void *p, void *c, cb_t f) { (void)p; return add_notify(h, N_PAUSE, c, f); }
EXPORT uint64_t torritro_Session_AddNotifyResumeGameRequest(void *h, void *p, void *c, cb_t f) { (void)p; return add_notify(h, N_RESUME, c, f); }
EXPORT uint64_t torritro_Session_AddNotifyBackToMenuRequest(void *h, void *p, void *c, cb_t f) { (void)p; return add_notify(h, N_BACKTOMENU, c, f); }
EXPORT uint64_t torritro_Session_AddNotifyRoomReady(void *h, void *p, void *c, cb_t f) { (void)p; return add_notify(h, N_ROOMREADY, c, f); }
EXPORT uint64_t torritro_Session_AddNotifyHighlight(void *h, void *p, void *c, cb_t f) { (void)p; return add_notify(h, N_HIGHLIGHT, c, f); }
EXPORT uint64_t torritro_Session_AddNotifyConsentUpdated(void *h, void *p, void *c, cb_t f) { (void)p; return add_notify(h, N_CONSENT, c, f); }
EXPORT uint64_t torritro_Session_AddNotifyVideoState(void *h, void *p, void *c, cb_t f) { (void)p; return add_notify(h, N_VIDEOSTATE, c, f); }

/* Stand-in only (no platform overlay here): the host or a test asks every session to pause (0),
   resume (1) or go back to the menu (2); delivered on the next tick. */
EXPORT int torritro_StandIn_SendRequest(int request)
{
    if (request < 0 || request > 2) return R_INVALID_PARAMETERS;
    struct { void *client; } p = { 0 };
    notify(NULL, N_PAUSE + request, &p, sizeof p, NULL, 0, 0);
    return R_SUCCESS;
}

static rec_t *new_recording(void)
{
    rec_t *r = calloc(1, sizeof *r);
    unsigned n = ++g_counter;
    snprintf(r->id, sizeof r->id, "%08x-%04x-4000-8000-%012llx", (unsigned)time(NULL), n & 0xffff, (unsigned long long)n);
    r->next_id = 1;
    r->next = g_recs; g_recs = r;
    return r;
}

typedef struct { int apiVersion; const char *roomId; const char *torritroId; } open_room_params_t;

EXPORT void torritro_Session_OpenRoom(void *h, open_room_params_t *p, void *client, cb_t cb)
{
    session_t *s = as_session(h);
    struct { int result; void *client; void *room; void *writer; } r = { R_SUCCESS, client, NULL, NULL };
    if (!s || !p) r.result = R_INVALID_PARAMETERS;
    else if (!s->activated || s->released) r.result = R_WRONG_STATE;
    if (r.result == R_SUCCESS) {
        room_t *room = track(calloc(1, sizeof *room));
        room->session = s;
        room->rec = new_recording();
        writer_t *w = track(calloc(1, sizeof *w));
        w->rec = room->rec;
        r.room = room; r.writer = w;
    }
    enqueue(cb, &r, sizeof r, 0);
    if (r.result == R_SUCCESS) {
        struct { void *client; void *room; } ready = { 0, r.room };
        notify(s, N_ROOMREADY, &ready, sizeof ready, NULL, 0, 0);
    }
}

EXPORT int torritro_Session_OpenGallery(void *h, void *params)
{
    (void)params;
    session_t *s = as_session(h);
    if (!s) return R_INVALID_PARAMETERS;
    if (!s->activated) return R_WRONG_STATE;
    rec_t *rec = g_recs;
    while (rec && !rec->played) rec = rec->next;
    if (!rec) return R_NOT_FOUND;
    struct { void *client; const char *id; } sel = { 0, NULL };
    const char *strs[1] = { rec->id };
    notify(s, N_SELECTED, &sel, sizeof sel, strs, 1, sizeof(void *));
    return R_SUCCESS;
}

typedef struct { int apiVersion; const char *id; } get_params_t;
EXPORT void torritro_Session_GetTorritro(void *h, get_params_t *p, void *client, cb_t cb)
{
    session_t *s = as_session(h);
    struct { int result; void *client; void *reader; } r = { R_NOT_FOUND, client, NULL };
    if (!s || !p || !p->id) r.result = R_INVALID_PARAMETERS;
    else for (rec_t *rec = g_recs; rec; rec = rec->next)
        if (!strcasecmp(rec->id, p->id)) {
            reader_t *rd = track(calloc(1, sizeof *rd));
            rd->rec = rec; r.reader = rd; r.result = R_SUCCESS;
            break;
        }
    enqueue(cb, &r, sizeof r, 0);
}

/* ---- rooms and gameplay sessions ---- */
EXPORT void torritro_Room_Close(void *h, void *params, void *client, cb_t cb)
{
    (void)params;
    room_t *room = tracked(h) ? h : NULL;
    struct { int result; void *client; } r = { room && !room->closed ? R_SUCCESS : R_WRONG_STATE, client };
    if (room) room->closed = 1;
    enqueue(cb, &r, sizeof r, 0);
}

static gameplay_t *find_player(room_t *room, const char *player)
{
    for (gameplay_t *g = g_gameplays; g; g = g->next)
        if (g->room == room && !g->removed && !strcmp(g->player, player)) return g;
    return NULL;
}

static gameplay_t *find_any_player(room_t *room)
{
    for (gameplay_t *g = g_gameplays; g; g = g->next) if (g->room == room && !g->removed) return g;
    return NULL;
}

typedef struct { int apiVersion; const char *playerId; } player_params_t;
EXPORT void torritro_Room_AddPlayer(void *h, player_params_t *p, void *client, cb_t cb)
{
    room_t *room = tracked(h) ? h : NULL;
    struct { int result; void *client; void *gameplay; } r = { R_SUCCESS, client, NULL };
    if (!room || !p || !p->playerId || !*p->playerId) r.result = R_INVALID_PARAMETERS;
    else if (room->closed) r.result = R_WRONG_STATE;
    else {
        gameplay_t *g = find_player(room, p->playerId);
        if (!g) {
            g = calloc(1, sizeof *g); g->room = room; g->player = strdup(p->playerId);
            g->next = g_gameplays; g_gameplays = g;
        }
        if (!room->rec->player) room->rec->player = strdup(p->playerId);
        r.gameplay = g;
    }
    enqueue(cb, &r, sizeof r, 0);
}

EXPORT void torritro_Room_RemovePlayer(void *h, player_params_t *p, void *client, cb_t cb)
{
    room_t *room = tracked(h) ? h : NULL;
    struct { int result; void *client; } r = { R_SUCCESS, client };
    gameplay_t *g = room && p && p->playerId ? find_player(room, p->playerId) : NULL;
    if (!room || !p || !p->playerId) r.result = R_INVALID_PARAMETERS;
    else if (!g) r.result = R_NOT_FOUND;
    else { g->removed = 1; room->rec->frozen = !find_any_player(room); } /* the last player out ends the recording */
    enqueue(cb, &r, sizeof r, 0);
}

static gameplay_t *as_gameplay(void *h) { for (gameplay_t *g = g_gameplays; g; g = g->next) if (g == h && !g->removed) return g; return NULL; }

#pragma pack(push, 1)
typedef struct { int result; void *client; } packed_result_t;
typedef struct { int apiVersion; int isAborted; } end_params_t;
#pragma pack(pop)

EXPORT void torritro_GameplaySession_Begin(void *h, void *params, void *client, cb_t cb)
{
    (void)params;
    gameplay_t *g = as_gameplay(h);
    packed_result_t r = { R_SUCCESS, client };
    if (!g) r.result = R_INVALID_PARAMETERS;
    else if (g->begun || g->room->closed) r.result = R_WRONG_STATE;
    else g->begun = g->room->rec->played = 1;
    enqueue(cb, &r, sizeof r, 0);
}

EXPORT void torritro_GameplaySession_End(void *h, end_params_t *p, void *client, cb_t cb)
{
    gameplay_t *g = as_gameplay(h);
    packed_result_t r = { R_SUCCESS, client };
    if (!g || !p) r.result = R_INVALID_PARAMETERS;
    else if (!g->begun) r.result = R_WRONG_STATE;
    else g->begun = 0;
    if (g && r.result == R_SUCCESS) core_log(5, p->isAborted ? "[Core stand-in] gameplay aborted" : "[Core stand-in] gameplay ended");
    enqueue(cb, &r, sizeof r, 0);
}

EXPORT void torritro_Session_MarkHighlight(void *h, void *params, void *client, cb_t cb)
{
    (void)params;
    session_t *s = as_session(h);
    packed_result_t r = { R_SUCCESS, client };
    if (!s) r.result = R_INVALID_PARAMETERS;
    else if (!s->activated) r.result = R_WRONG_STATE;
    enqueue(cb, &r, sizeof r, 0);
    if (r.result != R_SUCCESS) return;
    char id[64], url[1024];
    snprintf(id, sizeof id, "highlight-%u", ++g_counter);
    snprintf(url, sizeof url, "%s/highlights/%s", base_url(), id);
    free(s->hl_id); s->hl_id = strdup(id);
    free(s->hl_url); s->hl_url = strdup(url);
    struct { void *client; const char *url, *id; } n = { 0, NULL, NULL };
    const char *strs[2] = { url, id };
    notify(s, N_HIGHLIGHT, &n, sizeof n, strs, 2, sizeof(void *));
}

/* ---- data writer ---- */
static obj_t *find_obj(rec_t *rec, uint32_t id)
{
    for (int i = 0; rec && i < rec->nobjs; i++) if (rec->objs[i]->id == id && rec->objs[i]->alive) return rec->objs[i];
    return NULL;
}

#pragma pack(push, 1)
typedef struct { int apiVersion; const char *type; } create_params_t;
typedef struct { int apiVersion; uint32_t id; } destroy_params_t;
typedef struct { int apiVersion; const char *player; const char *action; } action_params_t;
#pragma pack(pop)

EXPORT int torritro_DataWriter_SetSendSettings(void *h, void *p) { (void)p; return tracked(h) ? R_SUCCESS : R_INVALID_PARAMETERS; }
EXPORT int torritro_DataWriter_SetCurrent(void *h) { if (!tracked(h)) return R_INVALID_PARAMETERS; g_writer = h; return R_SUCCESS; }

EXPORT int torritro_DataWriter_CreateObject(void *h, create_params_t *p, uint32_t *id)
{
    writer_t *w = tracked(h) ? h : NULL;
    if (!w || !p || !p->type || !*p->type || !id) return R_INVALID_PARAMETERS;
    if (*id) { /* an id given: get that object */
        obj_t *o = find_obj(w->rec, *id);
        return o && !strcmp(o->type, p->type) ? R_SUCCESS : R_NOT_FOUND;
    }
    rec_t *rec = w->rec;
    rec->objs = realloc(rec->objs, (rec->nobjs + 1) * sizeof(obj_t *));
    obj_t *o = rec->objs[rec->nobjs++] = calloc(1, sizeof(obj_t));
    o->id = rec->next_id++; o->type = strdup(p->type); o->alive = 1;
    *id = o->id;
    return R_SUCCESS;
}

EXPORT int torritro_DataWriter_DestroyObject(void *h, destroy_params_t *p)
{
    writer_t *w = tracked(h) ? h : NULL;
    if (!w || !p) return R_INVALID_PARAMETERS;
    obj_t *o = find_obj(w->rec, p->id);
    if (!o) return R_NOT_FOUND;
    if (!w->rec->frozen) o->alive = 0; /* an ended recording keeps its objects for replays */
    if (w->cur == o) w->cur = NULL, w->comp = NULL;
    return R_SUCCESS;
}

EXPORT int torritro_DataWriter_SendAction(void *h, action_params_t *p)
{
    writer_t *w = tracked(h) ? h : NULL;
    if (!w || !p || !p->player || !p->action) return R_INVALID_PARAMETERS;
    w->rec->actions++;
    return R_SUCCESS;
}

EXPORT int torritro_DataWriter_EnterObject(uint32_t id)
{
    if (!g_writer || g_writer->cur) return 0;
    g_writer->cur = find_obj(g_writer->rec, id);
    return g_writer->cur != NULL;
}
EXPORT int torritro_DataWriter_LeaveObject(void) { if (!g_writer || !g_writer->cur) return 0; g_writer->cur = NULL; g_writer->comp = NULL; return 1; }

static comp_t *get_comp(obj_t *o, const char *name, int create)
{
    for (int i = 0; i < o->ncomps; i++) if (!strcmp(o->comps[i]->name, name)) return o->comps[i];
    if (!create) return NULL;
    o->comps = realloc(o->comps, (o->ncomps + 1) * sizeof(comp_t *));
    comp_t *c = o->comps[o->ncomps++] = calloc(1, sizeof(comp_t));
    c->name = strdup(name);
    return c;
}

EXPORT int torritro_DataWriter_EnterComponent(const char *name)
{
    if (!g_writer || !g_writer->cur || g_writer->comp || !name || !*name) return 0;
    g_writer->comp = get_comp(g_writer->cur, name, 1);
    return 1;
}
EXPORT int torritro_DataWriter_LeaveComponent(void) { if (!g_writer || !g_writer->comp) return 0; g_writer->comp = NULL; return 1; }

EXPORT int torritro_DataWriter_SetPlayerBinding(const char *player)
{
    if (!g_writer || !g_writer->cur || !player) return 0;
    free(g_writer->cur->player); g_writer->cur->player = strdup(player);
    return 1;
}

/* Upserts an attribute in the entered component, else the entered object: the latest value wins. */
static attr_t *set_attr(const char *name, int type)
{
    if (!g_writer || !g_writer->cur || !name || !*name) return NULL;
    attrs_t *a = g_writer->comp ? &g_writer->comp->attrs : &g_writer->cur->attrs;
    for (int i = 0; i < a->count; i++)
        if (!strcmp(a->items[i].name, name)) { free(a->items[i].s); a->items[i].s = NULL; a->items[i].type = type; return &a->items[i]; }
    if (a->count == a->cap) { a->cap = a->cap ? a->cap * 2 : 8; a->items = realloc(a->items, a->cap * sizeof(attr_t)); }
    attr_t *at = &a->items[a->count++];
    memset(at, 0, sizeof *at); at->name = strdup(name); at->type = type;
    return at;
}

EXPORT int torritro_DataWriter_SetInt8(const char *n, int8_t v) { attr_t *a = set_attr(n, T_INT8); if (a) a->i = v; return a != NULL; }
EXPORT int torritro_DataWriter_SetInt16(const char *n, int16_t v) { attr_t *a = set_attr(n, T_INT16); if (a) a->i = v; return a != NULL; }
EXPORT int torritro_DataWriter_SetInt32(const char *n, int32_t v) { attr_t *a = set_attr(n, T_INT32); if (a) a->i = v; return a != NULL; }
EXPORT int torritro_DataWriter_SetInt64(const char *n, int64_t v) { attr_t *a = set_attr(n, T_INT64); if (a) a->i = v; return a != NULL; }
EXPORT int torritro_DataWriter_SetBool(const char *n, int v) { attr_t *a = set_attr(n, T_BOOL); if (a) a->i = v != 0; return a != NULL; }
EXPORT int torritro_DataWriter_SetFloat(const char *n, float v) { attr_t *a = set_attr(n, T_FLOAT); if (a) a->d = v; return a != NULL; }
EXPORT int torritro_DataWriter_SetDouble(const char *n, double v) { attr_t *a = set_attr(n, T_DOUBLE); if (a) a->d = v; return a != NULL; }
EXPORT int torritro_DataWriter_SetVec3Float(const char *n, const float *v) { if (!v) return 0; attr_t *a = set_attr(n, T_VEC3); if (a) memcpy(a->v, v, 3 * sizeof(float)); return a != NULL; }
EXPORT int torritro_DataWriter_SetVec4Float(const char *n, const float *v) { if (!v) return 0; attr_t *a = set_attr(n, T_VEC4); if (a) memcpy(a->v, v, 4 * sizeof(float)); return a != NULL; }
EXPORT int torritro_DataWriter_SetString(const char *n, const char *v) { if (!v) return 0; attr_t *a = set_attr(n, T_STRING); if (a) a->s = strdup(v); return a != NULL; }

/* ---- data reader ---- */
#pragma pack(push, 1)
typedef struct { int apiVersion; void *objects; uint32_t count; } objects_info_t;
typedef struct { void *client; const char *name; uint8_t type; } visit_params_t;
#pragma pack(pop)
typedef struct { int apiVersion; uint32_t id; const char *type; } object_info_t;
typedef struct { int apiVersion; const char *torritroId; const char *playerId; } reader_info_t;

static reader_t *as_reader(void *h) { return tracked(h) ? (reader_t *)h : NULL; }

EXPORT int torritro_DataReader_SetCurrent(void *h) { if (!as_reader(h)) return R_INVALID_PARAMETERS; g_reader = h; return R_SUCCESS; }

EXPORT int torritro_DataReader_GetObjectsInfo(void *h, void *params, void **out)
{
    (void)params;
    reader_t *r = as_reader(h);
    if (!r || !out) return R_INVALID_PARAMETERS;
    free(r->objs_info); /* the reader owns the last list it handed out */
    int n = 0;
    for (int i = 0; i < r->rec->nobjs; i++) n += r->rec->objs[i]->alive;
    objects_info_t *info = calloc(1, sizeof(objects_info_t) + n * sizeof(object_info_t));
    object_info_t *items = (object_info_t *)(info + 1);
    info->apiVersion = 1; info->objects = items; info->count = n;
    for (int i = 0, k = 0; i < r->rec->nobjs; i++)
        if (r->rec->objs[i]->alive) { items[k].apiVersion = 1; items[k].id = r->rec->objs[i]->id; items[k].type = r->rec->objs[i]->type; k++; }
    r->objs_info = info;
    *out = info;
    return R_SUCCESS;
}

EXPORT void torritro_DataReader_ObjectsInfoRelease(objects_info_t *info)
{
    if (g_reader && info && g_reader->objs_info && info->objects == (object_info_t *)((objects_info_t *)g_reader->objs_info + 1)) {
        free(g_reader->objs_info); g_reader->objs_info = NULL;
    }
}

EXPORT int torritro_DataReader_Release(void *h)
{
    reader_t *r = as_reader(h);
    if (!r) return R_INVALID_PARAMETERS;
    free(r->objs_info); r->objs_info = NULL;
    find_handle(r)->alive = 0;
    if (g_reader == r) g_reader = NULL;
    return R_SUCCESS;
}

EXPORT int torritro_DataReader_GetInfo(void *h, void *params, reader_info_t **out)
{
    (void)params;
    reader_t *r = as_reader(h);
    if (!r || !out) return R_INVALID_PARAMETERS;
    reader_info_t *info = calloc(1, sizeof *info);
    info->apiVersion = 1; info->torritroId = r->rec->id; info->playerId = r->rec->player;
    *out = info;
    return R_SUCCESS;
}
EXPORT void torritro_DataReader_ReleaseInfo(void **info) { if (info) { free(*info); *info = NULL; } }

/* Entered objects nest: each Enter pushes a context and its Leave returns to the one before. */
static context_t *top(void) { return g_reader && g_reader->depth ? &g_reader->stack[g_reader->depth - 1] : NULL; }

EXPORT int torritro_DataReader_EnterObject(uint32_t id)
{
    if (!g_reader || g_reader->depth == 8) return 0;
    obj_t *o = find_obj(g_reader->rec, id);
    if (!o) return 0;
    g_reader->stack[g_reader->depth++] = (context_t){ o, NULL };
    return 1;
}
EXPORT int torritro_DataReader_LeaveObject(void) { if (!top()) return 0; g_reader->depth--; return 1; }
EXPORT int torritro_DataReader_EnterComponent(const char *name)
{
    context_t *c = top();
    if (!c || !name) return 0;
    c->comp = get_comp(c->obj, name, 0);
    return c->comp != NULL;
}
EXPORT int torritro_DataReader_LeaveComponent(void) { context_t *c = top(); if (!c || !c->comp) return 0; c->comp = NULL; return 1; }

static attr_t *get_attr(const char *name)
{
    context_t *c = top();
    if (!c || !name) return NULL;
    attrs_t *a = c->comp ? &c->comp->attrs : &c->obj->attrs;
    for (int i = 0; i < a->count; i++) if (!strcmp(a->items[i].name, name)) return &a->items[i];
    return NULL;
}

static int is_int(int t) { return t >= T_INT8 && t <= 8; }

EXPORT int torritro_DataReader_GetInt32(const char *n, int32_t *v) { attr_t *a = get_attr(n); if (!a || !is_int(a->type)) return 0; *v = (int32_t)a->i; return 1; }
EXPORT int torritro_DataReader_GetFloat(const char *n, float *v) { attr_t *a = get_attr(n); if (!a || a->type != T_FLOAT) return 0; *v = (float)a->d; return 1; }
EXPORT int torritro_DataReader_GetDouble(const char *n, double *v) { attr_t *a = get_attr(n); if (!a || a->type != T_DOUBLE) return 0; *v = a->d; return 1; }
EXPORT int torritro_DataReader_GetBool(const char *n, int *v) { attr_t *a = get_attr(n); if (!a || a->type != T_BOOL) return 0; *v = (int)a->i; return 1; }
EXPORT int torritro_DataReader_GetVec3Float(const char *n, float *v) { attr_t *a = get_attr(n); if (!a || a->type != T_VEC3 || !v) return 0; memcpy(v, a->v, 3 * sizeof(float)); return 1; }
EXPORT int torritro_DataReader_GetVec4Float(const char *n, float *v) { attr_t *a = get_attr(n); if (!a || a->type != T_VEC4 || !v) return 0; memcpy(v, a->v, 4 * sizeof(float)); return 1; }
/* Size in bytes of a string attribute, the terminating zero included. */
EXPORT int torritro_DataReader_GetSize(const char *n, uint32_t *size) { attr_t *a = get_attr(n); if (!a || a->type != T_STRING) return 0; *size = (uint32_t)strlen(a->s) + 1; return 1; }
EXPORT int torritro_DataReader_GetString(const char *n, char *buf) { attr_t *a = get_attr(n); if (!a || a->type != T_STRING || !buf) return 0; strcpy(buf, a->s); return 1; }
EXPORT int torritro_DataReader_IsAttributeExists(const char *n, uint8_t *type) { attr_t *a = get_attr(n); if (!a) return 0; *type = (uint8_t)a->type; return 1; }

/* Visits the entered component, else the entered object (its attributes, then its components). */
EXPORT int torritro_DataReader_VisitAttributes(void *params, uint32_t *count, void *client, visit_cb_t cb)
{
    (void)params;
    context_t *ctx = top();
    if (!ctx || !cb) return R_WRONG_STATE;
    obj_t *o = ctx->obj; comp_t *c = ctx->comp;
    attrs_t *a = c ? &c->attrs : &o->attrs;
    int n = a->count, ncomps = c ? 0 : o->ncomps;
    uint32_t visited = 0;
    for (int i = 0; i < n + ncomps; i++) {
        visit_params_t p = { client, i < n ? a->items[i].name : o->comps[i - n]->name, (uint8_t)(i < n ? a->items[i].type : T_COMPONENT) };
        visited++;
        if (!cb(&p)) break;
    }
    if (count) *count = visited;
    return R_SUCCESS;
}

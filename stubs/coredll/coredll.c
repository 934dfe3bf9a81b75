/*
 * Stand-in for the Windows CE OS libraries that the code P/Invokes: coredll.dll, and under their
 * own names (copies of this library) aygshell.dll and WININET. Built by lib/SELVEREN.csproj with
 * gcc into libcoredll.so, which Mono finds beside SELVEREN.dll. Only the functions that parts 001
 * and 005 declare, each doing the plain thing a powered-on device with one soft keyboard does:
 * - named mutexes, events and semaphores shared between processes: POSIX shared memory per name,
 *   one robust process-shared lock and a futex counter for all waits; an open handle holds a
 *   shared file lock on its name, so "already exists" is exact and a killed process leaves
 *   nothing stale; a mutex whose owning thread died is handed on as WAIT_ABANDONED;
 * - the last error in errno on every return (Mono copies it into Marshal.GetLastWin32Error);
 * - special folders under the folder set by COREDLL_ROOT (default ~/.coredll), as on the device;
 * - power state "on", or "systemidle" once COREDLL_IDLE_TIMEOUT seconds pass with no idle timer
 *   reset; transitions posted to the message queues that asked for power notifications;
 * - a thread message queue per thread (PostQuitMessage reaches GetMessage); the soft input
 *   panel's changes are posted as WM_SETTINGCHANGE to the queues of this process;
 * - registry change notifications on Mono's file registry (CurrentUser in ~/.mono/registry, the
 *   other roots in MONO_REGISTRY_PATH when set) through inotify;
 * - AlphaBlend on the device contexts that Mono's Graphics.GetHdc gives (libgdiplus graphics).
 * What it can't give: window messages of Mono's own forms (they run through Mono's loop, not
 * these queues), the SIP state of other processes, windows other than the SIP button.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <linux/futex.h>
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/inotify.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <sys/syscall.h>
#include <time.h>
#include <unistd.h>

#define API __attribute__((visibility("default")))
typedef uint32_t DWORD;
typedef int32_t BOOL;
typedef uint16_t WCHAR;

enum {
    ERROR_SUCCESS = 0, ERROR_FILE_NOT_FOUND = 2, ERROR_INVALID_HANDLE = 6, ERROR_NOT_ENOUGH_MEMORY = 8,
    ERROR_INVALID_PARAMETER = 87, ERROR_INSUFFICIENT_BUFFER = 122, ERROR_ALREADY_EXISTS = 183,
    ERROR_NOT_OWNER = 288, ERROR_TOO_MANY_POSTS = 298, ERROR_TIMEOUT = 1460
};
#define WAIT_ABANDONED 0x80u
#define WAIT_TIMEOUT 258u
#define WAIT_FAILED 0xFFFFFFFFu
#define INFINITE 0xFFFFFFFFu
#define POWER_STATE_ON 0x00010000u
#define POWER_STATE_IDLE 0x00100000u
#define WM_QUIT 0x0012
#define WM_SETTINGCHANGE 0x001A
#define SPI_SETSIPINFO 224
#define SPI_SETCURRENTIM 226

static inline long ret(long value, int error) { errno = error; return value; }
static int64_t now_ns(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return (int64_t)t.tv_sec * 1000000000 + t.tv_nsec;
}
static pid_t my_tid(void) { return (pid_t)syscall(SYS_gettid); }

/* ---- one segment per user: the lock and the wake-up counter of every wait, the idle timer ---- */
struct global {
    uint32_t magic;
    uint32_t seq;
    pthread_mutex_t lock;
    int64_t last_activity;
};
#define GLOBAL_MAGIC 0xC0DE0001u
static struct global *G;
static pthread_once_t g_once = PTHREAD_ONCE_INIT;

static void g_setup(void)
{
    char name[64];
    snprintf(name, sizeof name, "/coredll.%u", (unsigned)getuid());
    int fd = shm_open(name, O_RDWR | O_CREAT | O_EXCL, 0600);
    int creator = fd >= 0;
    if (!creator) fd = shm_open(name, O_RDWR, 0600);
    if (creator && ftruncate(fd, sizeof *G) != 0) abort();
    struct stat st;
    for (int i = 0; !creator && i < 2000 && fstat(fd, &st) == 0 && st.st_size < (off_t)sizeof *G; i++) usleep(1000);
    G = mmap(NULL, sizeof *G, PROT_READ | PROT_WRITE, MAP_SHARED, fd, 0);
    close(fd);
    if (G == MAP_FAILED) abort();
    for (int i = 0; !creator && i < 2000 && __atomic_load_n(&G->magic, __ATOMIC_ACQUIRE) != GLOBAL_MAGIC; i++) usleep(1000);
    if (__atomic_load_n(&G->magic, __ATOMIC_ACQUIRE) != GLOBAL_MAGIC) {
        pthread_mutexattr_t a;
        pthread_mutexattr_init(&a);
        pthread_mutexattr_setpshared(&a, PTHREAD_PROCESS_SHARED);
        pthread_mutexattr_setrobust(&a, PTHREAD_MUTEX_ROBUST);
        pthread_mutex_init(&G->lock, &a);
        G->last_activity = now_ns();
        __atomic_store_n(&G->magic, GLOBAL_MAGIC, __ATOMIC_RELEASE);
    }
}
static void glock(void)
{
    pthread_once(&g_once, g_setup);
    if (pthread_mutex_lock(&G->lock) == EOWNERDEAD) pthread_mutex_consistent(&G->lock);
}
static void gunlock(void) { pthread_mutex_unlock(&G->lock); }
static void gnotify(void)
{
    __atomic_add_fetch(&G->seq, 1, __ATOMIC_SEQ_CST);
    syscall(SYS_futex, &G->seq, FUTEX_WAKE, INT_MAX, NULL, NULL, 0);
}
/* Called with the lock held; returns with it held. Sleeps until a change or at most slice_ms. */
static void gsleep(int64_t slice_ms)
{
    uint32_t seq = G->seq;
    struct timespec t = { slice_ms / 1000, (slice_ms % 1000) * 1000000 };
    gunlock();
    syscall(SYS_futex, &G->seq, FUTEX_WAIT, seq, &t, NULL, 0);
    glock();
}

/* ---- handles ---- */
enum kind { K_MUTEX = 1, K_EVENT, K_SEMAPHORE, K_MSGQ, K_POWERNOTIFY, K_POWERREQ, K_REGKEY, K_REGCHANGE };
struct state {                    /* in shared memory when named */
    uint32_t kind;
    int32_t manual, signaled;     /* event */
    uint32_t pulse_gen, pulse_tokens, waiters;
    int32_t owner_pid, owner_tid, recursion; /* mutex */
    int32_t count, max;           /* semaphore */
};
struct message { struct message *next; uint32_t size; unsigned char data[]; };
struct msgq { struct message *head, *tail; uint32_t count, max_count, max_size; };
struct record { struct record *next; uint32_t action; char *name; };
struct regchange { int fd, filter, subtree; char *root; struct { int wd; char *rel; } *watch; int nwatch; struct record *head; };
struct handle {
    uint64_t zero;                /* Mono also reads a WaitHandle.Handle: the first 8 bytes stay zero */
    uint32_t magic, kind;
    struct handle *next;
    struct state *st;
    int fd;                       /* named objects: the shared memory, holding this handle's lock */
    char *shm_name;
    struct msgq *q;
    struct handle *queue;         /* power notification: the queue it posts to */
    uint32_t filter;
    char *path;                   /* registry key: its folder */
    struct regchange *rc;
};
#define HANDLE_MAGIC 0x48414E44u
static pthread_mutex_t plock = PTHREAD_MUTEX_INITIALIZER;
static struct handle *handles;

static struct handle *new_handle(uint32_t kind)
{
    struct handle *h = calloc(1, sizeof *h);
    h->magic = HANDLE_MAGIC;
    h->kind = kind;
    h->fd = -1;
    pthread_mutex_lock(&plock);
    h->next = handles;
    handles = h;
    pthread_mutex_unlock(&plock);
    return h;
}
static struct handle *find(void *p, uint32_t kind)
{
    pthread_mutex_lock(&plock);
    struct handle *h = handles;
    while (h && (h != p || (kind && h->kind != kind))) h = h->next;
    pthread_mutex_unlock(&plock);
    return h;
}
static void free_handle(struct handle *h)
{
    pthread_mutex_lock(&plock);
    for (struct handle **p = &handles; *p; p = &(*p)->next)
        if (*p == h) { *p = h->next; break; }
    pthread_mutex_unlock(&plock);
    h->magic = 0;
    free(h->path);
    /* Not freed: Mono may still hold the pointer as a WaitHandle's handle (NamedMutex sets it, and
     * AbandonedNamedMutexException copies it), and reads its first 8 bytes, which must stay zero. */
}

static char *utf16_to_utf8(const WCHAR *s)
{
    size_t n = 0;
    while (s[n]) n++;
    char *out = malloc(n * 3 + 1), *o = out;
    for (size_t i = 0; i < n; i++) {
        unsigned c = s[i];
        if (c < 0x80) *o++ = (char)c;
        else if (c < 0x800) { *o++ = (char)(0xC0 | c >> 6); *o++ = (char)(0x80 | (c & 0x3F)); }
        else { *o++ = (char)(0xE0 | c >> 12); *o++ = (char)(0x80 | ((c >> 6) & 0x3F)); *o++ = (char)(0x80 | (c & 0x3F)); }
    }
    *o = 0;
    return out;
}

/* Opens or creates the named object; *existed tells which. NULL and errno on failure. */
static struct handle *open_named(const char *name, uint32_t kind, int *existed)
{
    char shm[256];
    int n = snprintf(shm, sizeof shm, "/coredll.%u.", (unsigned)getuid());
    for (const char *c = name; *c && n < (int)sizeof shm - 1; c++) shm[n++] = (*c == '/' || *c == '\\') ? '_' : *c;
    shm[n] = 0;
    glock();
    int fd = shm_open(shm, O_RDWR | O_CREAT, 0600);
    if (fd < 0) { gunlock(); errno = ERROR_INVALID_PARAMETER; return NULL; }
    *existed = flock(fd, LOCK_EX | LOCK_NB) != 0;
    if (!*existed && ftruncate(fd, sizeof(struct state)) != 0) { close(fd); gunlock(); errno = ERROR_NOT_ENOUGH_MEMORY; return NULL; }
    flock(fd, LOCK_SH);
    struct state *st = mmap(NULL, sizeof *st, PROT_READ | PROT_WRITE, MAP_SHARED, fd, 0);
    if (!*existed) { memset(st, 0, sizeof *st); st->kind = kind; }
    else if (st->kind != kind) { munmap(st, sizeof *st); close(fd); gunlock(); errno = ERROR_INVALID_HANDLE; return NULL; }
    struct handle *h = new_handle(kind);
    h->st = st;
    h->fd = fd;
    h->shm_name = strdup(shm);
    return h;   /* the lock is still held: the caller sets the state up and unlocks */
}

static struct handle *create_sync(uint32_t kind, const char *name, int *existed)
{
    *existed = 0;
    if (name && *name) return open_named(name, kind, existed);
    struct handle *h = new_handle(kind);
    h->st = calloc(1, sizeof *h->st);
    h->st->kind = kind;
    glock();
    return h;
}

static void poll_regchange(struct regchange *rc);

static int thread_alive(pid_t pid, pid_t tid)
{
    return syscall(SYS_tgkill, pid, tid, 0) == 0 || errno == EPERM;
}

/* With the lock held: -1 not signaled, 0 taken, 1 taken from a dead owner (abandoned). */
static int try_take(struct handle *h, uint32_t gen, int take)
{
    struct state *s = h->st;
    switch (h->kind) {
    case K_EVENT:
        if (s->signaled) { if (take && !s->manual) s->signaled = 0; return 0; }
        if (s->pulse_tokens && s->pulse_gen != gen) { if (take) s->pulse_tokens--; return 0; }
        return -1;
    case K_MUTEX:
        if (s->owner_tid && !(s->owner_pid == getpid() && s->owner_tid == my_tid())) {
            if (thread_alive(s->owner_pid, s->owner_tid)) return -1;
            if (take) { s->owner_pid = getpid(); s->owner_tid = my_tid(); s->recursion = 1; }
            return 1;
        }
        if (take) { s->owner_pid = getpid(); s->owner_tid = my_tid(); s->recursion++; }
        return 0;
    case K_SEMAPHORE:
        if (s->count <= 0) return -1;
        if (take) s->count--;
        return 0;
    case K_MSGQ:
        return h->q->count ? 0 : -1;
    case K_REGCHANGE:
        poll_regchange(h->rc);
        return h->rc->head ? 0 : -1;
    }
    return -1;
}

/* At exit Mono interrupts its background threads and waits for them to leave native code: once the
 * runtime is shutting down, a wait that would block fails instead, as an interrupted blocking call does. */
static int shutting_down(void)
{
    static int32_t (*is)(void);
    if (!is) is = (int32_t (*)(void))dlsym(RTLD_DEFAULT, "mono_runtime_is_shutting_down");
    return is && is();
}

static uint32_t wait_handles(DWORD count, void **list, BOOL all, DWORD ms)
{
    if (count == 0 || count > 64) return ret(WAIT_FAILED, ERROR_INVALID_PARAMETER);
    struct handle *h[64];
    uint32_t gen[64];
    for (DWORD i = 0; i < count; i++)
        if (!(h[i] = find(list[i], 0)) || !h[i]->st) return ret(WAIT_FAILED, ERROR_INVALID_HANDLE);
    int64_t deadline = ms == INFINITE ? INT64_MAX : now_ns() + (int64_t)ms * 1000000;
    uint32_t result;
    glock();
    for (DWORD i = 0; i < count; i++) { gen[i] = h[i]->st->pulse_gen; h[i]->st->waiters++; }
    for (;;) {
        int r = -1;
        DWORD i = 0;
        if (all) {
            int abandoned = 0, ready = 1;
            for (i = 0; i < count && ready; i++) ready = try_take(h[i], gen[i], 0) >= 0;
            if (ready) for (i = 0; i < count; i++) abandoned |= try_take(h[i], gen[i], 1) == 1;
            if (ready) { result = abandoned ? WAIT_ABANDONED : 0; break; }
        } else {
            for (i = 0; i < count && r < 0; i++) r = try_take(h[i], gen[i], 1);
            if (r >= 0) { result = (r == 1 ? WAIT_ABANDONED : 0) + i - 1; break; }
        }
        int64_t left = deadline - now_ns();
        if (left <= 0) { result = WAIT_TIMEOUT; break; }
        if (shutting_down()) { result = WAIT_FAILED; break; }
        gsleep(left > 50000000 ? 50 : left / 1000000 + 1);
    }
    for (DWORD i = 0; i < count; i++) h[i]->st->waiters--;
    gnotify();
    gunlock();
    return ret(result, 0);
}

API uint32_t WaitForSingleObject(void *h, DWORD ms) { return wait_handles(1, &h, 0, ms); }
API int32_t WaitForMultipleObjects(int32_t count, void **list, BOOL all, int32_t ms)
{
    return (int32_t)wait_handles((DWORD)count, list, all, (DWORD)ms);
}

API void *CreateMutex(void *attributes, BOOL owner, const char *name)
{
    int existed;
    struct handle *h = create_sync(K_MUTEX, name, &existed);
    if (!h) return (void *)ret(0, errno);
    if (owner && !existed) { h->st->owner_pid = getpid(); h->st->owner_tid = my_tid(); h->st->recursion = 1; }
    gunlock();
    return (void *)ret((long)h, existed ? ERROR_ALREADY_EXISTS : 0);
}

API BOOL ReleaseMutex(void *p)
{
    struct handle *h = find(p, K_MUTEX);
    if (!h) return ret(0, ERROR_INVALID_HANDLE);
    glock();
    struct state *s = h->st;
    int mine = s->owner_tid && s->owner_pid == getpid() && s->owner_tid == my_tid();
    if (mine && --s->recursion == 0) s->owner_pid = s->owner_tid = 0;
    gnotify();
    gunlock();
    return ret(mine, mine ? 0 : ERROR_NOT_OWNER);
}

/* The name arrives as the BSTR's UTF-16 characters (or NULL). */
API void *CreateEvent(void *attributes, BOOL manual, BOOL initial, const WCHAR *name)
{
    char *utf8 = name ? utf16_to_utf8(name) : NULL;
    int existed;
    struct handle *h = create_sync(K_EVENT, utf8, &existed);
    free(utf8);
    if (!h) return (void *)ret(0, errno);
    if (!existed) { h->st->manual = manual != 0; h->st->signaled = initial != 0; }
    gunlock();
    return (void *)ret((long)h, existed ? ERROR_ALREADY_EXISTS : 0);
}

API BOOL EventModify(void *p, DWORD func)
{
    struct handle *h = find(p, K_EVENT);
    if (!h || func < 1 || func > 3) return ret(0, h ? ERROR_INVALID_PARAMETER : ERROR_INVALID_HANDLE);
    glock();
    struct state *s = h->st;
    if (func == 3) s->signaled = 1;                       /* EVENT_SET */
    else s->signaled = 0;                                 /* EVENT_RESET, and after a pulse */
    if (func == 1 && s->waiters) { s->pulse_gen++; s->pulse_tokens = s->manual ? s->waiters : 1; }
    gnotify();
    gunlock();
    return ret(1, 0);
}

API void *CreateSemaphore(void *attributes, int32_t initial, int32_t maximum, const char *name)
{
    if (maximum <= 0 || initial < 0 || initial > maximum) return (void *)ret(0, ERROR_INVALID_PARAMETER);
    int existed;
    struct handle *h = create_sync(K_SEMAPHORE, name, &existed);
    if (!h) return (void *)ret(0, errno);
    if (!existed) { h->st->count = initial; h->st->max = maximum; }
    gunlock();
    return (void *)ret((long)h, existed ? ERROR_ALREADY_EXISTS : 0);
}

API BOOL ReleaseSemaphore(void *p, int32_t n, int32_t *previous)
{
    struct handle *h = find(p, K_SEMAPHORE);
    if (!h) return ret(0, ERROR_INVALID_HANDLE);
    glock();
    struct state *s = h->st;
    int ok = n > 0 && s->count + n <= s->max;
    if (previous) *previous = s->count;
    if (ok) s->count += n;
    gnotify();
    gunlock();
    return ret(ok, ok ? 0 : ERROR_TOO_MANY_POSTS);
}

static void close_msgq(struct handle *h);
static void close_regchange(struct handle *h);

API BOOL CloseHandle(void *p)
{
    struct handle *h = find(p, 0);
    if (!h) return ret(0, ERROR_INVALID_HANDLE);
    if (h->kind == K_MSGQ) { close_msgq(h); return ret(1, 0); }
    if (h->kind == K_REGCHANGE) { close_regchange(h); return ret(1, 0); }
    if (h->fd >= 0) {
        glock();
        /* The last handle anywhere takes the exclusive lock: the object goes away with it. */
        if (flock(h->fd, LOCK_EX | LOCK_NB) == 0) shm_unlink(h->shm_name);
        munmap(h->st, sizeof *h->st);
        close(h->fd);
        gunlock();
        free(h->shm_name);
    } else if (h->st) {
        glock();   /* a waiter of another thread may still look at it */
        gunlock();
        free(h->st);
    }
    free_handle(h);
    return ret(1, 0);
}

/* ---- message queues and power ---- */
struct msgq_options { DWORD dwSize, dwFlags, dwMaxMessages, cbMaxMessage; BOOL bReadAccess; };

API void *CreateMsgQueue(const char *name, struct msgq_options *o)
{
    if (!o || o->dwSize < sizeof *o) return (void *)ret(0, ERROR_INVALID_PARAMETER);
    struct handle *h = new_handle(K_MSGQ);
    h->st = calloc(1, sizeof *h->st);
    h->q = calloc(1, sizeof *h->q);
    h->q->max_count = o->dwMaxMessages ? o->dwMaxMessages : 1024;
    h->q->max_size = o->cbMaxMessage ? o->cbMaxMessage : 4096;
    return (void *)ret((long)h, 0);
}

static void post(struct handle *q, const void *data, uint32_t size)   /* lock held */
{
    struct msgq *m = q->q;
    if (m->count >= m->max_count || size > m->max_size) return;
    struct message *msg = malloc(sizeof *msg + size);
    msg->next = NULL;
    msg->size = size;
    memcpy(msg->data, data, size);
    if (m->tail) m->tail->next = msg; else m->head = msg;
    m->tail = msg;
    m->count++;
    gnotify();
}

API BOOL ReadMsgQueue(void *p, void *buffer, DWORD size, DWORD *read, int32_t ms, DWORD *flags)
{
    struct handle *h = find(p, K_MSGQ);
    if (!h) return ret(0, ERROR_INVALID_HANDLE);
    int64_t deadline = ms == -1 ? INT64_MAX : now_ns() + (int64_t)ms * 1000000;
    glock();
    while (!h->q->count && now_ns() < deadline) gsleep(50);
    struct message *m = h->q->head;
    int error = !m ? ERROR_TIMEOUT : m->size > size ? ERROR_INSUFFICIENT_BUFFER : 0;
    if (!error) {
        memcpy(buffer, m->data, m->size);
        if (read) *read = m->size;
        if (flags) *flags = 0;
        if (!(h->q->head = m->next)) h->q->tail = NULL;
        h->q->count--;
        free(m);
    }
    gunlock();
    return ret(!error, error);
}

static void close_msgq(struct handle *h)
{
    glock();
    pthread_mutex_lock(&plock);
    for (struct handle *n = handles; n; n = n->next)
        if (n->kind == K_POWERNOTIFY && n->queue == h) n->queue = NULL;
    pthread_mutex_unlock(&plock);
    while (h->q->head) { struct message *m = h->q->head; h->q->head = m->next; free(m); }
    gunlock();
    free(h->q);
    free(h->st);
    free_handle(h);
}

API BOOL CloseMsgQueue(void *p)
{
    struct handle *h = find(p, K_MSGQ);
    if (!h) return ret(0, ERROR_INVALID_HANDLE);
    close_msgq(h);
    return ret(1, 0);
}

static DWORD power_flags(void)   /* lock held */
{
    const char *t = getenv("COREDLL_IDLE_TIMEOUT");
    double seconds = t ? atof(t) : 0;
    if (seconds > 0 && now_ns() - G->last_activity >= (int64_t)(seconds * 1e9)) return POWER_STATE_IDLE;
    return POWER_STATE_ON;
}
static const char *power_name(DWORD flags) { return flags == POWER_STATE_IDLE ? "systemidle" : "on"; }

static pthread_t power_thread;
static int power_thread_started;
static DWORD power_last;

static void *power_monitor(void *unused)
{
    glock();
    for (;;) {
        DWORD flags = power_flags();
        if (flags != power_last) {
            power_last = flags;
            /* POWER_BROADCAST: Message PBT_TRANSITION, Flags, Length, then the state name */
            unsigned char msg[64] = { 0 };
            const char *name = power_name(flags);
            DWORD head[3] = { 1, flags, (DWORD)(strlen(name) + 1) * 2 };
            memcpy(msg, head, sizeof head);
            for (size_t i = 0; name[i]; i++) msg[12 + 2 * i] = (unsigned char)name[i];
            pthread_mutex_lock(&plock);
            for (struct handle *n = handles; n; n = n->next)
                if (n->kind == K_POWERNOTIFY && n->queue && (n->filter & 1)) post(n->queue, msg, 12 + head[2]);
            pthread_mutex_unlock(&plock);
        }
        gsleep(100);
    }
    return unused;
}

API void *RequestPowerNotifications(void *queue, DWORD flags)
{
    struct handle *q = find(queue, K_MSGQ);
    if (!q) return (void *)ret(0, ERROR_INVALID_HANDLE);
    struct handle *h = new_handle(K_POWERNOTIFY);
    glock();
    h->queue = q;
    h->filter = flags;
    if (!power_thread_started) {
        Dl_info self;   /* the monitor runs until the process ends: Mono must not unload the library under it */
        if (dladdr((void *)power_monitor, &self)) dlopen(self.dli_fname, RTLD_NOW | RTLD_NODELETE);
        power_last = power_flags();
        power_thread_started = pthread_create(&power_thread, NULL, power_monitor, NULL) == 0;
        if (power_thread_started) pthread_detach(power_thread);
    }
    gunlock();
    return (void *)ret((long)h, 0);
}

API DWORD StopPowerNotifications(void *p)
{
    struct handle *h = find(p, K_POWERNOTIFY);
    if (!h) return ret(0, ERROR_INVALID_HANDLE);
    glock();
    free_handle(h);
    gunlock();
    return ret(1, 0);
}

API DWORD GetSystemPowerState(char *buffer, DWORD length, DWORD *flags)
{
    glock();
    DWORD f = power_flags();
    gunlock();
    if (buffer && length) snprintf(buffer, length, "%s", power_name(f));
    if (flags) *flags = f;
    return ret(ERROR_SUCCESS, 0);
}

API void SystemIdleTimerReset(void)
{
    glock();
    G->last_activity = now_ns();
    gnotify();
    gunlock();
    errno = 0;
}
API void SHIdleTimerReset(void) { SystemIdleTimerReset(); }

/* The device keeps what is asked of it; the handle stands for the requirement. */
API void *SetPowerRequirement(const char *device, int32_t state, DWORD flags, const char *name, uint64_t reserved)
{
    if (!device || state < -1 || state > 4) return (void *)ret(0, ERROR_INVALID_PARAMETER);
    return (void *)ret((long)new_handle(K_POWERREQ), 0);
}

/* ---- thread message queues ---- */
typedef struct { void *hwnd; uint32_t message; uintptr_t wParam; intptr_t lParam; uint32_t time; int32_t x, y; } MSG;
struct tqueue { struct tqueue *next; pid_t tid; int quit, quit_code, head, count; MSG msgs[64]; };
static struct tqueue *tqueues;

static struct tqueue *thread_queue(pid_t tid)   /* lock held */
{
    struct tqueue *t = tqueues;
    while (t && t->tid != tid) t = t->next;
    if (!t) { t = calloc(1, sizeof *t); t->tid = tid; t->next = tqueues; tqueues = t; }
    return t;
}

static void broadcast(uint32_t message, uintptr_t wParam)   /* lock held */
{
    thread_queue(my_tid());
    for (struct tqueue *t = tqueues; t; t = t->next) {
        if (t->count == 64) { t->head = (t->head + 1) % 64; t->count--; }
        MSG *m = &t->msgs[(t->head + t->count++) % 64];
        memset(m, 0, sizeof *m);
        m->message = message;
        m->wParam = wParam;
        m->time = (uint32_t)(now_ns() / 1000000);
    }
    gnotify();
}

static BOOL peek(MSG *out, int remove)   /* lock held */
{
    struct tqueue *t = thread_queue(my_tid());
    if (t->count) {
        *out = t->msgs[t->head];
        if (remove) { t->head = (t->head + 1) % 64; t->count--; }
        return 1;
    }
    if (t->quit) {
        memset(out, 0, sizeof *out);
        out->message = WM_QUIT;
        out->wParam = (uintptr_t)t->quit_code;
        if (remove) t->quit = 0;
        return 1;
    }
    return 0;
}

API BOOL GetMessage(MSG *msg, void *hwnd, uint32_t min, uint32_t max)
{
    glock();
    while (!peek(msg, 1)) gsleep(1000);
    gunlock();
    return ret(msg->message != WM_QUIT, 0);
}
API BOOL PeekMessage(MSG *msg, void *hwnd, uint32_t min, uint32_t max, uint32_t remove)
{
    glock();
    BOOL found = peek(msg, remove & 1);
    gunlock();
    return ret(found, 0);
}
API BOOL TranslateMessage(const MSG *msg) { return ret(0, 0); }      /* no key messages here */
API intptr_t DispatchMessage(const MSG *msg) { return ret(0, 0); }   /* no window procedures here */
API void PostQuitMessage(int32_t code)
{
    glock();
    struct tqueue *t = thread_queue(my_tid());
    t->quit = 1;
    t->quit_code = code;
    gnotify();
    gunlock();
    errno = 0;
}

/* ---- screen, soft input panel, SIP button ---- */
static int screen_w = 240, screen_h = 320;
static void screen(void)
{
    const char *s = getenv("COREDLL_SCREEN");   /* e.g. 480x640 */
    if (s) sscanf(s, "%dx%d", &screen_w, &screen_h);
}
static int scaled(int v) { screen(); return v * screen_w / 240; }

API int32_t GetSystemMetrics(int32_t index)
{
    screen();
    switch (index) {
    case 0: return ret(screen_w, 0);      /* SM_CXSCREEN */
    case 1: return ret(screen_h, 0);      /* SM_CYSCREEN */
    case 4: case 15: return ret(scaled(26), 0);   /* SM_CYCAPTION, SM_CYMENU */
    }
    return ret(0, 0);
}

typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { DWORD cbSize, fdwFlags; RECT rcVisibleDesktop, rcSipRect; DWORD dwImDataSize; void *pvImData; } SIPINFO;
typedef struct { uint32_t a; uint16_t b, c; uint8_t d[8]; } GUID;
static const GUID keyboard_im = { 0x5C1D0A8Eu, 0x3B2F, 0x4E61, { 0x9A, 0x17, 0x2C, 0x4D, 0x8E, 0x61, 0x03, 0xB5 } };
static DWORD sip_flags;
static GUID current_im = { 0x5C1D0A8Eu, 0x3B2F, 0x4E61, { 0x9A, 0x17, 0x2C, 0x4D, 0x8E, 0x61, 0x03, 0xB5 } };

API BOOL SipGetInfo(SIPINFO *info)
{
    if (!info || info->cbSize < offsetof(SIPINFO, pvImData)) return ret(0, ERROR_INVALID_PARAMETER);
    int bar = scaled(26), sip = scaled(80);
    info->fdwFlags = sip_flags | 2;   /* SIPF_DOCKED */
    info->rcSipRect = (RECT){ 0, screen_h - bar - sip, screen_w, screen_h - bar };
    info->rcVisibleDesktop = (RECT){ 0, bar, screen_w, screen_h - bar - ((sip_flags & 1) ? sip : 0) };
    return ret(1, 0);
}

API BOOL SipShowIM(DWORD flag)
{
    glock();
    DWORD old = sip_flags;
    sip_flags = flag & 1;
    if (old != sip_flags) broadcast(WM_SETTINGCHANGE, SPI_SETSIPINFO);
    gunlock();
    return ret(1, 0);
}

API BOOL SipGetCurrentIM(GUID *clsid)
{
    if (!clsid) return ret(0, ERROR_INVALID_PARAMETER);
    *clsid = current_im;
    return ret(1, 0);
}

API BOOL SipSetCurrentIM(const GUID *clsid)
{
    if (!clsid || memcmp(clsid, &keyboard_im, sizeof *clsid)) return ret(0, ERROR_INVALID_PARAMETER);
    glock();
    current_im = *clsid;
    broadcast(WM_SETTINGCHANGE, SPI_SETCURRENTIM);
    gunlock();
    return ret(1, 0);
}

/* IMENUMINFO: the name, then the CLSID; the device has one input method, the keyboard. */
API int32_t SipEnumIM(int32_t (*callback)(void *))
{
    if (!callback) return ret(0, ERROR_INVALID_PARAMETER);
    struct { WCHAR name[260]; GUID clsid; } info = { { 0 }, keyboard_im };
    const char *name = "Keyboard";
    for (int i = 0; name[i]; i++) info.name[i] = (WCHAR)name[i];
    callback(&info);
    return ret(1, 0);
}

struct window { uint64_t zero; int visible; struct window *child; };
static struct window sip_button_child = { 0, 1, NULL }, sip_button = { 0, 1, &sip_button_child };

API void *FindWindow(const char *a, const char *b)
{
    int match = (!a || !strcmp(a, "MS_SIPBUTTON")) && (!b || !strcmp(b, "MS_SIPBUTTON")) && (a || b);
    return (void *)ret(match ? (long)&sip_button : 0, 0);
}
API void *GetWindow(void *hwnd, DWORD cmd)
{
    if (hwnd != &sip_button && hwnd != &sip_button_child) return (void *)ret(0, ERROR_INVALID_HANDLE);
    return (void *)ret(cmd == 5 ? (long)((struct window *)hwnd)->child : 0, 0);   /* GW_CHILD */
}
API BOOL ShowWindow(void *hwnd, int32_t cmd)
{
    if (hwnd != &sip_button && hwnd != &sip_button_child) return ret(0, ERROR_INVALID_HANDLE);
    struct window *w = hwnd;
    int was = w->visible;
    w->visible = cmd != 0;   /* SW_HIDE */
    return ret(was, 0);
}

/* ---- system, module, network ---- */
typedef struct {
    uint16_t wProcessorArchitecture, wReserved;
    DWORD dwPageSize;
    void *lpMinimumApplicationAddress, *lpMaximumApplicationAddress;
    uintptr_t dwActiveProcessorMask;
    DWORD dwNumberOfProcessors, dwProcessorType, dwAllocationGranularity;
    uint16_t wProcessorLevel, wProcessorRevision;
} SYSTEM_INFO;

API void GetSystemInfo(SYSTEM_INFO *info)
{
    memset(info, 0, sizeof *info);
#if defined(__arm__) || defined(__aarch64__)
    info->wProcessorArchitecture = 5;   /* PROCESSOR_ARCHITECTURE_ARM */
#endif
    long cpus = sysconf(_SC_NPROCESSORS_ONLN);
    info->dwPageSize = (DWORD)sysconf(_SC_PAGESIZE);
    info->lpMinimumApplicationAddress = (void *)0x10000;
    info->lpMaximumApplicationAddress = (void *)0x7FFFFFFFFFFF;
    info->dwNumberOfProcessors = (DWORD)cpus;
    info->dwActiveProcessorMask = cpus >= 64 ? ~(uintptr_t)0 : ((uintptr_t)1 << cpus) - 1;
    info->dwAllocationGranularity = 0x10000;
    errno = 0;
}

/* The executable: Mono runs it as the first argument that names an .exe (else Mono itself). */
API int32_t GetModuleFileName(void *module, char *buffer, int32_t size)
{
    if (module || !buffer || size <= 0) return ret(0, ERROR_INVALID_PARAMETER);
    char args[8192], path[PATH_MAX] = "";
    int fd = open("/proc/self/cmdline", O_RDONLY);
    ssize_t n = fd >= 0 ? read(fd, args, sizeof args - 1) : -1;
    if (fd >= 0) close(fd);
    for (ssize_t i = 0; i < n; i += (ssize_t)strlen(args + i) + 1) {
        args[n] = 0;
        size_t len = strlen(args + i);
        if (i > 0 && len > 4 && !strcasecmp(args + i + len - 4, ".exe") && realpath(args + i, path)) break;
        path[0] = 0;
    }
    if (!path[0] && readlink("/proc/self/exe", path, sizeof path - 1) < 0) return ret(0, ERROR_FILE_NOT_FOUND);
    snprintf(buffer, (size_t)size, "%s", path);
    int32_t len = (int32_t)strlen(buffer);
    return ret(len, len < (int32_t)strlen(path) ? ERROR_INSUFFICIENT_BUFFER : 0);
}

/* Connected when the device has a default route. */
API BOOL InternetGetConnectedState(DWORD *flags, int32_t reserved)
{
    FILE *f = fopen("/proc/net/route", "r");
    char iface[64];
    unsigned dest, gw, rflags;
    int connected = 0;
    if (f && fscanf(f, "%*[^\n]\n") == 0)
        while (fscanf(f, "%63s %x %x %x %*[^\n]\n", iface, &dest, &gw, &rflags) == 4)
            if (dest == 0 && (rflags & 1)) connected = 1;
    if (f) fclose(f);
    if (flags) *flags = connected ? 0x2 : 0x20;   /* INTERNET_CONNECTION_LAN, else _OFFLINE */
    return ret(connected, 0);
}

/* ---- special folders ---- */
API BOOL SHGetSpecialFolderPath(void *owner, char *buffer, int32_t csidl, BOOL create)
{
    static const struct { int csidl; const char *path; } folders[] = {
        { 0, "/Windows/Desktop" }, { 2, "/Windows/Start Menu/Programs" }, { 5, "/My Documents" },
        { 6, "/Windows/Favorites" }, { 7, "/Windows/StartUp" }, { 8, "/Windows/Recent" },
        { 13, "/My Documents/My Music" }, { 14, "/My Documents/My Videos" }, { 16, "/Windows/Desktop" },
        { 20, "/Windows/Fonts" }, { 26, "/Application Data" }, { 36, "/Windows" },
        { 38, "/Program Files" }, { 39, "/My Documents/My Pictures" }, { 40, "" }
    };
    const char *sub = NULL;
    for (size_t i = 0; i < sizeof folders / sizeof *folders; i++)
        if (folders[i].csidl == csidl) sub = folders[i].path;
    if (!buffer || !sub) return ret(0, ERROR_INVALID_PARAMETER);
    char path[PATH_MAX];
    const char *root = getenv("COREDLL_ROOT"), *home = getenv("HOME");
    if (root && *root) snprintf(path, sizeof path, "%s%s", root, sub);
    else snprintf(path, sizeof path, "%s/.coredll%s", home ? home : "/tmp", sub);
    if (strlen(path) >= 255) return ret(0, ERROR_INSUFFICIENT_BUFFER);   /* callers pass 255 */
    if (create)
        for (char *c = path + 1;; c++)
            if (*c == '/' || !*c) {
                char end = *c;
                *c = 0;
                mkdir(path, 0755);
                if (!(*c = end)) break;
            }
    strcpy(buffer, path);
    return ret(1, 0);
}

/* ---- registry: Mono keeps each key as a folder (values in values.xml) ---- */
static char *registry_root(uintptr_t key)
{
    const char *names[] = { "ClassesRoot", "CurrentUser", "LocalMachine", "Users" };
    if (key < 0x80000000u || key > 0x80000003u) return NULL;
    const char *store = getenv("MONO_REGISTRY_PATH"), *home = getenv("HOME");
    char path[PATH_MAX];
    if (store && *store && key != 0x80000001u) snprintf(path, sizeof path, "%s/%s", store, names[key - 0x80000000u]);
    else if (key == 0x80000002u) snprintf(path, sizeof path, "/etc/mono/registry/LocalMachine");
    else snprintf(path, sizeof path, "%s/.mono/registry/%s", home ? home : "/tmp", names[key - 0x80000000u]);
    return strdup(path);
}

/* Finds each part of the key name among the folders, ignoring case as the registry does. */
static char *key_folder(const char *base, const char *sub)
{
    char path[PATH_MAX], part[256];
    snprintf(path, sizeof path, "%s", base);
    while (sub && *sub) {
        size_t n = strcspn(sub, "\\/");
        if (n && n < sizeof part) {
            memcpy(part, sub, n);
            part[n] = 0;
            DIR *d = opendir(path);
            struct dirent *e;
            int found = 0;
            while (d && (e = readdir(d)))
                if (!strcasecmp(e->d_name, part) && e->d_type == DT_DIR) {
                    size_t l = strlen(path);
                    snprintf(path + l, sizeof path - l, "/%s", e->d_name);
                    found = 1;
                    break;
                }
            if (d) closedir(d);
            if (!found) return NULL;
        }
        sub += n + (sub[n] != 0);
    }
    struct stat st;
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode) ? strdup(path) : NULL;
}

API int32_t RegOpenKeyEx(uintptr_t key, const char *sub, DWORD options, int32_t sam, void **result)
{
    struct handle *parent = find((void *)key, K_REGKEY);
    char *base = parent ? strdup(parent->path) : registry_root(key);
    if (!base || !result) { free(base); errno = ERROR_INVALID_HANDLE; return ERROR_INVALID_HANDLE; }
    char *path = key_folder(base, sub);
    free(base);
    if (!path) { *result = NULL; errno = ERROR_FILE_NOT_FOUND; return ERROR_FILE_NOT_FOUND; }
    struct handle *h = new_handle(K_REGKEY);
    h->path = path;
    *result = h;
    return ret(ERROR_SUCCESS, 0);
}

API int32_t RegCloseKey(void *p)
{
    struct handle *h = find(p, K_REGKEY);
    if (!h) { errno = ERROR_INVALID_HANDLE; return ERROR_INVALID_HANDLE; }
    free_handle(h);
    return ret(ERROR_SUCCESS, 0);
}

static void add_watch(struct regchange *rc, const char *rel)
{
    char path[PATH_MAX];
    snprintf(path, sizeof path, "%s%s%s", rc->root, *rel ? "/" : "", rel);
    int wd = inotify_add_watch(rc->fd, path, IN_CREATE | IN_DELETE | IN_MOVED_FROM | IN_MOVED_TO | IN_CLOSE_WRITE | IN_ONLYDIR);
    if (wd < 0) return;
    rc->watch = realloc(rc->watch, (size_t)(rc->nwatch + 1) * sizeof *rc->watch);
    rc->watch[rc->nwatch].wd = wd;
    rc->watch[rc->nwatch++].rel = strdup(rel);
    if (!rc->subtree) return;
    DIR *d = opendir(path);
    struct dirent *e;
    while (d && (e = readdir(d)))
        if (e->d_type == DT_DIR && e->d_name[0] != '.') {
            char child[PATH_MAX];
            snprintf(child, sizeof child, "%s%s%s", rel, *rel ? "/" : "", e->d_name);
            add_watch(rc, child);
        }
    if (d) closedir(d);
}

static void add_record(struct regchange *rc, uint32_t action, const char *name)
{
    struct record *r = calloc(1, sizeof *r), **end = &rc->head;
    r->action = action;
    r->name = strdup(name);
    for (char *c = r->name; *c; c++) if (*c == '/') *c = '\\';
    while (*end) end = &(*end)->next;
    *end = r;
}

/* Reads what inotify has; REG_NOTIFY_CHANGE_NAME (1) reports keys added and removed,
 * REG_NOTIFY_CHANGE_LAST_SET (4) keys whose values were written. */
static void poll_regchange(struct regchange *rc)
{
    char buf[4096] __attribute__((aligned(8)));
    ssize_t n;
    while ((n = read(rc->fd, buf, sizeof buf)) > 0)
        for (char *p = buf; p < buf + n; p += sizeof(struct inotify_event) + ((struct inotify_event *)p)->len) {
            struct inotify_event *e = (struct inotify_event *)p;
            const char *rel = NULL;
            for (int i = 0; i < rc->nwatch; i++) if (rc->watch[i].wd == e->wd) rel = rc->watch[i].rel;
            if (!rel || !e->len) continue;
            char name[PATH_MAX];
            snprintf(name, sizeof name, "%s%s%s", rel, *rel ? "/" : "", e->name);
            if (e->mask & IN_ISDIR) {
                int added = (e->mask & (IN_CREATE | IN_MOVED_TO)) != 0;
                if (added && rc->subtree) add_watch(rc, name);
                if (rc->filter & 1) add_record(rc, added ? 1 : 2, name);   /* added, removed */
            } else if (!strcmp(e->name, "values.xml") && (e->mask & (IN_CLOSE_WRITE | IN_MOVED_TO)) && (rc->filter & 4)) {
                add_record(rc, 3, rel);   /* modified */
            }
        }
}

API void *CeFindFirstRegChange(void *key, BOOL subtree, DWORD filter)
{
    struct handle *k = find(key, K_REGKEY);
    if (!k) return (void *)ret(-1, ERROR_INVALID_HANDLE);   /* INVALID_HANDLE_VALUE */
    struct regchange *rc = calloc(1, sizeof *rc);
    rc->fd = inotify_init1(IN_NONBLOCK | IN_CLOEXEC);
    rc->filter = (int)filter;
    rc->subtree = subtree != 0;
    rc->root = strdup(k->path);
    add_watch(rc, "");
    if (rc->fd < 0 || !rc->nwatch) {
        if (rc->fd >= 0) close(rc->fd);
        free(rc->root);
        free(rc);
        return (void *)ret(-1, ERROR_FILE_NOT_FOUND);
    }
    struct handle *h = new_handle(K_REGCHANGE);
    h->st = calloc(1, sizeof *h->st);
    h->rc = rc;
    return (void *)ret((long)h, 0);
}

API BOOL CeFindNextRegChange(void *p) { return ret(find(p, K_REGCHANGE) != NULL, find(p, K_REGCHANGE) ? 0 : ERROR_INVALID_HANDLE); }

static void close_regchange(struct handle *h)
{
    glock();
    struct regchange *rc = h->rc;
    close(rc->fd);
    while (rc->head) { struct record *r = rc->head; rc->head = r->next; free(r->name); free(r); }
    for (int i = 0; i < rc->nwatch; i++) free(rc->watch[i].rel);
    free(rc->watch);
    free(rc->root);
    free(rc);
    gunlock();
    free(h->st);
    free_handle(h);
}

API BOOL CeFindCloseRegChange(void *p)
{
    struct handle *h = find(p, K_REGCHANGE);
    if (!h) return ret(0, ERROR_INVALID_HANDLE);
    close_regchange(h);
    return ret(1, 0);
}

static uint32_t record_size(const struct record *r) { return (12 + 2 * (uint32_t)strlen(r->name) + 2 + 3) & ~3u; }

/* REG_NOTIFY_INFORMATION records: NextEntryOffset, Action, KeyNameLength (bytes), KeyName. */
API BOOL CeRegGetNotificationInfo(void *p, DWORD flags, void *buffer, DWORD size, DWORD *returned, DWORD *available)
{
    struct handle *h = find(p, K_REGCHANGE);
    if (!h) return ret(0, ERROR_INVALID_HANDLE);
    glock();
    struct regchange *rc = h->rc;
    poll_regchange(rc);
    DWORD used = 0, total = 0;
    unsigned char *out = buffer, *last = NULL;
    while (rc->head && buffer && used + record_size(rc->head) <= size) {
        struct record *r = rc->head;
        DWORD head[3] = { 0, r->action, 2 * (DWORD)strlen(r->name) };
        if (last) { DWORD next = (DWORD)(out + used - last); memcpy(last, &next, 4); }
        last = out + used;
        memset(last, 0, record_size(r));
        memcpy(last, head, sizeof head);
        for (size_t i = 0; r->name[i]; i++) last[12 + 2 * i] = (unsigned char)r->name[i];
        used += record_size(r);
        rc->head = r->next;
        free(r->name);
        free(r);
    }
    for (struct record *r = rc->head; r; r = r->next) total += record_size(r);
    gunlock();
    if (returned) *returned = used;
    if (available) *available = total;
    int too_small = buffer && size && !used && total;
    return ret(!too_small, too_small ? ERROR_INSUFFICIENT_BUFFER : 0);
}

/* ---- AlphaBlend: a device context from Mono's Graphics.GetHdc is libgdiplus' graphics, whose
 * second field is its cairo context; the blend runs on the pixels of the cairo target. ---- */
struct surface { unsigned char *data; int stride, width, height; void *target; };
static void *(*cairo_get_target_p)(void *);
static unsigned char *(*cairo_data_p)(void *);
static int (*cairo_int_p[3])(void *);
static void (*cairo_flush_p)(void *), (*cairo_dirty_p)(void *);

static int surface_of(void *hdc, struct surface *s)
{
    static void *lib;
    if (!lib && (lib = dlopen("libcairo.so.2", RTLD_NOW))) {
        cairo_get_target_p = (void *(*)(void *))dlsym(lib, "cairo_get_target");
        cairo_data_p = (unsigned char *(*)(void *))dlsym(lib, "cairo_image_surface_get_data");
        cairo_int_p[0] = (int (*)(void *))dlsym(lib, "cairo_image_surface_get_stride");
        cairo_int_p[1] = (int (*)(void *))dlsym(lib, "cairo_image_surface_get_width");
        cairo_int_p[2] = (int (*)(void *))dlsym(lib, "cairo_image_surface_get_height");
        cairo_flush_p = (void (*)(void *))dlsym(lib, "cairo_surface_flush");
        cairo_dirty_p = (void (*)(void *))dlsym(lib, "cairo_surface_mark_dirty");
    }
    if (!hdc || !cairo_get_target_p || *(int *)hdc != 0) return 0;   /* backend 0: cairo */
    void *ct = ((void **)hdc)[1];
    if (!ct || !(s->target = cairo_get_target_p(ct))) return 0;
    cairo_flush_p(s->target);
    s->data = cairo_data_p(s->target);
    s->stride = cairo_int_p[0](s->target);
    s->width = cairo_int_p[1](s->target);
    s->height = cairo_int_p[2](s->target);
    return s->data != NULL;
}

API int32_t AlphaBlend(void *dst_dc, int32_t dx, int32_t dy, int32_t dw, int32_t dh,
                       void *src_dc, int32_t sx, int32_t sy, int32_t sw, int32_t sh, uint32_t blend)
{
    struct surface d, s;
    unsigned op = blend & 0xFF, constant = (blend >> 16) & 0xFF, per_pixel = (blend >> 24) & 1;
    if (op != 0 || dw <= 0 || dh <= 0 || sw <= 0 || sh <= 0) return ret(0, ERROR_INVALID_PARAMETER);
    if (!surface_of(dst_dc, &d) || !surface_of(src_dc, &s)) return ret(0, ERROR_INVALID_HANDLE);
    if (sx < 0 || sy < 0 || sx + sw > s.width || sy + sh > s.height) return ret(0, ERROR_INVALID_PARAMETER);
    for (int y = 0; y < dh; y++) {
        if (dy + y < 0 || dy + y >= d.height) continue;
        uint32_t *drow = (uint32_t *)(d.data + (size_t)(dy + y) * (size_t)d.stride);
        const uint32_t *srow = (const uint32_t *)(s.data + (size_t)(sy + y * sh / dh) * (size_t)s.stride);
        for (int x = 0; x < dw; x++) {
            if (dx + x < 0 || dx + x >= d.width) continue;
            uint32_t sp = srow[sx + x * sw / dw], dp = drow[dx + x], out = 0;
            /* premultiplied ARGB: dst = src * c + dst * (1 - srcAlpha * c) */
            unsigned sa = per_pixel ? (sp >> 24) * constant / 255 : constant;
            for (int shift = 0; shift < 32; shift += 8) {
                unsigned sc = ((sp >> shift) & 0xFF) * constant / 255, dc = (dp >> shift) & 0xFF;
                unsigned v = sc + dc * (255 - sa) / 255;
                out |= (v > 255 ? 255 : v) << shift;
            }
            drow[dx + x] = out;
        }
    }
    cairo_dirty_p(d.target);
    return ret(1, 0);
}

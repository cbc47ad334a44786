/*
 * Stand-in for the macOS system libraries (ApplicationServices/Accessibility, CoreFoundation,
 * CoreGraphics, QuartzCore, libSystem, Foundation) that the program P/Invokes. It answers as a
 * Mac on which no other application is open: the process is trusted for accessibility, no
 * element has focus (AX reads fail with "no value"), no other window is listed, sysctl gives
 * plain values of this machine, and NSUserName gives the current user.
 *
 * Objects handed out here (arrays, strings, elements) are registered, so a pointer that came
 * from elsewhere (for example a managed handle) is never read. The managed stand-in reads them
 * through MacStandIn_Describe.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <errno.h>
#include <unistd.h>
#include <pthread.h>
#include <pwd.h>
#include <sys/utsname.h>

enum { KIND_ARRAY = 1, KIND_STRING = 2, KIND_NUMBER = 3, KIND_ELEMENT = 4, KIND_OTHER = 5 };

typedef struct {
    int kind;
    int64_t count;  /* array: item count; number: value; element: pid (-1 for system wide) */
    void *data;     /* array: items; string: UTF-8 text */
} Obj;

#define MAX_OBJS 1024
static Obj *objs[MAX_OBJS];
static int nobjs;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static Obj *make(int kind, int64_t count, void *data) {
    Obj *o = NULL;
    pthread_mutex_lock(&lock);
    if (nobjs < MAX_OBJS) {
        o = calloc(1, sizeof(Obj));
        o->kind = kind; o->count = count; o->data = data;
        objs[nobjs++] = o;
    }
    pthread_mutex_unlock(&lock);
    return o;
}

static Obj *known(const void *p) {
    Obj *found = NULL;
    if (!p) return NULL;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < nobjs; i++) if (objs[i] == p) { found = objs[i]; break; }
    pthread_mutex_unlock(&lock);
    return found;
}

static Obj *empty_array(void) {
    static Obj *a;
    if (!a) a = make(KIND_ARRAY, 0, NULL);
    return a;
}

static Obj *element_for(int64_t pid) {
    Obj *found = NULL;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < nobjs; i++) if (objs[i]->kind == KIND_ELEMENT && objs[i]->count == pid) { found = objs[i]; break; }
    pthread_mutex_unlock(&lock);
    return found ? found : make(KIND_ELEMENT, pid, NULL);
}

/* Read by the managed stand-in: 1 and the object's parts when p was handed out here, else 0. */
int MacStandIn_Describe(const void *p, int *kind, int64_t *count, void **data) {
    Obj *o = known(p);
    if (!o) return 0;
    *kind = o->kind; *count = o->count; *data = o->data;
    return 1;
}

/* ---- Accessibility (ApplicationServices) ---- */

#define kAXErrorSuccess 0
#define kAXErrorFailure (-25200)
#define kAXErrorIllegalArgument (-25201)
#define kAXErrorInvalidUIElement (-25202)
#define kAXErrorNoValue (-25212)

int AXIsProcessTrustedWithOptions(const void *options) { (void)options; return 1; }
int AXIsProcessTrusted(void) { return 1; }
void *AXUIElementCreateSystemWide(void) { return element_for(-1); }
void *AXUIElementCreateApplication(int pid) { return element_for(pid); }

void AXUIElementCopyAttributeNames(const void *element, void **names) {
    (void)element;
    if (names) *names = empty_array();
}

int AXUIElementCopyAttributeValue(const void *element, const void *attribute, void **value) {
    (void)element; (void)attribute; (void)value;
    return kAXErrorNoValue;
}

int AXUIElementCopyAttributeValues(const void *element, const void *attribute, long index, long maxValues, void **values) {
    (void)element; (void)attribute; (void)index; (void)maxValues; (void)values;
    return kAXErrorNoValue;
}

int AXUIElementCopyParameterizedAttributeValue(const void *element, const void *attribute, const void *parameter, void **result) {
    (void)element; (void)attribute; (void)parameter; (void)result;
    return kAXErrorNoValue;
}

int AXUIElementCopyElementAtPosition(const void *application, float x, float y, void **element) {
    (void)application; (void)x; (void)y; (void)element;
    return kAXErrorNoValue;
}

int AXUIElementSetAttributeValue(const void *element, const void *attribute, const void *value) {
    (void)attribute; (void)value;
    return known(element) ? kAXErrorFailure : kAXErrorInvalidUIElement;
}

int AXUIElementPerformAction(const void *element, const void *action) {
    (void)action;
    return known(element) ? kAXErrorFailure : kAXErrorInvalidUIElement;
}

int AXUIElementSetMessagingTimeout(const void *element, float timeout) {
    (void)timeout;
    return known(element) ? kAXErrorSuccess : kAXErrorIllegalArgument;
}

int AXUIElementGetPid(const void *element, int *pid) {
    Obj *o = known(element);
    if (!o || o->kind != KIND_ELEMENT || o->count < 0) return kAXErrorInvalidUIElement;
    if (pid) *pid = (int)o->count;
    return kAXErrorSuccess;
}

typedef void (*AXObserverCallback)(void *observer, void *element, void *notification, void *refcon);

int AXObserverCreate(int pid, AXObserverCallback callback, void **observer) {
    (void)callback;
    if (!observer) return kAXErrorIllegalArgument;
    *observer = make(KIND_OTHER, pid, NULL);
    return *observer ? kAXErrorSuccess : kAXErrorFailure;
}

void *AXObserverGetRunLoopSource(const void *observer) {
    static Obj *source;
    (void)observer;
    if (!source) source = make(KIND_OTHER, 0, NULL);
    return source;
}

int AXObserverAddNotification(const void *observer, const void *element, const void *notification, void *refcon) {
    (void)element; (void)notification; (void)refcon;
    return known(observer) ? kAXErrorSuccess : kAXErrorIllegalArgument;
}

int AXObserverRemoveNotification(const void *observer, const void *element, const void *notification) {
    (void)element; (void)notification;
    return known(observer) ? kAXErrorSuccess : kAXErrorIllegalArgument;
}

/* An AX value is created (and kept) but never read back: AXValueGetValue reports failure. */
void *AXValueCreate(int type, const void *value) {
    static Obj *v;
    (void)type; (void)value;
    if (!v) v = make(KIND_OTHER, 0, NULL);
    return v;
}

int AXValueGetValue(const void *value, int type, void *out) {
    (void)value; (void)type; (void)out;
    return 0;
}

/* ---- CoreFoundation ---- */

long CFArrayGetCount(const void *array) {
    Obj *o = known(array);
    return o && o->kind == KIND_ARRAY ? (long)o->count : 0;
}

const void *CFArrayGetValueAtIndex(const void *array, long index) {
    Obj *o = known(array);
    if (!o || o->kind != KIND_ARRAY || index < 0 || index >= o->count) return NULL;
    return ((void **)o->data)[index];
}

long CFDataGetLength(const void *data) { (void)data; return 0; }
void CFDataGetBytes(const void *data, long location, long length, void *buffer) { (void)data; (void)location; (void)length; (void)buffer; }

/* Objects handed out here live for the whole process, so releasing does nothing. */
void *CFRelease(const void *cf) { (void)cf; return NULL; }
const void *CFRetain(const void *cf) { return cf; }

/* ---- CoreGraphics / QuartzCore ---- */

void CGEventPostToPid(int pid, const void *event) { (void)pid; (void)event; }
int64_t CGEventGetIntegerValueField(const void *event, int field) { (void)event; (void)field; return 0; }

/* No other window is on screen. */
void *CGWindowListCopyWindowInfo(uint32_t option, uint32_t relativeToWindow) {
    (void)option; (void)relativeToWindow;
    return empty_array();
}

/* ---- Foundation ---- */

void *NSUserName(void) {
    static Obj *name;
    if (!name) {
        const char *user = getenv("USER");
        if (!user || !*user) {
            struct passwd *pw = getpwuid(getuid());
            user = pw && pw->pw_name ? pw->pw_name : "user";
        }
        name = make(KIND_STRING, 0, strdup(user));
    }
    return name;
}

/* ---- libSystem: sysctlbyname ---- */

static void cpuinfo_value(const char *key, char *out, size_t outlen) {
    FILE *f = fopen("/proc/cpuinfo", "r");
    char line[512];
    out[0] = 0;
    if (!f) return;
    while (fgets(line, sizeof line, f)) {
        if (strncmp(line, key, strlen(key)) == 0) {
            char *colon = strchr(line, ':');
            if (colon) {
                colon++;
                while (*colon == ' ' || *colon == '\t') colon++;
                snprintf(out, outlen, "%s", colon);
                out[strcspn(out, "\n")] = 0;
            }
            break;
        }
    }
    fclose(f);
}

static int give_bytes(const void *value, size_t len, void *oldp, size_t *oldlenp) {
    if (!oldlenp) { errno = EINVAL; return -1; }
    if (!oldp) { *oldlenp = len; return 0; }
    if (*oldlenp < len) { errno = ENOMEM; return -1; }
    memcpy(oldp, value, len);
    *oldlenp = len;
    return 0;
}

static int give_int(int64_t v, void *oldp, size_t *oldlenp) {
    if (oldlenp && *oldlenp == sizeof(int32_t) && oldp) {
        int32_t small = (int32_t)v;
        return give_bytes(&small, sizeof small, oldp, oldlenp);
    }
    return give_bytes(&v, sizeof v, oldp, oldlenp);
}

int sysctlbyname(const char *name, void *oldp, size_t *oldlenp, void *newp, size_t newlen) {
    char buf[256];
    (void)newp; (void)newlen;
    if (!name) { errno = EINVAL; return -1; }
    if (strcmp(name, "machdep.cpu.brand_string") == 0) {
        cpuinfo_value("model name", buf, sizeof buf);
        if (!buf[0]) snprintf(buf, sizeof buf, "Unknown CPU");
        return give_bytes(buf, strlen(buf) + 1, oldp, oldlenp);
    }
    if (strcmp(name, "hw.machine") == 0 || strcmp(name, "hw.model") == 0) {
        struct utsname u;
        snprintf(buf, sizeof buf, "%s", uname(&u) == 0 ? u.machine : "unknown");
        return give_bytes(buf, strlen(buf) + 1, oldp, oldlenp);
    }
    if (strcmp(name, "kern.ostype") == 0) return give_bytes("Darwin", 7, oldp, oldlenp);
    if (strcmp(name, "kern.hostname") == 0) {
        if (gethostname(buf, sizeof buf) != 0) snprintf(buf, sizeof buf, "localhost");
        buf[sizeof buf - 1] = 0;
        return give_bytes(buf, strlen(buf) + 1, oldp, oldlenp);
    }
    if (strcmp(name, "hw.cpufrequency") == 0 || strcmp(name, "hw.cpufrequency_max") == 0) {
        cpuinfo_value("cpu MHz", buf, sizeof buf);
        double mhz = buf[0] ? atof(buf) : 0;
        return give_int((int64_t)(mhz * 1000000.0), oldp, oldlenp);
    }
    if (strcmp(name, "hw.memsize") == 0 || strcmp(name, "hw.physmem") == 0)
        return give_int((int64_t)sysconf(_SC_PHYS_PAGES) * (int64_t)sysconf(_SC_PAGESIZE), oldp, oldlenp);
    if (strcmp(name, "hw.ncpu") == 0 || strcmp(name, "hw.logicalcpu") == 0 || strcmp(name, "hw.physicalcpu") == 0 || strcmp(name, "hw.activecpu") == 0)
        return give_int((int64_t)sysconf(_SC_NPROCESSORS_ONLN), oldp, oldlenp);
    errno = ENOENT;
    return -1;
}

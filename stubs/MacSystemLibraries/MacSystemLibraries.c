/*
 * Stand-in for the macOS system libraries (ApplicationServices/Accessibility, CoreFoundation,
 * CoreGraphics, QuartzCore, libSystem, Foundation) that the program P/Invokes. It answers as a
 * Mac on which no other application is open: the process is trusted for accessibility, no
 * element has focus (AX reads fail with "no value"), no other window is listed, sysctl gives
 * plain values of this machine, and NSUserName gives the current user.
 *
 * MacStandIn_FocusTextField opens one other application with one window whose text area has the
 * keyboard focus (as a user clicking into a text editor); accessibility then reads and writes that
 * field (AXValue, AXSelectedTextRange, AXSelectedText, AXRole, ...) until MacStandIn_CloseTextField.
 * Strings and numbers the managed side passes in by handle are read through the reader it
 * registers with MacStandIn_SetHandleReader.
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

/* ---- Handles of the managed side ---- */

/* Writes the UTF-8 text of a managed object (string, number) into buf; returns its length, or -1. */
typedef int (*HandleReader)(const void *handle, char *buf, int buflen);
static HandleReader reader;

void MacStandIn_SetHandleReader(HandleReader r) { reader = r; }

/* The text of a string handed out here or of a managed object; the caller frees it. NULL if neither. */
static char *text_of(const void *p) {
    Obj *o = known(p);
    if (o && o->kind == KIND_STRING) return strdup(o->data ? (const char *)o->data : "");
    if (!p || !reader) return NULL;
    char small[256];
    int n = reader(p, small, sizeof small);
    if (n < 0) return NULL;
    if (n < (int)sizeof small) return strdup(small);
    char *big = malloc((size_t)n + 1);
    if (reader(p, big, n + 1) < 0) { free(big); return NULL; }
    return big;
}

/* Strings handed out for attribute values come from a ring of reused slots, so reads do not use up the table. */
#define RING 64
static Obj *string_ring[RING];
static int next_string;

static Obj *ring_string(const char *text) {
    Obj *o;
    pthread_mutex_lock(&lock);
    o = string_ring[next_string];
    pthread_mutex_unlock(&lock);
    if (!o) {
        o = make(KIND_STRING, 0, NULL);
        if (!o) return NULL;
    }
    pthread_mutex_lock(&lock);
    string_ring[next_string] = o;
    next_string = (next_string + 1) % RING;
    free(o->data);
    o->data = strdup(text ? text : "");
    pthread_mutex_unlock(&lock);
    return o;
}

/* ---- AX values (points, sizes, rects, ranges): a ring of reused slots ---- */

#define AXVALUE_MAGIC 0x41585641
typedef struct { int magic; int type; unsigned char bytes[32]; } AxValue;
static AxValue axvalues[RING];
static int next_axvalue;

static AxValue *axvalue_of(const void *p) {
    const char *c = (const char *)p, *base = (const char *)axvalues;
    if (c < base || c >= base + sizeof axvalues || (c - base) % sizeof(AxValue) != 0) return NULL;
    return ((const AxValue *)p)->magic == AXVALUE_MAGIC ? (AxValue *)p : NULL;
}

static size_t axvalue_size(int type) {
    switch (type) {
        case 1: case 2: return 2 * sizeof(double);  /* CGPoint, CGSize */
        case 3: return 4 * sizeof(double);          /* CGRect */
        case 4: return 2 * sizeof(int64_t);         /* CFRange */
        default: return 0;
    }
}

/* ---- Accessibility (ApplicationServices) ---- */

void *AXValueCreate(int type, const void *value);

#define kAXErrorSuccess 0
#define kAXErrorFailure (-25200)
#define kAXErrorIllegalArgument (-25201)
#define kAXErrorInvalidUIElement (-25202)
#define kAXErrorAttributeUnsupported (-25205)
#define kAXErrorNoValue (-25212)

/* The other application's text field: its app, window and text area, the text and the selection (UTF-16 units). */
#define FIELD_PID 4242
static int field_open;
static Obj *field_app, *field_window, *field_area;
static char *field_app_name, *field_text;
static int64_t sel_location, sel_length;

/* The UTF-16 length of UTF-8 text, and the byte offset of a UTF-16 position. */
static int64_t utf16_length(const char *s) {
    int64_t n = 0;
    for (const unsigned char *p = (const unsigned char *)s; *p; p++) {
        if ((*p & 0xC0) == 0x80) continue;
        n += (*p >= 0xF0) ? 2 : 1;
    }
    return n;
}

static size_t utf8_offset(const char *s, int64_t units) {
    const unsigned char *p = (const unsigned char *)s;
    int64_t n = 0;
    while (*p && n < units) {
        n += (*p >= 0xF0) ? 2 : 1;
        p++;
        while ((*p & 0xC0) == 0x80) p++;
    }
    return (size_t)(p - (const unsigned char *)s);
}

void MacStandIn_FocusTextField(const char *appName, const char *text) {
    pthread_mutex_lock(&lock);
    /* Another application than the last one has a window and text area of its own. */
    int other = field_app_name && strcmp(field_app_name, appName ? appName : "TextEdit") != 0;
    free(field_app_name); free(field_text);
    field_app_name = strdup(appName ? appName : "TextEdit");
    field_text = strdup(text ? text : "");
    sel_location = utf16_length(field_text); sel_length = 0;
    pthread_mutex_unlock(&lock);
    if (!field_app) field_app = element_for(FIELD_PID);
    if (!field_window || other) field_window = make(KIND_ELEMENT, FIELD_PID, (void *)"AXWindow");
    if (!field_area || other) field_area = make(KIND_ELEMENT, FIELD_PID, (void *)"AXTextArea");
    field_open = 1;
}

void MacStandIn_CloseTextField(void) { field_open = 0; }

static int give(void **value, Obj *o) {
    if (!value || !o) return kAXErrorFailure;
    *value = o;
    return kAXErrorSuccess;
}

static int copy_field_attribute(Obj *e, const char *name, void **value) {
    if (!field_open) return kAXErrorNoValue;
    if (e == field_app) {
        if (!strcmp(name, "AXFocusedUIElement")) return give(value, field_area);
        if (!strcmp(name, "AXFocusedWindow") || !strcmp(name, "AXMainWindow")) return give(value, field_window);
        if (!strcmp(name, "AXTitle")) return give(value, ring_string(field_app_name));
        if (!strcmp(name, "AXRole")) return give(value, ring_string("AXApplication"));
        return kAXErrorNoValue;
    }
    if (e == field_window) {
        if (!strcmp(name, "AXRole")) return give(value, ring_string("AXWindow"));
        if (!strcmp(name, "AXTitle")) return give(value, ring_string("Untitled"));
        if (!strcmp(name, "AXParent")) return give(value, field_app);
        return kAXErrorNoValue;
    }
    if (e == field_area) {
        if (!strcmp(name, "AXRole")) return give(value, ring_string("AXTextArea"));
        if (!strcmp(name, "AXValue")) {
            Obj *o;
            pthread_mutex_lock(&lock);
            char *copy = strdup(field_text);
            pthread_mutex_unlock(&lock);
            o = ring_string(copy);
            free(copy);
            return give(value, o);
        }
        if (!strcmp(name, "AXSelectedText")) {
            Obj *o;
            pthread_mutex_lock(&lock);
            size_t from = utf8_offset(field_text, sel_location);
            size_t to = from + utf8_offset(field_text + from, sel_length);
            char *part = strndup(field_text + from, to - from);
            pthread_mutex_unlock(&lock);
            o = ring_string(part);
            free(part);
            return give(value, o);
        }
        if (!strcmp(name, "AXSelectedTextRange")) {
            int64_t range[2] = { sel_location, sel_length };
            if (!value) return kAXErrorFailure;
            *value = AXValueCreate(4, range);
            return kAXErrorSuccess;
        }
        if (!strcmp(name, "AXTopLevelUIElement") || !strcmp(name, "AXWindow") || !strcmp(name, "AXParent")) return give(value, field_window);
        return kAXErrorNoValue;
    }
    return kAXErrorNoValue;
}

int AXIsProcessTrustedWithOptions(const void *options) { (void)options; return 1; }
int AXIsProcessTrusted(void) { return 1; }
void *AXUIElementCreateSystemWide(void) { return element_for(-1); }
void *AXUIElementCreateApplication(int pid) { return element_for(pid); }

void AXUIElementCopyAttributeNames(const void *element, void **names) {
    (void)element;
    if (names) *names = empty_array();
}

int AXUIElementCopyAttributeValue(const void *element, const void *attribute, void **value) {
    Obj *e = known(element);
    char *name;
    int result = kAXErrorNoValue;
    if (!e || e->kind != KIND_ELEMENT || !field_open) return e ? kAXErrorNoValue : kAXErrorInvalidUIElement;
    name = text_of(attribute);
    if (!name) return kAXErrorIllegalArgument;
    if (e->count == -1) {
        if (!strcmp(name, "AXFocusedApplication")) result = give(value, field_app);
        else if (!strcmp(name, "AXFocusedUIElement")) result = give(value, field_area);
    } else {
        result = copy_field_attribute(e, name, value);
    }
    free(name);
    return result;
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
    Obj *e = known(element);
    char *name;
    int result = kAXErrorFailure;
    if (!e) return kAXErrorInvalidUIElement;
    if (!field_open || (e != field_area && e != field_app && e != field_window)) return kAXErrorFailure;
    name = text_of(attribute);
    if (!name) return kAXErrorIllegalArgument;
    if (e == field_area && !strcmp(name, "AXValue")) {
        char *text = text_of(value);
        if (text) {
            pthread_mutex_lock(&lock);
            free(field_text);
            field_text = text;
            int64_t length = utf16_length(field_text);
            if (sel_location > length) sel_location = length;
            if (sel_location + sel_length > length) sel_length = length - sel_location;
            pthread_mutex_unlock(&lock);
            result = kAXErrorSuccess;
        }
    } else if (e == field_area && !strcmp(name, "AXSelectedTextRange")) {
        AxValue *v = axvalue_of(value);
        if (v && v->type == 4) {
            int64_t range[2];
            memcpy(range, v->bytes, sizeof range);
            pthread_mutex_lock(&lock);
            int64_t length = utf16_length(field_text);
            sel_location = range[0] < 0 ? 0 : (range[0] > length ? length : range[0]);
            sel_length = range[1] < 0 ? 0 : (sel_location + range[1] > length ? length - sel_location : range[1]);
            pthread_mutex_unlock(&lock);
            result = kAXErrorSuccess;
        } else result = kAXErrorIllegalArgument;
    } else if (!strcmp(name, "AXFocused") || !strcmp(name, "AXFrontmost") || !strcmp(name, "AXMain")) {
        result = kAXErrorSuccess;  /* it has the focus already */
    } else {
        result = kAXErrorAttributeUnsupported;
    }
    free(name);
    return result;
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

/* An AX value keeps a copy of the point, size, rect or range it was made from. */
void *AXValueCreate(int type, const void *value) {
    AxValue *v;
    size_t size = axvalue_size(type);
    pthread_mutex_lock(&lock);
    v = &axvalues[next_axvalue];
    next_axvalue = (next_axvalue + 1) % RING;
    memset(v, 0, sizeof *v);
    v->magic = AXVALUE_MAGIC; v->type = type;
    if (value && size) memcpy(v->bytes, value, size);
    pthread_mutex_unlock(&lock);
    return v;
}

int AXValueGetValue(const void *value, int type, void *out) {
    AxValue *v = axvalue_of(value);
    size_t size = axvalue_size(type);
    if (!v || v->type != type || !size || !out) return 0;
    memcpy(out, v->bytes, size);
    return 1;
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

/* Keyboard events live in a ring of slots that is reused, so they need no release. */
#define EVENT_MAGIC 0x45564e54
#define MAX_EVENTS 256
#define kCGKeyboardEventKeycode 9
typedef struct {
    int magic;
    int type;           /* 10 key down, 11 key up */
    int64_t keycode;
    uint64_t flags;
    uint16_t text[64];  /* the Unicode string the event types, if set */
    long textlen;
} Event;
static Event events[MAX_EVENTS];
static int next_event;

static Event *event_of(const void *p) {
    const char *c = (const char *)p, *base = (const char *)events;
    if (c < base || c >= base + sizeof events || (c - base) % sizeof(Event) != 0) return NULL;
    return ((const Event *)p)->magic == EVENT_MAGIC ? (Event *)p : NULL;
}

void *CGEventCreateKeyboardEvent(const void *source, uint16_t keycode, int keydown) {
    Event *e;
    (void)source;
    pthread_mutex_lock(&lock);
    e = &events[next_event];
    next_event = (next_event + 1) % MAX_EVENTS;
    memset(e, 0, sizeof *e);
    e->magic = EVENT_MAGIC; e->type = keydown ? 10 : 11; e->keycode = keycode;
    pthread_mutex_unlock(&lock);
    return e;
}

int CGEventGetType(const void *event) { Event *e = event_of(event); return e ? e->type : 0; }
uint64_t CGEventGetFlags(const void *event) { Event *e = event_of(event); return e ? e->flags : 0; }
void CGEventSetFlags(void *event, uint64_t flags) { Event *e = event_of(event); if (e) e->flags = flags; }

void CGEventKeyboardSetUnicodeString(void *event, long length, const uint16_t *text) {
    Event *e = event_of(event);
    if (!e || length < 0) return;
    if (length > 64) length = 64;
    memcpy(e->text, text, (size_t)length * sizeof(uint16_t));
    e->textlen = length;
}

void CGEventKeyboardGetUnicodeString(const void *event, long maxLength, long *actualLength, uint16_t *text) {
    Event *e = event_of(event);
    long n = e ? e->textlen : 0;
    if (n > maxLength) n = maxLength;
    if (e && text && n > 0) memcpy(text, e->text, (size_t)n * sizeof(uint16_t));
    if (actualLength) *actualLength = n;
}

/* Field 9 (kCGKeyboardEventKeycode) is the key code of a keyboard event; other fields read 0. */
int64_t CGEventGetIntegerValueField(const void *event, int field) {
    Event *e = event_of(event);
    return e && field == kCGKeyboardEventKeycode ? e->keycode : 0;
}

/* No other application is running, so an event posted to the system or a process reaches nobody. */
void CGEventPost(int tap, const void *event) { (void)tap; (void)event; }
void CGEventPostToPid(int pid, const void *event) { (void)pid; (void)event; }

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

/* ---- Start-up scene ---- */

/* MAC_STAND_IN_FOCUS names an application whose text field has the focus from the start (as
   MacStandIn_FocusTextField opens it), holding MAC_STAND_IN_FOCUS_TEXT, so that a program started
   from a shell finds it focused, for example a remote-desktop viewer ("Citrix Viewer"). */
__attribute__((constructor)) static void focus_from_environment(void) {
    const char *app = getenv("MAC_STAND_IN_FOCUS");
    if (app && *app) MacStandIn_FocusTextField(app, getenv("MAC_STAND_IN_FOCUS_TEXT"));
}

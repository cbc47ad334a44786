/*
 * Stand-in for the macOS system libraries (ApplicationServices/Accessibility, CoreFoundation,
 * CoreGraphics, QuartzCore, libSystem, Foundation) that the program P/Invokes. It answers as a
 * Mac on which no other application is open until one is opened: the process is trusted for
 * accessibility, no element has focus (AX reads fail with "no value"), no other window is listed,
 * sysctl gives plain values of this machine, and NSUserName gives the current user.
 *
 * MacStandIn_FocusTextField opens another application by name, or brings it back to the front, with
 * its own process id, window and text area, which has the keyboard focus (as a user clicking into a
 * text editor); accessibility then reads and writes that field (AXValue, AXSelectedTextRange,
 * AXSelectedText, AXRole, ...), and key events posted to the system type into it, until
 * MacStandIn_CloseTextField. MacStandIn_FocusProcessTextField does the same for an application that a
 * process of the caller stands for. This program itself is the focused application while the
 * managed side says so (one of its windows is key and it is active); the managed side answers for
 * its elements and hears when another application comes to the front (MacStandIn_SetSelfHandlers).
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
    int64_t token;  /* an element of this program: the managed side's token for it */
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
    for (int i = 0; i < nobjs; i++) if (objs[i]->kind == KIND_ELEMENT && objs[i]->count == pid && !objs[i]->data) { found = objs[i]; break; }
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

/*
 * The managed side answers for this program's own elements: the attribute of the element it knows
 * by token (0: the application) as -1 (none), 0 (an element: its token in *value), 1 (text: its
 * UTF-8 length in *value, written with a closing zero into buf when it fits) or 2 (a number in
 * *value). It hears when another application comes to the front.
 */
typedef int (*SelfReader)(int64_t token, const char *attribute, char *buf, int buflen, int64_t *value);
typedef void (*Activated)(int pid, const char *name);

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

/*
 * The other applications, each with its app, window and text area elements, the text and the
 * selection (UTF-16 units). One of them may be in front; this program is in front instead while
 * the managed side says so (one of its windows is key and it is active).
 */
#define MAX_APPS 32
#define FIRST_PID 4242
typedef struct {
    char *name, *text;
    int pid, open;
    Obj *app, *window, *area;
    int64_t sel_location, sel_length;
} App;
static App apps[MAX_APPS];
static int napps;
static App *front;

/* This program's own elements are answered by the managed side (see MacStandIn_SetSelfHandlers). */
static SelfReader self_reader;
static Activated activated;

static void focus_from_environment(void);

void MacStandIn_SetSelfHandlers(SelfReader r, Activated a) { self_reader = r; activated = a; focus_from_environment(); }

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

/*
 * The managed side's answer about one of this program's elements: -1 none, 0 an element (its token
 * in *value), 1 text (in *text, to be freed), 2 a number (in *value).
 */
static int self_answer(int64_t token, const char *name, char **text, int64_t *value) {
    char small[256];
    int kind;
    *text = NULL;
    if (!self_reader) return -1;
    kind = self_reader(token, name, small, sizeof small, value);
    if (kind != 1) return kind;
    if (*value < (int64_t)sizeof small) { *text = strdup(small); return 1; }
    *text = malloc((size_t)*value + 1);
    int64_t length = *value;
    if (self_reader(token, name, *text, (int)length + 1, value) != 1 || *value != length) { free(*text); *text = NULL; return -1; }
    return 1;
}

static int self_in_front(void) {
    char *text;
    int64_t value = 0;
    int kind = self_answer(0, "AXFrontmost", &text, &value);
    free(text);
    return kind == 2 && value != 0;
}

/* This program's element for a managed token (0 is the application itself). */
static const char self_mark[] = "self";

static Obj *self_element(int64_t token) {
    Obj *found = NULL;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < nobjs; i++)
        if (objs[i]->kind == KIND_ELEMENT && objs[i]->data == self_mark && objs[i]->token == token) { found = objs[i]; break; }
    pthread_mutex_unlock(&lock);
    if (!found && (found = make(KIND_ELEMENT, getpid(), (void *)self_mark))) found->token = token;
    return found;
}

static int is_self(const Obj *e) { return e && e->kind == KIND_ELEMENT && e->data == self_mark; }

static App *app_of(const Obj *e) {
    for (int i = 0; i < napps; i++)
        if (e == apps[i].app || e == apps[i].window || e == apps[i].area) return &apps[i];
    return NULL;
}

/* Brings an application to the front; the managed side hears of it (this program is inactive then). */
static void bring_to_front(App *a) {
    pthread_mutex_lock(&lock);
    a->open = 1;
    front = a;
    pthread_mutex_unlock(&lock);
    if (activated) activated(a->pid, a->name);
}

/*
 * Opens the application named appName, or brings it back to the front, with its own window and
 * text area, which has the keyboard focus. text (when not NULL) becomes the area's text, with the
 * caret at its end. pid > 0: the process (one the caller started) that stands for the application.
 */
void MacStandIn_FocusProcessTextField(const char *appName, const char *text, int pid) {
    const char *name = appName ? appName : "TextEdit";
    App *a = NULL;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < napps && !a; i++) if (!strcmp(apps[i].name, name)) a = &apps[i];
    if (!a && napps < MAX_APPS) {
        a = &apps[napps];
        a->name = strdup(name);
        a->text = strdup("");
        a->pid = FIRST_PID + napps;
        napps++;
    }
    if (a && pid > 0) a->pid = pid;
    if (a && text) {
        free(a->text);
        a->text = strdup(text);
        a->sel_location = utf16_length(a->text); a->sel_length = 0;
    }
    pthread_mutex_unlock(&lock);
    if (!a) return;
    if (!a->app) a->app = make(KIND_ELEMENT, a->pid, NULL);
    if (!a->window) a->window = make(KIND_ELEMENT, a->pid, (void *)"AXWindow");
    if (!a->area) a->area = make(KIND_ELEMENT, a->pid, (void *)"AXTextArea");
    if (!a->app || !a->window || !a->area) return;
    a->app->count = a->window->count = a->area->count = a->pid;
    bring_to_front(a);
}

void MacStandIn_FocusTextField(const char *appName, const char *text) { MacStandIn_FocusProcessTextField(appName, text, 0); }

/* Closes the application in front; no other application has the focus then. */
void MacStandIn_CloseTextField(void) {
    pthread_mutex_lock(&lock);
    if (front) front->open = 0;
    front = NULL;
    pthread_mutex_unlock(&lock);
}

static int give(void **value, Obj *o) {
    if (!value || !o) return kAXErrorFailure;
    *value = o;
    return kAXErrorSuccess;
}

static int copy_self_attribute(Obj *e, const char *name, void **value) {
    char *text;
    int64_t answer = 0;
    int kind = self_answer(e->token, name, &text, &answer), result = kAXErrorNoValue;
    if (kind == 0) result = give(value, self_element(answer));
    else if (kind == 1) result = give(value, ring_string(text));
    free(text);
    return result;
}

static int copy_field_attribute(App *a, Obj *e, const char *name, void **value) {
    if (!a->open) return kAXErrorNoValue;
    if (e == a->app) {
        if (!strcmp(name, "AXFocusedUIElement")) return give(value, a->area);
        if (!strcmp(name, "AXFocusedWindow") || !strcmp(name, "AXMainWindow")) return give(value, a->window);
        if (!strcmp(name, "AXTitle")) return give(value, ring_string(a->name));
        if (!strcmp(name, "AXRole")) return give(value, ring_string("AXApplication"));
        return kAXErrorNoValue;
    }
    if (e == a->window) {
        if (!strcmp(name, "AXRole")) return give(value, ring_string("AXWindow"));
        if (!strcmp(name, "AXTitle")) return give(value, ring_string("Untitled"));
        if (!strcmp(name, "AXParent")) return give(value, a->app);
        return kAXErrorNoValue;
    }
    if (e == a->area) {
        if (!strcmp(name, "AXRole")) return give(value, ring_string("AXTextArea"));
        if (!strcmp(name, "AXValue")) {
            Obj *o;
            pthread_mutex_lock(&lock);
            char *copy = strdup(a->text);
            pthread_mutex_unlock(&lock);
            o = ring_string(copy);
            free(copy);
            return give(value, o);
        }
        if (!strcmp(name, "AXSelectedText")) {
            Obj *o;
            pthread_mutex_lock(&lock);
            size_t from = utf8_offset(a->text, a->sel_location);
            size_t to = from + utf8_offset(a->text + from, a->sel_length);
            char *part = strndup(a->text + from, to - from);
            pthread_mutex_unlock(&lock);
            o = ring_string(part);
            free(part);
            return give(value, o);
        }
        if (!strcmp(name, "AXSelectedTextRange")) {
            int64_t range[2] = { a->sel_location, a->sel_length };
            if (!value) return kAXErrorFailure;
            *value = AXValueCreate(4, range);
            return kAXErrorSuccess;
        }
        if (!strcmp(name, "AXTopLevelUIElement") || !strcmp(name, "AXWindow") || !strcmp(name, "AXParent")) return give(value, a->window);
        return kAXErrorNoValue;
    }
    return kAXErrorNoValue;
}

int AXIsProcessTrustedWithOptions(const void *options) { (void)options; return 1; }
int AXIsProcessTrusted(void) { return 1; }
void *AXUIElementCreateSystemWide(void) { return element_for(-1); }

void *AXUIElementCreateApplication(int pid) {
    if (pid == getpid()) return self_element(0);
    for (int i = 0; i < napps; i++) if (apps[i].pid == pid && apps[i].app) return apps[i].app;
    return element_for(pid);
}

void AXUIElementCopyAttributeNames(const void *element, void **names) {
    (void)element;
    if (names) *names = empty_array();
}

int AXUIElementCopyAttributeValue(const void *element, const void *attribute, void **value) {
    Obj *e = known(element);
    App *a;
    char *name;
    int result = kAXErrorNoValue;
    if (!e || e->kind != KIND_ELEMENT) return e ? kAXErrorNoValue : kAXErrorInvalidUIElement;
    name = text_of(attribute);
    if (!name) return kAXErrorIllegalArgument;
    if (e->count == -1) {
        int self = self_in_front();
        App *f = front;
        if (!strcmp(name, "AXFocusedApplication")) result = self ? give(value, self_element(0)) : f ? give(value, f->app) : kAXErrorNoValue;
        else if (!strcmp(name, "AXFocusedUIElement")) result = self ? copy_self_attribute(self_element(0), name, value) : f ? give(value, f->area) : kAXErrorNoValue;
    } else if (is_self(e)) {
        result = copy_self_attribute(e, name, value);
    } else if ((a = app_of(e))) {
        result = copy_field_attribute(a, e, name, value);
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
    App *a = app_of(e);
    char *name;
    int result = kAXErrorFailure;
    if (!e) return kAXErrorInvalidUIElement;
    name = text_of(attribute);
    if (!name) return kAXErrorIllegalArgument;
    if (!strcmp(name, "AXFocused") || !strcmp(name, "AXFrontmost") || !strcmp(name, "AXMain")) {
        /* An element of another application brings it to the front; this program's have the focus already. */
        char *flag = text_of(value);
        int on = value && !(flag && (!strcmp(flag, "0") || !strcasecmp(flag, "false")));
        free(flag);
        if (a && on) bring_to_front(a);
        result = a || is_self(e) ? kAXErrorSuccess : kAXErrorFailure;
    } else if (!a || !a->open || e != a->area) {
        result = a || is_self(e) ? kAXErrorAttributeUnsupported : kAXErrorFailure;
    } else if (!strcmp(name, "AXValue")) {
        char *text = text_of(value);
        if (text) {
            pthread_mutex_lock(&lock);
            free(a->text);
            a->text = text;
            int64_t length = utf16_length(a->text);
            if (a->sel_location > length) a->sel_location = length;
            if (a->sel_location + a->sel_length > length) a->sel_length = length - a->sel_location;
            pthread_mutex_unlock(&lock);
            result = kAXErrorSuccess;
        }
    } else if (!strcmp(name, "AXSelectedTextRange")) {
        AxValue *v = axvalue_of(value);
        if (v && v->type == 4) {
            int64_t range[2];
            memcpy(range, v->bytes, sizeof range);
            pthread_mutex_lock(&lock);
            int64_t length = utf16_length(a->text);
            a->sel_location = range[0] < 0 ? 0 : (range[0] > length ? length : range[0]);
            a->sel_length = range[1] < 0 ? 0 : (a->sel_location + range[1] > length ? length - a->sel_location : range[1]);
            pthread_mutex_unlock(&lock);
            result = kAXErrorSuccess;
        } else result = kAXErrorIllegalArgument;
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

/*
 * A key typed into the text area of another application changes its text as a keyboard does: the
 * event's Unicode string, or else the character of its key (US layout, Shift for the upper one), is
 * typed over the selection; Return gives a line break, Tab a tab, Delete (backspace) and Forward
 * Delete remove the selection or one character before or after the caret. Key-up events, keys held
 * with Command or Control and the other keys change nothing.
 */
#define kCGEventFlagMaskShift 0x20000
#define kCGEventFlagMaskControl 0x40000
#define kCGEventFlagMaskCommand 0x100000
static const struct { int code; char plain, shifted; } key_chars[] = {
    {0,'a','A'}, {1,'s','S'}, {2,'d','D'}, {3,'f','F'}, {4,'h','H'}, {5,'g','G'}, {6,'z','Z'}, {7,'x','X'},
    {8,'c','C'}, {9,'v','V'}, {11,'b','B'}, {12,'q','Q'}, {13,'w','W'}, {14,'e','E'}, {15,'r','R'},
    {16,'y','Y'}, {17,'t','T'}, {18,'1','!'}, {19,'2','@'}, {20,'3','#'}, {21,'4','$'}, {22,'6','^'},
    {23,'5','%'}, {24,'=','+'}, {25,'9','('}, {26,'7','&'}, {27,'-','_'}, {28,'8','*'}, {29,'0',')'},
    {30,']','}'}, {31,'o','O'}, {32,'u','U'}, {33,'[','{'}, {34,'i','I'}, {35,'p','P'}, {37,'l','L'},
    {38,'j','J'}, {39,'\'','"'}, {40,'k','K'}, {41,';',':'}, {42,'\\','|'}, {43,',','<'}, {44,'/','?'},
    {45,'n','N'}, {46,'m','M'}, {47,'.','>'}, {49,' ',' '}, {50,'`','~'},
};

/* Replaces the UTF-16 range [from, to) of the application's text with ins; the caret follows it. */
static void replace_range(App *a, int64_t from, int64_t to, const char *ins) {
    size_t start = utf8_offset(a->text, from), end = utf8_offset(a->text, to), n = strlen(ins);
    char *text = malloc(strlen(a->text) - (end - start) + n + 1);
    memcpy(text, a->text, start);
    memcpy(text + start, ins, n);
    strcpy(text + start + n, a->text + end);
    free(a->text);
    a->text = text;
    a->sel_location = from + utf16_length(ins);
    a->sel_length = 0;
}

static void type_key(App *a, const Event *e) {
    char typed[4 * 64 + 1] = "";
    size_t n = 0;
    if (!a || !a->open || e->type != 10 || (e->flags & (kCGEventFlagMaskCommand | kCGEventFlagMaskControl))) return;
    for (long i = 0; i < e->textlen; i++) {  /* UTF-16 to UTF-8 */
        uint32_t c = e->text[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < e->textlen) c = 0x10000 + ((c - 0xD800) << 10) + (e->text[++i] - 0xDC00);
        if (c < 0x80) typed[n++] = (char)c;
        else if (c < 0x800) { typed[n++] = (char)(0xC0 | c >> 6); typed[n++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { typed[n++] = (char)(0xE0 | c >> 12); typed[n++] = (char)(0x80 | ((c >> 6) & 0x3F)); typed[n++] = (char)(0x80 | (c & 0x3F)); }
        else { typed[n++] = (char)(0xF0 | c >> 18); typed[n++] = (char)(0x80 | ((c >> 12) & 0x3F)); typed[n++] = (char)(0x80 | ((c >> 6) & 0x3F)); typed[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    typed[n] = 0;
    if (!n) {
        if (e->keycode == 36 || e->keycode == 76) strcpy(typed, "\n");
        else if (e->keycode == 48) strcpy(typed, "\t");
        for (size_t k = 0; k < sizeof key_chars / sizeof key_chars[0] && !typed[0]; k++)
            if (key_chars[k].code == e->keycode) typed[0] = (e->flags & kCGEventFlagMaskShift) ? key_chars[k].shifted : key_chars[k].plain;
    }
    pthread_mutex_lock(&lock);
    int64_t from = a->sel_location, to = a->sel_location + a->sel_length;
    if (typed[0]) {
        replace_range(a, from, to, typed);
    } else if ((e->keycode == 51 || e->keycode == 117) && from == to) {
        const char *caret = a->text + utf8_offset(a->text, from);
        if (e->keycode == 51 && from > 0) {
            const unsigned char *p = (const unsigned char *)caret;
            do p--; while ((*p & 0xC0) == 0x80);
            replace_range(a, from - (*p >= 0xF0 ? 2 : 1), to, "");
        } else if (e->keycode == 117 && *caret) {
            replace_range(a, from, to + ((unsigned char)*caret >= 0xF0 ? 2 : 1), "");
        }
    } else if (e->keycode == 51 || e->keycode == 117) {
        replace_range(a, from, to, "");
    }
    pthread_mutex_unlock(&lock);
}

/* An event posted to the system reaches the application in front (none when it is this program). */
void CGEventPost(int tap, const void *event) {
    Event *e = event_of(event);
    (void)tap;
    if (e && !self_in_front()) type_key(front, e);
}

void CGEventPostToPid(int pid, const void *event) {
    Event *e = event_of(event);
    for (int i = 0; i < napps && e; i++) if (apps[i].pid == pid) type_key(&apps[i], e);
}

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
   from a shell finds it focused, for example a remote-desktop viewer ("Citrix Viewer"). It comes to
   the front once the program has registered its handlers, so the program knows it is not in front. */
static void focus_from_environment(void) {
    const char *app = getenv("MAC_STAND_IN_FOCUS");
    if (app && *app) MacStandIn_FocusTextField(app, getenv("MAC_STAND_IN_FOCUS_TEXT"));
}

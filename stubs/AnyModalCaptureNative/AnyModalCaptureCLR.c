/*
 * Stand-in for the speech engine's native library AnyModalCaptureCLR, which the tree's P/Invoke
 * wrappers (Interop.AnyModalCaptureCLR) call and which is not part of the tree. It holds only what the program and its tests
 * reach: the server connection the factory constructs (it keeps the twelve strings it is given),
 * the reference counting every wrapper does, and the exception object through which a failure is
 * reported. Objects start with no reference; a wrapper's IncrementRef takes one and its
 * DecrementRef frees the object when the last one goes. Strings handed out are such objects too.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

enum { KIND_CONNECTION = 1, KIND_STRING = 2, KIND_EXCEPTION = 3 };

#define CONNECTION_FIELDS 12

typedef struct {
    int kind;
    int refs;
    char *text;                           /* string, exception: the text */
    char *fields[CONNECTION_FIELDS];      /* connection: the strings it was constructed with */
} Obj;

/* What a string getter fills: the owning object and the UTF-8 text (Interop.AnyModalCaptureCLR's SingleStringStruct). */
typedef struct {
    void *pRefObject;
    const char *pData;
} SingleStringStruct;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static char *copy(const char *s) {
    return strdup(s ? s : "");
}

static Obj *make(int kind, const char *text) {
    Obj *o = calloc(1, sizeof(Obj));
    o->kind = kind;
    o->text = text ? copy(text) : NULL;
    return o;
}

static void release(Obj *o) {
    free(o->text);
    for (int i = 0; i < CONNECTION_FIELDS; i++)
        free(o->fields[i]);
    free(o);
}

void RefObjectCLR_IncrementRef(void *self) {
    if (!self) return;
    pthread_mutex_lock(&lock);
    ((Obj *)self)->refs++;
    pthread_mutex_unlock(&lock);
}

void RefObjectCLR_DecrementRef(void *self) {
    if (!self) return;
    Obj *o = self;
    pthread_mutex_lock(&lock);
    int left = --o->refs;
    pthread_mutex_unlock(&lock);
    if (left <= 0)
        release(o);
}

void AmccException_GetMessage(void *self, SingleStringStruct *pValueInfo) {
    Obj *s = make(KIND_STRING, self ? ((Obj *)self)->text : "");
    pValueInfo->pRefObject = s;
    pValueInfo->pData = s->text;
}

/*
 * The fields, in the order of the arguments: base endpoint, user name, password, account, user
 * name, password, login URL and cookie for the web portal, client id, client secret, access token
 * and refresh token. A connection needs a base endpoint; without one the failure is reported
 * through pEx.
 */
void ServerConnectionFactory_ConstructServerConnection(const char *baseEndpoint, const char *userName, const char *password,
    const char *account, const char *userNameForMedWeb, const char *passwordForMedWeb, const char *loginUrlForMedWeb,
    const char *cookieForMedWeb, const char *clientId, const char *clientSecret, const char *accessToken,
    const char *refreshToken, void **pServConn, void **pEx) {
    if (!baseEndpoint) {
        *pEx = make(KIND_EXCEPTION, "A server connection needs a base endpoint.");
        return;
    }
    const char *values[CONNECTION_FIELDS] = { baseEndpoint, userName, password, account, userNameForMedWeb,
        passwordForMedWeb, loginUrlForMedWeb, cookieForMedWeb, clientId, clientSecret, accessToken, refreshToken };
    Obj *o = make(KIND_CONNECTION, NULL);
    for (int i = 0; i < CONNECTION_FIELDS; i++)
        o->fields[i] = copy(values[i]);
    *pServConn = o;
}

/* One of the connection's strings by its argument position (see above), as a string object. */
void ServerConnectionStandIn_GetString(void *self, int field, SingleStringStruct *pValue, void **pEx) {
    Obj *o = self;
    if (!o || o->kind != KIND_CONNECTION || field < 0 || field >= CONNECTION_FIELDS) {
        *pEx = make(KIND_EXCEPTION, "Not a server connection field.");
        return;
    }
    Obj *s = make(KIND_STRING, o->fields[field]);
    pValue->pRefObject = s;
    pValue->pData = s->text;
}

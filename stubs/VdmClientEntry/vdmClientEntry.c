/*
 * Stand-in for vdmClientEntry, the remote-desktop client's virtual-channel driver that WelreVan.VCC.Channels
 * (VdmClientEntryWrapper) calls and that is not part of the tree. A virtual channel is named by its
 * number (ChannelEnum: 1 client, 2 single sign-on, 3 audio) and the process id of the remote-desktop
 * viewer; here each such channel is a loopback TCP connection to the helper stand-in
 * (stubs/RemoteSessionHelper) on 127.0.0.1 at the port named by the environment variable
 * VDM_CLIENT_ENTRY_PORT, read at each connection attempt.
 *
 * VdmIsChannelReady connects a channel that is not connected yet; a connected channel is ready and
 * the result is the largest packet it carries. A new connection first sends its hello: the channel
 * number, the process id and that packet size (three 32-bit little-endian integers). After that each
 * write is one frame (a 16-bit little-endian length, then the bytes) and each read takes one frame,
 * so the reader gets the packets as they were written. Failures are reported through the log
 * callback.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdarg.h>
#include <errno.h>
#include <unistd.h>
#include <poll.h>
#include <pthread.h>
#include <arpa/inet.h>
#include <netinet/in.h>
#include <sys/socket.h>

enum { LOG_DEBUG = 0, LOG_INFO = 1, LOG_WARN = 2, LOG_ERROR = 3 };

/* The largest packet a channel carries, header included; VdmIsChannelReady gives it. */
#define PACKET_SIZE 4096
/* Ready codes below zero: the channel exists but is not connected; the channel number is unknown. */
#define NOT_CONNECTED (-1)
#define UNKNOWN_CHANNEL (-7)
/* How long one read waits for a packet before it reports that nothing arrived. */
#define READ_WAIT_MS 100
#define MAX_CONNECTIONS 64

typedef void (*LogCallback)(int level, const char *message);

typedef struct {
    int used;
    int channel;
    uint32_t procId;
    int fd;
} Connection;

static Connection connections[MAX_CONNECTIONS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static LogCallback logCallback;

static void report(int level, const char *format, ...) {
    char message[512];
    va_list args;
    va_start(args, format);
    vsnprintf(message, sizeof message, format, args);
    va_end(args);
    if (logCallback) logCallback(level, message);
}

void VdmSetLogCallback(LogCallback callback) { logCallback = callback; }

/* The connection's socket, or -1 when the channel is not connected. */
static int socket_of(int channel, uint32_t procId) {
    int fd = -1;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_CONNECTIONS; i++)
        if (connections[i].used && connections[i].channel == channel && connections[i].procId == procId) { fd = connections[i].fd; break; }
    pthread_mutex_unlock(&lock);
    return fd;
}

/* Forgets the connection on this socket and closes it. */
static void drop(int fd) {
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_CONNECTIONS; i++)
        if (connections[i].used && connections[i].fd == fd) connections[i].used = 0;
    pthread_mutex_unlock(&lock);
    close(fd);
}

static int send_all(int fd, const void *data, size_t length) {
    const char *p = data;
    while (length > 0) {
        ssize_t n = send(fd, p, length, MSG_NOSIGNAL);
        if (n < 0 && errno == EINTR) continue;
        if (n <= 0) return -1;
        p += n; length -= (size_t)n;
    }
    return 0;
}

/* 1 when all bytes came, 0 when the peer closed first, -1 on an error. */
static int receive_all(int fd, void *data, size_t length) {
    char *p = data;
    while (length > 0) {
        ssize_t n = recv(fd, p, length, 0);
        if (n < 0 && errno == EINTR) continue;
        if (n < 0) return -1;
        if (n == 0) return 0;
        p += n; length -= (size_t)n;
    }
    return 1;
}

static void put32(unsigned char *p, uint32_t v) {
    p[0] = v & 0xff; p[1] = (v >> 8) & 0xff; p[2] = (v >> 16) & 0xff; p[3] = (v >> 24) & 0xff;
}

static int helper_port(void) {
    const char *text = getenv("VDM_CLIENT_ENTRY_PORT");
    char *end;
    long port = text ? strtol(text, &end, 10) : 0;
    return (text && *text && !*end && port > 0 && port < 65536) ? (int)port : 0;
}

static int connect_channel(int channel, uint32_t procId) {
    int port = helper_port();
    if (!port) {
        report(LOG_WARN, "vdmClientEntry: channel %d of process %u not connected: VDM_CLIENT_ENTRY_PORT names no port", channel, procId);
        return NOT_CONNECTED;
    }
    int fd = socket(AF_INET, SOCK_STREAM | SOCK_CLOEXEC, 0);
    if (fd < 0) {
        report(LOG_ERROR, "vdmClientEntry: channel %d of process %u: socket: %s", channel, procId, strerror(errno));
        return NOT_CONNECTED;
    }
    struct sockaddr_in address;
    memset(&address, 0, sizeof address);
    address.sin_family = AF_INET;
    address.sin_port = htons((uint16_t)port);
    address.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    unsigned char hello[12];
    put32(hello, (uint32_t)channel);
    put32(hello + 4, procId);
    put32(hello + 8, PACKET_SIZE);
    if (connect(fd, (struct sockaddr *)&address, sizeof address) < 0 || send_all(fd, hello, sizeof hello) < 0) {
        report(LOG_WARN, "vdmClientEntry: channel %d of process %u cannot reach the helper at 127.0.0.1:%d: %s", channel, procId, port, strerror(errno));
        close(fd);
        return NOT_CONNECTED;
    }

    int added = 0;
    pthread_mutex_lock(&lock);
    int taken = 0;
    for (int i = 0; i < MAX_CONNECTIONS; i++)
        if (connections[i].used && connections[i].channel == channel && connections[i].procId == procId) taken = 1;
    for (int i = 0; i < MAX_CONNECTIONS && !taken && !added; i++)
        if (!connections[i].used) {
            connections[i].used = 1; connections[i].channel = channel; connections[i].procId = procId; connections[i].fd = fd;
            added = 1;
        }
    pthread_mutex_unlock(&lock);
    if (taken) {
        /* Another caller connected this channel meanwhile; its connection stays. */
        close(fd);
        return PACKET_SIZE;
    }
    if (!added) {
        report(LOG_ERROR, "vdmClientEntry: channel %d of process %u: too many channels", channel, procId);
        close(fd);
        return NOT_CONNECTED;
    }
    report(LOG_INFO, "vdmClientEntry: channel %d of process %u connected to the helper at 127.0.0.1:%d", channel, procId, port);
    return PACKET_SIZE;
}

int VdmIsChannelReady(int channel, uint32_t procId) {
    if (channel < 1 || channel > 3) return UNKNOWN_CHANNEL;
    if (socket_of(channel, procId) >= 0) return PACKET_SIZE;
    return connect_channel(channel, procId);
}

/* One packet into buffer, length holding its capacity and then the byte count; 0 bytes when none
   arrived within READ_WAIT_MS. False once the channel is not connected (the helper closed it). */
unsigned char VdmReadFromChannel(int channel, uint32_t procId, unsigned char *buffer, uint16_t *length) {
    int fd = socket_of(channel, procId);
    uint16_t capacity = *length;
    *length = 0;
    if (fd < 0) return 0;

    struct pollfd ready = { fd, POLLIN, 0 };
    int polled = poll(&ready, 1, READ_WAIT_MS);
    if (polled == 0 || (polled < 0 && errno == EINTR)) return 1;

    unsigned char header[2] = { 0, 0 };
    int got = polled < 0 ? -1 : receive_all(fd, header, sizeof header);
    size_t size = header[0] | (header[1] << 8);
    if (got > 0) got = receive_all(fd, buffer, size < capacity ? size : capacity);
    /* A packet larger than the reader's buffer is cut to it; the rest is read and dropped. */
    for (size_t rest = size > capacity ? size - capacity : 0; got > 0 && rest > 0; ) {
        unsigned char skip[256];
        size_t part = rest < sizeof skip ? rest : sizeof skip;
        got = receive_all(fd, skip, part);
        rest -= part;
    }
    if (got <= 0) {
        report(got == 0 ? LOG_INFO : LOG_WARN, "vdmClientEntry: channel %d of process %u closed by the helper%s%s",
              channel, procId, got == 0 ? "" : ": ", got == 0 ? "" : strerror(errno));
        drop(fd);
        return 0;
    }
    if (size > capacity)
        report(LOG_ERROR, "vdmClientEntry: channel %d of process %u: packet of %u bytes cut to %u", channel, procId, (unsigned)size, (unsigned)capacity);
    *length = (uint16_t)(size < capacity ? size : capacity);
    return 1;
}

/* Sends one packet; 0 (nothing queued) when sent, -1 when the channel is not connected or failed. */
int VdmWriteToChannel(int channel, uint32_t procId, const unsigned char *buffer, uint16_t length) {
    int fd = socket_of(channel, procId);
    if (fd < 0) {
        report(LOG_ERROR, "vdmClientEntry: channel %d of process %u is not connected", channel, procId);
        return -1;
    }
    unsigned char header[2] = { length & 0xff, (length >> 8) & 0xff };
    if (send_all(fd, header, sizeof header) < 0 || send_all(fd, buffer, length) < 0) {
        report(LOG_WARN, "vdmClientEntry: channel %d of process %u: send: %s", channel, procId, strerror(errno));
        drop(fd);
        return -1;
    }
    return 0;
}

/* Closes the channel's connections, of every process id. */
void VdmClientDisconnect(int channel) {
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_CONNECTIONS; i++)
        if (connections[i].used && connections[i].channel == channel) {
            connections[i].used = 0;
            shutdown(connections[i].fd, SHUT_RDWR);
            close(connections[i].fd);
        }
    pthread_mutex_unlock(&lock);
}

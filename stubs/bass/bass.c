/*
 * A stand-in for the native BASS audio library, exporting only the calls the player makes.
 * File streams decode with libsndfile (WAV, FLAC, OGG, MP3) to 32-bit float samples. Push
 * streams queue what StreamPutData gives them, and the "device" is a thread per playing stream
 * that consumes the queue in real time and plays nothing. The EQ effects and the volume are
 * applied to what it consumes, and when BASS_STUB_OUT names a file, that data (raw 32-bit float,
 * interleaved) is appended there.
 *
 * Build: gcc -O2 -shared -fPIC -o libbass.so bass.c -lsndfile -lpthread -lm
 */
#define _POSIX_C_SOURCE 200809L
#include <math.h>
#include <pthread.h>
#include <sndfile.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef uint32_t DWORD;
typedef uint64_t QWORD;
typedef int BOOL;

#define STREAM_DECODE 0x200000
#define STREAMPROC_PUSH ((void *)(intptr_t)-1)
#define POS_BYTE 0
#define ATTRIB_VOL 2
#define FX_DX8_PARAMEQ 7
#define ERROR_OK 0
#define ERROR_FILEOPEN 2
#define ERROR_STUB -1 /* every other failure: bad handle, bad parameter, unsupported call */

#define MAX_STREAMS 64
#define MAX_FX 16
#define MAX_CHANS 8
#define TICK_NS 10000000L
#define PI 3.14159265358979323846

typedef struct
{
    float fCenter, fBandwidth, fGain; /* Hz, semitones, dB */
} BASS_DX8_PARAMEQ;

typedef struct
{
    DWORD freq, chans, flags, ctype, origres, plugin, sample;
    const char *filename;
} BASS_CHANNELINFO;

/* A peaking EQ biquad (transposed direct form II) with state per channel. */
typedef struct
{
    DWORD id;
    double b0, b1, b2, a1, a2;
    double s[MAX_CHANS][2];
} Fx;

typedef struct
{
    int used;
    DWORD freq, chans, flags;
    SNDFILE *sf;             /* a file stream; NULL for a push stream */
    sf_count_t frames;
    float *queue;            /* a push stream's queued floats */
    size_t len, cap;
    float volume;
    Fx fx[MAX_FX];
    int nfx;
    DWORD nextfx;
    int playing;
    pthread_t thread;
} Stream;

static Stream streams[MAX_STREAMS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static __thread int error;

/* Stream handles are the table index + 1; FX handles are the stream handle << 16 | id. */
static Stream *get(DWORD handle)
{
    if (handle < 1 || handle > MAX_STREAMS || !streams[handle - 1].used)
        return NULL;
    return &streams[handle - 1];
}

static Stream *new_stream(void)
{
    for (int i = 0; i < MAX_STREAMS; i++)
        if (!streams[i].used)
        {
            Stream *s = &streams[i];
            memset(s, 0, sizeof *s);
            s->used = 1;
            s->volume = 1;
            return s;
        }
    return NULL;
}

static DWORD handle_of(Stream *s)
{
    return (DWORD)(s - streams) + 1;
}

/* Returns 0 with the error set, for the failure paths. */
static int fail(int code)
{
    error = code;
    return 0;
}

/* Sets the error for a BOOL result and returns it. */
static BOOL result(int ok)
{
    error = ok ? ERROR_OK : ERROR_STUB;
    return ok ? 1 : 0;
}

BOOL BASS_Init(int device, DWORD freq, DWORD flags, void *win, void *clsid)
{
    error = ERROR_OK;
    return 1;
}

BOOL BASS_Free(void)
{
    error = ERROR_OK;
    return 1;
}

int BASS_ErrorGetCode(void)
{
    return error;
}

DWORD BASS_StreamCreateFile(BOOL mem, const void *file, QWORD offset, QWORD length, DWORD flags)
{
    SF_INFO info = { 0 };
    SNDFILE *sf = mem ? NULL : sf_open((const char *)file, SFM_READ, &info);
    if (!sf)
        return fail(ERROR_FILEOPEN);
    pthread_mutex_lock(&lock);
    Stream *s = new_stream();
    if (s)
    {
        s->sf = sf;
        s->freq = info.samplerate;
        s->chans = info.channels;
        s->flags = flags;
        s->frames = info.frames;
    }
    pthread_mutex_unlock(&lock);
    if (!s)
    {
        sf_close(sf);
        return fail(ERROR_STUB);
    }
    error = ERROR_OK;
    return handle_of(s);
}

DWORD BASS_StreamCreate(DWORD freq, DWORD chans, DWORD flags, void *proc, void *user)
{
    if (proc != STREAMPROC_PUSH || freq == 0 || chans < 1 || chans > MAX_CHANS)
        return fail(ERROR_STUB);
    pthread_mutex_lock(&lock);
    Stream *s = new_stream();
    if (s)
    {
        s->freq = freq;
        s->chans = chans;
        s->flags = flags;
    }
    pthread_mutex_unlock(&lock);
    if (!s)
        return fail(ERROR_STUB);
    error = ERROR_OK;
    return handle_of(s);
}

BOOL BASS_StreamFree(DWORD handle)
{
    pthread_mutex_lock(&lock);
    Stream *s = get(handle);
    if (s && s->playing)
    {
        /* The device thread sees the flag on its next tick and ends. */
        s->playing = 0;
        pthread_mutex_unlock(&lock);
        pthread_join(s->thread, NULL);
        pthread_mutex_lock(&lock);
    }
    if (s)
    {
        if (s->sf)
            sf_close(s->sf);
        free(s->queue);
        s->used = 0;
    }
    pthread_mutex_unlock(&lock);
    return result(s != NULL);
}

/* Queues length bytes of floats and returns the bytes now queued. */
DWORD BASS_StreamPutData(DWORD handle, const void *buffer, DWORD length)
{
    size_t n = length / sizeof(float);
    DWORD queued = (DWORD)-1;
    pthread_mutex_lock(&lock);
    Stream *s = get(handle);
    if (s && !s->sf)
    {
        if (s->len + n > s->cap)
        {
            size_t cap = (s->len + n) * 2;
            float *q = realloc(s->queue, cap * sizeof(float));
            if (q)
            {
                s->queue = q;
                s->cap = cap;
            }
        }
        if (s->len + n <= s->cap)
        {
            memcpy(s->queue + s->len, buffer, n * sizeof(float));
            s->len += n;
            queued = (DWORD)(s->len * sizeof(float));
        }
    }
    pthread_mutex_unlock(&lock);
    error = queued == (DWORD)-1 ? ERROR_STUB : ERROR_OK;
    return queued;
}

QWORD BASS_ChannelGetLength(DWORD handle, DWORD mode)
{
    QWORD len = (QWORD)-1;
    pthread_mutex_lock(&lock);
    Stream *s = get(handle);
    if (s && s->sf && mode == POS_BYTE)
        len = (QWORD)s->frames * s->chans * sizeof(float);
    pthread_mutex_unlock(&lock);
    error = len == (QWORD)-1 ? ERROR_STUB : ERROR_OK;
    return len;
}

double BASS_ChannelBytes2Seconds(DWORD handle, QWORD pos)
{
    double secs = -1;
    pthread_mutex_lock(&lock);
    Stream *s = get(handle);
    if (s)
        secs = (double)pos / ((double)s->freq * s->chans * sizeof(float));
    pthread_mutex_unlock(&lock);
    error = s ? ERROR_OK : ERROR_STUB;
    return secs;
}

/* Rounds down to a whole frame. */
QWORD BASS_ChannelSeconds2Bytes(DWORD handle, double pos)
{
    QWORD bytes = (QWORD)-1;
    pthread_mutex_lock(&lock);
    Stream *s = get(handle);
    if (s)
        bytes = (QWORD)floor(pos * s->freq) * s->chans * sizeof(float);
    pthread_mutex_unlock(&lock);
    error = s ? ERROR_OK : ERROR_STUB;
    return bytes;
}

BOOL BASS_ChannelSetPosition(DWORD handle, QWORD pos, DWORD mode)
{
    int ok = 0;
    pthread_mutex_lock(&lock);
    Stream *s = get(handle);
    if (s && s->sf && mode == POS_BYTE)
        ok = sf_seek(s->sf, (sf_count_t)(pos / (s->chans * sizeof(float))), SEEK_SET) >= 0;
    pthread_mutex_unlock(&lock);
    return result(ok);
}

/* A file stream reads length bytes of floats (whole frames); length 0 on a push stream gives
   the bytes still queued. */
DWORD BASS_ChannelGetData(DWORD handle, void *buffer, DWORD length)
{
    DWORD got = (DWORD)-1;
    pthread_mutex_lock(&lock);
    Stream *s = get(handle);
    if (s && s->sf)
    {
        sf_count_t items = length / sizeof(float) / s->chans * s->chans;
        got = (DWORD)(sf_read_float(s->sf, buffer, items) * sizeof(float));
    }
    else if (s && length == 0)
        got = (DWORD)(s->len * sizeof(float));
    pthread_mutex_unlock(&lock);
    error = got == (DWORD)-1 ? ERROR_STUB : ERROR_OK;
    return got;
}

BOOL BASS_ChannelGetInfo(DWORD handle, BASS_CHANNELINFO *info)
{
    pthread_mutex_lock(&lock);
    Stream *s = get(handle);
    if (s)
    {
        memset(info, 0, sizeof *info);
        info->freq = s->freq;
        info->chans = s->chans;
        info->flags = s->flags;
    }
    pthread_mutex_unlock(&lock);
    return result(s != NULL);
}

/* Runs a chunk of frames through the effects in order, then the volume. */
static void process(Stream *s, float *p, size_t frames)
{
    for (int f = 0; f < s->nfx; f++)
    {
        Fx *fx = &s->fx[f];
        for (size_t i = 0; i < frames; i++)
            for (DWORD c = 0; c < s->chans; c++)
            {
                double x = p[i * s->chans + c], *st = fx->s[c];
                double y = fx->b0 * x + st[0];
                st[0] = fx->b1 * x - fx->a1 * y + st[1];
                st[1] = fx->b2 * x - fx->a2 * y;
                p[i * s->chans + c] = (float)y;
            }
    }
    for (size_t i = 0; i < frames * s->chans; i++)
        p[i] *= s->volume;
}

/* The device: every tick it consumes what the elapsed time has played. Frames that were due
   while the queue was empty count as silence and are not made up later. */
static void *device(void *arg)
{
    Stream *s = arg;
    const char *path = getenv("BASS_STUB_OUT");
    FILE *out = path && *path ? fopen(path, "ab") : NULL;
    struct timespec last, now, tick = { 0, TICK_NS };
    double due = 0;
    clock_gettime(CLOCK_MONOTONIC, &last);
    pthread_mutex_lock(&lock);
    while (s->playing)
    {
        pthread_mutex_unlock(&lock);
        nanosleep(&tick, NULL);
        pthread_mutex_lock(&lock);
        clock_gettime(CLOCK_MONOTONIC, &now);
        due += ((now.tv_sec - last.tv_sec) + (now.tv_nsec - last.tv_nsec) / 1e9) * s->freq;
        last = now;
        size_t frames = (size_t)due, have = s->len / s->chans;
        if (frames > have)
            frames = have;
        due -= floor(due);
        if (frames == 0)
            continue;
        size_t n = frames * s->chans;
        process(s, s->queue, frames);
        if (out)
        {
            fwrite(s->queue, sizeof(float), n, out);
            fflush(out);
        }
        memmove(s->queue, s->queue + n, (s->len - n) * sizeof(float));
        s->len -= n;
    }
    pthread_mutex_unlock(&lock);
    if (out)
        fclose(out);
    return NULL;
}

/* Starts the device consuming a push stream; restart clears its queue first. */
BOOL BASS_ChannelPlay(DWORD handle, BOOL restart)
{
    int ok = 0;
    pthread_mutex_lock(&lock);
    Stream *s = get(handle);
    if (s && !s->sf)
    {
        if (restart)
            s->len = 0;
        ok = 1;
        if (!s->playing)
        {
            s->playing = 1;
            if (pthread_create(&s->thread, NULL, device, s) != 0)
                ok = s->playing = 0;
        }
    }
    pthread_mutex_unlock(&lock);
    return result(ok);
}

BOOL BASS_ChannelSetAttribute(DWORD handle, DWORD attrib, float value)
{
    pthread_mutex_lock(&lock);
    Stream *s = get(handle);
    int ok = s && attrib == ATTRIB_VOL;
    if (ok)
        s->volume = value;
    pthread_mutex_unlock(&lock);
    return result(ok);
}

/* Adds a flat EQ effect after the others (priority is not used). */
DWORD BASS_ChannelSetFX(DWORD handle, DWORD type, int priority)
{
    DWORD fx = 0;
    pthread_mutex_lock(&lock);
    Stream *s = get(handle);
    if (s && type == FX_DX8_PARAMEQ && s->nfx < MAX_FX)
    {
        Fx *f = &s->fx[s->nfx++];
        memset(f, 0, sizeof *f);
        f->id = ++s->nextfx & 0xFFFF;
        f->b0 = 1;
        fx = handle << 16 | f->id;
    }
    pthread_mutex_unlock(&lock);
    error = fx ? ERROR_OK : ERROR_STUB;
    return fx;
}

/* Finds an effect by handle; the caller holds the lock. */
static Fx *get_fx(DWORD fx, Stream **owner)
{
    Stream *s = get(fx >> 16);
    for (int i = 0; s && i < s->nfx; i++)
        if (s->fx[i].id == (fx & 0xFFFF))
        {
            *owner = s;
            return &s->fx[i];
        }
    return NULL;
}

BOOL BASS_ChannelRemoveFX(DWORD handle, DWORD fx)
{
    Stream *s;
    pthread_mutex_lock(&lock);
    Fx *f = fx >> 16 == handle ? get_fx(fx, &s) : NULL;
    if (f)
    {
        memmove(f, f + 1, (size_t)(s->fx + s->nfx - (f + 1)) * sizeof *f);
        s->nfx--;
    }
    pthread_mutex_unlock(&lock);
    return result(f != NULL);
}

/* Sets an EQ band: the RBJ cookbook peaking EQ, bandwidth in octaves = fBandwidth / 12. The
   filter state is kept, so a change takes effect smoothly. */
BOOL BASS_FXSetParameters(DWORD fx, const BASS_DX8_PARAMEQ *p)
{
    Stream *s;
    pthread_mutex_lock(&lock);
    Fx *f = get_fx(fx, &s);
    if (f)
    {
        double A = pow(10, p->fGain / 40.0);
        double w0 = 2 * PI * p->fCenter / s->freq;
        double alpha = sin(w0) * sinh(log(2) / 2 * (p->fBandwidth / 12.0) * w0 / sin(w0));
        double a0 = 1 + alpha / A;
        f->b0 = (1 + alpha * A) / a0;
        f->b1 = -2 * cos(w0) / a0;
        f->b2 = (1 - alpha * A) / a0;
        f->a1 = f->b1;
        f->a2 = (1 - alpha / A) / a0;
    }
    pthread_mutex_unlock(&lock);
    return result(f != NULL);
}

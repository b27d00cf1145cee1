/*
 * Stand-in for the DUALi RFID reader and its vendor library DualCardDll, for running the
 * program and its tests where neither can be had. Not the vendor's code: only the calls that
 * LowLevelAPI declares, acting on a MIFARE 1K card image.
 *
 * Each port opened by DE_InitPort is a reader of its own. Its card is the 1024-byte image file
 * (64 blocks of 16 bytes) named by DUALCARD_FILE when the port was opened: the card is on the
 * reader while the file exists. An empty file is a new blank card. The image is written back
 * in place after each DEA_Write, so the file is never seen cut short.
 *
 * Build: gcc -shared -fPIC -o stubs/libDualCardDll.so stubs/DualCardDll.c
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define PORTS 256

struct reader {
    char path[4096];
    unsigned char image[1024];
    int state;      /* 0 no card or halted, 1 requested, 2 selected */
    int sector;     /* sector last authenticated, or -1 */
};

static struct reader readers[PORTS];

static struct reader *get(int port)
{
    return port >= 0 && port < PORTS ? &readers[port] : NULL;
}

/* A blank card: a UID and its check byte in block 0, zero data, every trailer FF x6, FF 07 80 69, FF x6. */
static void format(struct reader *r, const struct stat *st)
{
    static const unsigned char access[4] = { 0xFF, 0x07, 0x80, 0x69 };
    unsigned long id = (unsigned long)st->st_ino * 2654435761u ^ (unsigned long)st->st_dev;
    int b;

    memset(r->image, 0, sizeof r->image);
    for (b = 0; b < 4; b++) {
        r->image[b] = (unsigned char)(id >> (8 * b));
        r->image[4] ^= r->image[b];
    }
    for (b = 3; b < 64; b += 4) {
        memset(r->image + b * 16, 0xFF, 16);
        memcpy(r->image + b * 16 + 6, access, 4);
    }
}

static int load(struct reader *r)
{
    struct stat st;
    FILE *f;
    size_t n;

    if (stat(r->path, &st) != 0)
        return 0;
    if (st.st_size == 0) {
        format(r, &st);
        return 1;
    }
    f = fopen(r->path, "rb");
    if (!f)
        return 0;
    n = fread(r->image, 1, sizeof r->image, f);
    fclose(f);
    return n == sizeof r->image;
}

static int ready(struct reader *r, int blockno)
{
    struct stat st;
    return r && r->state == 2 && r->sector == blockno / 4 && blockno < 64 && stat(r->path, &st) == 0;
}

int DE_InitPort(int nPort, int nBaud)
{
    struct reader *r = get(nPort);
    const char *path = getenv("DUALCARD_FILE");

    (void)nBaud;
    if (!r)
        return -1;
    snprintf(r->path, sizeof r->path, "%s", path ? path : "");
    r->state = 0;
    r->sector = -1;
    return nPort;
}

void DE_ClosePort(int nPort) { (void)nPort; }
int DE_BuzzerOn(int nPort) { (void)nPort; return 0; }
int DE_BuzzerOff(int nPort) { (void)nPort; return 0; }

int DEA_Idle_Req(int nPort, int *outlen, unsigned char *lpRes)
{
    struct reader *r = get(nPort);

    *outlen = 0;
    if (!r)
        return -1;
    r->sector = -1;
    r->state = load(r) ? 1 : 0;
    if (!r->state)
        return -1;
    lpRes[0] = 0x04;    /* ATQA of a MIFARE 1K */
    lpRes[1] = 0x00;
    *outlen = 2;
    return 0;
}

int DEA_Anticoll(int nPort, unsigned char level, int *outlen, unsigned char *lpRes)
{
    struct reader *r = get(nPort);

    (void)level;
    *outlen = 0;
    if (!r || r->state < 1)
        return -1;
    lpRes[0] = 0;
    memcpy(lpRes + 1, r->image, 4);
    *outlen = 5;
    return 0;
}

int DEA_Select(int nPort, unsigned char *uid, int *outlen, unsigned char *lpRes)
{
    struct reader *r = get(nPort);

    *outlen = 0;
    if (!r || r->state < 1 || memcmp(uid, r->image, 4) != 0)
        return -1;
    r->state = 2;
    lpRes[0] = 0x08;    /* SAK of a MIFARE 1K */
    *outlen = 1;
    return 0;
}

/* mode 0 checks key A, mode 4 key B, in the trailer of the block's sector; a wrong key halts the card. */
int DEA_Authkey(int nPort, unsigned char mode, unsigned char *keydata, unsigned char blockno)
{
    struct reader *r = get(nPort);
    const unsigned char *trailer;

    if (!r || r->state != 2 || blockno >= 64 || (mode != 0 && mode != 4))
        return -1;
    trailer = r->image + (blockno / 4 * 4 + 3) * 16;
    if (memcmp(keydata, mode == 0 ? trailer : trailer + 10, 6) != 0) {
        r->state = 0;
        r->sector = -1;
        return -1;
    }
    r->sector = blockno / 4;
    return 0;
}

int DEA_Read(int nPort, unsigned char blockno, int *outlen, unsigned char *lpRes)
{
    struct reader *r = get(nPort);

    *outlen = 0;
    if (!ready(r, blockno))
        return -1;
    lpRes[0] = 0;
    memcpy(lpRes + 1, r->image + blockno * 16, 16);
    *outlen = 17;
    return 0;
}

int DEA_Write(int nPort, unsigned char blockno, int datalen, unsigned char *data)
{
    struct reader *r = get(nPort);
    FILE *f;
    int ok;

    if (!ready(r, blockno) || datalen != 16)
        return -1;
    memcpy(r->image + blockno * 16, data, 16);
    f = fopen(r->path, "r+b");
    if (!f)
        return -1;
    ok = fwrite(r->image, 1, sizeof r->image, f) == sizeof r->image;
    return fclose(f) == 0 && ok ? 0 : -1;
}

/*
 * Stand-in for the UHF RFID reader module's DLL TbUHFRFID.dll, which these machines lack.
 * It is not the module: it keeps a field of tags read from the text file named by the
 * environment variable TBUHFRFID_FIELD, one tag a line:
 *   EPC (hex, whole 16-bit words)  RSSI (int)  access password (8 hex)  kill password (8 hex)
 * and answers the library's eleven calls with the UR_ codes of UhfRfidException.cs.
 * Built by TbUHFRFID.targets into libTbUHFRFID.dll.so beside the program that loads it.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

#define UR_OK 0
#define UR_ERR_INVALID_HANDLE 2
#define UR_ERR_NO_TAGS 4
#define UR_ERR_BUFFERTOOSMALL 7
#define UR_ERR_DEVICENOTFOUND 9
#define UR_ERR_KILL 0x10003
#define UR_ERR_NOREPLY 0x10004
#define UR_ERR_LOCK 0x10005
#define UR_ERR_SELECT 0x10009
#define UR_ERR_INVALID_PARAMETER2 0x1000F
#define UR_ERR_MEMORY_OVERRUN 0x10083
#define UR_ERR_MEMORY_LOCKED 0x10084

#define EXPORT __attribute__((visibility("default")))
#define MAX_TAGS 64
#define MAX_EPC_WORDS 512
#define MAX_HANDLES 16

typedef struct {
    uint16_t epc[MAX_EPC_WORDS];
    int epcWords;
    int rssi;
    uint16_t reserved[4];
    uint16_t tid[4];
    uint16_t user[32];
    int lock[4];
    int killed;
} Tag;

static Tag tags[MAX_TAGS];
static int tagCount;
static intptr_t handles[MAX_HANDLES];
static intptr_t nextHandle = 1;
static unsigned power = 30;
static int cursor;
static Tag *selected;

/* The slot that holds handle h; with h = 0, a free slot. NULL where there is none. */
static intptr_t *slot(intptr_t h)
{
    for (int i = 0; i < MAX_HANDLES; i++)
        if (handles[i] == h) return &handles[i];
    return NULL;
}

static int isOpen(intptr_t h)
{
    return h != 0 && slot(h) != NULL;
}

/* The checks before every operation on the selected tag. */
static uint32_t checkSelected(intptr_t hReader)
{
    if (!isOpen(hReader)) return UR_ERR_INVALID_HANDLE;
    return selected == NULL ? UR_ERR_NOREPLY : UR_OK;
}

/* The EPC as the module hands it out: each word most significant byte first. */
static void epcBytes(const Tag *t, uint8_t *out)
{
    for (int i = 0; i < t->epcWords; i++) {
        out[2 * i] = (uint8_t)(t->epc[i] >> 8);
        out[2 * i + 1] = (uint8_t)t->epc[i];
    }
}

#define KILL_PASSWORD 0
#define ACCESS_PASSWORD 2

/* A password of the reserved bank, from its two words. */
static uint32_t password(const Tag *t, int at)
{
    return ((uint32_t)t->reserved[at] << 16) | t->reserved[at + 1];
}

static int hexWord(const char *s, uint16_t *w)
{
    char buf[5] = {0};
    memcpy(buf, s, 4);
    char *end;
    *w = (uint16_t)strtoul(buf, &end, 16);
    return *end == 0;
}

static int loadField(void)
{
    const char *path = getenv("TBUHFRFID_FIELD");
    FILE *f = path ? fopen(path, "r") : NULL;
    if (!f) return 0;
    char epc[4 * MAX_EPC_WORDS + 1];
    Tag t;
    uint32_t access, kill;
    tagCount = 0;
    while (tagCount < MAX_TAGS) {
        memset(&t, 0, sizeof t);
        int n = fscanf(f, "%2048s %d %8x %8x", epc, &t.rssi, &access, &kill);
        if (n != 4) break;
        size_t len = strlen(epc);
        if (len % 4 != 0) continue;
        t.reserved[0] = (uint16_t)(kill >> 16); t.reserved[1] = (uint16_t)kill;
        t.reserved[2] = (uint16_t)(access >> 16); t.reserved[3] = (uint16_t)access;
        t.epcWords = (int)(len / 4);
        int ok = 1;
        for (int i = 0; i < t.epcWords; i++) ok &= hexWord(epc + 4 * i, &t.epc[i]);
        if (ok) tags[tagCount++] = t;
    }
    fclose(f);
    cursor = 0;
    selected = NULL;
    return 1;
}

static int passcodeIs(const uint8_t *p, int len, uint32_t value)
{
    if (p == NULL || len != 4) return 0;
    return (((uint32_t)p[0] << 24) | ((uint32_t)p[1] << 16) | ((uint32_t)p[2] << 8) | p[3]) == value;
}

/* Gives the bank's words, and their number; NULL for a bank outside 0..3. */
static uint16_t *bankWords(Tag *t, int bank, int *words)
{
    switch (bank) {
    case 0: *words = 4; return t->reserved;
    case 1: *words = t->epcWords; return t->epc;
    case 2: *words = 4; return t->tid;
    case 3: *words = 32; return t->user;
    default: return NULL;
    }
}

EXPORT uint32_t OpenUHFReader(intptr_t *hReader)
{
    intptr_t *empty = slot(0);
    if (!loadField() || empty == NULL) return UR_ERR_DEVICENOTFOUND;
    *hReader = *empty = nextHandle++;
    return UR_OK;
}

EXPORT uint32_t CloseUHFReader(intptr_t hReader)
{
    if (!isOpen(hReader)) return UR_ERR_INVALID_HANDLE;
    *slot(hReader) = 0;
    return UR_OK;
}

EXPORT uint32_t GetPower(intptr_t hReader, uint32_t *RFPower)
{
    if (!isOpen(hReader)) return UR_ERR_INVALID_HANDLE;
    *RFPower = power;
    return UR_OK;
}

EXPORT uint32_t SetPower(intptr_t hReader, int RFPower)
{
    if (!isOpen(hReader)) return UR_ERR_INVALID_HANDLE;
    if (RFPower < 0 || RFPower > 30) return UR_ERR_INVALID_PARAMETER2;
    power = (unsigned)RFPower;
    return UR_OK;
}

static uint32_t copyTag(uint8_t *pEPC, int *pEPCLen, int *pRssi)
{
    while (cursor < tagCount && tags[cursor].killed) cursor++;
    if (cursor >= tagCount) return UR_ERR_NO_TAGS;
    Tag *t = &tags[cursor];
    int len = t->epcWords * 2;
    if (*pEPCLen < len) return UR_ERR_BUFFERTOOSMALL;
    epcBytes(t, pEPC);
    *pEPCLen = len;
    *pRssi = t->rssi;
    cursor++;
    return UR_OK;
}

EXPORT uint32_t FirstTag(intptr_t hReader, uint8_t *pEPC, int *pEPCLen, int *pRssi)
{
    if (!isOpen(hReader)) return UR_ERR_INVALID_HANDLE;
    cursor = 0;
    return copyTag(pEPC, pEPCLen, pRssi);
}

EXPORT uint32_t NextTag(intptr_t hReader, uint8_t *pEPC, int *pEPCLen, int *pRssi)
{
    if (!isOpen(hReader)) return UR_ERR_INVALID_HANDLE;
    return copyTag(pEPC, pEPCLen, pRssi);
}

EXPORT uint32_t SelectTag(intptr_t hReader, const uint8_t *pEPC, int EPCLen)
{
    uint8_t epc[2 * MAX_EPC_WORDS];
    if (!isOpen(hReader)) return UR_ERR_INVALID_HANDLE;
    for (int i = 0; i < tagCount; i++) {
        Tag *t = &tags[i];
        if (t->killed || t->epcWords * 2 != EPCLen) continue;
        epcBytes(t, epc);
        if (memcmp(epc, pEPC, (size_t)EPCLen) == 0) {
            selected = t;
            return UR_OK;
        }
    }
    return UR_ERR_SELECT;
}

/* Checks the handle, the selected tag, the bank and the range of a read or a write. */
static uint32_t checkRange(intptr_t hReader, int bank, int address, int count, uint16_t **mem)
{
    int words = 0;
    uint32_t err = checkSelected(hReader);
    if (err != UR_OK) return err;
    *mem = bankWords(selected, bank, &words);
    if (*mem == NULL) return UR_ERR_INVALID_PARAMETER2;
    if (address < 0 || count < 0 || address + count > words) return UR_ERR_MEMORY_OVERRUN;
    return UR_OK;
}

EXPORT uint32_t ReadTag(intptr_t hReader, int Bank, int Address, const uint8_t *pPasscode, int PasscodeLen, uint16_t *pData, int DataLen)
{
    uint16_t *mem;
    uint32_t err = checkRange(hReader, Bank, Address, DataLen, &mem);
    if (err != UR_OK) return err;
    memcpy(pData, mem + Address, (size_t)DataLen * 2);
    return UR_OK;
}

EXPORT uint32_t WriteTag(intptr_t hReader, int Bank, int Address, const uint8_t *pPasscode, int PasscodeLen, const uint16_t *pData, int DataLen)
{
    uint16_t *mem;
    uint32_t err = checkRange(hReader, Bank, Address, DataLen, &mem);
    if (err != UR_OK) return err;
    int state = selected->lock[Bank];
    if (state == 3 || (state == 2 && !passcodeIs(pPasscode, PasscodeLen, password(selected, ACCESS_PASSWORD))))
        return UR_ERR_MEMORY_LOCKED;
    memcpy(mem + Address, pData, (size_t)DataLen * 2);
    return UR_OK;
}

EXPORT uint32_t KillTag(intptr_t hReader, const uint8_t *pPasscode, int PasscodeLen)
{
    uint32_t err = checkSelected(hReader);
    if (err != UR_OK) return err;
    uint32_t kill = password(selected, KILL_PASSWORD);
    if (kill == 0 || !passcodeIs(pPasscode, PasscodeLen, kill)) return UR_ERR_KILL;
    selected->killed = 1;
    selected = NULL;
    return UR_OK;
}

EXPORT uint32_t LockTag(intptr_t hReader, int Action, int Bank, const uint8_t *pPasscode, int PasscodeLen)
{
    uint32_t err = checkSelected(hReader);
    if (err != UR_OK) return err;
    if (Action < 0 || Action > 3 || Bank < 0 || Bank > 3) return UR_ERR_INVALID_PARAMETER2;
    int state = selected->lock[Bank];
    if (state == 1 || state == 3 || !passcodeIs(pPasscode, PasscodeLen, password(selected, ACCESS_PASSWORD))) return UR_ERR_LOCK;
    selected->lock[Bank] = Action;
    return UR_OK;
}

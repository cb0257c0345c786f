/*
 * Stand-in for the secure receiver's native library "Pridanor.Receiver.Secure.Core.dll" and for the
 * receiver device behind it. Built by gcc into libPridanor.Receiver.Secure.Core.so, which Mono loads
 * for that DLL name (009 PInvoke/NativeMethods.cs).
 *
 * It is not the device: no USB, framing, CRC or packet encryption. It answers the command packets
 * that 009 writes as one simulated receiver, from the data it holds below (firmware header, schema
 * XML, database header, one partition of records, flash areas, swap status, device certificates).
 *
 * The receiver's state (attached, serial, blinded mode, transmitter ID, resets, erases, firmware
 * image, time) lives in memory, and also in a plain key=value file when the environment variable
 * PRIDANOR_RECEIVER_STATE names one: it is read at every call and written after every change, so a
 * test can unplug the receiver ("attached=0") or look at what a command did to it.
 *
 * Return values are 0 for success, else a ReceiverErrorCode value (009 ReceiverErrorCode.cs).
 * Responses are the payload plus an echoed u16 response code (ReceiverCommand 1 Ack ... 9).
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))

enum { ErrNullPointer = 1001, ErrInvalidParameter = 1004, ErrPortNotOpen = 1007, ErrOpenPortFailed = 1008,
       ErrOutOfMemory = 1009, ErrInvalidPortName = 1010, ErrWritePortFailed = 1012, ErrInvalidPacketLength = 1013,
       ErrTimeout = 1022, ErrReauthenticateRequired = 1033, ErrPingFailed = 1045 };

enum { Ack = 1, Nak = 2, InvalidCommand = 3, InvalidParameter = 4, InsufficientAuthority = 9 };

enum { CmdPing = 0x0A, CmdReadFirmwareHeader = 0x0B, CmdReadDatabaseHeader = 0x0F, CmdReadRecordRange = 0x10,
       CmdReadRecord = 0x11, CmdReadSchema = 0x12, CmdVerifyPki = 0x16, CmdVerifyFirmwareUpdate = 0x17,
       CmdReadTransmitterId = 0x19, CmdWriteTransmitterId = 0x1A, CmdResetReceiver = 0x20, CmdWriteSystemTime = 0x24,
       CmdReadGlucoseUnit = 0x25, CmdReadBlindedMode = 0x27, CmdWriteBlindedMode = 0x28, CmdEraseDatabase = 0x2D,
       CmdReadFlashChunk = 0x33, CmdWriteFlashChunk = 0x34, CmdReadSwapStatus = 0x35, CmdReadFirmwareStatus = 0x4A,
       CmdEraseAllDatabase = 0x69, CmdReadDatabaseSegment = 0xD7, CmdReadReceiverTimes = 0xD8,
       CmdDownloadSince = 0x546, CmdDownloadPartitionSince = 0x547, CmdDownload = 0x54D };

#define HEADER_LENGTH 4          /* PridanorConstants.MinHeaderLength */
#define SEGMENT_SIZE 4096
#define CHUNK_SIZE 1016          /* UpdateTools.MaxChunkSize */
#define FLASH_AREAS 16           /* FlashAreaId */
#define AREA_IMAGE_SECONDARY 2
#define AREA_RESOURCE_PRIMARY 4
#define RECEIVER_EPOCH 1230768000L /* 2009-01-01 00:00:00 UTC, PridanorConstants.ReceiverBaseDateTime */

/* ---- data the simulated receiver holds ---- */

static const char SchemaXml[] =
    "<ReceiverSchema version=\"1.0\" SchemaID=\"1\">"
    "<common><CommonStructs>"
    "<Enumerations>"
    "<ReceiverRecordType TypeName=\"ReceiverRecordType\" Size=\"1\"><EgvData>0x04</EgvData><MaxValue>0xFF</MaxValue></ReceiverRecordType>"
    "<GlucoseUnit TypeName=\"GlucoseUnit\" Size=\"1\"><mgPerDeciLiter>0x00</mgPerDeciLiter><mmolPerLiter>0x01</mmolPerLiter></GlucoseUnit>"
    "<ImageID TypeName=\"ImageID\" Size=\"1\"><Application>0x00</Application><ResourceImage>0x01</ResourceImage></ImageID>"
    "</Enumerations>"
    "<Structures>"
    "<PartitionInfo Size=\"11\"><ID Type=\"byte\" TypeName=\"byte\"/><PartitionOffset Type=\"uint\" TypeName=\"uint\"/>"
    "<RecordSpace Type=\"ushort\" TypeName=\"ushort\"/><Segments Type=\"ushort\" TypeName=\"ushort\"/><SegmentSize Type=\"ushort\" TypeName=\"ushort\"/></PartitionInfo>"
    "</Structures>"
    "<Unions/>"
    "</CommonStructs></common>"
    "<Database><Structures>"
    "<DatabaseHeader Size=\"22\"><PartitionInfo Type=\"Struct:PartitionInfo\" TypeName=\"Struct\" Dim=\"[2]\"/></DatabaseHeader>"
    "<RecordRange Size=\"8\"><BeginningRecordNumber Type=\"uint\" TypeName=\"uint\"/><EndingRecordNumber Type=\"uint\" TypeName=\"uint\"/></RecordRange>"
    "<ReceiverTimes Size=\"12\"><SystemTime Type=\"uint\" TypeName=\"uint\" TreatAs=\"DateTime\"/><DisplayTimeOffset Type=\"int\" TypeName=\"int\"/>"
    "<Uptime Type=\"uint\" TypeName=\"uint\"/></ReceiverTimes>"
    "<HeaderDownloadDatabasePartitionSince Size=\"3\"><Partition Type=\"Enum:ReceiverRecordType\" TypeName=\"Enum\" Size=\"1\"/><Size Type=\"ushort\" TypeName=\"ushort\"/></HeaderDownloadDatabasePartitionSince>"
    "<EgvData RecordID=\"4\" RecordSpace=\"24\" Size=\"12\"><SystemTime Type=\"uint\" TypeName=\"uint\" TreatAs=\"DateTime\"/><DisplayTime Type=\"uint\" TypeName=\"uint\" TreatAs=\"DateTime\"/>"
    "<Egv Type=\"ushort\" TypeName=\"ushort\"/><TrendArrow Type=\"byte\" TypeName=\"byte\"/><Reserved Type=\"byte\" TypeName=\"byte\"/></EgvData>"
    "</Structures></Database>"
    "<Commands><Enumerations/><Structures/></Commands>"
    "</ReceiverSchema>";

/* The one partition with records: EgvData (ReceiverRecordType 4). A record in flash is a 12-byte
 * crypt header (IV material) followed by the 12-byte record (RecordSpace 24), here not encrypted. */
#define EGV_TYPE 4
#define EGV_RECORD_SIZE 12
#define EGV_RECORD_SPACE 24
#define EGV_PARTITION_OFFSET 0x10000
static const struct { uint32_t time; uint16_t egv; uint8_t trend; } EgvRecords[] = {
    { 0x20000000u, 110, 4 }, { 0x2000012Cu, 115, 3 }, { 0x20000258u, 121, 3 },
};
#define EGV_COUNT ((uint32_t)(sizeof(EgvRecords) / sizeof(EgvRecords[0])))

/* Device certificates (DER, EC P-256; issuer self-signed, entity signed by issuer) and device salt. */
static const char EntityCertHex[] =
    "308201333081da020101300a06082a8648ce3d04030230233121301f06035504030c185265636569766572205374616e"
    "642d696e204973737565723020170d3236313231333130323032375a180f32313236313131393130323032375a302731"
    "25302306035504030c1c5265636569766572205374616e642d696e20534d30303030303030313059301306072a8648ce"
    "3d020106082a8648ce3d030107034200049c8d3009770fb67e905a34820e154e40f35b7d04397e451cf463115491acd9"
    "2075d6eef78ef58638bbbfcf8398f2a77fac5a5255b1e354db83627928649cd9e7300a06082a8648ce3d040302034800"
    "30450221009cd4a28c78d1d289ad269265151a759a7f63cc8c996d08d3320cf712028c956e0220166892cae4a4f9ffa7"
    "c1ee36c4486ff2b6f575437cf29e31b9411c7e29ffe29b";
static const char IssuerCertHex[] =
    "3082019d30820143a00302010202144705f6c8f9e850ca01e67d25d597a44e5179538f300a06082a8648ce3d04030230"
    "233121301f06035504030c185265636569766572205374616e642d696e204973737565723020170d3236313231333130"
    "323032375a180f32313236313131393130323032375a30233121301f06035504030c185265636569766572205374616e"
    "642d696e204973737565723059301306072a8648ce3d020106082a8648ce3d0301070342000481ab5895e6405b6ece76"
    "98d6f5684dd1ff0b9365dbdccec3b09e0b1f18716cd02590e9ad98b7d71734c1a329d07ebff1ed45da776d93b7c62481"
    "e08781a0b423a3533051301d0603551d0e041604145315cb630ffbdf164a664b3f120145cee5b60ce1301f0603551d23"
    "0418301680145315cb630ffbdf164a664b3f120145cee5b60ce1300f0603551d130101ff040530030101ff300a06082a"
    "8648ce3d0403020348003045022028d70c55dda1ad226b0e5b367c7cbdd17493e3f673229cc1eca224bc2641b35d0221"
    "0086f1fc7c449d8f503e1bd3e83c4540bd4bc613c83e8074e3e2d6f4424a8560dc";
static const char DeviceSaltHex[] = "52656365697665725374616e642d496e";

/* ---- receiver state ---- */

static struct {
    int attached;
    char port[64], serial[32], firmware[32], transmitter[8];
    int blinded, glucoseUnit, databaseErased, swapStatus;
    long timeOffset;                       /* receiver system time minus host time, seconds */
    unsigned resets, erases, firmwareUpdates;
    unsigned imageCrc, imageSize, stagedCrc, stagedSize;
} S = { 1, "/dev/ttyACM0", "SM00000001", "2.4.3.4", "8G1234", 0, 0, 0, 100, 0, 0, 0, 0, 0, 0, 0, 0 };

static struct { uint8_t *data; uint32_t size; } Flash[FLASH_AREAS];

/* One receiver: calls from several threads take their turn. */
static pthread_mutex_t Lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;

typedef struct {
    uint32_t magic, baud, timeoutLevel;
    int keyed;                             /* a session key was assigned */
    uint16_t responseCode;
    uint8_t *response;
    uint32_t responseLength;
    int pending;
} Port;
#define PORT_MAGIC 0x52435652u

static void load_state(void)
{
    const char *path = getenv("PRIDANOR_RECEIVER_STATE");
    char line[160], *value;
    FILE *f;
    if (!path) return;
    pthread_mutex_lock(&Lock);
    if (!(f = fopen(path, "r"))) { pthread_mutex_unlock(&Lock); return; }
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (!(value = strchr(line, '='))) continue;
        *value++ = 0;
#define STR(k, field) if (!strcmp(line, k)) { snprintf(field, sizeof field, "%s", value); continue; }
#define NUM(k, field) if (!strcmp(line, k)) { field = strtol(value, NULL, 0); continue; }
        NUM("attached", S.attached) STR("port", S.port) STR("serial", S.serial) STR("firmware", S.firmware)
        STR("transmitter", S.transmitter) NUM("blinded", S.blinded) NUM("glucose_unit", S.glucoseUnit)
        NUM("database_erased", S.databaseErased) NUM("swap_status", S.swapStatus) NUM("time_offset", S.timeOffset)
        NUM("resets", S.resets) NUM("erases", S.erases) NUM("firmware_updates", S.firmwareUpdates)
        NUM("image_crc", S.imageCrc) NUM("image_size", S.imageSize) NUM("staged_crc", S.stagedCrc)
        NUM("staged_size", S.stagedSize)
    }
    fclose(f);
    pthread_mutex_unlock(&Lock);
}

static void save_state(void)
{
    const char *path = getenv("PRIDANOR_RECEIVER_STATE");
    FILE *f;
    if (!path || !(f = fopen(path, "w"))) return;
    fprintf(f, "attached=%d\nport=%s\nserial=%s\nfirmware=%s\ntransmitter=%s\nblinded=%d\nglucose_unit=%d\n"
               "database_erased=%d\nswap_status=%d\ntime_offset=%ld\nresets=%u\nerases=%u\nfirmware_updates=%u\n"
               "image_crc=0x%08x\nimage_size=%u\nstaged_crc=0x%08x\nstaged_size=%u\n",
            S.attached, S.port, S.serial, S.firmware, S.transmitter, S.blinded, S.glucoseUnit, S.databaseErased,
            S.swapStatus, S.timeOffset, S.resets, S.erases, S.firmwareUpdates, S.imageCrc, S.imageSize,
            S.stagedCrc, S.stagedSize);
    fclose(f);
}

/* ---- helpers ---- */

static uint32_t receiver_now(void) { return (uint32_t)(time(NULL) - RECEIVER_EPOCH + S.timeOffset); }

static void put16(uint8_t *p, uint32_t v) { p[0] = v; p[1] = v >> 8; }
static void put32(uint8_t *p, uint32_t v) { p[0] = v; p[1] = v >> 8; p[2] = v >> 16; p[3] = v >> 24; }
static uint32_t get16(const uint8_t *p) { return p[0] | p[1] << 8; }
static uint32_t get32(const uint8_t *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }

static uint32_t crc32(const uint8_t *p, uint32_t n)
{
    uint32_t c = 0xFFFFFFFFu;
    while (n--) { c ^= *p++; for (int k = 0; k < 8; k++) c = c >> 1 ^ (0xEDB88320u & -(c & 1)); }
    return ~c;
}

static uint8_t *from_hex(const char *hex, uint32_t *length)
{
    uint32_t n = strlen(hex) / 2;
    uint8_t *b = malloc(n ? n : 1);
    for (uint32_t i = 0; b && i < n; i++) sscanf(hex + 2 * i, "%2hhx", &b[i]);
    *length = n;
    return b;
}

/* UTF-16 (what Mono passes for CharSet.Unicode) to UTF-8 (what PtrToStringAuto reads back under Mono). */
static char *utf16_to_utf8(const uint16_t *s)
{
    size_t n = 0, o = 0;
    while (s && s[n]) n++;
    char *r = malloc(3 * n + 1);
    for (size_t i = 0; r && i < n; i++) {
        uint16_t c = s[i];
        if (c < 0x80) r[o++] = c;
        else if (c < 0x800) { r[o++] = 0xC0 | c >> 6; r[o++] = 0x80 | (c & 0x3F); }
        else { r[o++] = 0xE0 | c >> 12; r[o++] = 0x80 | (c >> 6 & 0x3F); r[o++] = 0x80 | (c & 0x3F); }
    }
    if (r) r[o] = 0;
    return r;
}

static Port *port_of(void *handle)
{
    Port *p = handle;
    return (p && p != (void *)-1 && p->magic == PORT_MAGIC) ? p : NULL;
}

/* Response buffer the command handlers fill. */
static uint8_t Out[64 * 1024];
static uint32_t OutLength;
static void out_bytes(const void *b, uint32_t n) { if (OutLength + n <= sizeof Out) { memcpy(Out + OutLength, b, n); OutLength += n; } }

static uint32_t egv_count(void) { return S.databaseErased ? 0 : EGV_COUNT; }

static void egv_record(uint32_t i, uint8_t *r)
{
    put32(r, EgvRecords[i].time);
    put32(r + 4, EgvRecords[i].time + (uint32_t)S.timeOffset);
    put16(r + 8, EgvRecords[i].egv);
    r[10] = EgvRecords[i].trend;
    r[11] = 0;
}

/* One record as it sits in flash: crypt header (record index, then zeros) and the record. */
static void egv_record_space(uint32_t i, uint8_t *r)
{
    memset(r, 0, EGV_RECORD_SPACE);
    put32(r, i);
    egv_record(i, r + 12);
}

/* Download chunk: [partition id][u16 size][records since the given receiver time]. */
static void out_partition_chunk(uint32_t since)
{
    uint8_t header[3], space[EGV_RECORD_SPACE];
    uint32_t n = 0;
    for (uint32_t i = 0; i < egv_count(); i++) if (EgvRecords[i].time >= since) n++;
    header[0] = EGV_TYPE;
    put16(header + 1, n * EGV_RECORD_SPACE);
    out_bytes(header, 3);
    for (uint32_t i = 0; i < egv_count(); i++)
        if (EgvRecords[i].time >= since) { egv_record_space(i, space); out_bytes(space, EGV_RECORD_SPACE); }
}

static void flash_write(int area, uint32_t offset, const uint8_t *data, uint32_t n)
{
    if (offset + n > Flash[area].size) {
        uint8_t *grown = realloc(Flash[area].data, offset + n);
        if (!grown) return;
        memset(grown + Flash[area].size, 0xFF, offset + n - Flash[area].size);
        Flash[area].data = grown;
        Flash[area].size = offset + n;
    }
    memcpy(Flash[area].data + offset, data, n);
}

/* Runs one command as the receiver would; returns the response code and fills Out. */
static uint16_t run_command(uint16_t command, const uint8_t *a, uint32_t n)
{
    char text[512];
    uint8_t b[SEGMENT_SIZE];
    OutLength = 0;
    switch (command) {
    case CmdPing:
    case CmdVerifyPki:
        return Ack;
    case CmdReadFirmwareHeader:
        snprintf(text, sizeof text,
                 "<FirmwareHeader SchemaID=\"1\" SerialNumber=\"%s\" ProductId=\"PridanorReceiver\" "
                 "ProductName=\"Pridanor Receiver\" SoftwareNumber=\"SW11269\" FirmwareVersion=\"%s\" SoftwareVersion=\"%s\" "
                 "ImageChecksum=\"0x%08x\" />", S.serial, S.firmware, S.firmware, S.imageCrc);
        out_bytes(text, strlen(text));
        return Ack;
    case CmdReadFirmwareStatus:
        b[0] = 0; /* FirmwareStatus.ApplicationRunning */
        out_bytes(b, 1);
        return Ack;
    case CmdReadSchema:
        out_bytes(SchemaXml, sizeof SchemaXml - 1);
        return Ack;
    case CmdReadDatabaseHeader:
        memset(b, 0xFF, 22);
        b[0] = EGV_TYPE;
        put32(b + 1, EGV_PARTITION_OFFSET);
        put16(b + 5, EGV_RECORD_SPACE);
        put16(b + 7, 1);
        put16(b + 9, SEGMENT_SIZE);
        out_bytes(b, 22);
        return Ack;
    case CmdReadRecordRange:
        if (n < 1) return InvalidParameter;
        if (a[0] == EGV_TYPE && egv_count()) { put32(b, 0); put32(b + 4, egv_count() - 1); }
        else { put32(b, 0xFFFFFFFFu); put32(b + 4, 0xFFFFFFFFu); }
        out_bytes(b, 8);
        return Ack;
    case CmdReadRecord:
        if (n < 5 || a[0] != EGV_TYPE || get32(a + 1) >= egv_count()) { b[0] = 0; out_bytes(b, 1); return InvalidParameter; }
        egv_record(get32(a + 1), b);
        out_bytes(b, EGV_RECORD_SIZE);
        return Ack;
    case CmdReadDatabaseSegment:
        if (n < 4) return InvalidParameter;
        memset(b, 0xFF, SEGMENT_SIZE);
        if (get32(a) == EGV_PARTITION_OFFSET)
            for (uint32_t i = 0; i < egv_count(); i++) egv_record_space(i, b + i * EGV_RECORD_SPACE);
        out_bytes(b, SEGMENT_SIZE);
        return Ack;
    case CmdDownloadPartitionSince:
        if (n < 5) return InvalidParameter;
        if (a[4] == EGV_TYPE) out_partition_chunk(get32(a));
        return Ack;
    case CmdDownloadSince:
        if (n < 4) return InvalidParameter;
        out_partition_chunk(get32(a));
        return Ack;
    case CmdDownload:
        out_partition_chunk(0);
        return Ack;
    case CmdReadReceiverTimes:
        put32(b, receiver_now());
        put32(b + 4, 0);
        put32(b + 8, (uint32_t)(clock() / CLOCKS_PER_SEC));
        out_bytes(b, 12);
        return Ack;
    case CmdWriteSystemTime:
        if (n < 4) return InvalidParameter;
        S.timeOffset = (long)get32(a) - (long)(time(NULL) - RECEIVER_EPOCH);
        return Ack;
    case CmdReadTransmitterId:
        out_bytes(S.transmitter, 6);
        return Ack;
    case CmdWriteTransmitterId:
        if (n < 6) return InvalidParameter;
        memcpy(S.transmitter, a, 6);
        S.transmitter[6] = 0;
        return Ack;
    case CmdReadGlucoseUnit:
        b[0] = S.glucoseUnit;
        out_bytes(b, 1);
        return Ack;
    case CmdReadBlindedMode:
        b[0] = S.blinded;
        out_bytes(b, 1);
        return Ack;
    case CmdWriteBlindedMode:
        if (n < 1 || a[0] > 1) return InvalidParameter;
        S.blinded = a[0];
        return Ack;
    case CmdEraseDatabase:
    case CmdEraseAllDatabase:
        S.databaseErased = 1;
        S.erases++;
        return Ack;
    case CmdResetReceiver:
        S.resets++;
        if (S.swapStatus < 100) { /* the verified image is swapped in at boot */
            S.imageCrc = S.stagedCrc;
            S.imageSize = S.stagedSize;
            S.firmwareUpdates++;
            S.swapStatus = 100;
        }
        return Ack;
    case CmdWriteFlashChunk: /* area, u32 chunk index, u16 length, reserved, data */
        if (n < 8 || a[0] >= FLASH_AREAS || get16(a + 5) > CHUNK_SIZE || n < 8 + get16(a + 5)) return InvalidParameter;
        flash_write(a[0], get32(a + 1) * CHUNK_SIZE, a + 8, get16(a + 5));
        return Ack;
    case CmdReadFlashChunk: /* area, u32 offset, u16 size */
        if (n < 7 || a[0] >= FLASH_AREAS || get16(a + 5) > SEGMENT_SIZE) return InvalidParameter;
        memset(b, 0xFF, get16(a + 5));
        for (uint32_t i = 0; i < get16(a + 5); i++)
            if (get32(a + 1) + i < Flash[a[0]].size) b[i] = Flash[a[0]].data[get32(a + 1) + i];
        out_bytes(b, get16(a + 5));
        return Ack;
    case CmdVerifyFirmwareUpdate: { /* image id: 0 application, 1 resources */
        int area = (n >= 1 && a[0] == 1) ? AREA_RESOURCE_PRIMARY : AREA_IMAGE_SECONDARY;
        if (n < 1 || Flash[area].size == 0) { b[0] = 0; out_bytes(b, 1); return InvalidParameter; }
        S.stagedCrc = crc32(Flash[area].data, Flash[area].size);
        S.stagedSize = Flash[area].size;
        S.swapStatus = 0;
        return Ack;
    }
    case CmdReadSwapStatus:
        b[0] = S.swapStatus;
        out_bytes(b, 1);
        return Ack;
    default:
        return InvalidCommand;
    }
}

/* The packet 009's PacketTools composes: a 4-byte header (u16 command, u16 payload length) and the
 * payload. */
static uint32_t do_write_packet(void *handle, const uint8_t *packet, uint32_t length, int secure)
{
    Port *p = port_of(handle);
    uint16_t command, code;
    load_state();
    if (!p) return ErrPortNotOpen;
    if (!S.attached) return ErrWritePortFailed;
    if (!packet || length < HEADER_LENGTH || length > HEADER_LENGTH + 8 + CHUNK_SIZE) return ErrInvalidPacketLength;
    if (secure && !p->keyed) return ErrReauthenticateRequired;
    command = get16(packet);
    if (get16(packet + 2) != length - HEADER_LENGTH) return ErrInvalidPacketLength;
    if (!secure && command != CmdPing && command != CmdReadFirmwareHeader && command != CmdVerifyPki) {
        code = InsufficientAuthority;
        OutLength = 0;
    } else {
        code = run_command(command, packet + HEADER_LENGTH, length - HEADER_LENGTH);
        if (code == Ack) save_state();
        if (command == CmdResetReceiver) p->keyed = 0;
    }
    free(p->response);
    p->response = malloc(OutLength ? OutLength : 1);
    if (!p->response) return ErrOutOfMemory;
    memcpy(p->response, Out, OutLength);
    p->responseLength = OutLength;
    p->responseCode = code;
    p->pending = 1;
    return 0;
}

static uint32_t write_packet(void *handle, const uint8_t *packet, uint32_t length, int secure)
{
    pthread_mutex_lock(&Lock);
    uint32_t result = do_write_packet(handle, packet, length, secure);
    pthread_mutex_unlock(&Lock);
    return result;
}

static uint32_t read_packet(void *handle, void (*progress)(int, int), uint8_t **payload, uint32_t *size, uint16_t *command)
{
    Port *p = port_of(handle);
    if (!payload || !size || !command) return ErrNullPointer;
    *payload = NULL; *size = 0; *command = 0;
    load_state();
    if (!p) return ErrPortNotOpen;
    if (!S.attached || !p->pending) return ErrTimeout;
    if (progress) progress(1, 1);
    *payload = p->response;
    *size = p->responseLength;
    *command = p->responseCode;
    p->response = NULL;
    p->pending = 0;
    return 0;
}

/* ---- the exports NativeMethods declares ---- */

EXPORT uint32_t Pridanor_FreeMemory(void *buffer)
{
    free(buffer);
    return 0;
}

EXPORT uint32_t Pridanor_EnumerateReceivers(char **list, const uint16_t *separator)
{
    (void)separator; /* one port: nothing to separate */
    if (!list) return ErrNullPointer;
    load_state();
    *list = strdup(S.attached ? S.port : "");
    return *list ? 0 : ErrOutOfMemory;
}

EXPORT uint32_t Pridanor_OpenSerialPort(void **handle, const uint16_t *name, uint32_t baudRate)
{
    char *portName;
    Port *p;
    int same;
    if (!handle) return ErrNullPointer;
    *handle = (void *)-1;
    if (!name) return ErrInvalidPortName;
    load_state();
    portName = utf16_to_utf8(name);
    same = portName && !strcmp(portName, S.port);
    free(portName);
    if (!same) return ErrInvalidPortName;
    if (!S.attached) return ErrOpenPortFailed;
    if (!(p = calloc(1, sizeof *p))) return ErrOutOfMemory;
    p->magic = PORT_MAGIC;
    p->baud = baudRate ? baudRate : 115200;
    *handle = p;
    return 0;
}

EXPORT uint32_t Pridanor_CloseSerialPort(void *handle)
{
    Port *p = port_of(handle);
    if (!p) return ErrPortNotOpen;
    p->magic = 0;
    free(p->response);
    free(p);
    return 0;
}

EXPORT uint32_t Pridanor_GetSerialPortBaudRate(void *handle, uint32_t *baudRate)
{
    Port *p = port_of(handle);
    if (!p) return ErrPortNotOpen;
    if (!baudRate) return ErrNullPointer;
    *baudRate = p->baud;
    return 0;
}

EXPORT uint32_t Pridanor_SetSerialPortBaudRate(void *handle, uint32_t baudRate)
{
    Port *p = port_of(handle);
    if (!p) return ErrPortNotOpen;
    if (baudRate != 115200 && baudRate != 921600) return ErrInvalidParameter;
    p->baud = baudRate;
    return 0;
}

EXPORT uint32_t Pridanor_SetSerialTimeoutLevel(void *handle, uint32_t level)
{
    Port *p = port_of(handle);
    if (level > 2) return ErrInvalidParameter; /* TimeoutLevel Normal, Brief, Medium */
    if (p) p->timeoutLevel = level;
    return 0;
}

EXPORT uint32_t Pridanor_AssignSessionKey(void *handle, const uint8_t *key, uint32_t keyLength, const uint8_t *nonce, uint32_t nonceLength)
{
    Port *p = port_of(handle);
    if (!p) return ErrPortNotOpen;
    if (!key || !nonce) return ErrNullPointer;
    if (keyLength != 16 || nonceLength != 12) return ErrInvalidParameter; /* SessionKeySize, NonceSize */
    p->keyed = 1;
    return 0;
}

EXPORT uint32_t Pridanor_WriteGenericCommandPacket_Secure(void *handle, const uint8_t *payload, uint32_t payloadSize)
{
    return write_packet(handle, payload, payloadSize, 1);
}

EXPORT uint32_t Pridanor_ReadGenericCommandPacket_Secure(void *handle, void (*callback)(int, int), uint8_t **payload,
                                                        uint32_t *payloadSize, uint32_t timeoutInSeconds, uint16_t *command)
{
    (void)timeoutInSeconds; /* the answer is ready as soon as the command is written */
    return read_packet(handle, callback, payload, payloadSize, command);
}

EXPORT uint32_t Pridanor_WriteGenericCommandPacket(void *handle, const uint8_t *payload, uint32_t payloadSize)
{
    return write_packet(handle, payload, payloadSize, 0);
}

EXPORT uint32_t Pridanor_ReadGenericCommandPacket(void *handle, void (*callback)(int, int), uint8_t **payload,
                                                 uint32_t *payloadSize, uint32_t timeoutInSeconds, uint16_t *command)
{
    (void)timeoutInSeconds;
    return read_packet(handle, callback, payload, payloadSize, command);
}

EXPORT uint32_t Pridanor_PingReceiver(void *handle, uint32_t timeoutSeconds)
{
    (void)timeoutSeconds;
    load_state();
    return (port_of(handle) && S.attached) ? 0 : ErrPingFailed;
}

EXPORT uint32_t Pridanor_ExchangeCertificates(void *handle, const uint8_t *entityCert, uint32_t entityCertLength,
                                             const uint8_t *issuerCert, uint32_t issuerCertLength,
                                             const uint8_t *salt, uint32_t saltLength,
                                             uint8_t **peerEntityCert, uint32_t *peerEntityCertLength,
                                             uint8_t **peerIssuerCert, uint32_t *peerIssuerCertLength,
                                             uint8_t **peerSalt, uint32_t *peerSaltLength, uint32_t timeoutInSeconds)
{
    Port *p = port_of(handle);
    (void)timeoutInSeconds;
    if (!peerEntityCert || !peerIssuerCert || !peerSalt || !peerEntityCertLength || !peerIssuerCertLength || !peerSaltLength)
        return ErrNullPointer;
    load_state();
    if (!p) return ErrPortNotOpen;
    if (!S.attached) return ErrWritePortFailed;
    if (!entityCert || !entityCertLength || !issuerCert || !issuerCertLength || !salt || !saltLength)
        return ErrInvalidParameter;
    p->keyed = 0; /* a new session starts; the key follows */
    *peerEntityCert = from_hex(EntityCertHex, peerEntityCertLength);
    *peerIssuerCert = from_hex(IssuerCertHex, peerIssuerCertLength);
    *peerSalt = from_hex(DeviceSaltHex, peerSaltLength);
    return (*peerEntityCert && *peerIssuerCert && *peerSalt) ? 0 : ErrOutOfMemory;
}

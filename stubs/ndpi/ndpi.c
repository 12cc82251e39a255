/* Stand-in for nDPI.dll, the deep packet inspection library the engine asks for the application
 * protocol of each packet. This one names a flow by its well-known TCP or UDP port: the protocol
 * id is the port, and its name comes from the table below. Built as libnDPI.so beside the programs. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

static const struct { uint16_t port; const char *name; } known[] = {
    {20, "FTP-Data"}, {21, "FTP"}, {22, "SSH"}, {23, "Telnet"}, {25, "SMTP"}, {53, "DNS"},
    {67, "DHCP"}, {68, "DHCP"}, {80, "HTTP"}, {110, "POP3"}, {123, "NTP"}, {137, "NetBIOS"},
    {143, "IMAP"}, {161, "SNMP"}, {389, "LDAP"}, {443, "HTTPS"}, {445, "SMB"}, {465, "SMTPS"},
    {587, "SMTP"}, {993, "IMAPS"}, {995, "POP3S"}, {1194, "OpenVPN"}, {1723, "PPTP"},
    {3306, "MySQL"}, {3389, "RDP"}, {5060, "SIP"}, {5222, "XMPP"}, {5432, "PostgreSQL"},
    {6881, "BitTorrent"}, {8080, "HTTP-Proxy"}
};
#define KNOWN (sizeof(known) / sizeof(known[0]))
#define COUNT 8081

static const char *names[COUNT];

uint32_t GetProtocolsCount(void) { return COUNT; }

char **GetAllProtocols(void)
{
    for (int i = 0; i < COUNT; i++)
        names[i] = "Unknown";
    for (unsigned i = 0; i < KNOWN; i++)
        names[known[i].port] = known[i].name;
    return (char **)names;
}

void *SetupDetection(void) { return malloc(1); }

void TerminateDetection(void *detection) { free(detection); }

void Free(void *pointer) { free(pointer); }

static int is_known(uint16_t port)
{
    for (unsigned i = 0; i < KNOWN; i++)
        if (known[i].port == port)
            return 1;
    return 0;
}

/* The packets are Ethernet frames laid one after another in data, each starting at its offset;
 * returns one protocol id per packet (0 where neither port is known), to be freed with Free. */
uint16_t *InspectMany(const uint8_t *data, uint64_t length, const uint32_t *offsets, uint32_t count, void *detection)
{
    uint16_t *ids = calloc(count ? count : 1, sizeof(uint16_t));
    for (uint32_t i = 0; i < count; i++) {
        uint64_t at = offsets[i];
        if (at + 34 > length || data[at + 12] != 0x08 || data[at + 13] != 0x00)
            continue;
        const uint8_t *ip = data + at + 14;
        uint8_t proto = ip[9];
        uint64_t l4 = at + 14 + (uint64_t)(ip[0] & 0x0F) * 4;
        if ((proto != 6 && proto != 17) || l4 + 4 > length)
            continue;
        uint16_t src = (uint16_t)(data[l4] << 8 | data[l4 + 1]);
        uint16_t dst = (uint16_t)(data[l4 + 2] << 8 | data[l4 + 3]);
        ids[i] = is_known(dst) ? dst : is_known(src) ? src : 0;
    }
    return ids;
}

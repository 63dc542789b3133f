  namespace Keystone.Utilities.Registers {
  // Table 8.2-3 Unit.
  // It is implementation dependent if one or more is supported 
  public enum RegisterUnit : byte {
    /// <summary>
    /// Unit codes are byte values. Each number is the code for that unit, so existing values must
    /// never change.
    /// </summary>
    NoUnit = 0,
    Wh = 1,
    kWh = 2,
    MWh = 3,
    GWh = 4,
    j = 5,
    kj = 6,
    Mj = 7,
    Gj = 8,
    Cal = 9,
    kCal = 10,
    MCal = 11,
    GCal = 12,
    varh = 13,
    kvarh = 14,
    Mvarh = 15,
    Gvarh = 16,
    VAh = 17,
    kVAh = 18,
    MVAh = 19,
    GVAh = 20,
    W = 21,
    kW = 22,
    MW = 23,
    GW = 24,
    var = 25,
    kvar = 26,
    Mvar = 27,
    Gvar = 28,
    VA = 29,
    kVA = 30,
    MVA = 31,
    GVA = 32,
    V = 33,
    A = 34,
    kV = 35,
    kA = 36,
    C = 37,
    K = 38,
    I = 39,
    m3 = 40,
    lh = 41,
    m3h = 42,
    m3xC = 43,
    ton = 44,
    tonh = 45,
    h = 46,
    clock = 47,
    dato1 = 48,
    dato2 = 49,
    dato3 = 50,
    number = 51,
    bar = 52,
    //extended type
    RTC = 53,
    ASCII = 54, //extra type
    /// <summary>
    /// The x10 units scale the value by ten. For example, a value of 12 in m3x10 is read as 120 m3.
    /// </summary>
    m3x10 = 55,
    tonx10 = 56,
    GJx10 = 57,
    Minutes = 58,
    Bitfield = 59,
    Seconds = 60,
    mSeconds = 61,
    Days = 62,
    RTCQ = 63, //RTC w/Quality
    Datetime = 64, //date time in common format in unit field
    /// <summary>
    /// Codes 65 to 71 are labelled with the DIF and VIF pair they correspond to.
    /// </summary>
    impL    = 65,  // DIF=1, VIF=FD1C
    Limp    = 66,  // DIF=2, VIF=FD1C
    Hz      = 67,  // DIF=1, VIF=FD1D
    Degree   =  68,  // DIF=1, VIF=FD1F
    Precent  =  69,  // DIF=1, VIF=FD1E or FD21
    USgal    =  70,  // DIF=1, VIF=FD1A
    USgalmin =  71,  // DIF=1, VIF=FD1B
    QualerexDateTime = 72, // 12 bytes DateTime as sent direct from the modem to the MAC
    /// <summary>
    /// An IPv4 value is the address followed by a 2-byte unsigned port, low byte first.
    /// </summary>
    IPv4        = 73, // 7 bytes For the address only returns The IP address followed by a port number 2 BYTES Unsigned lo byte first
    /// <summary>
    /// An IPv6 value carries only the low 7 bytes of the address plus the port, so a full address
    /// spans more than one register.
    /// </summary>
    IPv6        = 74, // 7 bytes Returns the lower 7 bytes of the IPv6 address followed by a port number 2 BYTES Unsigned lo byte first. More than 1 register.
    ft3         = 75,
    TimeHHMM    = 76,
    degF        = 77,
    mA          = 78,
    Time_PRIVITIA    = 79, // Tid i timer, minut, sekund,
    m3_imp       = 80,
    Wh_imp       = 81,
    kWh_imp      = 82

  }
}

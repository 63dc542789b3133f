// Reads a meter through Mideno.Heat.PressureMeterCommunication.Functions, as LogView's clsMain classes do:
// two registers, four records of the month log and the newest pressure events.
// Usage: FunctionsExample <serial port, e.g. /tmp/kmpB or COM3>
using System;
using System.Collections.Generic;
using Mideno.Heat.PressureMeterCommunication;

var meter = new Functions();
meter.SetComPort(args[0]);

// 1001 serial number, 68 V1
if (meter.GetData(0x3F, 2, new List<ushort> { 1001, 68 }, out List<double> values, out List<byte> units, out string error))
    for (int i = 0; i < values.Count; i++)
        Console.WriteLine($"register value {values[i]} (unit 0x{units[i]:X2})");
else
    Console.WriteLine("GetData failed: " + error);

// month log, records 1..4 (1 = newest): their dates (1003, YYMMDD) and V1 (68)
var dates = new List<double>();
var volumes = new List<double>();
if (meter.GetHistMonthData(0x3F, 1003, 1, 4, dates, out _, out error) && meter.GetHistMonthData(0x3F, 68, 1, 4, volumes, out byte unit, out error))
    for (int i = 0; i < dates.Count; i++)
        Console.WriteLine($"month {dates[i]:000000}: V1 {volumes[i]} (unit 0x{unit:X2})");
else
    Console.WriteLine("GetHistMonthData failed: " + error);

// pressure events from the newest until the oldest (control bit 3) or an empty one (bit 4)
for (byte record = 1; record <= 16; record++)
{
    if (!meter.GetPressureEvents(record, out byte control, out DateTime clock, out ushort info, out double avgPmax, out double avgPmin,
            out double ampPmax, out double ampPmin, out double avgVarSkew, out double avgAmpVar, out List<ushort> samples, out error))
    {
        Console.WriteLine("GetPressureEvents failed: " + error);
        break;
    }
    if ((control & 0x10) != 0)
        break;
    Console.WriteLine($"pressure event {record}: {clock:yyyy-MM-dd HH:mm:ss} info {info} Avg_Pmax {avgPmax} Avg_Pmin {avgPmin} "
        + $"Amp_Pmax {ampPmax} Amp_Pmin {ampPmin} Avg_VarSkew {avgVarSkew} Avg_AmpVar {avgAmpVar} samples {string.Join(";", samples)}");
    if ((control & 0x08) != 0)
        break;
}

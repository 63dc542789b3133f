using System;
using System.Collections.Generic;
using Mideno.PRIVITIA.Protocol;

namespace Mideno.Heat.PressureMeterCommunication
{
  /// <summary>
  /// The meter requests of LogView's KMP families (MC21, MC302, MC402, MC601, MC602, MC801,
  /// PressureSensor, READyGateway). Every call opens the port when it is closed, sends one request
  /// through KMPCommands.get_data and closes the port again if it opened it. Failures return false
  /// with the reason in ErrorMessage; nothing is thrown.
  /// </summary>
  public class Functions : KMPCommands
  {
    /// <summary>
    /// The PressureSensor's address; GetPressureEvents takes none.
    /// </summary>
    private const byte PressureSensorAddress = 0x3F;

    /// <summary>
    /// Sent outside any frame before the GetType request of the wake-up call. None of them is a
    /// control character, so the meter ignores them.
    /// </summary>
    private static readonly byte[] WakeUpBytes =
    {
      0x55, 0x55, 0x55, 0x55, 0x55, 0x55, 0x55, 0x55, 0x55, 0x55,
      0x55, 0x55, 0x55, 0x55, 0x55, 0x55, 0x55, 0x55, 0x55, 0x55
    };

    public Functions()
    {
    }

    /// <summary>
    /// GetRegister (0x10): request n id(2)*n; reply one record id(2) unit(1) len(1) siex(1) value(len)
    /// per register the meter has, in request order. A register the meter does not have is left out.
    /// </summary>
    /// <returns>false on a failed reply or one without records</returns>
    public bool GetData(byte bytDestinationAddress, byte bytNumberOfRegisters, List<ushort> arrRegisters, out List<double> arrValues, out List<byte> arrUnits, out string ErrorMessage)
    {
      arrValues = new List<double>();
      arrUnits = new List<byte>();

      List<byte> arrData = new List<byte>();
      arrData.Add(bytNumberOfRegisters);
      for (int i = 0; i < bytNumberOfRegisters; i++)
        arrData.AddRange(Meter_Conversion.ToByteArray(arrRegisters[i], true));

      List<byte> arrReply;
      if (!Exchange(bytDestinationAddress, ActionCode.GetRegister, arrData, null, out arrReply, out ErrorMessage))
        return false;

      int pos = 0;
      while (pos + 5 <= arrReply.Count && pos + 5 + arrReply[pos + 3] <= arrReply.Count)
      {
        arrUnits.Add(arrReply[pos + 2]);
        arrValues.Add(ToDouble(arrReply, pos + 5, arrReply[pos + 3], arrReply[pos + 4]));
        pos += 5 + arrReply[pos + 3];
      }

      if (arrValues.Count == 0)
      {
        ErrorMessage = this.ToString() + ".GetData no registers in reply";
        return false;
      }

      return true;
    }

    public bool GetHistYearData(byte bytDestinationAddress, ushort shoRegisterId, ushort shoStartRecord, byte bytNumberOfRecords, List<double> arrValues, out byte bytUnit, out string ErrorMessage)
    {
      return GetHistData(ActionCode.GetHistYearData, bytDestinationAddress, shoRegisterId, shoStartRecord, bytNumberOfRecords, arrValues, out bytUnit, out ErrorMessage);
    }

    public bool GetHistMonthData(byte bytDestinationAddress, ushort shoRegisterId, ushort shoStartRecord, byte bytNumberOfRecords, List<double> arrValues, out byte bytUnit, out string ErrorMessage)
    {
      return GetHistData(ActionCode.GetHistMonthData, bytDestinationAddress, shoRegisterId, shoStartRecord, bytNumberOfRecords, arrValues, out bytUnit, out ErrorMessage);
    }

    public bool GetHistDayData(byte bytDestinationAddress, ushort shoRegisterId, ushort shoStartRecord, byte bytNumberOfRecords, List<double> arrValues, out byte bytUnit, out string ErrorMessage)
    {
      return GetHistData(ActionCode.GetHistDayData, bytDestinationAddress, shoRegisterId, shoStartRecord, bytNumberOfRecords, arrValues, out bytUnit, out ErrorMessage);
    }

    public bool GetHistInfoData(byte bytDestinationAddress, ushort shoRegisterId, ushort shoStartRecord, byte bytNumberOfRecords, List<double> arrValues, out byte bytUnit, out string ErrorMessage)
    {
      return GetHistData(ActionCode.GetHistInfoData, bytDestinationAddress, shoRegisterId, shoStartRecord, bytNumberOfRecords, arrValues, out bytUnit, out ErrorMessage);
    }

    public bool GetHistHourData(byte bytDestinationAddress, ushort shoRegisterId, ushort shoStartRecord, byte bytNumberOfRecords, List<double> arrValues, out byte bytUnit, out string ErrorMessage)
    {
      return GetHistData(ActionCode.GetHistHourData, bytDestinationAddress, shoRegisterId, shoStartRecord, bytNumberOfRecords, arrValues, out bytUnit, out ErrorMessage);
    }

    public bool GetHistConfigData(byte bytDestinationAddress, ushort shoRegisterId, ushort shoStartRecord, byte bytNumberOfRecords, List<double> arrValues, out byte bytUnit, out string ErrorMessage)
    {
      return GetHistData(ActionCode.GetHistConfigData, bytDestinationAddress, shoRegisterId, shoStartRecord, bytNumberOfRecords, arrValues, out bytUnit, out ErrorMessage);
    }

    /// <summary>
    /// Pressure event log (0x61) of the PressureSensor at 0x3F. Request rec(1), 1 = newest.
    /// Reply ctrl(1) date(4, YYMMDD) time(4, hhmmss) info(2), then Avg_Pmax Avg_Pmin Amp_Pmax
    /// Amp_Pmin Avg_VarSkew Avg_AmpVar each as siex(1) value(4), then ns(1) and ns samples of 2
    /// bytes, all big-endian. ControlCode bit3 (0x08) marks the oldest entry, bit4 (0x10) an empty
    /// one; an empty entry's date 0 gives 2000-01-01.
    /// </summary>
    public bool GetPressureEvents(byte bytFromRecord, out byte ControlCode, out DateTime Clock, out ushort shoInfo, out double Avg_Pmax, out double Avg_Pmin, out double Amp_Pmax, out double Amp_Pmin, out double Avg_VarSkew, out double Avg_AmpVar, out List<ushort> samples, out string ErrorMessage)
    {
      ControlCode = 0;
      Clock = new DateTime(2000, 1, 1);
      shoInfo = 0;
      Avg_Pmax = Avg_Pmin = Amp_Pmax = Amp_Pmin = Avg_VarSkew = Avg_AmpVar = 0;
      samples = new List<ushort>();

      List<byte> arrData = new List<byte>();
      arrData.Add(bytFromRecord);

      List<byte> arrReply;
      if (!Exchange(PressureSensorAddress, ActionCode.GetPressureEvents, arrData, null, out arrReply, out ErrorMessage))
        return false;

      if (arrReply.Count < 42 || arrReply.Count < 42 + 2 * arrReply[41])
      {
        ErrorMessage = this.ToString() + ".GetPressureEvents reply too short";
        return false;
      }

      try
      {
        uint date = (uint)ToDouble(arrReply, 1, 4, 0);
        uint time = (uint)ToDouble(arrReply, 5, 4, 0);
        if (date != 0)
          Clock = new DateTime(2000 + (int)(date / 10000), (int)(date / 100 % 100), (int)(date % 100), (int)(time / 10000), (int)(time / 100 % 100), (int)(time % 100));
      }
      catch (Exception ex)
      {
        ErrorMessage = this.ToString() + ".GetPressureEvents " + ex.Message;
        return false;
      }

      ControlCode = arrReply[0];
      shoInfo = (ushort)(arrReply[9] << 8 | arrReply[10]);
      Avg_Pmax = ToDouble(arrReply, 12, 4, arrReply[11]);
      Avg_Pmin = ToDouble(arrReply, 17, 4, arrReply[16]);
      Amp_Pmax = ToDouble(arrReply, 22, 4, arrReply[21]);
      Amp_Pmin = ToDouble(arrReply, 27, 4, arrReply[26]);
      Avg_VarSkew = ToDouble(arrReply, 32, 4, arrReply[31]);
      Avg_AmpVar = ToDouble(arrReply, 37, 4, arrReply[36]);
      for (int i = 0; i < arrReply[41]; i++)
        samples.Add((ushort)(arrReply[42 + 2 * i] << 8 | arrReply[43 + 2 * i]));

      return true;
    }

    /// <summary>
    /// Wakes the meter through the optical eye: bytes outside any frame, then GetType (0x01) to the
    /// meter at 0x3F.
    /// </summary>
    /// <returns>true when the meter answered the GetType request</returns>
    public bool OpticaleEyeWakeUpCall(ref string ErrorMessage)
    {
      List<byte> arrReply;
      string strError;
      bool blnResult = Exchange(PressureSensorAddress, ActionCode.GetType, new List<byte>(), WakeUpBytes, out arrReply, out strError);
      ErrorMessage = strError;
      return blnResult;
    }

    /// <summary>
    /// History loggers (0x62..0x67). Request reg(2) start(2) n(1), start 1 = newest record. Reply
    /// reg(2) unit(1) len(1) siex(1) then n values of len bytes. The values are added to arrValues.
    /// </summary>
    /// <returns>false on a failed reply, another register or one without values</returns>
    private bool GetHistData(ActionCode Cid, byte bytDestinationAddress, ushort shoRegisterId, ushort shoStartRecord, byte bytNumberOfRecords, List<double> arrValues, out byte bytUnit, out string ErrorMessage)
    {
      bytUnit = 0;

      List<byte> arrData = new List<byte>();
      arrData.AddRange(Meter_Conversion.ToByteArray(shoRegisterId, true));
      arrData.AddRange(Meter_Conversion.ToByteArray(shoStartRecord, true));
      arrData.Add(bytNumberOfRecords);

      List<byte> arrReply;
      if (!Exchange(bytDestinationAddress, Cid, arrData, null, out arrReply, out ErrorMessage))
        return false;

      if (arrReply.Count < 5 || (arrReply[0] << 8 | arrReply[1]) != shoRegisterId || arrReply[3] == 0 || arrReply.Count < 5 + arrReply[3])
      {
        ErrorMessage = this.ToString() + "." + Cid.ToString() + " no values in reply";
        return false;
      }

      bytUnit = arrReply[2];
      for (int pos = 5; pos + arrReply[3] <= arrReply.Count; pos += arrReply[3])
        arrValues.Add(ToDouble(arrReply, pos, arrReply[3], arrReply[4]));

      return true;
    }

    /// <summary>
    /// Sends one request (after arrPreamble, if any) and checks the reply's CRC and CID.
    /// </summary>
    /// <param name="arrReply">the reply's data, after the CID</param>
    private bool Exchange(byte bytDestinationAddress, ActionCode Cid, List<byte> arrData, byte[] arrPreamble, out List<byte> arrReply, out string ErrorMessage)
    {
      arrReply = null;
      bool blnPortOpened = false;
      try
      {
        if (!HandlePortOpen(out blnPortOpened, out ErrorMessage))
          return false;

        KMPDataFrame objKMPDataFrame = new KMPDataFrame(
            KMPControlCharacters.TXStart,
            bytDestinationAddress,
            (byte)Cid,
            arrData,
            KMPControlCharacters.StopByte);

        List<byte> arrCommBuffer = objKMPDataFrame.GetCommBuffer();
        if (arrPreamble != null)
          arrCommBuffer.InsertRange(0, arrPreamble);

        List<byte> ansBuffer = get_data(arrCommBuffer, out ErrorMessage);
        if (ansBuffer == null)
          return false;

        KMPDataFrame objReplyDataFrame = new KMPDataFrame(ansBuffer);
        if (!objReplyDataFrame.CRC)
        {
          ErrorMessage = this.ToString() + "." + Cid.ToString() + " CRC Error";
          return false;
        }
        if (objReplyDataFrame.CID != (byte)Cid)
        {
          ErrorMessage = this.ToString() + "." + Cid.ToString() + " reply to another command";
          return false;
        }

        arrReply = objReplyDataFrame.Data;
        return true;
      }
      catch (Exception ex)
      {
        ErrorMessage = this.ToString() + "." + Cid.ToString() + " " + ex.Message;
        return false;
      }
      finally
      {
        HandlePortClose(blnPortOpened);
      }
    }

    /// <summary>
    /// A KMP register value: len bytes of unsigned big-endian mantissa, siex bit7 = sign of the
    /// value, bit6 = sign of the exponent, bits 0-5 = exponent, so 0x42 and 1234567 give 12345.67.
    /// </summary>
    private static double ToDouble(List<byte> arrBytes, int pos, int len, byte siex)
    {
      ulong mantissa = 0;
      for (int i = 0; i < len; i++)
        mantissa = (mantissa << 8) | arrBytes[pos + i];

      int exponent = siex & 0x3F;
      // Dividing by the exact power of ten gives the nearest double, e.g. 12345.67 and not 12345.670000000002.
      double value = (siex & 0x40) != 0 ? mantissa / Math.Pow(10, exponent) : mantissa * Math.Pow(10, exponent);

      return (siex & 0x80) != 0 ? -value : value;
    }
  }
}

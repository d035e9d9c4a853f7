// Stand-in for FTDI's D2XX driver wrapper (FTD2XX_NET), which needs FTDI's Windows driver and is
// served by no registry. Only the members this program calls. Its devices are the /dev/ttyUSB*
// ports in name order; the strap pins come from the environment variable FTDI_PIN_STATES (hex,
// default 06).
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace FTD2XX_NET
{
  public class FTDI
  {
    public enum FT_STATUS
    {
      FT_OK,
      FT_INVALID_HANDLE,
      FT_DEVICE_NOT_FOUND,
      FT_DEVICE_NOT_OPENED,
      FT_IO_ERROR
    }

    private string mPortName;

    public bool IsOpen
    {
      get { return mPortName != null; }
    }

    private static string[] Devices()
    {
      return Directory.GetFiles("/dev", "ttyUSB*").OrderBy(name => name, StringComparer.Ordinal).ToArray();
    }

    public FT_STATUS GetNumberOfDevices(ref uint devcount)
    {
      devcount = (uint)Devices().Length;
      return FT_STATUS.FT_OK;
    }

    public FT_STATUS OpenByIndex(uint index)
    {
      string[] devices = Devices();
      if (index >= devices.Length)
      {
        return FT_STATUS.FT_DEVICE_NOT_FOUND;
      }
      mPortName = devices[index];
      return FT_STATUS.FT_OK;
    }

    public FT_STATUS GetCOMPort(out string comPortName)
    {
      comPortName = mPortName ?? string.Empty;
      return IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_OPENED;
    }

    public FT_STATUS SetBitMode(byte mask, byte bitMode)
    {
      return IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_OPENED;
    }

    public FT_STATUS GetPinStates(ref byte bitMode)
    {
      if (!IsOpen)
      {
        return FT_STATUS.FT_DEVICE_NOT_OPENED;
      }
      string pins = Environment.GetEnvironmentVariable("FTDI_PIN_STATES");
      bitMode = byte.Parse(string.IsNullOrEmpty(pins) ? "06" : pins, NumberStyles.HexNumber);
      return FT_STATUS.FT_OK;
    }

    public FT_STATUS Close()
    {
      mPortName = null;
      return FT_STATUS.FT_OK;
    }
  }
}

using FTD2XX_NET;

namespace QSBFirmwareUpdater
{
  /// <summary>
  /// Finds a board's D2XX device index from the name of its serial port.
  /// </summary>
  internal static class FTDIExtensions
  {
    /// <summary>
    /// Opens each D2XX device in turn and compares its port name with portName. Returns false,
    /// with index 0, when no device has that port.
    /// </summary>
    public static bool GetFTDIDeviceIndexFromComPort(this FTDI ftdi, string portName, out uint index)
    {
      uint deviceCount = 0;
      index = 0;

      if (ftdi.GetNumberOfDevices(ref deviceCount) != FTDI.FT_STATUS.FT_OK)
      {
        return false;
      }

      for (uint device = 0; device < deviceCount; device++)
      {
        string comPort;
        if (ftdi.OpenByIndex(device) == FTDI.FT_STATUS.FT_OK)
        {
          bool found = ftdi.GetCOMPort(out comPort) == FTDI.FT_STATUS.FT_OK && comPort == portName;
          ftdi.Close();
          if (found)
          {
            index = device;
            return true;
          }
        }
      }

      return false;
    }
  }
}

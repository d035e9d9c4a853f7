using System;

namespace QSBFirmwareUpdater
{
  /// <summary>
  /// Event arguments for a device connected event.
  /// </summary>
  public class QSBDeviceConnectionEventArgs : EventArgs
  {
    /// <summary>
    /// Member variable backing for the Device property
    /// </summary>
    private object mDevice;

    /// <summary>
    /// Initializing constructor.
    /// </summary>
    /// <param name="device"></param>
    public QSBDeviceConnectionEventArgs(object device)
    {
      // The device is stored as an untyped object, and the handler must cast it.
      mDevice = device;
    }

    /// <summary>
    /// Get the assigned device
    /// </summary>
    public object Device
    {
      get
      {
        return mDevice;
      }
    }
  }
}

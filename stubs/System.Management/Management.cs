// Stand-in for Windows' WMI (System.Management), which Mono does not implement. Only the types and
// members this program calls. The event watcher compares SerialPort.GetPortNames() every
// WithinInterval and raises an __InstanceCreationEvent or __InstanceDeletionEvent for each port
// that appeared or went, whose TargetInstance names an FTDI USB serial device in "Dependent".
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace System.Management
{
  public class ConnectionOptions
  {
    public bool EnablePrivileges { get; set; }
  }

  public class ManagementScope
  {
    /// <summary>
    /// The path is ignored in this stub, while the real ManagementScope keeps it as its Path.
    /// </summary>
    public ManagementScope(string path)
    {
      Options = new ConnectionOptions();
    }

    public ConnectionOptions Options { get; private set; }
  }

  public class WqlEventQuery
  {
    public string EventClassName { get; set; }

    public TimeSpan WithinInterval { get; set; }

    public string Condition { get; set; }
  }

  public class PropertyData
  {
    public object Value { get; set; }
  }

  public class ManagementBaseObject : IDisposable
  {
    public ManagementBaseObject(string classPath)
    {
      ClassPath = classPath;
      Properties = new Dictionary<string, PropertyData>();
    }

    public string ClassPath { get; private set; }

    public Dictionary<string, PropertyData> Properties { get; private set; }

    public void Dispose()
    {
      Properties.Clear();
    }
  }

  public class EventArrivedEventArgs : EventArgs
  {
    public EventArrivedEventArgs(ManagementBaseObject newEvent)
    {
      NewEvent = newEvent;
    }

    public ManagementBaseObject NewEvent { get; private set; }
  }

  public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

  public class ManagementEventWatcher
  {
    private readonly WqlEventQuery mQuery;
    private Timer mTimer;
    private string[] mPorts;

    /// <summary>
    /// The scope and the query's EventClassName and Condition are ignored in this stub, so every
    /// handler gets both creation and deletion events, unlike WMI, which delivers only the events
    /// that match the query.
    /// </summary>
    public ManagementEventWatcher(ManagementScope scope, WqlEventQuery query)
    {
      mQuery = query;
    }

    public event EventArrivedEventHandler EventArrived;

    public void Start()
    {
      mPorts = SerialPort.GetPortNames();
      mTimer = new Timer(Poll, null, mQuery.WithinInterval, mQuery.WithinInterval);
    }

    public void Stop()
    {
      if (mTimer != null)
      {
        mTimer.Dispose();
        mTimer = null;
      }
    }

    private void Poll(object state)
    {
      string[] ports = SerialPort.GetPortNames();
      string[] before = mPorts;
      mPorts = ports;
      foreach (string port in ports.Except(before))
      {
        Raise("__InstanceCreationEvent", port);
      }
      foreach (string port in before.Except(ports))
      {
        Raise("__InstanceDeletionEvent", port);
      }
    }

    private void Raise(string eventClass, string port)
    {
      ManagementBaseObject device = new ManagementBaseObject("Win32_USBControllerDevice");
      device.Properties["Dependent"] = new PropertyData
      {
        Value = "Win32_PnPEntity.DeviceID=\"FTDIBUS\\\\VID_0403+PID_6001+" + port + "\""
      };
      ManagementBaseObject newEvent = new ManagementBaseObject(eventClass);
      newEvent.Properties["TargetInstance"] = new PropertyData { Value = device };
      EventArrivedEventHandler handler = EventArrived;
      if (handler != null)
      {
        handler(this, new EventArrivedEventArgs(newEvent));
      }
    }
  }
}

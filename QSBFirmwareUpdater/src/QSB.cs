using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using FTD2XX_NET;
using System.IO.Ports;
using System.Threading;
using System.Management;

namespace QSBFirmwareUpdater
{
  /// <summary>
  /// Serial port wrapper for the board. The DataReceived thread appends incoming text to
  /// mInputBuffer, and the register calls poll that buffer until a '!' terminator arrives or a
  /// timeout expires.
  /// </summary>
  internal class QSB : SerialPort
  {
    /// <summary>
    /// Number of milliseconds to wait before assuming the encoder device has reset
    /// </summary>
    private const int WAIT_FOR_RESET = 1000;

    #region Define constants

    /// <summary>
    /// Default read timeout
    /// </summary>
    private const int DEFAULT_READ_TIMEOUT = 150;

    /// <summary>
    /// Default write timeout
    /// </summary>
    private const int DEFAULT_WRITE_TIMEOUT = 1000;

    /// <summary>
    /// Default baud rate
    /// </summary>
    private const int DEFAULT_BAUD_RATE = 230400;

    /// <summary>
    /// Old baud rate
    /// </summary>
    private const int OLD_BAUD_RATE = 115200;

    /// <summary>
    /// Value to write to config register to save to flash
    /// </summary>
    private const uint SAVE_CONFIGURATION = 3;

    /// <summary>
    /// Response format register value for hex, new line and carriage return
    /// </summary>
    private const byte DEFAULT_RESPONSE_FORMAT = 0x0B;

    /// <summary>
    /// Length of a response without a time stamp.
    /// </summary>
    private const int REPLY_LENGTH_WITHOUT_TIMESTAMP = 11;

    /// <summary>
    /// Serial port response delimiter.
    /// </summary>
    private const string DELIMITER = "\n";

    #endregion

    /// <summary>
    /// Register transaction type enumeration
    /// </summary>
    private enum TransactionType
    {
      /// <summary>
      /// Read replies start with 'r' and write replies with 'w'. GetReply matches that first letter
      /// against this value.
      /// </summary>
      Read,
      Write
    }

    /// <summary>
    /// Baud Rate code enumeration
    /// </summary>
    public enum BaudRateCode
    {
      /// <summary>
      /// Declaration order is the scan order. GetNextBaudRateCode steps one code at a time and
      /// wraps from Baud256000 back to Baud9600, so reordering changes the sequence Connect tries.
      /// </summary>
      Baud9600,
      Baud19200,
      Baud38400,
      Baud56000,
      Baud115200,
      Baud128000,
      Baud230400,
      Baud256000,
    }

    /// <summary>
    /// Quadrature encoder counter register enumeration
    /// </summary>
    public enum Register
    {
      /// <summary>
      /// Encoder mode.
      /// </summary>
      EncoderMode,
      /// <summary>
      /// 8-bit General-purpose digital input/output.
      /// </summary>
      DigitalIO,
      /// <summary>
      /// I/O pin configuration.
      /// </summary>
      DigitalIOConfiguration,
      /// <summary>
      /// Counter Mode 0 - Lower 16-bit counter configuration.
      /// </summary>
      CounterMode0,
      /// <summary>
      /// Counter Mode 1 - Upper 16-bit counter configuration.
      /// </summary>
      CounterMode1,
      /// <summary>
      /// 32-bit captured encoder count.
      /// </summary>
      CapturedEncoderCounter,
      /// <summary>
      /// Encoder status.
      /// </summary>
      EncoderStatus,
      /// <summary>
      /// Latched counter outputs.
      /// </summary>
      EncoderOutputLatch,
      /// <summary>
      /// Preset match Register
      /// </summary>
      PresetMatch,
      /// <summary>
      /// Value to clear preset match count.
      /// </summary>
      Clear,
      /// <summary>
      /// Value to load preset match count.
      /// </summary>
      Load,
      /// <summary>
      /// Preset match count threshold.
      /// </summary>
      Threshold,
      /// <summary>
      /// Time interval between measurements.
      /// </summary>
      IntervalRate,
      /// <summary>
      /// 32-bit time-stamp
      /// </summary>
      TimeStamp,
      /// <summary>
      /// Read encoder.
      /// </summary>
      ReadEncoder,
      /// <summary>
      /// Motor step toggle rate
      /// </summary>
      StepRate,
      /// <summary>
      /// Motor acceleration
      /// </summary>
      Acceleration,
      /// <summary>
      /// Motor number of steps to move.
      /// </summary>
      StepsToMove,
      /// <summary>
      /// Motor jog rate.
      /// </summary>
      JogRate,
      /// <summary>
      /// Motor status.
      /// </summary>
      MotorStatus,
      /// <summary>
      /// Version and serial number.
      /// </summary>
      Version,
      /// <summary>
      /// Response format.
      /// </summary>
      ResponseFormat,
      /// <summary>
      /// Execute commands.
      /// </summary>
      Command,

      /// <summary>
      /// The numeric value of each member is sent as two hex digits, so inserting or reordering
      /// members changes the register addressed. For example, StepRate is 15 and goes out as "R0F".
      /// </summary>
      EnumCount
    }

    /// <summary>
    /// Response hex, linefeed, carriage return, time stamp enumeration
    /// </summary>
    [Flags]
    public enum ResponseFormatFlags
    {
      /// <summary>
      /// These flags combine in the response format register. DEFAULT_RESPONSE_FORMAT 0x0B is
      /// lineFeed | carriageReturn | spaceBetweenFields, which leaves the time stamp off so replies
      /// stay at REPLY_LENGTH_WITHOUT_TIMESTAMP.
      /// </summary>
      lineFeed = 0x01,
      carriageReturn = 0x02,
      timeStamp = 0x04,
      spaceBetweenFields = 0x08
    }

    #region Member variables

    /// <summary>
    /// Version of this device
    /// </summary>
    private byte mVersion;

    /// <summary>
    /// Name of this device
    /// </summary>
    private String mModel;

    /// <summary>
    /// Production type.
    /// </summary>
    private byte mProductType;

    /// <summary>
    /// Serial number of this device
    /// </summary>
    private int mSerialNumber;

    // The configuration fields are static: the QSB that reconnects after a firmware update writes
    // back what the one before it read.

    /// <summary>
    /// Quadrature encoder counter mode of operation register
    /// </summary>
    private static uint mMode;

    /// <summary>
    /// Digital input/output configuration
    /// </summary>
    private static uint mIOConfiguration;

    /// <summary>
    /// Counter mode 0 - lower 16-bit counter configuration
    /// </summary>
    private static uint mCounterMode0;

    /// <summary>
    /// Counter mode 1 - upper 16-bit counter configuration
    /// </summary>
    private static uint mCounterMode1;

    /// <summary>
    /// Preset match count
    /// </summary>
    private static uint mPresetMatch;

    /// <summary>
    /// Preset match threshold
    /// </summary>
    private static uint mThreshold;

    /// <summary>
    /// Time interval between measurements
    /// </summary>
    private static uint mIntervalRate;

    /// <summary>
    /// Motor toggle rate
    /// </summary>
    private static uint mStepRate;

    /// <summary>
    /// Motor ramp up rate
    /// </summary>
    private static uint mAcceleration;

    /// <summary>
    /// Steps motor to take
    /// </summary>
    private static uint mStepsToMove;

    /// <summary>
    /// Jog rate
    /// </summary>
    private static uint mJogRate;

    /// <summary>
    /// Updating state of this device
    /// </summary>
    private bool mUpdating;

    /// <summary>
    /// The dialog parent as an I/O window.
    /// </summary>
    private IWin32Window mParent;

    /// <summary>
    /// Input buffer
    /// </summary>
    private StringBuilder mInputBuffer;

    /// <summary>
    /// FTD2XX driver bit bang io object.
    /// </summary>
    private FTDI mMyFTDI;

    /// <summary>
    /// Under Mono, which never raises DataReceived, polls the port for arriving bytes instead.
    /// </summary>
    private System.Threading.Timer mReceivePoll;

    #endregion
    
    #region Properties
    
    /// <summary>
    /// Created lazily, and created again after the exception path in DeterminePCBVersion sets the
    /// field to null.
    /// </summary>
    public FTDI MyFTDI
    {
      get
      {
        if (mMyFTDI == null)
        {
          mMyFTDI = new FTDI();
        }

        return mMyFTDI;
      }
    }

    #endregion
    #region Define events

    public delegate void QSBMessageEventHandler(String message);
    public event QSBMessageEventHandler OnMessageEvent;

    #endregion

    #region Initialization

    /// <summary>
    /// Stripped from both ends of outgoing commands so that the "\r\n" added by SendReceive is the
    /// only terminator.
    /// </summary>
    private readonly char[] TRIM_CHARS = { ' ', '\n', '\r', '!' };

    /// <summary>
    /// Mutex used to ensure threads don't read and write simultaneously
    /// </summary>
    protected readonly object mReadWriteLock = new object();

    /// <summary>
    /// Constructor, initializes with properties.
    /// </summary>
    public QSB(IWin32Window parent) : base()
    {
      // WriteLine appends this after the "\r\n" that SendReceive already adds.
      NewLine = DELIMITER;

      // default to the value when electrical QSB engineering and admin have established.
      BaudRate = DEFAULT_BAUD_RATE;
      DataBits = 8;
      StopBits = StopBits.One;
      Handshake = Handshake.None;
      Parity = Parity.None;
      ReadTimeout = DEFAULT_READ_TIMEOUT;
      WriteTimeout = DEFAULT_WRITE_TIMEOUT;
      mParent = parent;

      // Allocate input buffer
      mInputBuffer = new StringBuilder();

      // Runs on a thread-pool thread, not the UI thread, which is why the buffer is locked.
      DataReceived += new SerialDataReceivedEventHandler(OnDataReceived);

      if (Type.GetType("Mono.Runtime") != null)
      {
        mReceivePoll = new System.Threading.Timer(PollReceived, null, 5, 5);
      }
    }

    #endregion

    /// <summary>
    /// Hands waiting bytes to OnDataReceived as the event would. It stays idle while the port is
    /// closed, so it outlives Close and serves the next Open.
    /// </summary>
    private void PollReceived(object state)
    {
      try
      {
        if (IsOpen && BytesToRead > 0)
        {
          OnDataReceived(this, null);
        }
      }
      catch (Exception)
      {
        // The port closed between the check and the read; the next tick finds it closed.
      }
    }

    /// <summary>
    /// Callback for data received.
    /// </summary>
    private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
    {
      // Events can still arrive while the port closes, and reading a closed port would throw.
      if (IsOpen)
      {
        try
        {
          lock (mInputBuffer)
          {
            mInputBuffer.Append(ReadExisting());

            // Caps the buffer at 16384 characters so unsolicited output cannot grow it without
            // bound.
            if (mInputBuffer.Length > 16384)
            {
              // Hmm, big buffer. Flush it in case it's a problem.
              FlushInputBuffer();
              PostMessage("Input buffer overflow. Flushing input buffer.");
            }
          }
        }
        catch (Exception ex)
        {
          // Exceptions here are reported through PostMessage and not thrown, because nothing above
          // the event thread would catch them.
          PostMessage("Caught exception in SerialPort_DataReceived: " + ex.Message);
        }
      }
    }

    /// <summary>
    /// Post text the the scope.
    /// </summary>
    private void PostMessage(string message)
    {
      // The event has no subscribers until the form attaches a handler, so it is null-checked.
      if (OnMessageEvent != null)
      {
        OnMessageEvent(message);
      }
    }

    /// <summary>
    /// Establish communications with the device  on the specified port.
    /// </summary>
    public void Connect(uint serialProductVersion)
    {
      // Extract the version and serial number.
      mSerialNumber = (int)((serialProductVersion & 0xFFFFF000) >> 12);
      // Layout is serial in bits 31..12, product in bits 11..8 and version in bits 7..0. For
      // example, 0x12345A07 gives serial 0x12345, product 0xA and version 0x07.
      mProductType = (byte)((serialProductVersion & 0x00000F00) >> 8);
      mVersion = (byte)(serialProductVersion & 0x000000FF);

      // Connect may overwrite these fields again from the device or from the dialog.
      Connect();  // Pass along the serial product and model, if any.
    }

    /// <summary>
    /// Flush input buffer
    /// </summary>
    private void FlushInputBuffer()
    {
      // Flush the buffer.
      if (mInputBuffer.Length > 0)
      {
        lock (mInputBuffer)
        {
          // The caller's unlocked length check can be stale, so the removal is done under the
          // lock.
          mInputBuffer.Remove(0, mInputBuffer.Length);
        }
      }
    }

    /// <summary>
    /// Establish communications with the device  on the specified port.
    /// </summary>
    public void Connect()
    {
      // Close the port if we are connected.
      if (IsOpen)
      {
        // Reopening lets the recursive calls below apply a changed BaudRate.
        Close();
      }

      try
      {
        // Validate port name.
        if (PortName != "?")
        {
          // Open the serial port.
          Open();

          // Baud rate search. Reset is retried at each rate in the table until the device answers
          // or the scan wraps back to the starting rate.
          if (IsOpen)
          {
            // Save the current baud rate
            int initialBaudRate = BaudRate;

            bool responded = Reset();

            while (!responded)
            {
              // Each failed try costs up to WAIT_FOR_RESET plus DEFAULT_READ_TIMEOUT, so a full
              // scan of eight rates takes roughly nine seconds.
              BaudRate = GetNextBaudRate(BaudRate);
              Thread.Sleep(DEFAULT_READ_TIMEOUT);
              responded = Reset();

              if (BaudRate == initialBaudRate)
              {
                break;
              }
            }

            // mInputBuffer still holds the reset banner that Reset collected, and the parsing
            // below reads it.
            if (responded)
            {
              // If we aren't updating, then we don't want to change what was displayed
              // from the discover process.
              if (!Updating)
              {
                // Zeroing forces the prompt below unless an update is in progress and
                // Connect(uint) supplied the values.
                mSerialNumber = 0;
                mProductType = 0;
                mVersion = 0;
              }

              // We got a valid response from the device so update what we will start off its name with.
              String[] tokens = mInputBuffer.ToString().Split('!');

              // Text before the first '!' is the banner; it is empty if nothing arrived.
              mModel = tokens[0].Trim();

              PostMessage("Connect returned: " + (mModel.Length > 0 ? mModel : "NO RESPONSE"));

              // A banner containing "Initialize" means the product and serial number must be
              // written before normal use.
              if (mModel.Contains("Initialize"))
              {
                if (mModel.Contains(" "))  // Initialized already.
                {
                  mModel = mModel.Split(' ')[0];
                }
                else if (mModel.Contains("?")) // Incorrect baud rate
                {
                  // Toggle to the other baud rate.
                  if (BaudRate == DEFAULT_BAUD_RATE)
                  {
                    // The board answered but garbled, so only the two known rates are toggled and
                    // the port is reopened.
                    BaudRate = OLD_BAUD_RATE;
                  }
                  else
                  {
                    BaudRate = DEFAULT_BAUD_RATE;
                  }

                  mModel = "Incorrect baud rate";
                  // Reopens the port at the toggled rate and repeats the whole sequence, which
                  // leaves nothing more to do here.
                  Connect();          // Recursive call to try other baud rate.
                  return;
                }
                else
                {
                  mModel = "QSB";
                }

                // All three zero means nothing came from the caller or the device, so the user
                // must supply the values.
                if (mSerialNumber + mProductType + mVersion == 0)
                {
                  uint serialProductVersion = PromptUserForProductAndSerialNumber();

                  // Extract the serial number.
                  mSerialNumber = (int)((serialProductVersion & 0xFFFFF000) >> 12);
                  mProductType = (byte)((serialProductVersion & 0x00000F00) >> 8);
                  mVersion = (byte)(serialProductVersion & 0x000000FF);
                }

                // Write the serial number.
                if (mSerialNumber + mProductType + mVersion > 0)
                {
                  PostMessage("Updating product and serial number...");
                  // X5, X1 and X2 rebuild the same 8-hex-digit layout used when decoding. A serial
                  // number above 0xFFFFF or a product type above 0xF yields more than 8 digits,
                  // UInt32.Parse then throws OverflowException, and the outer catch reports it.
                  if (WriteRegister(Register.Version, UInt32.Parse(mSerialNumber.ToString("X5") + mProductType.ToString("X1") + mVersion.ToString("X2"), System.Globalization.NumberStyles.AllowHexSpecifier)))
                  {
                    // Reconnect to update device.
                    Connect();
                  }
                  else
                  {
                    PostMessage("Failed to write product and serial number.");
                  }
                }
                else
                {
                  PostMessage("No model or serial number specified.");
                }
              }
              else
              {
                // Get the model.
                if (mModel.Contains(" "))  // Initialized already.
                {
                  mModel = mModel.Split(' ')[0];
                }

                // Force the response format the way we want so that our parsing will work correctly.
                WriteRegister(Register.ResponseFormat, DEFAULT_RESPONSE_FORMAT);

                // Get the version.
                uint serialProductVersion = ReadRegister(Register.Version);

                // Extract the version.
                mSerialNumber = (int)((serialProductVersion & 0xFFFFF000) >> 12);
                mProductType = (byte)((serialProductVersion & 0x00000F00) >> 8);
                mVersion = (byte)(serialProductVersion & 0x000000FF);
              }
            }
            else
            {
              // After the scan has failed, the port is closed so the next Connect starts from a
              // clean state.
              PostMessage("Did not recognize device on port " + PortName + ".");
              Close();
            }
          }
        }
      }
      catch (Exception ex)
      {
        PostMessage("Caught exception attempting to open COM Port: " + ex.Message);
      }
    }

    /// <summary>
    /// Read the configuration.
    /// </summary>
    public bool ReadConfig()
    {
      // Any register read that throws aborts the sequence, leaving the fields after it with their
      // old values.
      bool success = false;

      try
      {
        // Get the current QSB configuration.
        mMode = ReadRegister(Register.EncoderMode);
        mIOConfiguration = ReadRegister(Register.DigitalIOConfiguration);
        mCounterMode0 = ReadRegister(Register.CounterMode0);
        mCounterMode1 = ReadRegister(Register.CounterMode1);
        mPresetMatch = ReadRegister(Register.PresetMatch);
        mThreshold = ReadRegister(Register.Threshold);
        mIntervalRate = ReadRegister(Register.IntervalRate);
        mStepRate = ReadRegister(Register.StepRate);
        mAcceleration = ReadRegister(Register.Acceleration);
        mStepsToMove = ReadRegister(Register.StepsToMove);
        mJogRate = ReadRegister(Register.JogRate);
        success = true;
      }
      catch (Exception ex)
      {
        PostMessage("Caught exception in ReadConfig(): " + ex.Message);
      }

      return success;
    }

    /// <summary>
    /// Write the configuration.
    /// </summary>
    public bool WriteConfig()
    {
      // Individual WriteRegister results are not checked, so only exceptions make this return
      // false.
      bool success = false;

      try
      {
        // Write the QSB configuration.
        WriteRegister(Register.EncoderMode, mMode);
        WriteRegister(Register.DigitalIOConfiguration, mIOConfiguration);
        WriteRegister(Register.CounterMode0, mCounterMode0);
        WriteRegister(Register.CounterMode1, mCounterMode1);
        WriteRegister(Register.PresetMatch, mPresetMatch);
        WriteRegister(Register.Threshold, mThreshold);
        WriteRegister(Register.IntervalRate, mIntervalRate);
        WriteRegister(Register.StepRate, mStepRate);
        WriteRegister(Register.Acceleration, mAcceleration);
        WriteRegister(Register.StepsToMove, mStepsToMove);
        WriteRegister(Register.JogRate, mJogRate);

        // Save configuration to flash.
        WriteRegister(Register.Command, SAVE_CONFIGURATION);

        success = true;
      }
      catch (Exception ex)
      {
        PostMessage("Caught exception in WriteConfig(): " + ex.Message);
      }

      return success;
    }

    /// <summary>
    /// Reset the QSB device and flush its input buffer. rts=1, dtr=1, dtr=0, dtr=1
    /// </summary>
    public bool Reset()
    {
      // Clearing first ensures the '!' wait below sees only the banner produced after this reset.
      FlushInputBuffer();

      // Toggle the RTS, then toggle the DTR to reset the device. 
      RtsEnable = true;
      // Driving DTR low holds the board in reset. Bytes received while it is held are discarded
      // before DTR is raised again to release it.
      DtrEnable = false;

      DiscardInBuffer();

      DtrEnable = true;

      // Wait for the device to come up and respond.
      DateTime timeout = DateTime.Now + TimeSpan.FromMilliseconds(WAIT_FOR_RESET);

      // Polls every 5 ms for up to WAIT_FOR_RESET for the first '!' of the banner.
      while (timeout > DateTime.Now && (mInputBuffer.ToString().Contains("!") == false))
      {
        Thread.Sleep(5);
      }

      // Suss out what we have got. The easiest is to just check the response length - but it should also
      // neeed a certain value or group.
      string response = mInputBuffer.ToString();

      // Needs at least 9 characters plus a known banner or error word, so line noise at the wrong
      // baud rate is not taken as a reply.
      return (response.Length >= 9) && (response.Contains("QSB") || response.Contains("Initialize") ||
        // These are the known error responses that we can get.
        response.Contains("EDIVIDE") || response.Contains("EEPOT") || response.Contains("EQUAD") ||
        response.Contains("ESWITCH"));
    }

    /// <summary>
    /// Get a response with a time out..
    /// </summary>
    private uint GetReply(TransactionType type, Register register, out bool success)
    {
      // Returns 0 when no matching reply arrives; check success and not the value.
      uint registerValue = 0;
      success = false;

      try
      {
        // Wait for a response.
        Thread.Sleep(10);

        String raw = String.Empty;
        String value = String.Empty;

        int endResponse = 0;
        int startResponse = -1;
        DateTime timeout = DateTime.Now + TimeSpan.FromMilliseconds(DEFAULT_READ_TIMEOUT);
        while (timeout > DateTime.Now && !success)
        {
          // endResponse carries over between polls, so characters already scanned are not
          // revisited.
          for (; endResponse < mInputBuffer.Length; endResponse++)
          {
            char next = mInputBuffer[endResponse];

            // 'r', 'w' or 'x' marks the start of a reply, and the latest one seen wins.
            if (next == 'r' || next == 'w' || next == 'x')
            {
              startResponse = endResponse;
            }
            // Check for the end of a response (empty command, error or ack)
            else if ((next == '!' || next == '\r' || next == '\n') && startResponse >= 0)
            {
              raw = mInputBuffer.ToString(0, endResponse);   // Save the raw line.
              value = raw.Substring(startResponse, endResponse - startResponse);

              // Buffer counts are unsafe because of the multi threading, remove the results we found.
              lock (mInputBuffer)
              {
                // Consumes through the terminator, so the next scan starts at the following reply.
                mInputBuffer.Remove(0, endResponse + 1);
              }

              // Evaluate the response.
              value = value.Replace(" ", "");
              // A reply such as "r0F000001F4" is 11 characters: 'r', register 0x0F, then value
              // 0x000001F4 = 500. Shorter replies or ones for another register are dropped.
              if (value.Length >= REPLY_LENGTH_WITHOUT_TIMESTAMP &&
                  ((value[0] == 'r' && type == TransactionType.Read) ||
                  (value[0] == 'w' && type == TransactionType.Write)) &&
                  Byte.Parse(value.Substring(1, 2), System.Globalization.NumberStyles.AllowHexSpecifier) == (byte)register)
              {
                registerValue = UInt32.Parse(value.Substring(3, 8), System.Globalization.NumberStyles.AllowHexSpecifier);
                success = true;
              }

              // Only one terminated line is examined per poll.
              break;
            }
          }

          Thread.Sleep(5);
        }
      }
      catch (Exception ex)
      {
        PostMessage("Caught exception in ReadRegister(): " + ex.Message);
      }

      return registerValue;
    }

    /// <summary>
    /// Read from the specified register.
    /// </summary>
    public uint ReadRegister(Register register)
    {
      // Clearing first keeps a previous reply from being parsed as this one.
      FlushInputBuffer();

      byte regIndex = (byte)register;

      string response = String.Empty;
      // The command is 'R' plus a two-digit hex register number, for example "R0F".
      // No reply on an open port is a failure, not a value of 0. A closed port still reads 0.
      if (!SendReceive("R" + regIndex.ToString("X2"), ref response) && IsOpen)
      {
        throw new TimeoutException("No reply to R" + regIndex.ToString("X2") + ".");
      }
      response = response.Replace(" ", "");

      // Extract and return the 8 hex characters immediately following the first three characters.
      if (response.Length >= REPLY_LENGTH_WITHOUT_TIMESTAMP)
      {
        // Spaces from spaceBetweenFields are removed first, so the value is always at offset 3.
        return UInt32.Parse(response.Substring(3, 8), System.Globalization.NumberStyles.AllowHexSpecifier);
      }

      return 0;
    }

    /// <summary>
    /// Write to the specified register.
    /// </summary>
    public bool WriteRegister(Register register, uint value)
    {
      byte regIndex = (byte)register;

      String response = String.Empty;
      // For example, writing 500 to StepRate sends "W0F000001F4".
      return SendReceive("W" + regIndex.ToString("X2") + value.ToString("X8"), ref response);
    }

    /// <summary>
    /// Writes data to device and get response.
    /// </summary>
    public bool SendReceive(String data, ref String response)
    {
      bool success = false;

      // Create exclusive access
      lock (mReadWriteLock)
      {
        if (IsOpen)
        {
          // Clear the response input buffer and the rs232 input buffer.
          FlushInputBuffer();
          DiscardInBuffer();
          DiscardOutBuffer();

          // Get rid of extra whitespace.
          data = data.Trim(TRIM_CHARS);

          // Post the transmitted message to the terminal.
          PostMessage("=>" + data);

          // Write a line.
          WriteLine(data + "\r\n");

          // Wait for a response up to the end of message marker.
          DateTime timeout = DateTime.Now + TimeSpan.FromMilliseconds(DEFAULT_READ_TIMEOUT);
          // Replies end with '!'. The wait gives up after DEFAULT_READ_TIMEOUT and returns
          // whatever has arrived.
          while (timeout > DateTime.Now && mInputBuffer.ToString().Contains("!") == false)
          {
            Thread.Sleep(5);
          }

          // Post the response received.
          response = mInputBuffer.ToString();
          PostMessage("<=" + response);

          // If the response is non-zero length and the response does not contain a
          // special response character. Only look at the beginning of the response.
          success = (response.Length > 0 && data.Substring(0, 1).ToLower() == response.Substring(0, 1));
          if (!success)
          {
            // Only look at the start of the reply, not at any hidden time stamp.
            String[] tokens = response.Split(' ');
            // A reply that is one of the device error words still counts as delivered, so callers
            // do not treat it as a lost transaction.
            success = new[] { "EDIVIDE", "EEPOT", "EQUAD", "ESWITCH" }.Contains(tokens[0]);
          }
        }
      }

      return success;
    }

    /// <summary>
    /// Attempt to determine the PCB version
    /// </summary>
    /// <param name="index"></param>
    private int DeterminePCBVersion(UInt32 index)
    {
      // Stays -1 if any FTDI step fails.
      int pcbVersion = -1;

      // Open with serial number.
      try
      {
        byte state = 0;
        if (MyFTDI.OpenByIndex(index) == FTDI.FT_STATUS.FT_OK)
        {
          // Switches the chip to bit-bang mode to sample the board's strap pins. The 250 ms sleep
          // gives the pins time to settle before sampling.
          if (MyFTDI.SetBitMode(0x77, 0x20) == FTDI.FT_STATUS.FT_OK)
          {
            Thread.Sleep(250);
            if (MyFTDI.GetPinStates(ref state) == FTDI.FT_STATUS.FT_OK)
            {
              // Mode is restored before the result is accepted, so the chip is not left in
              // bit-bang mode.
              if (MyFTDI.SetBitMode(0, 0x20) == FTDI.FT_STATUS.FT_OK)
              {
                // Calc QSB version based on state bits.
                pcbVersion = 7 - (state & 0x07);
              }
            }
          }
          else
          {
            // Failed to read pins.
            PostMessage("Failed to get QSB pin states.");
          }
        }

        MyFTDI.Close();
      }
      catch (Exception e)
      {
        PostMessage(String.Format("Failed to get number of devices (error {0}", e));

        if (MyFTDI.IsOpen)
        {
          MyFTDI.Close();
          mMyFTDI = null;
        }
      }

      // Increment the PCB version number by one since the pins are zero based.
      if (pcbVersion > 0)
      {
        // With the increment, state 0x05 ends as 3. A result of 0, from state 0x07, is not
        // incremented.
        ++pcbVersion;
      }

      return pcbVersion;
    }

    #region Properties

    /// <summary>
    /// Get the name of the device.
    /// </summary>
    public String Model
    {
      get
      {
        return mModel;
      }
    }

    /// <summary>
    /// Get the version of the device.
    /// </summary>
    public byte Version
    {
      get
      {
        return mVersion;
      }
    }

    /// <summary>
    /// Get the serial number of this device.
    /// </summary>
    public int SerialNumber
    {
      get
      {
        return mSerialNumber;
      }
    }

    /// <summary>
    /// Get the product type of this device.
    /// </summary>
    public byte ProductType
    {
      get
      {
        return mProductType;
      }
    }

    /// <summary>
    /// set the updating state of this device.
    /// </summary>
    public bool Updating
    {
      get
      {
        return mUpdating;
      }
      set
      {
        mUpdating = value;
      }
    }
    #endregion

    /// <summary>
    /// Popup the dialog to prompt user to edit product type and serial number.
    /// </summary>
    public uint PromptUserForProductAndSerialNumber()
    {
      DialogResult productSerialDialogResult;

      // Get the product and serial information.
      FormProductSerial productAndSerial = new FormProductSerial(SerialNumber, mModel);

      // ShowDialog must run on the UI thread, and Connect can be called from a worker thread.
      if (((Control)mParent).InvokeRequired)
      {
        MethodInvoker method = delegate
        {
          productSerialDialogResult = productAndSerial.ShowDialog(mParent);
        };

        ((Control)mParent).Invoke(method);
      }
      else
      {
        productSerialDialogResult = productAndSerial.ShowDialog(mParent);
      }

      // The dialog result is ignored, so a cancelled dialog still returns the form's
      // SerialProductVersion.
      uint serialProductVersion = productAndSerial.SerialProductVersion;
      productAndSerial.Dispose();
      return serialProductVersion;
    }

    #region Baud rate related methods

    /// <summary>
    /// Get the baud rate for this code.
    /// </summary>
    private BaudRateCode GetBaudRateCode(int baudRate)
    {
      // Any rate not in the table maps to Baud230400.
      BaudRateCode baudRateCode = BaudRateCode.Baud230400;

      switch (baudRate)
      {
        case 9600:
          baudRateCode = BaudRateCode.Baud9600;
          break;
        case 19200:
          baudRateCode = BaudRateCode.Baud19200;
          break;
        case 38400:
          baudRateCode = BaudRateCode.Baud38400;
          break;
        case 56000:
          baudRateCode = BaudRateCode.Baud56000;
          break;
        case 115200:
          baudRateCode = BaudRateCode.Baud115200;
          break;
        case 128000:
          baudRateCode = BaudRateCode.Baud128000;
          break;
        case 230400:
          baudRateCode = BaudRateCode.Baud230400;
          break;
        case 256000:
          baudRateCode = BaudRateCode.Baud256000;
          break;
      }

      return baudRateCode;
    }

    /// <summary>
    /// Get the baud rate for this code.
    /// </summary>
    private int GetBaudRateFromCode(BaudRateCode baudRateCode)
    {
      // Unknown codes fall back to DEFAULT_BAUD_RATE.
      int baudRate = DEFAULT_BAUD_RATE;

      switch (baudRateCode)
      {
        case BaudRateCode.Baud9600:
          baudRate = 9600;
          break;
        case BaudRateCode.Baud19200:
          baudRate = 19200;
          break;
        case BaudRateCode.Baud38400:
          baudRate = 38400;
          break;
        case BaudRateCode.Baud56000:
          baudRate = 56000;
          break;
        case BaudRateCode.Baud115200:
          baudRate = OLD_BAUD_RATE;
          break;
        case BaudRateCode.Baud128000:
          baudRate = 128000;
          break;
        case BaudRateCode.Baud230400:
          baudRate = DEFAULT_BAUD_RATE;
          break;
        case BaudRateCode.Baud256000:
          baudRate = 256000;
          break;
      }

      return baudRate;
    }

    /// <summary>
    /// Get the next baud rate code.
    /// </summary>
    private BaudRateCode GetNextBaudRateCode(BaudRateCode baudRateCode)
    {
      // Relies on the enum members being consecutive integers.
      baudRateCode += 1;

      if (baudRateCode > BaudRateCode.Baud256000)
      {
        baudRateCode = BaudRateCode.Baud9600;
      }

      return baudRateCode;
    }

    /// <summary>
    /// Get the next baud rate code.
    /// </summary>
    private int GetNextBaudRate(int baudRate)
    {
      // For example, 115200 gives Baud115200, then Baud128000, then 128000. 256000 wraps to 9600.
      return GetBaudRateFromCode(GetNextBaudRateCode(GetBaudRateCode(baudRate)));
    }

    #endregion
  }
}

// Stand-in for the QSB board, which this machine lacks. It opens a pseudo-terminal master, links
// the given path (for example /dev/ttyUSB0) to the slave, never opens the slave itself, and does
// the board's work on it: the reset banner each time the port is opened, the register protocol,
// and the MSP430 bootstrap loader over a 64 KiB flash. An opening is seen through inotify, since
// the master reports no hang-up before the slave's first opening; a closing is the master's
// hang-up. A flash holding no firmware (FFh at F000, e.g. serial-product-version 000000FF) sends
// no banner and answers no register command; only its bootstrap loader answers.
// Ctrl+C (SIGINT) or SIGTERM ends it and removes the link.
// Usage: QSBDevice <link> <model> <serial-product-version, 8 hex digits> [<flash dump file>]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Mono.Unix;
using Mono.Unix.Native;

namespace QSBDevice
{
  internal class Board
  {
    private const int VERSION_REGISTER = 0x14;
    private const int COMMAND_REGISTER = 0x16;
    private const int REGISTER_COUNT = 0x17;
    private const uint SAVE_CONFIGURATION = 3;
    private const byte BSL_SYNC = 0x80;
    private const byte DATA_ACK = 0x90;
    private const byte DATA_NAK = 0xA0;
    private const byte BSL_TXPWORD = 0x10;
    private const byte BSL_TXBLK = 0x12;
    private const byte BSL_MERAS = 0x18;
    private const int POLLIN = 0x01;
    private const int POLLHUP = 0x10;
    private const uint IN_OPEN = 0x20;

    private readonly string mModel;
    private readonly string mDumpFile;
    private readonly byte[] mFlash = new byte[0x10000];
    private uint[] mRegisters;
    private uint[] mSavedRegisters;
    private int mSerialNumber;
    private int mProductType;
    private int mMaster = -1;

    // State of the current opening of the port.
    private bool mOpen;
    private DateTime mBannerDue = DateTime.MaxValue;
    private readonly StringBuilder mLine = new StringBuilder();
    private bool mBootLoader;
    private bool mUnlocked;
    private List<byte> mFrame;

    public Board(string model, uint serialProductVersion, string dumpFile)
    {
      mModel = model;
      mDumpFile = dumpFile;
      Erase();
      mSerialNumber = (int)(serialProductVersion >> 12);
      mProductType = (int)((serialProductVersion >> 8) & 0x0F);
      mFlash[0xF000] = (byte)serialProductVersion;
    }

    /// <summary>
    /// Mass erase: the flash to FF, with the serial number, product type and registers it holds.
    /// </summary>
    private void Erase()
    {
      for (int address = 0; address < mFlash.Length; address++)
      {
        mFlash[address] = 0xFF;
      }
      mSerialNumber = 0;
      mProductType = 0;
      mRegisters = new uint[REGISTER_COUNT];
      mSavedRegisters = new uint[REGISTER_COUNT];
    }

    public void Run(string link, Func<bool> stop)
    {
      mMaster = posix_openpt(0x02 | 0x100);   // O_RDWR | O_NOCTTY
      if (mMaster < 0 || grantpt(mMaster) != 0 || unlockpt(mMaster) != 0)
      {
        throw new IOException("Cannot open a pseudo-terminal.");
      }
      string slave = Marshal.PtrToStringAnsi(ptsname(mMaster));
      unlink(link);
      if (symlink(slave, link) != 0)
      {
        throw new IOException("Cannot link " + link + " to " + slave + ".");
      }
      int watch = inotify_init1(0x800);   // IN_NONBLOCK
      inotify_add_watch(watch, slave, IN_OPEN);
      Console.WriteLine("QSBDevice: " + mModel + " on " + link + " (" + slave + ")");

      try
      {
        byte[] buffer = new byte[4096];
        while (!stop())
        {
          PollFd[] poll = { new PollFd { fd = mMaster, events = POLLIN }, new PollFd { fd = watch, events = POLLIN } };
          Poll(poll, (UIntPtr)2, 10);
          if ((poll[1].revents & POLLIN) != 0 && (int)read(watch, buffer, (IntPtr)buffer.Length) > 0)
          {
            Opened();
            continue;
          }
          if ((poll[0].revents & POLLHUP) != 0)
          {
            if (mOpen)
            {
              Closed();
            }
            Thread.Sleep(10);
            continue;
          }
          if ((poll[0].revents & POLLIN) != 0)
          {
            int count = (int)read(mMaster, buffer, (IntPtr)buffer.Length);
            for (int index = 0; index < count; index++)
            {
              Receive(buffer[index]);
            }
          }
          if (DateTime.Now >= mBannerDue)
          {
            mBannerDue = DateTime.MaxValue;
            Send(mSerialNumber != 0 || mProductType != 0 ? mModel + " " + mSerialNumber + "!\r\n" : "Initialize!\r\n");
          }
        }
      }
      finally
      {
        unlink(link);
        close(watch);
        close(mMaster);
      }
    }

    /// <summary>
    /// Opening the port resets the board: the saved configuration is loaded and the banner of
    /// its firmware, if any, follows about 200 ms later.
    /// </summary>
    private void Opened()
    {
      mOpen = true;
      mRegisters = (uint[])mSavedRegisters.Clone();
      mLine.Length = 0;
      mBootLoader = false;
      mFrame = null;
      mBannerDue = mFlash[0xF000] == 0xFF ? DateTime.MaxValue : DateTime.Now.AddMilliseconds(200);
    }

    private void Closed()
    {
      mOpen = false;
      mBannerDue = DateTime.MaxValue;
      if (mDumpFile != null)
      {
        File.WriteAllBytes(mDumpFile + ".tmp", mFlash);
        rename(mDumpFile + ".tmp", mDumpFile);
      }
    }

    private void Receive(byte value)
    {
      if (mBootLoader || value == BSL_SYNC)
      {
        mBootLoader = true;
        BootLoader(value);
      }
      else if (value == '\r' || value == '\n')
      {
        if (mLine.Length > 0)
        {
          Command(mLine.ToString().Trim());
        }
        mLine.Length = 0;
      }
      else
      {
        mLine.Append((char)value);
      }
    }

    /// <summary>
    /// "Rxx" reads a register, "Wxxvvvvvvvv" writes one; both echo the register and value.
    /// </summary>
    private void Command(string line)
    {
      int register;
      uint value;
      if (mFlash[0xF000] == 0xFF || line.Length < 3 || !int.TryParse(line.Substring(1, 2), NumberStyles.HexNumber, null, out register) ||
          register >= REGISTER_COUNT)
      {
        return;
      }
      char type = char.ToUpperInvariant(line[0]);
      if (type == 'R')
      {
        value = register == VERSION_REGISTER ?
          (uint)(mSerialNumber << 12 | mProductType << 8 | mFlash[0xF000]) : mRegisters[register];
        Send("r " + register.ToString("X2") + " " + value.ToString("X8") + "!\r\n");
      }
      else if (type == 'W' && line.Length >= 11 &&
               uint.TryParse(line.Substring(3, 8), NumberStyles.HexNumber, null, out value))
      {
        if (register == VERSION_REGISTER)
        {
          mSerialNumber = (int)(value >> 12);
          mProductType = (int)((value >> 8) & 0x0F);
        }
        else
        {
          mRegisters[register] = value;
        }
        if (register == COMMAND_REGISTER && value == SAVE_CONFIGURATION)
        {
          mSavedRegisters = (uint[])mRegisters.Clone();
        }
        Send("w " + register.ToString("X2") + " " + value.ToString("X8") + "!\r\n");
      }
    }

    /// <summary>
    /// SYNC (80h) is answered with ACK; then one frame: 80h, command, L1, L2, AL, AH, LL, LH,
    /// data, CKL, CKH, where L1 and L2 both count the bytes from AL up to the checksum.
    /// </summary>
    private void BootLoader(byte value)
    {
      if (mFrame == null)
      {
        if (value == BSL_SYNC)
        {
          Send(new byte[] { DATA_ACK });
          mFrame = new List<byte>();
        }
        return;
      }

      mFrame.Add(value);
      if (mFrame.Count == 4 && (mFrame[0] != BSL_SYNC || mFrame[2] != mFrame[3] || mFrame[2] < 4))
      {
        Send(new byte[] { DATA_NAK });
        mFrame = null;
      }
      else if (mFrame.Count >= 4 && mFrame.Count == mFrame[2] + 6)
      {
        Send(new byte[] { Execute(mFrame.ToArray()) ? DATA_ACK : DATA_NAK });
        mFrame = null;
      }
    }

    private bool Execute(byte[] frame)
    {
      int length = frame[2];
      int checksum = 0;
      for (int index = 0; index < length + 4; index += 2)
      {
        checksum ^= frame[index] | frame[index + 1] << 8;
      }
      checksum ^= 0xFFFF;
      if (frame[length + 4] != (byte)checksum || frame[length + 5] != (byte)(checksum >> 8))
      {
        return false;
      }

      int address = frame[4] | frame[5] << 8;
      int dataLength = length - 4;
      switch (frame[1])
      {
        case BSL_MERAS:
          Erase();
          return true;
        case BSL_TXPWORD:
          mUnlocked = dataLength == 32;
          for (int index = 0; index < dataLength && mUnlocked; index++)
          {
            mUnlocked = frame[8 + index] == mFlash[0xFFE0 + index];
          }
          return mUnlocked;
        case BSL_TXBLK:
          if (!mUnlocked || address + dataLength > mFlash.Length)
          {
            return false;
          }
          Array.Copy(frame, 8, mFlash, address, dataLength);
          return true;
        default:
          return false;
      }
    }

    private void Send(string text)
    {
      Send(Encoding.ASCII.GetBytes(text));
    }

    private void Send(byte[] data)
    {
      write(mMaster, data, (IntPtr)data.Length);
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct PollFd
    {
      public int fd;
      public short events;
      public short revents;
    }

    [DllImport("libc")] private static extern int posix_openpt(int flags);
    [DllImport("libc")] private static extern int grantpt(int fd);
    [DllImport("libc")] private static extern int unlockpt(int fd);
    [DllImport("libc")] private static extern IntPtr ptsname(int fd);
    [DllImport("libc", EntryPoint = "poll")] private static extern int Poll([In, Out] PollFd[] fds, UIntPtr count, int timeout);
    [DllImport("libc")] private static extern int inotify_init1(int flags);
    [DllImport("libc")] private static extern int inotify_add_watch(int fd, string path, uint mask);
    [DllImport("libc")] private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
    [DllImport("libc")] private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
    [DllImport("libc")] private static extern int close(int fd);
    [DllImport("libc")] private static extern int symlink(string target, string link);
    [DllImport("libc")] private static extern int unlink(string path);
    [DllImport("libc")] private static extern int rename(string from, string to);
  }

  internal static class Program
  {
    private static int Main(string[] args)
    {
      if (args.Length < 3)
      {
        Console.Error.WriteLine("usage: QSBDevice <link> <model> <serial-product-version, 8 hex digits> [<flash dump file>]");
        return 2;
      }

      UnixSignal interrupt = new UnixSignal(Signum.SIGINT);
      UnixSignal terminate = new UnixSignal(Signum.SIGTERM);
      new Board(args[1], uint.Parse(args[2], NumberStyles.HexNumber), args.Length > 3 ? args[3] : null)
        .Run(args[0], () => interrupt.IsSet || terminate.IsSet);
      return 0;
    }
  }
}

/*
 * Flashes a device through a serial bootloader. A Download call opens the port, drives DTR and RTS
 * to reset the target into its bootloader, mass-erases it, sends a password, streams a TI-TXT
 * style hex file to it in blocks, then signs off and closes the port. Each bootloader command goes
 * through bslTxRx, which pads the address and length, resynchronises with a 0x80 byte, and hands a
 * framed packet to comTxRx. comTxRx writes the frame with an XOR checksum and reads back an ACK,
 * NAK, failure byte or data frame. The buffers blkout and rxFrame and the counters seqNo and reqNo
 * are instance fields shared by all these steps, and progress and errors reach callers only
 * through OnLogEvent.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.IO;
using System.Threading;

namespace TALNOVIO
{
    /// <summary>
    /// Payload of OnLogEvent: the Loader that raised it, the text, and the code passed to
    /// LogMessage, which is ERR_NONE for plain progress lines and the failing code otherwise.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        private string mMessage;
        private object mSource;
        private int mError;

        public MessageEventArgs(object source, string message, int error)
        {
            mSource = source;
            mMessage = message;
            mError = error;
        }

        public Object Source { get { return mSource; } }
        public string Message { get { return mMessage; } }
        public int Error { get { return mError; } }
    }

    /// <summary>
    /// Holds one serial port and one set of protocol buffers, so the session methods below work on
    /// shared instance state rather than on parameters.
    /// </summary>
    public class Loader
    {
        /// <summary>
        /// The handler gets no separate sender; the raising Loader is carried in args.Source.
        /// </summary>
        public delegate void MessageEventHandler(MessageEventArgs args);

        public event MessageEventHandler OnLogEvent;

        /// <summary>
        /// Codes returned by Download, InitComm and the protocol helpers; more internal codes (96
        /// to 99) are declared further down.
        /// </summary>
        public const int ERR_NONE = 0;
        public const int ERR_COM = 1;
        public const int ERR_OPEN_COMM = 2;
        public const int ERR_SET_COMM_STATE = 3;
        public const int ERR_SYNC_FAILED = 4;
        public const int ERR_SEND_COMMAND = 5;
        public const int ERR_RX_HDR_TIMEOUT = 6;
        public const int ERR_RX_NAK = 7;
        public const int ERR_CMD_NOT_COMPLETED = 8;
        public const int ERR_CMD_FAILED = 9;
        public const int ERR_CLOSE_COMM = 10;
        public const int ERR_PARSING_FILE = 11;
        /// <summary>
        /// Reply headers are compared after masking with 0xF0; the low nibble of a reply header
        /// byte carries its frame number.
        /// </summary>
        const byte CMD_FAILED = 0x70;
        const byte DATA_FRAME = 0x80;
        const byte DATA_ACK = 0x90;
        const byte DATA_NAK = 0xA0;
        const byte MAX_FRAME_COUNT = 16;
        const byte MAX_ERR_COUNT = 5;
        const int ADD_MERASE_CYCLES = 20;

        const int ERR_VERIFY_FAILED = 98;
        const int ERR_ERASE_CHECK_FAILED = 97;
        const int ERR_FILE_OPEN = 96;

        /// <summary>
        /// Milliseconds. comTxRx waits timeout * prolongFactor for a reply header, 300 * 16 = 4800
        /// ms with the defaults, while comRxFrame waits the plain timeout for the rest of a frame.
        /// </summary>
        private const int DEFAULT_TIMEOUT = 300;
        private const int DEFAULT_PROLONG = 16;
        private int timeout = DEFAULT_TIMEOUT;
        private int prolongFactor = DEFAULT_PROLONG;

        const int MAX_FRAME_SIZE = 256;
        /// <summary>
        /// 240 bytes. programTIText flushes its buffer once more than maxData - 16 = 224 bytes are
        /// queued.
        /// </summary>
        private int maxData = MAX_FRAME_SIZE - 16;
        const int MAX_DATA_BYTES = 250;
        /// <summary>
        /// blkout collects the parsed file bytes plus any 0xFF padding; blkin receives a reply's
        /// payload from bslTxRx.
        /// </summary>
        private byte[] blkin = new byte[MAX_DATA_BYTES];
        private byte[] blkout = new byte[MAX_DATA_BYTES];
        /// <summary>
        /// Filled by comRxFrame and read by bslTxRx, which copies the payload from index 4 using
        /// the length stored at index 2.
        /// </summary>
        private byte[] rxFrame = new byte[MAX_FRAME_SIZE];

        /// <summary>
        /// Only ACTION_PROGRAM and ACTION_PASSWD are tested, in programBlk.
        /// </summary>
        const int ACTION_PROGRAM = 0x0001;
        const int ACTION_VERIFY = 0x0002;
        const int ACTION_ERASE_CHECK = 0x0004;
        const int ACTION_PASSWD = 0x0008;
        const int ACTION_ERASE_CHECK_FAST = 0x0010;

        /// <summary>
        /// Command codes placed in the second byte of each frame. txPasswd also uses BSL_SPEED
        /// (0x20) as the 32-byte password length.
        /// </summary>
        const int BSL_TXPWORD = 0x10;
        const int BSL_TXBLK = 0x12;
        const int BSL_RXBLK = 0x14;
        const int BSL_ERASE = 0x16;
        const int BSL_MERAS = 0x18;
        const int BSL_LOADPC = 0x1A;
        const int BSL_ECHECK = 0x1C;
        const int BSL_RXID = 0x1E;
        const int BSL_SPEED = 0x20;
        const int BSL_MEMOFFSET = 0x21;
        const int ERR_BSL_SYNC = 99;
        const int BSL_SYNC = 0x80;

        private SerialPort mPort;
        private string mFileName;
        private string mPasswordFileName;
        private StringBuilder mErrorMessage;
        private DateTime mTimeStarts;
        private toDoList toDo;
        private int byteCtr = 0;
        private int lastError;
        /// <summary>
        /// comTxRx sends seqNo in the low nibble of its header byte and expects a reply numbered
        /// reqNo = (seqNo + 1) % 16.
        /// </summary>
        private byte seqNo;
        private byte reqNo;

        /// <summary>
        /// Bit set tested by signOff and programBlk; for example, the MSP430X bit adds
        /// memory-offset commands around each program block.
        /// </summary>
        [Flags]
        private enum toDoList
        {
            MassErase = 0x0001,
            EraseCheck = 0x0002,
            FastCheck = 0x0004,
            Program = 0x0008,
            Verify = 0x0010,
            Reset = 0x0020,
            Wait = 0x0040,
            OnePass = 0x0080,
            SpeedUp = 0x0100,
            UserCalled = 0x0200,
            BSLStart = 0x0400,
            Dump2file = 0x0800,
            EraseSegment = 0x1000,
            MSP430X = 0x2000,
            RestoreInfoA = 0x4000
        }

        public Loader()
        {
            mErrorMessage = new StringBuilder();
        }

        /// <summary>
        /// Runs the full session on an already-open stream: reset into the bootloader, mass erase,
        /// password, program, sign off. Each step runs only if the previous one returned ERR_NONE.
        /// </summary>
        public int Download(string portName, StreamReader infile)
        {
            int error = ERR_NONE;
            mFileName = "Embedded Resource File";
            error = InitComm(portName);
            try
            {
                if(error == ERR_NONE)
                {
                    bslReset(true);
                    mTimeStarts = DateTime.Now;
                    error = MassErase();
                    if(error == ERR_NONE)
                    {                
                        error = txPasswd(mPasswordFileName);
                        // True when the password step failed, so that signOff words a NAK as a
                        // rejected password rather than a communication error.
                        bool passwd = error != ERR_NONE;
                        if(error == ERR_NONE)
                            error = programTIText(infile, ACTION_PROGRAM);
                        // signOff's own 0/1 result is discarded, so error keeps the detailed code
                        // that Download returns.
                        signOff(error, passwd);
                    }
                }
                // Elapsed time is counted from just after the bootloader reset.
                TimeSpan dt = DateTime.Now.Subtract(mTimeStarts);
                LogMessage("Program time: " + dt.TotalSeconds.ToString("F2") + " seconds.", error);
            }
            finally
            {
                // A serial read or write that throws still leaves the port closed.
                comDone();
            }
            return error;
        }

        /// <summary>
        /// Same sequence as the stream overload. mFileName is kept so that signOff can name the
        /// file in its ERR_FILE_OPEN message.
        /// </summary>
        public int Download(string portName, string fileName)
        {
            int error = ERR_NONE;
            mFileName = fileName;
            error = InitComm(portName);
            try
            {
                if(error == ERR_NONE)
                {
                    bslReset(true);
                    mTimeStarts = DateTime.Now;
                    error = MassErase();
                    if(error == ERR_NONE)
                    {
                        error = txPasswd(mPasswordFileName);
                        bool passwd = error != ERR_NONE;
                        if(error == ERR_NONE)
                            error = programTIText(fileName, ACTION_PROGRAM);
                        signOff(error, passwd);
                    }
                }
                TimeSpan dt = DateTime.Now.Subtract(mTimeStarts);
                LogMessage("Program time: " + dt.TotalSeconds.ToString("F2") + " seconds.", error);
            }
            finally
            {
                // A serial read or write that throws still leaves the port closed.
                comDone();
            }
            return error;
        }

        /// <summary>
        /// Opens the port at 9600 baud with even parity, one stop bit and no handshake. ReadTimeout
        /// is 0, so every Read in this class is preceded by a BytesToRead poll. A failure returns
        /// ERR_OPEN_COMM and closes the port if it did open.
        /// </summary>
        public int InitComm(string portName)
        {
            int error = ERR_NONE;
            try
            {
                mPort = new SerialPort();
                mPort.PortName = portName;
                mPort.ReadTimeout = 0;
                mPort.Open();
                mPort.WriteTimeout = SerialPort.InfiniteTimeout;
                // Mono's SerialPort does not implement these two (NotImplementedException); its
                // defaults serve there.
                if (Type.GetType("Mono.Runtime") == null)
                {
                    mPort.ReceivedBytesThreshold = 1;
                    mPort.ParityReplace = 0xFF;
                }
                mPort.BaudRate = 9600;
                mPort.Parity = Parity.Even;
                mPort.StopBits = StopBits.One;
                mPort.Handshake = Handshake.None;
                // RTS and DTR are the TEST and RST/NMI control lines used by bslReset, so these
                // lines also set the pins' starting levels.
                mPort.RtsEnable = true;
                mPort.DtrEnable = true;

                mPort.DiscardInBuffer();
                mPort.DiscardOutBuffer();
            }
            catch (Exception ex)
            {
                error = ERR_OPEN_COMM;
                mErrorMessage.Clear().Append("InitComm: " + ex.Message);
                LogMessage(mErrorMessage.ToString(), error);
                if (mPort.IsOpen)
                    mPort.Close();
            }
            return error;
        }

        //*----------------------------------------------------------------------------+
        //* Flash BSL control for all UIF DLLs. Depending on "invokeBSL",              |
        //* target will enter flash BSL mode or not.                                   |
        //*                                                                            |
        //* In case of not entering the BSL after the reset, the RST/NMI pin stays     |
        //* in INPUT mode.                                                             |
        //*                                                                            |
        //* After performing the BSL entry sequence, the (internal)                    |
        //* RST/NMI pin function is configured to reset function.                      |
        //*                                                                            |
        //*----------------------------------------------------------------------------+
        public void bslReset(bool invokeBSL)
        {
            // RST/NMI follows DTR (SetRSTpin) and TEST follows RTS (SetTESTpin); passing true
            // asserts the line, which the inline comments give as 0 V.
            SetRSTpin(true);            // assert RST/NMI pin (-> 0V)
            SetTESTpin(true);           // set TEST pin (-> 0V)
            Thread.Sleep(250);

            if (invokeBSL)
            {
                //--- activate BSL entry sequence ---
                SetRSTpin(false);       // deassert RST/NMI pin (-> 3V)
                SetTESTpin(true);       // set TEST pin (-> 0V)
                delay(10);
                SetTESTpin(false);      // pulse TEST pin (-> 3V)
                delay(10);
                SetTESTpin(true);       // pulse TEST pin (-> 0V)
                delay(10);
                SetTESTpin(false);      // pulse TEST pin (-> 3V)
                delay(10);
                SetRSTpin(true);        // RST/NMI = normal reset pin
                delay(10);
                SetTESTpin(true);       // set TEST pin (-> 0V)

                //--- BSL entry sequence complete ---
            }
            else
            {
                //--- reset device by toggling RST/NMI ---
                //--- leave TEST pin = GND             ---

                SetRSTpin(false);       // deassert RST/NMI pin (-> 3V)
                delay(10);
                SetRSTpin(true);        // assert RST/NMI pin (-> 0V)
            }

            //--- give device time to execute power-up sequence

            Thread.Sleep(250);

            //--- reset communication interface ---
            mPort.DiscardOutBuffer();
            // Discards any bytes caused by toggling the lines, so the first bslSync reads only
            // genuine replies.
            mPort.DiscardInBuffer();
        }

        //*----------------------------------------------------------------------------+
        //* Establish communication - get DLL ready for BSL communication.             |
        //* By transmitting 0x80, device ACK is expected to assert sync-process.       |
        //*----------------------------------------------------------------------------+
        private int bslSync()
        {
            int bytesRead;

            byte[] txData = new byte[1];
            byte[] rxData = new byte[1];

            // At most three tries, each starting with an empty input buffer so that a stale byte
            // is not taken as the reply. Only DATA_ACK (0x90) counts as sync.
            for (int ctr = 0; ctr < 3; ctr++)
            {
                mPort.DiscardInBuffer();

                // transmit sync char
                txData[0] = BSL_SYNC;
                mPort.Write(txData, 0, 1);

                // wait for reply, max 100ms
                bytesRead = comWaitForData(1, 100);

                // was there sth. at the com port? 
                if (bytesRead > 0)
                {
                    // read byte
                    bytesRead = mPort.Read(rxData, 0, mPort.BytesToRead);
                    if (rxData[0] == DATA_ACK)
                        return ERR_NONE;  // sync achieved
                }
            }

            // All three tries either got no byte within 100 ms or got something other than
            // DATA_ACK.
            return ERR_BSL_SYNC;
        }

        //*----------------------------------------------------------------------------+
        //* This function initiates all actions required for a complete mass erase.    |
        //*----------------------------------------------------------------------------+
        public int MassErase()
        {
            int error = ERR_NONE;
            int ctr;
            int eraseError = ERR_NONE;
            int eraseRepeat = 1;

            // give some info
            LogMessage("Mass Erase...", ERR_NONE);

            for (ctr = 0; ctr < eraseRepeat; ctr++)
            {
                if (ctr == 1)
                    LogMessage("Additional mass erase cycles...", ERR_NONE);

                // No data block is sent; 0xFF00 and 0xA506 travel in the address and length fields
                // of the frame.
                eraseError = bslTxRx(BSL_MERAS, 0xFF00, 0xA506, null, ref blkin);
                if (eraseError != ERR_NONE)
                {
                    // error occurred
                    LogMessage("Error occurred while performing mass erase. " + eraseError, eraseError);
                    // signOff closes the port and returns 1, so Download sees a nonzero result and
                    // skips the password and programming steps.
                    return signOff(eraseError, false);
                }
            }

            return error;
        }

        private void SetRSTpin(bool level)
        {
            mPort.DtrEnable = level;
        }

        private void SetTESTpin(bool level)
        {
            mPort.RtsEnable = level;
        }

        private void delay(int timeInMilliseconds)
        {
            Thread.Sleep(timeInMilliseconds);
        }

        /// <summary>
        /// XORs the data as 16-bit words and inverts the result. On a little-endian machine, bytes
        /// 80 18 04 04 give words 0x1880 and 0x0404, their XOR is 0x1C84, and the return value is
        /// 0xE37B. length should be even, since only length/2 whole words are folded in.
        /// </summary>
        private int calcChecksum(byte[] data, int length)
        {
            short[] word = new short[length / 2];
            int checksum = 0;
            byte wCtr = 0;

            Buffer.BlockCopy(data, 0, word, 0, length);
            for (wCtr = 0; wCtr < (length / 2); wCtr++)
                checksum ^= word[wCtr] & 0xFFFF;

            return checksum ^ 0xFFFF;
        }

        /// <summary>
        /// Busy-polls BytesToRead until the expected count arrives or the deadline passes, then
        /// returns however many bytes are waiting, which can be fewer; callers compare the result
        /// themselves.
        /// </summary>
        private int comWaitForData(int bytesExpected, int timeout)
        {
            // Initialize Values
            Boolean dataReceived = false;
            DateTime connwait = DateTime.Now + TimeSpan.FromMilliseconds(timeout);

            // wait for all bytes to come in or time out
            while (!dataReceived && connwait > DateTime.Now)
            {
                dataReceived = (mPort.BytesToRead >= bytesExpected);
            }

            return (mPort.BytesToRead);
        }

        /// <summary>
        /// Drains every pending byte into a local buffer, which shadows the rxFrame field, then
        /// splits the first byte into header (high nibble) and frame number (low nibble).
        /// </summary>
        private int comRxHeader(ref byte rxHeader, ref byte rxNum, int timeout)
        {
            int bytesRead;
            byte[] rxFrame = new byte[MAX_DATA_BYTES];

            //  wait for at least 1 bytes
            if ((bytesRead = comWaitForData(1, timeout)) >= 1)
            {
                if (mPort.BytesToRead > 1)
                    bytesRead = mPort.BytesToRead;
                mPort.Read(rxFrame, 0, mPort.BytesToRead);
                rxHeader = (byte)(rxFrame[0] & 0xF0);
                rxNum = (byte)(rxFrame[0] & 0x0F);
                // Zeroes rxNum, seqNo and reqNo, so the rxNum == reqNo checks in comTxRx then
                // compare zero with zero.
                reqNo = seqNo = rxNum = 0;
                return ERR_NONE;
            }
            else
            {
                rxHeader = 0;
                rxNum = 0;
                // lastError is set here as well, so comTxRx returns ERR_RX_HDR_TIMEOUT when no
                // header arrives.
                return lastError = ERR_RX_HDR_TIMEOUT;
            }
        }

        /// <summary>
        /// Builds the command body as address (low byte first), length (low byte first) and
        /// optional data, syncs, then sends it through comTxRx, retrying each step once.
        /// </summary>
        private int bslTxRx(byte cmd, int addr, int len, byte[] blkout, ref byte[] blkin)
        {
            byte[] txData = new byte[MAX_FRAME_SIZE];
            int error;
            int respLen = 4;
            blkin[0] = 0;

            // Example: addr 0xF001 with len 3 becomes addr 0xF000, with 0xFF placed before the
            // data, and len 4. addr 0xF000 with len 3 gets 0xFF appended at blkout[3] and becomes
            // len 4.
            if (cmd == BSL_TXBLK)
            {
                if ((addr % 2) != 0)
                {
                    // address must be even
                    addr--;
                    // Block copy within the same array handles overlap, so this moves the data up
                    // one index, leaving index 0 free for the pad.
                    Buffer.BlockCopy(blkout, 0, blkout, 1, len);
                    blkout[0] = 0xFF;
                    len++;
                }
                if ((len % 2) != 0)
                {
                    // length must be even
                    blkout[len] = 0xFF;
                    len++;
                }
            }

            // Reads only widen the range; nothing is padded, because no data is sent.
            if (cmd == BSL_RXBLK)
            {
                if ((addr % 2) != 0)
                {
                    // address must be even
                    addr--;
                    len++;
                }
                if ((len % 2) != 0)
                {
                    // length must be even
                    len++;
                }
            }

            // The frame length counts the 4 address/length bytes plus the data. Other commands
            // send only those 4 bytes.
            if ((cmd == BSL_TXBLK) || (cmd == BSL_TXPWORD))
            {
                respLen = len + 4;
            }


            txData[0] = (byte)(addr & 0xFF);
            txData[1] = (byte)((addr >> 8) & 0xFF);
            txData[2] = (byte)(len & 0xFF);
            txData[3] = (byte)((len >> 8) & 0xFF);
            if (blkout != null)
                Buffer.BlockCopy(blkout, 0, txData, 4, len);

            // Establish communication each time a command is to be send.
            error = this.bslSync();
            if (error != ERR_NONE)
            {
                // try again
                error = this.bslSync();

                if (error != ERR_NONE)
                {
                    return ERR_BSL_SYNC;
                }
            }

            //----- TX-Data Block frame ----+
            // transmit (+receive) data     |
            //------------------------------+

            error = comTxRx(cmd, txData, (byte)respLen);
            if (error != ERR_NONE)
            {
                // Retry in case of hardware error
                error = comTxRx(cmd, txData, (byte)respLen);
            }

            // comTxRx zeroes rxFrame[2], so nothing is copied unless a data frame was actually
            // received.
            if (blkin != null)
                Buffer.BlockCopy(rxFrame, 4, blkin, 0, rxFrame[2]);

            return error;
        }

        /// <summary>
        /// Opens the named file and delegates to the stream overload. Only a failure to open
        /// reaches this catch, because the stream overload catches its own exceptions, and that
        /// failure returns ERR_FILE_OPEN.
        /// </summary>
        private int programTIText(string filename, int action)
        {
            int sessionError = ERR_NONE;
            StreamReader infile = null;

            try
            {
                infile = new StreamReader(filename);
                sessionError = programTIText(infile, action);
            }
            catch (Exception ex)
            {
                LogMessage("Faied to open input file " + filename + ": " + ex.Message, ERR_FILE_OPEN);
                sessionError = ERR_FILE_OPEN;
            }

            return sessionError;
        }

        private int programTIText(StreamReader infile, int action)
        {
            int error = ERR_NONE;
            int addrOffset = 0;
            int blkAddr = 0;
            string header = string.Empty;

            byteCtr = 0;

            try
            {
                while (true)
                {
                    header = infile.ReadLine();

                    //** end of file or "q" terminates the data

                    if ((header == null) || (header[0] == 'q'))
                    {
                        //--- flush any remaining data in blkout
                        if (addrOffset > 0)
                        {
                            error = programBlk(blkAddr, addrOffset, action);
                            byteCtr += addrOffset;
                            addrOffset = 0;
                        }
                        break;
                    }

                    //** find blocks of text (string starting with "@")

                    if (header[0] == '@')
                    {
                        // End of block
                        if (addrOffset > 0)
                        {
                            error = programBlk(blkAddr, addrOffset, action);
                            byteCtr += addrOffset;
                            addrOffset = 0;
                        }

                        // Example: "@F000" makes the next bytes start at 0xF000. Any bytes still
                        // buffered for the previous block were flushed first.
                        blkAddr = Convert.ToInt32(header.Substring(1), 16);
                    }
                    else
                    {
                        string[] splitHeader = header.Split(' ');
                        foreach (string s in splitHeader)
                            blkout[addrOffset++] = Convert.ToByte(s, 16);

                        // Example: after fifteen 16-byte lines, 240 > 224, so 240 bytes are sent
                        // and blkAddr advances by 240 so that the next lines continue at the
                        // following address.
                        if (addrOffset > maxData - 16)
                        {
                            error = programBlk(blkAddr, addrOffset, action);
                            byteCtr += addrOffset;
                            blkAddr += addrOffset;
                            addrOffset = 0;
                        }

                        // Stop if err has occurred!
                        if (error != ERR_NONE)
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                error = ERR_PARSING_FILE;
                LogMessage("Error in programTIText(): " + ex.Message, ERR_PARSING_FILE);
            }

            // The stream is closed on both paths, including one passed in by Download.
            infile.Close();

            return error;
        }

        /// <summary>
        /// With no file, sends 32 bytes of 0xFF as the password for 0xFFE0 to 0xFFFF. Otherwise the
        /// file is parsed like a program image, but with ACTION_PASSWD, so programBlk sends TXPWORD
        /// instead of TXBLK.
        /// </summary>
        private int txPasswd(string passwdFile)
        {
            int error = ERR_NONE;
            if (passwdFile == null)
            {
                LogMessage("Transmit standard password...", ERR_NONE);
                for (int i = 0; i < BSL_SPEED; i++)
                    blkout[i] = 0xFF;

                error = bslTxRx(BSL_TXPWORD, 0xFFE0, BSL_SPEED, blkout, ref blkin);
            }
            else
            {
                LogMessage("Transmit PSW file " + passwdFile + "...", ERR_NONE);
                error = programTIText(passwdFile, ACTION_PASSWD);
            }
            return error;
        }

        private void LogMessage(string msg, int errorCode)
        {
            if (OnLogEvent != null)
            {
                MessageEventArgs args = new MessageEventArgs(this, msg, errorCode);
                OnLogEvent(args);
            }
        }

        private int signOff(int error, bool passwd)
        {
            if ((toDo & toDoList.MSP430X) == toDoList.MSP430X)
                error = bslTxRx(BSL_MEMOFFSET, 0, 0, blkout, ref blkin);

            if ((toDo & toDoList.Reset) == toDoList.Reset)
                bslReset(false);

            switch (error)
            {
                case ERR_NONE:
                    {
                        if ((toDo & toDoList.Program) == toDoList.Program)
                            LogMessage("Programming completed.", ERR_NONE);
                        else if ((toDo & toDoList.Verify) == toDoList.Verify)
                            LogMessage("Verification successful.", ERR_NONE);
                        break;
                    }
                case ERR_BSL_SYNC:
                    {
                        LogMessage("ERROR: Synchronization failed!", ERR_BSL_SYNC);
                        LogMessage("Device with boot loader connected?", ERR_BSL_SYNC);
                        break;
                    }
                case ERR_VERIFY_FAILED:
                    {
                        LogMessage("ERROR: Verification failed!", ERR_VERIFY_FAILED);
                        break;
                    }
                case ERR_ERASE_CHECK_FAILED:
                    {
                        LogMessage("ERROR: Erase check failed!", ERR_ERASE_CHECK_FAILED);
                        break;
                    }
                case ERR_FILE_OPEN:
                    {
                        LogMessage("ERROR: Unable to open input file " + mFileName + "!", ERR_FILE_OPEN);
                        break;
                    }
                default:
                    {
                        // Any other code is logged as a communication error, except a NAK after a
                        // failed password step.
                        if (passwd && error == ERR_RX_NAK)
                            LogMessage("ERROR: Password not accepted!", ERR_RX_NAK);
                        else
                            LogMessage("ERROR: Communication Error!", ERR_RX_NAK);
                        break;
                    }
            }

            // Download's finally calls comDone again; the IsOpen check there makes the second call
            // do nothing.
            comDone();

            if (error == 0)
                return 0;
            else
                return 1;
        }

        private int comDone()
        {
            int error = ERR_NONE;

            if (mPort.IsOpen)
            {
                mPort.DiscardInBuffer();
                mPort.DiscardOutBuffer();
                mPort.Close();
            }

            return error;
        }

        /// <summary>
        /// Reads the rest of a data frame whose header byte comRxHeader already consumed, and
        /// validates the length bytes and the checksum. Returns 1 on any mismatch or timeout.
        /// </summary>
        private int comRxFrame(ref byte rxHeader, ref byte rxNum)
        {
            int calculatedCrc, length;

            // Rebuilds the header byte (0x80 | frame number) at index 0 so that the checksum
            // covers the same bytes the device summed.
            rxFrame[0] = (byte)(BSL_SYNC | rxNum);

            if (comWaitForData(3, timeout) >= 3)
            {
                mPort.Read(rxFrame, 1, 3);

                // A valid reply has 0 in its second byte and two identical length bytes.
                if (rxFrame[1] == 0 && rxFrame[2] == rxFrame[3])
                {
                    length = rxFrame[2];
                    int read = length + 2;

                    // Waits for the data plus the two checksum bytes.
                    if (comWaitForData(read, timeout) >= read)
                    {
                        mPort.Read(rxFrame, 4, read);
                        calculatedCrc = calcChecksum(rxFrame, length + 4);

                        // The checksum is stored low byte first, matching how comTxRx appends its
                        // own.
                        if ((rxFrame[length + 4] == (byte)calculatedCrc) &&
                            (rxFrame[length + 5] == (byte)(calculatedCrc >> 8)))
                        {
                            return ERR_NONE;
                        }
                    }
                }
            }

            return 1;
        }

        /// <summary>
        /// Frame layout: 0x80 | seqNo, cmd, length, length, the data, then the two checksum bytes.
        /// For the mass erase this is 80 18 04 04 00 FF 06 A5 plus the checksum. Returns ERR_NONE,
        /// a specific error, or ERR_COM when no decisive reply was seen.
        /// </summary>
        private int comTxRx(byte cmd, byte[] dataOut, byte length)
        {
            byte[] txData = new byte[MAX_FRAME_SIZE];
            int calculatedCrc;
            int txCtr = 0;
            int tries = 0;
            byte header = 0;
            byte rxNum = 0;

            // Make sure frame length is even
            if ((length % 2) != 0)
            {
                // even address error if odd length
                dataOut[length++] = 0xFF;
            }

            txData[0] = (byte)(BSL_SYNC | seqNo);       // send DATA_FRAME header
            txData[1] = cmd;                            // command
            txData[2] = length;                         // send length
            txData[3] = length;                         // send length

            reqNo = (byte)((seqNo + 1) % MAX_FRAME_COUNT);

            Buffer.BlockCopy(dataOut, 0, txData, 4, length);

            calculatedCrc = calcChecksum(txData, length + 4);
            txData[length + 4] = (byte)calculatedCrc;
            txData[length + 5] = (byte)(calculatedCrc >> 8);

            txCtr = 0;
            mPort.DiscardInBuffer();

            // Writes one byte at a time and stops early as soon as any reply byte appears, so a
            // device that answers mid-frame is not sent the rest.
            do
            {
                mPort.Write(txData, txCtr++, 1);
            } while ((txCtr < (length + 6)) && (mPort.BytesToRead == 0));

            rxFrame[2] = 0;
            rxFrame[3] = 0;

            do
            {
                lastError = ERR_NONE;

                // Header wait is 4800 ms with the defaults, which allows for slow commands such as
                // erase.
                if (comRxHeader(ref header, ref rxNum, timeout * prolongFactor) == ERR_NONE)
                {

                    do
                    {
                        switch (header)
                        {
                            case DATA_ACK:      // DATA_ACk expected
                                if (rxNum == reqNo)
                                {
                                    seqNo = reqNo;
                                    return lastError = ERR_NONE;
                                }
                                break;

                            case DATA_NAK:      // HOST_RX_NAK?? (should be 3.5 header)
                                return lastError = ERR_RX_NAK;

                            case DATA_FRAME:    // Data Frame with Rx Data expected
                                if ((rxNum == reqNo) && (comRxFrame(ref header, ref rxNum) == ERR_NONE))
                                    return lastError = ERR_NONE;
                                break;

                            case CMD_FAILED:    // BSL_ERR_Execution received
                                return lastError = ERR_CMD_FAILED;
                        }

                        // Reaching this line means the header was unknown or a frame number or
                        // data frame did not match; tries is set to the limit, so the loop is
                        // left.
                        tries = MAX_ERR_COUNT;
                    } while (tries < MAX_ERR_COUNT);

                }
                else
                    tries = MAX_ERR_COUNT;

            } while (tries < MAX_ERR_COUNT);

            if (lastError == ERR_CMD_NOT_COMPLETED)
                seqNo = reqNo;

            // lastError still being ERR_NONE means no definite answer arrived, which is reported
            // as ERR_COM.
            if (lastError == ERR_NONE)
                return lastError = ERR_COM;

            return lastError;
        }

        /// <summary>
        /// Sends one buffered block. For programming with the MSP430X flag, the upper address bits
        /// are sent first as a memory offset and cleared to 0 afterwards. Example: addr 0x1F000
        /// sends offset 1, then TXBLK carries only 0xF000, because bslTxRx keeps the low 16 bits.
        /// </summary>
        private int programBlk(int addr, int len, int action)
        {
            int error = ERR_NONE;

            // Passwd actions in a seperate function
            if ((action & ACTION_PASSWD) != 0)
                return bslTxRx(BSL_TXPWORD, addr, len, blkout, ref blkin);

            if ((action & ACTION_PROGRAM) != 0)
            {
                if ((toDo & toDoList.MSP430X) == toDoList.MSP430X)
                    error = bslTxRx(BSL_MEMOFFSET, 0, addr >> 16, blkout, ref blkin);

                if (error != ERR_NONE)
                    return error;

                error = bslTxRx(BSL_TXBLK, addr, len, blkout, ref blkin);
                LogMessage("Program starting at " + addr.ToString("X4") + ", " + len.ToString() + " bytes... Error: " + error.ToString(), error);
                if (error != ERR_NONE)
                    return error;

                if ((toDo & toDoList.MSP430X) == toDoList.MSP430X)
                {
                    error = bslTxRx(BSL_MEMOFFSET, 0, 0, null, ref blkin);
                    if (error != ERR_NONE)
                        return error;
                }
            }

            return error;
        }
    }
}

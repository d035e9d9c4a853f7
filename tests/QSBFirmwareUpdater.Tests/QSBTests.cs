/*
 * Tests the QSB class against a Board on a fixed port path, covering connection, reading registers
 * and saving the configuration. The tests write a distinct value to each register listed in
 * Configuration and then capture them with ReadConfig. The last test also reflashes the board
 * through Loader with the firmware embedded in the application's resources. After each step the
 * tests read the registers back and compare them with what was written.
 */
using System.IO;
using System.Linq;
using TALNOVIO;
using Xunit;

namespace QSBFirmwareUpdater.Tests
{
    public class QSBTests
    {
        private const string Port = "/dev/ttyUSB94";

        /// <summary>
        /// The registers whose values should survive a save, a reset and a firmware update.
        /// </summary>
        private static readonly QSB.Register[] Configuration =
        {
            QSB.Register.EncoderMode, QSB.Register.DigitalIOConfiguration, QSB.Register.CounterMode0,
            QSB.Register.CounterMode1, QSB.Register.PresetMatch, QSB.Register.Threshold,
            QSB.Register.IntervalRate, QSB.Register.StepRate, QSB.Register.Acceleration,
            QSB.Register.StepsToMove, QSB.Register.JogRate
        };

        private static uint[] ReadConfiguration(QSB qsb)
        {
            return Configuration.Select(register => qsb.ReadRegister(register)).ToArray();
        }

        private static uint[] SetConfiguration(QSB qsb)
        {
            // Each register gets 0x100*index+5: 5, 0x105, 0x205 up to 0xA05, so a value landing in
            // the wrong register is caught.
            uint[] values = Configuration.Select((register, index) => (uint)(0x100 * index + 5)).ToArray();
            for (int index = 0; index < Configuration.Length; index++)
            {
                qsb.WriteRegister(Configuration[index], values[index]);
            }
            return values;
        }

        [Fact]
        public void ConnectReadsModelSerialNumberAndVersion()
        {
            using (new Board(Port, "QSB-M", "0007B40B"))
            using (QSB qsb = new QSB(null) { PortName = Port })
            {
                qsb.Connect();
                Assert.Equal("QSB-M", qsb.Model);
                // The test expects serial number 0x7B, product type 4 and version 0x0B for the
                // board string passed above.
                Assert.Equal(0x7B, qsb.SerialNumber);
                Assert.Equal(4, qsb.ProductType);
                Assert.Equal(0x0B, qsb.Version);
            }
        }

        [Fact]
        public void ReadConfigFailsWhenTheBoardDoesNotAnswer()
        {
            // A board without firmware answers no register command.
            using (new Board(Port, "QSB-M", "000000FF"))
            using (QSB qsb = new QSB(null) { PortName = Port })
            {
                // Only the port is opened here, with no Connect; the test just checks that
                // ReadConfig returns false.
                qsb.Open();
                Assert.False(qsb.ReadConfig());
            }
        }

        [Fact]
        public void WriteConfigSavesWhatReadConfigRead()
        {
            using (new Board(Port, "QSB-M", "0007B40B"))
            using (QSB qsb = new QSB(null) { PortName = Port })
            {
                qsb.Connect();
                uint[] configuration = SetConfiguration(qsb);
                // ReadConfig captures the current register values within qsb.
                Assert.True(qsb.ReadConfig());
                foreach (QSB.Register register in Configuration)
                {
                    // Zeroing the live registers makes the final comparison pass only if
                    // WriteConfig saved the captured values rather than the current ones.
                    qsb.WriteRegister(register, 0);
                }
                Assert.True(qsb.WriteConfig());

                // Opening the port again resets the board, which loads its saved configuration.
                qsb.Connect();
                Assert.Equal(configuration, ReadConfiguration(qsb));
            }
        }

        [Fact]
        public void UpdateKeepsSerialNumberAndConfiguration()
        {
            using (new Board(Port, "QSB-M", "0007B40B"))
            {
                QSB qsb = new QSB(null) { PortName = Port };
                    {
                    qsb.Connect();
                    uint[] configuration = SetConfiguration(qsb);
                    // The firmware version before the update is kept and passed to Connect after
                    // the update.
                    uint version = qsb.ReadRegister(QSB.Register.Version);
                    Assert.True(qsb.ReadConfig());
                    // The port is closed and released so that Loader can open it.
                    qsb.Close();
                    qsb.Dispose();

                    // The firmware image is embedded in the application assembly under this
                    // resource name.
                    Stream firmware = typeof(Form1).Assembly.GetManifestResourceStream("QSBFirmwareUpdater.Resources.QSB_firmware_14.txt");
                    Assert.Equal(0, new Loader().Download(Port, new StreamReader(firmware)));

                    // Updating is set to true on the new instance before it connects to the
                    // reflashed board.
                    qsb = new QSB(null) { PortName = Port, Updating = true };
                    qsb.Connect(version);
                    // Writes back the configuration captured by ReadConfig before the update.
                    Assert.True(qsb.WriteConfig());
                    // The board should now report version 14, the number in the resource's file
                    // name.
                    Assert.Equal(14, qsb.Version);
                    Assert.Equal(0x7B, qsb.SerialNumber);
                    Assert.Equal(configuration, ReadConfiguration(qsb));
                    qsb.Close();
                }
            }
        }
    }
}

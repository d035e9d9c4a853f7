using System;
using System.Windows.Forms;

namespace QSBFirmwareUpdater
{
    /// <summary>
    /// Asks the user for the product type and serial number of a board that has none.
    /// </summary>
    public partial class FormProductSerial : Form
    {
        public FormProductSerial(int serialNumber, string model)
        {
            InitializeComponent();

            lblModel.Text = model;
            numSerialNumber.Value = serialNumber;
        }

        /// <summary>
        /// Serial number in bits 31..12 and product type in bits 11..8, the layout QSB.Connect
        /// decodes. The version byte is left 0.
        /// </summary>
        public uint SerialProductVersion
        {
            get
            {
                return ((uint)numSerialNumber.Value << 12) | ((uint)numProductType.Value << 8);
            }
        }
    }
}

using System;
using System.Windows.Forms;

namespace CardReader.Controls
{
    /// <summary>
    /// PIN entry for the card in Reader: OK hands the typed PIN on, Cancel gives up.
    /// </summary>
    public partial class PinControl : UserControl
    {
        public delegate void PinReadyEventHandler(string pin);

        public event PinReadyEventHandler OnPinReady;
        public event EventHandler OnPinCancel;

        public string Reader { get; set; }

        public PinControl()
        {
            InitializeComponent();
        }

        public void ResetPin()
        {
            txPin.Text = string.Empty;
            txPin.Focus();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            if (OnPinReady != null)
                OnPinReady(txPin.Text.Trim());
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (OnPinCancel != null)
                OnPinCancel(this, e);
        }
    }
}

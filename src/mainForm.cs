using System;
using System.Windows.Forms;

namespace CardReader
{
    /// <summary>
    /// Main window: the card panel and the connection settings button.
    /// </summary>
    public partial class mainForm : Form
    {
        public Label labelDriver { get { return readingControl.labelDriver; } }
        public Label labelCardNumber { get { return readingControl.labelCardNumber; } }

        public mainForm()
        {
            InitializeComponent();
        }

        private void tsButtonProxy_Click(object sender, EventArgs e)
        {
            using (ProxyForm form = new ProxyForm())
                form.ShowDialog(this);
        }
    }
}

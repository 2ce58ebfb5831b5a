using System.Windows.Forms;

namespace CardReader
{
    /// <summary>
    /// Sign-in to the card service: OK or Cancel through ShowDialog.
    /// </summary>
    public partial class loginForm : Form
    {
        public string Login { get { return txLogin.Text.Trim(); } }
        public string Password { get { return txPassword.Text; } }

        public loginForm()
        {
            InitializeComponent();
        }
    }
}

using System.Drawing;
using System.Windows.Forms;

namespace CardReader.Controls
{
    /// <summary>
    /// A TabControl whose pages fill the whole control at run time, so the tab headers stay
    /// hidden behind them; the designer still shows the headers.
    /// </summary>
    public class TablessControl : TabControl
    {
        public override Rectangle DisplayRectangle
        {
            get { return DesignMode ? base.DisplayRectangle : new Rectangle(0, 0, Width, Height); }
        }
    }
}

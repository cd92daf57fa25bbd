using System.Windows.Forms;

namespace WpfFormLibrary
{
    /// <summary>
    /// The introduction window that CustomApplicationContext opens, as a plain Windows Forms form.
    /// </summary>
    public class IntroForm : Form
    {
        public IntroForm()
        {
            Text = SoldaZo.VpnUtility.Properties.Resources.vpnUtility;
        }
    }
}

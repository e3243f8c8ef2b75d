using System.Windows.Forms;

namespace VS2010Install
{
    /// <summary>
    /// The form the installer opens in the designer so that Visual Studio shows the forms toolbox
    /// </summary>
    public class InstallForm : Form
    {
    }
}

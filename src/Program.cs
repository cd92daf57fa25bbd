using System;
using System.Windows.Forms;
using System.Security.Permissions;

namespace SoldaZo.VpnUtility
{
    static class Program
    {
		[STAThread]
        static void Main()
        {
            // Every copy must pass this same identifier string, or the running copy will not be
            // found.
            using(var singleInstance = new SingleProgramInstance("2df9a5e3-7bd1-4e58-95ba-bab9052680f8"))
            {
                if (singleInstance.IsSingleInstance)
                {
                    //Only the FIRST instance of this application will actually get this entry point.
                    Application.EnableVisualStyles();
                    // This must run before any window is created, or it throws.
                    Application.SetCompatibleTextRenderingDefault(false);
                    ApplicationContext context = new CustomApplicationContext();
	                Application.Run(context);
                }
                else
                {
                    // Notify the "first instance" of this application to activate itself.
                    singleInstance.RaiseOtherProcess();
                }
            }
        }
    }
}

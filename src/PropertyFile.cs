using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Permissions;


namespace SoldaZo.VpnUtility
{
    /// <summary>
    /// Every key lives in the "VPN" section; a bare file name in path resolves to the Windows
    /// directory.
    /// </summary>
    public class PropertyFile
    {
        public string path;

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section,
            string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section,
                 string key, string def, StringBuilder retVal, int size, string filePath);
        
        public PropertyFile(string INIPath)
        {
            path = INIPath;
        }

        /// <summary>
        /// Writes Data to the specified value name
        /// </summary>
        public void write(string Key, string Value)
        {
            WritePrivateProfileString("VPN", Key, Value, path);
        }

        /// <summary>
        /// Reads data off the specified value name
        /// </summary>
        public string read(string Key, string defaultValue)
        {
            StringBuilder result = new StringBuilder(1024);
            // Values beyond 1023 characters come back truncated, as 1024 includes the terminator; a
            // missing key yields defaultValue.
            GetPrivateProfileString("VPN", Key, defaultValue, result, 1024, path);
            return result.ToString();
        }
    }
}

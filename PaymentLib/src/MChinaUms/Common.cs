/*
 * Reads a whole text file using the system default encoding.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;
using System.Text;

namespace PaymentLib.MChinaUms
{
    public class Common
    {
        public static string ReadFile(string filePath)
        {
            // Opening happens outside the try, so a missing file throws, and only a failure while
            // reading returns an empty string.
            StreamReader sr = new StreamReader(filePath, Encoding.Default);
            try
            {
                return sr.ReadToEnd();
            }
            catch
            {
                return string.Empty;
            }
            finally
            {
                sr.Close();
            }
        }
    }
}

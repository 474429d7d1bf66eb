/*
 * Downloads a URL's body as UTF-8 text, returning an empty string on any failure after passing the
 * error message to the window's textbox_add on its UI thread.
 */
using System;
using System.Net;
using System.Text;

namespace WpfApp5
{
    public class web_get_class
    {
        public static string web_get_kan(string url, MainWindow _Form1)
        {
            string st = "";
            try
            {
                using (WebClient wc = new WebClient())
                {
                    wc.Encoding = Encoding.UTF8;
                    st = wc.DownloadString(url);
                }
            }
            catch (Exception e)
            {
                _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), e.Message, 2);
            }
            return st;
        }
    }
}

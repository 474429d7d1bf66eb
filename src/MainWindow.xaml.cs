using System;
using System.Windows;
using System.Text.RegularExpressions;
using System.Threading;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Configuration;
using System.Collections.Generic;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;
using System.Web; // System.Webの追加参照が必要

namespace WpfApp5
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Nested delegate with the same (string, int) shape as textbox_add, so an instance can
        /// wrap that method, for example to pass to the window's Dispatcher. It is a separate type
        /// from the namespace-level del_mes.
        /// </summary>
        delegate void del_mes(string mes_del, int select);
        /// <summary>
        /// All state below is static, so a second MainWindow or Window1 instance reads and writes
        /// the same values through the instance properties.
        /// </summary>
        static bool _copy_flag = false;
        static bool _escape_flag = true;
        static bool _back_flag = true;
        static bool _html_write_flag = true;
        static bool _f5_flag = true;
        /// <summary>
        /// Default service addresses, used only as the targets of the browser-opening buttons;
        /// their setters let other code replace them, and an empty value makes the matching button
        /// do nothing.
        /// </summary>
        static string _gyotaku_url = "https://megalodon.jp/";
        static string _today_url = "https://archive.md/";
        static string _ghost_url = "https://ghostarchive.org/";
        static string _internet_archive_url = "https://web.archive.org/save";

        static string _open_url = "https://www.yahoo.co.jp/";
        /// <summary>
        /// Starts false but Form1_Load sets it true; in this class only Form1_Load and Button_stop
        /// assign it, and both set it true.
        /// </summary>
        static bool _end_flag = false;
        static bool _stop_flag = false;
        /// <summary>
        /// Shared string-to-int map, empty at start; this window never reads or fills it itself.
        /// </summary>
        static Dictionary<string, int> _url_id = new Dictionary<string, int> { };

        public MainWindow()
        {
            InitializeComponent();
            // Form1_Load runs once the window is loaded, so the queue is created and the config is
            // read before the user can click anything.
            this.Loaded += Form1_Load;
            // Closed fires after the window is gone, so saving the config is the last step of the
            // window's life.
            this.Closed += formClosing;
            this.SizeToContent = SizeToContent.WidthAndHeight;

        }

        /// <summary>
        /// Null until Form1_Load creates it; holds URLs that arrive while end_flag is false.
        /// </summary>
        static Queue<string> _queue;

        public Queue<string> queue
        {
            get => _queue;
            set => _queue = value;
        }

        public bool copy_flag
        {
            get => _copy_flag;
            set => _copy_flag = value;
        }
        public bool escape_flag
        {
            get => _escape_flag;
            set => _escape_flag = value;
        }
        public bool back_flag
        {
            get => _back_flag;
            set => _back_flag = value;
        }
        public bool html_write_flag
        {
            get => _html_write_flag;
            set => _html_write_flag = value;
        }
        public bool f5_flag
        {
            get => _f5_flag;
            set => _f5_flag = value;
        }
        public string gyotaku_url
        {
            get => _gyotaku_url;
            set => _gyotaku_url = value;
        }
        public string today_url
        {
            get => _today_url;
            set => _today_url = value;
        }
        public string ghost_url
        {
            get => _ghost_url;
            set => _ghost_url = value;
        }
        public string internet_archive_url
        {
            get => _internet_archive_url;
            set => _internet_archive_url = value;
        }
        public string open_url
        {
            get => _open_url;
            set => _open_url = value;
        }
        public bool end_flag
        {
            get => _end_flag;
            set => _end_flag = value;
        }
        public bool stop_flag
        {
            get => _stop_flag;
            set => _stop_flag = value;
        }
        /// <summary>
        /// Returns "" rather than null when the clipboard holds no text. WPF clipboard access needs
        /// an STA thread, which the worker threads started here are.
        /// </summary>
        public string clipboad_get()
        {
            string rtnstr = "";
            if (System.Windows.Clipboard.ContainsText())
            {
                rtnstr = System.Windows.Clipboard.GetText();
            }
            return rtnstr;
        }

        public Dictionary<string, int> url_id
        {
            get => _url_id;
            set => _url_id = value;
        }
        static string _input_url;
        public string input_url
        {
            get => _input_url;
            set => _input_url = value;
        }
        static string _url_kanshi;
        public string url_kanshi
        {
            get => _url_kanshi;
            set => _url_kanshi = value;
        }
        private void Button_Click_clear(object sender, RoutedEventArgs e)
        {
            textbox_main_mes.Clear();
        }

        /// <summary>
        /// The text is always echoed to the console; the selector then decides what happens in the
        /// box. With 1 the box is cleared and mes_val is ignored, with 2 the text plus a newline is
        /// appended and the view scrolled to the end, and 3 or any other value leaves the box as
        /// is. WPF controls may only be touched from the thread that created them, so a caller on a
        /// worker thread must reach this method through the Dispatcher.
        /// </summary>
        public void textbox_add(string mes_val, int mes_sel)
        {
            Console.WriteLine(mes_val);
            if (mes_sel == 1)
            {
                textbox_main_mes.Text = "";

            }
            else if (mes_sel == 2)
            {
                textbox_main_mes.AppendText(mes_val + Environment.NewLine);
                textbox_main_mes.ScrollToEnd();
            }
            else if (mes_sel == 3)
            {
            }

        }

        private void Button_kill(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Thread body for a single-URL run: a new main_loop gets this window, so it can read
        /// input_url and the shared flags through the properties.
        /// </summary>
        private void start_thread5()
        {
            main_loop mymain_loop = new main_loop(this);

            mymain_loop.main_start();
        }
        /// <summary>
        /// Thread body for a batch run, with its own main_loop around this window.
        /// </summary>
        private void start_thread6()
        {
            main_loop mymain_loop = new main_loop(this);

            mymain_loop.batch_start();

        }
        /// <summary>
        /// Touching AppSettings makes ConfigurationManager load and parse the exe config, so a
        /// malformed file is reported here at startup rather than later. A missing file only shows
        /// a message box and the app carries on.
        /// </summary>
        private void read_config_file()
        {

            // The file that ConfigurationManager reads, beside the exe.
            if (File.Exists(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile))
            {
                try
                {
                    NameValueCollection appSettings = ConfigurationManager.AppSettings;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("config書き込みでエラー：" + ex.Message);
           
                }

            }
            else
            {
                MessageBox.Show("exe.Configが無いです。");
            }
        }
        private void formClosing(object sender, EventArgs e)
        {

            save_config_file();

        }

        /// <summary>
        /// Writes the exe config back on close, and only when the file beside the exe exists;
        /// errors show a message box instead of ending the app.
        /// </summary>
        private void save_config_file()
        {

            if (File.Exists(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile))
            {

                try
                {
                    System.Configuration.Configuration config =
System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);

                    // Modified mode writes only the settings that changed since the config was
                    // opened.
                    config.Save(ConfigurationSaveMode.Modified);


                    // Drops the cached appSettings so later ConfigurationManager.AppSettings reads
                    // see what was just written to disk.
                    ConfigurationManager.RefreshSection("appSettings");

                }
                catch (Exception e)
                {
                    MessageBox.Show("config書き込みでエラー：" + e.Message);
                
                }

            }
            else
            {
                MessageBox.Show("exe.Configが無いです。");
            }
        }
        void Form1_Load(object sender, EventArgs e)
        {
            queue = new Queue<string>();
            // Marks that no run is active, so the first URL starts a thread instead of being
            // queued.
            end_flag = true;
            this.read_config_file();

        }
        private void textbox_count_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
        private void Button_Click_start(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(textbox_url.Text) == true)
            {
                textbox_add("urlが空です。", 2);
                return;
            }

            input_url = textbox_url.Text;

            if (Regex.IsMatch(input_url, @"https?://.*",
                RegexOptions.IgnoreCase))
            {
            }
            else
            {
                textbox_add("urlが不正です。", 2);
                return;
            }

            // With end_flag true a new run starts on its own thread; with it false the URL is only
            // enqueued and logged, and nothing here drains the queue.
            if (end_flag == true)
            {
                Thread myThread5 = new Thread(new ThreadStart(start_thread5));
                // The apartment must be set before Start, since WPF objects and WebView2 need a
                // single-threaded apartment on the thread that uses them.
                myThread5.SetApartmentState(ApartmentState.STA);
                myThread5.Start();
            }
            else if (end_flag == false)
            {
                queue.Enqueue(input_url);

                textbox_add(input_url + "をキューに追加します。",2);
            }
        }

        /// <summary>
        /// Non-URL clipboard text is dropped silently, with no log line. Any exception, for example
        /// when the clipboard is held by another process, is written to the log box instead of
        /// escaping the handler.
        /// </summary>
        private void Button_Click_paste(object sender, RoutedEventArgs e)
        {
            try
            {
                if (System.Windows.Clipboard.ContainsText())
                {
                    if (Regex.IsMatch(System.Windows.Clipboard.GetText(), @"https?://.*",
                        RegexOptions.IgnoreCase))
                    {
                    }
                    else
                    {
                        return;
                    }

                    // The clipboard is read again here, so the stored URL is whatever it holds at
                    // this moment.
                    input_url = System.Windows.Clipboard.GetText();
                    if (Regex.IsMatch(System.Windows.Clipboard.GetText(),
              "(https?:\\/\\/.*)", RegexOptions.IgnoreCase))
                    {
                        if (end_flag == true)
                        {
                            Thread myThread5_B = new Thread(new ThreadStart(start_thread5));
                            myThread5_B.SetApartmentState(ApartmentState.STA);
                            myThread5_B.Start();
                        }
                        else if (end_flag == false)
                        {
                            queue.Enqueue(input_url);
                            textbox_add(input_url + "をキューに追加します。", 2);
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                textbox_add(ex.Message + ex.StackTrace, 2);
            }
        }

        private void Grid_PreviewDragOver(object sender, System.Windows.DragEventArgs e)
        {
            // Allowing a Link effect on every drag-over makes the grid accept drops at all;
            // without it the Drop handler would not fire.
            e.Effects = System.Windows.DragDropEffects.Link;
        }

        private void Grid_Drop(object sender, System.Windows.DragEventArgs e)
        {
            // GetData returns null when the drag carries no text, and the as-cast keeps any
            // non-string from throwing, so the null check below covers both cases.
            string droppedData = e.Data.GetData(System.Windows.DataFormats.Text) as string;

            Console.WriteLine(droppedData);
            if (!String.IsNullOrEmpty(droppedData))
            {
                if (Regex.IsMatch(droppedData, @"https?://.*",
                    RegexOptions.IgnoreCase))
                {
                }
                else
                {
                    return;
                }
                input_url = droppedData;

                if (Regex.IsMatch(droppedData,
            "https?:\\/\\/(.*)", RegexOptions.IgnoreCase))
                {
                    if (end_flag == true)
                    {
                        Thread myThread5_C = new Thread(new ThreadStart(start_thread5));
                        myThread5_C.SetApartmentState(ApartmentState.STA);
                        myThread5_C.Start();
                    }
                    else if (end_flag == false)
                    {
                        queue.Enqueue(input_url);
                        textbox_add(input_url + "をキューに追加します。", 2);
                    }
                }
            }
        }

        /// <summary>
        /// Thread body for Button_ip_change; the main_loop it creates shares stop_flag with this
        /// window.
        /// </summary>
        private void start_thread3()
        {
            main_loop mymain_loop = new main_loop(this);

            mymain_loop.ip_chenge();
        }

        private void start_thread4()
        {
            
          
          
        }
        private void Button_update(object sender, RoutedEventArgs e)
        {
         
        }

        private void Button_list(object sender, RoutedEventArgs e)
        {
            


        }

        private void Button_stop(object sender, RoutedEventArgs e)
        {
            // Clearing stop_flag releases an IP-change wait; setting end_flag true makes the next
            // URL start a fresh thread instead of being queued.
            stop_flag = false;
            end_flag = true;
   
        }

        private void Button_Click_setting_open(object sender, RoutedEventArgs e)
        {
            // Each click opens another non-modal Window1, so several can be open at once.
            Window1 window1 = new Window1();
            window1.Show();


        }

        private void Button_ver(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("クイック魚拓CS ver1.2.5");
        }

        /// <summary>
        /// Unlike the single-URL buttons, a batch is refused with a log message, not queued, while
        /// end_flag is false.
        /// </summary>
        private void Button_batch(object sender, RoutedEventArgs e)
        {
            if (end_flag == true)
            {
                Thread myThread6 = new Thread(new ThreadStart(start_thread6));
                myThread6.SetApartmentState(ApartmentState.STA);
                myThread6.Start();
            }
            else
            {
                textbox_add("スレッドが開始中なので開始できません。。", 2);
            }
        }


        private void Button_cancel(object sender, RoutedEventArgs e)
        {
            // Sets the shared flag only; nothing in this class clears it.
            _escape_flag = true;
        }

        private void Button_url(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(open_url))
            {
                try
                {

                    // On .NET Framework, Process.Start with a URL string goes through the shell
                    // and opens the default browser; a failure is logged rather than thrown.
                    System.Diagnostics.Process.Start(open_url);
                }
                catch (Exception ex)
                {
                    textbox_add(ex.Message + ex.StackTrace, 2);
                }
            }

        }

        private void Button_setting(object sender, RoutedEventArgs e)
        {
            Window1 window = new Window1();
            window.Show();
        }

        /// <summary>
        /// The wait for the router page runs in main_loop.ip_chenge on its own thread, so the
        /// webview's async code keeps the UI thread; 停止 ends the wait.
        /// </summary>
        private void Button_ip_change(object sender, RoutedEventArgs e)
        {
            stop_flag = true;
            Thread myThread3 = new Thread(new ThreadStart(start_thread3));
            myThread3.SetApartmentState(ApartmentState.STA);
            myThread3.Start();
        }

        private void Button_ghost(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(ghost_url))
            {
                try
                {

                    System.Diagnostics.Process.Start(ghost_url);
                }
                catch (Exception ex)
                {
                    textbox_add(ex.Message + ex.StackTrace, 2);
                }
            }

        }

        private void Button_gyotaku(object sender, RoutedEventArgs e)

        {
            // Both null and "" skip the launch, the same as the other service buttons.
            if (gyotaku_url != null)
            {
                if (!String.IsNullOrEmpty(gyotaku_url))
                {
                    try
                    {

                        System.Diagnostics.Process.Start(gyotaku_url);
                    }
                    catch (Exception ex)
                    {
                        textbox_add(ex.Message + ex.StackTrace, 2);
                    }


                }
            }

        }

        private void Button_today(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(today_url))
            {
                try
                {

                    System.Diagnostics.Process.Start(today_url);
                }
                catch (Exception ex)
                {
                    textbox_add(ex.Message + ex.StackTrace, 2);
                }
            }

        }

        private void Button_archive_org(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(internet_archive_url))
            {
                try
                {

                    System.Diagnostics.Process.Start(internet_archive_url);
                }
                catch (Exception ex)
                {
                    textbox_add(ex.Message + ex.StackTrace, 2);
                }
            }
        }

        private void Button_f5(object sender, RoutedEventArgs e)
        {
            // Raises the shared flag only; nothing in this class clears it.
            _f5_flag = true;
        }

      

        private void Button_copy(object sender, RoutedEventArgs e)
        {
        }

        private void Button_cookie_del(object sender, RoutedEventArgs e)
        {
        }

        private void Button_back(object sender, RoutedEventArgs e)
        {
        }

        private void Button_html_write(object sender, RoutedEventArgs e)
        {
            // Raises the shared flag only, like Button_f5 and Button_cancel.
            _html_write_flag = true;
            
        }
    }
}

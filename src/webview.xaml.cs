/*
 * Drives one WebView2 window through a single job: it either toggles a router's connection from
 * its setup page, or submits the address in input_url_g to up to four web archive services and
 * then closes. InitializeAsync picks the path from the start address and runs each enabled service
 * in turn, awaiting each one before the next. Every service method polls the page every one to
 * three seconds, reads its HTML through script and clicks form controls through several candidate
 * lookups. This window and MainWindow coordinate through shared flags: stop_flag must stay true
 * for work to go on, escape_flag ends the current service, f5_flag asks for a cookie-clearing
 * reload, and webview_stop_flag is raised here when work ends. Settings come from appSettings
 * under Japanese key names, and finished archive addresses are appended to a Shift_JIS log file
 * without duplicates.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;

namespace WpfApp5 {
    public partial class webview : Window {

        /// <summary>
        /// Owner window. It receives log lines through its dispatcher, owns the flags polled below
        /// (stop_flag, escape_flag, f5_flag, html_write_flag), and stores each service's result
        /// address.
        /// </summary>
        private MainWindow _Form1;
        /// <summary>
        /// Start address from the constructor. InitializeAsync tests it against the router pattern
        /// to choose the router path or the archive path, and navigates to it before either one
        /// runs.
        /// </summary>
        private string _url;

        //ステータス取得用
        private static string _gyotaku_limit_st_g = "";
        /// <summary>
        /// Address being archived. It is static, so it must be set before the window starts work;
        /// every service method reads it for form input, log messages and lookup addresses.
        /// </summary>
        private static string _input_url_g = "";
        /// <summary>
        /// Set to true when a job ends: the router switch finishes, a duplicate is skipped,
        /// archive.today finishes, or the whole archive run is done. Set to false when a service
        /// starts submitting. Being static, it is the same value for every window and for the main
        /// window.
        /// </summary>
        private static bool _webview_stop_flag = false;
        /// <summary>
        /// Written by gyotaku only when the quota pattern gives a non-empty result, so it keeps the
        /// value from the last page that showed the quota text.
        /// </summary>
        private static string _gyotaku_limit_count_g = "";
        /// <summary>
        /// Backing value for webview_comp_mes, shared by all windows because it is static.
        /// </summary>
        private static int _webview_comp_mes = 0;

        /// <summary>
        /// Holds the whole HTML of the last megalodon page that showed the quota text; it is
        /// written together with gyotaku_limit_count_g.
        /// </summary>
        public static string gyotaku_limit_st_g
        {
            get { return _gyotaku_limit_st_g; }
            set { _gyotaku_limit_st_g = value; }
        }

        public static string input_url_g
        {
            get { return _input_url_g; }
            set { _input_url_g = value; }
        }

        public static bool webview_stop_flag
        {
            get { return _webview_stop_flag; }
            set { _webview_stop_flag = value; }
        }

        public static string gyotaku_limit_count_g
        {
            get { return _gyotaku_limit_count_g; }
            set { _gyotaku_limit_count_g = value; }
        }

        /// <summary>
        /// An instance property over a static field, so setting it on one window changes what every
        /// window reads.
        /// </summary>
        public int webview_comp_mes
        {
            get { return _webview_comp_mes; }
            set { _webview_comp_mes = value; }
        }

        /// <summary>
        /// The address and owner are stored before InitializeAsync starts, so they are already set
        /// when it reads them.
        /// </summary>
        public webview(string url, MainWindow Window)
        {
            _Form1 = Window;
            _url = url;
            InitializeComponent();
            // Not awaited. The constructor returns once the first await inside yields, the rest
            // continues later on the WPF dispatcher, and an exception thrown after that point
            // surfaces there rather than to the caller.
            InitializeAsync();
        }

        /// <summary>
        /// 認証が必要のサイトにアクセス
        /// </summary>
        /// <param name="add_url"></param>
        public async void url_add(string add_url)
        {
            // CoreWebView2 is null until EnsureCoreWebView2Async completes, so this await must
            // come before Navigate; if the core already exists, the call completes without
            // creating another.
            await webView.EnsureCoreWebView2Async(null);
            // Navigate only starts loading; the method returns without waiting for the page.
            webView.CoreWebView2.Navigate(add_url);
        }

        /// <summary>
        ///処理メインメソッド
        /// </summary>
        private async void InitializeAsync()
        {
            // Same initialization wait as in url_add, needed because every step below uses
            // CoreWebView2.
            await webView.EnsureCoreWebView2Async(null);

            // アラートを無効化する
            webView.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;

            //ベーシック認証対応
            if (Regex.IsMatch(_url, @"http://ntt.setup.+?", RegexOptions.IgnoreCase))
            {
                // ベーシック認証対応
                webView.CoreWebView2.BasicAuthenticationRequested += (sender, args) =>
                {
                    // Webページに送信するユーザー名とパスワードを指定します
                    args.Response.UserName = config_text_read("ルーターのBASIC認証のID");
                    // Both values come from appSettings, and a missing key sends an empty string.
                    // The handler is attached before Navigate, so the setup page's first challenge
                    // is already answered.
                    args.Response.Password = config_text_read("ルーターのBASIC認証のPASS");
                };
            }

            this.Loaded += new RoutedEventHandler(Form1_Load);

            //URLにアクセス
            webView.CoreWebView2.Navigate(_url);

            // A router address runs only ntt. Here the window is neither closed nor marked
            // finished; ntt raises webview_stop_flag itself.
            if (Regex.IsMatch(_url, @"http://ntt.setup.+?", RegexOptions.IgnoreCase))
            {
                // ntt starts clicking right after Navigate without waiting for the load; its loops
                // simply retry until the page shows the expected text.
                await ntt();
            }
            else
            {
                //webview2のcookie削除
                await DeleteAllCookies();

                // Services run one after another in a fixed order, each awaited until it returns,
                // so a service that keeps polling holds back all later ones. Each is skipped when
                // its boolean setting is false or missing.
                if (config_bool_read("ウェブ魚拓"))
                {
                    //ウェブ魚拓保存
                    await this.gyotaku();
                }

                //Ghost_archive保存
                if (config_bool_read("ghost_archive"))
                {
                    await this.ghost_archive();
                }

                //archive_today保存
                if (config_bool_read("archive_today"))
                {
                    await this.archive_today();
                }

                //internet_archive保存
                if (config_bool_read("internet_archive"))
                {
                    await this.internet_archive();
                }

                // Optional pause in milliseconds from the "wait" setting, taken after the last
                // service and before the window closes.
                if (config_bool_read("wait有効"))
                {
                    //wait
                    await this.wait_func();
                }

                //処理終了フラグ
                webview_stop_flag = true;
                //フォームを閉じる
                try
                {
                    // The finish flag is raised before Close, so the main window can see that the
                    // run ended even if Close throws.
                    this.Close();
                }
                catch (Exception ex)
                {
                    // Close errors go to the main window's log with level 2, the level every
                    // message in this class uses.
                    _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), ex.Message + ex.StackTrace, 2);
                }
            }
        }

        /// <summary>
        /// JavaScriptの文字列リテラル用にエスケープします
        /// </summary>
        /// <param name="value">埋め込む文字列</param>
        private static string js_escape(string value)
        {
            // Null and empty input both return an empty string, so callers can concatenate the
            // result without null checks.
            if (string.IsNullOrEmpty(value))
            {
                return value ?? "";
            }
            // Backslashes are doubled first; escaping quotes first would let this step double the
            // backslashes just added. For example, a'b\c becomes a\'b\\c, which fits inside a
            // single-quoted JavaScript literal. Only these four characters change.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        /// <summary>
        /// ghost_archiveの処理メソッド
        /// </summary>
        /// <returns></returns>
        private async Task ghost_archive()
        {
            // Clears a reload request left over from an earlier service, so the loop below does
            // not reload straight away.
            _Form1.f5_flag = false;
            string out_put_url = "";
            bool load_time_bool = false;
            // A false stop_flag means the main window asked to stop; every service tests it before
            // starting and again inside its loops.
            if (!_Form1.stop_flag)
            {
                return;
            }
            //新規登録セクション
            if (!_Form1.stop_flag)
            {
                return;
            }

            // Invoke runs textbox_add on the main window's UI thread and blocks until it returns.
            _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), _input_url_g + "をGhost Archiveに登録します。", 2);
            // Waits for the home page to finish loading, so the first round of the loop sees the
            // form rather than a blank page.
            await navigate_wait("https://ghostarchive.org/");
            _webview_stop_flag = false;

            _Form1.html_write_flag = false;
            // Clears any earlier escape request, so only one issued while this service runs ends
            // its loop.
            _Form1.escape_flag = false;
            bool compbool = false;
            // Each round, about three seconds apart, does the following in order: handles stop,
            // reload and escape requests; reads the page; reacts to error or captcha pages;
            // detects the archive page; checks and submits the form; returns once the archive
            // page's title is seen. The loop ends only by return or a stop request.
            while (true)
            {
                if (!_Form1.stop_flag)
                {
                    break;
                }
                if (_Form1.f5_flag)
                {
                    await DeleteAllCookies();
                    webView.CoreWebView2.Reload();
                    _Form1.f5_flag = false;
                }
                if (!_Form1.stop_flag)
                {
                    break;
                }
                if (_Form1.escape_flag)
                {
                    _Form1.escape_flag = false;
                    return;
                }

                string html = "";
                // The address is read before the script call, so url can describe a page that has
                // already changed by the time html is read.
                string url = webView.CoreWebView2.Source;
                // HTML is read only on http or https pages. Otherwise html stays empty and none of
                // the page patterns below match in this round.
                if (Regex.IsMatch(webView.CoreWebView2.Source, @"https?:.*", RegexOptions.IgnoreCase))
                {
                    html = await webView.CoreWebView2.ExecuteScriptAsync("document.documentElement.outerHTML");
                    html = System.Text.RegularExpressions.Regex.Unescape(html);
                    if (string.IsNullOrEmpty(html))
                    {
                        continue;
                    }
                }

                // Not-found and archiving-error pages end this service without logging, and the
                // run moves on to the next service.
                if (Regex.IsMatch(html, @"(<title>404 Not Found</title>)", RegexOptions.IgnoreCase))
                {
                    _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), _input_url_g + ":404エラーです。スルーします。", 2);

                    return;
                }

                if (Regex.IsMatch(html, @"(>Archiving error<)", RegexOptions.IgnoreCase))
                {
                    _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), _input_url_g + ":Archiving errorです。スルーします。", 2);

                    return;
                }

                // An error-landing link or a captcha page clears cookies and browsing data and
                // then reloads. The loop keeps going, so this can repeat every round until the
                // page changes.
                if (Regex.IsMatch(html, @"(https?:\/\/www.cloudflare.com\/[\-_a-zA-Z0-9]+error-landing\?utm_source=errorcode)", RegexOptions.IgnoreCase))
                {
                    _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), _input_url_g + ":cloudflareのエラーです。リロードします。。", 2);
                    await DeleteAllCookies();
                    webView.CoreWebView2.Reload();

                }

                if (Regex.IsMatch(html, @"(Captcha Verification)", RegexOptions.IgnoreCase))
                {
                    _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), _input_url_g + ":Captcha Verificationr。リロードします。。", 2);
                    await DeleteAllCookies();
                    webView.CoreWebView2.Reload();
                }

                // This is the address of a finished archive. It is stored in ghost_url and
                // remembered, but success is declared only once the page's HTML also carries the
                // site title.
                if (Regex.IsMatch(url, @"https://ghostarchive.org/archive/[\-_a-zA-Z0-9]+", RegexOptions.IgnoreCase))
                {
                    out_put_url = url;
                    _Form1.ghost_url = out_put_url;
                    load_time_bool = true;
                }

                if (load_time_bool)
                {
                    // load_time_bool is never reset, so once an archive address has been seen, any
                    // later round whose HTML has the title completes the service.
                    if (Regex.IsMatch(html, @"Ghostarchive</title>", RegexOptions.IgnoreCase))
                    {
                        compbool = true;
                    }
                }

                // The first three scripts look for the address field in different ways and test
                // whether it already holds the target address. The fourth writes the address into
                // #archive. A script counts as confirmed only when its result parses as a bool.
                bool insertionConfirmed = await CheckTextInsertionConfirmation("document.evaluate('/html/body/div[1]/div[5]/div[1]/div[1]/div/div/div/div/form[1]/label', document, null, XPathResult.FIRST_ORDERED_NODE_TYPE, null).singleNodeValue.value === '" + js_escape(_input_url_g) + "';");
                if (!insertionConfirmed)
                {
                    insertionConfirmed = await CheckTextInsertionConfirmation("document.querySelector('#archive').value === '" + js_escape(_input_url_g) + "';");
                }
                if (!insertionConfirmed)
                {
                    insertionConfirmed = await CheckTextInsertionConfirmation("document.evaluate('//*[@id=\"archive\"]', document, null, XPathResult.FIRST_ORDERED_NODE_TYPE, null).singleNodeValue.value === '" + js_escape(_input_url_g) + "';");
                }
                if (!insertionConfirmed)
                {
                    insertionConfirmed = await CheckTextInsertionConfirmation("document.getElementById('archive').value ='" + js_escape(_input_url_g) + "';");
                }
                // Once the field holds the address, several submit controls are tried. The inline
                // script clicks only if its button exists, and exe_script catches any failure of
                // the other two.
                if (insertionConfirmed)
                {
                    string xpath = "/html/body/div[1]/div[5]/div[1]/div[1]/div/div/div/div/form[1]/input[2]";
                    string script = $"document.evaluate('{xpath}', document, null, XPathResult.ANY_TYPE, null).iterateNext() !== null";
                    await webView.CoreWebView2.ExecuteScriptAsync(script);

                    await webView.CoreWebView2.ExecuteScriptAsync(@"
                    const btn = document.querySelector('input[type=submit][value=""Submit for archival""]');
                    if (btn) btn.click();
                ");

                    await exe_script(@"document.querySelector('#bodyContent > form:nth-child(3) > input:nth-child(3)').click();");
                    await exe_script(@"document.evaluate('//*[@id=""submitButton1""]', document, null, XPathResult.FIRST_ORDERED_NODE_TYPE, null).singleNodeValue.click();");

                }

                //完了メッセージ
                if (compbool)
                {
                    // The current address goes to the screen, while the log file gets out_put_url,
                    // the archive address captured earlier.
                    _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), url + ":Ghostarchiveで登録を完了しました。。", 2);
                    if (config_bool_read("ログを有効"))
                    {
                        string txt_path = "output_url.txt";
                        if (config_bool_read("ログを月別に別ける"))
                        {
                            // Monthly log files are named from the current year and month with the
                            // format yyyy年M月, so months below ten have no leading zero.
                            string ym = DateTime.Now.ToString("yyyy年M月");
                            txt_path = "output_url_" + ym + ".txt";
                        }
                        url_write(out_put_url, txt_path);
                    }
                    return;
                }
                // Three-second pause between rounds.
                await Task.Delay(3000);
            }
        }

        /// <summary>
        /// 初回起動時に実行する処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form1_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// ログファイル書き込み用メソッド
        /// </summary>
        /// <param name="url"></param>
        /// <param name="filename"></param>
        private void url_write(string url, string filename)
        {
            // Becomes true when the file already holds the address, which suppresses the append
            // below.
            bool flag = false;
            string[] txt_data = null;
            //存在確認のために一度すべての行を読み込む
            try
            {
                // The file is read as Shift_JIS, the same encoding the append below writes.
                Encoding enc = Encoding.GetEncoding("shift_jis");
                // If the file is missing, ReadAllLines throws and the catch reports it to the main
                // window. flag stays false, so the append then creates the file with this first
                // address.
                txt_data = File.ReadAllLines(filename, enc);

                foreach (string line in txt_data)
                {
                    if (string.IsNullOrEmpty(line))
                    {
                        continue;
                    }
                    // A stop request during the scan returns without appending anything.
                    if (!_Form1.stop_flag)
                    {
                        return;
                    }
                    // An exact, case-sensitive, whole-line comparison: an address that differs
                    // only by case or a trailing slash is appended as a new line.
                    if (line.Equals(url))
                    {
                        flag = true;
                    }
                }
            }
            catch (Exception el)
            {
                _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), el.Message + el.StackTrace, 2);
            }
            //txt_dataに該当の文字列がない場合は書き込みます。
            if (!flag)
            {
                try
                {
                    // Appends one line ending with the platform newline, and creates the file if
                    // it is missing.
                    File.AppendAllText(filename, url + Environment.NewLine, Encoding.GetEncoding("shift_jis"));
                }
                catch (Exception em)
                {
                    _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), em.Message + em.StackTrace, 2);
                }
            }
        }

        /// <summary>
        /// JSのメソッド実行用
        /// </summary>
        /// <param name="text">実行するJSメソッド</param>
        private async Task exe_script(string text)
        {
            // Failures are printed to the console only, so callers can fire many candidate scripts
            // in a row and one failure does not stop the rest.
            try
            {
                await webView.CoreWebView2.ExecuteScriptAsync(text);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + e.StackTrace);
            }
        }

        /// <summary>
        /// ntt西日本ジャパンの切替メソッド
        /// </summary>
        /// <returns></returns>
        private async Task ntt()
        {
            // All three settings are used as read. The first goes to querySelector, so it must be
            // a CSS selector; the other two are regex patterns matched against the page text.
            string xpath = config_text_read("接続ボタンのxpath");
            string setsuzoku_chu = config_text_read("ルーターで接続中の文字列");
            string misetsu_zoku = config_text_read("ルーターで未接続の文字列");
            _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), "ルーターにアクセスしてIP切り替えます。", 2);

            // The button is clicked until the page shows the connected text, then clicked until it
            // shows the disconnected text, which makes the line drop and pick up a new IP. 停止
            // ends either loop.
            while (true)
            {
                if (!_Form1.stop_flag)
                {
                    return;
                }
                // The click is sent each round before the page is read, so the button is pressed
                // again every second until the expected text appears.
                await exe_script($"document.querySelector('{xpath}').click();");
                string bodyString = await webView.CoreWebView2.ExecuteScriptAsync("document.documentElement.outerHTML");
                string sHtmlDecoded = System.Text.RegularExpressions.Regex.Unescape(bodyString);
                var stSpritData = new string[] { "div" };
                // Splitting on "div" and joining with newlines replaces every "div" in the text
                // with a line break; for example, "<div>接続中</div>" becomes "<", a newline,
                // ">接続中</", a newline, ">". The configured patterns are matched against this
                // changed text.
                var stArrayData = sHtmlDecoded.Split(stSpritData, StringSplitOptions.None); //分割処理
                string html = "";
                // Each pass rebuilds the same joined string, so html ends as that single join of
                // all parts.
                foreach (var stData in stArrayData)
                {
                    html = string.Join(Environment.NewLine, stArrayData);
                }

                // An empty page retries at once, skipping the one-second delay.
                if (string.IsNullOrEmpty(html))
                {
                    continue;
                }
                // Finding the connected text ends the first loop; otherwise the loop waits one
                // second and clicks again.
                if (Regex.IsMatch(html, setsuzoku_chu, RegexOptions.IgnoreCase))
                {
                    break;
                }
                else
                {
                    try
                    {
                        await Task.Delay(1000);
                    }
                    catch (Exception e)
                    {

                    }
                }
            }
            // Mirrors the first loop but stops at the disconnected text, so the router is left in
            // the state that misetsu_zoku matches.
            while (true)
            {
                if (!_Form1.stop_flag)
                {
                    return;
                }
                await exe_script($"document.querySelector('{xpath}').click();");
                string bodyString = await webView.CoreWebView2.ExecuteScriptAsync("document.documentElement.outerHTML");
                string sHtmlDecoded = System.Text.RegularExpressions.Regex.Unescape(bodyString);
                var stSpritData = new string[] { "div" };
                var stArrayData = sHtmlDecoded.Split(stSpritData, StringSplitOptions.None); //分割処理
                string html = "";
                foreach (var stData in stArrayData)
                {
                    html = string.Join(Environment.NewLine, stArrayData);
                }
                if (string.IsNullOrEmpty(html))
                {
                    continue;
                }

                if (Regex.IsMatch(html, misetsu_zoku, RegexOptions.IgnoreCase))
                {
                    break;
                }
                else
                {
                    try
                    {
                        await Task.Delay(1000);
                    }
                    catch (Exception e)
                    {
                    }
                }

            }
            // Reached only when both loops end on their texts; a stop request returns earlier and
            // leaves the flag unchanged.
            _webview_stop_flag = true;
        }

        /// <summary>
        /// ウェブ魚拓の処理メソッド
        /// </summary>
        private async Task gyotaku()
        {
            if (!_Form1.stop_flag)
            {
                return;
            }
            _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), _input_url_g + "をWEB魚拓に登録します。", 2);
            _Form1.html_write_flag = false;
            _Form1.f5_flag = false;

            //取得前チェック処理
            //WEB魚拓取得制限 http://megalodon.jp/pc/getshorturllimit
            //重複チェック実施
            _webview_stop_flag = false;
            // Starts as true. With duplicate skipping on, a lookup page that shows neither the
            // not-found text nor an archive link is still treated as already archived.
            bool dup_bool = true;
            //urlエンコードします。 &を超かい
            string enc_url = System.Web.HttpUtility.UrlEncode(_input_url_g);
            //重複を見るための魚拓のurl
            string out_put_url = "https://megalodon.jp/?url=" + enc_url;
            // Stored on the main window. This same lookup address is what every outcome of this
            // method writes to the log.
            _Form1.gyotaku_url = out_put_url;
            _Form1.escape_flag = false;
            // First phase: wait on the lookup page, record the quota text, and then either return
            // on a duplicate or break out to the submission phase once the page is a megalodon
            // main or ?url= page with content.
            while (true)
            {
                if (!_Form1.stop_flag)
                {
                    return;
                }
                if (_Form1.f5_flag)
                {
                    await DeleteAllCookies();
                    webView.CoreWebView2.Reload();
                    _Form1.f5_flag = false;
                }
                if (!_Form1.stop_flag)
                {
                    return;
                }

                if (_Form1.escape_flag)
                {
                    _Form1.escape_flag = false;
                    return;
                }
                // The page is read twice per round, once for the quota text and once more with the
                // address for the duplicate checks, so the two reads can see different pages.
                string url = webView.CoreWebView2.Source;

                {
                    string html = await webView.CoreWebView2.ExecuteScriptAsync("document.documentElement.outerHTML");
                    html = System.Text.RegularExpressions.Regex.Unescape(html);
                    if (string.IsNullOrEmpty(html))
                    {
                        continue;
                    }

                    //あと何回取得できるか
                    string seigen_word = reg_chu_class.reg_chu_kan(html, @">(24時間内取得制限まで[0-9]+/[0-9]+回)<");
                    string seigen_st = reg_chu_class.reg_chu_kan(html, @"24時間内取得制限まで([0-9]+).[0-9]+回");
                    // The shared quota count and page keep their previous values when the page does
                    // not show the quota text.
                    if (!string.IsNullOrEmpty(seigen_st))
                    {
                        gyotaku_limit_count_g = seigen_st;
                        gyotaku_limit_st_g = html;
                    }
                    // The quota text is passed to the log every round, even when the pattern found
                    // nothing.
                    _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), seigen_word, 2);


                    url = webView.CoreWebView2.Source;
                    html = await webView.CoreWebView2.ExecuteScriptAsync("document.documentElement.outerHTML");
                    html = System.Text.RegularExpressions.Regex.Unescape(html);

                    if (Regex.IsMatch(url, @"https?.*", RegexOptions.IgnoreCase))
                    {
                        // The lookup address built above starts with ?url=http, so it matches the
                        // second alternative.
                        if (Regex.IsMatch(url, @"(https?:\/\/megalodon.jp\/pc\/main|https?:\/\/megalodon.jp\/\?url=http)", RegexOptions.IgnoreCase))
                        {
                            // This only checks that the page has markup; it does not check which
                            // content.
                            if (Regex.IsMatch(html, @"(body|html)", RegexOptions.IgnoreCase))
                            {
                                if (config_bool_read("重複をスルー"))
                                {
                                    if (Regex.IsMatch(html, @"href=.(https://megalodon.jp/[\-0-9]+)", RegexOptions.IgnoreCase))
                                    {
                                        dup_bool = true;
                                    }
                                    // The not-found text means the address is not archived yet, so
                                    // the loop moves on to submission.
                                    if (Regex.IsMatch(html, @"<p>見つかりませんでした。<\/p>", RegexOptions.IgnoreCase))
                                    {
                                        dup_bool = false;
                                        break;
                                    }

                                    // A duplicate is logged under the lookup address, the finish
                                    // flag is raised, and the service returns.
                                    if (dup_bool)
                                    {
                                        _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), url + ":魚拓で重複をスルーします。。", 2);
                                        if (config_bool_read("ログを有効"))
                                        {
                                            string txt_path = "output_url.txt";
                                            if (config_bool_read("ログを月別に別ける"))
                                            {
                                                string ym = DateTime.Now.ToString("yyyy年M月");
                                                txt_path = "output_url_" + ym + ".txt";
                                            }
                                            url_write(out_put_url, txt_path);
                                        }
                                    }
                                    else
                                    {
                                        dup_bool = false;
                                    }
                                    if (dup_bool)
                                    {
                                        _webview_stop_flag = true;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    // With duplicate skipping off, this is the exit condition: a loaded lookup or
                    // main page moves on to submission.
                    if (Regex.IsMatch(url, @"(https?:\/\/megalodon.jp\/pc\/main|https?:\/\/megalodon.jp\/\?url=http)", RegexOptions.IgnoreCase) && Regex.IsMatch(html, @"(body|html)", RegexOptions.IgnoreCase))
                    {
                        break;
                    }
                    await Task.Delay(1000);
                }
            }

            _Form1.html_write_flag = false;
            int count = 0;
            // Second phase: each round first checks for the started or finished texts, then fires
            // every submit candidate and waits for the "魚拓のwait" time in milliseconds.
            while (true)
            {
                count++;
                if (_Form1.f5_flag)
                {
                    await DeleteAllCookies();
                    webView.CoreWebView2.Reload();
                    _Form1.f5_flag = false;
                }

                if (!_Form1.stop_flag)
                {
                    return;
                }

                string url = webView.CoreWebView2.Source;
                string html = await webView.CoreWebView2.ExecuteScriptAsync("document.documentElement.outerHTML");
                html = System.Text.RegularExpressions.Regex.Unescape(html);

                // Any of three texts means the capture was accepted: a heading ending in 取得中です,
                // the archive address label, or the note that capture continues after the page is
                // closed. The capture is logged as started and the method returns.
                string results_st = reg_chu_class.reg_chu_kan(html, @"(</i>.*取得中です</h[0-9]>|魚拓のURL:|<span>このページを閉じても取得は続行されます。あらためてアクセスしてください。</span>)");

                //完了メッセージ
                if (!string.IsNullOrEmpty(results_st))
                {
                    _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), url + ":魚拓で登録を開始しました。。", 2);
                    if (config_bool_read("ログを有効"))
                    {
                        string txt_path = "output_url.txt";
                        if (config_bool_read("ログを月別に別ける"))
                        {
                            string ym = DateTime.Now.ToString("yyyy年M月");
                            txt_path = "output_url_" + ym + ".txt";
                        }
                        url_write(out_put_url, txt_path);
                    }
                    return;
                }


                if (string.IsNullOrEmpty(html))
                {
                    continue;
                }

                if (!_Form1.stop_flag)
                {
                    return;
                }

                if (_Form1.escape_flag)
                {
                    _Form1.escape_flag = false;
                    return;
                }

                // A megalodon address made of digits and hyphens is a finished capture page.
                if (Regex.IsMatch(url, @"https:\/\/megalodon.jp\/[\-0-9]+", RegexOptions.IgnoreCase))
                {
                    _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), url + ":魚拓で登録を完了しました。。", 2);
                    if (config_bool_read("ログを有効"))
                    {
                        string txt_path = "output_url.txt";
                        if (config_bool_read("ログを月別に別ける"))
                        {
                            string ym = DateTime.Now.ToString("yyyy年M月");
                            txt_path = "output_url_" + ym + ".txt";
                        }
                        url_write(out_put_url, txt_path);
                    }
                    return;
                }

                //第1ボタン
                await exe_script("document.getElementsByName(\"form_name\")[0].submit();");

                //第2ボタン
                string inputButtonValue = "取得";
                // Clicks the first INPUT whose value is 取得 and stops there; the value is inserted
                // without escaping because it holds no quote or backslash.
                string func2 = "var elms = document.getElementsByTagName('INPUT'); for (var i = 0; i < elms.length; i++) {if (elms[i].value == '" + inputButtonValue + "') { elms[i].click(); break;};};";
                await exe_script(func2);

                // Every candidate below runs through exe_script, so one that fails does not stop
                // the ones after it. Several of them target the same control through different
                // lookups.
                await exe_script("document.querySelector('//*[@id=\"submitButton1\"]').click();");

                await exe_script("document.getElementsByName(\"form_name\")[0].submit();");
                //第3候補
                await exe_script("document.getElementsByClassName('btn btn-primary btn-block')[0].click();");

                //第4候補
                await exe_script("document.querySelector('#submitButton1').click();");

                //第5候補

                await exe_script("document.getElementsByName(\"form_name\")[0].submit();");

                //第6候補
                await exe_script("document.getElementsByXPath('//*[@id=\"submitButton1\"]')[0].click();");

                //第7候補
                await exe_script("document.querySelector('#submitButton1')[0].click();");

                //第8候補
                await exe_script("document.querySelector('document.querySelector('input[type=\"submit\"]').click();");

                //第9候補
                await exe_script("document.querySelector('.submitButton1').click();");

                //第10候補

                await exe_script("document.evaluate('/html/body/div/div[2]/form[1]/div[2]/div[2]/input[1]', document, null, XPathResult.FIRST_ORDERED_NODE_TYPE, null).singleNodeValue.click();");

                //第11候補
                await exe_script("document.evaluate('//*[@id=\"submitButton1\"]', document, null, XPathResult.FIRST_ORDERED_NODE_TYPE, null).singleNodeValue.click();");
                //第12候補
                await exe_script("document.querySelector('input[type=submit][value=取得]').click();");

                //第13候補
                string script = "document.getElementById('submitButton1').click();";
                await exe_script(script);

                //第14候補
                await exe_script("document.evaluate('//*[@id=\"submitButton1\"]', document, null, XPathResult.FIRST_ORDERED_NODE_TYPE, null).singleNodeValue.click();");

                //第15候補
                string script3 = @"
                var button = document.getElementById('submitButton1');
                if (button) {
                    button.click();
                }
            ";
                await exe_script(script3);
                // The wait is read every round. A value that int.Parse rejects throws; the message
                // goes to the main window and the next round starts with no pause.
                string wait_st = config_text_read("魚拓のwait");
                try
                {
                    await Task.Delay(int.Parse(wait_st));
                }
                catch (Exception e)
                {
                    _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), e.Message + e.StackTrace, 2);
                }
            }
        }

        /// <summary>
        /// internet_archiveの処理メソッド
        /// </summary>
        /// <returns></returns>
        private async Task internet_archive()
        {
            _Form1.f5_flag = false;
            // The target is appended as is. This lookup address is also the one written to the
            // log.
            string out_put_url = "https://web.archive.org/web/" + _input_url_g;
            //新規登録セクション
            if (!_Form1.stop_flag)
            {
                return;
            }

            _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), _input_url_g + "をInternet Archiveに登録します。", 2);
            // With the double check on, the lookup address is loaded first; otherwise the window
            // goes straight to the save page.
            await navigate_wait(config_bool_read("Internet Archiveの重複を二重チェック") ? out_put_url : "https://web.archive.org/save");
            _webview_stop_flag = false;
            _Form1.internet_archive_url = out_put_url;
            _Form1.html_write_flag = false;

            _Form1.escape_flag = false;
            bool compbool = false;
            int count = 0;

            if (config_bool_read("Internet Archiveの重複を二重チェック"))
            {
                // Runs at most 11 rounds about a second apart. In the 11th round count reaches 11,
                // and the count > 10 test breaks before the delay, so the waiting adds up to about
                // ten seconds.
                while (true)
                {
                    count++;

                    string html = await webView.CoreWebView2.ExecuteScriptAsync("document.documentElement.outerHTML");
                    var decoded = Regex.Unescape(html);

                    //すでに取得済みかチェック
                    if (Regex.IsMatch(decoded, @"value=.urlquery.>Show All</button>", RegexOptions.IgnoreCase))
                    {
                        break;
                    }
                    if (Regex.IsMatch(decoded, @"value=.replay.>Latest</button>", RegexOptions.IgnoreCase))
                    {
                        break;
                    }
                    // The toolbar marker counts as already archived. The service returns without
                    // writing the log and without raising webview_stop_flag.
                    if (Regex.IsMatch(decoded, @"END WAYBACK TOOLBAR INSERT", RegexOptions.IgnoreCase))
                    {
                        _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), _input_url_g + ":登録済みです。重複をスルーします。", 2);
                        return;
                    }
                    if (Regex.IsMatch(decoded, @"<title>Wayback Machine<", RegexOptions.IgnoreCase))
                    {
                        break;
                    }
                    Console.WriteLine(decoded);

                    if (_Form1.f5_flag)
                    {
                        await DeleteAllCookies();
                        webView.CoreWebView2.Reload();
                        _Form1.f5_flag = false;
                    }
                    if (!_Form1.stop_flag)
                    {
                        return;
                    }

                    if (_Form1.escape_flag)
                    {
                        _Form1.escape_flag = false;
                        return;
                    }
                    if (count > 10)
                    {
                        break;
                    }

                    await Task.Delay(1000);

                }
                // Navigate does not wait here; the save loop tolerates an unfinished page because
                // it retries every round.
                webView.CoreWebView2.Navigate("https://web.archive.org/save");
            }
            // Save loop, about every three seconds: handle stop, reload and escape requests, test
            // for completion, then click and refill the form.
            while (true)
            {
                if (!_Form1.stop_flag)
                {
                    return;
                }
                if (_Form1.f5_flag)
                {
                    await DeleteAllCookies();
                    webView.CoreWebView2.Reload();
                    _Form1.f5_flag = false;
                }
                if (!_Form1.stop_flag)
                {
                    return;
                }

                if (_Form1.escape_flag)
                {
                    _Form1.escape_flag = false;
                    return;
                }

                string html = "";
                string url = webView.CoreWebView2.Source;
                if (Regex.IsMatch(webView.CoreWebView2.Source, @"https?:.*", RegexOptions.IgnoreCase))
                {
                    html = await webView.CoreWebView2.ExecuteScriptAsync("document.documentElement.outerHTML");
                    html = System.Text.RegularExpressions.Regex.Unescape(html);
                    if (string.IsNullOrEmpty(html))
                    {
                        continue;
                    }
                }

                // The save page's message, or a snapshot address /web/<digits>/http as the page's own
                // address, means a capture happened.
                if (Regex.IsMatch(html, @"A snapshot was captured. Visit page", RegexOptions.IgnoreCase))
                {
                    compbool = true;
                }

                if (Regex.IsMatch(url, @"/web/[0-9]+/https?://", RegexOptions.IgnoreCase))
                {
                    compbool = true;
                }

                //完了メッセージ
                string xpath = "/html/body/div[3]/div[2]/div/div[2]/span/a";
                string script = $"document.evaluate('{xpath}', document, null, XPathResult.ANY_TYPE, null).iterateNext() !== null";
                // The result is JSON, so only the string "true" sets compbool; "false" or "null"
                // leave it unchanged.
                string result = await webView.CoreWebView2.ExecuteScriptAsync(script);

                if (result.Equals("true"))
                {
                    compbool = true;
                }

                if (compbool)
                {
                    _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), url + ":archive.orgで登録を完了しました。。", 2);
                    if (config_bool_read("ログを有効"))
                    {
                        string txt_path = "output_url.txt";
                        if (config_bool_read("ログを月別に別ける"))
                        {
                            string ym = DateTime.Now.ToString("yyyy年M月");
                            txt_path = "output_url_" + ym + ".txt";
                        }
                        url_write(out_put_url, txt_path);
                    }
                    return;

                }
                // The field is filled at the end of each round and clicked at the start of the
                // next, only after confirming it holds the exact address. Round one only fills the
                // field; round two, three seconds later, finds the match and clicks SAVE PAGE.
                bool insertionConfirmed = await CheckTextInsertionConfirmation("document.evaluate('//*[@id=\"web-save-url-input\"]', document, null, XPathResult.FIRST_ORDERED_NODE_TYPE, null).singleNodeValue.value === '" + js_escape(_input_url_g) + "';");
                if (insertionConfirmed)
                {
                    await webView.CoreWebView2.ExecuteScriptAsync(@"var button = document.querySelector('input[type=""submit""][value=""SAVE PAGE""]'); button.click();");
                }
                await webView.CoreWebView2.ExecuteScriptAsync("document.evaluate('//*[@id=\"web-save-url-input\"]', document, null, XPathResult.FIRST_ORDERED_NODE_TYPE, null).singleNodeValue.value = '" + js_escape(_input_url_g) + "';");

                await Task.Delay(3000);
            }
        }

        /// <summary>
        /// wait処理メソッド
        /// </summary>
        /// <returns></returns>
        private async Task wait_func()
        {
            _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), "wait開始", 2);
            // The value is in milliseconds. A missing setting gives "", int.Parse throws and the
            // catch logs it, and a value of -1 makes Task.Delay wait forever.
            string wait_st = config_text_read("wait");

            try
            {
                await Task.Delay(int.Parse(wait_st));
            }
            catch (Exception e)
            {
                _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), e.Message + e.StackTrace, 2);
            }
        }

        /// <summary>
        /// アプリケーション設定読込メソッド
        /// </summary>
        /// <param name="keyword">読み込む項目、キー名</param>
        /// <returns></returns>
        private string config_text_read(string keyword)
        {
            string[] result_gyo = null;
            string result = "";
            try
            {
                System.Collections.Specialized.NameValueCollection appSettings = System.Configuration.ConfigurationManager.AppSettings;
                // GetValues returns null for a missing key, so the [0] access throws and the catch
                // leaves the result at "". With repeated values, only the first is used.
                result_gyo = appSettings.GetValues(keyword);
                result = result_gyo[0].ToString();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + e.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// archive_todayの処理メソッド
        /// </summary>
        /// <returns></returns>
        private async Task archive_today()
        {
            // Base address for both the duplicate lookup and the submit address, so it must end
            // where a path or a ?url= query can be appended.
            string archive_today_url = config_text_read("archive_todayのurl");
            _Form1.f5_flag = false;
            if (!_Form1.stop_flag)
            {
                return;
            }
            //URLエンコード
            string enc_url = _input_url_g;
            enc_url = enc_url.Replace("://", "%3A%2F%2F");
            enc_url = enc_url.Replace("/", "%2F");
            //チェック対象URL
            string out_put_url = archive_today_url + enc_url;
            // Stored on the main window. The same lookup address is written to the log on every
            // outcome.
            _Form1.today_url = out_put_url;

            if (config_bool_read("重複をスルー"))
            {
                _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), out_put_url + "を取得し重複チェックします。", 2);
                await navigate_wait(out_put_url);

                //重複があるか調べる
                int count = 0;
                // count is tested before it is incremented, so rounds run with count 0 through 60
                // and the next test breaks; that is about a minute at one-second intervals before
                // registration goes ahead.
                while (true)
                {

                    if (_Form1.f5_flag)
                    {
                        await DeleteAllCookies();
                        webView.CoreWebView2.Reload();
                        _Form1.f5_flag = false;
                    }

                    if (count > 60)
                    {
                        break;
                    }
                    count++;
                    if (Regex.IsMatch(webView.CoreWebView2.Source, @"https?:.*", RegexOptions.IgnoreCase))
                    {
                        _Form1.today_url = out_put_url;
                        string html = await webView.CoreWebView2.ExecuteScriptAsync("document.documentElement.outerHTML");
                        if (!string.IsNullOrEmpty(html))
                        {
                            html = System.Text.RegularExpressions.Regex.Unescape(html);
                            // The no-results text, in either language, means the page is not
                            // archived, so the loop goes on to register. Any other non-empty page
                            // counts as a duplicate: it is logged and the service returns without
                            // raising webview_stop_flag.
                            string results_st = reg_chu_class.reg_chu_kan(html, @"(>(No results|結果はありません)<)");
                            if (!string.IsNullOrEmpty(results_st))
                            {
                                _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), _input_url_g + ":" + results_st, 2);
                                break;
                            }
                            else
                            {
                                if (config_bool_read("ログを有効"))
                                {
                                    string txt_path = "output_url.txt";
                                    if (config_bool_read("ログを月別に別ける"))
                                    {
                                        string ym = DateTime.Now.ToString("yyyy年M月");
                                        txt_path = "output_url_" + ym + ".txt";
                                    }
                                    url_write(out_put_url, txt_path);
                                }
                                _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), _input_url_g + ":archive.todayで重複をスルーします。。", 2);
                                return;
                            }
                        }
                    }
                    await Task.Delay(1000);
                }
            }
            //新規登録セクション
            if (!_Form1.stop_flag)
            {
                return;
            }

            _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), _input_url_g + "をarchive_todayに登録します。", 2);

            // Unlike the lookup address above, the submit address is fully encoded with UrlEncode.
            // Navigate does not wait for the page.
            webView.CoreWebView2.Navigate(archive_today_url + "?url=" + System.Web.HttpUtility.UrlEncode(input_url_g));

            _webview_stop_flag = false;

            _Form1.html_write_flag = false;
            _Form1.escape_flag = false;

            // Repeats every second until the address is a /wip/<id> or /<id> page. This loop has
            // no stop or escape check.
            while (true)
            {
                //下のJavaScriptを実行し、文字列挿入が成功したかを確認
                //特殊なURLのため無限ループ設定してる
                bool insertionConfirmed = await CheckTextInsertionConfirmation("document.getElementById('url').value ='" + js_escape(_input_url_g) + "';");
                Console.WriteLine(insertionConfirmed);

                if (insertionConfirmed)
                {
                    await exe_script("document.evaluate('//*[@id=\"url\"]', document, null, XPathResult.FIRST_ORDERED_NODE_TYPE, null).singleNodeValue.value = '" + js_escape(_input_url_g) + "';");
                    await exe_script("document.evaluate('/html/body/center/div/form[1]/div[3]/input', document, null, XPathResult.FIRST_ORDERED_NODE_TYPE, null).singleNodeValue.click();");
                }

                insertionConfirmed = await CheckTextInsertionConfirmation("document.evaluate('//*[@id=\"url\"]', document, null, XPathResult.FIRST_ORDERED_NODE_TYPE, null).singleNodeValue.value === '" + js_escape(_input_url_g) + "';");
                Console.WriteLine(insertionConfirmed);

                if (insertionConfirmed)
                {
                    await exe_script("document.evaluate('//*[@id=\"url\"]', document, null, XPathResult.FIRST_ORDERED_NODE_TYPE, null).singleNodeValue.value = '" + js_escape(_input_url_g) + "';");
                    await exe_script("document.evaluate('/html/body/center/div/form[1]/div[3]/input', document, null, XPathResult.FIRST_ORDERED_NODE_TYPE, null).singleNodeValue.click();");
                }
                if (Regex.IsMatch(webView.CoreWebView2.Source, @"https?:\/\/archive.[a-zA-Z]+\/wip\/[\-_a-zA-Z0-9]+$", RegexOptions.IgnoreCase))
                {
                    break;
                }
                //wipが取れてしまうケースがあるので、その場合は無理やりbreak
                if (Regex.IsMatch(webView.CoreWebView2.Source, @"https?:\/\/archive.[a-zA-Z]+\/[\-_a-zA-Z0-9]+$", RegexOptions.IgnoreCase))
                {
                    break;
                }
                await Task.Delay(1000);
            }
            _Form1.html_write_flag = false;

            // This extra save-button loop runs only when duplicate skipping is off. It ends when
            // the address is an https /wip/<id> or /submit/?submitid= page.
            if (!config_bool_read("重複をスルー"))
            {
                while (true)
                {

                    //下のJavaScriptを実行
                    await exe_script("document.querySelector('a[href=\"SAVE PAGE\"]').click();");

                    //下のJavaScriptを実行
                    await exe_script("document.querySelector('.web-save-button').click();");

                    //下のJavaScriptを実行
                    await exe_script("document.evaluate('/html/body/div[3]/div[2]/div/div[2]/form/input[2]', document, null, XPathResult.FIRST_ORDERED_NODE_TYPE, null).singleNodeValue.click();");

                    //下のJavaScriptを実行
                    await exe_script("document.querySelector('input[type=submit][value=save]').click();");

                    //下のJavaScriptを実行
                    await exe_script("document.evaluate('/html/body/center/div[4]/center/div/div[2]/div/form/div/input', document, null, XPathResult.FIRST_ORDERED_NODE_TYPE, null).singleNodeValue.click();");

                    //下のJavaScriptを実行
                    await exe_script("document.evaluate('.white-space > input:nth-child(1)', document, null, XPathResult.FIRST_ORDERED_NODE_TYPE, null).singleNodeValue.click();");

                    //下のJavaScriptを実行
                    await exe_script("document.querySelector('input[type=submit][value=save]').click();");

                    if (Regex.IsMatch(webView.CoreWebView2.Source, @"https:\/\/archive.[a-z]+\/wip\/[\-_a-zA-Z0-9]+$", RegexOptions.IgnoreCase))
                    {
                        break;
                    }
                    if (Regex.IsMatch(webView.CoreWebView2.Source, @"https:\/\/archive.[a-z]+\/submit\/\?submitid=", RegexOptions.IgnoreCase))
                    {
                        break;
                    }

                    await Task.Delay(1000);
                }
            }

            _Form1.html_write_flag = false;

            // The final loop ends only on an escape request (cancel message and raised flag) or
            // when the address is archive.<tld>/<id>. A /wip/<id> address has a second slash and
            // does not match, so the loop waits until the page moves to the finished address.
            while (true)
            {

                string url = webView.CoreWebView2.Source;

                if (_Form1.escape_flag)
                {
                    _Form1.escape_flag = false;
                    _webview_stop_flag = true;
                    _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), url + ":archive.todayをキャンセルます。", 2);
                    return;
                }
                if (_Form1.f5_flag)
                {
                    await DeleteAllCookies();
                    webView.CoreWebView2.Reload();
                    _Form1.f5_flag = false;
                }

                // The HTML is read only so that an empty page restarts the round; its content is
                // not examined.
                if (Regex.IsMatch(webView.CoreWebView2.Source, @"https?:.*", RegexOptions.IgnoreCase))
                {
                    string html = await webView.CoreWebView2.ExecuteScriptAsync("document.documentElement.outerHTML");
                    html = System.Text.RegularExpressions.Regex.Unescape(html);
                    if (string.IsNullOrEmpty(html))
                    {
                        continue;
                    }
                }

                if (Regex.IsMatch(url, @"https://archive\.[a-z]+\/[a-zA-Z\-0-9]+$", RegexOptions.IgnoreCase))
                {
                    if (config_bool_read("ログを有効"))
                    {
                        string txt_path = "output_url.txt";
                        if (config_bool_read("ログを月別に別ける"))
                        {
                            string ym = DateTime.Now.ToString("yyyy年M月");
                            txt_path = "output_url_" + ym + ".txt";
                        }
                        // Logs out_put_url, the lookup address, not the finished address shown in
                        // the message below.
                        url_write(out_put_url, txt_path);
                    }
                    _webview_stop_flag = true;
                    _Form1.Dispatcher.Invoke(new del_mes(_Form1.textbox_add), url + ":archive.todayの登録完了しました。", 2);
                    break;
                }

                await Task.Delay(1000);
            }
        }

        /// <summary>
        /// 指定urlに移動し、読み込み完了まで待つ
        /// </summary>
        /// <param name="url">移動先url</param>
        private async Task navigate_wait(string url)
        {
            // The navigation that this one cancels (the page still loading) completes with
            // OperationCanceled; only the completion of this navigation ends the wait.
            var tcs = new TaskCompletionSource<bool>();
            // The handler is attached before Navigate, so a completion that arrives quickly is
            // still caught.
            EventHandler<CoreWebView2NavigationCompletedEventArgs> handler = (sender, args) =>
            {
                if (args.WebErrorStatus != CoreWebView2WebErrorStatus.OperationCanceled)
                {
                    // Any other completion, whether success or failure, ends the wait.
                    // TrySetResult ignores later events, and callers ignore the bool.
                    tcs.TrySetResult(args.IsSuccess);
                }
            };
            webView.CoreWebView2.NavigationCompleted += handler;
            webView.CoreWebView2.Navigate(url);
            await tcs.Task;
            // Detached afterwards, so later navigations do not reach the finished source.
            webView.CoreWebView2.NavigationCompleted -= handler;
        }

        /// <summary>
        ///    文字列挿入操作の成功確認用メソッド
        /// </summary>
        /// <param name="script">指定操作が実行できているか確認します。</param>
        private async Task<bool> CheckTextInsertionConfirmation(string script)
        {
            // The result is JSON: a comparison gives "true" or "false", which bool.TryParse reads.
            // Anything else, such as a quoted string or null, gives false.
            string result = await webView.CoreWebView2.ExecuteScriptAsync(script);

            bool insertionConfirmed;
            if (bool.TryParse(result, out insertionConfirmed))
            {
                return insertionConfirmed;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        ///    アプリケーション設定読込bool返却用
        /// </summary>
        /// <param name="keyword">取得するキー名を指定します</param>
        private bool config_bool_read(string keyword)
        {
            string[] result_gyo = null;
            bool result = false;
            try
            {
                System.Collections.Specialized.NameValueCollection appSettings = System.Configuration.ConfigurationManager.AppSettings;
                result_gyo = appSettings.GetValues(keyword);
                // A missing key, or any exception from the conversion, leaves the result false;
                // to_bool decides which strings mean true.
                result = bool_to_text.to_bool(result_gyo[0].ToString());
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + e.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// Cookie削除
        /// </summary>
        private async Task DeleteAllCookies()
        {
            try
            {
                CoreWebView2 webViewMain = webView.CoreWebView2;

                // Cookieを削除
                CoreWebView2CookieManager cookieManager = webViewMain.CookieManager;
                // Cookies are removed first, and then ClearBrowsingDataAsync with AllProfile
                // clears all of the profile's browsing data.
                cookieManager.DeleteAllCookies();

                await webViewMain.Profile.ClearBrowsingDataAsync(CoreWebView2BrowsingDataKinds.AllProfile);
                Console.WriteLine("クッキーが削除されました");
            }
            catch (Exception ex)
            {
                 // Errors go to the console only; callers go on to Reload either way.
                 Console.WriteLine("クッキー削除エラー:" + ex.Message);
            }
        }

        private void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            // Answers the request with a fixed in-memory HTML body, status 200 and the given
            // header string, without any network access.
            e.Response = webView.CoreWebView2.Environment.CreateWebResourceResponse(
                                    new MemoryStream(Encoding.UTF8.GetBytes("<html><body><div>WebView2 resoponse test</div><</body></html>")),
                                    200, "OK", "Content-Type: text/html, X-Hello:World");
        }

        /// <summary>
        /// webview2で表示しているページのurl取得
        /// </summary>
        private async Task webview_get()
        {
            // Reads the shown address and the body HTML, ignoring any exception from either step.
            string url = "";
            try
            {
                url = webView.Source.ToString();
            }
            catch (Exception e)
            {
            }
            try
            {
                string bodyString = await webView.ExecuteScriptAsync("document.body.outerHTML;");
                string sHtmlDecoded = System.Text.RegularExpressions.Regex.Unescape(bodyString);
            }
            catch (Exception e)
            {
            }
        }
    }
}

/*
 * Checks the setting-text-to-bool conversion, regex capture extraction from the quota text, and
 * the HTTP status check. The status test runs a one-shot loopback server per request, so each case
 * gets a fixed reply and can confirm the client closes the connection.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using WpfApp5;
using Xunit;

public class rule_tests
{
    // 設定のon/offはすべてこの変換を通る: "1"だけがon
    [Theory]
    [InlineData("1", true)]
    [InlineData("0", false)]
    [InlineData("on", false)]
    public void to_bool_reads_only_1_as_on(string text, bool expected)
    {
        Assert.Equal(expected, bool_to_text.to_bool(text));
    }

    // main2とbatch_startが魚拓の取得制限の文字列から回数と上限を取り出す
    [Fact]
    public void reg_chu_kan_reads_the_quota_text()
    {
        string limit_st = "24時間内取得制限まで12/60回";
        Assert.Equal("12", reg_chu_class.reg_chu_kan(limit_st, "24時間内取得制限まで([0-9]+).[0-9]+回"));
        Assert.Equal("60", reg_chu_class.reg_chu_kan(limit_st, "24時間内取得制限まで[0-9]+.([0-9]+)回"));
        Assert.Equal("", reg_chu_class.reg_chu_kan("取得できません", "24時間内取得制限まで([0-9]+).[0-9]+回"));
        // An invalid pattern also yields an empty string rather than throwing.
        Assert.Equal("", reg_chu_class.reg_chu_kan(limit_st, "(["));
    }

    // エラーが出るurlをスルー: status_code_subがfalseならmain2はそのurlを飛ばす。
    // どちらの応答も閉じるので、接続は持ち続けない
    [Fact]
    public async Task status_code_sub_tells_errors_from_pages()
    {
        // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint to build the
        // URL.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
        Task<bool> answer(string status) => Task.Run(async () =>
        {
            using (TcpClient client = await listener.AcceptTcpClientAsync())
            using (StreamReader reader = new StreamReader(client.GetStream()))
            {
                // Reads request header lines up to the blank line that ends them, so the reply is
                // sent only after the full request.
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                }
                byte[] page = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: 4\r\nConnection: close\r\n\r\npage");
                client.GetStream().Write(page, 0, page.Length);
                // The read finishing within five seconds, with null at end of stream, means the
                // client closed its side; otherwise answer returns false.
                Task<string> closed = reader.ReadLineAsync();
                return await Task.WhenAny(closed, Task.Delay(5000)) == closed;
            }
        });
        Task<bool> ok = answer("200 OK");
        Assert.Equal((true, ""), status_code.status_code_sub(url));
        Assert.True(await ok);
        Task<bool> not_found = answer("404 Not Found");
        Assert.Equal((false, "NotFound"), status_code.status_code_sub(url));
        Assert.True(await not_found);
        listener.Stop();
        // With the listener stopped the connection fails, which must also count as false.
        Assert.False(status_code.status_code_sub(url).Item1);
    }
}

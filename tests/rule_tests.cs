using System.Net;
using System.Net.Sockets;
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
        Assert.Equal("", reg_chu_class.reg_chu_kan(limit_st, "(["));
    }

    static int free_port()
    {
        TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
        tcp.Stop();
        return port;
    }

    // エラーが出るurlをスルー: status_code_subがfalseならmain2はそのurlを飛ばす
    [Fact]
    public async Task status_code_sub_tells_errors_from_pages()
    {
        string url = "http://127.0.0.1:" + free_port() + "/";
        using (HttpListener listener = new HttpListener())
        {
            listener.Prefixes.Add(url);
            listener.Start();
            Task server = Task.Run(() =>
            {
                foreach (int code in new[] { 200, 404 })
                {
                    HttpListenerContext context = listener.GetContext();
                    context.Response.StatusCode = code;
                    context.Response.Close();
                }
            });
            Assert.Equal((true, ""), status_code.status_code_sub(url));
            Assert.Equal((false, "NotFound"), status_code.status_code_sub(url));
            await server;
        }
        Assert.False(status_code.status_code_sub("http://127.0.0.1:" + free_port() + "/").Item1);
    }
}

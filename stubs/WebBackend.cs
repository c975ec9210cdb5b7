// Stand-in for the game's web backend (SingInManager.url): an HttpListener on 127.0.0.1 and a free port.
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;

public class WebBackend
{
    public string url;
    public List<string> leftPlayerTokens = new List<string>();     //Что записал /gameEnd
    private HttpListener listener = new HttpListener();
    private SingInManager.Rewards rewards;                          //null: /getRewards отвечает ошибкой

    public WebBackend(SingInManager.Rewards rewards)
    {
        this.rewards = rewards;
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        listener.Prefixes.Add(url + "/");
        listener.Start();
        Task.Run(() =>
        {
            while (true)
                Answer(listener.GetContext());
        });
    }
    private void Answer(HttpListenerContext context)
    {
        string path = context.Request.Url.AbsolutePath;
        string left = context.Request.QueryString["leftplayertoken"];
        SingInManager.Response response = new SingInManager.Response { success = "true", errorcode = "0", errortext = "", data = new SingInManager.Data { rewards = rewards } };
        if (path == "/getRewards" && rewards == null || path == "/gameEnd" && string.IsNullOrEmpty(left))
            response = new SingInManager.Response { success = "false", errorcode = "1", errortext = "No data for " + path };
        else if (path == "/gameEnd")
            leftPlayerTokens.Add(left);
        byte[] body = System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(new SingInManager.ServerAnswer { response = response }));
        context.Response.OutputStream.Write(body);
        context.Response.Close();
    }
}

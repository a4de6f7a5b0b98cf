// Stand-in for the game's server (not rebuilt): a small HTTP server on 127.0.0.1 that answers promo codes
// from the list it is started with and serves a defs file for the remote-defs job. The game reaches it
// through the http_proxy setting, so requests arrive with their full address (http://host/path).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

public class GameServer : IDisposable
{
    /// <summary>The salt the promo checksum is made with, as the client appends it.</summary>
    public const string Salt = "PROMO_SALT_PLACEHOLDER";

    readonly TcpListener listener;
    readonly Dictionary<string, KeyValuePair<uint, string>> codes;
    readonly string defsJson;
    public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }
    public int Requests;

    /// <param name="codes">Each promo code with its chip amount and data text.</param>
    /// <param name="defsJson">What GET /defs answers; null for 404.</param>
    public GameServer(int port, Dictionary<string, KeyValuePair<uint, string>> codes, string defsJson)
    {
        this.codes = codes;
        this.defsJson = defsJson;
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Task.Run(acceptLoop);
    }

    public void Dispose() { listener.Stop(); }

    async Task acceptLoop()
    {
        while (true)
        {
            TcpClient client;
            try { client = await listener.AcceptTcpClientAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => handle(client));
        }
    }

    void handle(TcpClient client)
    {
        using (client)
        using (var stream = client.GetStream())
        {
            var reader = new StreamReader(stream, Encoding.ASCII);
            var requestLine = reader.ReadLine() ?? "";
            string line;
            while (!string.IsNullOrEmpty(line = reader.ReadLine())) { }
            System.Threading.Interlocked.Increment(ref Requests);

            var target = requestLine.Split(' ').Length > 1 ? requestLine.Split(' ')[1] : "/";
            var uri = new Uri(new Uri("http://127.0.0.1/"), target);
            int status;
            var body = Answer(uri.AbsolutePath, System.Web.HttpUtility.ParseQueryString(uri.Query)["id"], out status);
            var bytes = Encoding.UTF8.GetBytes(body);
            var head = "HTTP/1.1 " + status + (status == 200 ? " OK" : " Not Found") + "\r\nContent-Type: application/json\r\nContent-Length: "
                + bytes.Length + "\r\nConnection: close\r\n\r\n";
            var headBytes = Encoding.ASCII.GetBytes(head);
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    /// <summary>/get/CODE?id=N answers a promo code; /defs answers the defs file.</summary>
    public virtual string Answer(string path, string id, out int status)
    {
        status = 200;
        if (path == "/defs" && defsJson != null) return defsJson;
        if (path.StartsWith("/get/"))
        {
            var code = Uri.UnescapeDataString(path.Substring(5));
            KeyValuePair<uint, string> promo;
            if (!codes.TryGetValue(code, out promo)) return JsonSerializer.Serialize(new Dictionary<string, object> { { "Error", "Unknown promo code " + code + "." } });
            var checksum = md5(id + promo.Key + promo.Value + Salt);
            return JsonSerializer.Serialize(new Dictionary<string, object>
            {
                { "Id", uint.Parse(id) }, { "Amount", promo.Key }, { "Data", promo.Value }, { "Checksum", checksum },
                { "Message", "Promo code " + code + " accepted!" }
            });
        }
        status = 404;
        return "{}";
    }

    static string md5(string s)
    {
        var sb = new StringBuilder();
        foreach (var b in MD5.HashData(Encoding.UTF8.GetBytes(s))) sb.Append(b.ToString("x2"));
        return sb.ToString();
    }

    /// <summary>dotnet run --project stubs/GameServer -- [--port 8765] [--code CODE=AMOUNT[:DATA]]... [--defs FILE]</summary>
    public static int Main(string[] args)
    {
        int port = 8765;
        string defs = null;
        var codes = new Dictionary<string, KeyValuePair<uint, string>>();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[i + 1]); break;
                case "--defs": defs = File.ReadAllText(args[i + 1]); break;
                case "--code":
                    var kv = args[i + 1].Split('=', 2);
                    var amountData = kv[1].Split(':', 2);
                    codes[kv[0]] = new KeyValuePair<uint, string>(uint.Parse(amountData[0]), amountData.Length > 1 ? amountData[1] : "");
                    break;
                default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
            }
        }
        using (var server = new GameServer(port, codes, defs))
        {
            Console.WriteLine("Game server on 127.0.0.1:" + server.Port + " with " + codes.Count + " promo codes" + (defs == null ? "" : " and a defs file"));
            Console.WriteLine("Start the game with: http_proxy=http://127.0.0.1:" + server.Port + " dotnet run --project player");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
        return 0;
    }
}

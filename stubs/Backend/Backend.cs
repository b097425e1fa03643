// Stand-in for the game's backend: on 127.0.0.1, answers POST /levels with levels.json and GET /mahjongtest
// with mahjongtest.json, read from its data folder on each request (404 when the file is missing).
// Usage: Backend [port] (default 5080).
using System.Net;

public static class Backend
{
    public static HttpListener Start(int port, string dataFolder)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                try
                {
                    Answer(listener.GetContext(), dataFolder);
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                {
                }
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    private static void Answer(HttpListenerContext context, string dataFolder)
    {
        string request = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath;
        string file = Path.Combine(dataFolder, request == "POST /levels" ? "levels.json" : request == "GET /mahjongtest" ? "mahjongtest.json" : "-");
        Console.WriteLine("Backend: " + request + " " + new StreamReader(context.Request.InputStream).ReadToEnd());
        byte[] body = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
        context.Response.StatusCode = File.Exists(file) ? 200 : 404;
        context.Response.OutputStream.Write(body);
        context.Response.Close();
    }

    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
        Start(port, AppContext.BaseDirectory);
        Console.WriteLine("Backend: listening on 127.0.0.1:" + port);
        Thread.Sleep(Timeout.Infinite);
    }
}

// A plain stand-in for the game's PHP web server, not the server itself: it answers the pages that
// DBmanager and LoginManager post to, with the accounts kept in memory.
// Run: dotnet run --project stubs/GameServer -- PORT   (serves http://127.0.0.1:PORT/game/)
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

public class GameServer
{
    // What login.php sends after "0", in this order.
    static readonly string[] loginFields = { "coins", "gems", "metal", "oxygen", "buildings", "xp", "expPass", "inventory" };

    public readonly Dictionary<string, Dictionary<string, string>> accounts = new Dictionary<string, Dictionary<string, string>>();
    public readonly List<NameValueCollection> trades = new List<NameValueCollection>();
    readonly HttpListener listener = new HttpListener();

    public GameServer(int port)
    {
        listener.Prefixes.Add($"http://127.0.0.1:{port}/game/");
        listener.Start();
        Task.Run(Serve);
    }

    public static void Main(string[] args)
    {
        new GameServer(int.Parse(args[0]));
        Console.WriteLine($"Game server stand-in on http://127.0.0.1:{args[0]}/game/");
        Thread.Sleep(Timeout.Infinite);
    }

    async Task Serve()
    {
        while (true)
        {
            var context = await listener.GetContextAsync();
            var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
            string reply;
            lock (accounts)
                reply = Answer(context.Request.Url.Segments.Last(), form);
            byte[] body = Encoding.UTF8.GetBytes(reply);
            context.Response.OutputStream.Write(body);
            context.Response.Close();
        }
    }

    string Answer(string page, NameValueCollection form)
    {
        string name = form["name"] ?? "";
        accounts.TryGetValue(name, out var account);
        switch (page)
        {
            case "get_time.php":
                return DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
            case "register.php":
                if (account != null)
                    return "3: Name is already taken";
                accounts[name] = new Dictionary<string, string>
                {
                    ["password"] = form["password"], ["coins"] = "1000", ["gems"] = "100", ["metal"] = "0", ["oxygen"] = "0",
                    ["buildings"] = "[]", ["xp"] = "0", ["expPass"] = "", ["inventory"] = "[]"
                };
                return "0";
            case "login.php":
                if (account == null || account["password"] != form["password"])
                    return "5: Wrong name or password";
                return "0\t" + string.Join("\t", loginFields.Select(field => account[field]));
            case "add_trade.php":
                trades.Add(form);
                return "0";
        }
        if (!page.StartsWith("set_"))
            return "404: No such page";
        if (account == null)
            return "5: No such player";
        foreach (string field in form.AllKeys.Where(loginFields.Contains))
            account[field] = form[field];
        return "0";
    }
}

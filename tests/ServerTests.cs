/*
 * Runs promo codes and remote defs against a local GameServer. The constructor builds one with
 * port 0, read back through Port, holding a WELCOME code worth 500 and a defs document. It routes
 * the game's HTTP through that server with the http_proxy variable, which Dispose clears again.
 * TamperingServer passes every answer through a replaceable function so tests can alter the body
 * after it is built, and submit drives the promo popup and returns its message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>J16 promo codes and J17 remote defs, against the game server stand-in on 127.0.0.1.</summary>
public class ServerTests : IDisposable
{
    readonly GameServer server;

    class TamperingServer : GameServer
    {
        public Func<string, string> Tamper = s => s;
        public TamperingServer(Dictionary<string, KeyValuePair<uint, string>> codes, string defs) : base(0, codes, defs) { }
        /// <summary>
        /// Answer builds the normal reply and status, then runs the body through Tamper, which
        /// leaves it unchanged until a test replaces it.
        /// </summary>
        public override string Answer(string path, string id, out int status) { return Tamper(base.Answer(path, id, out status)); }
    }

    public ServerTests()
    {
        var codes = new Dictionary<string, KeyValuePair<uint, string>> { { "WELCOME", new KeyValuePair<uint, string>(500, "gift") } };
        server = new TamperingServer(codes, "{\"buy-chips\":{\"values\":[2000,3000,6000,13000,30000,80000]},\"theme\":{\"LobbyBackground\":\"ui/lobby-background-gold\"}}");
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + server.Port);
    }

    public void Dispose()
    {
        server.Dispose();
        Environment.SetEnvironmentVariable("http_proxy", null);
    }

    static string submit(Host host, string code)
    {
        host.Run("click PromoButton");
        host.Run("type PromoInput " + code);
        host.Run("click SubmitPromo");
        // Polls up to 50 times at 0.1 s, five seconds in all, for the result popup before reading
        // its text.
        for (int i = 0; i < 50 && host.Find("PromoResult(Clone)") == null; i++) host.Run("wait 0.1");
        var text = host.Find("PromoResultText").GetComponent<UnityEngine.UI.Text>().text;
        host.Run("click ClosePromo");
        return text;
    }

    [Fact]
    public void AGoodCodeAddsChipsOnceAndAnUnknownCodeIsRefused()
    {
        var host = Game.Start();
        Assert.Contains("Added 500 chips", submit(host, "WELCOME"));
        // The starting balance of 50 plus 500 gives 550, and the code is recorded as used.
        Assert.Equal((BigInteger)550, Game.State.Balance);
        Assert.True(Game.State.HasUsedPromo("WELCOME"));

        // A used code is refused without a new request, since the server's request count stays the
        // same.
        int requests = server.Requests;
        Assert.Contains("has already been used", submit(host, "WELCOME"));
        Assert.Equal(requests, server.Requests);
        Assert.Contains("Unknown promo code NOPE", submit(host, "NOPE"));
        Assert.Equal((BigInteger)550, Game.State.Balance);
    }

    [Fact]
    public void AnAnswerWithAWrongChecksumOrIdChangesNothing()
    {
        var host = Game.Start();
        ((TamperingServer)server).Tamper = s => s.Replace("\"Amount\":500", "\"Amount\":5000");
        Assert.Contains("corrupt", submit(host, "WELCOME"));
        ((TamperingServer)server).Tamper = s => s.Replace("\"Id\":", "\"Id\":1");
        Assert.Contains("Invalid server response", submit(host, "WELCOME"));
        Assert.Equal((BigInteger)50, Game.State.Balance);
        Assert.False(Game.State.HasUsedPromo("WELCOME"));
    }

    [Fact]
    public void AnUnreachableServerShowsTheError()
    {
        var host = Game.Start();
        // With the server gone the request fails and the error message is shown.
        server.Dispose();
        Assert.Contains("Server response error", submit(host, "WELCOME"));
    }

    [Fact]
    public void RemoteDefsAreMergedOverTheLocalOnesCachedAndUsed()
    {
        var dir = Game.NewDataDir();
        // Start's last argument is the defs address. The loop waits up to five seconds for the
        // cached "lobby" file, then half a second more for the defs to be applied.
        var host = Game.Start(dir, KeyCode.None, 1, "http://127.0.0.1:" + server.Port + "/defs");
        for (int i = 0; i < 50 && !File.Exists(Path.Combine(dir, "lobby")); i++) host.Run("wait 0.1");
        host.Run("wait 0.5");

        host.Run("click StoreButton");
        host.Run("wait 0.1");
        var screen = host.Show();
        // The store shows the remote 2000 and the remote theme swaps the lobby background, while
        // the cache still holds the local machines entry. Together these show the remote defs were
        // merged over the local ones.
        Assert.Contains("Pack1Coins: 2,000", screen);
        Assert.Contains("Pack2Bonus: +10%", screen);
        Assert.Equal("lobby-background-gold", host.Find("LobbyBackground").GetComponent<UnityEngine.UI.Image>().sprite.name);
        var cached = File.ReadAllText(Path.Combine(dir, "lobby"));
        Assert.Contains("2000", cached);
        Assert.Contains("machines", cached);
    }

    [Fact]
    public void DefsThatArriveOnARetryLeaveOneTapEnteringTheMachineOnce()
    {
        // The first server is closed so the game's first fetch fails. A second server on the same
        // port answers later, and the defs arrive on a retry within five seconds.
        int port = server.Port;
        server.Dispose();
        var selected = new List<string>();
        // Each OnSelectMachine log is recorded, so a single entry proves one tap entered the
        // machine once.
        Application.logMessageReceived += (c, st, t) => { if (c.StartsWith("OnSelectMachine")) selected.Add(c); };
        var host = Game.Start(null, KeyCode.None, 1, "http://127.0.0.1:" + port + "/defs");
        Game.State.IsAgeVerified = true;
        Game.State.XpEarned = SlotPlayerData.GetMinXpForLevel(2);
        host.Run("wait 0.5");
        using (new GameServer(port, new Dictionary<string, KeyValuePair<uint, string>>(), "{\"ads\":{\"min-time\":60,\"min-spins\":5}}"))
        {
            host.Run("wait 5");
            // The ads defs from the retried fetch are applied, with min-spins read as a long.
            Assert.Equal(5L, host.Scene.LobbyScreen.AdSettings["min-spins"]);
            host.Run("click Machine1");
            host.Run("wait 1");
        }
        Assert.Single(selected);
        Assert.Equal("fruit", Game.State.ActiveMachineName);
        // The level-2 mod, applied before the defs arrived, is applied again over them.
        Assert.Equal(50, host.Scene.Mach.Defs.BetAmounts[5]);
    }

    [Fact]
    public void WithTheServerDownTheBuiltInDefsAreUsedAndTheFetchIsRetried()
    {
        // With no server, start-up logs an error mentioning a retry, and the built-in defs still
        // let machine 1 be entered.
        server.Dispose();
        var errors = new List<string>();
        Application.logMessageReceived += (c, s, t) => { if (t == LogType.Error) errors.Add(c); };
        var host = Game.Start(null, KeyCode.None, 1, "http://127.0.0.1:" + server.Port + "/defs");
        host.Run("wait 5");
        Assert.Contains(errors, e => e.Contains("Retrying"));
        Game.EnterMachine(host, 1);
        Assert.Equal("fruit", Game.State.ActiveMachineName);
    }
}

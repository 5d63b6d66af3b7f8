using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

/// Sending and playing online levels, against the levels database stand-in on a free loopback port.
public class OnlineTests : GameTest {
    static readonly HttpClient http = new HttpClient();
    static readonly string automated = string.Join(",", Level.getAutomatedLevel().getLevelArray());
    readonly Process db;
    readonly string url;

    public OnlineTests() {
        // Port 0 lets the system pick a free port; the listener stops at once so the database
        // process can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        db = Process.Start(new ProcessStartInfo("dotnet", $"LevelsDb.dll {port}") {
            WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true });
        // Reading the first output line blocks until the database writes one, so no request goes
        // out before it is up.
        db.StandardOutput.ReadLine();
        url = "http://127.0.0.1:" + port;
        Environment.SetEnvironmentVariable("LEVELS_DB_URL", url);
    }

    public override void Dispose() {
        Environment.SetEnvironmentVariable("LEVELS_DB_URL", null);
        db.Kill();
        base.Dispose();
    }

    /// <summary>
    /// .Result blocks until the reply comes, and a failing status throws.
    /// </summary>
    string Get(string path) => http.GetStringAsync(url + path).Result;

    void Put(string path, string json) => http.PutAsync(url + path, new StringContent(json)).Result.EnsureSuccessStatusCode();

    static int Playing => Bm.GetComponent<OnlineLevelsManager>().currentLevel.getLevelNumber();

    [Fact]
    public void OnlyALevelWonInATestSinceItsLastEditIsSent() {
        // The test win came before the tile edit, so sending is refused and the database still
        // holds no levels ("null").
        Do("click jugar", "click editar", "click play", "swipe up", "click Keep editing", "tile 0 0", "click send");
        Assert.Equal("null", Get("/levels/.json"));
        Do("click dismiss", "click play", "swipe up", "click Submit Level");
        Assert.Equal("The level was sent", Message);
        string levels = Get("/levels/.json");
        string key = levels.Split('"')[1];
        // The stored record is the key, then 1, then the tiles: the 0 from the edit followed by
        // the automated tiles after their first.
        Assert.Equal($"{{\"{key}\":\"{key}/1/0{automated.Substring(1)}\"}}", levels);
        Assert.Equal("{\"downvote\":0,\"played\":0,\"upvote\":0}", Get($"/information/{key}.json"));
    }

    [Fact]
    public void OnlineLevelsArePlayedInTurnCountedOnceAndVotedOnce() {
        Put("/levels/100.json", $"\"100/1/{automated}\"");
        Put("/levels/200.json", $"\"200/1/{automated}\"");
        Put("/information/100.json", "{\"downvote\":1,\"played\":0,\"upvote\":4}");
        Put("/information/200.json", "{\"downvote\":0,\"played\":0,\"upvote\":0}");
        Launch();
        Assert.True(Engine.Find("online").activeSelf);
        Do("click jugar", "click online");
        Assert.Equal("online", Lcc.state);
        // Level 200 is played first, then level 100.
        Assert.Equal(200, Playing);
        Do("swipe up", "click Replay Level", "swipe up");
        Assert.Equal("Online", Win.textNumber.text);
        // Two wins of level 200 count as one play.
        Assert.Equal("1", Get("/information/200/played.json"));
        Do("click Next Test");
        Assert.Equal(100, Playing);
        Assert.Equal("4", Win.thumbsUp.GetComponentInChildren<TextMesh>().text);
        // The second upvote is refused: the count rises once, from 4 to 5, and downvote and played
        // stay as seeded.
        Do("click upvoteOnline", "click upvoteOnline");
        Assert.Equal("5", Win.thumbsUp.GetComponentInChildren<TextMesh>().text);
        Assert.Equal("The level was already voted", Message);
        Assert.Equal("{\"downvote\":1,\"played\":0,\"upvote\":5}", Get("/information/100.json"));
    }

    [Fact]
    public void TheOnlineInfoFileIsReadBackAndAnotherTypeInItStartsAfresh() {
        Put("/levels/100.json", $"\"100/1/{automated}\"");
        Put("/information/100.json", "{\"downvote\":0,\"played\":0,\"upvote\":0}");
        Launch();
        Do("click jugar", "click online", "swipe up", "click upvoteOnline");
        // The first launch's play and vote are remembered across the relaunch, so neither counts
        // again and both stay at 1.
        Launch();
        Do("click jugar", "click online", "swipe up", "click upvoteOnline");
        Assert.Equal("The level was already voted", Message);
        Assert.Equal("{\"downvote\":0,\"played\":1,\"upvote\":1}", Get("/information/100.json"));
        // Overwriting the info file with a serialized Level makes the game start its online record
        // afresh, so the play and the vote count again, giving 2 and 2.
        using (FileStream file = File.Create(Path.Combine(dataPath, "onlineLevels.dat")))
            new BinaryFormatter().Serialize(file, new Level(new int[70], 1, 100, true));
        Launch();
        Do("click jugar", "click online", "swipe up", "click upvoteOnline");
        Assert.Equal("{\"downvote\":0,\"played\":2,\"upvote\":2}", Get("/information/100.json"));
    }

    [Fact]
    public void CountersThatAreNotThereStartFromZeroAndAFailedUpdateLetsTheNextOneRun() {
        Put("/levels/100.json", $"\"100/1/{automated}\"");
        Put("/levels/200.json", $"\"200/1/{automated}\"");
        Launch();
        // Level 200 has no information record, so its counters are created from zero: played 1 and
        // upvote 1.
        Do("click jugar", "click online", "swipe up", "click upvoteOnline");
        Assert.Equal("1", Win.thumbsUp.GetComponentInChildren<TextMesh>().text);
        Assert.Equal("{\"played\":1,\"upvote\":1}", Get("/information/200.json"));
        // With the database gone, the votes on level 100 fail, yet the second click is not refused
        // as already voted and shows no message.
        db.Kill();
        db.WaitForExit();
        Do("click Next Test", "swipe up", "click upvoteOnline", "click upvoteOnline");
        Assert.Null(Message);
    }
}

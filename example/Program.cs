// The start: plays Unity and Bolt for the "Server" scene, as the Inspector and the network would.
// Arguments: the clients, name:gameToken[:version], in the order they join; or --client TOKEN.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Runs the "Server" scene from the command line. With "--client TOKEN" it loads the scene as a
// Bolt client, prints whether the player list is shown and lists the ready events sent to the
// server. Otherwise it starts a local web backend, loads the scene as server, waits for the
// rewards, then joins each argument as a client in turn. When a join fills a room, both players
// are made ready and ask for syncers, and the room's layout is printed. Last it reports an engine
// error, disconnects the first client and waits for the backend's record and a scene reload
// request; registry and Bolt state are static, so this order matters.
if (args.Length == 2 && args[0] == "--client")
{
    // Stored before Load because the ready event the client sends on start carries this token, as
    // the client test checks.
    PlayerPrefs.SetString("token", args[1]);
    ServerCallbacks client = ServerScene.Load(true);
    Console.WriteLine("Player list shown: " + client.playerList.gameObject.activeSelf);
    foreach (PlayerReadyEvent evnt in BoltNetwork.server.sent)
        Console.WriteLine("Sent to the server: PlayerReadyEvent, token " + evnt.token);
    return;
}
// Rewards travel as strings; the scene turns them into the integer fields printed below.
WebBackend backend = new WebBackend(new SingInManager.Rewards { exp_for_win = "30", exp_for_lose = "10", gold_for_win = "50", gold_for_lose = "5" });
// Must be set before Load so the scene's rewards request reaches this backend.
SingInManager.url = backend.url;
ServerScene.Load(false);
// Waits at most about 500 frames; if the answer never comes, the result is ignored and the rewards
// print as they stand.
ServerScene.PlayUntil(() => ServerCallbacks.win_exp != 0);
Console.WriteLine($"Rewards: win {ServerCallbacks.win_exp} exp, {ServerCallbacks.win_gold} gold; lose {ServerCallbacks.lose_exp} exp, {ServerCallbacks.lose_gold} gold");
List<BoltConnection> clients = new List<BoltConnection>();
foreach (string client in args)
{
    // "bob:g1" joins as bob in game g1 with the build version; "bob:g1:0.9" sends version 0.9,
    // which the server refuses.
    string[] parts = client.Split(':');
    BoltConnection connection = ServerScene.Join(parts[0], parts[1], parts.Length > 2 ? parts[2] : UIController.version);
    // A refused client gets no PlayerObject, so plr is null and no room is looked up for it.
    PlayerObject plr = PlayersRegistry.GetClientPlayer(connection);
    GameRoom room = PlayersRegistry.FindRoomByPlayer(plr);
    clients.Add(connection);
    Console.WriteLine(plr == null ? parts[0] + " refused" : parts[0] + " taken into room " + room.roomId);
    // Only the join that brings a room to two players goes on; a first player of a game token just
    // waits.
    if (plr == null || !room.closed)
        continue;
    // Iterates a copy so the loop stays valid if the ready handlers change the room's list.
    foreach (PlayerObject p in room.players.ToArray())
        p.connection.Raise(new PlayerReadyEvent { token = "web-" + p.nick });
    foreach (PlayerObject p in room.players)
    {
        p.connection.Raise(new CreateSyncerEvent());
        // One is subtracted because the player's own BoltEntity is counted with the syncers
        // parented under it.
        Console.WriteLine($"Room {room.roomId}: {p.nick} {(p.isLeft ? "left" : "right")} at {p.player.transform.position}, syncers {p.player.GetComponentsInChildren<BoltEntity>().Length - 1}");
    }
    Console.WriteLine($"Room {room.roomId}: ball at {room.ball.transform.position}, gates at {room.leftGate.transform.position} and {room.rightGate.transform.position}");
}
Application.ReportEngineError("NullReferenceException");
Console.WriteLine("Engine error reported; players still registered: " + string.Join(", ", PlayersRegistry.players.Select(o => o.nick)));
// The room is found before Disconnect, because leaving removes the player from the registry.
GameRoom firstRoom = PlayersRegistry.FindRoomByPlayer(PlayersRegistry.GetClientPlayer(clients[0]));
clients[0].Disconnect();
Console.WriteLine(args[0] + " left");
if (firstRoom != null)
{
    ServerScene.PlayUntil(() => backend.leftPlayerTokens.Count > 0);
    // The leaver has been removed from the room, so players[0] is the player who stayed.
    Console.WriteLine("The other player was sent " + string.Join(", ", firstRoom.players[0].connection.sent.Select(o => o.GetType().Name)) + "; the backend recorded " + string.Join(", ", backend.leftPlayerTokens));
}
// The reload is requested only after no game is running, so this can time out and print the
// waiting message.
Console.WriteLine(ServerScene.PlayUntil(() => SceneManager.requestedScene != null) ? "Scene asked for: " + SceneManager.requestedScene : "Still waiting for running games");

/// <summary>
/// Builds the scene objects that the Inspector would wire up, and plays frames for the host.
/// </summary>
public static class ServerScene                                                     //Сцена "Server", как ее задает инспектор
{
    /// <summary>
    /// Every field is set before PlayFrame runs the Start methods, so Start sees a complete scene;
    /// one frame is played after Bolt starts.
    /// </summary>
    public static ServerCallbacks Load(bool client)
    {
        ServerCallbacks server = new GameObject("Server").AddComponent<ServerCallbacks>();
        server.playerList = new GameObject("playerList").AddComponent<Text>();
        // Index 0 is the left player's spot at (-5, 0, 0) and index 1 the right player's spot at
        // (5, 0, 0).
        server.spawnPlaces = new[] { Place(-5, 0), Place(5, 0) };
        server.gameGatesPlaces = new[] { Place(-8, 1), Place(8, 1) };
        server.gameplay = new GameObject("gameplay");
        server.OnlineGC = server.gameObject.AddComponent<OnlineGameController>();
        if (client)
            BoltLauncher.StartClient();
        else
            BoltLauncher.StartServer();
        MonoBehaviour.PlayFrame();
        return server;
    }
    private static Transform Place(float x, float y)
    {
        Transform place = new GameObject("place").transform;
        place.localPosition = new Vector3(x, y, 0);
        return place;
    }
    public static BoltConnection Join(string name, string gameToken, string version)   //Клиент подключается со своим токеном
    {
        // Worn items and bonuses are derived from the name, so "alice" sends "alice-wears" and
        // "alice-bonuses"; the language is always "ru".
        return BoltNetwork.Connect(new PlayerProtocolToken { version = version, gameToken = gameToken, playerName = name, wears = name + "-wears", bonuses = name + "-bonuses", lang = "ru" });
    }
    public static bool PlayUntil(Func<bool> done)                                   //Играет кадры, пока не выполнится условие (не дольше 5 секунд)
    {
        // 500 frames with a 10 ms sleep between them is roughly five seconds; done is checked
        // again after the loop, so a condition met on the last frame still counts.
        for (int i = 0; i < 500 && !done(); i++)
        {
            MonoBehaviour.PlayFrame();
            Thread.Sleep(10);
        }
        return done();
    }
}

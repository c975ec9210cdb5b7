// Each test plays the "Server" scene of the start (example/) from a fresh server, one at a time.
using System.Linq;
using System.Threading;
using UdpKit;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ServerTests : System.IDisposable
{
    private WebBackend backend = new WebBackend(new SingInManager.Rewards { exp_for_win = "7", exp_for_lose = "8", gold_for_win = "9", gold_for_lose = "10" });
    private ServerCallbacks server;

    /// <summary>
    /// The registry lists are static and would carry over between tests; the url points the scene
    /// at this test's backend, whose rewards are 7, 8, 9 and 10.
    /// </summary>
    public ServerTests()
    {
        PlayersRegistry.players.Clear();
        PlayersRegistry.rooms.Clear();
        SingInManager.url = backend.url;
    }
    /// <summary>
    /// A destroyed object tests false, so PlayFrame skips its pending Start calls and drops its
    /// coroutines in later tests.
    /// </summary>
    public void Dispose()
    {
        if (server)
            Object.Destroy(server.gameObject);
    }
    private static BoltConnection Join(string name, string gameToken)
    {
        return ServerScene.Join(name, gameToken, UIController.version);
    }
    /// <summary>
    /// Both joins share the token, so the second closes the room; the room is found through a's
    /// player and is null if a was refused.
    /// </summary>
    private static GameRoom Game(string gameToken)      //Два клиента одной игры подключаются и готовы
    {
        BoltConnection a = Join(gameToken + "-a", gameToken), b = Join(gameToken + "-b", gameToken);
        a.Raise(new PlayerReadyEvent { token = "web-a" });
        b.Raise(new PlayerReadyEvent { token = "web-b" });
        return PlayersRegistry.FindRoomByPlayer(PlayersRegistry.GetClientPlayer(a));
    }
    /// <summary>
    /// Order is win exp, lose exp, win gold, lose gold, which gives 7, 8, 9, 10 from this backend.
    /// </summary>
    private static int[] Rewards()
    {
        return new[] { ServerCallbacks.win_exp, ServerCallbacks.lose_exp, ServerCallbacks.win_gold, ServerCallbacks.lose_gold };
    }
    private static bool Ignored(BoltEntity a, BoltEntity b)
    {
        // Either order of registration counts as ignored.
        return Physics2D.GetIgnoreCollision(a.GetComponent<Collider2D>(), b.GetComponent<Collider2D>());
    }

    [Fact]
    public void ServerStart_TakesRewardsFromBackend()
    {
        server = ServerScene.Load(false);
        Assert.True(ServerScene.PlayUntil(() => server.answer != null));
        Assert.Equal(new[] { 7, 8, 9, 10 }, Rewards());
    }

    [Fact]
    public void ServerStart_KeepsRewardsWhenBackendFails()
    {
        // Captured first because the reward fields are static and may hold an earlier test's
        // values; a backend given null rewards answers /getRewards with success "false".
        int[] before = Rewards();
        SingInManager.url = new WebBackend(null).url;
        server = ServerScene.Load(false);
        Assert.True(ServerScene.PlayUntil(() => server.answer != null));
        Assert.Equal("false", server.answer.response.success);
        Assert.Equal(before, Rewards());
    }

    [Fact]
    public void ClientStart_HidesPlayerListAndSendsReady()
    {
        PlayerPrefs.SetString("token", "web-token");
        server = ServerScene.Load(true);
        Assert.False(server.playerList.gameObject.activeSelf);
        // Exactly one event must reach the server: a PlayerReadyEvent carrying the stored token.
        Assert.Equal("web-token", Assert.IsType<PlayerReadyEvent>(Assert.Single(BoltNetwork.server.sent)).token);
    }

    [Fact]
    public void Connect_RegistersPlayersOfOneGameInOneClosedRoom()
    {
        server = ServerScene.Load(false);
        BoltConnection a = Join("alice", "g1"), b = Join("bob", "g1");
        GameRoom room = Assert.Single(PlayersRegistry.rooms);
        Assert.True(room.closed);
        // Players stay in join order, and the PlayerObject fields come from the protocol token,
        // such as "alice-wears".
        Assert.Equal(new[] { a, b }, room.players.Select(o => o.connection));
        PlayerObject alice = room.players[0];
        Assert.Equal(new[] { "g1", "alice", "alice-wears", "alice-bonuses", "ru" }, new[] { alice.gameToken, alice.nick, alice.wearedWears, alice.wearedBonuses, alice.lang });
        Join("carol", "g1");
        Assert.Equal(2, PlayersRegistry.rooms.Count);
    }

    [Fact]
    public void Connect_RefusesOtherVersionAndUnreadableToken()
    {
        server = ServerScene.Load(false);
        // "0.9" differs from the build version "1.0", and a SessionToken is not a
        // PlayerProtocolToken; the connections list must also be empty, so refusing means
        // disconnecting as well as not registering.
        ServerScene.Join("alice", "g1", "0.9");
        BoltNetwork.Connect(new SessionToken(5));
        Assert.Empty(PlayersRegistry.players);
        Assert.Empty(BoltNetwork.connections);
    }

    [Fact]
    public void Tokens_ComeBackWholeThroughUdpPacket()
    {
        UdpPacket packet = new UdpPacket();
        // "Алиса" is 5 characters but 10 UTF-8 bytes, so its length prefix is 10; the empty
        // bonuses string writes a length of 0.
        PlayerProtocolToken sent = new PlayerProtocolToken { version = "1.0", gameToken = "g1", playerName = "Алиса", wears = "1,2", bonuses = "", lang = "ru" };
        new SessionToken(42).Write(packet);
        sent.Write(packet);
        SessionToken session = new SessionToken();
        PlayerProtocolToken read = new PlayerProtocolToken();
        // Both tokens share one packet, so they must be read in the order they were written.
        session.Read(packet);
        read.Read(packet);
        Assert.Equal(42, session.sessionID);
        Assert.Equivalent(sent, read);
    }

    [Fact]
    public void Ready_BuildsRoomAndIgnoresCollisionsWithOtherRooms()
    {
        server = ServerScene.Load(false);
        GameRoom room = Game("g1");
        PlayerObject left = room.players.Single(o => o.isLeft), right = room.players.Single(o => !o.isLeft);
        IPlayersState state = right.player.GetState<IPlayersState>();
        // The spawn places have no parent, so their position equals their local position: (-5, 0,
        // 0) and (5, 0, 0).
        Assert.Equal(server.spawnPlaces[0].position, left.player.transform.position);
        Assert.Equal(server.spawnPlaces[1].position, right.player.transform.position);
        // The right player is expected to be white and mirrored by an x scale of -1.
        Assert.Equal(new object[] { false, right.nick, right.nick + "-wears", right.nick + "-bonuses", Color.white, new Vector3(-1, 1, 1) },
            new object[] { state.isLeft, state.nick, state.wearedItems, state.wearedBonuses, state.color, right.player.transform.localScale });
        Assert.Same(server.gameplay.transform, room.rightGate.transform.parent);
        Assert.Equal(server.gameGatesPlaces[1].localPosition, room.rightGate.transform.localPosition);
        Assert.Same(room.ball, server.OnlineGC.ball);
        // Every entity of the room must be scoped to exactly the room's two connections.
        foreach (BoltEntity entity in new[] { room.ball, room.leftGate, room.rightGate, left.player, right.player })
            Assert.True(entity.scope.ToHashSet().SetEquals(room.players.Select(o => o.connection)));

        Join("dave", "g3");                             //Ждет соперника, комната не построена
        GameRoom second = Game("g2");
        // Each g2 player must ignore g1's player, ball and gate, while entities within one room
        // keep colliding.
        foreach (PlayerObject plr in second.players)
            Assert.True(Ignored(plr.player, left.player) && Ignored(plr.player, room.ball) && Ignored(plr.player, room.leftGate));
        Assert.True(Ignored(second.ball, room.ball));
        Assert.False(Ignored(second.players[0].player, second.players[1].player) || Ignored(second.players[0].player, second.ball));
    }

    [Fact]
    public void CreateSyncer_GivesThatPlayerItsSyncer()
    {
        server = ServerScene.Load(false);
        GameRoom room = Game("g1");
        room.players[1].connection.Raise(new CreateSyncerEvent());
        // Index 1 is the syncer, since index 0 is the player's own entity; only the raiser may see
        // it.
        Assert.Equal(new[] { room.players[1].connection }, room.players[1].player.GetComponentsInChildren<BoltEntity>()[1].scope);
        Assert.Single(room.players[0].player.GetComponentsInChildren<BoltEntity>());
    }

    [Fact]
    public void Leave_TellsTheOtherAndBackendThenLastLeaveDeletesRoom()
    {
        server = ServerScene.Load(false);
        // The test then expects a new g1 pair to build its room normally.
        Join("carol", "g1").Disconnect();               //Уходит, не дождавшись соперника
        GameRoom room = Game("g1");
        PlayerObject leaver = room.players[0], other = room.players[1];
        leaver.connection.Disconnect();
        // The player who stays gets exactly one event, a RemoveRoomEvent.
        Assert.IsType<RemoveRoomEvent>(Assert.Single(other.connection.sent));
        Assert.True(ServerScene.PlayUntil(() => backend.leftPlayerTokens.Count > 0));
        Assert.Equal(new[] { leaver.token }, backend.leftPlayerTokens);
        // The leaver's player and the ball are destroyed, while the gates and the other player
        // remain.
        Assert.False(leaver.player || room.ball);
        Assert.True(room.leftGate && other.player);

        other.connection.Disconnect();
        Assert.False(other.player || room.leftGate || room.rightGate);
        Assert.Empty(PlayersRegistry.rooms);
        // The wait gives a second /gameEnd time to arrive; only one record may exist.
        Thread.Sleep(100);
        Assert.Single(backend.leftPlayerTokens);
    }

    [Fact]
    public void EngineError_DropsWaitingRoomsWaitsForGamesThenReloads()
    {
        server = ServerScene.Load(false);
        GameRoom game = Game("g1");
        BoltConnection waiting = Join("carol", "g2");
        Application.ReportEngineError("NullReferenceException");
        // Only the running game's room survives, the waiting player is disconnected, and new
        // players are refused.
        Assert.Equal(new[] { game }, PlayersRegistry.rooms);
        Assert.DoesNotContain(waiting, BoltNetwork.connections);
        Assert.Null(PlayersRegistry.GetClientPlayer(Join("dave", "g3")));
        for (int i = 0; i < 10; i++)
            MonoBehaviour.PlayFrame();
        // Ten frames later the server must still be running with both players.
        Assert.True(BoltNetwork.isServer && game.players.Count == 2);

        game.players[0].connection.Disconnect();
        // After the last game loses a player, the scene asks to reload "Server" with the registry,
        // connections and Bolt all cleared.
        Assert.True(ServerScene.PlayUntil(() => SceneManager.requestedScene == "Server"));
        Assert.Empty(PlayersRegistry.players);
        Assert.Empty(PlayersRegistry.rooms);
        Assert.Empty(BoltNetwork.connections);
        Assert.False(BoltNetwork.isServer);
    }
}

/*
 * Runs the Bolt global callbacks for a match server that puts clients into two-player rooms kept
 * in PlayersRegistry, and also handles the client side of the ready handshake. On start, a client
 * sends a PlayerReadyEvent carrying its saved token, while the server fetches reward values over
 * HTTP into static fields. Connected checks the reload flag and the connect token's version before
 * it registers the player and searches for a room. Once every player in a room has raised
 * PlayerReadyEvent, BuildRoom sets items and BuildingProcess spawns the ball, gates and players,
 * then makes colliders of different rooms ignore each other. Any logged error starts Waiting,
 * which closes all rooms, disconnects everyone, shuts Bolt down and reloads the Server scene.
 */
using System.Collections;
using System.Collections.Generic;
using Bolt;
using UdpKit;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Derives from Bolt's GlobalEventListener, so its overrides receive connection callbacks and
/// global events for this peer rather than for a single entity.
/// </summary>
public class ServerCallbacks : GlobalEventListener
{
    public List<PlayerObject> plrs = new List<PlayerObject>();               //List с логикой всех текущих игроков
    public OnlineGameController OnlineGC;
    public Text playerList;                                                 //Текстовое поле со списком игроков, которое отображается на сервере
    /// <summary>
    /// Index 0 is the left player's spawn point and index 1 the right player's; BuildingProcess
    /// picks between them by isLeft.
    /// </summary>
    public Transform[] spawnPlaces;                                         //Места спавна игроков
    /// <summary>
    /// Index 0 places the left gate and index 1 the right gate; only localPosition is copied, and
    /// it is applied under the gameplay parent.
    /// </summary>
    public Transform[] gameGatesPlaces;                                     //Места спавна ворот
    public GameObject[] gameGates;
    /// <summary>
    /// Parent transform given to both spawned gates, so the gate positions taken from
    /// gameGatesPlaces are interpreted relative to it.
    /// </summary>
    public GameObject gameplay;                                             //Обьект с логическими обьектами
    /// <summary>
    /// Overwritten by every parsed HTTP reply in SendResult and in both Send overloads, so it only
    /// ever holds the latest reply.
    /// </summary>
    public SingInManager.ServerAnswer answer;                               //Ответ от сервера
    public GameObject trace;
    /// <summary>
    /// The four reward amounts are filled by Send(string) from the server reply on startup; they
    /// keep their previous values (0 at first) if the request fails or success is not "true".
    /// </summary>
    public static int lose_gold = 0;
    public static int win_exp = 0;
    public static int lose_exp = 0;
    public static int win_gold = 0;
    /// <summary>
    /// Static, so a true value set by Waiting outlives the scene reload; Start in the reloaded
    /// scene sets it back to false.
    /// </summary>
    private static bool _isWaitForReload = false;

    /// <summary>
    /// Read from SingInManager.url on every request, so a change there applies to the next request.
    /// </summary>
    private string url  //Переменная, хранящая в себе ссылку на сервер
    {
        get
        {
            return SingInManager.url;
        }
    }
    public static bool isWaitForReload
    {
        get
        {
            return _isWaitForReload;
        }
    }
    public override void BoltStartBegin()
    {
        // Registration happens in BoltStartBegin so that Bolt can deserialize PlayerProtocolToken
        // instances, such as the ConnectToken cast in Connected.
        BoltNetwork.RegisterTokenClass<PlayerProtocolToken>();                      //Регистрирует токены, которые будут передаваться игроком и сервером
        Debug.Log("Registered");
    }
    private void Start()
    {
        _isWaitForReload = false;                               //Задает переменную ожидания быстрого рестарта
        // After this line, Debug.Log calls made through Unity's logger produce no output;
        // BoltConsole.Write lines are separate from it.
        Debug.logger.logEnabled = false;                        //Отключает дебаги внутри логгера юнити
        if (BoltNetwork.isClient)                               //Если запускается клиент, то отключает playerList и отправляет сигнал серверу, что игрок готов
        {
            playerList.gameObject.SetActive(false);
            // Handled only by the server's OnEvent(PlayerReadyEvent), which stores this token on
            // the player; SendLeaveGame later reports that same token.
            PlayerReadyEvent evnt = PlayerReadyEvent.Create(GlobalTargets.OnlyServer);
            evnt.token = PlayerPrefs.GetString("token");
            evnt.Send();
        }
        else                                                    //Если запускается сервере, то запускает отправку запроса на получение наград за победу
        {
            // Runs on every load of the scene, including the reload started by Waiting, so the
            // reward values are fetched again each time.
            StartCoroutine(Send("/getRewards"));
        }
        // Subscribed on both client and server; the only unsubscribe is in Waiting, just before
        // the scene reload.
        Application.logMessageReceived += ErrorListener;//Создает прослушку ошибок
    }
    private void ErrorListener(string condition, string stackTrace, LogType type)   //Прослушка ошибок
    {

        // Only LogType.Error triggers a reload; warnings, asserts and LogType.Exception entries do
        // not. The flag stops a second error from starting a second Waiting coroutine.
        if (!_isWaitForReload && type == LogType.Error)                             //Если произошла ошибка - сработает оболочка для быстрой перезагрузки сервера
            StartCoroutine(Waiting());
    }
    /// <summary>
    /// Performs the shutdown in a fixed order: close and end open rooms, wait until every room is
    /// ended, drop the remaining connections, clear the registry, and only then stop Bolt and load
    /// the scene. It yields one frame after each disconnect so the work is spread across frames.
    /// </summary>
    private IEnumerator Waiting()                                                   //Оболочка для быстрой перезагрузки сервера
    {
        _isWaitForReload = true;                                                    //Подтверждает факт начала перезагрузки
        // FindAll returns a separate list, so rooms that were already closed are skipped here and
        // are only waited on by the loop below.
        List<GameRoom> rms = PlayersRegistry.rooms.FindAll(o => !o.closed);         //Находит комнаты, которые не закрыты
        for(int i=0;i<rms.Count;i++)                                                //Для каждой комнаты
        {
            rms[i].closed = true;                                                   //Закрывает
            rms[i].ended = true;                                                    //Закрывает
            for (int j = 0; j < rms[i].players.Count; j++)                          //Для каждого игрока в комнате
            {
                rms[i].players[j].connection.Disconnect();                          //Отключает соединение
                yield return null;
            }
            yield return null;
        }
        // Rooms that were closed but not ended before Waiting started keep this loop spinning
        // until something else marks them ended; if the registry holds no rooms at all, TrueForAll
        // returns true and the loop ends at once.
        while (!PlayersRegistry.rooms.TrueForAll(o=>o.ended))                       //Ждет завершения всех комнат
        {
            yield return null;
        }
        // Disconnects players that are still listed, for example ones never placed in a room.
        for(int i=0;i<PlayersRegistry.players.Count;i++)                            //Для оставшихся игроков
        {
            PlayersRegistry.players[i].connection.Disconnect();                     //Отключает соединение
            yield return null;
        }
        // PlayersRegistry is reached statically, so clearing it here is what lets the reloaded
        // scene start with no leftover players or rooms.
        PlayersRegistry.players.Clear();                                            //Очищает логику игроков
        PlayersRegistry.rooms.Clear();                                              //Очищает логику комнат
        // Bolt is shut down before the handler is removed and the Server scene is loaded; that
        // scene's own Start resets the flag and subscribes its own ErrorListener again.
        BoltLauncher.Shutdown();                                                    //Завершает работу
        Application.logMessageReceived -= ErrorListener;                            //Отключает прослулшку ошибок
        SceneManager.LoadSceneAsync("Server");                                      //Загружает сцену сервера
    }
    /// <summary>
    /// Refuses clients while a reload is pending, and clients whose token version differs from
    /// UIController.version. Otherwise it copies the token's game token, name, wears, bonuses and
    /// language into a new registry player. Any exception inside the try disconnects the client,
    /// and SearchRoom is then skipped, because the return leaves the method.
    /// </summary>
    public override void Connected(BoltConnection connection)                       //Функция вызывается при подключении клиента к серверу
    {
        PlayerObject plr;                                                           //Логика подключаемого игрока
        PlayerProtocolToken token = (PlayerProtocolToken)connection.ConnectToken;   //Хранит данные, переданные пользователем при подключении
        try
        {
            if (connection == null)                                                 //Если клиент не подключен
                return;
            if (_isWaitForReload)
            {
                connection.Disconnect();
                return;
            }
            if (UIController.version != token.version)
            {
                connection.Disconnect();
                return;
            }
            plr = PlayersRegistry.AddClientPlayer(connection);                      //Добавляет клиента и создает логику для него
            plr.gameToken = token.gameToken;                                        //Задает игровой токен
            plr.nick = token.playerName;                                            //Задает никмейм игрока
            plr.wearedWears = token.wears;                                          //Задает экипированные вещи игрока
            plr.wearedBonuses = token.bonuses;                                      //Задает экипированные бонусы игрока
            plr.lang = token.lang;                                                  //Задает язык игрока
            BoltConsole.Write("Token = " + plr.gameToken, Color.green);
            BoltConsole.Write("Name = " + plr.nick, Color.green);
        }
        catch
        {
            connection.Disconnect();                                                //Отключает пользователя в случае ошибки
            return;
        }
        // Called outside the try, so exceptions thrown by the room search are not caught here; it
        // runs only after the player has been fully registered.
        PlayersRegistry.SearchRoom(connection, plr.gameToken);                      //Запускает поиск комнаты по игровому токену пользователя
    }
    /// <summary>
    /// When a game is still running with two players, the opponent receives a RemoveRoomEvent and
    /// the leaver's token is reported through SendLeaveGame. Cleanup then depends on the player
    /// count: with two players only the leaver's avatar, record and the ball are removed, and the
    /// room stays. With one player the gates and the room itself are deleted as well.
    /// </summary>
    public override void Disconnected(BoltConnection connection)                    //Вызывается при отключении клиента
    {
        PlayerObject plr = PlayersRegistry.players.Find(o => o.connection == connection);   //Игрок, который отключился
        if (plr == null)
            return;
        GameRoom rm = PlayersRegistry.FindRoomByPlayer(plr);                            //Комната, в которой был игрок
        if (rm == null)
            return;
        if (!rm.ended && rm.players.Count == 2)                                         //Если игра не окончена и соперник в комнате
        {
            // The winner is whichever room member has a different connection, so this relies on
            // the opponent still being in rm.players.
            BoltConnection winner = rm.players.Find(plr2 => plr2.connection != connection).connection;  //Подключение игрока, который говорит об отключении соперника
            RemoveRoomEvent evnt = RemoveRoomEvent.Create(winner);
            evnt.Send();
            // Uses the same predicate as the lookup at the start of the method, so this is the
            // disconnecting player, whose stored token goes into the leave request.
            SendLeaveGame(PlayersRegistry.players.Find(plr2 => plr2.connection == connection));         //Отправляет на сервер информацию об отключении игрока
        }
        // Count is read before DeleteClientPlayer, so it reflects the room as it was when the
        // disconnect arrived.
        if (rm.players.Count == 2)                                                      //Если в комнате был 2 игрока
        {
            if (plr.player != null)
                BoltNetwork.Destroy(plr.player.gameObject);                             //Удаляет игрока
            PlayersRegistry.DeleteClientPlayer(connection);                             //Удаляет логику игрока
            if (rm.ball != null)
                BoltNetwork.Destroy(rm.ball.gameObject);                                //Удаляет мяч
        }
        else if (rm.players.Count == 1)                                                 //Если в комнате остался 1 игрок
        {
            if (plr.player != null)
                BoltNetwork.Destroy(plr.player.gameObject);                             //Удаляет игрока
            PlayersRegistry.DeleteClientPlayer(connection);                             //Удаляет логику игрока
            if (rm.ball)
                BoltNetwork.Destroy(rm.ball.gameObject);                                //Удаляет мяч
            if (rm.leftGate != null)
                BoltNetwork.Destroy(rm.leftGate.gameObject);                            //Удаляет левые ворота
            if (rm.rightGate != null)
                BoltNetwork.Destroy(rm.rightGate.gameObject);                           //Удаляет правые ворота
            PlayersRegistry.DeleteRoom(rm.roomId);                                      //Удаляет логику комнаты
        }
    }
    /// <summary>
    /// Forwards the event to the controller of the raising client's spawned player, so that player
    /// must already have an avatar from BuildingProcess.
    /// </summary>
    public override void OnEvent(CreateSyncerEvent evnt)
    {
        PlayerObject plr = PlayersRegistry.players.Find(plr2 => plr2.connection == evnt.RaisedBy);      //Находит создавшего ивент игрока
        plr.player.gameObject.GetComponent<scr_playerController>().OnCreateSyncer(evnt);                //Вызывает создание экипировки у него на стороне клиента
    }
    /// <summary>
    /// Every ready event stores the sender's token and flag; the room is built only when the last
    /// of its players becomes ready, and that player's event is the one passed to BuildRoom.
    /// </summary>
    public override void OnEvent(PlayerReadyEvent evnt)
    {
        if (BoltNetwork.isServer)                                                               //Вызывается только на сервере
        {
            PlayerObject rplr = PlayersRegistry.players.Find(plr => plr.connection == evnt.RaisedBy);   //Находит игрока
            rplr.ready = true;                                                                  //Задает, что он готов
            GameRoom rroom = PlayersRegistry.FindRoomByPlayer(rplr);                            //Находит комнату игрока
            rplr.token = evnt.token;
            if (rroom.players.TrueForAll(o => o.ready))                                         //Если все в комнате готовы
            {
                StartCoroutine(BuildRoom(evnt));
            }
        }
    }
    /// <summary>
    /// player1 is the other room member and player2 is the one who raised the final ready event;
    /// both get the items and bonuses from their connect tokens.
    /// </summary>
    private IEnumerator BuildRoom(PlayerReadyEvent evnt)
    {
        GameRoom room = PlayersRegistry.FindRoomByPlayer(PlayersRegistry.GetClientPlayer(evnt.RaisedBy));
        PlayerObject player1 = room.players.Find(o => o.connection != evnt.RaisedBy);
        PlayerObject player2 = room.players.Find(o => o.connection == evnt.RaisedBy);
        SetWearsAndBonuses(player1, player1.wearedWears, player1.wearedBonuses);
        SetWearsAndBonuses(player2, player2.wearedWears, player2.wearedBonuses);

        // Waits only while neither flag is set; both SetWearsAndBonuses calls above run first and
        // normally set the flags, so this usually passes without yielding.
        while (!player1.settedItems && !player2.settedItems)
            yield return null;
        BuildingProcess(evnt);
    }
    /// <summary>
    /// Spawns the room's networked ball and gates, scopes them and both avatars to the room's two
    /// connections, and resets each avatar's stats and state. Unity 2D physics is shared by all
    /// rooms, so it then marks every collider pair between this room and each already built room as
    /// ignored. Any exception disconnects the player who raised the final ready event and logs the
    /// error.
    /// </summary>
    private void BuildingProcess(PlayerReadyEvent evnt)
    {
        try
        {
            PlayerObject rplr = PlayersRegistry.FindPlayer(evnt.RaisedBy);
            scr_playerController plrc;
            GameRoom rroom = PlayersRegistry.FindRoomByPlayer(rplr);
            // The int overload of Random.Range excludes its maximum, so with two players the index
            // is 0 or 1; only that player is set, and the other keeps whatever isLeft it already
            // had.
            rroom.players[Random.Range(0, rroom.players.Count)].isLeft = true;
            BoltEntity ball = BoltNetwork.Instantiate(BoltPrefabs.obj_ball_game);
            // Scale is written into the networked state so clients receive the 0.8 size along with
            // the entity.
            ball.GetState<IBallState>().Scale = Vector3.one * 0.8f;
            ball.GetComponent<scr_ball_game>().room = rroom;
            BoltEntity gateLeft = BoltNetwork.Instantiate(BoltPrefabs.obj_gate_left);
            gateLeft.transform.parent = gameplay.transform;
            gateLeft.transform.localPosition = gameGatesPlaces[0].transform.localPosition;
            BoltEntity gateRight = BoltNetwork.Instantiate(BoltPrefabs.obj_gate_right);
            gateRight.transform.parent = gameplay.transform;
            gateRight.transform.localPosition = gameGatesPlaces[1].transform.localPosition;
            rroom.ball = ball;
            rroom.leftGate = gateLeft;
            rroom.rightGate = gateRight;
            // OnlineGC holds a single ball, so each new build replaces it with the newest room's
            // ball.
            OnlineGC.ball = ball;
            for (int i = 0; i < rroom.players.Count; i++)
            {
                rplr = rroom.players[i];
                // Scoping with true replicates an entity to that connection; because only this
                // room's players are scoped in, clients of other rooms do not receive these gates
                // or this ball.
                gateLeft.SetScope(rroom.players[i].connection, true);
                gateRight.SetScope(rroom.players[i].connection, true);
                ball.SetScope(rroom.players[i].connection, true);
                rplr.SpawnPlayer(spawnPlaces[rroom.players[i].isLeft ? 0 : 1].position);
                plrc = rplr.player.GetComponent<scr_playerController>();
                IPlayersState state = rplr.player.GetState<IPlayersState>();
                state.isLeft = rplr.isLeft;
                state.nick = rplr.nick;
                // Worn items and bonuses go into networked state so the other client can show
                // them.
                state.wearedItems = rplr.wearedWears;
                state.wearedBonuses = rplr.wearedBonuses;
                // A negative x scale mirrors the right-side player so both players face the
                // middle.
                rplr.player.transform.localScale = rplr.isLeft ? Vector3.one : new Vector3(-1, 1, 1);
                // Base stats are reset on every build: move speed 6, kick force 20, jump speed
                // 0.9, no injury, white color, no freeze and no reversed movement.
                plrc.injury = false;
                plrc.moveSpeed = 6;
                plrc.kickForce = 20;
                plrc.jumpSpeed = 0.9f;
                state.color = Color.white;
                state.freeze = false;
                state.moveReverse = false;
                plrc.PlayerOne = rroom.players[i].isLeft ? true : false;
                // The fixed indexes 1 and 0 assume exactly two players, so each avatar is scoped
                // to both connections of its room.
                rplr.player.SetScope(rroom.players[1].connection, true);
                rplr.player.SetScope(rroom.players[0].connection, true);
                // A room whose leftGate is set has already been built. Ignore pairs are set in
                // both directions because new colliders collide with everything by default, so the
                // work per build grows with the number of built rooms.
                for (int j = 0; j < PlayersRegistry.rooms.Count; j++)
                {
                    if (PlayersRegistry.rooms[j] != rroom && PlayersRegistry.rooms[j].leftGate != null)   //Другая комната, уже построенная
                    {
                        for (int k = 0; k < PlayersRegistry.rooms[j].players.Count; k++)
                        {
                            // GetComponents covers only the avatar's root colliders; the
                            // GetComponentsInChildren loop below includes the root again, and
                            // repeating IgnoreCollision on the same pair has no extra effect.
                            foreach(Collider2D col in rroom.players[i].player.GetComponents<Collider2D>())
                            {
                                foreach(Collider2D col2 in PlayersRegistry.rooms[j].players[k].player.GetComponents<Collider2D>())
                                {
                                    Physics2D.IgnoreCollision(col, col2);
                                }
                                if(PlayersRegistry.rooms[j].ball!=null)
                                {
                                    Physics2D.IgnoreCollision(col, PlayersRegistry.rooms[j].ball.GetComponent<Collider2D>());
                                    foreach(Collider2D col3 in PlayersRegistry.rooms[j].leftGate.GetComponentsInChildren<Collider2D>())
                                    {
                                        Physics2D.IgnoreCollision(PlayersRegistry.rooms[j].ball.GetComponent<Collider2D>(), col3);
                                    }
                                    foreach (Collider2D col3 in PlayersRegistry.rooms[j].rightGate.GetComponentsInChildren<Collider2D>())
                                    {
                                        Physics2D.IgnoreCollision(PlayersRegistry.rooms[j].ball.GetComponent<Collider2D>(), col3);
                                    }
                                }
                                foreach(Collider2D col2 in PlayersRegistry.rooms[j].leftGate.GetComponentsInChildren<Collider2D>())
                                {
                                    Physics2D.IgnoreCollision(col, col2);
                                }
                                foreach (Collider2D col2 in PlayersRegistry.rooms[j].rightGate.GetComponentsInChildren<Collider2D>())
                                {
                                    Physics2D.IgnoreCollision(col, col2);
                                }
                            }
                            foreach (Collider2D col in rroom.players[i].player.GetComponentsInChildren<Collider2D>())
                            {
                                foreach (Collider2D col2 in PlayersRegistry.rooms[j].players[k].player.GetComponentsInChildren<Collider2D>())
                                {
                                    Physics2D.IgnoreCollision(col, col2);
                                }
                                if (PlayersRegistry.rooms[j].ball != null)
                                {
                                    Physics2D.IgnoreCollision(col, PlayersRegistry.rooms[j].ball.GetComponent<Collider2D>());
                                }
                                foreach (Collider2D col2 in PlayersRegistry.rooms[j].leftGate.GetComponentsInChildren<Collider2D>())
                                {
                                    Physics2D.IgnoreCollision(col, col2);
                                }
                                foreach (Collider2D col2 in PlayersRegistry.rooms[j].rightGate.GetComponentsInChildren<Collider2D>())
                                {
                                    Physics2D.IgnoreCollision(col, col2);
                                }
                            }
                        }

                        // Stops this room's new ball from hitting another room's ball.
                        if (PlayersRegistry.rooms[j].ball != null)
                        {
                            Physics2D.IgnoreCollision(ball.GetComponent<Collider2D>(), PlayersRegistry.rooms[j].ball.GetComponent<Collider2D>());
                        }

                        // Makes the new ball pass through every collider of the other room's
                        // avatars, at root and child level.
                        foreach (PlayerObject plr in PlayersRegistry.rooms[j].players)
                        {
                            BoltConsole.Write("Set ball ignore colliders");
                            foreach (Collider2D col in plr.player.GetComponents<Collider2D>())
                            {
                                Physics2D.IgnoreCollision(ball.GetComponent<Collider2D>(), col);
                            }
                            foreach (Collider2D col in plr.player.GetComponentsInChildren<Collider2D>())
                            {
                                Physics2D.IgnoreCollision(ball.GetComponent<Collider2D>(), col);
                            }
                        }
                        // The new room's gate colliders ignore the other room's ball and the
                        // colliders listed in each of that room's players' objWithColliders.
                        foreach (Collider2D col in rroom.leftGate.transform.transform.GetComponentsInChildren<Collider2D>())
                        {
                            if (PlayersRegistry.rooms[j].ball != null)
                                Physics2D.IgnoreCollision(col, PlayersRegistry.rooms[j].ball.GetComponent<Collider2D>());
                            foreach (PlayerObject plr in PlayersRegistry.rooms[j].players)
                            {
                                foreach (GameObject go in plr.player.GetComponent<scr_playerController>().objWithColliders)
                                {
                                    foreach (Collider2D col2 in go.GetComponents<Collider2D>())
                                    {
                                        Physics2D.IgnoreCollision(col, col2);
                                    }
                                }
                            }
                        }
                        foreach (Collider2D col in rroom.rightGate.transform.transform.GetComponentsInChildren<Collider2D>())
                        {
                            if (PlayersRegistry.rooms[j].ball != null)
                                Physics2D.IgnoreCollision(col, PlayersRegistry.rooms[j].ball.GetComponent<Collider2D>());
                            foreach (PlayerObject plr in PlayersRegistry.rooms[j].players)
                            {
                                foreach (GameObject go in plr.player.GetComponent<scr_playerController>().objWithColliders)
                                {
                                    foreach (Collider2D col2 in go.GetComponents<Collider2D>())
                                    {
                                        Physics2D.IgnoreCollision(col, col2);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            Debug.Log("Build success");
        }
        catch(System.Exception exc)
        {
            evnt.RaisedBy.Disconnect();
            Debug.Log(exc.ToString());
        }
    }
    /// <summary>
    /// Puts both players' tokens in one query and hands the reply to the Send overload that assigns
    /// the items.
    /// </summary>
    private IEnumerator GetPlayersItems(PlayerObject player1, PlayerObject player2)
    {
        string address = "/startgame?player1token=" + player1.token + "&player2token=" + player2.token;
        yield return StartCoroutine(Send(address,player1,player2));
    }
    /// <summary>
    /// Reports the leaving player's token; the reply is only logged and does not change any state
    /// here.
    /// </summary>
    private void SendLeaveGame(PlayerObject player)
    {
        string address = "/gameEnd?leftplayertoken=" + player.token;
        StartCoroutine(SendResult(address));
    }
    /// <summary>
    /// The logged URL drops the part after '?', so tokens in the query string are not written to
    /// the consoles. A reply counts as a success when errorcode is "0", and a parse failure only
    /// logs the exception.
    /// </summary>
    private IEnumerator SendResult(string address)
    {
        string urlForSend = url + address;
        string urlForLog = url + address.Split('?')[0];
        BoltConsole.Write("Sending request " + urlForLog);
        Debug.Log("Sending request " + urlForLog);
        WWW www = new WWW(urlForSend);
        // Yielding the WWW waits until the request finishes, so the isDone loop below normally
        // doesn't iterate.
        yield return www;
        while (!www.isDone)
            yield return null;
        BoltConsole.Write("Sending result");
        Debug.Log("Sending result");
        try
        {
            answer = JsonUtility.FromJson<SingInManager.ServerAnswer>(www.text);
            if (answer.response.errorcode == "0")
            {
                BoltConsole.Write("Success");
                Debug.Log("Success");
            }
            else
            {
                Debug.Log("Error! " + answer.response.errorcode + " " + answer.response.errortext);
            }
        }
        catch (System.Exception exc)
        {
            BoltConsole.Write("Exeption! " + exc.Message);
            Debug.Log("Exeption! " + exc.StackTrace);
        }
    }
    /// <summary>
    /// When success is "true" it assigns each player the weared_wears and weared_bonuses from the
    /// reply; a failed reply or a parse exception assigns "error" markers instead. Every path goes
    /// through SetWearsAndBonuses, so settedItems is set and a waiting BuildRoom is not left
    /// looping.
    /// </summary>
    private IEnumerator Send(string address,PlayerObject player1,PlayerObject player2)
    {
        string urlForSend = url + address;
        string urlForLog = url + address.Split('?')[0];
        BoltConsole.Write("Sending request " + urlForLog);
        Debug.Log("Sending request " + urlForLog);
        WWW www = new WWW(urlForSend);
        yield return www;
        while (!www.isDone)
            yield return null;
        BoltConsole.Write("Getting information about players");
        Debug.Log("Getting information about players");
        try
        {
            answer = JsonUtility.FromJson<SingInManager.ServerAnswer>(www.text);
            if(answer.response.success=="true")
            {
                BoltConsole.Write("Setting items");
                Debug.Log("Setting items");
                SetWearsAndBonuses(player1,answer.response.data.player1.weared_wears, answer.response.data.player1.weared_bonuses);
                SetWearsAndBonuses(player2,answer.response.data.player2.weared_wears, answer.response.data.player2.weared_bonuses);
            }
            else
            {
                Debug.Log("Error! " + answer.response.errorcode + " " + answer.response.errortext);
                SetWearsAndBonuses(player1, "error","error");
                SetWearsAndBonuses(player2, "error", "error");
            }
        }
        catch(System.Exception exc)
        {
            BoltConsole.Write("Exeption! " + exc.Message);
            Debug.Log("Exeption! " + exc.StackTrace);
            // An empty bonuses value is stored as string.Empty by SetWearsAndBonuses, just as a
            // null one would be.
            SetWearsAndBonuses(player1, "error", string.Empty);
            SetWearsAndBonuses(player2, "error", string.Empty);
        }
    }
    /// <summary>
    /// The full URL is logged here because this request carries no query. int.Parse runs in order,
    /// so if exp_for_win parses but exp_for_lose is not a number, win_exp is updated, the
    /// FormatException is caught, and the remaining three rewards keep their old values.
    /// </summary>
    private IEnumerator Send(string address)
    {
        string urlForSend = url + address;
        BoltConsole.Write("Sending request " + urlForSend);
        Debug.Log("Sending request " + urlForSend);
        WWW www = new WWW(urlForSend);
        yield return www;
        while (!www.isDone)
            yield return null;
        try
        {
            answer = JsonUtility.FromJson<SingInManager.ServerAnswer>(www.text);
            if (answer.response.success == "true")
            {
                win_exp = int.Parse(answer.response.data.rewards.exp_for_win);
                lose_exp = int.Parse(answer.response.data.rewards.exp_for_lose);
                win_gold = int.Parse(answer.response.data.rewards.gold_for_win);
                lose_gold = int.Parse(answer.response.data.rewards.gold_for_lose);
                Debug.Log("Set rewards: " + win_exp + ", " + lose_exp + ", " + win_gold + ", " + lose_gold);
            }
        }
        catch (System.Exception exc)
        {
            BoltConsole.Write("Exeption! " + exc.Message);
            Debug.Log("Exeption! " + exc.StackTrace);
        }
    }
    /// <summary>
    /// Stores items as given and turns a null or empty bonus string into string.Empty. settedItems
    /// is the flag BuildRoom waits on; with a null player the assignment throws, the exception is
    /// only logged, and no flag is set.
    /// </summary>
    private void SetWearsAndBonuses(PlayerObject player, string wearedItems, string wearedBonuses)
    {
        try
        {
            player.wearedWears = wearedItems;
            player.wearedBonuses = string.IsNullOrEmpty(wearedBonuses) ? string.Empty : wearedBonuses;
            player.settedItems = true;
        }
        catch(System.Exception)
        {
            Debug.Log("Error with player");
        }
    }
}

/// <summary>
/// Bolt protocol token carrying a single session number; Write and Read must handle the same field
/// in the same order for the value to survive the trip.
/// </summary>
public class SessionToken : IProtocolToken
{
    public int sessionID;

    public SessionToken(int sessionID)
    {
        this.sessionID = sessionID;
    }

    /// <summary>
    /// Gives sessionID 0 until Read fills it in from a packet.
    /// </summary>
    public SessionToken()
    {
        this.sessionID = 0;
    }
    public void Write(UdpPacket packet)
    {
        packet.WriteInt(sessionID);
    }

    public void Read(UdpPacket packet)
    {
        sessionID = packet.ReadInt();
    }
}

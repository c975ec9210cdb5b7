/*
 * Keeps the server's players and their two-player rooms in static lists shared by every caller. A
 * connection first gets a PlayerObject through AddClientPlayer; SearchRoom then puts it into the
 * open room of its game token or into a new room. DeleteClientPlayer removes the player and marks
 * its room ended but keeps the room, which DeleteRoom removes by id.
 */
using System.Collections.Generic;

public static class PlayersRegistry
{
    public static List<PlayerObject> players = new List<PlayerObject>();    //Логика всех подключенных игроков
    public static List<GameRoom> rooms = new List<GameRoom>();              //Логика всех комнат
    private static int lastRoomId = 0;

    public static PlayerObject AddClientPlayer(BoltConnection connection)
    {
        PlayerObject plr = new PlayerObject();
        plr.connection = connection;
        players.Add(plr);
        return plr;
    }
    public static PlayerObject GetClientPlayer(BoltConnection connection)
    {
        // Compares connections by reference; an unknown connection gives null.
        return players.Find(o => o.connection == connection);
    }
    public static PlayerObject FindPlayer(BoltConnection connection)
    {
        return GetClientPlayer(connection);
    }
    public static GameRoom FindRoomByPlayer(PlayerObject player)
    {
        return rooms.Find(o => o.players.Contains(player));
    }
    public static void SearchRoom(BoltConnection connection, string gameToken)     //Добавляет игрока в открытую комнату его игры, иначе открывает новую
    {
        // Matches only open rooms on their first player's token, so a third player of g1 starts a
        // second room.
        GameRoom room = rooms.Find(o => !o.closed && o.players[0].gameToken == gameToken);
        if (room == null)
        {
            room = new GameRoom();
            // Ids start at 1 and are not reused after DeleteRoom.
            room.roomId = ++lastRoomId;
            rooms.Add(room);
        }
        // AddClientPlayer must come first, or GetClientPlayer returns null and null is added.
        room.players.Add(GetClientPlayer(connection));
        room.closed = room.players.Count == 2;                                      //Комната из двух игроков закрывается
    }
    public static void DeleteClientPlayer(BoltConnection connection)
    {
        PlayerObject plr = GetClientPlayer(connection);
        GameRoom room = FindRoomByPlayer(plr);
        players.Remove(plr);
        if (room != null)
        {
            room.players.Remove(plr);
            room.ended = true;                                                      //Игра в комнате окончена
        }
    }
    public static void DeleteRoom(int roomId)
    {
        rooms.RemoveAll(o => o.roomId == roomId);
    }
}

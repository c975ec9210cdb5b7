using System.Collections.Generic;

public class GameRoom
{
    public int roomId;
    /// <summary>
    /// At most two, in join order. A leaver is taken out.
    /// </summary>
    public List<PlayerObject> players = new List<PlayerObject>();
    public bool closed;                     //Комната заполнена и никого больше не принимает
    public bool ended;                      //Игра в комнате окончена
    public BoltEntity ball;
    public BoltEntity leftGate;
    public BoltEntity rightGate;
}

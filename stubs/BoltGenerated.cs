// Stand-in for the code Bolt generates from the project's Bolt assets: its events, states and prefabs.
using Bolt;
using UnityEngine;

public class PlayerReadyEvent : Bolt.Event
{
    public string token;
    public static PlayerReadyEvent Create(GlobalTargets targets) { return new PlayerReadyEvent { target = BoltNetwork.server }; }
}

public class RemoveRoomEvent : Bolt.Event
{
    public static RemoveRoomEvent Create(BoltConnection connection) { return new RemoveRoomEvent { target = connection }; }
}

public class CreateSyncerEvent : Bolt.Event { }

namespace Bolt
{
    public partial class GlobalEventListener
    {
        public virtual void OnEvent(PlayerReadyEvent evnt) { }
        public virtual void OnEvent(CreateSyncerEvent evnt) { }
    }
}

public interface IBallState
{
    Vector3 Scale { get; set; }
}

public interface IPlayersState
{
    bool isLeft { get; set; }
    string nick { get; set; }
    string wearedItems { get; set; }
    string wearedBonuses { get; set; }
    Color color { get; set; }
    bool freeze { get; set; }
    bool moveReverse { get; set; }
}

class BallState : IBallState
{
    public Vector3 Scale { get; set; }
}

class PlayersState : IPlayersState
{
    public bool isLeft { get; set; }
    public string nick { get; set; }
    public string wearedItems { get; set; }
    public string wearedBonuses { get; set; }
    public Color color { get; set; }
    public bool freeze { get; set; }
    public bool moveReverse { get; set; }
}

/// <summary>
/// Each prefab here is a delegate that builds the entity's state and components in code; in Bolt a
/// PrefabId names a prefab asset that BoltNetwork.Instantiate spawns.
/// </summary>
public static class BoltPrefabs
{
    public static readonly PrefabId obj_ball_game = e =>
    {
        e.state = new BallState();
        e.gameObject.AddComponent<scr_ball_game>();
        e.gameObject.AddComponent<Collider2D>();
    };
    public static readonly PrefabId obj_gate_left = e => e.gameObject.AddComponent<Collider2D>();
    public static readonly PrefabId obj_gate_right = e => e.gameObject.AddComponent<Collider2D>();
    public static readonly PrefabId obj_player_game = e =>
    {
        e.state = new PlayersState();
        e.gameObject.AddComponent<Collider2D>();
        e.gameObject.AddComponent<scr_playerController>().objWithColliders = new[] { e.gameObject };
    };
    public static readonly PrefabId obj_syncer_game = e => { };
}

/*
 * Player controller settings plus a handler that, on a CreateSyncerEvent, spawns a syncer entity
 * as a child of this player and scopes it to the connection that raised the event.
 */
using UnityEngine;

public class scr_playerController : MonoBehaviour
{
    public bool injury;
    public float moveSpeed;
    public float kickForce;
    public float jumpSpeed;
    public bool PlayerOne;                      //Игрок слева
    public GameObject[] objWithColliders;       //Обьекты игрока с коллайдерами

    public void OnCreateSyncer(CreateSyncerEvent evnt)      //Создает синхронизатор экипировки игрока
    {
        BoltEntity syncer = BoltNetwork.Instantiate(BoltPrefabs.obj_syncer_game);
        syncer.transform.parent = transform;
        syncer.SetScope(evnt.RaisedBy, true);
    }
}

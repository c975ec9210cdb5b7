using UnityEngine;

public class PlayerObject                   //Логика игрока на сервере
{
    public BoltConnection connection;
    public string gameToken;                //Игровой токен
    /// <summary>
    /// Set from PlayerReadyEvent; /gameEnd reports it for a leaver.
    /// </summary>
    public string token;                    //Токен игрока на веб-сервере
    public string nick;
    public string lang;
    public string wearedWears;
    public string wearedBonuses;
    public bool ready;
    public bool settedItems;
    public bool isLeft;
    public BoltEntity player;               //Сущность игрока на поле

    public void SpawnPlayer(Vector3 position)
    {
        // Instantiate takes no position, so the position is set afterwards.
        player = BoltNetwork.Instantiate(BoltPrefabs.obj_player_game);   //Создает игрока
        player.transform.position = position;
    }
}

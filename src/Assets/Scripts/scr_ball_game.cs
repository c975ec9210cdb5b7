using UnityEngine;

public class scr_ball_game : MonoBehaviour
{
    public GameRoom room;                       //Комната, в которой находится мяч
}

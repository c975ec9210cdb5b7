/*
 * Declares the JSON shape of web-server answers as WebBackend writes them: a ServerAnswer wraps a
 * Response whose success and error fields are strings, and whose Data holds both players' worn
 * items and the game's rewards. The url field holds the web server's address.
 */
using UnityEngine;

public class SingInManager : MonoBehaviour
{
    public static string url;                   //Адрес веб-сервера игры

    [System.Serializable]
    public class ServerAnswer
    {
        public Response response;
    }
    [System.Serializable]
    public class Response
    {
        public string success;
        public string errorcode;
        public string errortext;
        public Data data;
    }
    [System.Serializable]
    public class Data
    {
        public Items player1;
        public Items player2;
        public Rewards rewards;
    }
    [System.Serializable]
    public class Items
    {
        public string weared_wears;
        public string weared_bonuses;
    }
    [System.Serializable]
    public class Rewards                        //Награды за игру
    {
        public string exp_for_win;
        public string exp_for_lose;
        public string gold_for_win;
        public string gold_for_lose;
    }
}

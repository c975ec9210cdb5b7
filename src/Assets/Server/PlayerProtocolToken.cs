/*
 * Carries a client's connect data across the connection: the build version, game token, name, worn
 * items, bonuses and language. Write puts the six strings into the packet, and Read takes them
 * back in the same order.
 */
using Bolt;
using UdpKit;

public class PlayerProtocolToken : IProtocolToken       //Токен, который клиент передает при подключении
{
    public string version;                              //Версия сборки клиента
    public string gameToken;                            //Токен игры
    public string playerName;
    public string wears;
    public string bonuses;
    public string lang;

    public void Write(UdpPacket packet)
    {
        packet.WriteString(version);
        packet.WriteString(gameToken);
        packet.WriteString(playerName);
        packet.WriteString(wears);
        packet.WriteString(bonuses);
        packet.WriteString(lang);
    }

    /// <summary>
    /// The order must match Write exactly, because each string is read from where the previous one
    /// ended.
    /// </summary>
    public void Read(UdpPacket packet)
    {
        version = packet.ReadString();
        gameToken = packet.ReadString();
        playerName = packet.ReadString();
        wears = packet.ReadString();
        bonuses = packet.ReadString();
        lang = packet.ReadString();
    }
}

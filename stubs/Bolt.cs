// Stand-in for Photon Bolt and UdpKit (not served by any registry): only the members the project calls,
// plus the host's calls BoltNetwork.Connect (a client connecting with a token), BoltConnection.Raise
// (an event raised by a client) and BoltConnection.sent (the events a connection was sent).
using System.Collections.Generic;
using System.Text;
using Bolt;
using UdpKit;
using UnityEngine;

namespace UdpKit
{
    public class UdpPacket
    {
        private List<byte> bytes = new List<byte>();
        private int position;

        public void WriteInt(int value) { bytes.AddRange(System.BitConverter.GetBytes(value)); }
        public int ReadInt()
        {
            position += 4;
            return System.BitConverter.ToInt32(bytes.ToArray(), position - 4);
        }
        public void WriteString(string value)
        {
            byte[] b = Encoding.UTF8.GetBytes(value);
            WriteInt(b.Length);
            bytes.AddRange(b);
        }
        public string ReadString()
        {
            int length = ReadInt();
            position += length;
            return Encoding.UTF8.GetString(bytes.ToArray(), position - length, length);
        }
    }
}

namespace Bolt
{
    public interface IProtocolToken
    {
        void Write(UdpPacket packet);
        void Read(UdpPacket packet);
    }

    public enum GlobalTargets { OnlyServer }

    public abstract class Event
    {
        public BoltConnection RaisedBy;
        internal BoltConnection target;
        /// <summary>
        /// Here Send only appends to the target's sent list, while Bolt delivers the event over the
        /// network.
        /// </summary>
        public void Send() { target.sent.Add(this); }
    }

    public partial class GlobalEventListener : MonoBehaviour     //Живые экземпляры получают вызовы Bolt
    {
        private static List<GlobalEventListener> all = new List<GlobalEventListener>();
        internal static List<GlobalEventListener> live { get { return all.FindAll(o => o); } }

        public GlobalEventListener() { all.Add(this); }
        public virtual void BoltStartBegin() { }
        public virtual void Connected(BoltConnection connection) { }
        public virtual void Disconnected(BoltConnection connection) { }
    }
}

public delegate void PrefabId(BoltEntity entity);

public static class BoltLauncher
{
    public static void StartServer() { Start(true); }
    public static void StartClient() { Start(false); }
    private static void Start(bool server)
    {
        BoltNetwork.isServer = server;
        BoltNetwork.isClient = !server;
        BoltNetwork.connections.Clear();
        BoltNetwork.tokens.Clear();
        BoltNetwork.server = new BoltConnection();
        foreach (GlobalEventListener l in GlobalEventListener.live)
            l.BoltStartBegin();
    }
    public static void Shutdown()                               //Закрывает все соединения
    {
        foreach (BoltConnection c in BoltNetwork.connections.ToArray())
            c.Disconnect();
        BoltNetwork.isServer = BoltNetwork.isClient = false;
    }
}

public static class BoltNetwork
{
    public static bool isServer;
    public static bool isClient;
    public static BoltConnection server;                        //Соединение клиента с сервером
    public static List<BoltConnection> connections = new List<BoltConnection>();
    internal static List<System.Type> tokens = new List<System.Type>();

    public static void RegisterTokenClass<T>() where T : IProtocolToken, new()
    {
        tokens.Add(typeof(T));
    }
    public static BoltEntity Instantiate(PrefabId prefab)
    {
        BoltEntity entity = new GameObject("entity").AddComponent<BoltEntity>();
        prefab(entity);
        return entity;
    }
    public static void Destroy(GameObject gameObject)
    {
        // Destroys the object locally; Bolt's BoltNetwork.Destroy also removes the entity on the
        // clients.
        Object.Destroy(gameObject);
    }
    public static BoltConnection Connect(IProtocolToken token)  //Для хоста: клиент подключается, токен идет через UdpPacket
    {
        BoltConnection connection = new BoltConnection();
        if (token != null && tokens.Contains(token.GetType()))
        {
            UdpPacket packet = new UdpPacket();
            token.Write(packet);
            connection.ConnectToken = (IProtocolToken)System.Activator.CreateInstance(token.GetType());
            connection.ConnectToken.Read(packet);
        }
        connections.Add(connection);
        foreach (GlobalEventListener l in GlobalEventListener.live)
            l.Connected(connection);
        return connection;
    }
}

public class BoltConnection
{
    public IProtocolToken ConnectToken;
    public List<Bolt.Event> sent = new List<Bolt.Event>();      //События, отправленные этому соединению

    public void Disconnect()
    {
        if (BoltNetwork.connections.Remove(this))
            foreach (GlobalEventListener l in GlobalEventListener.live)
                l.Disconnected(this);
    }
    public void Raise(Bolt.Event evnt)                          //Для хоста: событие от клиента этого соединения
    {
        evnt.RaisedBy = this;
        foreach (GlobalEventListener l in GlobalEventListener.live)
            typeof(GlobalEventListener).GetMethod("OnEvent", new[] { evnt.GetType() }).Invoke(l, new object[] { evnt });
    }
}

public class BoltEntity : Component
{
    internal object state;
    public List<BoltConnection> scope = new List<BoltConnection>();    //Соединения, в области видимости которых сущность

    public T GetState<T>() { return (T)state; }
    /// <summary>
    /// inScope is ignored, so false still adds the connection, and a repeated call adds it twice;
    /// in Bolt, false takes the entity out of that connection's scope.
    /// </summary>
    public void SetScope(BoltConnection connection, bool inScope) { scope.Add(connection); }
}

public static class BoltConsole
{
    /// <summary>
    /// The color is ignored, while Bolt's console draws the line in it.
    /// </summary>
    public static void Write(string line, Color color = default(Color)) { System.Console.WriteLine(line); }
}

// Stand-in for Photon PUN: one room inside the process, a client per scene, and only what the game calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public class RPC : Attribute
{
}

public enum PhotonTargets { All, MasterClient }

public class PhotonPlayer
{
    public int ID;
    public string name;
    public Scene scene;

    public static PhotonPlayer Find(int id)
    {
        return PhotonNetwork.players.Find(p => p.ID == id);
    }
}

public class PhotonMessageInfo
{
    public PhotonPlayer sender;
}

public class Room
{
    public int playerCount
    {
        get { return PhotonNetwork.players.Count; }
    }
}

public class PhotonStream
{
    public bool isReading;
    public Queue<object> data = new Queue<object>();

    public void SendNext(object value)
    {
        data.Enqueue(value);
    }

    public object ReceiveNext()
    {
        return data.Dequeue();
    }
}

public class PhotonView : Component
{
    public int viewID;
    public PhotonPlayer owner;

    public static PhotonView Find(int viewID)
    {
        return FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.viewID == viewID);
    }

    // target is a PhotonTargets or a PhotonPlayer
    public void RPC(string methodName, object target, params object[] parameters)
    {
        // Every target, the sender included, gets the call through the queue at the next Dispatch,
        // whereas PUN runs a PhotonTargets.All call on the sender at once.
        PhotonMessageInfo info = new PhotonMessageInfo { sender = PhotonNetwork.player };
        IEnumerable<PhotonPlayer> to = PhotonNetwork.players;
        if (target is PhotonPlayer one)
        {
            to = new[] { one };
        }
        else if ((PhotonTargets)target == PhotonTargets.MasterClient)
        {
            to = to.Take(1);
        }
        foreach (PhotonPlayer p in to)
        {
            PhotonNetwork.Send(p, () => Find(viewID).Call(methodName, parameters.Append(info).ToArray()));
        }
    }

    public void Call(string methodName, object[] parameters)
    {
        foreach (Component c in gameObject.components)
        {
            MethodInfo method = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null)
            {
                ParameterInfo[] wanted = method.GetParameters();
                // The sent values are cut to the method's parameter count, and a null for an int
                // parameter becomes 0. PUN instead picks the method whose parameter types fit the
                // sent values.
                object[] args = parameters.Take(wanted.Length).Select((a, i) => a == null && wanted[i].ParameterType == typeof(int) ? 0 : a).ToArray();
                method.Invoke(c, args);
            }
        }
    }
}

public static class PhotonNetwork
{
    public static List<PhotonPlayer> players = new List<PhotonPlayer>();
    public static Room room = new Room();
    public static Dictionary<string, Action<GameObject>> prefabs = new Dictionary<string, Action<GameObject>>();
    private static Queue<Action> queue = new Queue<Action>();
    private static int lastViewID;

    public static PhotonPlayer player
    {
        get { return players.Find(p => p.scene == Scene.current); }
    }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group)
    {
        int viewID = ++lastViewID;
        PhotonPlayer owner = player;
        Func<GameObject> make = () =>
        {
            GameObject made = new GameObject(owner.name);
            made.transform.position = position;
            made.transform.rotation = rotation;
            PhotonView view = made.AddComponent<PhotonView>();
            view.viewID = viewID;
            view.owner = owner;
            prefabs[prefabName](made);
            return made;
        };
        foreach (PhotonPlayer p in players.Where(p => p != owner))
        {
            Send(p, () => make());
        }
        return make();
    }

    public static void Send(PhotonPlayer to, Action action)
    {
        queue.Enqueue(() =>
        {
            Scene.current = to.scene;
            action();
        });
    }

    public static void NewRoom()
    {
        players.Clear();
        queue.Clear();
        lastViewID = 1000;
    }

    public static void Join(Scene scene, string name)
    {
        players.Add(new PhotonPlayer { ID = players.Count + 1, name = name, scene = scene });
    }

    // After a frame: every queued message in the order sent, then each view's owner streams it to the others.
    public static void Dispatch()
    {
        while (queue.Count > 0)
        {
            queue.Dequeue()();
        }
        foreach (PhotonPlayer writer in players)
        {
            Scene.current = writer.scene;
            foreach (PhotonView view in Object.FindObjectsOfType<PhotonView>().Where(v => (v.owner ?? players[0]) == writer))
            {
                PhotonStream stream = new PhotonStream();
                view.Call("OnPhotonSerializeView", new object[] { stream });
                foreach (PhotonPlayer reader in players.Where(p => p != writer))
                {
                    Scene.current = reader.scene;
                    PhotonView.Find(view.viewID)?.Call("OnPhotonSerializeView", new object[] { new PhotonStream { isReading = true, data = new Queue<object>(stream.data) } });
                }
                Scene.current = writer.scene;
            }
        }
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView
        {
            get { return GetComponent<PhotonView>(); }
        }
    }

    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnJoinedRoom()
        {
        }
    }
}

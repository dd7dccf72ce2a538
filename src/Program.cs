/*
 * Runs several clients in one process for scripted play. Each Scene stands for one client, and
 * Scene.current decides which one lookups and new objects use. A command sets one client's mouse
 * and click, a frame then runs in every scene, and Dispatch delivers what was sent before the next
 * frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

// The start: builds each client's scene as the editor would, joins them all to one room, then reads typed commands.
public static class Program
{
    /// <summary>
    /// Client n in a command is clients[n - 1].
    /// </summary>
    public static List<Scene> clients = new List<Scene>();

    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? int.Parse(args[0]) : 2);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Command(line);
        }
    }

    public static void Start(int count)
    {
        PhotonNetwork.NewRoom();
        // The player prefab is just these two components, added to the object
        // PhotonNetwork.Instantiate makes.
        PhotonNetwork.prefabs["Prefabs/Player"] = player =>
        {
            player.AddComponent<Animator>();
            player.AddComponent<Player>();
        };
        clients.Clear();
        for (int i = 1; i <= count; i++)
        {
            // This is set before any object is made, because a new GameObject joins Scene.current.
            Scene.current = new Scene { name = i.ToString() };
            clients.Add(Scene.current);

            Camera camera = new GameObject("Camera").AddComponent<Camera>();
            camera.transform.position = new Vector3(0, 20, 0);
            camera.orthographicSize = 10;
            camera.gameObject.AddComponent<CameraMovement>();

            GameObject audio = new GameObject("Sounds");
            audio.AddComponent<AudioSource>();
            Sounds sounds = audio.AddComponent<Sounds>();
            sounds.clips = "intro hamlesecme hamleduyurma move melee ranged rest hit".Split(' ').Select(n => new AudioClip { name = n }).ToArray();
            sounds.music = new AudioClip { name = "music" };

            // Its Awake runs inside AddComponent, so the board exists before the manager is added.
            new GameObject("GridGenerator").AddComponent<GridGenerator>();

            GameObject manager = new GameObject("GameManager");
            // The same view ID in every scene lets an RPC find the matching manager in whichever
            // client it reaches.
            manager.AddComponent<PhotonView>().viewID = 1;
            GameManager gameManager = manager.AddComponent<GameManager>();
            gameManager.guiText = manager.AddComponent<GUIText>();
            Texture2D blank = Blank("");
            gameManager.characterAndSkillSelectionTexture = gameManager.characterAndSkillSelectionBackground = gameManager.gameBackground = blank;
            gameManager.selectButtonTexture = gameManager.proceedButtonTexture = gameManager.timeSliderTexture = blank;
            gameManager.characterTextures = new[] { blank, blank, blank, blank };
            gameManager.skillLogoTextures = new[] { blank, blank, blank, blank, blank };
            // Texture names double as button text, so "press Move" finds the Move action button.
            gameManager.actionButtonTextures = new[] { "Move", "MeleeAttack", "RangedAttack", "Block", "Rest" }.Select(Blank).ToArray();
            gameManager.incrementButtonTexture = Blank("+");
            gameManager.decrementButtonTexture = Blank("-");
        }
        // One frame gives every behaviour its Start before anyone joins.
        Frames(1);
        for (int i = 0; i < count; i++)
        {
            PhotonNetwork.Join(clients[i], "Player " + (i + 1));
        }
        foreach (Scene client in clients)
        {
            Scene.current = client;
            // Join only records the player, so OnJoinedRoom is called here inside each client's
            // scene.
            Object.FindObjectOfType<GameManager>().OnJoinedRoom();
        }
        PhotonNetwork.Dispatch();
    }

    private static Texture2D Blank(string name)
    {
        return new Texture2D(1, 1) { name = name };
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            // All clients run one frame first, then the messages sent during it are delivered
            // before the next frame.
            clients.ForEach(c => c.Frame());
            PhotonNetwork.Dispatch();
        }
    }

    public static void Command(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        Scene client;
        try
        {
            if (words[0] == "wait")
            {
                // Seconds become frames at Time.deltaTime, so "wait 8" runs 64 frames.
                Frames((int)Math.Round(float.Parse(words[1]) / Time.deltaTime));
                return;
            }
            client = clients[int.Parse(words[0]) - 1];
            Scene.current = client;
            if (words[1] == "press")
            {
                // Buttons come from the controls the client drew in its last frame. An optional
                // fourth word picks the k-th button with that text, counted from 1.
                var buttons = client.controls.Where(c => c.button && c.text == words[2]).ToList();
                int k = words.Length > 3 ? int.Parse(words[3]) : 1;
                if (k > buttons.Count)
                {
                    Console.WriteLine(words[0] + ": no button " + words[2] + " " + k + " on the screen");
                    return;
                }
                Rect rect = buttons[k - 1].rect;
                // GUI rects count y from the top and the mouse counts it from the bottom. A rect
                // at (100, 200) sized 80 by 40 puts the mouse at (140, 500), which GUI.Button
                // turns back into 220.
                client.mousePosition = new Vector3(rect.x + rect.width / 2, Screen.height - rect.y - rect.height / 2, 0);
            }
            else if (words[1] == "tile")
            {
                // Aims the mouse at world point (x, 0, z) through the main camera.
                client.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(float.Parse(words[2]), 0, float.Parse(words[3])));
            }
            else if (words[1] != "look")
            {
                throw new FormatException();
            }
            client.click = words[1] != "look";
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentOutOfRangeException)
        {
            // An unknown verb, a missing word, a non-number or a client number out of range ends
            // here, and no frame is run.
            Console.WriteLine("Can't read: " + line);
            return;
        }
        Frames(1);
        if (words[1] == "look")
        {
            // This prints after the frame, so the output shows that frame's draw.
            Look(client);
        }
    }

    private static void Look(Scene client)
    {
        Scene.current = client;
        Console.WriteLine(Object.FindObjectOfType<GUIText>().text);
        foreach (var control in client.controls)
        {
            Console.WriteLine(control.button ? "[" + control.text + "]" : control.text);
        }
        foreach (Player player in Object.FindObjectsOfType<Player>())
        {
            Console.WriteLine(player.gameObject.name + " at " + player.transform.position + ", hit points " + player.hitPoint);
        }
        foreach (Grid grid in Object.FindObjectOfType<GridGenerator>().grids.Where(g => g.highlight.activeSelf))
        {
            Console.WriteLine("lit " + grid.position + " " + grid.highlight.GetComponent<Renderer>().material.color);
        }
    }
}

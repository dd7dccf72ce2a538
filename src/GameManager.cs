/*
 * Runs a turn-based multiplayer match over Photon, with OnGUI stepping currentGui through
 * character choice, skill allocation, play and game over. Each client spawns its own Player on
 * joining, and the master client gives it a spawn tile. Once everyone is ready, the master picks a
 * leader and the leader's action name is broadcast. Each alive client then sends a tile to the
 * master, which applies all actions to hit points and tile occupancy, replays them on every client
 * and picks the next leader eight seconds later.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameManager : Photon.PunBehaviour
{
    /// <summary>
    /// Photon player ID of the current leader; the master advances it each turn and every client
    /// stores the value it receives in ReceiveLeaderID.
    /// </summary>
    public int leaderIndex;
    public GUIText guiText;
    /// <summary>
    /// View ID of the sole surviving Player, or -1 when the game ended with nobody alive; set by
    /// GameOver.
    /// </summary>
    public int winnerId = -1;
    public Sounds sounds;

    /// <summary>
    /// Only assigned inside OnNewPlayerInstantiated, which is sent to the master client, so the
    /// turn bookkeeping that reads it (alive counts, readiness, Rest healing) works from the
    /// master's copy.
    /// </summary>
    private List<Player> players = new List<Player>();
    /// <summary>
    /// Master-side submissions for the current turn, keyed by Player view ID; a second entry for
    /// the same ID within one turn makes Dictionary.Add throw. Cleared once the turn is resolved.
    /// </summary>
    private Dictionary<int, Vector3> playerSelectedTileDict = new Dictionary<int, Vector3>();
    private bool hasStarted = false;

    /// <summary>
    /// True from ReceiveLeaderID until ReceiveLeaderAction; while set, the leader sees the five
    /// action buttons and everyone else sees a waiting label.
    /// </summary>
    private bool isLeaderChoosingActionType = false;
    /// <summary>
    /// Action names are compared as exact strings: Move, MeleeAttack, RangedAttack, Block or Rest.
    /// </summary>
    private string currentAction = "";

    /// <summary>
    /// Set for alive players after a non-Rest action arrives; Update then highlights reachable
    /// tiles, and DrawGameGui submits the pick and clears the flag.
    /// </summary>
    private bool isChoosingTile;
    private GridGenerator gridGenerator;
    /// <summary>
    /// Tile clicked in Update; its position is sent on submit, and it is then reset to null for the
    /// next turn.
    /// </summary>
    private Grid selectedGrid;

    public Texture2D characterAndSkillSelectionTexture;
    public Texture2D characterAndSkillSelectionBackground;
    public Texture2D gameBackground;
    public Texture2D[] actionButtonTextures = new Texture2D[5];
    public Texture2D[] characterTextures = new Texture2D[4];
    /// <summary>
    /// Stays -1 until a Choose button is pressed, which also keeps the Proceed button hidden.
    /// </summary>
    public int currentSelectedCharacter = -1;
    /// <summary>
    /// GUI stage: 0 character choice, 1 skill allocation, 2 game, 3 after GameOver; advanced by
    /// Proceed, EveryoneReady and GameOver respectively.
    /// </summary>
    public int currentGui = 0;
    public Skills currentSkills = new Skills();
    public Texture2D[] skillLogoTextures = new Texture2D[5];
    public Texture2D selectButtonTexture;
    public Texture2D proceedButtonTexture;
    public Texture2D incrementButtonTexture;
    public Texture2D decrementButtonTexture;
    public Texture2D timeSliderTexture;

    /// <summary>
    /// Countdown in seconds, decreased only while currentGui is 2 and clamped at 0. Reaching 0
    /// makes the leader report a timeout, or makes a choosing player submit automatically.
    /// </summary>
    public float remainingTime;

    /// <summary>
    /// Resolved in EveryoneReady; ReceiveLeaderAction, Update and DrawGameGui read it, so they
    /// depend on that RPC having arrived first.
    /// </summary>
    private Player LocalPlayer { get; set; }

    private void Awake()
    {
        sounds = FindObjectOfType<Sounds>();
    }

    private void Start()
    {
        gridGenerator = FindObjectOfType<GridGenerator>();
    }

    public override void OnJoinedRoom()
    {
        // Each client creates its own networked Player 1.4 units above the origin, turned 30
        // degrees about Y, then asks the master for a spawn tile. The same 1.4 height offset is
        // reapplied whenever a Player is placed on a tile.
        PhotonNetwork.Instantiate("Prefabs/Player", Vector3.up * 1.4f, Quaternion.Euler(0, 30, 0), 0);

        photonView.RPC("OnNewPlayerInstantiated", PhotonTargets.MasterClient);

        sounds.Play("intro");
    }

    [RPC]
    public void ReceiveSpawnPoint(Vector3 spawn)
    {
        // Sent by the master only to the joining client, which moves the Player it owns onto the
        // spawn tile while keeping the 1.4 height offset.
        FindObjectsOfType<Player>().ToList().Find(p => p.photonView.owner == PhotonNetwork.player).transform.position = spawn + Vector3.up * 1.4f;
    }

    [RPC]
    public void OnNewPlayerInstantiated(PhotonMessageInfo info)
    {
        // Runs on the master. It takes the generator's spawn tile, finds the Player owned by the
        // RPC sender and marks the tile occupied. It then tells the sender where to stand and
        // mirrors the occupancy on every client.
        Grid spawnGrid = gridGenerator.SpawnGrid;
        Player newPlayer = FindObjectsOfType<Player>().ToList().Find(p => p.photonView.owner == info.sender);
        spawnGrid.player = newPlayer;

        photonView.RPC("ReceiveSpawnPoint", info.sender, spawnGrid.position);

        photonView.RPC("SetGridPlayer", PhotonTargets.All, spawnGrid.position, newPlayer.photonView.viewID);

        // Rebuilt from every Player in the scene on each join, so players that joined earlier stay
        // listed.
        players = FindObjectsOfType<Player>().ToList();
    }

    [RPC]
    private void LeaderIsDead()
    {
        // Reached when a leader is dead or its countdown ran out; the master simply moves on to
        // the next leader.
        SelectAndBroadcastLeader();
    }

    [RPC]
    public void GameOver(int winnerViewId)
    {
        // Moves every client from the game stage (2) to 3.
        ++currentGui;
        winnerId = winnerViewId;
    }

    private void SelectAndBroadcastLeader()
    {

        int alivePlayerCount = 0;
        Player lastAlive = null;
        // Runs on the master. Each Player's master-side hitPoint is pushed to all clients, since
        // Execute changes hit points only here, while counting who is still above 0.
        foreach (var p in players)
        {
            p.photonView.RPC("SetHitPoint", PhotonTargets.All, p.hitPoint);
            if (p.hitPoint > 0)
            {
                lastAlive = p;
                ++alivePlayerCount;
            }
        }

        // One or zero survivors ends the game; the winner ID stays -1 when nobody is alive.
        if (alivePlayerCount <= 1)
        {
            int id = -1;
            if (lastAlive != null)
            {
                id = lastAlive.photonView.viewID;
            }

            // GAMEOVER
            photonView.RPC("GameOver", PhotonTargets.All, id);
            return;
        }


        // Advances to the next Photon player ID and wraps after the room's player count, treating
        // IDs as running from 1 to that count. With 3 players, 3 becomes 4, which equals 3 + 1, so
        // it wraps to 1. A dead player can still be picked; ReceiveLeaderID then sends
        // LeaderIsDead back to skip it.
        ++leaderIndex;

        if (leaderIndex == PhotonNetwork.room.playerCount + 1)
        {
            leaderIndex = 1;
        }

        photonView.RPC("ReceiveLeaderID", PhotonTargets.All, leaderIndex);
    }

    [RPC]
    public void ReceiveLeaderID(int index)
    {
        Debug.Log("Leader id received " + index + " My id is " + PhotonNetwork.player.ID);
        // Only the chosen client checks its own hit points. A dead leader hands the turn back to
        // the master and returns before the leader flag is set.
        if (index == PhotonNetwork.player.ID)
        {
            Player localPlayer = FindObjectsOfType<Player>().ToList().Find(p => p.photonView.owner == PhotonNetwork.player);

            if (localPlayer.hitPoint <= 0)
            {
                Debug.Log("Leader is dead! hitpoints: " + localPlayer.hitPoint);
                photonView.RPC("LeaderIsDead", PhotonTargets.MasterClient);
                return;
            }
            guiText.text = "You're leader, decide on action";
            // Resets the countdown for the leader's choice; other clients keep their current
            // value.
            remainingTime = 3131;
        }
        else
        {
            guiText.text = PhotonPlayer.Find(index).name + " is deciding on action";
        }

        sounds.Play("hamlesecme");

        // Every client records the leader so DrawGameGui can compare it with its own player ID.
        leaderIndex = index;
        isLeaderChoosingActionType = true;
    }

    [RPC]
    public void ReceiveLeaderAction(string actionName)
    {
        sounds.Play("hamleduyurma");
        currentAction = actionName;
        isLeaderChoosingActionType = false;

        // For any action but Rest, alive players pick a target tile. Dead players never submit,
        // which matches the master counting only alive players.
        if (actionName != "Rest")
        {
            remainingTime = 3131;

            isLeaderChoosingActionType = false;

            guiText.text = "Leader has chosen action : " + actionName + "\nMake your move";
            if (LocalPlayer.hitPoint > 0)
            {
                isChoosingTile = true;
            }
            else
            {
                Debug.Log("nope. dead. : " + LocalPlayer.photonView.viewID);
            }
        }
        else
        {
            // Rest has no target and no countdown; the value sent below is the same placeholder
            // DrawGameGui sends when nothing was picked.
            remainingTime = 0;
            isLeaderChoosingActionType = false;
            if (LocalPlayer.hitPoint > 0)
            {
                photonView.RPC("ReceiveSelectedTile", PhotonTargets.MasterClient, LocalPlayer.photonView.viewID, Vector3.one * 10000); //just so somethings gets sent and count is equal
            }
        }
    }

    [RPC]
    public void ReceiveSelectedTile(int playerViewId, Vector3 tilePos)
    {
        // Runs on the master. Each alive client sends one submission per turn, and the turn
        // resolves when the count reaches the number of Players with hit points above 0.
        playerSelectedTileDict.Add(playerViewId, tilePos);

        int alivePlayerCount = 0;
        foreach (var p in players)
        {
            if (p.hitPoint > 0)
            {
                ++alivePlayerCount;
            }
        }

        if (playerSelectedTileDict.Count == alivePlayerCount)
        {
            Dictionary<int, int> attackerTargets = new Dictionary<int, int>();
            // Actions are applied to master state before any visualisation starts, so hit points
            // and occupancy are already final when the clips play.
            foreach (var pair in playerSelectedTileDict)
            {
                Execute(pair.Key, pair.Value, currentAction, ref attackerTargets);
            }

            // The coroutine gets a copy because the original dictionary is cleared two lines
            // later, while the coroutine is still iterating across its waits. EndTurnCoroutine
            // runs alongside it and does not wait for it to finish.
            StartCoroutine(VisualizeCoroutine(new Dictionary<int, Vector3>(playerSelectedTileDict), currentAction, attackerTargets));
            StartCoroutine(EndTurnCoroutine());
            playerSelectedTileDict.Clear();
        }
    }

    private System.Collections.IEnumerator VisualizeCoroutine(Dictionary<int, Vector3> dict, string action, Dictionary<int, int> attackerTargets)
    {
        // Replays each submission on every client, one after another. If that player hit someone,
        // the hit reaction waits 1 s for ranged or 0.3 s for melee, then a 2 s pause follows
        // unless the action is Rest. For example, a melee hit takes 0.3 + 2 = 2.3 s before the
        // next player's clip.
        foreach (var pair in dict)
        {
            photonView.RPC("Visualize", PhotonTargets.All, pair.Key, pair.Value, action);

            if (attackerTargets.ContainsKey(pair.Key))
            {
                if (action == "RangedAttack")
                {
                    yield return new WaitForSeconds(1);
                }
                else if (action == "MeleeAttack")
                {
                    yield return new WaitForSeconds(.3f);
                }

                photonView.RPC("HurtVisualize", PhotonTargets.All, pair.Key, attackerTargets[pair.Key]);
            }

            if (action != "Rest")
            {
                yield return new WaitForSeconds(2);
            }
        }
    }

    private System.Collections.IEnumerator EndTurnCoroutine()
    {
        // Fixed eight-second delay from resolution to the next leader choice, however long the
        // visualisation takes.
        yield return new WaitForSeconds(8);
        SelectAndBroadcastLeader();
    }

    private void Execute(int playerViewId, Vector3 tilePos, string action, ref Dictionary<int, int> attackerTargets)
    {
        // Runs on the master and changes the authoritative state for one submission. The attack
        // branches read grid.player without a null check, relying on Update letting attacks target
        // only occupied tiles.
        Grid grid = gridGenerator.GetGridWithPosition(tilePos);

        if (action == "Move")
        {
            Player currPlayer = PhotonView.Find(playerViewId).GetComponent<Player>();

            if (grid != null)
            {
                // Runs before VisualizeCoroutine sends Travel, so the mover's transform is still
                // over its old tile, which is freed here.
                gridGenerator.GetGridWithPosition(currPlayer.transform.position).player = null;

                grid.player = currPlayer;

                photonView.RPC("SetGridPlayer", PhotonTargets.All, currPlayer.transform.position, null);
                photonView.RPC("SetGridPlayer", PhotonTargets.All, tilePos, currPlayer.photonView.viewID);
            }
        }
        else if (action == "MeleeAttack")
        {
            Player attacker = PhotonView.Find(playerViewId).GetComponent<Player>();

            if (grid != null)
            {
                Player target = grid.player;

                // Melee damage is increases[0]. Hit points are not clamped at 0, so they can go
                // negative.
                target.hitPoint -= attacker.skills.increases[0];

                // One entry per attacker per turn, which VisualizeCoroutine uses to play the hit.
                attackerTargets.Add(playerViewId, target.photonView.viewID);
            }
        }
        else if (action == "RangedAttack")
        {
            Player attacker = PhotonView.Find(playerViewId).GetComponent<Player>();
            if (grid != null)
            {
                Player target = grid.player;
                // Ranged damage comes from the attacker's rangedDmg rather than from its skills.
                target.hitPoint -= attacker.rangedDmg;

                attackerTargets.Add(playerViewId, target.photonView.viewID);
            }
        }
        else if (action == "Block")
        {
            ;
        }
        else if (action == "Rest")
        {
            foreach (var p in players.Where(q => q.photonView.viewID == playerViewId))
            {
                // Heals by increases[2], capped at maxHitPoint: with 8 HP, regeneration 3 and a
                // maximum of 10, 8 + 3 = 11 is cut to 10.
                p.hitPoint += p.skills.increases[2];
                if (p.hitPoint > p.maxHitPoint)
                {
                    p.hitPoint = p.maxHitPoint;
                }
            }
        }
    }

    [RPC]
    public void Visualize(int playerViewId, Vector3 tilePos, string action)
    {
        // Runs on every client. The placeholder position is at distance 0 from (10000, 10000,
        // 10000), so the over-10 test skips the animation for a player who submitted nothing,
        // while the sound still plays.
        Player player = PhotonView.Find(playerViewId).GetComponent<Player>();

        if (action == "Move")
        {
            sounds.Play("move");

            if (Vector3.Distance(new Vector3(10000, 10000, 10000), tilePos) > 10)
                player.Travel(tilePos + Vector3.up * 1.4f);
        }
        else if (action == "MeleeAttack")
        {
            sounds.Play("melee");

            if (Vector3.Distance(new Vector3(10000, 10000, 10000), tilePos) > 10)
                player.MeleeAttack();
        }
        else if (action == "RangedAttack")
        {
            sounds.Play("ranged");
            if (Vector3.Distance(new Vector3(10000, 10000, 10000), tilePos) > 10)
                player.RangedAttack();
        }
        else if (action == "Block")
        {
            ;
        }
        else if (action == "Rest")
        {
            sounds.Play("rest");
            // Rest animates without the distance test, since every Rest submission carries the
            // placeholder.
            player.Rest();
        }
    }

    [RPC]
    public void HurtVisualize(int attackerViewId, int targetViewId)
    {
        sounds.Play("hit");

        Player target = PhotonView.Find(targetViewId).GetComponent<Player>();
        Player attacker = PhotonView.Find(attackerViewId).GetComponent<Player>();

        // The target's reaction is given the attacker's current position.
        target.Hurt(attacker.transform.position);
    }

    [RPC]
    public void SetGridPlayer(Vector3 gridPos, int playerViewId)
    {
        // Every client mirrors tile occupancy; an ID that does not resolve to a PhotonView clears
        // the tile instead.
        PhotonView v = PhotonView.Find(playerViewId);

        if (v != null)
        {
            gridGenerator.GetGridWithPosition(gridPos).player = v.GetComponent<Player>();
            return;
        }

        gridGenerator.GetGridWithPosition(gridPos).player = null;
    }

    private void Update()
    {
        // Each frame starts with no highlights; everything below runs only while the local player
        // is choosing a tile.
        gridGenerator.UnHighlightAll();
        if (isChoosingTile)
        {
            if (selectedGrid != null)
            {
                gridGenerator.MarkAsSelection(selectedGrid);
            }

            Vector3 pos = LocalPlayer.gameObject.transform.position;
            // Tiles are looked up at ground height, while Players stand 1.4 above it.
            pos.y = 0;

            Grid currentPlayerGrid = gridGenerator.GetGridWithPosition(pos);
            if (currentPlayerGrid == null)
            {
                Debug.Log("Player current grid is null. Position: " + pos);
            }

            // Move reaches increases[4] + 1, ranged reaches increases[1], and melee and everything
            // else reach 1. When the flag is set, clicks are limited to tiles that have an
            // occupant.
            int movementRadius;

            bool onlyIfUnoccupied = false;
            if (currentAction == "Move")
            {
                movementRadius = LocalPlayer.skills.increases[4] + 1;
            }
            else if (currentAction == "MeleeAttack")
            {
                movementRadius = 1;
                onlyIfUnoccupied = true;
            }
            else if (currentAction == "RangedAttack")
            {
                movementRadius = LocalPlayer.skills.increases[1];
                onlyIfUnoccupied = true;
            }
            else
            {
                movementRadius = 1;
            }

            gridGenerator.HighlightNeighbours(currentPlayerGrid, 0, movementRadius, new Color(255, 0, 255), onlyIfUnoccupied);

            Debug.DrawLine(Camera.main.ScreenPointToRay(Input.mousePosition).origin, Camera.main.ScreenPointToRay(Input.mousePosition).direction * 10);

            RaycastHit hit;
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
            {
                Grid mousedOverGrid = gridGenerator.GetGridWithPosition(hit.transform.position);
                // A tile qualifies when GetDistanceBetweenGrids returns less than the radius: with
                // increases[4] = 2, Move uses radius 3 and accepts distances 0 to 2.
                if (mousedOverGrid != null && gridGenerator.GetDistanceBetweenGrids(currentPlayerGrid, mousedOverGrid) < movementRadius)
                {
                    if (!onlyIfUnoccupied || mousedOverGrid.player != null)
                    {
                        gridGenerator.MarkAsMouseHover(mousedOverGrid);
                        if (Input.GetMouseButtonDown(0))
                        {
                            selectedGrid = mousedOverGrid;
                        }

                        // Returning here keeps the hover mark. Any other ray hit clears it, while
                        // a ray that hits nothing leaves it as it was.
                        return;
                    }
                }

                gridGenerator.MarkAsMouseHover(null);
            }
        }
    }

    /// <summary>
    /// Fixed 100 by 50 pixel button at the given screen position; returns true on the frame it is
    /// clicked.
    /// </summary>
    private bool DrawButton(int x, int y, string content)
    {
        float width = 100;
        float height = 50;
        return GUI.Button(new Rect(x, y, width, height), content);
    }

    private void DrawGameGui()
    {

        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), gameBackground, ScaleMode.StretchToFill, true, 16f / 9f);

        string[] skillsText = new string[5];
        skillsText[0] = LocalPlayer.skills.skills[0] + "  Strength";
        skillsText[1] = LocalPlayer.skills.skills[1] + "  Range";
        skillsText[2] = LocalPlayer.skills.skills[2] + "  Regeneration";
        skillsText[3] = LocalPlayer.skills.skills[3] + "  Health";
        skillsText[4] = LocalPlayer.skills.skills[4] + "  Movement";

        Rect[] skillRectangles = new Rect[5];
        float height = Screen.height;
        float width = Screen.width;

        // Five skill bars stacked from 3/5 of the screen height: at 1080 pixels they start at 648,
        // are 40 tall and step by 60.
        float rowY = 3 * height / 5;
        for (int i = 0; i < 5; i++)
        {
            skillRectangles[i].x = width / 30;
            skillRectangles[i].width = width / 30;
            skillRectangles[i].y = rowY;
            skillRectangles[i].height = height / 27;
            rowY += height / 18;

        }
        for (int i = 0; i < 5; i++)
        {
            GUI.DrawTexture(skillRectangles[i], characterAndSkillSelectionTexture, ScaleMode.StretchToFill, true, 16f / 9f);

        }

        if (isLeaderChoosingActionType)
        {
            if (leaderIndex == PhotonNetwork.player.ID)
            {
                // A timed-out leader asks the master to skip to the next leader and stops offering
                // actions.
                if (remainingTime <= 0)
                {
                    photonView.RPC("LeaderIsDead", PhotonTargets.MasterClient);
                    isLeaderChoosingActionType = false;
                }

                // Five adjacent action buttons, each 2/15 of the width: at 1920 pixels they start
                // at 320, 576, 832, 1088 and 1344 and are 256 wide. A click broadcasts the action
                // name to every client.
                if (GUI.Button(new Rect(width / 6, 4 * height / 5, (2 * width / 15), height / 8), actionButtonTextures[0]))
                {
                    photonView.RPC("ReceiveLeaderAction", PhotonTargets.All, "Move");
                }
                else if (GUI.Button(new Rect(9 * width / 30, 4 * height / 5, (2 * width / 15), height / 8), actionButtonTextures[1]))
                {
                    photonView.RPC("ReceiveLeaderAction", PhotonTargets.All, "MeleeAttack");
                }
                else if (GUI.Button(new Rect(13 * width / 30, 4 * height / 5, (2 * width / 15), height / 8), actionButtonTextures[2]))
                {
                    photonView.RPC("ReceiveLeaderAction", PhotonTargets.All, "RangedAttack");
                }
                else if (GUI.Button(new Rect(17 * width / 30, 4 * height / 5, (2 * width / 15), height / 8), actionButtonTextures[3]))
                {
                    photonView.RPC("ReceiveLeaderAction", PhotonTargets.All, "Block");
                }
                else if (GUI.Button(new Rect(21 * width / 30, 4 * height / 5, (2 * width / 15), height / 8), actionButtonTextures[4]))
                {
                    photonView.RPC("ReceiveLeaderAction", PhotonTargets.All, "Rest");
                }
            }
            else
            {
                GUI.Label(new Rect(0, 0, 200, 100), "waiting for leader to choose action");
            }
        }

        if (isChoosingTile)
        {
            // Done or an expired countdown submits once. The clicked tile's position is sent, or
            // (10000, 10000, 10000) when nothing was clicked, which Visualize filters with its
            // distance test.
            if (DrawButton(Screen.width / 2 - 50, Screen.height - 100, "Done") || remainingTime <= 0)
            {
                Vector3 pos;

                if (selectedGrid != null)
                {
                    pos = selectedGrid.gameObject.transform.position;
                }
                else
                {
                    pos = new Vector3(10000, 10000, 10000);
                }

                photonView.RPC("ReceiveSelectedTile", PhotonTargets.MasterClient, LocalPlayer.photonView.viewID, pos);
                isChoosingTile = false;
                selectedGrid = null;
            }
        }
    }

    private void OnGUI()
    {
        // Picks the screen from currentGui; only stage 2 runs the countdown and the game screen.
        if (currentGui == 0)
        {
            DrawCharacterSelectionGui();
        }

        else if (currentGui == 1)
        {
            DrawSkillSelectionGui();
        }
        else if (currentGui == 3)
        {
            if (winnerId == -1 || winnerId == LocalPlayer.photonView.viewID)
            {
                return;
            }
        }

        if (currentGui == 2)
        {
            remainingTime -= Time.deltaTime;
            if (remainingTime < 0)
                remainingTime = 0;

            // The timer bar's width scales with the remaining seconds plus 0.9: with 10 s left at
            // 1920 pixels it is 10.9 x 19.2 = 209.28 pixels.
            GUI.Box(new Rect(5f * Screen.width / 6f, Screen.height / 8f, (remainingTime + .9f) * Screen.width / 100f, Screen.height / 50f), timeSliderTexture);
            DrawGameGui();
        }

    }

    private void OnPhotonSerializeView(PhotonStream stream)
    {
        // When the stream is reading, the received position replaces this object's; when writing,
        // its position is sent.
        if (stream.isReading)
        {
            transform.position = (Vector3)stream.ReceiveNext();
        }
        else
        {
            stream.SendNext(transform.position);
        }
    }

    private void DrawSkillSelectionGui()
    {
        // Lets the local player spend skill points; the Ready button appears only once none
        // remain.
        string pointsRemaining = "Skill Points Remaining: " + currentSkills.remaining;

        string[] skillsText = new string[5];
        skillsText[0] = currentSkills.skills[0] + "  Strength";
        skillsText[1] = currentSkills.skills[1] + "  Range";
        skillsText[2] = currentSkills.skills[2] + "  Regeneration";
        skillsText[3] = currentSkills.skills[3] + "  Health";
        skillsText[4] = currentSkills.skills[4] + "  Movement";
        float width = Screen.width;
        float height = Screen.height;

        GUI.DrawTexture(new Rect(0, 0, width, height), characterAndSkillSelectionBackground, ScaleMode.StretchToFill, true, 16f / 9f);
        GUI.DrawTexture(new Rect(width / 15, height / 12, width / 4, 10 * height / 12), characterTextures[currentSelectedCharacter], ScaleMode.StretchToFill, true);

        GUIStyle myStyle = new GUIStyle();
        myStyle.fontSize = 25;

        GUI.TextArea(new Rect(23 * width / 60, height / 6, 13 * width / 30, 2 * height / 27), pointsRemaining, myStyle);

        Rect[] incrementRectangles = new Rect[5];
        Rect[] decrementRectangles = new Rect[5];
        Rect[] texturedRectangles = new Rect[5];
        Rect[] textRectangles = new Rect[5];


        var me = FindObjectsOfType<Player>().ToList().Find(p => p.photonView.owner == PhotonNetwork.player);
        if (me.ready)
        {
            GUI.TextArea(new Rect(4 * width / 12, height / 8, (width / 3), height / 15), "Waiting for other players...");
        }

        // Four columns (decrement, logo, increment, text) share five rows that start at height/4
        // and step by height/9: at 1080 pixels the rows start at 270, 390, 510, 630 and 750.
        float rowY = height / 4;
        for (int i = 0; i < 5; i++)
        {
            decrementRectangles[i].x = 23 * width / 60;
            decrementRectangles[i].width = width / 17;
            decrementRectangles[i].y = rowY;
            decrementRectangles[i].height = 2 * height / 27;
            rowY += height / 9;

        }

        rowY = height / 4;
        for (int i = 0; i < 5; i++)
        {
            texturedRectangles[i].x = 29 * width / 60;
            texturedRectangles[i].width = width / 17;
            texturedRectangles[i].y = rowY;
            texturedRectangles[i].height = 2 * height / 27;
            rowY += height / 9;

        }
        rowY = height / 4;
        for (int i = 0; i < 5; i++)
        {
            incrementRectangles[i].x = 35 * width / 60;
            incrementRectangles[i].width = width / 17;
            incrementRectangles[i].y = rowY;
            incrementRectangles[i].height = 2 * height / 27;
            rowY += height / 9;
        }

        rowY = height / 4;
        for (int i = 0; i < 5; i++)
        {
            textRectangles[i].x = 42 * width / 60;
            textRectangles[i].width = 18 * width / 60;
            textRectangles[i].y = rowY;
            textRectangles[i].height = 2 * height / 27;
            rowY += height / 9;
        }

        for (int i = 0; i < 5; i++)
        {
            if (!me.ready)
            {
                if (GUI.Button(incrementRectangles[i], incrementButtonTexture))
                {
                    // A skill rises only while below the limit and while points remain. It never
                    // drops below 1, and each decrease refunds one point, so skills plus remaining
                    // stays constant.
                    if (currentSkills.skills[i] < currentSkills.limit && currentSkills.remaining > 0)
                    {
                        ++currentSkills.skills[i];
                        --currentSkills.remaining;
                    }
                }

                if (GUI.Button(decrementRectangles[i], decrementButtonTexture))
                {
                    if (currentSkills.skills[i] > 1)
                    {
                        --currentSkills.skills[i];
                        ++currentSkills.remaining;
                    }
                }
            }


            GUI.DrawTexture(texturedRectangles[i], skillLogoTextures[i], ScaleMode.StretchToFill, true);
            GUI.TextArea(textRectangles[i], skillsText[i], myStyle);
        }

        if (!me.ready)
        {
            if (currentSkills.remaining == 0)
            {
                if (GUI.Button(new Rect(4 * width / 12, 5 * height / 6, (width / 3), 2 * height / 15), "Ready!"))
                {
                    // Derives the increases from the chosen skills and sets starting hit points
                    // from increases[3]. It then sends only increases 0, 2 and 3, plus the
                    // character index, to the master.
                    me.skills = currentSkills;
                    me.skills.SetIncreases();
                    me.hitPoint = me.skills.increases[3];
                    me.ready = true;

                    photonView.RPC("OnPlayerReady", PhotonTargets.MasterClient, me.photonView.viewID, me.skills.increases[0], me.skills.increases[2], me.skills.increases[3], currentSelectedCharacter);

                }
            }
        }

    }

    [RPC]
    public void lol(int readyPlayer, int charID)
    {

    }

    private void DrawCharacterSelectionGui()
    {
        // Four character columns, each 1/6 of the screen wide, start at width/15 and step by 7/30
        // of the width: at 1920 pixels x is 128, 576, 1024 and 1472. Proceed stores the choice on
        // the local Player and moves to skill allocation.
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), characterAndSkillSelectionBackground, ScaleMode.StretchToFill, true, 16f / 9f);

        Rect[] charTextureRectangles = new Rect[4];
        Rect[] charSelectButtonRectangles = new Rect[4];
        for (int i = 0; i < 4; i++)
        {
            charTextureRectangles[i].width = Screen.width / 6f;
            charTextureRectangles[i].height = Screen.height / 2f;
            charSelectButtonRectangles[i].width = Screen.width / 6f;
            charSelectButtonRectangles[i].height = Screen.height / 10f;
        }

        float columnX = (float)Screen.width / 15;
        float textureY = (float)Screen.height / 5;
        float buttonY = (float)3 * Screen.height / 4;
        for (int i = 0; i < 4; i++)
        {
            charTextureRectangles[i].x = columnX;
            charTextureRectangles[i].y = textureY;
            charSelectButtonRectangles[i].x = columnX;
            charSelectButtonRectangles[i].y = buttonY;
            columnX += 7f * Screen.width / 30f;

        }

        for (int i = 0; i < 4; i++)
        {
            GUI.DrawTexture(charTextureRectangles[i], characterTextures[i], ScaleMode.StretchToFill, true, 16f / 9f);

            if (GUI.Button(charSelectButtonRectangles[i], "Choose"))
            {
                currentSelectedCharacter = i;
            }
        }

        if (currentSelectedCharacter != -1)
        {
            if (GUI.Button(new Rect(4f * Screen.width / 12f, 17f * Screen.height / 20f, Screen.width / 3f, Screen.height / 10f), "Proceed"))
            {
                Player me = FindObjectsOfType<Player>().ToList().Find(p => p.photonView.owner == PhotonNetwork.player);
                me.selectedCharacter = currentSelectedCharacter;
                ++currentGui;


            }
        }
    }

    [RPC]
    public void OnPlayerReady(int viewId, int attack, int regen, int health, int charIndex)
    {
        // Runs on the master and marks the sender's Player ready. A Player without skills on the
        // master gets a Skills object holding just the three sent increases, and its starting hit
        // points.
        foreach (var p in players)
        {
            if (p.photonView.viewID == viewId)
            {
                p.ready = true;
                if (p.skills == null)
                {
                    p.skills = new Skills();
                    p.skills.increases[0] = attack;
                    p.skills.increases[2] = regen;
                    p.skills.increases[3] = health;
                    p.hitPoint = health;
                    Debug.Log("setting chartex: " + charIndex);
                }
            }
        }

        bool anyoneNotReady = false;

        foreach (var p in players)
        {
            if (!p.ready)
            {
                anyoneNotReady = true;
                break;
            }
        }

        // When every listed Player is ready, all clients switch to the game screen and the master
        // picks the first leader. The character index sent is that of the last player to get
        // ready.
        if (!anyoneNotReady)
        {
            photonView.RPC("EveryoneReady", PhotonTargets.All, charIndex);
            SelectAndBroadcastLeader();

        }

    }

    [RPC]
    public void EveryoneReady(int charIndex)
    {
        // Resolves LocalPlayer, which the game screen needs, moves currentGui from 1 to 2 and
        // starts the music; charIndex is not used.
        LocalPlayer = FindObjectsOfType<Player>().ToList().Find(p => p.photonView.owner == PhotonNetwork.player);
        ++currentGui;
        sounds.StartMusic();
    }
}

/*
 * Plays whole games through Program's text commands and checks the printed screens, the console
 * log and the objects in each client's scene. Start resets the room and returns everything
 * printed, and Run feeds more commands to the running game. The helpers switch Scene.current
 * before looking objects up.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// One class: the stand-ins keep static state, so the tests run one after another.
public class GameTests
{
    private static string Start(int clients, params string[] lines)
    {
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        Program.Start(clients);
        // Start's output is taken before Run moves the console to a new writer, and the two texts
        // are then joined.
        return output + Run(lines);
    }

    private static string Run(params string[] lines)
    {
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        foreach (string line in lines)
        {
            Program.Command(line);
        }
        return output.ToString();
    }

    private static string[] Ready(int client, params int[] skills)
    {
        // For example, Ready(2, 4, 4, 5) presses Choose, then Proceed, the fourth + button twice,
        // the fifth + button once, and then Ready!.
        return new[] { client + " press Choose", client + " press Proceed" }
            .Concat(skills.Select(s => client + " press + " + s)).Append(client + " press Ready!").ToArray();
    }

    private static T Of<T>(int client) where T : Object
    {
        // Later lookups also run in this client's scene.
        Scene.current = Program.clients[client - 1];
        return Object.FindObjectOfType<T>();
    }

    private static Player PlayerOf(int client, int owner)
    {
        Scene.current = Program.clients[client - 1];
        // Single requires exactly one Player owned by that ID in the client's scene.
        return Object.FindObjectsOfType<Player>().Single(p => p.photonView.owner.ID == owner);
    }

    private static Grid TileOf(int client, float x, float z)
    {
        return Of<GridGenerator>(client).GetGridWithPosition(new Vector3(x, 0, z));
    }

    [Fact]
    public void ClientsJoinAndStandOnDifferentRimTiles()
    {
        string output = Start(2, "1 look");

        Assert.Contains("1: plays intro", output);
        Assert.Contains("2: plays intro", output);
        // Client 1's first screen lists exactly four Choose buttons.
        Assert.Equal(4, output.Split("[Choose]").Length - 1);
        for (int client = 1; client <= 2; client++)
        {
            Grid[] tiles = { null, null };
            for (int owner = 1; owner <= 2; owner++)
            {
                Player player = PlayerOf(client, owner);
                tiles[owner - 1] = TileOf(client, player.transform.position.x, player.transform.position.z);
                // Both clients see each player on a rim tile that points back at it, and the two
                // tiles differ.
                Assert.True(tiles[owner - 1].emptyEdgeCount > 0);
                Assert.Same(player, tiles[owner - 1].player);
            }
            Assert.NotSame(tiles[0], tiles[1]);
        }
    }

    [Fact]
    public void BoardJoinsEachTileToItsNeighboursAndLooksTilesUp()
    {
        Start(2);
        GridGenerator board = Of<GridGenerator>(1);

        // Size 4 gives 37 tiles with no empty edge and 24 rim tiles, 61 in all.
        Assert.Equal(37, board.grids.Count(g => g.emptyEdgeCount == 0));
        Assert.Equal(24, board.grids.Count(g => g.emptyEdgeCount > 0));
        foreach (Grid grid in board.grids)
        {
            Assert.Equal(grid.neighbours.Count(n => n == null), grid.emptyEdgeCount);
            for (int i = 0; i < 6; i++)
            {
                if (grid.neighbours[i] != null)
                {
                    Assert.Same(grid, grid.neighbours[i].neighbours[Constants.opposites[i]]);
                    Assert.True(grid.position + Constants.positionIncrease[i] == grid.neighbours[i].position);
                }
            }
        }
        Grid spawn = board.SpawnGrid;
        Assert.True(spawn.emptyEdgeCount > 0);
        Assert.Null(spawn.player);
        // Raising the point by 1.4 makes no difference, because the lookup ignores height.
        Assert.Same(spawn, board.GetGridWithPosition(spawn.position + Vector3.up * 1.4f));
        Assert.Null(board.GetGridWithPosition(new Vector3(10000, 10000, 10000)));
    }

    [Fact]
    public void HighlightReachesTheTilesThatTheDistanceCounts()
    {
        Start(2);
        GridGenerator board = Of<GridGenerator>(1);
        Grid centre = TileOf(1, 0, 0);
        // Player 1's pawn is placed on the centre, its third neighbour and tile 40, so the
        // occupied-only case has tiles to light.
        centre.player = centre.neighbours[2].player = board.grids[40].player = PlayerOf(1, 1);

        for (int radius = 1; radius <= 4; radius++)
        {
            foreach (bool onlyIfUnoccupied in new[] { false, true })
            {
                board.UnHighlightAll();
                board.HighlightNeighbours(centre, 0, radius, new Color(255, 0, 255), onlyIfUnoccupied);
                // A tile is lit exactly when its distance is below radius. Radius 1 lights the six
                // adjacent tiles, and radius 2 adds the centre, whose distance is 1.
                Assert.Equal(
                    board.grids.Where(g => board.GetDistanceBetweenGrids(centre, g) < radius && (!onlyIfUnoccupied || g.player != null)),
                    board.grids.Where(g => g.highlight.activeSelf));
            }
        }
        board.UnHighlightAll();
        board.HighlightNeighbours(centre, 0, 1, new Color(255, 0, 255), false);
        // With radius 1, the lit tiles are exactly the centre's six neighbours.
        Assert.Equal(centre.neighbours, board.grids.Where(g => g.highlight.activeSelf).OrderBy(g => Array.IndexOf(centre.neighbours, g)));
    }

    [Fact]
    public void CharacterScreenProceedsOnlyAfterAPick()
    {
        // Proceed is not drawn until a character is chosen, so pressing it only prints that no
        // such button is on the screen.
        Assert.DoesNotContain("[Proceed]", Start(2, "1 press Proceed", "1 look"));
        // "Choose 3" picks the third Choose button.
        Assert.Contains("[Proceed]", Run("1 press Choose 3", "1 look"));
        Assert.Contains("Skill Points Remaining: 5", Run("1 press Proceed", "1 look"));
    }

    [Fact]
    public void SkillPointsStayWithinTheirBoundsAndEveryoneReadyOpensTheGame()
    {
        // Strength starts at 1 and stops at 5, so the fifth "+ 1" spends nothing and 1 point is
        // left. "- 2" cannot take Range below 1.
        string full = Start(2, "1 press Choose", "1 press Proceed", "1 press + 1", "1 press + 1", "1 press + 1", "1 press + 1", "1 press + 1", "1 press - 2", "1 look");
        Assert.Contains("5  Strength", full);
        Assert.Contains("1  Range", full);
        Assert.Contains("Skill Points Remaining: 1", full);
        Assert.DoesNotContain("[Ready!]", full);

        // "+ 2" spends the last point, so "+ 3" leaves Regeneration at 1, and Ready! only appears
        // with no points left.
        string spent = Run("1 press + 2", "1 press + 3", "1 look");
        Assert.Contains("2  Range", spent);
        Assert.Contains("1  Regeneration", spent);
        Assert.Contains("[Ready!]", spent);

        // Once both clients are ready, music loops on each client and player 1 leads the first
        // turn.
        string game = Run(Ready(2, 4, 4, 4, 4, 5).Prepend("1 press Ready!").Append("1 look").ToArray());
        Assert.Contains("1: plays music, looping", game);
        Assert.Contains("2: plays music, looping", game);
        Assert.Contains("You're leader, decide on action", game);
        Assert.Contains("[MeleeAttack]", game);
        Assert.Contains("Player 1 is deciding on action", Run("2 look"));
    }

    [Fact]
    public void LeadershipPassesOverADeadPlayer()
    {
        Start(3, Ready(1, 1, 1, 1, 1, 2).Concat(Ready(2, 2, 2, 2, 2, 5)).Concat(Ready(3, 4, 4, 4, 4, 5)).ToArray());
        Run("1 look", "1 press MeleeAttack", "1 tile -1.73 -6", "1 press Done", "2 press Done", "3 press Done", "wait 8");

        // Player 1's melee attack on player 2's tile leaves player 2 at 0 or below, and the lead
        // then skips to player 3.
        Assert.True(PlayerOf(2, 2).hitPoint <= 0);
        Assert.Contains("You're leader, decide on action", Run("3 look"));
        Assert.Contains("Player 3 is deciding on action", Run("1 look"));

        Run("3 press Rest", "wait 8", "1 look", "1 press Block", "1 look", "1 press Done", "3 press Done", "wait 8");
        // The dead player's -5 hit points do not change through the next round.
        Assert.Equal(-5, PlayerOf(1, 2).hitPoint);
        Assert.Contains("You're leader, decide on action", Run("3 look"));
    }

    [Fact]
    public void ChosenActionLightsTheTilesInReachAndDoneSendsTheTile()
    {
        Start(2, Ready(1, 1, 1, 1, 1, 2).Concat(Ready(2, 4, 4, 4, 4, 3)).ToArray());

        string lit = Run("1 look", "1 press Move", "2 look");
        // Client 2 sees tiles lit magenta for the leader's move, but the centre stays unlit.
        Assert.Contains("lit (-1.73, 0, -3) (255, 0, 255)", lit);
        Assert.DoesNotContain("lit (0, 0, 0)", lit);

        // Client 2 clicks a lit tile and then the unlit centre, yet ends up 1.4 above the lit tile
        // after 32 frames.
        Run("2 tile -1.73 -3", "2 tile 0 0", "2 press Done", "1 press Done", "wait 4");
        Assert.True(TileOf(1, -1.73f, -3).position + Vector3.up * 1.4f == PlayerOf(1, 2).transform.position);
    }

    [Fact]
    public void TurnsMoveHurtAndHeal()
    {
        Start(2, Ready(1, 1, 2, 2, 2, 2).Concat(Ready(2, 3, 3, 4, 4, 4)).ToArray());

        Run("1 look", "1 press Move", "1 tile -2.6 -4.5", "2 tile -1.73 -6", "1 press Done", "2 press Done", "wait 8");
        for (int client = 1; client <= 2; client++)
        {
            // Every client sees player 1 moved off its starting tile at (-3.46, -6), and player 2
            // still on its own tile.
            Assert.Same(PlayerOf(client, 1), TileOf(client, -2.6f, -4.5f).player);
            Assert.Null(TileOf(client, -3.46f, -6).player);
            Assert.Same(PlayerOf(client, 2), TileOf(client, -1.73f, -6).player);
            Assert.True(TileOf(client, -2.6f, -4.5f).position + Vector3.up * 1.4f == PlayerOf(client, 1).transform.position);
        }

        string hurt = Run("2 look", "2 press MeleeAttack", "1 tile -1.73 -6", "1 press Done", "2 press Done", "wait 8");
        Assert.Contains("2: Player 2 Hurt", hurt);
        // Both clients' copies of player 2 show the same hit points.
        Assert.Equal(16, PlayerOf(1, 2).hitPoint);
        Assert.Equal(16, PlayerOf(2, 2).hitPoint);

        Run("1 look", "1 press Rest", "wait 8");
        // One rest heals 16 to 19, and the next rest stops at 20 rather than 22.
        Assert.Equal(19, PlayerOf(1, 2).hitPoint);
        Assert.Equal(19, PlayerOf(2, 2).hitPoint);

        Run("2 look", "2 press Rest", "wait 8");
        Assert.Equal(20, PlayerOf(1, 2).hitPoint);
        Assert.Equal(20, PlayerOf(2, 2).hitPoint);
    }

    [Fact]
    public void TheNextTurnIsKeptWhileALongTurnIsStillShown()
    {
        Start(4, Enumerable.Range(1, 4).SelectMany(c => Ready(c, 4, 4, 4, 4, 5)).ToArray());
        Run("1 look", "1 press MeleeAttack", "1 tile -1.73 -6", "2 tile -3.46 -6", "3 tile -3.46 -6", "4 tile -1.73 -6");
        Run("1 press Done", "2 press Done", "3 press Done", "4 press Done", "wait 8");

        // The next round is chosen while the four-player melee round is still being shown, and the
        // lead still reaches player 3.
        Run("2 look", "2 press Block", "1 look", "1 press Done", "2 press Done", "3 press Done", "4 press Done", "wait 8");
        Assert.Contains("You're leader, decide on action", Run("3 look"));
    }

    [Fact]
    public void LastOneStandingWins()
    {
        Start(2, Ready(1, 1, 1, 1, 1, 2).Concat(Ready(2, 2, 2, 2, 2, 5)).ToArray());
        Run("1 look", "1 press MeleeAttack", "1 tile -1.73 -6", "1 press Done", "2 press Done", "wait 8");

        for (int client = 1; client <= 2; client++)
        {
            // After player 2 falls, both clients show currentGui 3 and player 1's view ID as the
            // winner.
            Assert.Equal(3, Of<GameManager>(client).currentGui);
            Assert.Equal(PlayerOf(client, 1).photonView.viewID, Of<GameManager>(client).winnerId);
        }
    }
}

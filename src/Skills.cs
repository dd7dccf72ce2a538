/// <summary>
/// Holds five skill levels, each starting at 1, and SetIncreases turns them into stat values; for
/// example, skills[3] of 4 gives increases[3] = 20.
/// </summary>
public class Skills
{
    public int[] skills = { 1, 1, 1, 1, 1 };
    public int remaining = 5;
    public int limit = 5;
    public int[] increases = new int[5];

    public void SetIncreases()
    {
        increases[0] = 2 * skills[0];
        increases[1] = skills[1] + 1;
        increases[2] = skills[2];
        increases[3] = 5 * skills[3];
        increases[4] = skills[4];
    }
}

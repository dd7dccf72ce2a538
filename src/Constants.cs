/*
 * Holds shared numeric constants and two six-entry lookup tables for a six-direction tile layout.
 * Init fills both tables, so it must run before either is read; until then every entry is zero.
 */
using UnityEngine;

public  static class Constants
{
    public const float sqrt3 = 1.7320508f;
    public const float sqrt3over2 = 0.8660254f;
    public const float oneplussqrt3over2 = 1.8660254f;
    public const float oneovertwosqrt3 = 0.5f;

    /// <summary>
    /// Maps each direction to its reverse, i to (i + 3) mod 6: 0 and 3, 1 and 4, 2 and 5.
    /// </summary>
    public static int[] opposites = new int[6];
    public static Vector3[] positionIncrease = new Vector3[6];

    public static void Init()
    {
        opposites[0] = 3;
        opposites[1] = 4;
        opposites[2] = 5;
        opposites[3] = 0;
        opposites[4] = 1;
        opposites[5] = 2;

        positionIncrease[0] = new Vector3(-0.5f, 0, -0.5f);
        positionIncrease[1] = new Vector3(0.5f, 0, -0.5f);
        positionIncrease[2] = new Vector3(1, 0, 0);
        positionIncrease[3] = new Vector3(0.5f, 0, 0.5f);
        positionIncrease[4] = new Vector3(-0.5f, 0, 0.5f);
        positionIncrease[5] = new Vector3(-1, 0, 0);

        // World offset from a tile centre to its neighbour in each direction. Every offset has
        // length sqrt3: the diagonal one is sqrt(0.75 + 2.25) = sqrt3, matching the horizontal
        // step of sqrt3.
        positionIncrease[0] = new Vector3(-1*sqrt3over2, 0, -1.5f);
        positionIncrease[1] = new Vector3(sqrt3over2, 0, -1.5f);
        positionIncrease[2] = new Vector3(sqrt3, 0, 0);
        positionIncrease[3] = new Vector3(sqrt3over2, 0, 1.5f);
        positionIncrease[4] = new Vector3(-1 * sqrt3over2, 0, 1.5f);
        positionIncrease[5] = new Vector3(-1 * sqrt3, 0, 0);
    }
}

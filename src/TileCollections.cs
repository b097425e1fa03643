/*
 * Builds the tile layouts for the fifty-four collection classes below, which call
 * PlaceholderLayouts.Set with the numbers 0 to 53 in order. Together they hold 216 levels, with x
 * values running from 0 to 215 and no gaps or repeats. Each class fills its Layouts field in its
 * own static initializer, before that field is first read, and each call builds new arrays, so
 * changing one collection's arrays leaves every other collection's alone. A layout is indexed by
 * level, then layer, then tile, which is the shape Game.TestLevel takes for one level.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// Placeholder layouts: the game's real tile layouts are not here. Each collection holds four levels of two
/// tiles, at x = the level's index, so the order of the levels shows.
/// </summary>
public static class PlaceholderLayouts
{
    /// <summary>
    /// Returns four levels for the given set number, at level indexes set*4 to set*4+3; for
    /// example, Set(2) gives indexes 8, 9, 10 and 11. Nothing limits set, so Set(-1) gives indexes
    /// -4 to -1 and negative x values.
    /// </summary>
    public static Vector2[][][] Set(int set)
    {
        // Each level is a single layer of two tiles, so index 9 becomes [[(9,0),(9,1)]]. Laid out
        // by Game.TestLevel, both tiles sit at z 0, one above the other in y. ToArray builds a new
        // array on each call.
        return Enumerable.Range(set * 4, 4).Select(i => new[] { new[] { new Vector2(i, 0), new Vector2(i, 1) } }).ToArray();
    }
}

public static class TileCollection
{
    /// <summary>
    /// Layouts[0] is the level at index 0 and Layouts[3] the level at index 3. Every collection
    /// here has exactly four entries, so Layouts[4] throws IndexOutOfRangeException.
    /// </summary>
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(0);
}

public static class AdditionalTileCollection
{
    /// <summary>
    /// This is Set(1), indexes 4 to 7. The nth class in this file reads Set(n-1), so its first
    /// level index is 4*(n-1).
    /// </summary>
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(1);
}

public static class ThirdTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(2);
}

public static class FourthTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(3);
}

public static class FifthTileCollection
{
    /// <summary>
    /// This is Set(4), indexes 16 to 19, and each level's tiles sit at x 16, 17, 18 or 19.
    /// </summary>
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(4);
}

public static class SixthTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(5);
}

public static class SeventhTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(6);
}

public static class EighthTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(7);
}

public static class NinethTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(8);
}

public static class TenthTileCollection
{
    /// <summary>
    /// This is Set(9), indexes 36 to 39.
    /// </summary>
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(9);
}

public static class EleventhTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(10);
}

public static class TwelveTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(11);
}

public static class ThirteenthTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(12);
}

public static class FourteenthTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(13);
}

public static class FifthteenthTileCollection
{
    /// <summary>
    /// This is Set(14), indexes 56 to 59.
    /// </summary>
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(14);
}

public static class SixteenthTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(15);
}

public static class SeventeenthTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(16);
}

public static class EightteenthTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(17);
}

public static class NineteenthTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(18);
}

public static class TwentythTileCollection
{
    /// <summary>
    /// This is Set(19), indexes 76 to 79, which closes the first eighty levels.
    /// </summary>
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(19);
}

public static class TwentyfirstTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(20);
}

public static class TwentySecondTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(21);
}

public static class TwentyThirdTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(22);
}

public static class TwentyFourthTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(23);
}

public static class TwentyFifthTileCollection
{
    /// <summary>
    /// This is Set(24), indexes 96 to 99.
    /// </summary>
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(24);
}

public static class TwentySixthTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(25);
}

public static class TwentySeventhTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(26);
}

public static class TwentyEightthTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(27);
}

public static class TwentyNinthTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(28);
}

public static class ThirtythTileCollection
{
    /// <summary>
    /// This is Set(29), indexes 116 to 119.
    /// </summary>
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(29);
}

public static class ThirtyFirstTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(30);
}

public static class ThirtySecondTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(31);
}

public static class ThirtyThirdTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(32);
}

public static class ThirtyFourthTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(33);
}

public static class ThirtyFifthTileCollection
{
    /// <summary>
    /// This is Set(34), indexes 136 to 139.
    /// </summary>
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(34);
}

public static class ThirtySixthTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(35);
}

public static class ThirtySeventhTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(36);
}

public static class ThirtyEighthTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(37);
}

public static class ThirtyNinthTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(38);
}

public static class FourtythTileCollection
{
    /// <summary>
    /// This is Set(39), indexes 156 to 159.
    /// </summary>
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(39);
}

public static class FourtyFirstTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(40);
}

public static class FourtySecondTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(41);
}

public static class FourtyThirdTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(42);
}

public static class FourtyFourthTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(43);
}

public static class FourtyFifthTileCollection
{
    /// <summary>
    /// This is Set(44), indexes 176 to 179.
    /// </summary>
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(44);
}

public static class FourtySixthTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(45);
}

public static class FourtySeventhTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(46);
}

public static class FourtyEighthTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(47);
}

public static class FourtyNinthTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(48);
}

public static class FiftythTileCollection
{
    /// <summary>
    /// This is Set(49), indexes 196 to 199.
    /// </summary>
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(49);
}

public static class FiftyFirstTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(50);
}

public static class FiftySecondTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(51);
}

public static class FiftyThirdTileCollection
{
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(52);
}

public static class FiftyFourthTileCollection
{
    /// <summary>
    /// This is Set(53), indexes 212 to 215, the highest in the file. The 54 collections of four
    /// make 216 levels in all. Like every Layouts field here, it is public and not readonly, so
    /// code can put another array in its place, and later readers see the new one.
    /// </summary>
    public static Vector2[][][] Layouts = PlaceholderLayouts.Set(53);
}

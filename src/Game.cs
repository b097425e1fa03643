using UnityEngine;

/// <summary>
/// The board: lays a level's tiles out under its own object. There is no art here, so a tile is a blank object.
/// </summary>
public class Game : MonoBehaviour
{
    public static Game Instance = null;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Replaces the board's tiles with one tile a position; the row index is the tile's layer.
    /// </summary>
    public void TestLevel(Vector2[][] tiles)
    {
        foreach (Transform tile in transform)
        {
            Destroy(tile.gameObject);
        }
        for (int layer = 0; layer < tiles.Length; layer++)
        {
            foreach (Vector2 position in tiles[layer])
            {
                GameObject tile = new GameObject("Tile");
                tile.transform.parent = transform;
                tile.transform.position = new Vector3(position.x, position.y, layer);
            }
        }
        Debug.Log("Test level laid out: " + transform.childCount + " tiles");
    }
}

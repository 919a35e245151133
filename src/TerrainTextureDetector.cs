using UnityEngine;

/// <summary>
/// Tells which terrain texture is under a point: the layer with the greatest weight in the active
/// terrain's splat map there.
/// </summary>
public class TerrainTextureDetector : MonoBehaviour
{
    public Texture2D GetCurrentTexture(Vector3 worldPos)
    {
        Terrain terrain = Terrain.activeTerrain;
        TerrainData data = terrain.terrainData;
        Vector3 local = worldPos - terrain.transform.position;
        int x = (int)(local.x / data.size.x * data.alphamapWidth);
        int z = (int)(local.z / data.size.z * data.alphamapHeight);
        float[,,] weights = data.GetAlphamaps(x, z, 1, 1);

        int heaviest = 0;
        for (int i = 1; i < weights.GetLength(2); i++)
        {
            if (weights[0, 0, i] > weights[0, 0, heaviest])
            {
                heaviest = i;
            }
        }
        return data.terrainLayers[heaviest].diffuseTexture;
    }
}

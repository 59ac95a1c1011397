// Stand-in for TangoDynamicMesh (Google Tango Unity SDK, a phone AR service not available here): the mesh that the
// phone's depth camera reconstructs of the room, in chunks. Here the room is the host's box (HostSetRoom; default 6 x 3 x 6 m
// centred at (0, 1.5, 0), floor at y = 0) cut into 1 m tiles of floor and walls (no ceiling). While 3D reconstruction is on
// in a connected TangoApplication, each frame (EngineLoop update hook, see TangoHooks) the kChunksPerFrame tiles nearest the
// camera that are not built yet become chunks: a child GameObject on layer "Terrain" with a 0.1 m thick BoxCollider whose
// inner face lies on the room's surface (the only face that rays hit and that bodies are pushed out through, as Unity's mesh
// has no back or side faces: Collider.m_hostSurfaceNormal) and a MeshRenderer (material copied from this object's
// MeshRenderer, else from an existing chunk). Then OnTango3DReconstructionGridIndicesDirty is called with the new chunks'
// indices (empty here; a subclass may override it to tell others that Meshes.Count changed). Clear() destroys every chunk;
// scanning then starts again.
// Global namespace, as src/DynamicMeshChunkCount.cs names it without `using Tango;`. m_batchedMeshes, MeshBatcher and Meshes
// are public: src/TangoDynamicMeshWrapper.cs reads them (the stock SDK keeps them private).
using System.Collections.Generic;
using UnityEngine;
using Tango;

public class TangoDynamicMesh : MonoBehaviour
{
    /// <summary>One reconstructed chunk.</summary>
    public class MeshBatcher
    {
        public GameObject m_gameObject;
        public MeshRenderer m_renderer;
        public BoxCollider m_collider;
    }

    /// <summary>One tile of the host's room that can become a chunk.</summary>
    public struct RoomTile
    {
        public Tango3DReconstruction.GridIndex index;
        public Vector3 center;
        public Vector3 size;
    }

    public const int kChunksPerFrame = 2;
    public const float kTileSize = 1f;
    public const float kThickness = 0.1f;
    // The inner face of each surface's tiles, by the surface's number (GridIndex.z): floor, walls at min.x, max.x, min.z, max.z.
    private static readonly Vector3[] kSurfaceNormals = { Vector3.up, Vector3.right, Vector3.left, Vector3.forward, Vector3.back };
    public static readonly Bounds kDefaultHostRoom = new Bounds(new Vector3(0f, 1.5f, 0f), new Vector3(6f, 3f, 6f));

    public static Bounds s_hostRoom = kDefaultHostRoom;
    private static List<RoomTile> s_roomTiles;

    public Dictionary<Tango3DReconstruction.GridIndex, MeshBatcher> m_batchedMeshes = new Dictionary<Tango3DReconstruction.GridIndex, MeshBatcher>();

    /// <summary>The chunks built so far (only Count is read by the game).</summary>
    public Dictionary<Tango3DReconstruction.GridIndex, MeshBatcher>.ValueCollection Meshes
    {
        get { return m_batchedMeshes.Values; }
    }

    /// <summary>Destroys every chunk; reconstruction starts from nothing.</summary>
    public virtual void Clear()
    {
        foreach (KeyValuePair<Tango3DReconstruction.GridIndex, MeshBatcher> entry in m_batchedMeshes)
        {
            if (entry.Value.m_gameObject != null)
            {
                Destroy(entry.Value.m_gameObject);
            }
        }
        m_batchedMeshes.Clear();
    }

    /// <summary>Called after new chunks were built, with their indices. Empty here.</summary>
    public virtual void OnTango3DReconstructionGridIndicesDirty(List<Tango3DReconstruction.GridIndex> gridIndexList)
    {
    }

    /// <summary>One frame of reconstruction (called by the Tango update hook while reconstruction is on).</summary>
    public void HostGrow(Vector3 viewerPosition)
    {
        List<RoomTile> tiles = GetRoomTiles();
        List<Tango3DReconstruction.GridIndex> built = new List<Tango3DReconstruction.GridIndex>();
        for (int n = 0; n < kChunksPerFrame; n++)
        {
            int best = -1;
            float bestDistance = float.MaxValue;
            for (int i = 0; i < tiles.Count; i++)
            {
                if (m_batchedMeshes.ContainsKey(tiles[i].index))
                {
                    continue;
                }
                float distance = (tiles[i].center - viewerPosition).sqrMagnitude;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = i;
                }
            }
            if (best < 0)
            {
                break;
            }
            m_batchedMeshes[tiles[best].index] = BuildChunk(tiles[best]);
            built.Add(tiles[best].index);
        }
        if (built.Count > 0)
        {
            OnTango3DReconstructionGridIndicesDirty(built);
        }
    }

    private MeshBatcher BuildChunk(RoomTile tile)
    {
        Material material = null;
        MeshRenderer ownRenderer = GetComponent<MeshRenderer>();
        if (ownRenderer != null)
        {
            material = ownRenderer.sharedMaterial;
        }
        else
        {
            foreach (MeshBatcher other in m_batchedMeshes.Values)
            {
                if (other.m_renderer != null)
                {
                    material = other.m_renderer.sharedMaterial;
                    break;
                }
            }
        }

        GameObject chunk = new GameObject(string.Format("Chunk {0},{1},{2}", tile.index.x, tile.index.y, tile.index.z));
        chunk.layer = LayerMask.NameToLayer("Terrain");
        chunk.transform.SetParent(transform, false);
        chunk.transform.position = tile.center;
        chunk.transform.rotation = Quaternion.identity;

        MeshBatcher batcher = new MeshBatcher();
        batcher.m_gameObject = chunk;
        batcher.m_collider = chunk.AddComponent<BoxCollider>();
        batcher.m_collider.size = tile.size;
        batcher.m_collider.m_hostSurfaceNormal = kSurfaceNormals[tile.index.z];
        batcher.m_renderer = chunk.AddComponent<MeshRenderer>();
        if (material != null)
        {
            batcher.m_renderer.sharedMaterial = material;
        }
        return batcher;
    }

    /// <summary>The room's floor and wall tiles (kept until the room changes).</summary>
    public static List<RoomTile> GetRoomTiles()
    {
        if (s_roomTiles != null)
        {
            return s_roomTiles;
        }
        List<RoomTile> tiles = new List<RoomTile>();
        Vector3 min = s_hostRoom.min;
        Vector3 max = s_hostRoom.max;
        float half = kThickness * 0.5f;

        // Floor (surface 0): columns along x, rows along z; top face at min.y.
        AddTiles(tiles, 0, min.x, max.x, min.z, max.z, delegate(float u, float v, float du, float dv)
        {
            return new Vector3[] { new Vector3(u, min.y - half, v), new Vector3(du, kThickness, dv) };
        });
        // Walls at min.x and max.x (surfaces 1, 2): columns along z, rows along y.
        AddTiles(tiles, 1, min.z, max.z, min.y, max.y, delegate(float u, float v, float du, float dv)
        {
            return new Vector3[] { new Vector3(min.x - half, v, u), new Vector3(kThickness, dv, du) };
        });
        AddTiles(tiles, 2, min.z, max.z, min.y, max.y, delegate(float u, float v, float du, float dv)
        {
            return new Vector3[] { new Vector3(max.x + half, v, u), new Vector3(kThickness, dv, du) };
        });
        // Walls at min.z and max.z (surfaces 3, 4): columns along x, rows along y.
        AddTiles(tiles, 3, min.x, max.x, min.y, max.y, delegate(float u, float v, float du, float dv)
        {
            return new Vector3[] { new Vector3(u, v, min.z - half), new Vector3(du, dv, kThickness) };
        });
        AddTiles(tiles, 4, min.x, max.x, min.y, max.y, delegate(float u, float v, float du, float dv)
        {
            return new Vector3[] { new Vector3(u, v, max.z + half), new Vector3(du, dv, kThickness) };
        });
        s_roomTiles = tiles;
        return tiles;
    }

    private delegate Vector3[] TilePlacer(float u, float v, float du, float dv);

    /// <summary>Cuts [u0,u1] x [v0,v1] into tiles of at most kTileSize; place gives each tile's centre and size.</summary>
    private static void AddTiles(List<RoomTile> tiles, int surface, float u0, float u1, float v0, float v1, TilePlacer place)
    {
        int column = 0;
        for (float u = u0; u < u1 - 0.001f; u += kTileSize, column++)
        {
            float du = Mathf.Min(kTileSize, u1 - u);
            int row = 0;
            for (float v = v0; v < v1 - 0.001f; v += kTileSize, row++)
            {
                float dv = Mathf.Min(kTileSize, v1 - v);
                Vector3[] placed = place(u + du * 0.5f, v + dv * 0.5f, du, dv);
                RoomTile tile;
                tile.index = new Tango3DReconstruction.GridIndex(column, row, surface);
                tile.center = placed[0];
                tile.size = placed[1];
                tiles.Add(tile);
            }
        }
    }

    /// <summary>Host: the room that the phone scans (floor at room.min.y). Chunks already built stay until Clear.</summary>
    public static void HostSetRoom(Bounds room)
    {
        s_hostRoom = room;
        s_roomTiles = null;
    }

    /// <summary>Back to the default room (EngineLoop reset).</summary>
    public static void HostReset()
    {
        HostSetRoom(kDefaultHostRoom);
    }
}

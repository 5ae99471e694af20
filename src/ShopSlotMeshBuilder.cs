/*
 * Builds and caches procedural meshes for shop slots, one set per rarity: a colored base quad, a
 * cover of thin spokes, and radial wedges for locked and unlocked parts sized to the rarity's part
 * count. The static constructor sizes the arrays by the number of Rarity values and builds
 * everything. The getters index the arrays by the rarity cast to int, so rarity values must run
 * from 0 upward without gaps. RebuildMeshes stores new Mesh objects in the arrays, so slots
 * holding earlier meshes keep them. The builders share the MeshBuilder singleton, cleared at the
 * start of each build, and static scratch arrays for one quad.
 */
using System;
using UnityEngine;

public static class ShopSlotMeshBuilder
{
    /// <summary>
    /// Indexed by (int)Rarity.
    /// </summary>
    private static readonly Mesh[] SlotBases;
    private static readonly Mesh[] SlotCovers;

    private static readonly Mesh[] LockedSlotParts;
    private static readonly Mesh[] UnlockedSlotParts;

    //might break in async mode
    private static readonly Vector3[] Verts = new Vector3[4];
    /// <summary>
    /// Quad scratch buffers reused by both builders; each build writes every entry it relies on
    /// before adding a quad.
    /// </summary>
    private static readonly Vector3[] Uvs = new Vector3[4];
    private static readonly Color[] Colors = new Color[4];

    static ShopSlotMeshBuilder()
    {
        int rarityCount = Enum.GetValues(typeof(CosmeticItem.Rarity)).Length;
        SlotBases = new Mesh[rarityCount];
        SlotCovers = new Mesh[rarityCount];
        LockedSlotParts = new Mesh[rarityCount];
        UnlockedSlotParts = new Mesh[rarityCount];
        RebuildMeshes();
    }

    public static void RebuildMeshes()
    {
        for (int i = 0; i < SlotBases.Length; i++)
        {
            CosmeticItem.Rarity rarity = (CosmeticItem.Rarity)i;
            int neededParts = CosmeticItem.PartsPerRarity(rarity);
            // Each part is 1/N of a turn, e.g. 4 parts give 0.25; rarities with no parts get a
            // full turn.
            float partSize = neededParts == 0 ? 1f : (1f / neededParts);

            Color lockedColor = CosmeticItem.Colors.GetRarityColor(rarity, false);
            Color unlockedColor = CosmeticItem.Colors.GetRarityColor(rarity, true);

            SlotBases[i] = BuildSlotBase(unlockedColor);
            // The cover's spokes use the same angles as the part boundaries; with zero parts its
            // loop never runs and the cover is empty.
            SlotCovers[i] = BuildSlotCover(neededParts, unlockedColor);
            // Locked parts are translucent black (alpha 0.6). Unlocked parts take GetRarityColor
            // with false, while the base and cover take it with true.
            LockedSlotParts[i] = BuildRadialMesh(partSize, new Color(0f, 0f, 0f, 0.6f));
            UnlockedSlotParts[i] = BuildRadialMesh(partSize, lockedColor);
        }
    }

    public static Mesh GetSlotBase(CosmeticItem.Rarity rarity)
    {
        return SlotBases[(int)rarity];
    }

    public static Mesh GetSlotCover(CosmeticItem.Rarity rarity)
    {
        return SlotCovers[(int)rarity];
    }

    public static Mesh GetLockedSlotPart(CosmeticItem.Rarity rarity)
    {
        return LockedSlotParts[(int)rarity];
    }

    public static Mesh GetUnlockedSlotPart(CosmeticItem.Rarity rarity)
    {
        return UnlockedSlotParts[(int)rarity];
    }

    #region Builders

    /// <summary>
    /// Splits a unit quad centered on the origin into four quadrants and cuts each one, so together
    /// they fill fillAmount of a turn clockwise from 12 o'clock. The fill reaches the quad's square
    /// edges rather than a circle. Quadrants fill in the order upper right, lower right, lower
    /// left, upper left.
    /// </summary>
    private static Mesh BuildRadialMesh(float fillAmount, Color color)
    {
        MeshBuilder meshBuilder = MeshBuilder.Instance;
        meshBuilder.Clear();

        Vector4 posCorners = new Vector4(-0.5f, -0.5f, 0.5f, 0.5f);
        Vector4 uvCorners = new Vector4(0f, 0f, 1f, 1f);
        float uvXmin = uvCorners.x;
        float uvYmin = uvCorners.y;
        float uvXmax = uvCorners.z;
        float uvYmax = uvCorners.w;

        for (int v = 0; v < 4; v++)
        {
            Verts[v].z = 0f;
            Colors[v] = color;
        }

        // Quadrant i is 0 lower left, 1 upper left, 2 upper right, 3 lower right, picked through
        // the half-ranges fx and fy.
        for (int i = 0; i < 4; ++i)
        {
            float fx0, fx1;
            if (i < 2)
            {
                fx0 = 0;
                fx1 = 0.5f;
            }
            else
            {
                fx0 = 0.5f;
                fx1 = 1;
            }

            float fy0, fy1;
            if (i == 0 || i == 3)
            {
                fy0 = 0f;
                fy1 = 0.5f;
            }
            else
            {
                fy0 = 0.5f;
                fy1 = 1;
            }

            // Vertices go lower left, upper left, upper right, lower right, and the UVs follow the
            // same pattern over 0..1.
            Verts[0].x = Mathf.Lerp(posCorners.x, posCorners.z, fx0);
            Verts[1].x = Verts[0].x;
            Verts[2].x = Mathf.Lerp(posCorners.x, posCorners.z, fx1);
            Verts[3].x = Verts[2].x;
            Verts[0].y = Mathf.Lerp(posCorners.y, posCorners.w, fy0);
            Verts[1].y = Mathf.Lerp(posCorners.y, posCorners.w, fy1);
            Verts[2].y = Verts[1].y;
            Verts[3].y = Verts[0].y;

            Uvs[0].x = Mathf.Lerp(uvXmin, uvXmax, fx0);
            Uvs[1].x = Uvs[0].x;
            Uvs[2].x = Mathf.Lerp(uvXmin, uvXmax, fx1);
            Uvs[3].x = Uvs[2].x;
            Uvs[0].y = Mathf.Lerp(uvYmin, uvYmax, fy0);
            Uvs[1].y = Mathf.Lerp(uvYmin, uvYmax, fy1);
            Uvs[2].y = Uvs[1].y;
            Uvs[3].y = Uvs[0].y;

            // (i+2)%4 is both the quadrant's place in the fill order and the index of its vertex
            // at the center. With fillAmount 0.25, upper right gets 1 and is drawn whole, lower
            // right gets 0, and the others go negative, so only that quadrant is added. With
            // 0.125, upper right gets 0.5, a 45-degree cut.
            float amount = (fillAmount * 4f) - ((i + 2) % 4);
            // Quadrants with no share are skipped entirely.
            if (RadialCut(Verts, Uvs, Mathf.Clamp01(amount), true, (i + 2) % 4))
            {
                meshBuilder.AddQuad(Verts, Uvs, Colors);
            }
        }

        Mesh mesh = new Mesh();
        meshBuilder.PopulateMesh(mesh);
        return mesh;
    }

    /// <summary>
    /// Adjust the specified quad, making it be radially filled instead.
    /// </summary>
    /// <param name="xy">Quad vertices</param>
    /// <param name="uv">Quad UVs</param>
    /// <param name="fill">Between 0 and 1 representing the radius.</param>
    /// <param name="invert">Invert the fill direction</param>
    /// <param name="corner">Starting corner</param>
    private static bool RadialCut(Vector3[] xy, Vector3[] uv, float fill, bool invert, int corner)
    {
        // Under 0.001 the quadrant is dropped. Odd corners flip invert, so from BuildRadialMesh
        // only the lower-right and upper-left quadrants run non-inverted and can return early when
        // full. Otherwise fill maps to 0..90 degrees, reversed when inverted: 0.5 gives 45
        // degrees, with cos and sin about 0.707. Positions and UVs get the same cut, so the
        // texture stays aligned.
        if (fill < 0.001f)
            return false;

        if ((corner & 1) == 1) invert = !invert;

        if (!invert && fill > 0.999f)
            return true;

        // Convert 0-1 value into 0 to 90 degrees angle in radians
        float angle = Mathf.Clamp01(fill);
        if (invert) angle = 1f - angle;
        angle *= 90f * Mathf.Deg2Rad;

        // Calculate the cos and sin of the angle
        float cos = Mathf.Cos(angle);
        float sin = Mathf.Sin(angle);

        RadialCut(xy, cos, sin, invert, corner);
        RadialCut(uv, cos, sin, invert, corner);
        return true;
    }

    /// <summary>
    /// Adjust the specified quad, making it be radially filled instead.
    /// </summary>
    private static void RadialCut(Vector3[] xy, float cos, float sin, bool invert, int corner)
    {
        // i0 is the vertex at the pie's center and i2 the opposite corner. The larger of cos and
        // sin is scaled to 1, so the other becomes the point where the ray meets the square's
        // edge; e.g. 30 degrees gives 0.5/0.866 = 0.577. Vertices then slide along edges by
        // lerping from i0 toward i2, collapsing the quad into the wedge. Equal values set both to
        // 1.
        int i0 = corner;
        int i1 = (corner + 1) % 4;
        int i2 = (corner + 2) % 4;
        int i3 = (corner + 3) % 4;

        if ((corner & 1) == 1)
        {
            if (sin > cos)
            {
                cos /= sin;
                sin = 1f;

                if (invert)
                {
                    xy[i1].x = Mathf.Lerp(xy[i0].x, xy[i2].x, cos);
                    xy[i2].x = xy[i1].x;
                }
            }
            else if (cos > sin)
            {
                sin /= cos;
                cos = 1f;

                if (!invert)
                {
                    xy[i2].y = Mathf.Lerp(xy[i0].y, xy[i2].y, sin);
                    xy[i3].y = xy[i2].y;
                }
            }
            else
            {
                cos = 1f;
                sin = 1f;
            }

            if (!invert) xy[i3].x = Mathf.Lerp(xy[i0].x, xy[i2].x, cos);
            else xy[i1].y = Mathf.Lerp(xy[i0].y, xy[i2].y, sin);
        }
        else
        {
            if (cos > sin)
            {
                sin /= cos;
                cos = 1f;

                if (!invert)
                {
                    xy[i1].y = Mathf.Lerp(xy[i0].y, xy[i2].y, sin);
                    xy[i2].y = xy[i1].y;
                }
            }
            else if (sin > cos)
            {
                cos /= sin;
                sin = 1f;

                if (invert)
                {
                    xy[i2].x = Mathf.Lerp(xy[i0].x, xy[i2].x, cos);
                    xy[i3].x = xy[i2].x;
                }
            }
            else
            {
                cos = 1f;
                sin = 1f;
            }

            if (invert) xy[i3].y = Mathf.Lerp(xy[i0].y, xy[i2].y, sin);
            else xy[i1].x = Mathf.Lerp(xy[i0].x, xy[i2].x, cos);
        }
    }

    /// <summary>
    /// Unit quad centered on the origin with one vertex color; its triangles run clockwise when
    /// seen from the negative z side, which Unity draws as the front.
    /// </summary>
    private static Mesh BuildSlotBase(Color color)
    {
        Mesh mesh = new Mesh
        {
            vertices = new[] {
                new Vector3(-0.5f, -0.5f, 0f),
                new Vector3(-0.5f, 0.5f, 0f),
                new Vector3(0.5f, -0.5f, 0f),
                new Vector3(0.5f, 0.5f, 0f)
            },

            triangles = new[] { 0, 1, 2, 1, 3, 2 },
            uv = new[] {
                new Vector2(0, 0),
                new Vector2(0, 1),
                new Vector2(1, 0),
                new Vector2(1, 1) },
            colors = new[] { color, color, color, color }
        };

        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    /// <summary>
    /// One spoke per part: a quad 0.06 wide and 1 long running out from the origin, rotated about z
    /// by 360/N times i. Spoke 0 points up, so 4 parts give spokes pointing up, left, down and
    /// right.
    /// </summary>
    private static Mesh BuildSlotCover(int parts, Color color)
    {
        MeshBuilder meshBuilder = MeshBuilder.Instance;
        meshBuilder.Clear();

        const float width = 0.03f;

        float slotAngle = 360f / parts;

        // UVs are rewritten here because BuildRadialMesh leaves cut values in the scratch array.
        Uvs[0] = new Vector2(0f, 0f);
        Uvs[1] = new Vector2(0f, 1f);
        Uvs[2] = new Vector2(1f, 1f);
        Uvs[3] = new Vector2(1f, 0f);

        for (int i = 0; i < 4; i++)
        {
            Colors[i] = color;
        }

        for (int i = 0; i < parts; ++i)
        {
            Quaternion rotation = Quaternion.Euler(new Vector3(0f, 0f, i * slotAngle));
            // Offset perpendicular to the spoke, giving 0.03 on either side of its center line.
            Vector3 center = rotation * Vector3.right * width;
            Vector3 up = rotation * Vector3.up;
            Verts[0] = -center;
            Verts[1] = -center + up;
            Verts[2] = center + up;
            Verts[3] = center;

            meshBuilder.AddQuad(Verts, Uvs, Colors);
        }

        Mesh mesh = new Mesh();
        meshBuilder.PopulateMesh(mesh);
        return mesh;
    }

    #endregion
}

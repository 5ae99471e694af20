/*
 * Accumulates vertex positions, normals, UVs, colours and triangle indices in parallel lists, then
 * writes them into a Unity Mesh with PopulateMesh. A shared instance is created on first access,
 * but the constructor is public, so separate builders can also exist. Callers Clear or LoadMesh,
 * append vertices, triangles or quads, then populate; the lists keep their contents until cleared.
 * The triangle and quad helpers give each face its own vertices with a flat normal from the cross
 * product of its edges, so faces built by them share no vertices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MeshBuilder
{
    static MeshBuilder _instance;
    public static MeshBuilder Instance
    {
        get
        {
            return _instance ?? (_instance = new MeshBuilder());
        }
    }

    readonly List<Vector3> verticesList;
    readonly List<Vector3> normalsList;
    readonly List<Vector2> uvsList;
    readonly List<Color> colorsList;
    readonly List<int> trianglesList;

    /// <summary>
    /// This is the index the next added vertex will get, which AddTriangle indices are counted
    /// against.
    /// </summary>
    public int VerticesCount
    {
        get
        {
            return verticesList.Count;
        }
    }

    public MeshBuilder()
    {
        verticesList = new List<Vector3>();
        normalsList = new List<Vector3>();
        uvsList = new List<Vector2>();
        colorsList = new List<Color>();
        trianglesList = new List<int>();
    }

    public void Clear()
    {
        verticesList.Clear();
        normalsList.Clear();
        uvsList.Clear();
        colorsList.Clear();
        trianglesList.Clear();
    }

    public void LoadMesh(Mesh mesh)
    {
        Clear();

        verticesList.AddRange(mesh.vertices);
        normalsList.AddRange(mesh.normals);
        // Missing UVs or colours are padded with zero UVs or white so all four per-vertex lists
        // stay the same length.
        uvsList.AddRange(mesh.uv.Length > 0 ? mesh.uv : new Vector2[mesh.vertexCount]);
        colorsList.AddRange(mesh.colors.Length > 0 ? mesh.colors : System.Linq.Enumerable.Repeat(Color.white, mesh.vertexCount));
        trianglesList.AddRange(mesh.triangles);
    }

    /// <summary>
    /// Appends to all four per-vertex lists together to keep them index-aligned; no triangle is
    /// created.
    /// </summary>
    public void AddVertex(Vector3 position, Vector3 normal, Vector2 uv, Color color)
    {
        verticesList.Add(position);
        normalsList.Add(normal);
        uvsList.Add(uv);
        colorsList.Add(color);
    }

    /// <summary>
    /// Indices refer to vertices already added and are not checked.
    /// </summary>
    public void AddTriangle(int v0, int v1, int v2)
    {
        trianglesList.Add(v0);
        trianglesList.Add(v1);
        trianglesList.Add(v2);
    }

    public void AddTriangle(List<Vector3> positions, List<Vector2> uvs, List<Color> colors)
    {
        if (positions.Count != 3 || uvs.Count != 3 || colors.Count != 3)
        {
            throw new ArgumentException("Invalid number of vertices in triangle.");
        }

        // The normal is the normalized cross product of the first two edges, so a degenerate
        // triangle gets a zero normal.
        Vector3 normal = Vector3.Cross(positions[1] - positions[0], positions[2] - positions[0]).normalized;
        int firstVertIndex = VerticesCount;

        for (int i = 0; i < 3; i++)
        {
            AddVertex(positions[i], normal, uvs[i], colors[i]);
        }

        AddTriangle(firstVertIndex, firstVertIndex + 1, firstVertIndex + 2);
    }

    public void AddQuad(List<Vector3> positions, List<Vector2> uvs, List<Color> colors)
    {
        if (positions.Count != 4 || uvs.Count != 4 || colors.Count != 4)
        {
            throw new ArgumentException("Invalid number of vertices in quad.");
        }

        Vector3 normal = Vector3.Cross(positions[1] - positions[0], positions[2] - positions[0]).normalized;
        int firstVertIndex = VerticesCount;

        // The quad is split along the 0-2 diagonal into triangles (0,1,2) and (0,2,3), six
        // vertices in all; each half gets its own normal, so a non-planar quad shades as two flat
        // faces.
        for (int i = 0; i < 3; i++)
        {
            AddVertex(positions[i], normal, uvs[i], colors[i]);
        }
        AddTriangle(firstVertIndex, firstVertIndex + 1, firstVertIndex + 2);

        normal = Vector3.Cross(positions[2] - positions[0], positions[3] - positions[0]).normalized;

        firstVertIndex = VerticesCount;
        AddVertex(positions[0], normal, uvs[0], colors[0]);
        AddVertex(positions[2], normal, uvs[2], colors[2]);
        AddVertex(positions[3], normal, uvs[3], colors[3]);
        AddTriangle(firstVertIndex, firstVertIndex + 1, firstVertIndex + 2);    
    }

    /// <summary>
    /// This uses the same split as the list overload; the Vector3 UVs lose their z value when
    /// passed on as Vector2.
    /// </summary>
    public void AddQuad(Vector3[] positions, Vector3[] uvs, Color[] colors)
    {
        if (positions.Length != 4 || uvs.Length != 4 || colors.Length != 4)
        {
            throw new ArgumentException("Invalid number of vertices in quad.");
        }

        Vector3 normal = Vector3.Cross(positions[1] - positions[0], positions[2] - positions[0]).normalized;
        int firstVertIndex = VerticesCount;

        for(int i = 0; i < 3; i++)
        {
            AddVertex(positions[i], normal, uvs[i], colors[i]);
        }
        AddTriangle(firstVertIndex, firstVertIndex + 1, firstVertIndex + 2);

        normal = Vector3.Cross(positions[2] - positions[0], positions[3] - positions[0]).normalized;

        firstVertIndex = VerticesCount;
        AddVertex(positions[0], normal, uvs[0], colors[0]);
        AddVertex(positions[2], normal, uvs[2], colors[2]);
        AddVertex(positions[3], normal, uvs[3], colors[3]);
        AddTriangle(firstVertIndex, firstVertIndex + 1, firstVertIndex + 2);
    }

    public void AddQuad(List<Vector3> positions)
    {
        if (positions.Count != 4)
        {
            throw new ArgumentException("Invalid number of vertices in quad.");
        }

        Vector3 normal = Vector3.Cross(positions[1] - positions[0], positions[2] - positions[0]).normalized;
        int firstVertIndex = VerticesCount;

        for (int i = 0; i < 3; i++)
        {
            // This overload takes positions only, so UVs are zero and colours are white.
            AddVertex(positions[i], normal, Vector2.zero, Color.white);
        }
        AddTriangle(firstVertIndex, firstVertIndex + 1, firstVertIndex + 2);

        normal = Vector3.Cross(positions[2] - positions[0], positions[3] - positions[0]).normalized;

        firstVertIndex = VerticesCount;
        AddVertex(positions[0], normal, Vector2.zero, Color.white);
        AddVertex(positions[2], normal, Vector2.zero, Color.white);
        AddVertex(positions[3], normal, Vector2.zero, Color.white);
        AddTriangle(firstVertIndex, firstVertIndex + 1, firstVertIndex + 2);
    }

    public void PopulateMesh(Mesh mesh)
    {
        // Clearing first lets a mesh be refilled with a different vertex count; triangles go into
        // submesh 0 and bounds are recomputed.
        mesh.Clear();
        mesh.SetVertices(verticesList);
        mesh.SetNormals(normalsList);
        mesh.SetUVs(0, uvsList);
        mesh.SetColors(colorsList);
        mesh.SetTriangles(trianglesList, 0);
        mesh.RecalculateBounds();
    }
}

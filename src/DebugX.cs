/*
 * Static helpers that draw wireframe shapes as Debug.DrawLine segments for visual debugging.
 * DrawRect(Rect) converts its rect to a centre and size and hands off to the Vector3 overload,
 * while DrawCube and DrawPoint build their own vertex arrays.
 */
using UnityEngine;

public class DebugX : MonoBehaviour
{
    /// <summary>
    /// The twelve edges: the +z face, the -z face and the four that join them.
    /// </summary>
    public static void DrawCube(Vector3 pos, Color col, Vector3 scale)
    {
        // Half-extents: each corner is pos plus or minus these on every axis, so scale (2,4,6)
        // puts corners at pos ± (1,2,3). Indices 0 to 3 form the +z face and 4 to 7 the -z face,
        // in the same winding order.
        var f = scale*0.5f;
        var p = new[]
        {
            pos + new Vector3(f.x, f.y, f.z),
            pos + new Vector3(-f.x, f.y, f.z),
            pos + new Vector3(-f.x, -f.y, f.z),
            pos + new Vector3(f.x, -f.y, f.z),
            pos + new Vector3(f.x, f.y, -f.z),
            pos + new Vector3(-f.x, f.y, -f.z),
            pos + new Vector3(-f.x, -f.y, -f.z),
            pos + new Vector3(f.x, -f.y, -f.z),
        };
        Debug.DrawLine(p[0], p[1], col);
        Debug.DrawLine(p[1], p[2], col);
        Debug.DrawLine(p[2], p[3], col);
        Debug.DrawLine(p[3], p[0], col);
        Debug.DrawLine(p[4], p[5], col);
        Debug.DrawLine(p[5], p[6], col);
        Debug.DrawLine(p[6], p[7], col);
        Debug.DrawLine(p[7], p[4], col);
        // Joins each +z corner i to the -z corner i+4 directly behind it.
        Debug.DrawLine(p[0], p[4], col);
        Debug.DrawLine(p[1], p[5], col);
        Debug.DrawLine(p[2], p[6], col);
        Debug.DrawLine(p[3], p[7], col);
    }

    public static void DrawRect(Rect rect, Color col)
    {
        // Rect x and y are the minimum corner, so the centre is offset by half the size; e.g.
        // (10,20,4,6) becomes centre (12,23,0) and size (4,6,0), drawn flat at z = 0.
        var pos = new Vector3(rect.x +rect.width/2, rect.y + rect.height/2, 0);
        var scale = new Vector3(rect.width, rect.height , 0);
        DrawRect(pos, col, scale);
    }

    /// <summary>
    /// Draws the four corners at pos.z + scale.z/2, the front face of the DrawCube layout, so
    /// scale.z shifts the rectangle along z rather than giving it depth.
    /// </summary>
    public static void DrawRect(Vector3 pos, Color col, Vector3 scale)
    {
        var f = scale*0.5f;
        var p = new[]
        {
            pos + new Vector3(f.x, f.y, f.z),
            pos + new Vector3(-f.x, f.y, f.z),
            pos + new Vector3(-f.x, -f.y, f.z),
            pos + new Vector3(f.x, -f.y, f.z),
        };
        Debug.DrawLine(p[0], p[1], col);
        Debug.DrawLine(p[1], p[2], col);
        Debug.DrawLine(p[2], p[3], col);
        Debug.DrawLine(p[3], p[0], col);
    }

    /// <summary>
    /// Draws an octahedron: six tips at distance scale along ±y, ±x and ±z, three axis lines
    /// through pos, then twelve edges joining each ±y tip to the four x and z tips and each ±z tip
    /// to both x tips. Unlike the other helpers, these lines persist for duration seconds.
    /// </summary>
    public static void DrawPoint(Vector3 pos, Color col, float scale = 0.1f, float duration = 1)
    {
        var p = new[]
        {
            pos + Vector3.up*scale,
            pos - Vector3.up*scale,
            pos + Vector3.right*scale,
            pos - Vector3.right*scale,
            pos + Vector3.forward*scale,
            pos - Vector3.forward*scale
        };
        Debug.DrawLine(p[0], p[1], col, duration);
        Debug.DrawLine(p[2], p[3], col, duration);
        Debug.DrawLine(p[4], p[5], col, duration);
        Debug.DrawLine(p[0], p[2], col, duration);
        Debug.DrawLine(p[0], p[3], col, duration);
        Debug.DrawLine(p[0], p[4], col, duration);
        Debug.DrawLine(p[0], p[5], col, duration);
        Debug.DrawLine(p[1], p[2], col, duration);
        Debug.DrawLine(p[1], p[3], col, duration);
        Debug.DrawLine(p[1], p[4], col, duration);
        Debug.DrawLine(p[1], p[5], col, duration);
        Debug.DrawLine(p[4], p[2], col, duration);
        Debug.DrawLine(p[4], p[3], col, duration);
        Debug.DrawLine(p[5], p[2], col, duration);
        Debug.DrawLine(p[5], p[3], col, duration);
    }
}

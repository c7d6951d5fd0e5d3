// Stand-in for GoKit's GoSpline: a Catmull-Rom (or straight-line) path through its nodes, parameterised by chord length.
using System.Collections.Generic;
using UnityEngine;

public class GoSpline
{
    public List<Vector3> nodes;
    readonly bool _straight;
    bool _closed;
    float[] _distances;

    public GoSpline(Vector3[] nodes, bool useStraightLines = false)
    {
        this.nodes = new List<Vector3>(nodes);
        _straight = useStraightLines;
    }

    public void buildPath()
    {
        _distances = new float[nodes.Count];
        for (int i = 1; i < nodes.Count; i++)
            _distances[i] = _distances[i - 1] + Vector3.Distance(nodes[i - 1], nodes[i]);
    }

    public void closePath()
    {
        if (_closed || nodes.Count < 2) return;
        nodes.Add(nodes[0]);
        _closed = true;
        _distances = null;
    }

    public Vector3 getPointOnPath(float t)
    {
        int count = nodes.Count;
        if (count == 0) return Vector3.zero;
        if (_distances == null || _distances.Length != count) buildPath();
        float length = _distances[count - 1];
        if (count == 1 || length <= 0f) return nodes[0];
        float distance = Mathf.Clamp01(t) * length;
        int i = 0;
        while (i < count - 2 && distance > _distances[i + 1]) i++;
        float segment = _distances[i + 1] - _distances[i];
        float u = segment > 0f ? (distance - _distances[i]) / segment : 0f;
        Vector3 p1 = nodes[i], p2 = nodes[i + 1];
        if (_straight || count == 2) return p1 + (p2 - p1) * u;
        Vector3 p0 = i > 0 ? nodes[i - 1] : (_closed ? nodes[count - 2] : p1 * 2f - p2);
        Vector3 p3 = i + 2 < count ? nodes[i + 2] : (_closed ? nodes[1] : p2 * 2f - p1);
        float u2 = u * u, u3 = u2 * u;
        return (p1 * 2f + (p2 - p0) * u + (p0 * 2f - p1 * 5f + p2 * 4f - p3) * u2 + (p1 * 3f - p0 - p2 * 3f + p3) * u3) * 0.5f;
    }

    /// <summary>
    /// This draws nothing, whereas GoKit's drawGizmos draws the path with Unity's Gizmos.
    /// </summary>
    public void drawGizmos(float resolution) { }
}

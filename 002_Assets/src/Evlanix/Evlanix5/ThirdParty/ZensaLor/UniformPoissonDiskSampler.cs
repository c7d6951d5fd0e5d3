/*
 * Generates 2D points in a rectangle or circle with no two points closer than minimumDistance. A
 * grid whose cell diagonal equals minimumDistance keeps each neighbour check local. Starting from
 * one random point, it keeps picking an active point and trying pointsPerIteration candidates
 * around it, and retires the point when none fit. Positions and angles come from
 * UnityEngine.Random, so results follow Unity's random state. With maxPoints set, it stops at that
 * count and may reactivate an accepted point once for a second pass.
 */
using UnityEngine;
using System.Collections.Generic;
 
/// <summary>
/// Uniform Poisson Disk Sampler.
/// </summary>
public static class UniformPoissonDiskSampler
{
    struct Settings
    {
        public Vector2 TopLeft, LowerRight, Center, Dimensions;
        /// <summary>
        /// Null for rectangles; circles set it to the radius squared so distances are compared
        /// without a square root.
        /// </summary>
        public float? RejectionSqDistance;
        public float MinimumDistance, CellSize;
        public int GridWidth, GridHeight;
    }
 
    struct State
    {
        /// <summary>
        /// Grid holds the point stored in each cell or null; ActivePoints are still tried as
        /// centres; Points is the returned result.
        /// </summary>
        public Vector2?[,] Grid;
        public List<Vector2> ActivePoints, Points;
    }
 
    public const int DefaultPointsPerIteration = 30;
    private const float PI_TWO = 2.0F * Mathf.PI;
 
    private static readonly float SQUARE_ROOT_TWO = Mathf.Sqrt(2);
    /// <summary>
    /// Shared by all calls; noise input is the running seed from Sample.
    /// </summary>
    private static readonly Perlin _perlin = new Perlin();
    
    public static List<Vector2> SampleCircle(Vector2 center, float radius, float minimumDistance)
    {
        return SampleCircle(center, radius, minimumDistance, DefaultPointsPerIteration);
    }
    
    public static List<Vector2> SampleCircle(Vector2 center, float radius, float minimumDistance, int pointsPerIteration)
    {
        // A circle is sampled in its bounding square with a rejection radius; center (0,0) and
        // radius 5 give the square (-5,-5) to (5,5), and points farther than 5 from the center are
        // dropped.
        return Sample(center - new Vector2(radius, radius), center + new Vector2(radius, radius), radius, minimumDistance, pointsPerIteration);
    }
    
    public static List<Vector2> SampleRectangle(Vector2 topLeft, Vector2 lowerRight, float minimumDistance)
    {
        return SampleRectangle(topLeft,lowerRight,minimumDistance,DefaultPointsPerIteration);
    }
    
    public static List<Vector2> SampleRectangle(Vector2 topLeft, Vector2 lowerRight, float minimumDistance, int pointsPerIteration = DefaultPointsPerIteration, int? maxPoints = null)
    {
        return Sample(topLeft, lowerRight, null, minimumDistance, pointsPerIteration, maxPoints);
    }
 
    private static List<Vector2> Sample(Vector2 topLeft, Vector2 lowerRight, float? rejectionDistance, float minimumDistance, int pointsPerIteration, int? maxPoints = null)
    {
        var settings = new Settings
        {
            TopLeft = topLeft,
            LowerRight = lowerRight,
            Dimensions = lowerRight - topLeft,
            Center = (topLeft + lowerRight) / 2,
            CellSize = minimumDistance / SQUARE_ROOT_TWO,
            MinimumDistance = minimumDistance,
            RejectionSqDistance = rejectionDistance == null ? null : rejectionDistance * rejectionDistance
        };
        
        // Width 10 with cell size 0.7071 gives 14.14, truncated to 14, plus 1 for 15 columns; the
        // extra column keeps a point on the far edge, where Random.value is 1, inside the grid.
        settings.GridWidth = (int)(settings.Dimensions.x / settings.CellSize) + 1;
        settings.GridHeight = (int)(settings.Dimensions.y / settings.CellSize) + 1;
 
        var state = new State
        {
            Grid = new Vector2?[settings.GridWidth, settings.GridHeight],
            ActivePoints = new List<Vector2>(),
            Points = new List<Vector2>()
        };
 
        // Incremented for every candidate so each one reads a different noise value.
        int seed = 0;
 
        if (maxPoints != null)
        {
            AddFirstPoint(ref settings, ref state);
 
            var retry = true;
 
            var retries = 0;
 
            // retries is pre-incremented to 1 and 2 before failing at 3, so there are at most two
            // passes, and fewer once the point cap is met.
            while (state.Points.Count < maxPoints && ++retries < 3)
            {
                if (!retry)
                {
                    // From the second pass on, the active list is empty, so a random accepted
                    // point is made active again to keep growing from it.
                    var randomPointIndex = Random.Range(0, state.Points.Count);
                    var randomPoint = state.Points[randomPointIndex];
                    state.ActivePoints.Add(randomPoint);
                }
 
                retry = false;
 
                while (state.ActivePoints.Count != 0)
                {
                    var listIndex = Random.Range(0, state.ActivePoints.Count);
                    var point = state.ActivePoints[listIndex];
                    var found = false;
 
                    for (int k = 0; k < pointsPerIteration; k++)
                    {
                        found |= AddNextPoint(point, ref settings, ref state, seed++);
 
                        if (state.Points.Count >= maxPoints)
                        {
                            // The count only rises on a successful add, so found is already true
                            // here and the RemoveAt below is skipped on the emptied list.
                            state.ActivePoints.Clear();
 
                            break;
                        }
                    }
 
                    if (!found)
                    {
                        // No candidate fitted around this point, so it stops being a centre.
                        state.ActivePoints.RemoveAt(listIndex);
                    }
                }
            }
        }
        else
        {
            AddFirstPoint(ref settings, ref state);
 
            // Without a cap, runs until every active point has been retired.
            while (state.ActivePoints.Count != 0)
            {
                var listIndex = Random.Range(0, state.ActivePoints.Count);
                var point = state.ActivePoints[listIndex];
                var found = false;
 
                for (int k = 0; k < pointsPerIteration; k++)
                {
                    found |= AddNextPoint(point, ref settings, ref state, seed++);
                }
 
                if (!found)
                {
                    state.ActivePoints.RemoveAt(listIndex);
                }
            }
        }
 
        return state.Points;
    }
 
    static void AddFirstPoint(ref Settings settings, ref State state)
    {
        var found = false;
 
        // Rectangles accept the first try; circles retry until the point falls within the radius.
        while (!found)
        {
            var x = settings.TopLeft.x + settings.Dimensions.x * Random.value;
            var y = settings.TopLeft.y + settings.Dimensions.y * Random.value;
            var p = new Vector2(x, y);
 
            if (settings.RejectionSqDistance != null && DistanceSquared(settings.Center, p) > settings.RejectionSqDistance)
            {
                continue;
            }
 
            found = true;
 
            var index = Denormalize(p, settings.TopLeft, settings.CellSize);
 
            state.Grid[(int)index.x, (int)index.y] = p;
 
            state.ActivePoints.Add(p);
            state.Points.Add(p);
        }
    }
 
    static bool AddNextPoint(Vector2 point, ref Settings settings, ref State state, int seed)
    {
        var found = false;
        var q = GenerateRandomAround(point, settings.MinimumDistance, seed);
 
        if (q.x >= settings.TopLeft.x && q.x < settings.LowerRight.x &&
            q.y > settings.TopLeft.y && q.y < settings.LowerRight.y &&
            (settings.RejectionSqDistance == null || DistanceSquared(settings.Center, q) <= settings.RejectionSqDistance))
        {
            var qIndex = Denormalize(q, settings.TopLeft, settings.CellSize);
            var tooClose = false;
            // Cells are minimumDistance/√2 wide, so two cells span about 1.41 minimumDistance and
            // any point closer than minimumDistance lies in this 5×5 block, clamped to the grid.
            var xStart = Mathf.Max((int)qIndex.x - 2, 0);
            var xEnd = Mathf.Min((int)qIndex.x + 2, settings.GridWidth - 1);
            var yStart = Mathf.Max((int)qIndex.y - 2, 0);
            var yEnd = Mathf.Min((int)qIndex.y + 2, settings.GridHeight - 1);
 
            for (var x = xStart; x <= xEnd && !tooClose; x++)
            {
                for (var y = yStart; y <= yEnd && !tooClose; y++)
                {
                    if (state.Grid[x, y] != null && Vector2.Distance(state.Grid[x, y].Value, q) < settings.MinimumDistance)
                    {
                        tooClose = true;
                    }
                }
            }
 
            if (!tooClose)
            {
                found = true;
 
                state.ActivePoints.Add(q);
                state.Points.Add(q);
 
                state.Grid[(int)qIndex.x, (int)qIndex.y] = q;
            }
        }
        return found;
    }
 
    static Vector2 GenerateRandomAround(Vector2 center, float minimumDistance, int seed)
    {
        // The distance is twice minimumDistance plus minimumDistance scaled by the noise; with
        // minimumDistance 1 and noise 0.5 it is 2.5.
        float d = minimumDistance + minimumDistance + minimumDistance *
            _perlin.Noise(seed);
 
        // A uniform angle around the full circle sets the direction.
        float a = PI_TWO * Random.value;
        float x = d * Mathf.Sin(a);
        float y = d * Mathf.Cos(a);
 
        return new Vector2(center.x + x, center.y + y);
    }
 
    /// <summary>
    /// Truncates the offset from origin into cell column and row indices.
    /// </summary>
    static Vector2 Denormalize(Vector2 point, Vector2 origin, float cellSize)
    {
        return new Vector2(
            (int)((point.x - origin.x) / cellSize),
            (int)((point.y - origin.y) / cellSize));
    }
 
    static float DistanceSquared(Vector2 value1, Vector2 value2)
    {
        var x = value1.x - value2.x;
        var y = value1.y - value2.y;
 
        return x * x + y * y;  
    }
}

// Stand-in for UnityEngine.Physics: queries test collider world bounds (AABBs); Simulate fires trigger and collision-enter events when bounds meet.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        static readonly int[] s_IgnoredLayers = new int[32];
        static Dictionary<long, Pair> s_Pairs = new Dictionary<long, Pair>();

        class Pair { public Collider a, b; public bool trigger; }
        class Live { public Collider c; public Bounds b; public Rigidbody rb; public bool dynamic; }

        public static void IgnoreLayerCollision(int layer1, int layer2) { IgnoreLayerCollision(layer1, layer2, true); }
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            if ((uint)layer1 >= 32 || (uint)layer2 >= 32) { Debug.LogError("Layer numbers must be between 0 and 31"); return; }
            if (ignore) { s_IgnoredLayers[layer1] |= 1 << layer2; s_IgnoredLayers[layer2] |= 1 << layer1; }
            else { s_IgnoredLayers[layer1] &= ~(1 << layer2); s_IgnoredLayers[layer2] &= ~(1 << layer1); }
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return (uint)layer1 < 32 && (uint)layer2 < 32 && (s_IgnoredLayers[layer1] & (1 << layer2)) != 0; }

        public static bool Raycast(Vector3 origin, Vector3 direction) { return Raycast(origin, direction, Mathf.Infinity, DefaultRaycastLayers); }
        public static bool Raycast(Vector3 origin, Vector3 direction, float distance) { return Raycast(origin, direction, distance, DefaultRaycastLayers); }
        public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask) { RaycastHit h; return Raycast(origin, direction, out h, distance, layerMask); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) { return Raycast(origin, direction, out hitInfo, Mathf.Infinity, DefaultRaycastLayers); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance) { return Raycast(origin, direction, out hitInfo, distance, DefaultRaycastLayers); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
        {
            return First(Sweep(origin, direction, Vector3.zero, distance, layerMask, false), out hitInfo);
        }
        public static bool Raycast(Ray ray) { return Raycast(ray.origin, ray.direction); }
        public static bool Raycast(Ray ray, float distance) { return Raycast(ray.origin, ray.direction, distance); }
        public static bool Raycast(Ray ray, float distance, int layerMask) { return Raycast(ray.origin, ray.direction, distance, layerMask); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray.origin, ray.direction, out hitInfo); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { return Raycast(ray.origin, ray.direction, out hitInfo, distance); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask) { return Raycast(ray.origin, ray.direction, out hitInfo, distance, layerMask); }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layerMask)
        {
            return Sweep(origin, direction, Vector3.zero, distance, layerMask, true).ToArray();
        }
        public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask) { return RaycastAll(ray.origin, ray.direction, distance, layerMask); }

        public static bool Linecast(Vector3 start, Vector3 end) { return Linecast(start, end, DefaultRaycastLayers); }
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask) { RaycastHit h; return Linecast(start, end, out h, layerMask); }
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo) { return Linecast(start, end, out hitInfo, DefaultRaycastLayers); }
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
        {
            Vector3 d = end - start;
            return Raycast(start, d, out hitInfo, d.magnitude, layerMask);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
        {
            return First(Sweep(origin, direction, new Vector3(radius, radius, radius), distance, layerMask, false), out hitInfo);
        }
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float distance, int layerMask) { return SphereCast(ray.origin, radius, ray.direction, out hitInfo, distance, layerMask); }
        public static bool SphereCast(Ray ray, float radius, float distance) { return SphereCast(ray, radius, distance, DefaultRaycastLayers); }
        public static bool SphereCast(Ray ray, float radius, float distance, int layerMask) { RaycastHit h; return SphereCast(ray, radius, out h, distance, layerMask); }

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float distance) { return CapsuleCast(point1, point2, radius, direction, distance, DefaultRaycastLayers); }
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float distance, int layerMask) { RaycastHit h; return CapsuleCast(point1, point2, radius, direction, out h, distance, layerMask); }
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
        {
            return First(Sweep((point1 + point2) * 0.5f, direction, CapsuleGrow(point1, point2, radius), distance, layerMask, false), out hitInfo);
        }
        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float distance, int layerMask)
        {
            return Sweep((point1 + point2) * 0.5f, direction, CapsuleGrow(point1, point2, radius), distance, layerMask, true).ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius) { return OverlapSphere(position, radius, AllLayers); }
        /// <summary>
        /// Overlap is tested against each collider's axis-aligned bounding box, so a sphere near a
        /// box corner can match where Unity's exact shape test would not.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            List<Collider> result = new List<Collider>();
            foreach (Collider c in LiveColliders())
                if (InMask(c, layerMask) && (c.WorldBounds().ClosestPoint(position) - position).sqrMagnitude <= radius * radius) result.Add(c);
            return result.ToArray();
        }

        /// <summary>
        /// The capsule becomes a box around its midpoint: points (0,0,0) and (0,2,0) with radius
        /// 0.5 give half-extents (0.5, 1.5, 0.5), unlike Unity, which sweeps the true capsule.
        /// </summary>
        static Vector3 CapsuleGrow(Vector3 p1, Vector3 p2, float r)
        {
            Vector3 h = (p2 - p1) * 0.5f;
            return new Vector3(Mathf.Abs(h.x) + r, Mathf.Abs(h.y) + r, Mathf.Abs(h.z) + r);
        }

        static bool InMask(Collider c, int mask) { return ((1 << c.gameObject.layer) & mask) != 0; }

        static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            if (hits.Count == 0) return false;
            hitInfo = hits[0];
            return true;
        }

        /// <summary>
        /// In this stub every collider is treated as its world-space axis-aligned box, and sphere
        /// and capsule casts only widen that box before a ray test, so hits can differ from Unity's
        /// exact shapes.
        /// </summary>
        static List<RaycastHit> Sweep(Vector3 origin, Vector3 direction, Vector3 grow, float distance, int layerMask, bool all)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return hits;
            foreach (Collider c in LiveColliders())
            {
                if (!InMask(c, layerMask)) continue;
                Bounds b = c.WorldBounds();
                Bounds grown = b;
                grown.extents = b.extents + grow;
                RaycastHit hit;
                if (!RayHit(c, grown, origin, dir, distance, out hit)) continue;
                // For sphere and capsule casts the point is moved onto the unwidened box while the
                // distance stays that of the widened box; Unity reports where the swept shape
                // first touches the collider.
                if (grow != Vector3.zero) hit._point = b.ClosestPoint(hit._point);
                if (!all && hits.Count > 0) { if (hit._distance < hits[0]._distance) hits[0] = hit; }
                else hits.Add(hit);
            }
            // In this stub results are sorted nearest first, whereas Unity leaves the order of
            // RaycastAll results undefined.
            if (all) hits.Sort((x, y) => x._distance.CompareTo(y._distance));
            return hits;
        }

        internal static bool RayHit(Collider c, Bounds b, Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            dir = dir.normalized;
            Vector3 lo = b.min, hi = b.max, normal = Vector3.zero;
            float tEnter = float.NegativeInfinity, tExit = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(dir[i]) < 1E-9f)
                {
                    if (origin[i] < lo[i] || origin[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - origin[i]) / dir[i], t2 = (hi[i] - origin[i]) / dir[i];
                float sign = -1f;
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; sign = 1f; }
                if (t1 > tEnter) { tEnter = t1; normal = Vector3.zero; normal[i] = sign; }
                if (t2 < tExit) tExit = t2;
            }
            if (tEnter > tExit || tEnter < 0f || tEnter > maxDistance) return false;
            hit._collider = c;
            hit._distance = tEnter;
            hit._point = origin + dir * tEnter;
            hit._normal = normal;
            return true;
        }

        internal static List<Collider> LiveColliders()
        {
            List<Collider> live = new List<Collider>();
            List<Collider> all = Collider.s_All;
            for (int i = all.Count - 1; i >= 0; i--)
            {
                Collider c = all[i];
                if (c == null) { all.RemoveAt(i); continue; }
                if (c.IsLive) live.Add(c);
            }
            live.Reverse();
            return live;
        }

        internal static bool Interacts(Collider a, Collider b)
        {
            if (a.gameObject == b.gameObject || GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer)) return false;
            Rigidbody ra = a.attachedRigidbody;
            return ra == null || ra != b.attachedRigidbody;
        }

        /// <summary>
        /// Only OnTriggerEnter, OnTriggerExit and OnCollisionEnter are sent, judged from
        /// overlapping bounding boxes; Unity also sends OnTriggerStay, OnCollisionStay and
        /// OnCollisionExit.
        /// </summary>
        internal static void Simulate()
        {
            List<Live> live = new List<Live>();
            foreach (Collider c in LiveColliders())
            {
                Live l = new Live();
                l.c = c; l.b = c.WorldBounds(); l.rb = c.attachedRigidbody;
                l.dynamic = l.rb != null || c is CharacterController;
                live.Add(l);
            }
            Dictionary<long, Pair> now = new Dictionary<long, Pair>();
            List<Pair> entered = new List<Pair>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Live a = live[i], b = live[j];
                    if (!a.dynamic && !b.dynamic) continue;
                    bool trigger = a.c.isTrigger || b.c.isTrigger;
                    if (!trigger && !((a.rb != null && !a.rb.isKinematic) || (b.rb != null && !b.rb.isKinematic))) continue;
                    if (!a.b.Intersects(b.b) || !Interacts(a.c, b.c)) continue;
                    long key = Key(a.c, b.c);
                    Pair p;
                    if (!s_Pairs.TryGetValue(key, out p) || p.trigger != trigger)
                    {
                        p = new Pair();
                        p.a = a.c; p.b = b.c; p.trigger = trigger;
                        entered.Add(p);
                    }
                    now[key] = p;
                }
            }
            List<Pair> exited = new List<Pair>();
            foreach (KeyValuePair<long, Pair> kv in s_Pairs)
                if (!now.ContainsKey(kv.Key) && kv.Value.trigger && kv.Value.a.IsLive && kv.Value.b.IsLive) exited.Add(kv.Value);
            s_Pairs = now;
            foreach (Pair p in entered)
            {
                if (p.trigger) { Send(p.a, "OnTriggerEnter", p.b); Send(p.b, "OnTriggerEnter", p.a); }
                else { Send(p.a, "OnCollisionEnter", NewCollision(p.b, p.a)); Send(p.b, "OnCollisionEnter", NewCollision(p.a, p.b)); }
            }
            foreach (Pair p in exited) { Send(p.a, "OnTriggerExit", p.b); Send(p.b, "OnTriggerExit", p.a); }
        }

        internal static void Reset()
        {
            s_Pairs = new Dictionary<long, Pair>();
            for (int i = 0; i < 32; i++) s_IgnoredLayers[i] = 0;
        }

        static long Key(Collider a, Collider b)
        {
            long x = (uint)a.GetInstanceID(), y = (uint)b.GetInstanceID();
            return x < y ? (x << 32) | y : (y << 32) | x;
        }

        /// <summary>
        /// Only the other collider and the relative velocity are filled in; Unity's Collision also
        /// supplies contact points.
        /// </summary>
        static Collision NewCollision(Collider other, Collider self)
        {
            Collision c = new Collision();
            c._collider = other;
            Rigidbody ro = other.attachedRigidbody, rs = self.attachedRigidbody;
            c._relativeVelocity = (ro != null ? ro.velocity : Vector3.zero) - (rs != null ? rs.velocity : Vector3.zero);
            return c;
        }

        static void Send(Collider target, string message, object arg)
        {
            if (target == null || target.gameObject == null) return;
            target.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            Rigidbody rb = target.attachedRigidbody;
            if (rb != null && rb.gameObject != target.gameObject && rb.gameObject != null)
                rb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}

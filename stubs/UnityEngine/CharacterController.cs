// Stand-in for UnityEngine.CharacterController: Move shifts the transform and lands on non-trigger colliders below; nothing else blocks it.
// The hit's normal is the surface's: a box's upper face (tilted with the box), the top of any other collider's bounds.
namespace UnityEngine
{
    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        /// <summary>
        /// slopeLimit is only stored. Move never checks it, whereas Unity stops the controller from
        /// climbing slopes steeper than this.
        /// </summary>
        public float slopeLimit = 45f;
        public float stepOffset = 0.3f;
        public float skinWidth = 0.08f;
        public bool detectCollisions = true;

        bool _isGrounded;
        Vector3 _velocity;
        CollisionFlags _flags;

        public bool isGrounded { get { return _isGrounded; } }
        public Vector3 velocity { get { return _velocity; } }
        public CollisionFlags collisionFlags { get { return _flags; } }

        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 LocalSize(Vector3 scale) { return CapsuleCollider.CapsuleSize(radius, height, 1, scale); }

        public CollisionFlags Move(Vector3 motion)
        {
            Transform t = transform;
            Vector3 start = t.position;
            Bounds before = WorldBounds();
            t.position = start + motion;
            _flags = CollisionFlags.None;
            _isGrounded = false;
            Collider ground = null;
            float groundTop = 0f;
            if (motion.y <= 0f)
            {
                Bounds after = WorldBounds();
                float oldBottom = before.min.y, newBottom = after.min.y;
                foreach (Collider c in Physics.LiveColliders())
                {
                    if (c == this || c.isTrigger || !Physics.Interacts(this, c)) continue;
                    Bounds b = c.WorldBounds();
                    Vector3 lo = b.min, hi = b.max;
                    if (after.max.x <= lo.x || after.min.x >= hi.x || after.max.z <= lo.z || after.min.z >= hi.z) continue;
                    float top = hi.y;
                    if (top > oldBottom + Mathf.Max(stepOffset, 0.001f) || top < newBottom - 0.001f) continue;
                    if (ground == null || top > groundTop) { ground = c; groundTop = top; }
                }
            }
            if (ground != null)
            {
                Vector3 p = t.position;
                float lift = groundTop - WorldBounds().min.y;
                if (lift > 0f) { p.y += lift; t.position = p; }
                _isGrounded = true;
                _flags = CollisionFlags.Below;
            }
            Vector3 moved = t.position - start;
            _velocity = Time.deltaTime > 0f ? moved / Time.deltaTime : Vector3.zero;
            if (ground != null)
            {
                Vector3 wc = WorldBounds().center;
                ControllerColliderHit hit = new ControllerColliderHit();
                hit._controller = this;
                hit._collider = ground;
                hit._point = new Vector3(wc.x, groundTop, wc.z);
                hit._normal = ground is BoxCollider ? UpperFace(ground.transform) : Vector3.up;
                hit._moveDirection = motion.normalized;
                hit._moveLength = motion.magnitude;
                // Only the chosen ground collider is reported, once per Move, whereas Unity also
                // sends this message for contacts on the sides and above.
                gameObject.SendMessage("OnControllerColliderHit", hit, SendMessageOptions.DontRequireReceiver);
            }
            return _flags;
        }

        // The normal of a box's face that looks most upward.
        static Vector3 UpperFace(Transform box)
        {
            Vector3 best = Vector3.up;
            float bestY = -1f;
            foreach (Vector3 axis in new[] { box.right, box.up, box.forward })
            {
                Vector3 face = axis.y < 0f ? -axis : axis;
                if (face.y > bestY) { best = face; bestY = face.y; }
            }
            return best;
        }

        public bool SimpleMove(Vector3 speed)
        {
            Vector3 motion = new Vector3(speed.x, 0f, speed.z) * Time.deltaTime;
            motion.y = Physics.gravity.y * Time.deltaTime;
            Move(motion);
            return _isGrounded;
        }
    }

    public class ControllerColliderHit
    {
        internal CharacterController _controller;
        internal Collider _collider;
        internal Vector3 _point, _normal, _moveDirection;
        internal float _moveLength;

        public CharacterController controller { get { return _controller; } }
        public Collider collider { get { return _collider; } }
        public Rigidbody rigidbody { get { return _collider == null ? null : _collider.attachedRigidbody; } }
        public GameObject gameObject { get { return _collider == null ? null : _collider.gameObject; } }
        public Transform transform { get { return _collider == null ? null : _collider.transform; } }
        public Vector3 point { get { return _point; } }
        public Vector3 normal { get { return _normal; } }
        public Vector3 moveDirection { get { return _moveDirection; } }
        public float moveLength { get { return _moveLength; } }
    }

    [System.Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }
}

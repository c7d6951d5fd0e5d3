// Stand-in for UnityEngine.Rigidbody: state only (velocities, flags, forces recorded as velocity changes); no simulation.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool isKinematic;
        public bool useGravity = true;
        public bool freezeRotation;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        bool _sleeping;

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        /// <summary>
        /// Unlike Unity, which applies forces during the next physics step and ignores them on
        /// kinematic bodies, this stub changes velocity at once, even when isKinematic is set.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode) { velocity += Change(force, mode); }
        public void AddTorque(Vector3 torque) { AddTorque(torque, ForceMode.Force); }
        public void AddTorque(Vector3 torque, ForceMode mode) { angularVelocity += Change(torque, mode); }
        /// <summary>
        /// The transform moves immediately here, whereas Unity moves the body during the next
        /// physics step.
        /// </summary>
        public void MovePosition(Vector3 position) { transform.position = position; }
        public void Sleep() { _sleeping = true; }
        public void WakeUp() { _sleeping = false; }

        Vector3 Change(Vector3 v, ForceMode mode)
        {
            _sleeping = false;
            float m = mass > 0f ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Impulse: return v / m;
                case ForceMode.VelocityChange: return v;
                case ForceMode.Acceleration: return v * Time.fixedDeltaTime;
                default: return v * Time.fixedDeltaTime / m;
            }
        }
    }

    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public class PhysicMaterial : Object
    {
        public float dynamicFriction = 0.6f;
        public float staticFriction = 0.6f;
        public float bounciness;
        public PhysicMaterial() { }
        public PhysicMaterial(string name) { this.name = name; }
    }

    public struct RaycastHit
    {
        internal Vector3 _point, _normal;
        internal float _distance;
        internal Collider _collider;

        public Vector3 point { get { return _point; } set { _point = value; } }
        public Vector3 normal { get { return _normal; } set { _normal = value; } }
        public float distance { get { return _distance; } set { _distance = value; } }
        public Collider collider { get { return _collider; } }
        public Rigidbody rigidbody { get { return _collider == null ? null : _collider.attachedRigidbody; } }
        public Transform transform { get { return _collider == null ? null : _collider.transform; } }
    }

    public class Collision
    {
        internal Collider _collider;
        internal Vector3 _relativeVelocity;

        public Collider collider { get { return _collider; } }
        public GameObject gameObject { get { return _collider == null ? null : _collider.gameObject; } }
        public Transform transform { get { return _collider == null ? null : _collider.transform; } }
        public Rigidbody rigidbody { get { return _collider == null ? null : _collider.attachedRigidbody; } }
        public Vector3 relativeVelocity { get { return _relativeVelocity; } }
    }
}

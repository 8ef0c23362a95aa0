// Stand-ins for UnityEngine's colliders (headless): they answer ray tests with their box or sphere.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public PhysicMaterial material;

        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        // Tests the ray in the collider's own space against its local box.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            if (!enabled || !gameObject.activeInHierarchy) return false;
            float distance;
            Vector3 point;
            if (!LocalHit(ray, out point) || (distance = Vector3.Distance(ray.origin, point)) > maxDistance) return false;
            hitInfo.point = point;
            hitInfo.distance = distance;
            hitInfo.collider = this;
            hitInfo.transform = transform;
            return true;
        }

        protected virtual bool LocalHit(Ray ray, out Vector3 point) { point = Vector3.zero; return false; }

        protected bool BoxHit(Ray ray, Bounds localBox, out Vector3 point)
        {
            var o = transform.InverseTransformPoint(ray.origin);
            var d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            float t;
            point = Vector3.zero;
            if (!localBox.IntersectRay(new Ray(o, d), out t)) return false;
            point = transform.TransformPoint(o + d.normalized * t);
            return true;
        }

        protected Bounds WorldBox(Bounds local)
        {
            var b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
            var e = local.extents;
            for (int i = 0; i < 8; i++)
                b.Encapsulate(transform.TransformPoint(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public override Bounds bounds { get { return WorldBox(new Bounds(center, size)); } }
        protected override bool LocalHit(Ray ray, out Vector3 point) { return BoxHit(ray, new Bounds(center, size), out point); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        /// <summary>
        /// The box is the local cube around the sphere turned into world space, so it grows past
        /// the sphere when the object is rotated, whereas Unity's sphere bounds stay tight.
        /// </summary>
        public override Bounds bounds { get { return WorldBox(new Bounds(center, Vector3.one * radius * 2)); } }

        protected override bool LocalHit(Ray ray, out Vector3 point)
        {
            // The test runs in the collider's local space, so a non-uniform scale makes an
            // ellipsoid, whereas Unity scales the radius by the largest scale axis and keeps a
            // sphere.
            var o = transform.InverseTransformPoint(ray.origin) - center;
            var d = (transform.InverseTransformPoint(ray.origin + ray.direction) - transform.InverseTransformPoint(ray.origin)).normalized;
            float b = Vector3.Dot(o, d), c = Vector3.Dot(o, o) - radius * radius, disc = b * b - c;
            point = Vector3.zero;
            if (disc < 0) return false;
            float t = -b - Mathf.Sqrt(disc);
            if (t < 0) t = -b + Mathf.Sqrt(disc);
            if (t < 0) return false;
            point = transform.TransformPoint(center + o + d * t);
            return true;
        }
    }

    public class PhysicMaterial : Object { }

    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    // A body that moves its object by its velocity each frame; gravity pulls it when useGravity is set. A falling body
    // that has colliders comes to rest on the top of the first (non-trigger) collider it reaches from above.
    public class Rigidbody : MonoBehaviour
    {
        public Vector3 velocity;
        public float mass = 1f;
        public bool useGravity = true;
        public bool isKinematic;

        // A kinematic body takes no forces.
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.VelocityChange: velocity += force; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                default: velocity += force * Time.fixedDeltaTime / mass; break;
            }
        }
        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }

        /// <summary>
        /// Unlike Unity, where Rigidbody is a built-in component moved by the physics engine, here
        /// it is a MonoBehaviour whose own FixedUpdate adds a fixed gravity of -9.81 on y, moves by
        /// velocity and lands; no drag, rotation, bounce or sliding applies.
        /// </summary>
        void FixedUpdate()
        {
            if (isKinematic) return;
            if (useGravity) velocity += new Vector3(0, -9.81f, 0) * Time.fixedDeltaTime;
            transform.position += velocity * Time.fixedDeltaTime;
            Land();
        }

        // Resting contact, without bounce or sliding: the body's boxes overlap the collider's across, and its bottom
        // passed the collider's top in this step.
        void Land()
        {
            var own = GetComponentsInChildren<Collider>();
            if (velocity.y > 0 || own.Length == 0) return;
            var body = own[0].bounds;
            foreach (var c in own) body.Encapsulate(c.bounds);
            float fall = -velocity.y * Time.fixedDeltaTime, top = float.NegativeInfinity;
            foreach (var root in Engine.Roots())
                foreach (var c in root.GetComponentsInChildren<Collider>())
                {
                    var b = c.bounds;
                    if (c.isTrigger || !c.enabled || c.transform.IsChildOf(transform) || body.min.x >= b.max.x || body.max.x <= b.min.x
                        || body.min.z >= b.max.z || body.max.z <= b.min.z || body.min.y > b.max.y || body.min.y + fall + 1e-4f < b.max.y) continue;
                    top = Mathf.Max(top, b.max.y);
                }
            if (float.IsNegativeInfinity(top)) return;
            transform.position += new Vector3(0, top - body.min.y, 0);
            velocity = Vector3.zero;
        }
    }
}

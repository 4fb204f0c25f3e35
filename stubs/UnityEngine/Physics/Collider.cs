// Stand-in for UnityEngine.Collider, BoxCollider, SphereCollider, CapsuleCollider and Physics (Unity's physics module): no
// bodies are simulated; once a frame the engine finds the enabled colliders of active objects whose world boxes (axis-aligned
// bounds) overlap and, where one of the two is a trigger and their layers collide (the project's settings, read at the start
// from ProjectSettings/DynamicsManager.json beside the program, and Physics.IgnoreLayerCollision), sends
// OnTriggerEnter/OnTriggerStay/OnTriggerExit(Collider other) to both GameObjects, as Unity does (no Rigidbody is needed here).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        static readonly List<Collider> live = new List<Collider>();
        // The trigger pairs that overlapped last frame, by their instance ids.
        static Dictionary<(int, int), (Collider, Collider)> touching = new Dictionary<(int, int), (Collider, Collider)>();

        [SerializeField] bool enabledValue = true;
        [SerializeField] bool isTriggerValue;

        static Collider()
        {
            EngineLoop.EngineUpdate += FindTriggers;
        }

        protected Collider()
        {
            live.Add(this);
        }

        public bool enabled
        {
            get { return enabledValue; }
            set { enabledValue = value; }
        }

        public bool isTrigger
        {
            get { return isTriggerValue; }
            set { isTriggerValue = value; }
        }

        // The collider's box in its own space.
        internal virtual void LocalBox(out Vector3 center, out Vector3 size)
        {
            center = Vector3.zero;
            size = Vector3.zero;
        }

        // The world-space axis-aligned box around the collider.
        public Bounds bounds
        {
            get
            {
                LocalBox(out var c, out var s);
                var m = transform.localToWorldMatrix;
                var h = s * 0.5f;
                var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                for (var i = 0; i < 8; i++)
                {
                    var corner = new Vector3(c.x + ((i & 1) == 0 ? -h.x : h.x), c.y + ((i & 2) == 0 ? -h.y : h.y), c.z + ((i & 4) == 0 ? -h.z : h.z));
                    var p = m.MultiplyPoint3x4(corner);
                    min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                    max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        bool Active
        {
            get { return !isDestroyed && enabledValue && go != null && !go.isPrefabAsset && go.activeInHierarchy; }
        }

        static bool Overlap(Bounds a, Bounds b)
        {
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            return amin.x <= bmax.x && bmin.x <= amax.x && amin.y <= bmax.y && bmin.y <= amax.y && amin.z <= bmax.z && bmin.z <= amax.z;
        }

        // Once a frame: trigger pairs that began, go on and ended.
        static void FindTriggers()
        {
            live.RemoveAll(c => c == null);
            var active = live.Where(c => c.Active).ToArray();
            var boxes = active.Select(c => c.bounds).ToArray();
            var now = new Dictionary<(int, int), (Collider, Collider)>();
            for (var i = 0; i < active.Length; i++)
            {
                for (var j = i + 1; j < active.Length; j++)
                {
                    Collider a = active[i], b = active[j];
                    if (!a.isTriggerValue && !b.isTriggerValue) continue;
                    if (a.go == b.go || Physics.GetIgnoreLayerCollision(a.go.layer, b.go.layer)) continue;
                    if (!Overlap(boxes[i], boxes[j])) continue;
                    if (a.instanceId > b.instanceId) (a, b) = (b, a);
                    now[(a.instanceId, b.instanceId)] = (a, b);
                }
            }
            var before = touching;
            touching = now;
            foreach (var pair in now.OrderBy(p => p.Key))
            {
                Send(pair.Value, before.ContainsKey(pair.Key) ? "OnTriggerStay" : "OnTriggerEnter");
            }
            foreach (var pair in before.Where(p => !now.ContainsKey(p.Key)).ToArray())
            {
                if (pair.Value.Item1.Active && pair.Value.Item2.Active) Send(pair.Value, "OnTriggerExit");
            }
        }

        static void Send((Collider, Collider) pair, string message)
        {
            var (a, b) = pair;
            if (a == null || b == null || a.go == null || b.go == null) return;
            a.go.SendMessage(message, b, SendMessageOptions.DontRequireReceiver);
            if (a == null || b == null || b.go == null) return;
            b.go.SendMessage(message, a, SendMessageOptions.DontRequireReceiver);
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 centerValue;
        [SerializeField] Vector3 sizeValue = Vector3.one;

        public Vector3 center
        {
            get { return centerValue; }
            set { centerValue = value; }
        }

        public Vector3 size
        {
            get { return sizeValue; }
            set { sizeValue = value; }
        }

        internal override void LocalBox(out Vector3 c, out Vector3 s)
        {
            c = centerValue;
            s = sizeValue;
        }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] Vector3 centerValue;
        [SerializeField] float radiusValue = 0.5f;

        public Vector3 center
        {
            get { return centerValue; }
            set { centerValue = value; }
        }

        public float radius
        {
            get { return radiusValue; }
            set { radiusValue = value; }
        }

        internal override void LocalBox(out Vector3 c, out Vector3 s)
        {
            c = centerValue;
            // Unity scales a sphere's radius by the largest of the transform's three scale
            // factors, so the shape stays a sphere. Here the box is carried through the full
            // local-to-world matrix, so a non-uniform scale stretches the box along each axis on
            // its own.
            s = Vector3.one * (radiusValue * 2f);
        }
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] Vector3 centerValue;
        [SerializeField] float radiusValue = 0.5f;
        [SerializeField] float heightValue = 2f;
        // The axis of the capsule: 0 x, 1 y, 2 z.
        [SerializeField] int directionValue = 1;

        public Vector3 center
        {
            get { return centerValue; }
            set { centerValue = value; }
        }

        public float radius
        {
            get { return radiusValue; }
            set { radiusValue = value; }
        }

        public float height
        {
            get { return heightValue; }
            set { heightValue = value; }
        }

        public int direction
        {
            get { return directionValue; }
            set { directionValue = value; }
        }

        internal override void LocalBox(out Vector3 c, out Vector3 s)
        {
            c = centerValue;
            // Unity scales a capsule's radius by the larger of the two scale factors across its
            // axis, and its height by the scale along that axis. Here the whole box goes through
            // the matrix, so the two cross-axis sides can come out unequal.
            var d = radiusValue * 2f;
            var along = Math.Max(heightValue, d);
            s = new Vector3(directionValue == 0 ? along : d, directionValue == 1 ? along : d, directionValue == 2 ? along : d);
        }
    }

    public static class Physics
    {
        static readonly bool[,] ignored = new bool[32, 32];

        // Every layer collides with every other unless the settings or the code tell otherwise.
        public static void IgnoreLayerCollision(int layer1, int layer2)
        {
            IgnoreLayerCollision(layer1, layer2, true);
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) throw new ArgumentException("layer numbers must be between 0 and 31");
            ignored[layer1, layer2] = ignore;
            ignored[layer2, layer1] = ignore;
        }

        // The project's layer collision matrix as its settings give it: the pairs of layers, by name, that don't collide.
        internal static void LoadSettings()
        {
            Array.Clear(ignored, 0, ignored.Length);
            var settings = Newtonsoft.Json.Linq.JObject.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "DynamicsManager.json")));
            foreach (var pair in settings["ignoredLayerCollisions"])
            {
                IgnoreLayerCollision(LayerMask.NameToLayer((string)pair[0]), LayerMask.NameToLayer((string)pair[1]));
            }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) return false;
            return ignored[layer1, layer2];
        }
    }
}

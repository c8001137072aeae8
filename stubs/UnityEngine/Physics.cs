// Stand-in for the Unity engine (not the engine): collider shapes placed in world space by their
// transforms, the ray, sphere and overlap queries, and the character controller. There are no
// rigid bodies.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>There are no trigger colliders here, so every choice queries the same colliders.</summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider ? collider.transform : null;
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        int placedAt = -1;
        internal Bounds box;
        /// <summary>
        /// A disabled collider, or one on an inactive object, still gets its full placed box here.
        /// Unity gives an empty box in that case.
        /// </summary>
        public Bounds bounds { get { Prepare(); return box; } }
        internal void Prepare() { if (placedAt == Transform.epoch) return; Place(); placedAt = Transform.epoch; }
        internal void Moved() => placedAt = -1;
        /// <summary>Works out the world-space shape and its bounding box.</summary>
        internal abstract void Place();
        /// <summary>Where a sphere of radius r moving from o along the unit d first touches the shape; a start inside does not count.</summary>
        internal abstract bool Cast(Vector3 o, Vector3 d, float r, float max, out float t, out Vector3 normal);
        /// <summary>The point of the shape nearest to p; p itself when p lies inside.</summary>
        public abstract Vector3 ClosestPoint(Vector3 p);
        /// <summary>Distance from p to the shape's surface, 0 inside.</summary>
        internal float Distance(Vector3 p) => (p - ClosestPoint(p)).magnitude;
    }

    /// <summary>A segment swept by a radius: spheres and capsules, and so also character controllers.</summary>
    public abstract class RoundCollider : Collider
    {
        internal Vector3 a, b; internal float radius0;
        internal void SetShape(Vector3 a, Vector3 b, float radius)
        {
            this.a = a; this.b = b; radius0 = radius;
            box = new Bounds((a + b) * .5f, Vector3.zero); box.Encapsulate(Vector3.Min(a, b) - Vector3.one * radius); box.Encapsulate(Vector3.Max(a, b) + Vector3.one * radius);
        }
        internal Vector3 Closest(Vector3 p)
        {
            var ab = b - a; float l = Vector3.Dot(ab, ab);
            return l < 1e-10f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }
        public override Vector3 ClosestPoint(Vector3 p) { Prepare(); var c = Closest(p); var d = p - c; return d.magnitude <= radius0 ? p : c + d.normalized * radius0; }
        internal override bool Cast(Vector3 o, Vector3 d, float r, float max, out float t, out Vector3 normal)
        {
            Prepare(); float R = radius0 + r; t = 0; normal = Vector3.zero;
            if ((o - Closest(o)).sqrMagnitude <= R * R) return false;
            float best = float.MaxValue;
            var ba = b - a; var oa = o - a; float baba = Vector3.Dot(ba, ba);
            if (baba > 1e-10f)
            {
                float bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa), rdoa = Vector3.Dot(d, oa), oaoa = Vector3.Dot(oa, oa);
                float A = baba - bard * bard, B = baba * rdoa - baoa * bard, C = baba * oaoa - baoa * baoa - R * R * baba, h = B * B - A * C;
                if (A > 1e-8f && h >= 0)
                {
                    float body = (-B - Mathf.Sqrt(h)) / A, y = baoa + body * bard;
                    if (body >= 0 && y > 0 && y < baba) best = body;
                }
            }
            foreach (var end in new[] { a, b })
            {
                var oc = o - end; float B = Vector3.Dot(d, oc), C = Vector3.Dot(oc, oc) - R * R, h = B * B - C;
                if (h >= 0) { float cap = -B - Mathf.Sqrt(h); if (cap >= 0 && cap < best) best = cap; }
            }
            if (best > max) return false;
            t = best; var at = o + d * t; normal = (at - Closest(at)).normalized;
            return true;
        }
    }

    public sealed class SphereCollider : RoundCollider
    {
        public Vector3 center; float r = .5f;
        public float radius { get => r; set { r = value; Moved(); } }
        internal override void Place()
        {
            var s = transform.lossyScale; var p = transform.TransformPoint(center);
            SetShape(p, p, r * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }
    }

    public sealed class CapsuleCollider : RoundCollider
    {
        public Vector3 center; public float radius = .5f, height = 2; public int direction = 1;
        internal override void Place()
        {
            var s = transform.lossyScale; var axis = new Vector3(direction == 0 ? 1 : 0, direction == 1 ? 1 : 0, direction == 2 ? 1 : 0);
            float along = Mathf.Abs(s[direction]), across = Mathf.Max(Mathf.Abs(s[(direction + 1) % 3]), Mathf.Abs(s[(direction + 2) % 3]));
            float R = radius * across, half = Mathf.Max(0, height * along * .5f - R);
            var c = transform.TransformPoint(center); var w = transform.rotation * axis;
            SetShape(c - w * half, c + w * half, R);
        }
    }

    /// <summary>An upright capsule that moves by Move and stands on the ground below it.</summary>
    public sealed class CharacterController : RoundCollider
    {
        float h = 2, rad = .5f; Vector3 middle;
        public float height { get => h; set { h = value; Moved(); } }
        public float radius { get => rad; set { rad = value; Moved(); } }
        public Vector3 center { get => middle; set { middle = value; Moved(); } }
        /// <summary>
        /// Both values are fixed here at 0.3 and 0.02. In Unity, stepOffset and skinWidth are
        /// settable properties of the controller, and skinWidth starts at 0.08.
        /// </summary>
        const float stepOffset = .3f, skinWidth = .02f;
        public bool isGrounded { get; private set; }
        float Half => Mathf.Max(0, h * .5f - rad);
        internal override void Place() { var c = transform.position + middle; SetShape(c - Vector3.up * Half, c + Vector3.up * Half, rad); }

        /// <summary>
        /// Move returns nothing here, unlike Unity's Move, which returns CollisionFlags telling
        /// which sides the capsule touched.
        /// </summary>
        public void Move(Vector3 motion)
        {
            if (!enabled || !gameObject.activeInHierarchy) return;
            var position = transform.position;
            Vector3 Low(Vector3 at) => at + middle - Vector3.up * Half;
            // Sideways: the lower sphere, lifted by the step height, and the upper one slide along what they meet.
            var rest = new Vector3(motion.x, 0, motion.z);
            // A shape that the capsule already overlaps takes away only the part of the move that goes into it.
            var start = Low(position) + Vector3.up * stepOffset;
            foreach (var from in new[] { start, Vector3.Max(start, position + middle + Vector3.up * Half) })
                foreach (var c in Physics.OverlapSphere(from, rad))
                    if (!c.transform.IsChildOf(transform))
                    {
                        var away = from - c.ClosestPoint(from); var wall = new Vector3(away.x, 0, away.z).normalized;
                        rest -= wall * Mathf.Min(0, Vector3.Dot(rest, wall));
                    }
            for (int i = 0; i < 3 && rest.sqrMagnitude > 1e-10f; i++)
            {
                float length = rest.magnitude; var dir = rest / length;
                var low = Low(position) + Vector3.up * stepOffset; var high = Vector3.Max(low, position + middle + Vector3.up * Half);
                bool hitLow = Sweep(low, dir, length + skinWidth, out var lowHit), hitHigh = Sweep(high, dir, length + skinWidth, out var highHit);
                if (!hitLow && !hitHigh) { position += rest; break; }
                var hit = !hitHigh || hitLow && lowHit.distance < highHit.distance ? lowHit : highHit;
                float go = Mathf.Max(0, hit.distance - skinWidth); position += dir * go;
                var wall = new Vector3(hit.normal.x, 0, hit.normal.z).normalized;
                rest = dir * (length - go); rest -= wall * Vector3.Dot(rest, wall);
            }
            isGrounded = false;
            if (motion.y > 0)
            {
                var top = position + middle + Vector3.up * Half;
                float rise = Sweep(top, Vector3.up, motion.y + skinWidth, out var ceiling) ? Mathf.Max(0, ceiling.distance - skinWidth) : motion.y;
                position.y += rise;
            }
            else
            {
                // The ground within the step height below, or within this fall, carries the capsule; a side steeper than 45° does not.
                start = Low(position) + Vector3.up * stepOffset; float reach = stepOffset - motion.y + skinWidth;
                // The 0.7 floor on the hit normal's rise acts as a fixed slope limit of about 45.6
                // degrees. Unity uses the controller's settable slopeLimit instead.
                if (Sweep(start, Vector3.down, reach, out var ground, .7f)) { position.y += stepOffset - ground.distance; isGrounded = true; }
                else position.y += motion.y;
            }
            transform.position = position;
        }
        /// <summary>The first surface met whose normal rises at least floor (-1: any).</summary>
        bool Sweep(Vector3 from, Vector3 dir, float distance, out RaycastHit hit, float floor = -1)
        {
            var self = transform;
            hit = Physics.Hits(from, dir, rad, distance, Physics.AllLayers, c => c.transform.IsChildOf(self)).FirstOrDefault(h => h.normal.y >= floor);
            return hit.collider != null;
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        Vector3 middle, half; Vector3[] axes = new Vector3[3];
        internal override void Place()
        {
            var s = transform.lossyScale; var q = transform.rotation; middle = transform.TransformPoint(center);
            half = new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)) * .5f;
            axes = new[] { q * Vector3.right, q * Vector3.up, q * Vector3.forward };
            var extent = Vector3.zero;
            for (int i = 0; i < 3; i++) extent += new Vector3(Mathf.Abs(axes[i].x), Mathf.Abs(axes[i].y), Mathf.Abs(axes[i].z)) * half[i];
            box = new Bounds(middle, extent * 2);
        }
        public override Vector3 ClosestPoint(Vector3 p)
        {
            Prepare(); var q = p - middle; var at = middle;
            for (int i = 0; i < 3; i++) at += axes[i] * Mathf.Clamp(Vector3.Dot(q, axes[i]), -half[i], half[i]);
            return at;
        }
        internal override bool Cast(Vector3 o, Vector3 d, float r, float max, out float t, out Vector3 normal)
        {
            Prepare(); t = 0; normal = Vector3.zero; float near = float.MinValue, far = float.MaxValue; int face = -1; float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                float p = Vector3.Dot(o - middle, axes[i]), v = Vector3.Dot(d, axes[i]), e = half[i] + r;
                if (Mathf.Abs(v) < 1e-8f) { if (Mathf.Abs(p) > e) return false; continue; }
                float t1 = (-e - p) / v, t2 = (e - p) / v;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near) { near = t1; face = i; sign = v > 0 ? -1 : 1; }
                if (t2 < far) far = t2;
                if (near > far) return false;
            }
            if (face < 0 || near < 0 || near > max) return false;
            t = near; normal = axes[face] * sign; return true;
        }
    }

    public sealed class MeshCollider : Collider
    {
        Mesh mesh; Matrix4x4 toWorld, toLocal; float scale = 1;
        public Mesh sharedMesh { get => mesh; set { mesh = value; Moved(); } }
        internal override void Place()
        {
            toWorld = transform.localToWorldMatrix; toLocal = transform.worldToLocalMatrix;
            var s = transform.lossyScale; scale = Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            if (mesh == null) { box = new Bounds(transform.position, Vector3.zero); return; }
            var b = mesh.bounds; box = new Bounds(toWorld.MultiplyPoint(b.center), Vector3.zero);
            for (int i = 0; i < 8; i++) box.Encapsulate(toWorld.MultiplyPoint(b.center + Vector3.Scale(b.extents, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1))));
        }
        public override Vector3 ClosestPoint(Vector3 p)
        {
            Prepare(); if (mesh == null) return transform.position;
            var grid = mesh.Grid; var local = toLocal.MultiplyPoint(p); float best = float.MaxValue; var at = local;
            foreach (int tri in grid.Near(local, Vector3.zero, 0, 5))
            { var c = grid.Closest(tri, local); if ((local - c).sqrMagnitude < best) { best = (local - c).sqrMagnitude; at = c; } }
            return best == float.MaxValue ? transform.position : toWorld.MultiplyPoint(at);
        }
        internal override bool Cast(Vector3 o, Vector3 d, float r, float max, out float t, out Vector3 normal)
        {
            Prepare(); t = 0; normal = Vector3.zero; if (mesh == null) return false;
            var grid = mesh.Grid; var lo = toLocal.MultiplyPoint(o); var ld = toLocal.MultiplyVector(d); float lr = r / scale, best = float.MaxValue; int found = -1;
            foreach (int tri in grid.Near(lo, ld, max, lr))
                if (grid.Cast(tri, lo, ld, lr, out float at) && at <= max && at < best) { best = at; found = tri; }
            if (found < 0) return false;
            t = best; normal = toWorld.MultiplyVector(grid.normals[found]).normalized; return true;
        }
    }

    /// <summary>A mesh's triangles sorted into a coarse grid over its local x–z plane.</summary>
    sealed class MeshGrid
    {
        readonly Vector3[] v; readonly int[] tris; internal readonly Vector3[] normals;
        readonly Bounds bounds; readonly int n; readonly float cellX, cellZ; readonly List<int>[] cells; readonly int[] stamp; int now;
        internal MeshGrid(Mesh mesh)
        {
            v = mesh.vertices; tris = mesh.triangles; bounds = mesh.bounds; int count = tris.Length / 3;
            normals = new Vector3[count]; stamp = new int[count];
            n = Mathf.Clamp((int)Mathf.Sqrt(count / 4f), 1, 128);
            cellX = Mathf.Max(1e-3f, bounds.size.x / n); cellZ = Mathf.Max(1e-3f, bounds.size.z / n);
            cells = new List<int>[n * n]; for (int i = 0; i < cells.Length; i++) cells[i] = new List<int>();
            for (int i = 0; i < count; i++)
            {
                Vector3 a = v[tris[i * 3]], b = v[tris[i * 3 + 1]], c = v[tris[i * 3 + 2]];
                normals[i] = Vector3.Cross(b - a, c - a).normalized;
                var lo = Vector3.Min(a, Vector3.Min(b, c)); var hi = Vector3.Max(a, Vector3.Max(b, c));
                for (int x = Cell(lo.x, bounds.min.x, cellX); x <= Cell(hi.x, bounds.min.x, cellX); x++)
                    for (int z = Cell(lo.z, bounds.min.z, cellZ); z <= Cell(hi.z, bounds.min.z, cellZ); z++) cells[z * n + x].Add(i);
            }
        }
        int Cell(float value, float min, float size) => Mathf.Clamp((int)((value - min) / size), 0, n - 1);
        /// <summary>The triangles in the cells that a sphere of radius r moving from o along d for max passes over.</summary>
        internal IEnumerable<int> Near(Vector3 o, Vector3 d, float max, float r)
        {
            now++; var found = new List<int>();
            float from = 0, to = Mathf.Min(max, 1e5f); var e = bounds.extents + Vector3.one * (r + 1e-3f); var c = bounds.center;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f) { if (Mathf.Abs(o[i] - c[i]) > e[i]) return found; continue; }
                float t1 = (c[i] - e[i] - o[i]) / d[i], t2 = (c[i] + e[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                from = Mathf.Max(from, t1); to = Mathf.Min(to, t2); if (from > to) return found;
            }
            float flat = new Vector2(d.x, d.z).magnitude, step = flat < 1e-6f ? float.MaxValue : Mathf.Min(cellX, cellZ) * .5f / flat;
            for (float t = from; ; t = Mathf.Min(to, t + step))
            {
                var p = o + d * t;
                for (int x = Cell(p.x - r, bounds.min.x, cellX); x <= Cell(p.x + r, bounds.min.x, cellX); x++)
                    for (int z = Cell(p.z - r, bounds.min.z, cellZ); z <= Cell(p.z + r, bounds.min.z, cellZ); z++)
                        foreach (int tri in cells[z * n + x]) if (stamp[tri] != now) { stamp[tri] = now; found.Add(tri); }
                if (t >= to) break;
            }
            return found;
        }
        /// <summary>A one-sided hit on the triangle's front, for a sphere of radius r (0 for a ray).</summary>
        internal bool Cast(int tri, Vector3 o, Vector3 d, float r, out float t)
        {
            t = 0; var nrm = normals[tri]; Vector3 a = v[tris[tri * 3]];
            float dn = Vector3.Dot(d, nrm); if (dn >= -1e-8f) return false;
            float height = Vector3.Dot(o - a, nrm);
            if (height < r) return false;
            t = (height - r) / -dn;
            return Inside(tri, o + d * t - nrm * r);
        }
        bool Inside(int tri, Vector3 p)
        {
            Vector3 a = v[tris[tri * 3]], b = v[tris[tri * 3 + 1]], c = v[tris[tri * 3 + 2]], nrm = normals[tri];
            return Vector3.Dot(Vector3.Cross(b - a, p - a), nrm) >= -1e-6f && Vector3.Dot(Vector3.Cross(c - b, p - b), nrm) >= -1e-6f && Vector3.Dot(Vector3.Cross(a - c, p - c), nrm) >= -1e-6f;
        }
        internal Vector3 Closest(int tri, Vector3 p)
        {
            Vector3 a = v[tris[tri * 3]], b = v[tris[tri * 3 + 1]], c = v[tris[tri * 3 + 2]], nrm = normals[tri];
            var onPlane = p - nrm * Vector3.Dot(p - a, nrm);
            if (Inside(tri, onPlane)) return onPlane;
            Vector3 best = a; float bestD = float.MaxValue;
            foreach (var (s, e) in new[] { (a, b), (b, c), (c, a) })
            {
                var se = e - s; float l = Vector3.Dot(se, se); var q = l < 1e-12f ? s : s + se * Mathf.Clamp01(Vector3.Dot(p - s, se) / l);
                float dq = (p - q).sqrMagnitude; if (dq < bestD) { bestD = dq; best = q; }
            }
            return best;
        }
    }

    public static class Physics
    {
        internal static readonly List<Collider> colliders = new List<Collider>();
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        public const int AllLayers = ~0, DefaultRaycastLayers = ~(1 << 2), IgnoreRaycastLayer = 1 << 2;
        /// <summary>Colliders follow their transforms at every query, so there is nothing to push.</summary>
        public static void SyncTransforms() { }

        static IEnumerable<Collider> Candidates(int mask) =>
            colliders.Where(c => c.enabled && !c.destroyed && c.gameObject.activeInHierarchy && (mask & (1 << c.gameObject.layer)) != 0);
        static bool Touches(Bounds b, Vector3 o, Vector3 d, float r, float max)
        {
            // The travelled distance is capped at 1e5, so a query with an infinite maxDistance
            // only reaches bounds within 100000 units along the ray. Unity's queries have no such
            // limit.
            float from = 0, to = Mathf.Min(max, 1e5f); var e = b.extents + Vector3.one * r;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f) { if (Mathf.Abs(o[i] - b.center[i]) > e[i]) return false; continue; }
                float t1 = (b.center[i] - e[i] - o[i]) / d[i], t2 = (b.center[i] + e[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                from = Mathf.Max(from, t1); to = Mathf.Min(to, t2); if (from > to) return false;
            }
            return true;
        }
        internal static List<RaycastHit> Hits(Vector3 o, Vector3 direction, float r, float max, int mask, Func<Collider, bool> skip = null)
        {
            var hits = new List<RaycastHit>(); var d = direction.normalized; if (d.sqrMagnitude < .5f) return hits;
            foreach (var c in Candidates(mask).ToList())
            {
                if (skip != null && skip(c)) continue;
                c.Prepare(); if (!Touches(c.box, o, d, r, max)) continue;
                if (c.Cast(o, d, r, max, out float t, out var normal)) hits.Add(new RaycastHit { distance = t, normal = normal, point = o + d * t - normal * r, collider = c });
            }
            // Hits are sorted nearest first, so RaycastAll and SphereCastAll come back ordered
            // here. Unity makes no promise about the order of their results.
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }
        internal static bool First(Vector3 o, Vector3 d, float r, float max, int mask, out RaycastHit hit)
        {
            var hits = Hits(o, d, r, max, mask); hit = hits.FirstOrDefault(); return hits.Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(origin, direction, out _, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => First(origin, direction, 0, maxDistance, layerMask, out hit);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Hits(origin, direction, 0, maxDistance, layerMask).ToArray();
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hit, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => First(start, end - start, 0, (end - start).magnitude, layerMask, out hit);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => First(origin, direction, radius, maxDistance, layerMask, out hit);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Hits(origin, direction, radius, maxDistance, layerMask).ToArray();
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Candidates(layerMask).Where(c => { c.Prepare(); var b = c.box; return Vector3.Distance(position, Vector3.Max(b.min, Vector3.Min(b.max, position))) <= radius && c.Distance(position) <= radius; }).ToArray();
    }
}

// Stand-in for the UnityEngine assembly of the game's engine, which no registry serves. It holds
// only the members the mod and its host side call. There is no physics step and no rotation:
// positions are world positions, and forces change velocities alone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b)
            => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 ProjectOnPlane(Vector3 v, Vector3 normal)
        {
            float n = Dot(normal, normal);
            return n < 1e-12f ? v : v - normal * (Dot(v, normal) / n);
        }
        public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
        public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    /// <summary>Only the values a joint's target takes; nothing is rotated by it.</summary>
    public struct Quaternion
    {
        public float x, y, z, w;

        public static Quaternion identity => new Quaternion { w = 1f };

        /// <summary>Z, then X, then Y, from angles in degrees.</summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            double r = Math.PI / 360.0;
            double cx = Math.Cos(x * r), sx = Math.Sin(x * r), cy = Math.Cos(y * r), sy = Math.Sin(y * r);
            double cz = Math.Cos(z * r), sz = Math.Sin(z * r);
            return new Quaternion
            {
                x = (float)(sx * cy * cz + cx * sy * sz),
                y = (float)(cx * sy * cz - sx * cy * sz),
                z = (float)(cx * cy * sz - sx * sy * cz),
                w = (float)(cx * cy * cz + sx * sy * sz),
            };
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white => new Color(1f, 1f, 1f);
        public static Color yellow => new Color(1f, 0.92f, 0.016f);
        public static Color cyan => new Color(0f, 1f, 1f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
    }

    /// <summary>An axis-aligned box.</summary>
    public struct Bounds
    {
        public Vector3 center, size;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

        public Vector3 min => center - size / 2f;
        public Vector3 max => center + size / 2f;

        public void Encapsulate(Bounds b)
        {
            Vector3 lo = Vector3.Min(min, b.min), hi = Vector3.Max(max, b.max);
            center = (lo + hi) / 2f;
            size = hi - lo;
        }
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Abs(float f) => Math.Abs(f);
        public static float Clamp(float v, float min, float max) => Math.Min(Math.Max(v, min), max);
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
    }

    public static class Random
    {
        static readonly System.Random rng = new System.Random();

        /// <summary>A value from 0 to 1.</summary>
        public static float value => (float)rng.NextDouble();
    }

    public class Object
    {
        static int nextId;
        readonly int id = Interlocked.Increment(ref nextId);
        string ownName;

        public virtual string name { get => ownName; set => ownName = value; }

        public int GetInstanceID() => id;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : class => gameObject.components.OfType<T>().FirstOrDefault();

        /// <summary>This object first, then its children depth first, in the order they were added.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
        {
            // includeInactive is ignored in this stub because nothing here can be made inactive,
            // so every matching component is returned; Unity skips inactive objects unless it is
            // true.
            var found = new List<T>();
            void Walk(Transform t)
            {
                found.AddRange(t.gameObject.components.OfType<T>());
                foreach (Transform child in t.children) Walk(child);
            }
            Walk(transform);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) where T : class
            => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T GetComponentInParent<T>() where T : class
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.GetComponent<T>();
                if (c != null) return c;
            }
            return null;
        }
    }

    public class MonoBehaviour : Component { }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        /// <summary>
        /// Each transform keeps its own world position, so moving a parent leaves its children
        /// where they were in this stub; in Unity, children move with their parent.
        /// </summary>
        public Vector3 position { get; set; }

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Transform root => parent == null ? this : parent.root;

        /// <summary>
        /// Only the offset is added or taken away here, with no rotation or scale; Unity's
        /// TransformPoint and InverseTransformPoint also apply both.
        /// </summary>
        public Vector3 TransformPoint(Vector3 local) => position + local;
        public Vector3 InverseTransformPoint(Vector3 world) => world - position;
    }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public enum CollisionDetectionMode { Discrete, Continuous }

    public sealed class Rigidbody : Component
    {
        public float mass = 1f;
        public Vector3 velocity;
        public int solverIterations = 6;
        public CollisionDetectionMode collisionDetectionMode;
        public float maxDepenetrationVelocity = 1e32f;

        public Vector3 position { get => transform.position; set => transform.position = value; }

        /// <summary>
        /// The velocity changes at once in this stub, and no physics step follows; Unity stores the
        /// force and applies it in the next physics step. Force and Acceleration are each scaled
        /// here by one fixedDeltaTime.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: velocity += force / mass * Time.fixedDeltaTime; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                case ForceMode.VelocityChange: velocity += force; break;
            }
        }

        /// <summary>Without rotations, only the linear part is applied.</summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
            => AddForce(force, mode);
    }

    public enum PhysicMaterialCombine { Average, Minimum, Multiply, Maximum }

    public sealed class PhysicMaterial : Object
    {
        public float dynamicFriction = 0.6f, staticFriction = 0.6f, bounciness;
        public PhysicMaterialCombine frictionCombine, bounceCombine;
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;
        public PhysicMaterial sharedMaterial;

        /// <summary>The body on this object or on the nearest parent.</summary>
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        public abstract Bounds bounds { get; }

        /// <summary>The point of the collider nearest to p, clamped into its box.</summary>
        public Vector3 ClosestPoint(Vector3 p)
        {
            Bounds b = bounds;
            return Vector3.Max(b.min, Vector3.Min(b.max, p));
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds => new Bounds(transform.position + center, size);
    }

    public enum RotationDriveMode { XYAndZ, Slerp }

    public struct JointDrive
    {
        public float positionSpring, positionDamper, maximumForce;
    }

    /// <summary>
    /// This stub only stores the drive and targetRotation, and nothing moves the bodies toward the
    /// target; in Unity, the joint's drive pushes the body toward it.
    /// </summary>
    public sealed class ConfigurableJoint : Component
    {
        public RotationDriveMode rotationDriveMode;
        public JointDrive slerpDrive;
        public Quaternion targetRotation = Quaternion.identity;
    }
}

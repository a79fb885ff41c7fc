// Stand-in for the Unity Splines package (UnityEngine.Splines: SplineContainer, Spline, BezierKnot, SplineUtility): cubic Bezier splines with arc-length evaluation.
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    /// <summary>A knot: a position with in and out tangents, both given in the knot's rotated frame.</summary>
    [Serializable]
    public struct BezierKnot
    {
        public float3 Position;
        public float3 TangentIn;
        public float3 TangentOut;
        public quaternion Rotation;

        public BezierKnot(float3 position) : this(position, float3.zero, float3.zero, quaternion.identity) { }

        public BezierKnot(float3 position, float3 tangentIn, float3 tangentOut) : this(position, tangentIn, tangentOut, quaternion.identity) { }

        public BezierKnot(float3 position, float3 tangentIn, float3 tangentOut, quaternion rotation)
        {
            Position = position;
            TangentIn = tangentIn;
            TangentOut = tangentOut;
            Rotation = rotation;
        }
    }

    /// <summary>One cubic Bezier segment.</summary>
    internal struct BezierCurve
    {
        public float3 P0, P1, P2, P3;

        public BezierCurve(float3 p0, float3 p1, float3 p2, float3 p3) { P0 = p0; P1 = p1; P2 = p2; P3 = p3; }

        public float3 Position(float t)
        {
            float u = 1f - t;
            return P0 * (u * u * u) + P1 * (3f * u * u * t) + P2 * (3f * u * t * t) + P3 * (t * t * t);
        }

        public float3 Derivative(float t)
        {
            float u = 1f - t;
            return (P1 - P0) * (3f * u * u) + (P2 - P1) * (6f * u * t) + (P3 - P2) * (3f * t * t);
        }
    }

    [Serializable]
    public partial class Spline : IReadOnlyList<BezierKnot>
    {
        private const int Samples = 64;

        [SerializeField] private List<BezierKnot> m_Knots = new List<BezierKnot>();
        [SerializeField] private bool m_Closed;
        [NonSerialized] private float[][] lengthTables;

        public bool Closed { get => m_Closed; set { m_Closed = value; Changed(); } }
        public int Count => m_Knots.Count;

        public BezierKnot this[int index] { get => m_Knots[index]; set { m_Knots[index] = value; Changed(); } }

        public void SetKnot(int index, BezierKnot knot) => this[index] = knot;
        public void Add(BezierKnot item) { m_Knots.Add(item); Changed(); }
        public IEnumerator<BezierKnot> GetEnumerator() => m_Knots.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void Changed() { lengthTables = null; }

        /// <summary>The number of curves: one per pair of neighbouring knots, plus the closing one.</summary>
        internal int CurveCount => m_Knots.Count < 2 ? 0 : m_Closed ? m_Knots.Count : m_Knots.Count - 1;

        /// <summary>The curve from knot i to the next; each tangent is rotated by its knot's rotation.</summary>
        internal BezierCurve GetCurve(int index)
        {
            var a = m_Knots[index];
            var b = m_Knots[(index + 1) % m_Knots.Count];
            return new BezierCurve(a.Position, a.Position + math.rotate(a.Rotation, a.TangentOut), b.Position + math.rotate(b.Rotation, b.TangentIn), b.Position);
        }

        /// <summary>Cumulative arc lengths at Samples+1 even steps of each curve's t.</summary>
        private float[] Table(int curve)
        {
            if (lengthTables == null || lengthTables.Length != CurveCount) lengthTables = new float[CurveCount][];
            if (lengthTables[curve] != null) return lengthTables[curve];
            var c = GetCurve(curve);
            var table = new float[Samples + 1];
            var prev = c.P0;
            for (int i = 1; i <= Samples; i++)
            {
                var p = c.Position((float)i / Samples);
                table[i] = table[i - 1] + math.distance(prev, p);
                prev = p;
            }
            return lengthTables[curve] = table;
        }

        public float GetLength()
        {
            float sum = 0f;
            for (int i = 0; i < CurveCount; i++) sum += Table(i)[Samples];
            return sum;
        }

        /// <summary>Turns a spline ratio (0..1 of the length) into a curve index and that curve's own t.</summary>
        internal int CurveAt(float t, out float curveT)
        {
            curveT = 0f;
            int count = CurveCount;
            if (count == 0) return -1;
            t = m_Closed ? (t < 0f || t > 1f ? t - (float)Math.Floor(t) : t) : Math.Clamp(t, 0f, 1f);
            float distance = t * GetLength();
            for (int i = 0; i < count; i++)
            {
                var table = Table(i);
                float len = table[Samples];
                if (distance > len && i < count - 1) { distance -= len; continue; }
                distance = Math.Min(distance, len);
                int j = Array.BinarySearch(table, distance);
                if (j >= 0) { curveT = (float)j / Samples; return i; }
                j = ~j;
                if (j <= 0) { curveT = 0f; return i; }
                float seg = table[j] - table[j - 1];
                curveT = (j - 1 + (seg > 0 ? (distance - table[j - 1]) / seg : 0f)) / Samples;
                return i;
            }
            curveT = 1f;
            return count - 1;
        }
    }

    public static partial class SplineUtility
    {
        /// <summary>The point at ratio t (0..1 of the spline's length), in the spline's own space.</summary>
        public static float3 EvaluatePosition(this Spline spline, float t)
        {
            int c = spline.CurveAt(t, out float ct);
            return c >= 0 ? spline.GetCurve(c).Position(ct) : spline.Count > 0 ? spline[0].Position : float3.zero;
        }

        /// <summary>The derivative of the curve at ratio t, in the spline's own space (not normalised).</summary>
        public static float3 EvaluateTangent(this Spline spline, float t)
        {
            int c = spline.CurveAt(t, out float ct);
            return c >= 0 ? spline.GetCurve(c).Derivative(ct) : float3.zero;
        }
    }

    /// <summary>Holds splines on an object; its evaluations are in world space.</summary>
    public partial class SplineContainer : MonoBehaviour
    {
        [SerializeField] private List<Spline> m_Splines = new List<Spline> { new Spline() };

        public Spline Spline
        {
            get => m_Splines.Count > 0 ? m_Splines[0] : null;
            set { if (m_Splines.Count == 0) m_Splines.Add(value); else m_Splines[0] = value; }
        }

        public float3 EvaluatePosition(float t) => transform.TransformPoint(SplineUtility.EvaluatePosition(Spline, t));
    }
}

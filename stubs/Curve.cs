// Stand-in for XNA Framework 4.0 (Microsoft.Xna.Framework): Curve, CurveKey and CurveKeyCollection, with
// Hermite evaluation between keys. See README.md.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// XNA's CurveLoopType also has Cycle, CycleOffset and Linear. This stub has only Constant and
    /// Oscillate, so Evaluate can extend a curve past its keys in these two ways only.
    /// </summary>
    public enum CurveLoopType
    {
        Constant,
        Oscillate
    }

    public class CurveKey
    {
        public CurveKey(float position, float value) { Position = position; Value = value; }

        public float Position { get; private set; }
        public float Value { get; set; }
        public float TangentIn { get; set; }
        public float TangentOut { get; set; }
    }

    public class CurveKeyCollection
    {
        readonly List<CurveKey> _keys = new List<CurveKey>();

        public int Count { get { return _keys.Count; } }

        public CurveKey this[int index]
        {
            get { return _keys[index]; }
            set { _keys[index] = value; }
        }

        /// <summary>Keeps the keys sorted by position.</summary>
        public void Add(CurveKey item)
        {
            int i = _keys.Count;
            while (i > 0 && _keys[i - 1].Position > item.Position)
                i--;
            _keys.Insert(i, item);
        }
    }

    public class Curve
    {
        public Curve() { Keys = new CurveKeyCollection(); }

        public CurveKeyCollection Keys { get; private set; }
        public CurveLoopType PreLoop { get; set; }
        public CurveLoopType PostLoop { get; set; }

        public float Evaluate(float position)
        {
            if (Keys.Count == 0)
                return 0;
            CurveKey first = Keys[0], last = Keys[Keys.Count - 1];
            float span = last.Position - first.Position;
            if (position < first.Position || position > last.Position)
            {
                CurveLoopType loop = position < first.Position ? PreLoop : PostLoop;
                if (loop == CurveLoopType.Constant || span <= 0)
                    return position < first.Position ? first.Value : last.Value;
                // Oscillate: mirror the position back and forth over the key range.
                float offset = Math.Abs(position - first.Position) % (2 * span);
                position = first.Position + (offset > span ? 2 * span - offset : offset);
            }
            for (int i = 0; i < Keys.Count - 1; i++)
            {
                CurveKey k0 = Keys[i], k1 = Keys[i + 1];
                if (position > k1.Position)
                    continue;
                float length = k1.Position - k0.Position;
                if (length <= 0)
                    return k1.Value;
                float t = (position - k0.Position) / length, t2 = t * t, t3 = t2 * t;
                return (2 * t3 - 3 * t2 + 1) * k0.Value + (t3 - 2 * t2 + t) * k0.TangentOut
                    + (-2 * t3 + 3 * t2) * k1.Value + (t3 - t2) * k1.TangentIn;
            }
            return last.Value;
        }
    }
}

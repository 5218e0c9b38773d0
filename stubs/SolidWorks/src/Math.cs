// Stand-in for the SolidWorks math interop objects (MathTransform, MathUtility): a placement as the host's array of 16 values, of which 13 are used.
using System;

namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// ArrayData layout as the host gives it: [0..8] the 3x3 rotation by rows (x axis, y axis, z axis),
    /// [9..11] the translation (metres), [12] the scale, [13..15] unused. A point p maps to
    /// (p.x*a0 + p.y*a3 + p.z*a6 + a9, p.x*a1 + p.y*a4 + p.z*a7 + a10, p.x*a2 + p.y*a5 + p.z*a8 + a11).
    /// </summary>
    public class MathTransform
    {
        internal readonly double[] Data = new double[16];

        public MathTransform() : this(0, 0, 0) { }
        internal MathTransform(double[] values) { Array.Copy(values, Data, Math.Min(16, values.Length)); }

        /// <summary>Builder: a pure translation (metres).</summary>
        public MathTransform(double x, double y, double z)
        {
            Data[0] = Data[4] = Data[8] = Data[12] = 1;
            Data[9] = x; Data[10] = y; Data[11] = z;
        }

        public object ArrayData
        {
            get => (double[])Data.Clone();
            set { var v = (double[])value; Array.Clear(Data, 0, 16); Array.Copy(v, Data, Math.Min(16, v.Length)); }
        }

        internal void Apply(double x, double y, double z, out double ox, out double oy, out double oz)
        {
            var a = Data;
            ox = x * a[0] + y * a[3] + z * a[6] + a[9];
            oy = x * a[1] + y * a[4] + z * a[7] + a[10];
            oz = x * a[2] + y * a[5] + z * a[8] + a[11];
        }

        /// <summary>This transform applied after <paramref name="first"/>.</summary>
        internal double[] After(double[] first)
        {
            var a = Data; var b = first; var r = new double[16];
            for (int i = 0; i < 3; i++)        // row i of b (image of axis i) mapped by a's rotation
                for (int j = 0; j < 3; j++)
                    r[3 * i + j] = b[3 * i] * a[j] + b[3 * i + 1] * a[3 + j] + b[3 * i + 2] * a[6 + j];
            Apply(b[9], b[10], b[11], out r[9], out r[10], out r[11]);
            r[12] = a[12] * b[12];
            return r;
        }
    }

    public class MathUtility
    {
        public object CreateTransform(object ArrayDataIn) => new MathTransform((double[])ArrayDataIn);
    }
}

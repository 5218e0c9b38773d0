/*
 * Converts between SolidWorks MathTransform arrays and Rhino Transform matrices, extracts yaw,
 * pitch and roll from either, and prints both kinds to ExtendedViewer. The array holds the
 * rotation at indices 0-8, transposed relative to Rhino, then translation at 9-11 and scale at 12.
 * GetRhinoXform and GetMathTransformFromRhino undo each other for these entries, and both
 * GetRotationVectorFromTransform overloads apply one formula to matching entries.
 */
using System;
using Rhino.Geometry;
using Sw = SolidWorks.Interop.sldworks;
using Dramenix = Syverio;

namespace TorveRa
{
    class MathTools
    {
        const double Eps = 0.0000001;

        /// <summary>
        /// Prints array entries 0-12 as a 4x4 layout: three rotation rows padded with 0, then
        /// translation with the scale from index 12; a null transform prints nothing.
        /// </summary>
        public static void dumpXform(Sw.MathTransform mat)
        {
            if (mat == null) return;
            var xdata = (double[])mat.ArrayData;
            ExtendedViewer.Notify("--------------- MathTransform ------------------");
            ExtendedViewer.Notify(xdata[0].ToString() + " " + xdata[1].ToString() + " " + xdata[2].ToString() + " " + 0.ToString());
            ExtendedViewer.Notify(xdata[3].ToString() + " " + xdata[4].ToString() + " " + xdata[5].ToString() + " " + 0.ToString());
            ExtendedViewer.Notify(xdata[6].ToString() + " " + xdata[7].ToString() + " " + xdata[8].ToString() + " " + 0.ToString());
            ExtendedViewer.Notify(xdata[9].ToString() + " " + xdata[10].ToString() + " " + xdata[11].ToString() + " " + xdata[12].ToString());
        }

        public static void dumpXform(Rhino.Geometry.Transform xform)
        {
            ExtendedViewer.Notify("--------------- Rhino.Geometry.Transform ------------------");
            ExtendedViewer.Notify(xform.M00.ToString() + " " + xform.M01.ToString() + " " + xform.M02.ToString() + " " + xform.M03.ToString());
            ExtendedViewer.Notify(xform.M10.ToString() + " " + xform.M11.ToString() + " " + xform.M12.ToString() + " " + xform.M13.ToString());
            ExtendedViewer.Notify(xform.M20.ToString() + " " + xform.M21.ToString() + " " + xform.M22.ToString() + " " + xform.M23.ToString());
            ExtendedViewer.Notify(xform.M30.ToString() + " " + xform.M31.ToString() + " " + xform.M32.ToString() + " " + xform.M33.ToString());
        }

		/// <summary>
		/// Returns radians as x = yaw, y = pitch, z = roll: pitch = Asin(M02), yaw = -Atan2(M12,
		/// M22), roll = -Atan2(M01, M00) with both divided by cos(pitch); for example M02 = 0.5
		/// gives pitch ≈ 0.5236.
		/// </summary>
		public static Dramenix.Vector3 GetRotationVectorFromTransform(Rhino.Geometry.Transform transform)
		{
			double yaw;
			double pitch;
			double roll;


			// At M02 = ±1 within Eps, pitch is ±π/2 and yaw and roll cannot be separated, so roll
			// is fixed at 0 and the rest goes into yaw.
			if (AreEqual(transform.M02,-1))
			{
				pitch = -System.Math.PI / 2;
				roll = 0;
				yaw = -roll - System.Math.Atan2(transform.M10, transform.M20);
			}
			else if (AreEqual(transform.M02,1))
			{
				pitch = System.Math.PI / 2;
				roll = 0;
				yaw = roll - System.Math.Atan2(-transform.M10, -transform.M20);
			}
			else
			{
				yaw = -System.Math.Atan2(transform.M12, transform.M22);
				pitch = System.Math.Asin(transform.M02);
				// cos(pitch) is nonzero here because M02 within Eps of ±1 took the branches above.
				roll = -System.Math.Atan2(transform.M01 / System.Math.Cos(pitch), transform.M00 / System.Math.Cos(pitch));
			}
			var rotation = new Dramenix.Vector3() { x = (float)yaw, y = (float)pitch, z = (float)roll };
			// An M02 beyond ±1 by more than Eps, such as 1.0000002, makes Asin return NaN, which
			// this call checks for.
			CheckAndUpdateVector3ForNaN(rotation);
			return rotation;
		}

		/// <summary>
		/// Works in place only if Dramenix.Vector3 is a reference type; any NaN component becomes 0.
		/// </summary>
		public static void CheckAndUpdateVector3ForNaN(Dramenix.Vector3 vector3)
		{
			if (float.IsNaN(vector3.x))
			{
				vector3.x = 0;
			}
			if (float.IsNaN(vector3.y))
			{
				vector3.y = 0;
			}
			if (float.IsNaN(vector3.z))
			{
				vector3.z = 0;
			}
		}

		/// <summary>
		/// Inclusive test: AreEqual(1.00000005, 1) is true, AreEqual(1.0000002, 1) is false.
		/// </summary>
		static bool AreEqual(double d1, double d2)
		{
			return System.Math.Abs(d1 - d2) <= Eps;
		}

		/// <summary>
		/// Reads the same entries straight from the array, index 6 as M02, 7 as M12, 8 as M22, 0 as
		/// M00, 3 as M01, 1 as M10 and 2 as M20, per GetRhinoXform, so both overloads agree.
		/// </summary>
		public static Dramenix.Vector3 GetRotationVectorFromTransform(Sw.MathTransform swTransform)
		{
			var arrayData = ((double[])swTransform.ArrayData);

			double yaw;
			double pitch;
			double roll;
			if (AreEqual(arrayData[6],-1))
			{
				pitch = -System.Math.PI / 2;
				roll = 0;
				yaw = -roll - System.Math.Atan2(arrayData[1], arrayData[2]);
			}
			else if (AreEqual(arrayData[6],1))
			{
				pitch = System.Math.PI / 2;
				roll = 0;
				yaw = roll - System.Math.Atan2(-arrayData[1], -arrayData[2]);
			}
			else
			{
				yaw = -System.Math.Atan2(arrayData[7], arrayData[8]);
				pitch = System.Math.Asin(arrayData[6]);
				roll = -System.Math.Atan2(arrayData[3] / System.Math.Cos(pitch), arrayData[0] / System.Math.Cos(pitch));
			}


			var rotation = new Dramenix.Vector3() { x = (float)yaw, y = (float)pitch, z = (float)roll };
			CheckAndUpdateVector3ForNaN(rotation);
			return rotation;
		}

		/// <summary>
		/// Transposes the rotation block, so xdata[3] lands in M01; the bottom row becomes 0, 0, 0,
		/// scale, and a null transform gives identity.
		/// </summary>
		public static Rhino.Geometry.Transform GetRhinoXform(Sw.MathTransform mat)
        {
            if (mat == null) return Rhino.Geometry.Transform.Identity;
            var xdata = (double[])mat.ArrayData;
            Rhino.Geometry.Transform xform = new Rhino.Geometry.Transform
            {
                M00 = xdata[0],
                M01 = xdata[3],
                M02 = xdata[6],
                M03 = xdata[9],
                M10 = xdata[1],
                M11 = xdata[4],
                M12 = xdata[7],
                M13 = xdata[10],
                M20 = xdata[2],
                M21 = xdata[5],
                M22 = xdata[8],
                M23 = xdata[11],
                M30 = 0,
                M31 = 0,
                M32 = 0,
                M33 = xdata[12]//scale (in m)
            };
            return xform;
        }

        /// <summary>
        /// Writes columns back as consecutive triples and the scale from M33; M30-M32 are not
        /// stored and entries 13-15 stay 0.
        /// </summary>
        public static Sw.MathTransform GetMathTransformFromRhino(Sw.MathUtility swMathUtil, Rhino.Geometry.Transform xform)
        {
            double[] xdata = new double[16];
            xdata[0] = xform.M00; xdata[1] = xform.M10; xdata[2] = xform.M20;
            xdata[3] = xform.M01; xdata[4] = xform.M11; xdata[5] = xform.M21;
            xdata[6] = xform.M02; xdata[7] = xform.M12; xdata[8] = xform.M22;
            xdata[9] = xform.M03; xdata[10] = xform.M13; xdata[11] = xform.M23; xdata[12] = xform.M33;
            return (Sw.MathTransform)swMathUtil.CreateTransform(xdata);
        }
    }
}

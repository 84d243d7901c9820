// Stand-in for Managed DirectX 9's Microsoft.DirectX math types (Vector2, Vector3, Matrix):
// real math in Direct3D's left-handed, row-vector conventions.
using System;

namespace Microsoft.DirectX
{
	public struct Vector2
	{
		public float X;
		public float Y;

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}
	}

	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public void Add(Vector3 v)
		{
			X += v.X;
			Y += v.Y;
			Z += v.Z;
		}

		public void Multiply(float s)
		{
			X *= s;
			Y *= s;
			Z *= s;
		}

		public float Length()
		{
			return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
		}

		/// <summary>
		/// Scales the vector to length 1; the zero vector stays zero.
		/// </summary>
		public void Normalize()
		{
			float length = Length();
			if (length > 0)
				Multiply(1.0f / length);
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			return new Vector3(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t, a.Z + (b.Z - a.Z) * t);
		}

		/// <summary>
		/// Cross and Dot are internal in this stub, so code outside this assembly cannot call them,
		/// whereas Managed DirectX's Vector3 exposes both as public static methods. Here they are
		/// used only by LookAtLH, which takes the cross product of up and the view direction for
		/// the x axis, then the cross product of the z and x axes for the y axis.
		/// </summary>
		internal static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		internal static float Dot(Vector3 a, Vector3 b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		}
	}

	/// <summary>
	/// Row-major 4x4 matrix; points are row vectors multiplied on the left (v * M).
	/// </summary>
	public struct Matrix
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		public static Matrix Identity
		{
			get
			{
				Matrix m = new Matrix();
				m.M11 = m.M22 = m.M33 = m.M44 = 1.0f;
				return m;
			}
		}

		/// <summary>
		/// this = this * m: the transformation of this, then that of m.
		/// </summary>
		public void Multiply(Matrix m)
		{
			this = Multiply(this, m);
		}

		public static Matrix Multiply(Matrix a, Matrix b)
		{
			Matrix r = new Matrix();
			r.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41;
			r.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42;
			r.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43;
			r.M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44;
			r.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41;
			r.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42;
			r.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43;
			r.M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44;
			r.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41;
			r.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42;
			r.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43;
			r.M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44;
			r.M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41;
			r.M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42;
			r.M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43;
			r.M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44;
			return r;
		}

		public static Matrix operator *(Matrix a, Matrix b)
		{
			return Multiply(a, b);
		}

		public static Matrix RotationY(float angle)
		{
			Matrix m = Identity;
			float c = (float)Math.Cos(angle);
			float s = (float)Math.Sin(angle);
			m.M11 = c;
			m.M13 = -s;
			m.M31 = s;
			m.M33 = c;
			return m;
		}

		public static Matrix Translation(float x, float y, float z)
		{
			Matrix m = Identity;
			m.M41 = x;
			m.M42 = y;
			m.M43 = z;
			return m;
		}

		public static Matrix Translation(Vector3 v)
		{
			return Translation(v.X, v.Y, v.Z);
		}

		public static Matrix Scaling(float x, float y, float z)
		{
			Matrix m = Identity;
			m.M11 = x;
			m.M22 = y;
			m.M33 = z;
			return m;
		}

		public static Matrix LookAtLH(Vector3 eye, Vector3 at, Vector3 up)
		{
			Vector3 zaxis = new Vector3(at.X - eye.X, at.Y - eye.Y, at.Z - eye.Z);
			zaxis.Normalize();
			Vector3 xaxis = Vector3.Cross(up, zaxis);
			xaxis.Normalize();
			Vector3 yaxis = Vector3.Cross(zaxis, xaxis);
			Matrix m = Identity;
			m.M11 = xaxis.X; m.M12 = yaxis.X; m.M13 = zaxis.X;
			m.M21 = xaxis.Y; m.M22 = yaxis.Y; m.M23 = zaxis.Y;
			m.M31 = xaxis.Z; m.M32 = yaxis.Z; m.M33 = zaxis.Z;
			m.M41 = -Vector3.Dot(xaxis, eye);
			m.M42 = -Vector3.Dot(yaxis, eye);
			m.M43 = -Vector3.Dot(zaxis, eye);
			return m;
		}

		public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znear, float zfar)
		{
			float yScale = 1.0f / (float)Math.Tan(fieldOfViewY / 2);
			Matrix m = new Matrix();
			m.M11 = yScale / aspectRatio;
			m.M22 = yScale;
			m.M33 = zfar / (zfar - znear);
			m.M34 = 1.0f;
			m.M43 = -znear * zfar / (zfar - znear);
			return m;
		}

		public static Matrix OrthoLH(float width, float height, float znear, float zfar)
		{
			Matrix m = Identity;
			m.M11 = 2.0f / width;
			m.M22 = 2.0f / height;
			m.M33 = 1.0f / (zfar - znear);
			m.M43 = znear / (znear - zfar);
			return m;
		}
	}
}

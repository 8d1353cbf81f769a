// Stand-in for XNA Game Studio 3.1 (Microsoft.Xna.Framework), which is not to be had: its math types,
// with XNA's conventions (row vectors, Transform(v, m) is v times m, a * b applies a first).
using System;

namespace Microsoft.Xna.Framework
{
    public struct Vector2
    {
        public float X, Y;
        public Vector2(float x, float y) { X = x; Y = y; }
        public static Vector2 Zero => new Vector2();
        public float Length() { return (float)Math.Sqrt(X * X + Y * Y); }
        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        public static Vector2 operator *(Vector2 a, Vector2 b) { return new Vector2(a.X * b.X, a.Y * b.Y); }
        public static Vector2 operator *(Vector2 a, float s) { return new Vector2(a.X * s, a.Y * s); }
        public static Vector2 operator *(float s, Vector2 a) { return a * s; }
        public static Vector2 operator /(Vector2 a, float s) { return new Vector2(a.X / s, a.Y / s); }
        public static bool operator ==(Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Vector2 && this == (Vector2)obj; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode(); }
    }

    public struct Vector3
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        public static Vector3 Zero => new Vector3();
        public static Vector3 Up => new Vector3(0, 1, 0);

        public static Vector3 Transform(Vector3 v, Matrix m)
        {
            return new Vector3(
                v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41,
                v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42,
                v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43);
        }

        /// <summary>
        /// Cross and Dot are internal here; in XNA they are public.
        /// </summary>
        internal static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }
        internal static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
        internal Vector3 Normalized()
        {
            float length = (float)Math.Sqrt(Dot(this, this));
            return new Vector3(X / length, Y / length, Z / length);
        }
    }

    public struct Quaternion
    {
        public float X, Y, Z, W;
        /// <summary>
        /// Internal in this stub; in XNA this constructor is public.
        /// </summary>
        internal Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        static Matrix Rows(params float[] m)
        {
            return new Matrix
            {
                M11 = m[0], M12 = m[1], M13 = m[2], M14 = m[3],
                M21 = m[4], M22 = m[5], M23 = m[6], M24 = m[7],
                M31 = m[8], M32 = m[9], M33 = m[10], M34 = m[11],
                M41 = m[12], M42 = m[13], M43 = m[14], M44 = m[15]
            };
        }
        float[] ToRows()
        {
            return new[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
        }

        public static Matrix CreateTranslation(float x, float y, float z)
        {
            return Rows(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, x, y, z, 1);
        }
        public static Matrix CreateTranslation(Vector3 position) { return CreateTranslation(position.X, position.Y, position.Z); }
        public static Matrix CreateScale(float x, float y, float z)
        {
            return Rows(x, 0, 0, 0, 0, y, 0, 0, 0, 0, z, 0, 0, 0, 0, 1);
        }
        public static Matrix CreateRotationZ(float radians)
        {
            float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
            return Rows(c, s, 0, 0, -s, c, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
        }

        // Right-handed: the camera looks down its own negative z axis.
        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            Vector3 z = new Vector3(cameraPosition.X - cameraTarget.X, cameraPosition.Y - cameraTarget.Y, cameraPosition.Z - cameraTarget.Z).Normalized();
            Vector3 x = Vector3.Cross(cameraUpVector, z).Normalized();
            Vector3 y = Vector3.Cross(z, x);
            return Rows(x.X, y.X, z.X, 0, x.Y, y.Y, z.Y, 0, x.Z, y.Z, z.Z, 0,
                -Vector3.Dot(x, cameraPosition), -Vector3.Dot(y, cameraPosition), -Vector3.Dot(z, cameraPosition), 1);
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            float[] left = a.ToRows(), right = b.ToRows(), product = new float[16];
            for (int row = 0; row < 4; row++)
                for (int column = 0; column < 4; column++)
                    for (int k = 0; k < 4; k++)
                        product[row * 4 + column] += left[row * 4 + k] * right[k * 4 + column];
            return Rows(product);
        }

        // Scale is the length of each of the first three rows (X negative for a mirroring matrix);
        // with a zero scale there is no rotation to recover, and false is returned.
        public bool Decompose(out Vector3 scale, out Quaternion rotation, out Vector3 translation)
        {
            translation = new Vector3(M41, M42, M43);
            Vector3 x = new Vector3(M11, M12, M13), y = new Vector3(M21, M22, M23), z = new Vector3(M31, M32, M33);
            scale = new Vector3((float)Math.Sqrt(Vector3.Dot(x, x)), (float)Math.Sqrt(Vector3.Dot(y, y)), (float)Math.Sqrt(Vector3.Dot(z, z)));
            if (Vector3.Dot(Vector3.Cross(x, y), z) < 0)
                scale.X = -scale.X;
            rotation = new Quaternion(0, 0, 0, 1);
            if (0 == scale.X || 0 == scale.Y || 0 == scale.Z)
                return false;
            float r11 = M11 / scale.X, r12 = M12 / scale.X, r13 = M13 / scale.X;
            float r21 = M21 / scale.Y, r22 = M22 / scale.Y, r23 = M23 / scale.Y;
            float r31 = M31 / scale.Z, r32 = M32 / scale.Z, r33 = M33 / scale.Z;
            float trace = r11 + r22 + r33, s;
            if (0 < trace)
            {
                s = (float)Math.Sqrt(trace + 1) * 2;
                rotation = new Quaternion((r23 - r32) / s, (r31 - r13) / s, (r12 - r21) / s, s / 4);
            }
            else if (r11 > r22 && r11 > r33)
            {
                s = (float)Math.Sqrt(1 + r11 - r22 - r33) * 2;
                rotation = new Quaternion(s / 4, (r12 + r21) / s, (r31 + r13) / s, (r23 - r32) / s);
            }
            else if (r22 > r33)
            {
                s = (float)Math.Sqrt(1 + r22 - r11 - r33) * 2;
                rotation = new Quaternion((r12 + r21) / s, s / 4, (r23 + r32) / s, (r31 - r13) / s);
            }
            else
            {
                s = (float)Math.Sqrt(1 + r33 - r11 - r22) * 2;
                rotation = new Quaternion((r31 + r13) / s, (r23 + r32) / s, s / 4, (r12 - r21) / s);
            }
            return true;
        }
    }

    public struct Point
    {
        public int X, Y;
        public Point(int x, int y) { X = x; Y = y; }
        public static bool operator ==(Point a, Point b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Point a, Point b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Point && this == (Point)obj; }
        public override int GetHashCode() { return X * 397 ^ Y; }
    }

    public struct Rectangle
    {
        public int X, Y, Width, Height;
        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
        public int Left => X;
        public int Top => Y;
        public int Right => X + Width;
        public int Bottom => Y + Height;
        public void Offset(Point amount) { Offset(amount.X, amount.Y); }
        public void Offset(int offsetX, int offsetY) { X += offsetX; Y += offsetY; }
    }
}

// Stand-in for the math types of Managed DirectX (namespace Microsoft.DirectX). It computes for
// real: the camera's walk, the tree collision and the teleport placement rest on it. Matrices
// hand their work on to System.Numerics, which uses the same row-vector convention.
using System;
using N=System.Numerics;

namespace Microsoft.DirectX
{
    public class DirectXException : Exception
    {
        public DirectXException(string message) : base(message) { }
    }

    public struct Vector2
    {
        public float X, Y;

        public Vector2(float x, float y) { X=x; Y=y; }

        public float Length() { return (float)Math.Sqrt(X*X+Y*Y); }

        public void Normalize()
        {
            float delka=Length();
            X/=delka;
            Y/=delka;
        }
    }

    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X=x; Y=y; Z=z; }

        public float Length() { return (float)Math.Sqrt(X*X+Y*Y+Z*Z); }

        public void Normalize() { Multiply(1/Length()); }

        public void Multiply(float s)
        {
            X*=s;
            Y*=s;
            Z*=s;
        }

        public void Subtract(Vector3 v)
        {
            X-=v.X;
            Y-=v.Y;
            Z-=v.Z;
        }
    }

    public struct Matrix
    {
        private N.Matrix4x4 m;

        private Matrix(N.Matrix4x4 m) { this.m=m; }

        public static Matrix Identity { get { return new Matrix(N.Matrix4x4.Identity); } }

        public static Matrix Translation(Vector3 v) { return Translation(v.X, v.Y, v.Z); }
        public static Matrix Translation(float x, float y, float z) { return new Matrix(N.Matrix4x4.CreateTranslation(x, y, z)); }
        public static Matrix RotationX(float uhel) { return new Matrix(N.Matrix4x4.CreateRotationX(uhel)); }
        public static Matrix RotationY(float uhel) { return new Matrix(N.Matrix4x4.CreateRotationY(uhel)); }
        public static Matrix RotationZ(float uhel) { return new Matrix(N.Matrix4x4.CreateRotationZ(uhel)); }

        // Left-handed view: the camera looks along +z of its own frame.
        public static Matrix LookAtLH(Vector3 eye, Vector3 at, Vector3 up)
        {
            N.Vector3 e=new N.Vector3(eye.X, eye.Y, eye.Z);
            N.Vector3 z=N.Vector3.Normalize(new N.Vector3(at.X, at.Y, at.Z)-e);
            N.Vector3 x=N.Vector3.Normalize(N.Vector3.Cross(new N.Vector3(up.X, up.Y, up.Z), z));
            N.Vector3 y=N.Vector3.Cross(z, x);
            return new Matrix(new N.Matrix4x4(x.X, y.X, z.X, 0, x.Y, y.Y, z.Y, 0, x.Z, y.Z, z.Z, 0,
                -N.Vector3.Dot(x, e), -N.Vector3.Dot(y, e), -N.Vector3.Dot(z, e), 1));
        }

        // Left-handed projection: depth runs from 0 at the near plane to 1 at the far plane.
        public static Matrix PerspectiveFovLH(float fovY, float aspect, float zNear, float zFar)
        {
            float h=1/(float)Math.Tan(fovY/2), hloubka=zFar/(zFar-zNear);
            return new Matrix(new N.Matrix4x4(h/aspect, 0, 0, 0, 0, h, 0, 0, 0, 0, hloubka, 1, 0, 0, -zNear*hloubka, 0));
        }

        public static Matrix operator *(Matrix a, Matrix b) { return new Matrix(a.m*b.m); }
    }
}

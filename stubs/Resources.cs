// Stand-in for the resources of Managed DirectX (namespace Microsoft.DirectX.Direct3D): buffers
// hold the data they are given, meshes their counts, textures their file's bytes, and the
// loaders throw a DirectXException when a file is missing, as the real ones do.
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Microsoft.DirectX.Direct3D
{
    [Flags] public enum VertexFormats { Position=2, Normal=16, Texture1=256 }
    public enum Usage { WriteOnly }
    public enum Pool { Default }
    public enum LockFlags { None }
    [Flags] public enum MeshFlags { Managed=1, OptimizeVertexCache=2 }

    public class GraphicsException : DirectXException
    {
        public GraphicsException(string message) : base(message) { }
    }

    public sealed class CustomVertex
    {
        public struct PositionTextured
        {
            public const VertexFormats Format=VertexFormats.Position|VertexFormats.Texture1;
            public float X, Y, Z, Tu, Tv;
        }

        public struct PositionNormalTextured
        {
            public const VertexFormats Format=VertexFormats.Position|VertexFormats.Normal|VertexFormats.Texture1;
            public float X, Y, Z, Nx, Ny, Nz, Tu, Tv;
        }

        public struct PositionNormal
        {
            public const VertexFormats Format=VertexFormats.Position|VertexFormats.Normal;
        }
    }

    // A buffer owns an array of its element type and count; Lock hands out that array itself.
    public abstract class GraphicsBuffer : IDisposable
    {
        protected readonly Array data;

        protected GraphicsBuffer(Type typeElement, int pocet) { data=Array.CreateInstance(typeElement, pocet); }

        public Array Lock(int offsetToLock, LockFlags flags) { return data; }
        public void Unlock() { }
        public void Dispose() { }
    }

    public class VertexBuffer : GraphicsBuffer
    {
        public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
            : base(typeVertexType, numVerts) { }

        public void SetData(object data, int lockAtOffset, LockFlags flags)
        {
            Array.Copy((Array)data, 0, this.data, lockAtOffset, ((Array)data).Length);
        }
    }

    public class IndexBuffer : GraphicsBuffer
    {
        public IndexBuffer(Type typeIndexType, int numberIndices, Device device, Usage usage, Pool pool)
            : base(typeIndexType, numberIndices) { }
    }

    public struct MeshOptions
    {
        public MeshFlags Value;
    }

    public struct AttributeRange
    {
        public int AttributeId;
    }

    public struct ExtendedMaterial
    {
        public Material Material3D;
        public string TextureFilename;
    }

    // A mesh keeps only its face and subset counts. Nothing is drawn, so its vertices, indices,
    // face order and normals are not kept or computed.
    public class Mesh
    {
        private static readonly Regex MATERIAL=new Regex(@"Material\s*\w*\s*\{\s*([^;]+);([^;]+);([^;]+);([^;]+);;([^{}]*\{\s*""([^""]*)"")?");
        private readonly int podmnozin;
        public readonly int NumberFaces;
        public readonly MeshOptions Options;

        /// <summary>
        /// The vertex count and format are dropped and one subset is assumed, whereas a real mesh
        /// keeps its NumberVertices and VertexFormat.
        /// </summary>
        public Mesh(int numFaces, int numVertices, MeshFlags options, VertexFormats vertexFormat, Device device) : this(numFaces, options, 1) { }

        private Mesh(int numFaces, MeshFlags options, int podmnozin)
        {
            NumberFaces=numFaces;
            Options.Value=options;
            this.podmnozin=podmnozin;
        }

        public void SetVertexBufferData(object data, LockFlags flags) { }
        public void SetIndexBufferData(object data, LockFlags flags) { }
        public void GenerateAdjacency(float epsilon, int[] adjacency) { }
        public void OptimizeInPlace(MeshFlags flags, int[] adjacencyIn) { }
        public void ComputeNormals() { }
        public void DrawSubset(int attributeId) { }

        public Mesh Clone(MeshFlags options, VertexFormats vertexFormat, Device device)
        {
            return new Mesh(NumberFaces, options, podmnozin);
        }

        public AttributeRange[] GetAttributeTable()
        {
            AttributeRange[] tabulka=new AttributeRange[podmnozin];
            for (int i=0; i < podmnozin; i++)
                tabulka[i].AttributeId=i;
            return tabulka;
        }

        public static Mesh FromFile(string filename, MeshFlags options, Device device)
        {
            ExtendedMaterial[] materialy;
            return FromFile(filename, options, device, out materialy);
        }

        // Reads a text .x file: one material for each Material in it, one subset for each
        // material (at least one).
        public static Mesh FromFile(string filename, MeshFlags options, Device device, out ExtendedMaterial[] materials)
        {
            if (!File.Exists(filename))
                throw new GraphicsException("File not found: "+filename);
            MatchCollection nalezy=MATERIAL.Matches(File.ReadAllText(filename));
            materials=new ExtendedMaterial[nalezy.Count];
            for (int i=0; i < nalezy.Count; i++)
            {
                GroupCollection g=nalezy[i].Groups;
                materials[i].Material3D.Diffuse=Color.FromArgb(Slozka(g[4]), Slozka(g[1]), Slozka(g[2]), Slozka(g[3]));
                materials[i].TextureFilename=g[6].Success ? g[6].Value : null;
            }
            // The mesh reports zero faces whatever the file holds, and a binary .x file gives no
            // materials and one subset, whereas D3DX reads both kinds of file and reports the
            // loaded face count.
            return new Mesh(0, options, Math.Max(1, nalezy.Count));
        }

        private static int Slozka(Group g)
        {
            return (int)Math.Round(255*float.Parse(g.Value.Trim(), CultureInfo.InvariantCulture));
        }
    }

    public class Texture
    {
        private readonly byte[] data;
        private Image obrazek;

        internal Texture(byte[] data) { this.data=data; }

        // Nothing samples the texture, so there are no mip levels to make.
        public void GenerateMipSubLevels() { }

        internal Image Obrazek
        {
            get
            {
                if (obrazek==null)
                    using (Image nacteny=Image.FromStream(new MemoryStream(data)))
                        obrazek=new Bitmap(nacteny);
                return obrazek;
            }
        }
    }

    public static class TextureLoader
    {
        public static Texture FromFile(Device device, string srcFile)
        {
            if (!File.Exists(srcFile))
                throw new GraphicsException("File not found: "+srcFile);
            // The bytes are not decoded here, so a file that is not an image fails only when a
            // Sprite first draws it, whereas the real loader throws at load.
            return new Texture(File.ReadAllBytes(srcFile));
        }
    }
}

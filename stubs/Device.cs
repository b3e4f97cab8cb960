// Stand-in for the Direct3D device of Managed DirectX (namespace Microsoft.DirectX.Direct3D).
// The 3D scene is not rebuilt: the device keeps the state that it is given, and what a person
// sees is a back buffer the size of the window, cleared to a colour, with the overlays drawn on
// it (Font, Sprite) and put on the window by Present. The primitives draw nothing.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    public enum DeviceType { Hardware }
    public enum CreateFlags { HardwareVertexProcessing, SoftwareVertexProcessing }
    public enum SwapEffect { Discard }
    public enum DepthFormat { D16 }
    [Flags] public enum ClearFlags { Target=1, ZBuffer=2 }
    public enum Cull { CounterClockwise }
    public enum Blend { SourceAlpha, InvSourceAlpha }
    public enum FillMode { Solid, WireFrame }
    public enum TextureOperation { Disable, SelectArg1, Modulate }
    public enum TextureArgument { Diffuse, TextureColor }
    public enum TextureFilter { Point, Linear, Anisotropic }
    public enum TextureAddress { Mirror }
    public enum LightType { Directional, Spotlight }
    public enum PrimitiveType { TriangleList, TriangleStrip }

    public static class Geometry
    {
        public static float DegreeToRadian(float stupne) { return stupne*(float)Math.PI/180; }
    }

    public class PresentParameters
    {
        public bool Windowed, EnableAutoDepthStencil;
        public SwapEffect SwapEffect;
        public DepthFormat AutoDepthStencilFormat;
    }

    // The stand-in's own fixed capabilities: no hardware transform, linear and point filtering.
    public static class Manager
    {
        public static Caps GetDeviceCaps(int adapter, DeviceType deviceType) { return new Caps(); }
    }

    public class Caps
    {
        public readonly DeviceCaps DeviceCaps=new DeviceCaps();
        public readonly FilterCaps TextureFilterCaps=new FilterCaps();
    }

    public class DeviceCaps
    {
        public readonly bool SupportsHardwareTransformAndLight=false;
    }

    public class FilterCaps
    {
        public readonly bool SupportsMipMapLinear=true, SupportsMipMapPoint=true, SupportsMagnifyAnisotropic=false, SupportsMagnifyLinear=true;
    }

    public struct Material
    {
        public Color Diffuse, Ambient;
    }

    public class Light
    {
        public LightType Type;
        public Color Diffuse;
        public Vector3 Position, Direction;
        public float InnerConeAngle, OuterConeAngle, Falloff, Attenuation0, Attenuation1, Attenuation2, Range;
        public bool Enabled;
    }

    public class Transforms
    {
        public Matrix World, View, Projection;
    }

    public class RenderStateManager
    {
        public Cull CullMode;
        public bool ZBufferEnable, ZBufferWriteEnable, Lighting, AlphaBlendEnable;
        public Blend SourceBlend, DestinationBlend;
        public FillMode FillMode;
        public Color Ambient;
    }

    public class TextureStateManager
    {
        public TextureOperation ColorOperation, AlphaOperation;
        public TextureArgument ColorArgument1, ColorArgument2, AlphaArgument1;
    }

    public class SamplerStateManager
    {
        public TextureFilter MinFilter, MagFilter, MipFilter;
        public TextureAddress AddressU, AddressV;
    }

    public class Device : IDisposable
    {
        private const int STUPNU=8;
        private readonly Control okno;
        private Bitmap zadniBuffer;

        public readonly RenderStateManager RenderState=new RenderStateManager();
        public readonly TextureStateManager[] TextureState=Nove<TextureStateManager>();
        public readonly SamplerStateManager[] SamplerState=Nove<SamplerStateManager>();
        public readonly Light[] Lights=Nove<Light>();
        public readonly Transforms Transform=new Transforms();
        public Material Material;
        public VertexFormats VertexFormat;
        public IndexBuffer Indices;

        /// <summary>
        /// Only the window is kept: the adapter, flags and presentation parameters are ignored and
        /// nothing can fail, whereas the real constructor creates a device from them and throws
        /// when it cannot.
        /// </summary>
        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, PresentParameters presentationParameters)
        {
            okno=renderWindow;
        }

        private static T[] Nove<T>() where T : new()
        {
            T[] pole=new T[STUPNU];
            for (int i=0; i < STUPNU; i++)
                pole[i]=new T();
            return pole;
        }

        /// <summary>
        /// Both keep nothing, unlike the real device, which binds the texture to the stage or the
        /// vertex buffer to the stream for later draws.
        /// </summary>
        public void SetTexture(int stage, Texture texture) { }
        public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes) { }

        public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
        {
            Size velikost=okno.ClientSize;
            if (zadniBuffer==null||zadniBuffer.Size!=velikost)
            {
                if (zadniBuffer!=null)
                    zadniBuffer.Dispose();
                zadniBuffer=new Bitmap(Math.Max(velikost.Width, 1), Math.Max(velikost.Height, 1));
            }
            // Only Target is acted on: there is no depth or stencil buffer here, so ZBuffer,
            // zdepth and stencil are ignored, while Direct3D clears the depth buffer for
            // ClearFlags.ZBuffer.
            if ((flags&ClearFlags.Target)!=0)
                using (Graphics g=Graphics.FromImage(zadniBuffer))
                    g.Clear(color);
        }

        internal Graphics Kreslit() { return Graphics.FromImage(zadniBuffer); }

        public void BeginScene() { }
        public void EndScene() { }
        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) { }
        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primCount) { }

        public void Present()
        {
            using (Graphics g=okno.CreateGraphics())
                g.DrawImageUnscaled(zadniBuffer, 0, 0);
        }

        public void Dispose()
        {
            if (zadniBuffer!=null)
                zadniBuffer.Dispose();
            zadniBuffer=null;
        }
    }
}

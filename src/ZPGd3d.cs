/*
 * Renders a first-person walk over a 128 × 128 heightmap terrain with Managed DirectX, with a
 * skybox, 50 spinning collectible items, five chained teleports and 100 camera-facing tree quads,
 * steered by WASD and the mouse. Main loads the heights, then InicializaceGrafiky creates the
 * device and every mesh and buffer, then Run calls Render and Application.DoEvents until the form
 * closes. The eye stays at the world origin. posun holds the negated camera position, and each
 * world matrix adds Translation(posun), so the scene moves instead of the camera. Heights must be
 * loaded before the vertex buffer is filled, and the terrain vertex array verts is kept for
 * ground-height lookups while walking.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Collections;

namespace Zpg
{
	/// <summary>
	/// The form is the device window and holds all scene state in fields shared by the setup,
	/// render and input methods.
	/// </summary>
	public class ZpgD3D : System.Windows.Forms.Form
	{
        /// <summary>
        /// Number of terrain vertices along each side of the grid; grid cell (x, y) becomes vertex
        /// x + y*VELIKOST.
        /// </summary>
        private const short VELIKOST = 128;
        /// <summary>
        /// World units between neighbouring vertices, so a 128-vertex side spans 0 to 254 units and
        /// grid coordinates are world coordinates divided by 2.
        /// </summary>
        private const float ROZTEC = 2.0f;
        /// <summary>
        /// Walking speed in world units per second; Pohyb multiplies it by the elapsed milliseconds
        /// / 1000.
        /// </summary>
        private const float RYCHLOST = 3.0f;
        /// <summary>
        /// Eye height above the terrain surface, added to the sampled ground height whenever
        /// posun.Z is set.
        /// </summary>
        private const float VYSKA = 1.85f;
        /// <summary>
        /// Half period in seconds of the sun cycle: sin(PI*TickCount/(DEN*1000)) is positive for 60
        /// s and negative for the next 60 s.
        /// </summary>
        private const float DEN = 60f;
        /// <summary>
        /// Number of collectible items placed by VytvoritObjekty, also shown as the maximum in the
        /// score text.
        /// </summary>
        private const int OBJEKTU = 50;
        private const int STROMU = 100;
        private const float ZPOMALENI = 0.5f;
        /// <summary>
        /// Mouse divisor: a cursor offset of 500 pixels from the window centre turns the view by
        /// one radian.
        /// </summary>
        private const float CITLIVOST = 500.0f;

        /// <summary>
        /// Heading in radians; 0 faces world +Y. Movement, the flashlight and the teleport landing
        /// offset all read it.
        /// </summary>
        public static float yaw = 0f;
        /// <summary>
        /// PohybMysi keeps this within ±PI/2.
        /// </summary>
        private float pitch = 0.0f;
        /// <summary>
        /// When true, moving the mouse up (smaller Y) increases pitch; the U key toggles it.
        /// </summary>
        private bool inveratace = true;
        /// <summary>
        /// When false, NastaveniSvetel leaves light 0's direction as it was last set.
        /// </summary>
        private bool pohybSlunce = true;
        private bool baterka = true;

        /// <summary>
        /// Ground heights indexed [gridX, gridY]. Each value is a file byte divided by 10, so the
        /// range is 0 to 25.5.
        /// </summary>
        private float[,] heightData;

        /// <summary>
        /// Negated camera position in world units. The start value (-127, -127) puts the eye at
        /// world (127, 127), grid (63.5, 63.5); Run fills in Z.
        /// </summary>
        private Vector3 posun = new Vector3(0 - 127f, 0 - 127f, 0f);
        /// <summary>
        /// Forward (pohybVpred) and sideways (pohybUkrok) inputs, each -1, 0 or 1, set on key press
        /// and cleared on release.
        /// </summary>
        private short pohybVpred = 0;
        private short pohybUkrok = 0;

        private Device device = null;
        private VertexBuffer vertexBuffer = null;
        private IndexBuffer indexBuffer = null;
        private Mesh meshTeren=null;
        private Texture texturaTerenu = null;
        /// <summary>
        /// Terrain vertices as filled by VytvoritVertexBuffer; Pohyb and PocatecniVyska read ground
        /// heights from this array after the buffer is unlocked.
        /// </summary>
        private CustomVertex.PositionTextured[] verts;
        private short[] indices;
        /// <summary>
        /// TickCount of the previous Pohyb call, which gives the per-frame time step.
        /// </summary>
        private long tiku = 0;
        private Microsoft.DirectX.Direct3D.Font text;
        /// <summary>
        /// Start of the current frame-rate window; Frames counts the frames drawn since then.
        /// </summary>
        private int pocetTiku = 1;
        private int Frames = 0;
        private float snimkovaciFrekvence = 0;
        private Mesh meshSkyboxu;
        private Material[] materialySkyboxu;
        private Texture[] texturySkyboxu;
        private Mesh meshObjektu;
        private Texture texturaObjektu;
        /// <summary>
        /// One row per item: grid X, grid Y, and 1 while the item is present or 0 once it is
        /// collected.
        /// </summary>
        private int[,] polohaObjektu;
        private int sebranoObjektu;

        private bool sitTrojuhelniku = false;
        private bool objekty = true;
        /// <summary>
        /// Selected console page, cycling from 1 to 3; texture index 0 is kept for the teleport
        /// flash.
        /// </summary>
        private int cisloKonzole = 1;
        private bool konzole = false;

        private Sprite konzoleSprite;
        private Texture[] konzoleTextura;

        /// <summary>
        /// One row per teleport: grid X, grid Y and the row index of its destination teleport.
        /// </summary>
        private int[,] teleporty;
        private Mesh meshTeleportu;
        private Texture texturaTeleportu;
        /// <summary>
        /// Index of the teleport in use, or -1 when none is running; pocatekTeleportace holds the
        /// TickCount at which it began.
        /// </summary>
        private int teleportace = -1;
        private long pocatekTeleportace = 0;

        /// <summary>
        /// Strom items, re-sorted every frame by RenderStromu.
        /// </summary>
        private ArrayList stromy = new ArrayList();
        private Texture texturaStromu;
        /// <summary>
        /// Four-vertex quad shared by every tree.
        /// </summary>
        private VertexBuffer stromVertexBuffer=null;

        /// <summary>
        /// Only sets the window size and title and hooks up the input handlers; Main sets up the
        /// graphics later.
        /// </summary>
        public ZpgD3D()
        {
            this.Size=new System.Drawing.Size(800, 600);
            this.Text="Petr Dorsanix - ZPG Semestrální práce";
            this.MouseMove+=new System.Windows.Forms.MouseEventHandler(this.PohybMysi);
            this.KeyDown+=new System.Windows.Forms.KeyEventHandler(this.StiskKlavesy);
            this.KeyUp+=new System.Windows.Forms.KeyEventHandler(this.UvolneniKlavesy);
        }

        /// <summary>
        /// Fills heightData from mapa128x128.raw next to the executable, one byte per cell. Bytes
        /// are read row by row but stored with both axes swapped and reversed: byte (i, j) goes to
        /// [127 - j, 127 - i], so the first byte lands at [127, 127] and the second at [126, 127].
        /// A missing file shows a message and leaves a flat map at height 0. A file shorter than
        /// 16384 bytes makes ReadByte throw EndOfStreamException, which is not caught here.
        /// </summary>
        private void NacistVysky()
        {
            heightData=new float[VELIKOST, VELIKOST];
            try
            {
                FileStream f=new FileStream(Application.StartupPath+"\\mapa128x128.raw", FileMode.Open, FileAccess.Read);
                BinaryReader fs=new BinaryReader(f);
                for (int i=0; i < VELIKOST; i++)
                    for (int j=0; j < VELIKOST; j++)
                        heightData[VELIKOST - 1 - j, VELIKOST - 1 - i]=fs.ReadByte()/10f;
                fs.Close();
            }
            catch(FileNotFoundException)
            {
                MessageBox.Show("Nelze nacist vyskovy soubor:\n"+Application.StartupPath+"\\mapa128x128.raw"+"\nNastavuji vysky na 0m", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                for (int i=0; i < VELIKOST; i++)
                    for (int j=0; j < VELIKOST; j++)
                        heightData[VELIKOST - 1 - j, VELIKOST - 1 - i]=0;
            }
        }
        //inicializace
        public bool InicializaceGrafiky()
        {
            try
            {
                PresentParameters presentParams=new PresentParameters();
                presentParams.Windowed=true;
                presentParams.SwapEffect=SwapEffect.Discard;
                presentParams.EnableAutoDepthStencil=true;
                presentParams.AutoDepthStencilFormat=DepthFormat.D16;

                CreateFlags flags;
                if (Manager.GetDeviceCaps(0, DeviceType.Hardware).DeviceCaps.SupportsHardwareTransformAndLight)
                    flags=CreateFlags.HardwareVertexProcessing;
                else
                    flags=CreateFlags.SoftwareVertexProcessing;
                device=new Device(0, DeviceType.Hardware, this, flags, presentParams);
                // Counter-clockwise faces are dropped, so the winding chosen in
                // VytvoritIndexBuffer decides which side of the terrain is visible.
                device.RenderState.CullMode=Cull.CounterClockwise;
                device.RenderState.ZBufferEnable=true;
                device.RenderState.ZBufferWriteEnable=true;
                device.RenderState.Lighting=true;
                // Blending by source alpha applies to every draw that follows, including the tree
                // quads and the sprites.
                device.RenderState.AlphaBlendEnable=true;
                device.RenderState.SourceBlend=Blend.SourceAlpha;
                device.RenderState.DestinationBlend=Blend.InvSourceAlpha;

                //textura
                NastaveniTextur();


                // 128 × 128 = 16384 vertices; the largest index, 16383, fits in the short indices
                // used below.
                vertexBuffer=new VertexBuffer(typeof(CustomVertex.PositionTextured), VELIKOST*VELIKOST, device, Usage.WriteOnly, CustomVertex.PositionTextured.Format, Pool.Default);
                this.VytvoritVertexBuffer(vertexBuffer);

                // 127 × 127 cells, two triangles per cell and three indices per triangle, giving
                // 96774 shorts.
                indexBuffer=new IndexBuffer(typeof(short), (VELIKOST-1)*(VELIKOST-1)*2*3, device, Usage.WriteOnly, Pool.Default);
                this.VytvoritIndexBuffer(indexBuffer);
                // VytvoritMesh copies verts and indices, so it must follow both buffer fills.
                // VytvoritStromy must follow VytvoritObjekty and VytvoritTeleporty because tree
                // placement checks their positions.
                VytvoritMesh();
                VytvoritSkybox();
                VytvoritObjekty();
                VytvoritTeleporty();
                VytvoritStromy();

                // Index 0 is the full-screen teleport flash; indices 1 to 3 are the console pages
                // picked by cisloKonzole. These file names are resolved against the current
                // directory, not Application.StartupPath.
                konzoleTextura=new Texture[4];
                konzoleTextura[0]=TextureLoader.FromFile(device, "konzole_tel.jpg");
                konzoleTextura[1]=TextureLoader.FromFile(device, "konzole1.jpg");
                konzoleTextura[2]=TextureLoader.FromFile(device, "konzole2.jpg");
                konzoleTextura[3]=TextureLoader.FromFile(device, "konzole3.jpg");
                konzoleSprite=new Sprite(device);

                return true;
           }
            catch(DirectXException)
            {
                MessageBox.Show("Selhala inicializace direct3D.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
        //nastavení textury
        public void NastaveniTextur()
        {
            texturaTerenu=TextureLoader.FromFile(device, Application.StartupPath+"\\texturaTeren.jpg");
            device.SetTexture(0, texturaTerenu);
            device.TextureState[0].ColorOperation=TextureOperation.Modulate;
            device.TextureState[0].ColorArgument1=TextureArgument.TextureColor;
            device.TextureState[0].ColorArgument2=TextureArgument.Diffuse;
            device.TextureState[0].AlphaOperation=TextureOperation.Disable;
            device.TextureState[0].AlphaOperation=TextureOperation.SelectArg1;
            device.TextureState[0].AlphaArgument1=TextureArgument.TextureColor;

            Caps caps=Manager.GetDeviceCaps(0, DeviceType.Hardware);

            if (caps.TextureFilterCaps.SupportsMipMapLinear)
            {
                device.SamplerState[0].MinFilter=TextureFilter.Linear;
                device.SamplerState[0].MagFilter=TextureFilter.Linear;
                device.SamplerState[0].MipFilter=TextureFilter.Linear;
                texturaTerenu.GenerateMipSubLevels();
            }
            else if (caps.TextureFilterCaps.SupportsMipMapPoint)
            {
                device.SamplerState[0].MinFilter=TextureFilter.Point;
                device.SamplerState[0].MagFilter=TextureFilter.Point;
                device.SamplerState[0].MipFilter=TextureFilter.Point;
                texturaTerenu.GenerateMipSubLevels();
            }
            else if (caps.TextureFilterCaps.SupportsMagnifyAnisotropic)
            {
                device.SamplerState[0].MinFilter=TextureFilter.Anisotropic;
                device.SamplerState[0].MagFilter=TextureFilter.Anisotropic;
            }
            else if (caps.TextureFilterCaps.SupportsMagnifyLinear)
            {
                device.SamplerState[0].MinFilter=TextureFilter.Linear;
                device.SamplerState[0].MagFilter=TextureFilter.Linear;
            }
            else
            {
                device.SamplerState[0].MinFilter=TextureFilter.Point;
                device.SamplerState[0].MagFilter=TextureFilter.Point;
            }

            // Mirror addressing reflects the texture at each integer coordinate.
            // VytvoritVertexBuffer relies on this, since Tu alternates between 0 and 1 per column
            // and Tv can drop below 0.
            device.SamplerState[0].AddressU=TextureAddress.Mirror;
            device.SamplerState[0].AddressV=TextureAddress.Mirror;
        }

        //naplnění vertexbufferu
        public void VytvoritVertexBuffer(VertexBuffer buffer)
        {
            verts=(CustomVertex.PositionTextured[])buffer.Lock(0, 0);
            for (int x=0; x < VELIKOST; x++)
            {
                for (int y=0; y < VELIKOST; y++)
                {
                    verts[x+y*VELIKOST].X=ROZTEC*x;
                    verts[x+y*VELIKOST].Y=ROZTEC*y;
                    verts[x+y*VELIKOST].Z=heightData[x, y];
                }
            }
            ///texturování
            for (int x=0; x < VELIKOST; x++)
            {
                for (int y=0; y < VELIKOST; y++)
                {
                    // Even columns get Tu = 0 and odd columns Tu = 1, so each cell spans the full
                    // texture width, mirrored on every other column.
                    if (x/2.0==Math.Truncate(x/2.0))
                        verts[x+y*VELIKOST].Tu=0;
                    else
                        verts[x+y*VELIKOST].Tu=1;

                    // The integer part of the height, 0 to 25, picks a band hodnota/26 of the V
                    // range. For example, height 12.7 gives Tv = 12/26 ≈ 0.462 on this row and
                    // 13/26 = 0.5 on the row above.
                    int hodnota=(int)Math.Truncate(heightData[x, y]);

                    // Only even rows are visited, and each visit sets its own row and row y + 1.
                    // Because VELIKOST is even, the last pair is rows 126 and 127, so y + 1 stays
                    // in range.
                    if (y/2.0==Math.Truncate(y/2.0))
                    {
                        // If the row below already ends at this band's Tv, the cell between the
                        // two rows would get no V span, so the pair shifts down one band. For
                        // hodnota 0 this gives -1/26, which mirror addressing reflects.
                        if (y==0||verts[x+(y-1)*VELIKOST].Tv!=hodnota/26f)
                        {
                            verts[x+y*VELIKOST].Tv=hodnota/26f;
                            verts[x+(y+1)*VELIKOST].Tv=(hodnota+1)/26f;
                        }
                        else
                        {
                            verts[x+y*VELIKOST].Tv=(hodnota-1)/26f;
                            verts[x+(y+1)*VELIKOST].Tv=hodnota/26f;
                        }
                    }
                }
            }
            buffer.Unlock();


        }
        //naplnění indexbufferu
        public void VytvoritIndexBuffer(IndexBuffer indexbuffer)
        {
            indices=(short[])indexbuffer.Lock(0, 0);
            for (int i=0; i < VELIKOST-1; i++)
            {
                for (int j=0; j < VELIKOST-1; j++)
                {
                    indices[(i+j*(VELIKOST-1))*6+0]=(short)(i+1+(j+1)*VELIKOST);
                    indices[(i+j*(VELIKOST-1))*6+2]=(short)(i+1+(j)*VELIKOST);
                    indices[(i+j*(VELIKOST-1))*6+1]=(short)(i+(j)*VELIKOST);
                    indices[(i+j*(VELIKOST-1))*6+3]=(short)(i+1+(j+1)*VELIKOST);
                    indices[(i+j*(VELIKOST-1))*6+5]=(short)(i+(j)*VELIKOST);
                    indices[(i+j*(VELIKOST-1))*6+4]=(short)(i+(j+1)*VELIKOST);
                }
            }
            indexbuffer.Unlock();
        }

        //vytvoření Meshe z Vertexbuffer a Indexbuffer
        private void VytvoritMesh()
        {
            meshTeren=new Mesh((VELIKOST-1)*(VELIKOST-1)*2, VELIKOST*VELIKOST, MeshFlags.Managed, CustomVertex.PositionTextured.Format, device);
            meshTeren.SetVertexBufferData(verts, LockFlags.None);
            meshTeren.SetIndexBufferData(indices, LockFlags.None);
            int[] adjacencyBuffer=new int[meshTeren.NumberFaces*3];
            meshTeren.GenerateAdjacency(5.5f, adjacencyBuffer);
            meshTeren.OptimizeInPlace(MeshFlags.OptimizeVertexCache, adjacencyBuffer);
            meshTeren=meshTeren.Clone(meshTeren.Options.Value, CustomVertex.PositionNormalTextured.Format, device);
            meshTeren.ComputeNormals();
        }

        //vytvoření skyboxu
        private void VytvoritSkybox()
        {
            ExtendedMaterial[] extendedMaterials;
            meshSkyboxu=Mesh.FromFile("skybox.x", MeshFlags.Managed, device, out extendedMaterials);

            if (extendedMaterials!=null&&extendedMaterials.Length > 0)
            {
                materialySkyboxu=new Material[extendedMaterials.Length];
                texturySkyboxu=new Texture[extendedMaterials.Length];
                for (int i=0; i < extendedMaterials.Length; i++)
                {
                    materialySkyboxu[i]=extendedMaterials[i].Material3D;
                    materialySkyboxu[i].Ambient=materialySkyboxu[i].Diffuse;
                    if (extendedMaterials[i].TextureFilename!=null&&extendedMaterials[i].TextureFilename !=string.Empty)
                    {
                        texturySkyboxu[i]=TextureLoader.FromFile(device, extendedMaterials[i].TextureFilename);
                    }
                }
            }
            meshSkyboxu =meshSkyboxu.Clone(meshSkyboxu.Options.Value, CustomVertex.PositionNormalTextured.Format, device);
            meshSkyboxu.ComputeNormals();
        }

        //vytvoření objektu a umístění na mapu
        private void VytvoritObjekty()
        {
            meshObjektu=Mesh.FromFile("zpg.x", MeshFlags.Managed, device);
            meshObjektu=meshObjektu.Clone(meshObjektu.Options.Value, CustomVertex.PositionNormal.Format, device);
            meshObjektu.ComputeNormals();
            texturaObjektu=TextureLoader.FromFile(device, Application.StartupPath+"\\objekt.dds");
            sebranoObjektu=0;
            
            polohaObjektu=new int[OBJEKTU, 3];
            Random random=new Random();
            for (int i=0; i < OBJEKTU; i++)
            {
                polohaObjektu[i, 0]=random.Next(5, VELIKOST-5);
                polohaObjektu[i, 1]=random.Next(5, VELIKOST-5);
                polohaObjektu[i, 2]=1;
            }
        }
        //souřadnice teleportů
        private void VytvoritTeleporty()
        {
            teleporty=new int[5, 3];
            teleporty[0, 0]=32;
            teleporty[0, 1]=32;
            teleporty[0, 2]=1;
            teleporty[1, 0]=32;
            teleporty[1, 1]=96;
            teleporty[1, 2]=2;
            teleporty[2, 0]=76;
            teleporty[2, 1]=68;
            teleporty[2, 2]=3;
            teleporty[3, 0]=96;
            teleporty[3, 1]=32;
            teleporty[3, 2]=4;
            teleporty[4, 0]=96;
            teleporty[4, 1]=96;
            teleporty[4, 2]=0;

            meshTeleportu=Mesh.FromFile("teleport.x", MeshFlags.Managed, device);
            meshTeleportu=meshTeleportu.Clone(meshTeleportu.Options.Value, CustomVertex.PositionNormal.Format, device);
            meshTeleportu.ComputeNormals();
            texturaTeleportu=TextureLoader.FromFile(device, Application.StartupPath+"\\teleport.dds");
        }
        //vytvoření stromu a umístění
        private void VytvoritStromy()
        {
            Random random=new Random();
            for (int i=0; i < STROMU; i++)
            {
                Strom strom=new Strom();
                bool dalsi=false;
                while (!dalsi)
                {
                    strom.pozice.X=random.Next(5, VELIKOST-5);
                    strom.pozice.Y=random.Next(5, VELIKOST-5);
                    dalsi=true;
                    // A tree spot is rejected if its height is above 5, or if it is within 2
                    // grid cells of another tree, an item or a teleport. Candidates are drawn
                    // again until one passes.
                    if (heightData[(int)strom.pozice.X, (int)strom.pozice.Y] > 5)
                        dalsi=false;
                    if (stromy.Count>0)
                        for (int j=0; j < stromy.Count; j++)
                        {
                            if (Math.Pow(strom.pozice.X-((Strom)stromy[j]).pozice.X, 2)+Math.Pow(strom.pozice.Y-((Strom)stromy[j]).pozice.Y, 2) < 4)
                                dalsi=false;
                        }
                    for (int j=0; j < OBJEKTU; j++)
                    {
                        if (Math.Pow(strom.pozice.X-polohaObjektu[j, 0], 2)+Math.Pow(strom.pozice.Y-polohaObjektu[j, 1], 2) < 4)
                            dalsi=false;
                    }
                    // Length of a 5 × 3 array is 15, so Length / 3 gives the 5 teleport rows.
                    for (int j=0; j < teleporty.Length/3; j++)
                    {
                        if (Math.Pow(strom.pozice.X-teleporty[j, 0], 2)+Math.Pow(strom.pozice.Y-teleporty[j, 1], 2) < 4)
                            dalsi=false;
                    }
                }
                stromy.Add(strom);
            }
            // The quad stands in the X–Z plane, 4 units wide (±ROZTEC) and 6 units high (±1.5 ×
            // ROZTEC), facing +Y. Its bottom edge at Z = -3 meets the ground because RenderStromu
            // lifts it 3 units above the terrain.
            texturaStromu=TextureLoader.FromFile(device, Application.StartupPath+"\\strom.dds");
            stromVertexBuffer=new VertexBuffer(typeof(CustomVertex.PositionNormalTextured),
                4, device, Usage.WriteOnly, CustomVertex.PositionNormalTextured.Format, Pool.Default);
            // This local array hides the verts field, so the terrain vertices used for height
            // lookups are left untouched.
            CustomVertex.PositionNormalTextured[] verts =new CustomVertex.PositionNormalTextured[4];

            // The strip order bottom-left, top-left, bottom-right, top-right forms two triangles.
            // Tv = 1 at the bottom and 0 at the top keeps the image upright.
            verts[0].X=0-ROZTEC;
            verts[0].Y=0;
            verts[0].Z=0-ROZTEC*1.5f;
            verts[0].Nx=0;
            verts[0].Ny=1;
            verts[0].Nz=0;
            verts[0].Tu=0;
            verts[0].Tv=1;

            verts[1].X=0-ROZTEC;
            verts[1].Y=0;
            verts[1].Z=ROZTEC*1.5f;
            verts[1].Nx=0;
            verts[1].Ny=1;
            verts[1].Nz=0;
            verts[1].Tu=0;
            verts[1].Tv=0;

            verts[2].X=ROZTEC;
            verts[2].Y=0;
            verts[2].Z=0-ROZTEC*1.5f;
            verts[2].Nx=0;
            verts[2].Ny=1;
            verts[2].Nz=0;
            verts[2].Tu=1;
            verts[2].Tv=1;

            verts[3].X=ROZTEC;
            verts[3].Y=0;
            verts[3].Z=ROZTEC*1.5f;
            verts[3].Nx=0;
            verts[3].Ny=1;
            verts[3].Nz=0;
            verts[3].Tu=1;
            verts[3].Tv=0;

            stromVertexBuffer.SetData(verts, 0, LockFlags.None);
        }

        /// <summary>
        /// Draws each uncollected item and collects it when the camera comes within 1 unit of it in
        /// both X and Y.
        /// </summary>
        private void RenderObjekty()
        {
            for (int n=0; n < OBJEKTU; n++)
            {
                if (polohaObjektu[n, 2]==1)
                {
                    device.Transform.World=Matrix.Identity;
                    // The matrices apply left to right: the mesh is turned upright, moved 0.8
                    // units off the Z axis, spun about Z once every 8000 ms, then carried by posun
                    // to its cell. Its height bobs ±0.5 around 1 unit above the ground with the
                    // same 8-second period; at TickCount 2000 the lift is 1.5.
                    device.Transform.World*=Matrix.RotationX((float)(Math.PI/2.0));

                    device.Transform.World*=Matrix.Translation(-ROZTEC*0.4f, 0, 0);
                    device.Transform.World*=Matrix.RotationZ((float)(-Math.PI*Environment.TickCount/4000.0));
                    device.Transform.World*=Matrix.Translation(posun);
                    device.Transform.World*=Matrix.Translation(polohaObjektu[n, 0]*ROZTEC, polohaObjektu[n, 1]*ROZTEC, 1+0.5f*(float)(Math.Sin(Math.PI*Environment.TickCount/4000.0))+heightData[polohaObjektu[n, 0], polohaObjektu[n, 1]]);

                    device.SetTexture(0, texturaObjektu);
                    for (int i=0; i < meshObjektu.GetAttributeTable().Length ; i++)
                    {
                        meshObjektu.DrawSubset(i);
                    }
                    // posun.X + 2·gridX is the item's offset from the eye, so both offsets under 1
                    // mean the camera is inside a 2 × 2 box around the item. The check runs after
                    // drawing, so a collected item still appears on that frame.
                    if (Math.Abs(posun.X+polohaObjektu[n, 0]*ROZTEC) < 1.0f&&Math.Abs(posun.Y+polohaObjektu[n, 1]*ROZTEC) < 1.0f)
                    {
                        polohaObjektu[n, 2]=0;
                        sebranoObjektu++;
                    }
                }
            }
        }

        /// <summary>
        /// Draws the selected console page as a 700 × 500 region placed at screen pixel (50, 50),
        /// with alpha 100 of 255 so the scene shows through.
        /// </summary>
        private void RenderKonzole()
        {
            this.konzoleSprite.Begin(SpriteFlags.AlphaBlend);
            this.konzoleSprite.Draw(konzoleTextura[cisloKonzole], new Rectangle(0, 0, 700, 500),
                new Vector3(0, 0, 0), new Vector3(50, 50, 0), Color.FromArgb(100, 255, 255, 255));
            this.konzoleSprite.End();
        }

        /// <summary>
        /// Draws each teleport twice, at 0.25 and 2.75 units above its ground, turned about Z
        /// toward the camera. It starts a teleport when the camera steps within 1 unit of one in X
        /// and Y while no teleport is running.
        /// </summary>
        private void RenderTeleport()
        {
            for (int n=0; n < teleporty.Length/3; n++)
            {

                device.Transform.World=Matrix.Identity;
                // The angle is acos of (camera Y - teleport Y) / distance, with its sign set by
                // which side of the teleport the camera is on in X. Example: with the camera at
                // world (54, 64) and the teleport at cell (32, 32) = (64, 64), the Y difference is
                // 0, acos gives PI/2, and since 54 < 64 the turn is +PI/2.
                if (-posun.X < teleporty[n, 0]*ROZTEC)
                    device.Transform.World*=Matrix.RotationZ((float)Math.Acos(((-posun.Y)-(teleporty[n, 1]*ROZTEC))/Math.Sqrt(Math.Pow(posun.X+teleporty[n, 0]*ROZTEC, 2)+Math.Pow(posun.Y+teleporty[n, 1]*ROZTEC, 2))));
                else
                    device.Transform.World*=Matrix.RotationZ((float)(-Math.Acos(((-posun.Y)-(teleporty[n, 1]*ROZTEC))/Math.Sqrt(Math.Pow(posun.X+teleporty[n, 0]*ROZTEC, 2)+Math.Pow(posun.Y+teleporty[n, 1]*ROZTEC, 2)))));
                device.Transform.World*=Matrix.Translation(posun);
                device.Transform.World*=Matrix.Translation(teleporty[n, 0]*ROZTEC, teleporty[n, 1]*ROZTEC, 0.25f+heightData[teleporty[n, 0], teleporty[n, 1]]);

                device.SetTexture(0, texturaTeleportu);
                for (int i=0; i < meshTeleportu.GetAttributeTable().Length; i++)
                {
                    meshTeleportu.DrawSubset(i);
                }
                // Post-multiplying adds 2.5 in world Z, so the second copy stands 2.5 units above
                // the first.
                device.Transform.World*=Matrix.Translation(0, 0, 2.5f);
                for (int i=0; i < meshTeleportu.GetAttributeTable().Length; i++)
                {
                    meshTeleportu.DrawSubset(i);
                }
                // Only the first teleport reached in this loop starts; later matches see that
                // teleportace is no longer -1.
                if (teleportace==-1)
                {
                    if (Math.Abs(posun.X+teleporty[n, 0]*ROZTEC) < 1.0f&&Math.Abs(posun.Y+teleporty[n, 1]*ROZTEC) < 1.0f)
                    {
                        teleportace=n;
                        pocatekTeleportace=Environment.TickCount;
                    }
                }
            }
        }

        /// <summary>
        /// Runs a 2560 ms sequence once a teleport has been entered, with poloha counting elapsed
        /// milliseconds / 5. From 0 to 255 the full-screen flash fades in with alpha poloha. From
        /// 256 to 511 it fades out with alpha 511 - poloha while the camera is held at the
        /// destination. From 512 on, teleportace returns to -1. Pohyb ignores input for the whole
        /// sequence.
        /// </summary>
        private void Teleportace()
        {
            if (teleportace!=-1)
            {
                int poloha=(int)((Environment.TickCount-pocatekTeleportace)/5);
                if (poloha < 256)
                {
                    this.konzoleSprite.Begin(SpriteFlags.AlphaBlend);
                    this.konzoleSprite.Draw(konzoleTextura[0], new Rectangle(0, 0, 800, 600),
                        new Vector3(0, 0, 0), new Vector3(0, 0, 0), Color.FromArgb(poloha, 255, 255, 255));
                    this.konzoleSprite.End();
                }
                else
                {
                    if (poloha < 512)
                    {
                        this.konzoleSprite.Begin(SpriteFlags.AlphaBlend);
                        this.konzoleSprite.Draw(konzoleTextura[0], new Rectangle(0, 0, 800, 600),
                            new Vector3(0, 0, 0), new Vector3(0, 0, 0), Color.FromArgb(511-poloha, 255, 255, 255));
                        this.konzoleSprite.End();
                        // The camera lands 2 units ahead of the destination along yaw. Since the
                        // larger of |sin| and |cos| is at least 0.707, one offset is at least
                        // 1.41, which is outside the 1-unit trigger box, so arriving does not
                        // start another teleport. Example: from teleport 0 with yaw 0, destination
                        // cell (32, 96) = world (64, 192) puts the camera at (64, 194).
                        posun.X=0-(float)(2*Math.Sin(yaw))-teleporty[teleporty[teleportace, 2], 0]*ROZTEC;
                        posun.Y=0-(float)(2*Math.Cos(yaw))-teleporty[teleporty[teleportace, 2], 1]*ROZTEC;
                        // PocatecniVyska evaluates the plane at posun, so X and Y must be set
                        // before this line.
                        posun.Z= 0 - VYSKA - PocatecniVyska(posun.X, posun.Y);
                    }
                    else
                        teleportace=-1;
                }
            }
        }

        /// <summary>
        /// Draws every tree quad turned about Z to face the camera and pushes the camera out of
        /// each tree's 1-unit radius.
        /// </summary>
        private void RenderStromu()
        {
            device.SetStreamSource(0, stromVertexBuffer, 0);
            device.VertexFormat =CustomVertex.PositionNormalTextured.Format;
            device.SetTexture(0, texturaStromu);
            // Trees are re-sorted with RazeniStromu before drawing. Draw order matters here
            // because alpha blending and depth writes are both enabled.
            stromy.Sort(new RazeniStromu());

            foreach (Strom strom in stromy)
            {
                device.Transform.World=Matrix.Identity;
                // Uses the same facing angle as RenderTeleport, computed for each tree.
                if (-posun.X < strom.pozice.X*ROZTEC)
                    device.Transform.World*=Matrix.RotationZ((float)Math.Acos(((-posun.Y)-(strom.pozice.Y*ROZTEC))/Math.Sqrt(Math.Pow(posun.X+strom.pozice.X*ROZTEC, 2)+Math.Pow(posun.Y+strom.pozice.Y*ROZTEC, 2))));
                else
                    device.Transform.World*=Matrix.RotationZ((float)(-Math.Acos(((-posun.Y)-(strom.pozice.Y*ROZTEC))/Math.Sqrt(Math.Pow(posun.X+strom.pozice.X*ROZTEC, 2)+Math.Pow(posun.Y+strom.pozice.Y*ROZTEC, 2)))));
                device.Transform.World*=Matrix.Translation(posun);
                // Lifting by 3 puts the quad's bottom edge (Z = -3) on the ground height of the
                // tree's cell.
                device.Transform.World*=Matrix.Translation(strom.pozice.X*ROZTEC, strom.pozice.Y*ROZTEC, 3+heightData[(int)strom.pozice.X, (int)strom.pozice.Y]);
                device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);

                // odstup is the tree's offset from the eye. Inside 1 unit, the camera moves along
                // that line to exactly 1 unit from the tree; for example, an offset of (0.3, 0.4)
                // becomes (0.6, 0.8). posun.Z is not changed, and trees drawn later in this frame
                // use the corrected position.
                Vector2 odstup=new Vector2(posun.X+strom.pozice.X*ROZTEC, posun.Y+strom.pozice.Y*ROZTEC);
                if (odstup.Length() < 1)
                {
                    odstup.Normalize();
                    posun.X= 0 -strom.pozice.X*ROZTEC+odstup.X;
                    posun.Y= 0 -strom.pozice.Y*ROZTEC+odstup.Y;
                }
            }
        }

        /// <summary>
        /// Overlays the terrain grid as black lines. With lighting on and both lights off, the
        /// black material stays black at any ambient level. It reads the original vertex and index
        /// buffers through a position-only format. It also relies on the world matrix still being
        /// Translation(posun) from the terrain draw, so it must run before RenderObjekty changes
        /// that matrix. Fill mode, material colours and lights are restored afterwards.
        /// </summary>
        private void RenderSitTrojuhelniku()
        {
            device.Lights[0].Enabled=false;
            device.Lights[1].Enabled=false;
            Material puvodni=new Material();
            puvodni.Diffuse=device.Material.Diffuse;
            puvodni.Ambient=device.Material.Ambient;
            Material cerna=new Material();
            cerna.Diffuse=Color.Black;
            cerna.Ambient=Color.Black;
            device.Material=cerna;
            device.RenderState.FillMode=FillMode.WireFrame;
            device.SetStreamSource(0, vertexBuffer, 0);
            device.VertexFormat=VertexFormats.Position;

            device.Indices=indexBuffer;
            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, VELIKOST*VELIKOST, 0, (VELIKOST-1)*(VELIKOST-1)*2);

            device.RenderState.FillMode=FillMode.Solid;
            device.Material=puvodni;
            device.Lights[0].Enabled=true;
            device.Lights[1].Enabled=true;
        }
        //nastavení matic direct3D
        private void NastaveniMatic()
        {
            device.Transform.World=Matrix.Translation(posun);
            device.Transform.View=Matrix.LookAtLH(new Vector3(0, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1));
            device.Transform.View*=Matrix.RotationY(yaw);
            device.Transform.View*=Matrix.RotationX(pitch);
            // The aspect ratio is recomputed every frame from the current client size.
            float aspect=this.ClientSize.Width/(float)this.ClientSize.Height;
            device.Transform.Projection=Matrix.PerspectiveFovLH(Geometry.DegreeToRadian(45), aspect, 0.1f, 200f);
        }
        //nastavení světel slunce a baterky
        private void NastaveniSvetel()
        {
            Material bila=new Material();
            bila.Diffuse=Color.White;
            bila.Ambient=Color.White;
            device.Material=bila;
            if (pohybSlunce)
            {
                device.Lights[0].Type=LightType.Directional;
                device.Lights[0].Diffuse=Color.White;
                device.Lights[0].Direction=new Vector3((float)(Math.Cos(Math.PI*Environment.TickCount/(DEN*1000))), 0, (float)( -Math.Sin(Math.PI*Environment.TickCount/(DEN*1000))));
            }
            device.Lights[0].Enabled=true;

            if (baterka)
            {
                device.Lights[1].Type=LightType.Spotlight;
                device.Lights[1].Diffuse=Color.White;
                // The spotlight sits 10 units behind the eye along the view direction and points
                // along it. With yaw 0 and pitch 0 that gives position (0, -10, 0) and direction
                // (0, 1, 0).
                device.Lights[1].Position=new Vector3((float)( -Math.Cos(pitch)*Math.Sin(yaw)*10f), (float)( -Math.Cos(pitch)*Math.Cos(yaw)*10f), (float)( -Math.Sin(pitch)*10f));
                device.Lights[1].Direction=new Vector3((float)(Math.Cos(pitch)*Math.Sin(yaw)), (float)(Math.Cos(pitch)*Math.Cos(yaw)), (float)(Math.Sin(pitch)));
                device.Lights[1].InnerConeAngle=0.5f;
                device.Lights[1].OuterConeAngle=1f;
                device.Lights[1].Falloff=5f;
                // With constant attenuation 0.5 and the other terms 0, intensity is 1/0.5 = 2 at
                // any distance up to Range.
                device.Lights[1].Attenuation0=0.5f;
                device.Lights[1].Attenuation1=0f;
                device.Lights[1].Attenuation2=0f;
                device.Lights[1].Range=110.0f;
                device.Lights[1].Enabled=true;
            }
            else
                device.Lights[1].Enabled=false;            
        }

        /// <summary>
        /// Moves the camera by the elapsed time along the heading, then slows it uphill and speeds
        /// it up downhill using the slope to the target point. Input is ignored while a teleport
        /// runs, but tiku is still updated, so no large step builds up.
        /// </summary>
        private void Pohyb()
        {
            long cas=Environment.TickCount;
            float delka=cas-tiku;
            tiku=cas;
            if (teleportace==-1)
            {
                if (pohybVpred!=0||pohybUkrok!=0)
                {
                    // The heading is in camera-position terms and is subtracted from posun: at yaw
                    // 0, W gives (0, 1) and D gives (-1, 0). Normalizing makes diagonal moves as
                    // fast as straight ones.
                    Vector3 smer=new Vector3((float)Math.Sin(yaw)*pohybVpred-(float)Math.Cos(yaw)*pohybUkrok,
                        (float)Math.Cos(yaw)*pohybVpred+(float)Math.Sin(yaw)*pohybUkrok, 0);
                    smer.Normalize();
                    smer.Multiply(RYCHLOST*delka/1000);
                    // Clamps the target so the camera stays between 5 and 249 world units in X and
                    // Y, that is grid 2.5 to 124.5. This keeps the cell lookups below, which add 1
                    // to the truncated grid position, inside verts.
                    if (posun.X-smer.X > -5f)
                        smer.X=posun.X+5f;
                    if (posun.X-smer.X < -249f)
                        smer.X=posun.X+249f;
                    if (posun.Y-smer.Y > -5f)
                        smer.Y=posun.Y+5f;
                    if (posun.Y-smer.Y < -249f)
                        smer.Y=posun.Y+249f;
                    Vector3 cil=new Vector3(posun.X-smer.X, posun.Y-smer.Y, 0);
                    // Picks the triangle under the target cil the same way VytvoritIndexBuffer
                    // split the cell. A is the cell's far corner (i+1, j+1). If the fraction along
                    // X is below the fraction along Y, the point lies in the triangle with (i, j)
                    // and (i, j+1); otherwise it lies in the one with (i+1, j) and (i, j).
                    // Example: world (127, 127) is grid (63.5, 63.5), the fractions are equal, so
                    // the second case gives A = 8256, B = 8128, C = 8127.
                    int pozadovan=(int)(Math.Truncate((0-cil.X)/ROZTEC)+1+(Math.Truncate((0-cil.Y)/ROZTEC)+1)*VELIKOST);
                    Vector3 pomocA=new Vector3(verts[pozadovan].X, verts[pozadovan].Y, verts[pozadovan].Z);
                    Vector3 pomocB, pomocC;
                    if ((0-cil.X)/ROZTEC-Math.Truncate((0-cil.X)/ROZTEC) < (0-cil.Y)/ROZTEC-Math.Truncate((0-cil.Y)/ROZTEC))
                    {
                        pozadovan=(int)(Math.Truncate((0-cil.X)/ROZTEC)+Math.Truncate((0-cil.Y)/ROZTEC)*VELIKOST);
                        pomocB=new Vector3(verts[pozadovan].X, verts[pozadovan].Y, verts[pozadovan].Z);
                        pozadovan=(int)(Math.Truncate((0-cil.X)/ROZTEC)+(Math.Truncate((0-cil.Y)/ROZTEC)+1)*VELIKOST);
                        pomocC=new Vector3(verts[pozadovan].X, verts[pozadovan].Y, verts[pozadovan].Z);
                    }
                    else
                    {
                        pozadovan=(int)(Math.Truncate((0-cil.X)/ROZTEC)+1+Math.Truncate((0-cil.Y)/ROZTEC)*VELIKOST);
                        pomocB=new Vector3(verts[pozadovan].X, verts[pozadovan].Y, verts[pozadovan].Z);
                        pozadovan=(int)(Math.Truncate((0-cil.X)/ROZTEC)+Math.Truncate((0-cil.Y)/ROZTEC)*VELIKOST);
                        pomocC=new Vector3(verts[pozadovan].X, verts[pozadovan].Y, verts[pozadovan].Z);
                    }
                    // This is the plane through A, B and C. With normal n = (B - A) × (C - A),
                    // height = A.Z + (n.x·(A.X - x) + n.y·(A.Y - y)) / n.z, where x = -cil.X and y
                    // = -cil.Y. cil.Z becomes the negated eye position, VYSKA above that height.
                    cil.Z=0 -VYSKA-pomocA.Z-(((pomocB.Y-pomocA.Y)*(pomocC.Z-pomocA.Z)-(pomocB.Z-pomocA.Z)*(pomocC.Y-pomocA.Y))*(pomocA.X+cil.X)+((pomocC.X-pomocA.X)*(pomocB.Z-pomocA.Z)-(pomocC.Z-pomocA.Z)*(pomocB.X-pomocA.X))*(pomocA.Y+cil.Y))/((pomocB.X-pomocA.X)*(pomocC.Y-pomocA.Y)-(pomocB.Y-pomocA.Y)*(pomocC.X-pomocA.X));
                    // smer.Z is positive when the ground ahead is higher. After the 3-D step is
                    // normalized, sqrt(1 - smer.Z) scales it: flat ground gives 1, a 45° climb (Z
                    // ≈ 0.707) about 0.54, and a 45° descent about 1.31. The step moves posun.Z
                    // toward the target height rather than snapping to it.
                    smer.Z=posun.Z-cil.Z;

                    smer.Normalize();
                    smer.Multiply((float)Math.Pow(1f-smer.Z, 0.5f));
                    smer.Multiply(RYCHLOST*delka/1000);
                    posun.Subtract(smer);
                }
            }
        }
        //výpočet výšky v místě výskytu kamery po rvním vykreslení
        private float PocatecniVyska(float X, float Y)
        {
            int pozadovan=(int)(Math.Truncate((0-X)/ROZTEC)+1+(Math.Truncate((0-Y)/ROZTEC)+1)*VELIKOST);
            Vector3 pomocA=new Vector3(verts[pozadovan].X, verts[pozadovan].Y, verts[pozadovan].Z);
            Vector3 pomocB, pomocC;
            if ((0-X)/ROZTEC-Math.Truncate((0-X)/ROZTEC) < (0-Y)/ROZTEC-Math.Truncate((0-Y)/ROZTEC))
            {
                pozadovan=(int)(Math.Truncate((0-X)/ROZTEC)+Math.Truncate((0-Y)/ROZTEC)*VELIKOST);
                pomocB=new Vector3(verts[pozadovan].X, verts[pozadovan].Y, verts[pozadovan].Z);
                pozadovan=(int)(Math.Truncate((0-X)/ROZTEC)+(Math.Truncate((0-Y)/ROZTEC)+1)*VELIKOST);
                pomocC=new Vector3(verts[pozadovan].X, verts[pozadovan].Y, verts[pozadovan].Z);
            }
            else
            {
                pozadovan=(int)(Math.Truncate((0-X)/ROZTEC)+1+Math.Truncate((0-Y)/ROZTEC)*VELIKOST);
                pomocB=new Vector3(verts[pozadovan].X, verts[pozadovan].Y, verts[pozadovan].Z);
                pozadovan=(int)(Math.Truncate((0-X)/ROZTEC)+Math.Truncate((0-Y)/ROZTEC)*VELIKOST);
                pomocC=new Vector3(verts[pozadovan].X, verts[pozadovan].Y, verts[pozadovan].Z);
            }
            return pomocA.Z+(((pomocB.Y-pomocA.Y)*(pomocC.Z-pomocA.Z)-(pomocB.Z-pomocA.Z)*(pomocC.Y-pomocA.Y))*(pomocA.X+posun.X)+((pomocC.X-pomocA.X)*(pomocB.Z-pomocA.Z)-(pomocC.Z-pomocA.Z)*(pomocB.X-pomocA.X))*(pomocA.Y+posun.Y))/((pomocB.X-pomocA.X)*(pomocC.Y-pomocA.Y)-(pomocB.Y-pomocA.Y)*(pomocC.X-pomocA.X));
        }

        //vykreslení scény
        private void Render()
        {
            if (device==null)
                return;
            device.Clear(ClearFlags.Target|ClearFlags.ZBuffer, Color.DarkSlateBlue, 1.0f, 0);
            device.BeginScene();

            // The skybox is drawn unlit with an identity world matrix, so it stays centred on the
            // eye and is not shifted by posun. It uses the view and projection left by the
            // previous frame's NastaveniMatic.
            device.Lights[0].Enabled=false;
            device.Lights[1].Enabled=false;

            device.Transform.World=Matrix.Translation(0, 0, 0);
            // Ambient brightness follows the sun: 255·sin(PI·t/60000), clamped at 0. The sky is
            // lit for 60 s and black for the next 60 s; 30000 ms into a cycle it is 255. TickCount
            // counts from system start, so the phase depends on uptime.
            short jas=(short)Math.Truncate(255*Math.Sin(Math.PI*Environment.TickCount/(DEN*1000)));
            if (jas < 0)
                jas=0;
            device.RenderState.Ambient=Color.FromArgb(jas, jas, jas);
            for (int i=0; i < materialySkyboxu.Length; i++)
            {
                device.Material=materialySkyboxu[i];
                device.SetTexture(0, texturySkyboxu[i]);
                meshSkyboxu.DrawSubset(i);
            }
            // Lights come first, then movement, then matrices, so the terrain and everything after
            // it use this frame's posun.
            NastaveniSvetel();
            Pohyb();
            NastaveniMatic();
            device.SetTexture(0, texturaTerenu);
            int pocet=meshTeren.GetAttributeTable().Length;
            for (int i=0; i < pocet; i++)
            {
                meshTeren.DrawSubset(i);
            }
            if (sitTrojuhelniku)
                RenderSitTrojuhelniku();
            if (objekty)
                RenderObjekty();
            // Teleportace and RenderKonzole are drawn after FrameRate, so the flash and the
            // console cover everything, including the frame-rate text.
            RenderTeleport();
            RenderStromu();
            FrameRate();
            Teleportace();
            if (konzole)
                RenderKonzole();
            device.EndScene();
            device.Present();
        }
        //vypsání framerate
        private void FrameRate()
        {
            Frames++;
            if (Math.Abs(Environment.TickCount-pocetTiku) > 1000)
            {
                snimkovaciFrekvence=Frames*1000f/Math.Abs(Environment.TickCount-pocetTiku);
                pocetTiku=Environment.TickCount;
                Frames=0;
            }
            text.DrawText(null, string.Format("Framerate : {0:0.00} fps\nBody: {1:00} Max: {2:00}", snimkovaciFrekvence, sebranoObjektu, OBJEKTU), new System.Drawing.Rectangle(10, 10, 400, 100), DrawTextFormat.None, Color.Yellow);
        }
        //obsluha klávesové klávesnice
        private void StiskKlavesy(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Escape:
                    this.Close();
                    break;
                case Keys.W:
                    this.pohybVpred=1;
                    break;
                case Keys.S:
                    this.pohybVpred=-1;
                    break;
                case Keys.D:
                    this.pohybUkrok=1;
                    break;
                case Keys.A:
                    this.pohybUkrok=-1;
                    break;
                // Up and Down cycle the console page through 1, 2 and 3, wrapping around at the
                // ends.
                case Keys.Up:
                    if (cisloKonzole == 1)
                        cisloKonzole = 3;
                    else
                        cisloKonzole--;
                    break;
                case Keys.Down:
                    if (cisloKonzole == 3)
                        cisloKonzole = 1;
                    else
                        cisloKonzole++;
                    break;
                case Keys.U:
                    if (inveratace)
                        inveratace=false;
                    else
                        inveratace=true;
                    break;
                case Keys.B:
                    if (baterka)
                        baterka=false;
                    else
                        baterka=true;
                    break;
                case Keys.K:
                    if (konzole)
                        konzole=false;
                    else
                        konzole=true;
                    break;
                // Enter toggles the selected page's setting only while the console is shown: page
                // 1 the flashlight, page 2 the items, page 3 the wireframe.
                case Keys.Return:
                    if (konzole)
                    {
                        if (cisloKonzole == 1)
                        {
                            if (baterka)
                                baterka = false;
                            else
                                baterka = true;
                        }
                        else if (cisloKonzole == 2)
                        {
                            if (objekty)
                                objekty = false;
                            else
                                objekty = true;
                        }
                        else
                        {
                            if (sitTrojuhelniku)
                                sitTrojuhelniku = false;
                            else
                                sitTrojuhelniku = true;
                        }
                    }
                    break;
                // Resets the camera to world (128, 128), grid (64, 64), with yaw 0 and a level
                // view. posun X and Y are set before PocatecniVyska reads them.
                case Keys.Space:
                    posun.X=0-VELIKOST;
                    posun.Y=0-VELIKOST;
                    posun.Z=0-VYSKA-PocatecniVyska(posun.X, posun.Y);
                    yaw=0;
                    pitch=0;
                    break;
            }
        }
        /// <summary>
        /// Releasing either W or S stops forward motion, and releasing either A or D stops sideways
        /// motion, even if the opposite key is still held.
        /// </summary>
        private void UvolneniKlavesy(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.W:
                    this.pohybVpred=0;
                    break;
                case Keys.S:
                    this.pohybVpred=0;
                    break;
                case Keys.D:
                    this.pohybUkrok=0;
                    break;
                case Keys.A:
                    this.pohybUkrok=0;
                    break;
            }
        }

        /// <summary>
        /// Turns the view by the cursor's offset from the client centre, then moves the cursor back
        /// to the centre. Example: 50 pixels left of centre gives yaw += 0.1 rad.
        /// </summary>
        private void PohybMysi(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Size clientSize=this.ClientSize;
            int centrumx=clientSize.Width/2, centrumy=clientSize.Height/2;
            // A move that lands on the centre has no offset and is skipped.
            if (e.X==centrumx&&e.Y==centrumy) return;
            yaw+=(centrumx-e.X)/CITLIVOST;
            if (inveratace)
                pitch+=(centrumy-e.Y)/CITLIVOST;
            else
                pitch-=(centrumy-e.Y)/CITLIVOST;
            // yaw is wrapped only above 2PI; pitch is clamped to ±PI/2 so the view cannot flip
            // over.
            if (yaw > 2f*(float)Math.PI)
                yaw-=(float)Math.PI*2.0f;
            if (pitch > Math.PI/2)
                pitch=(float)Math.PI/2;
            else if (pitch < -Math.PI/2)
                pitch=(float)-Math.PI/2;

            Point center=this.PointToScreen(new Point(centrumx, centrumy));
            Cursor.Position=center;
        }
        //hlavní smyčka programu obsahující render a reakci na události
        private void Run()
        {            
            System.Windows.Forms.Cursor.Hide();
            Size clientSize=this.ClientSize;
            int centrumx=clientSize.Width/2, centrumy=clientSize.Height/2;

            Point center=this.PointToScreen(new Point(centrumx, centrumy));
            Cursor.Position=center;            
            // Starting tiku here keeps the first Pohyb step from spanning the whole loading time.
            tiku=Environment.TickCount;
            
            System.Drawing.Font font=new System.Drawing.Font("Arial", 12, FontStyle.Bold);
            text=new Microsoft.DirectX.Direct3D.Font(device, font);
            // posun X and Y already hold the start position, so PocatecniVyska can use them.
            posun.Z = 0 - VYSKA - PocatecniVyska(posun.X, posun.Y);

            // Render draws a frame and DoEvents handles input and closing; Created becomes false
            // once the form is closed.
            while (this.Created)
            {
                this.Render();
                Application.DoEvents();
            }
            System.Windows.Forms.Cursor.Show();
            if (vertexBuffer!=null)
                vertexBuffer.Dispose();
            if (indexBuffer!=null)
                indexBuffer.Dispose();
            if (device!=null)
                device.Dispose();
        }

        /// <summary>
        /// Shows the form first so the loading text in its title is visible. Heights are loaded
        /// before graphics setup because the vertex buffer reads them, and the loop starts only if
        /// setup returned true.
        /// </summary>
        [STAThread]
        static void Main()
        {
            ZpgD3D zpgD3D=new ZpgD3D();
            zpgD3D.Show();
            zpgD3D.NacistVysky();
            zpgD3D.Text+=" - Načítáni dat.";
            if (zpgD3D.InicializaceGrafiky())
            {
                zpgD3D.Text="Petr Dorsanix - ZPG Semestrální práce";
                zpgD3D.Run();
            }
        }

		private void InitializeComponent()
		{
            this.SuspendLayout();
            // 
            // ZpgD3D
            // 
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Name = "ZpgD3D";
            this.Load += new System.EventHandler(this.ZpgD3D_Load);
            this.ResumeLayout(false);

        }

        private void ZpgD3D_Load(object sender, EventArgs e)
        {

        }
    }
}

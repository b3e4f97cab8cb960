/*
 * Drives the running program through reflection: Spustit starts Main on the test thread, and a
 * WinForms timer on that thread hands the form to a step once frames render. The steps read and
 * set the form's private fields, call its private handlers directly, and advance time with Snimek,
 * which backdates tiku so the next Render sees a chosen frame length. Positions are read as the
 * negated posun, which Kamera and Ocekavat both assume. Tests are not run in parallel because they
 * share the static ZpgD3D.yaw, the open forms and the data files on disk, which some tests rename
 * for their duration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization=true)]

namespace Zpg.Tests
{
    // Each test starts the program through Main and acts from inside Run's loop, between frames,
    // on the form's private members.
    public class ZpgD3DTests
    {
        /// <summary>
        /// Expected walking speed in units per second, eye height above the ground and world units
        /// per height-map cell, as the assertions use them; a cell (i, j) sits at world point (2i,
        /// 2j).
        /// </summary>
        private const float RYCHLOST=3.0f, VYSKA=1.85f, ROZTEC=2.0f;
        // The height of the test map's plain, whose bytes are 25.
        private const float ROVINA=2.5f;
        /// <summary>
        /// Reflection flags for the form's private instance fields and methods.
        /// </summary>
        private const BindingFlags SKRYTE=BindingFlags.NonPublic|BindingFlags.Instance;
        /// <summary>
        /// Titles of the message boxes the timer closed, so tests can check that exactly one
        /// "Error" box appeared.
        /// </summary>
        private readonly List<string> dialogy=new List<string>();

        // Runs Main. A timer on this thread closes every message box; once frames render it hands
        // the form to krok, then presses Esc, which must end Run's loop.
        private ZpgD3D Spustit(Action<ZpgD3D> krok)
        {
            ZpgD3D okno=null;
            Exception chyba=null;
            // The 10 ms timer runs on this thread's message loop, so its ticks come between the
            // program's frames.
            System.Windows.Forms.Timer casovac=new System.Windows.Forms.Timer { Interval=10 };
            casovac.Tick+=delegate
            {
                // OpenForms is copied first because closing a box removes it from the collection
                // being walked.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (f is ZpgD3D)
                        okno=(ZpgD3D)f;
                    else
                    {
                        dialogy.Add(f.Text);
                        f.Close();
                    }
                }
                // Waiting until Frames reaches 2 makes the step start only after setup has
                // finished and Render has run; stopping the timer then makes the step run once.
                if (okno==null||(int)Pole(okno, "Frames") < 2)
                    return;
                casovac.Stop();
                // The step's failure is kept rather than thrown from the tick, and rethrown after
                // Main returns with its original stack trace.
                try { krok(okno); }
                catch (Exception e) { chyba=e; }
                Klavesa(okno, Keys.Escape);
                // If Esc left the window open it is closed here so that Main can return, and the
                // test fails unless the step had already failed.
                if (okno.Created)
                {
                    okno.Close();
                    chyba=chyba ?? new Exception("Esc did not close the window.");
                }
            };
            casovac.Start();
            // Main returns only once the program has ended, so everything the step does happens
            // inside this call; exceptions from Main come wrapped in a TargetInvocationException.
            typeof(ZpgD3D).GetMethod("Main", BindingFlags.NonPublic|BindingFlags.Static).Invoke(null, null);
            casovac.Dispose();
            if (chyba!=null)
                ExceptionDispatchInfo.Capture(chyba).Throw();
            return okno;
        }

        private static object Pole(ZpgD3D f, string jmeno) { return typeof(ZpgD3D).GetField(jmeno, SKRYTE).GetValue(f); }
        private static void Nastavit(ZpgD3D f, string jmeno, object hodnota) { typeof(ZpgD3D).GetField(jmeno, SKRYTE).SetValue(f, hodnota); }
        private static void Volat(ZpgD3D f, string jmeno, params object[] argumenty) { typeof(ZpgD3D).GetMethod(jmeno, SKRYTE).Invoke(f, argumenty); }
        private static void Klavesa(ZpgD3D f, Keys k) { Volat(f, "OnKeyDown", new KeyEventArgs(k)); }
        private static void Mys(ZpgD3D f, int x, int y) { Volat(f, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, x, y, 0)); }
        /// <summary>
        /// posun is the negated camera position: posun (-128, -100, -4.35) means the camera stands
        /// at (128, 100) with eyes at height 4.35.
        /// </summary>
        private static Vector3 Posun(ZpgD3D f) { return (Vector3)Pole(f, "posun"); }
        // Stands the camera on the ground at world point (x, y), as Run does at the start.
        // PocatecniVyska reads posun besides its arguments, so posun is set first.
        private static void Kamera(ZpgD3D f, float x, float y)
        {
            MethodInfo vyska=typeof(ZpgD3D).GetMethod("PocatecniVyska", SKRYTE);
            Nastavit(f, "posun", new Vector3(-x, -y, 0));
            // The depth is minus the eye height above the ground: on the test map's plain this is
            // -(1.85+2.5) = -4.35, which Ocekavat reads back as VYSKA+ROVINA.
            Nastavit(f, "posun", new Vector3(-x, -y, -VYSKA-(float)vyska.Invoke(f, new object[] { -x, -y })));
        }

        // One frame that Pohyb measures as ms milliseconds long.
        private static void Snimek(ZpgD3D f, int ms=0)
        {
            // With ms=0 the frame is about 0 ms long, so the camera hardly moves, yet Render still
            // runs its checks for items, teleports and trees.
            Nastavit(f, "tiku", (long)Environment.TickCount-ms);
            Volat(f, "Render");
        }

        /// <summary>
        /// Compares the expected world position with the negated posun, each axis within the
        /// tolerance.
        /// </summary>
        private static void Ocekavat(double x, double y, double z, Vector3 posun, double tolerance)
        {
            Assert.Equal(x, -posun.X, tolerance);
            Assert.Equal(y, -posun.Y, tolerance);
            Assert.Equal(z, -posun.Z, tolerance);
        }

        [Fact]
        public void Start_RendersFramesUntilEscClosesTheWindow()
        {
            // The step checks the window title; after Spustit returns the form must be disposed
            // and no message box may have appeared.
            ZpgD3D okno=Spustit(f => Assert.Equal("Petr Dorsanix - ZPG Semestrální práce", f.Text));
            Assert.True(okno.IsDisposed);
            Assert.Empty(dialogy);
        }

        [Fact]
        public void Start_MissingArtShowsBoxAndDoesNotRun()
        {
            bool bezi=false;
            // With the model file renamed, startup must fail with one "Error" box and never reach
            // frames; finally restores the file even if Spustit throws.
            File.Move("zpg.x", "zpg.x.bak");
            ZpgD3D okno;
            try { okno=Spustit(f => bezi=true); }
            finally { File.Move("zpg.x.bak", "zpg.x"); }
            // The step never ran, so the form that Spustit found is closed here.
            okno.Close();
            Assert.False(bezi);
            Assert.Equal(new[] { "Error" }, dialogy);
        }

        [Fact]
        public void HeightMap_FileGivesTheTerrainItsHeights()
        {
            byte[] mapa=File.ReadAllBytes("mapa128x128.raw");
            Spustit(f =>
            {
                float[,] vysky=(float[,])Pole(f, "heightData");
                CustomVertex.PositionTextured[] verts=(CustomVertex.PositionTextured[])Pole(f, "verts");
                for (int i=0; i < 128; i++)
                    for (int j=0; j < 128; j++)
                    {
                        // The raw file is 128×128 bytes row by row; byte i*128+j lands at
                        // heightData[127-j, 127-i], so both axes are reversed and swapped. The
                        // first byte lands at [127, 127], and a byte of 25 gives a height of 2.5.
                        int x=127-j, y=127-i;
                        Assert.Equal(mapa[i*128+j]/10f, vysky[x, y]);
                        // Vertex x+y*128 carries the height of cell (x, y) as its Z, and its Tu
                        // alternates 0, 1 along x.
                        Assert.Equal(vysky[x, y], verts[x+y*128].Z);
                        Assert.Equal(x%2, verts[x+y*128].Tu);
                    }
            });
        }

        [Fact]
        public void HeightMap_MissingFileShowsBoxAndRunsOnFlatGround()
        {
            File.Move("mapa128x128.raw", "mapa128x128.raw.bak");
            try
            {
                Spustit(f =>
                {
                    // Without the map every height is 0, so the camera stands at eye height alone,
                    // posun.Z = -1.85.
                    Assert.All(((float[,])Pole(f, "heightData")).Cast<float>(), v => Assert.Equal(0, v));
                    Assert.Equal(-VYSKA, Posun(f).Z, 0.001);
                });
            }
            finally { File.Move("mapa128x128.raw.bak", "mapa128x128.raw"); }
            // Checked after finally so that the map file is back in place even when this fails.
            Assert.Equal(new[] { "Error" }, dialogy);
        }

        [Fact]
        public void Walking_WMovesAlongYawAtSpeedOnTheGround()
        {
            Spustit(f =>
            {
                ((ArrayList)Pole(f, "stromy")).Clear();
                ZpgD3D.yaw=0.5f;
                Kamera(f, 128, 100);
                Klavesa(f, Keys.W);
                Snimek(f, 1000);
                // One second of W at yaw 0.5 moves 3 units along (sin 0.5, cos 0.5) ≈ (0.48,
                // 0.88): from (128, 100) to about (129.44, 102.63), still on the plain at 4.35.
                Ocekavat(128+RYCHLOST*Math.Sin(0.5), 100+RYCHLOST*Math.Cos(0.5), VYSKA+ROVINA, Posun(f), 0.1);
                Volat(f, "OnKeyUp", new KeyEventArgs(Keys.W));
                Vector3 stoji=Posun(f);
                Snimek(f, 1000);
                // After W is released a one-second frame leaves the camera exactly where it stood.
                Assert.Equal(stoji, Posun(f));
            });
        }

        [Fact]
        public void Walking_StrafesClimbsSlowerAndStopsAtTheEdges()
        {
            Spustit(f =>
            {
                ((ArrayList)Pole(f, "stromy")).Clear();
                ZpgD3D.yaw=0;
                Kamera(f, 128, 100);
                Klavesa(f, Keys.D);
                Snimek(f, 1000);
                // At yaw 0, one second of D moves 3 units towards -x, from 128 to 125.
                Ocekavat(128-RYCHLOST, 100, VYSKA+ROVINA, Posun(f), 0.1);
                Klavesa(f, Keys.A);
                Snimek(f, 2000);
                // Two seconds of A then move 6 units towards +x, from 125 to 131.
                Ocekavat(128+RYCHLOST, 100, VYSKA+ROVINA, Posun(f), 0.1);
                Volat(f, "OnKeyUp", new KeyEventArgs(Keys.A));

                // Up the hill, whose top is at cell (64, 100): the step shrinks by the square root
                // of 1 less its vertical part.
                Kamera(f, 128, 160);
                float z=Posun(f).Z;
                Klavesa(f, Keys.W);
                Snimek(f, 1000);
                Vector3 posun=Posun(f);
                double stoupani=z-posun.Z, krok=Math.Sqrt(Math.Pow(-posun.Y-160, 2)+stoupani*stoupani);
                Assert.Equal(128, -posun.X, 0.001);
                Assert.True(stoupani > 0.3);
                // The step krok is measured from the y advance and the rise together. For example,
                // a rise of 0.513 over a step of 2.7 satisfies 3·√(1−0.513/2.7) = 3·0.9 = 2.7.
                Assert.Equal(RYCHLOST*Math.Sqrt(1-stoupani/krok), krok, 0.05);

                // At an edge the camera is held there, within one step of 0.06.
                ZpgD3D.yaw=(float)-Math.PI/2;
                Kamera(f, 5.5f, 128);
                for (int i=0; i < 20; i++)
                    Snimek(f, 20);
                // Facing -x from 5.5, twenty frames of 20 ms would carry the camera 1.2 units to
                // 4.3, but it stops at 5.
                Assert.Equal(5, -Posun(f).X, 0.1);
                ZpgD3D.yaw=0;
                Kamera(f, 60, 248.5f);
                for (int i=0; i < 20; i++)
                    Snimek(f, 20);
                // Facing +y from 248.5, the same frames would reach 249.7, but it stops at 249.
                Assert.Equal(249, -Posun(f).Y, 0.1);
            });
        }

        [Fact]
        public void MouseLook_TurnsByPixelsOverSensitivity()
        {
            Spustit(f =>
            {
                int cx=f.ClientSize.Width/2, cy=f.ClientSize.Height/2;
                ZpgD3D.yaw=1;
                Nastavit(f, "pitch", 0f);
                Mys(f, cx-50, cy-25);
                // From the window centre, 50 pixels left turns yaw up by 0.1 and 25 pixels up
                // raises pitch by 0.05, i.e. 500 pixels per radian on both axes.
                Assert.Equal(1.1, ZpgD3D.yaw, 0.0001);
                Assert.Equal(0.05, (float)Pole(f, "pitch"), 0.0001);
            });
        }

        [Fact]
        public void MouseLook_InvertsWithUClampsPitchAndWrapsYaw()
        {
            Spustit(f =>
            {
                int cx=f.ClientSize.Width/2, cy=f.ClientSize.Height/2;
                ZpgD3D.yaw=6.2f;
                Nastavit(f, "pitch", 0f);
                Mys(f, cx, cy);
                // A cursor at the centre changes nothing.
                Assert.Equal(6.2f, ZpgD3D.yaw);
                Klavesa(f, Keys.U);
                Mys(f, cx-100, cy-25);
                // After U, 100 pixels left still add 0.2 to yaw, and 6.4 is wrapped to 6.4−2π ≈
                // 0.117; pitch now goes the other way, to -0.05.
                Assert.Equal(6.4-2*Math.PI, ZpgD3D.yaw, 0.0001);
                Assert.Equal(-0.05, (float)Pole(f, "pitch"), 0.0001);
                Mys(f, cx, cy+1000);
                // Inverted, 1000 pixels down would add 2 radians, so pitch is held at π/2;
                // uninverted, 2000 down are held at -π/2.
                Assert.Equal((float)Math.PI/2, (float)Pole(f, "pitch"));
                Klavesa(f, Keys.U);
                Mys(f, cx, cy+2000);
                Assert.Equal((float)-Math.PI/2, (float)Pole(f, "pitch"));
            });
        }

        [Fact]
        public void Items_SteppingOnOneCollectsItOnce()
        {
            Spustit(f =>
            {
                int[,] polohy=(int[,])Pole(f, "polohaObjektu");
                // polohaObjektu rows are (x cell, y cell, flag); the first item whose cell no
                // other item shares is chosen, so one pickup can count only that item.
                int n=Enumerable.Range(0, 50).First(i => Enumerable.Range(0, 50).Count(j => polohy[j, 0]==polohy[i, 0]&&polohy[j, 1]==polohy[i, 1])==1);
                Kamera(f, polohy[n, 0]*ROZTEC+0.5f, polohy[n, 1]*ROZTEC-0.5f);
                Snimek(f);
                // The second frame on the same spot must not count the item again: its flag is now
                // 0 and the count stays 1.
                Snimek(f);
                Assert.Equal(1, (int)Pole(f, "sebranoObjektu"));
                Assert.Equal(0, polohy[n, 2]);
            });
        }

        [Fact]
        public void Teleports_FadeMovesTheCameraToTheNextOfTheChain()
        {
            Spustit(f =>
            {
                ((ArrayList)Pole(f, "stromy")).Clear();
                int[,] tel=(int[,])Pole(f, "teleporty");
                float[,] vysky=(float[,])Pole(f, "heightData");
                ZpgD3D.yaw=0.3f;
                // Each of the 5 teleports leads to the next, and the last to the first: (n+1)%5
                // gives 0 for n = 4.
                for (int n=0; n < 5; n++)
                {
                    Kamera(f, tel[n, 0]*ROZTEC+0.5f, tel[n, 1]*ROZTEC);
                    Snimek(f);
                    Assert.Equal(n, (int)Pole(f, "teleportace"));
                    // Starting the fade 1500 ms ago makes the next frame move the camera to the
                    // target cell, 2 units along the view direction and at eye height above that
                    // cell's ground.
                    Nastavit(f, "pocatekTeleportace", (long)Environment.TickCount-300*5);
                    Snimek(f);
                    int cil=(n+1)%5;
                    Ocekavat(tel[cil, 0]*ROZTEC+2*Math.Sin(0.3), tel[cil, 1]*ROZTEC+2*Math.Cos(0.3), VYSKA+vysky[tel[cil, 0], tel[cil, 1]], Posun(f), 0.001);
                    // Starting it 3000 ms ago makes the next frame end the teleport, so
                    // teleportace is -1 again.
                    Nastavit(f, "pocatekTeleportace", (long)Environment.TickCount-600*5);
                    Snimek(f);
                    Assert.Equal(-1, (int)Pole(f, "teleportace"));
                }
                Vector3 posun=Posun(f);
                Klavesa(f, Keys.W);
                Snimek(f, 1000);
                // After the last teleport, walking with W moves the camera 3 units along the view
                // as usual.
                Ocekavat(-posun.X+RYCHLOST*Math.Sin(0.3), -posun.Y+RYCHLOST*Math.Cos(0.3), -posun.Z, Posun(f), 0.1);
            });
        }

        [Fact]
        public void Trees_ArePlacedByTheRules()
        {
            Spustit(f =>
            {
                List<Strom> stromy=((ArrayList)Pole(f, "stromy")).Cast<Strom>().ToList();
                float[,] vysky=(float[,])Pole(f, "heightData");
                int[,] polohy=(int[,])Pole(f, "polohaObjektu"), tel=(int[,])Pole(f, "teleporty");
                List<Vector2> jine=Enumerable.Range(0, 50).Select(i => new Vector2(polohy[i, 0], polohy[i, 1]))
                    .Concat(Enumerable.Range(0, 5).Select(i => new Vector2(tel[i, 0], tel[i, 1]))).ToList();
                // Expected: 100 trees, each in cells 5 to 122 on both axes, on ground no higher
                // than 5, and at least 2 cells (squared distance 4) from every item, every
                // teleport and every other tree.
                Assert.Equal(100, stromy.Count);
                foreach (Strom s in stromy)
                {
                    Assert.InRange(s.pozice.X, 5, 122);
                    Assert.InRange(s.pozice.Y, 5, 122);
                    Assert.True(vysky[(int)s.pozice.X, (int)s.pozice.Y] <= 5);
                    foreach (Vector2 o in jine.Concat(stromy.Where(t => t!=s).Select(t => t.pozice)))
                        Assert.True(Math.Pow(s.pozice.X-o.X, 2)+Math.Pow(s.pozice.Y-o.Y, 2) >= 4);
                }
            });
        }

        [Fact]
        public void Trees_AreDrawnFarthestFirstAndPushTheCameraOut()
        {
            Spustit(f =>
            {
                ArrayList stromy=(ArrayList)Pole(f, "stromy");
                ZpgD3D.yaw=2;
                Snimek(f);
                // Depth is computed as in RazeniStromu; after one frame at yaw 2, the stored list
                // must run from the greatest depth to the least, so Render sorts the list itself.
                double[] hloubky=stromy.Cast<Strom>().Select(s => s.pozice.X*Math.Sin(2)+s.pozice.Y*Math.Cos(2)).ToArray();
                for (int i=1; i < hloubky.Length; i++)
                    Assert.True(hloubky[i-1] >= hloubky[i]);

                Strom strom=(Strom)stromy[0];
                Kamera(f, strom.pozice.X*ROZTEC+0.3f, strom.pozice.Y*ROZTEC+0.4f);
                float z=Posun(f).Z;
                Snimek(f);
                // The camera is set 0.5 from the tree's world point, along (0.3, 0.4), and is
                // pushed out along the same line to 1.0, i.e. (0.6, 0.8), at the same height.
                Ocekavat(strom.pozice.X*ROZTEC+0.6, strom.pozice.Y*ROZTEC+0.8, -z, Posun(f), 0.001);
            });
        }

        [Fact]
        public void Console_KShowsAndHidesIt()
        {
            Spustit(f =>
            {
                Klavesa(f, Keys.K);
                // A frame is rendered while the console is shown, so that it is drawn once.
                Snimek(f);
                Assert.True((bool)Pole(f, "konzole"));
                Klavesa(f, Keys.K);
                Assert.False((bool)Pole(f, "konzole"));
            });
        }

        [Fact]
        public void Console_EntriesWrapAndEnterTogglesTheChosenOne()
        {
            Spustit(f =>
            {
                // Return acts with the console closed too: the first press turns baterka on.
                Klavesa(f, Keys.Return);
                Assert.True((bool)Pole(f, "baterka"));
                Klavesa(f, Keys.Up);
                Assert.Equal(3, (int)Pole(f, "cisloKonzole"));
                Klavesa(f, Keys.Down);
                Assert.Equal(1, (int)Pole(f, "cisloKonzole"));

                Klavesa(f, Keys.K);
                // Starting from entry 1, each Return and Down toggles the next option in turn:
                // baterka off, then objekty off, then sitTrojuhelniku on, and a frame is rendered
                // in that state.
                Klavesa(f, Keys.Return);
                Assert.False((bool)Pole(f, "baterka"));
                Klavesa(f, Keys.Down);
                Klavesa(f, Keys.Return);
                Assert.False((bool)Pole(f, "objekty"));
                Klavesa(f, Keys.Down);
                Klavesa(f, Keys.Return);
                Assert.True((bool)Pole(f, "sitTrojuhelniku"));
                Snimek(f);
            });
        }

        [Fact]
        public void Lighting_FlashlightFollowsBAndTheSunTheClock()
        {
            Spustit(f =>
            {
                Device device=(Device)Pole(f, "device");
                ZpgD3D.yaw=0;
                Nastavit(f, "pitch", 0f);
                Snimek(f);
                Assert.True(device.Lights[1].Enabled);
                // With baterka on and yaw and pitch 0, light 1 points along +y, the way the camera
                // looks.
                Assert.Equal(1, device.Lights[1].Direction.Y, 0.0001);
                Klavesa(f, Keys.B);
                Snimek(f);
                // The sun's angle t = π·TickCount/60000 advances by π each minute; TickCount is
                // read just after the frame, which the 0.01 tolerance allows for.
                double t=Math.PI*Environment.TickCount/60000;
                Assert.False(device.Lights[1].Enabled);
                Assert.True(device.Lights[0].Enabled);
                Assert.Equal(Math.Cos(t), device.Lights[0].Direction.X, 0.01);
                Assert.Equal(-Math.Sin(t), device.Lights[0].Direction.Z, 0.01);
                // Ambient red follows 255·max(0, sin t), so it is 0 while the sun's angle is in
                // its lower half, within 2 either way.
                Assert.InRange(device.RenderState.Ambient.R, Math.Max(0, 255*Math.Sin(t))-2, Math.Max(0, 255*Math.Sin(t))+2);
            });
        }

        [Fact]
        public void Space_ReturnsToTheMapCentreLookingAhead()
        {
            Spustit(f =>
            {
                ZpgD3D.yaw=1;
                Nastavit(f, "pitch", 0.5f);
                Kamera(f, 30, 40);
                Klavesa(f, Keys.Space);
                // Space puts the camera at (128, 128), the world point of cell (64, 64), at eye
                // height over that cell's ground, with yaw and pitch 0.
                Ocekavat(128, 128, VYSKA+((float[,])Pole(f, "heightData"))[64, 64], Posun(f), 0.001);
                Assert.Equal(0, ZpgD3D.yaw);
                Assert.Equal(0, (float)Pole(f, "pitch"));
            });
        }
    }
}

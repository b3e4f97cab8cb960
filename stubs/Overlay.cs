// Stand-in for the 2D overlays of Managed DirectX (namespace Microsoft.DirectX.Direct3D): text
// and sprites are drawn on the device's back buffer with System.Drawing.
using System.Drawing;
using System.Drawing.Imaging;

namespace Microsoft.DirectX.Direct3D
{
    public enum SpriteFlags { AlphaBlend }
    public enum DrawTextFormat { None }

    public class Sprite
    {
        private readonly Device device;

        public Sprite(Device device) { this.device=device; }

        public void Begin(SpriteFlags flags) { }
        public void End() { }

        // Draws the part srcRectangle of the texture's picture so that its point center lands on
        // position, faded by the colour's alpha.
        public void Draw(Texture srcTexture, Rectangle srcRectangle, Vector3 center, Vector3 position, Color color)
        {
            ColorMatrix pruhlednost=new ColorMatrix();
            pruhlednost.Matrix33=color.A/255f;
            using (ImageAttributes atributy=new ImageAttributes())
            using (Graphics g=device.Kreslit())
            {
                atributy.SetColorMatrix(pruhlednost);
                g.DrawImage(srcTexture.Obrazek, new Rectangle((int)(position.X-center.X), (int)(position.Y-center.Y), srcRectangle.Width, srcRectangle.Height),
                    srcRectangle.X, srcRectangle.Y, srcRectangle.Width, srcRectangle.Height, GraphicsUnit.Pixel, atributy);
            }
        }
    }

    public class Font
    {
        private readonly Device device;
        private readonly System.Drawing.Font font;

        public Font(Device device, System.Drawing.Font font)
        {
            this.device=device;
            this.font=font;
        }

        public void DrawText(Sprite sprite, string text, Rectangle rect, DrawTextFormat format, Color color)
        {
            using (Graphics g=device.Kreslit())
            using (SolidBrush stetec=new SolidBrush(color))
                g.DrawString(text, font, stetec, rect);
        }
    }
}

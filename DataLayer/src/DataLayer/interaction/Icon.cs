/*
 * A control that paints an image file from the application directory, stretched to fill its
 * bounds. When FitSize is on, it resizes itself to the image's pixel size, and that fitting runs
 * again after each new file or size change.
 */
using System.Windows.Forms;
using System.Drawing;

namespace DataLayer.interaction
{
    class Icon:Control
    {
        private string fileName;
        private Image image;
        private bool sizeFitted = false;
        private bool fitSize = false;

        public string FileName
        {
            get { return fileName; }
            // Assigning a name loads the file at once and repaints.
            set { fileName = value; setImage(); }
        }

        public new int Height
        {
            // With FitSize on and an image loaded, fitImage immediately replaces the new height
            // with the image's height. Width behaves the same way.
            get { return base.Height; } set { base.Height = value; sizeFitted = false; fitImage(); }
        }

        public new int Width
        {
            get { return base.Width; } set { base.Width = value; sizeFitted = false; fitImage(); }
        }

        public bool FitSize
        {
            get { return fitSize; }
            set { fitSize = value; fitImage(); }
        }

        void fitImage()
        {
            if (image != null && !sizeFitted && fitSize)
            {
                base.Height = image.Height;
                base.Width = image.Width;
                sizeFitted = true;
            }
        }

        void setImage()
        {
            // Image.FromFile throws if the file cannot be loaded, and the previous image then
            // stays in place.
            image = Bitmap.FromFile(VisTool.VisEngine.ApplicationDirectory + @"\" + fileName);
            sizeFitted = false;
            fitImage();
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (image != null)
                e.Graphics.DrawImage(image, new Rectangle(0, 0, Width, Height));
        }

    }
}

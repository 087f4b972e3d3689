using System.Drawing;

namespace SmartArrangement
{
    /// <summary>
    /// The view's colour scheme as the main window's property grid edits it: a change to
    /// COLORMALL becomes the view's colours and redraws it.
    /// </summary>
    public class ColorPalette
    {
        private Color[] colors;
        private MeshView view;

        public ColorPalette(Color[] colors, MeshView view)
        {
            this.colors = colors;
            this.view = view;
        }

        public void SetColors(Color[] colors)
        {
            this.colors = colors;
        }

        public Color[] COLORMALL
        {
            get { return colors; }
            set
            {
                colors = value;
                MeshView.colorMall = value;
                view.Refresh();
            }
        }
    }
}

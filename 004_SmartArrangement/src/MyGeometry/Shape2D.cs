namespace MyGeometry
{
    /// <summary>
    /// Tests on 2D shapes.
    /// </summary>
    public static class Shape2D
    {
        /// <summary>
        /// Whether p lies inside the closed polygon (even-odd rule).
        /// </summary>
        public static bool PointInPoly(Vector2d p, Vector2d[] poly)
        {
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                if ((poly[i].y > p.y) != (poly[j].y > p.y)
                    && p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
                    inside = !inside;
            }
            return inside;
        }
    }
}

using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JitterDemo.Primitives3D
{
    /// <summary>
    /// A capsule primitive is a cylinder with semispherical ends
    /// </summary>
    public class CapsulePrimitive : GeometricPrimitive
    {
        /// <summary>
        /// Defaults to diameter 1, cylinder length 0.8 and 12 divisions per half turn of latitude.
        /// </summary>
        public CapsulePrimitive(GraphicsDevice graphicsDevice)
            : this(graphicsDevice, 1, .8f, 12)
        {
        }

        public CapsulePrimitive(GraphicsDevice graphicsDevice,
                                    float diameter,
                                    float length,
                                    int tessellation)
        {
            // An odd count would leave no ring row that splits evenly between the two hemispheres,
            // so the lower and upper cap rings could not be offset symmetrically.
            if (tessellation % 2 != 0)
                throw new ArgumentOutOfRangeException("tessellation should be even");

            //latitude = stacks as per sphere but this time there are more. 
            //let's define it as the number of divisions a 180 degree arc is split up into.
            //so info the pipe, there are 2 x the number of "circles" (each circle being a longitude)
            //to accomodate for the 2 hemispheres.
            //for tesselation is double the "stacks" of the sphere since this a  latutide is 
            //a 180 arc across the hemisphere, not 180 degree about all 360.
            //tesselation = 2 equiv to the sphere having 4 stacks.
            int latitude = tessellation;
            //longitude = slices, exact same as the sphere (for each degree, not for each 2*degree as in latitude)
            int longitude = tessellation * 2;

            //really should be derived from the centre of the origin.
            //but seeings that the origin is the centre, the vectors are the same, nice lil bonus.
            float radius = diameter / 2;

            //neg y to start at bottom middle.
            //add padding for 0.5f * length so both ends are on the y axis.
            AddVertex(Vector3.Down * radius + Vector3.Down * 0.5f * length, Vector3.Down);

            //vertices
            //impt! - to make slices maintain number of longitude lines to stitch. 2 separate loops could be used to 
            //maintain longitude between 2 loops with different latitude counts.
            for (int i = 0; i < latitude - 1; i++)
            {
                //subtract off a quart of a degree (to get negative startangle), then add on arc length.
                float startangle = (i + 1) * MathHelper.Pi / latitude - MathHelper.PiOver2;

                //find the height and distance of the circle for a given latitude. 
                //we're not sceptical of the startangle being negative since we're going down up the y axis in increasing
                //y. so we actually will start from the -z axis, then pole along +y axis up to +z axis. 
                float sin = (float)Math.Sin(startangle);
                float cos = (float)Math.Cos(startangle);

                // this is for the point in the middle - no change needed between 2 hemispheres
                // we are doing 180 degree arcs across the colatitude. so once the arc has exceeded the length of 
                // the second hemisphere, we switch direction, so the circle bounces back in a 180 arc across the second
                // hemisphere.
                // previously, the startangle only increases from 0 to pi. decreasing from pi to 2pi is central - hence no worries.
                bool up = false;
                // Rows 0..(latitude-2)/2 belong to the lower cap and the rest to the upper cap.
                // With tessellation 12 there are 11 rings: rows 0..5 are pushed down by length/2
                // and rows 6..10 up, so the equatorial ring (row 5) is the bottom of the cylinder
                // and row 6 repeats it shifted up.
                if (i > (latitude - 2) / 2)
                {
                    up = true;
                }

                //there are multiple longitudes for each of the latitude
                for (int j = 0; j < longitude; j++)
                {
                    //take a circle, and split it up radially. the Pi/2 of above is going to be split up as well.
                    //so in coordinates in 3D, split up arc is half_PI/68 * x for 1 single circle of constant longitude, i.e. all these have 
                    //same latitude but different longitudes. we iterate across all latitudes when we increase PI/x 
                    //(each latitude has many longitudes) 
                    //straightforwad, since start angle and 2pi is the full 360 of a circle.
                    //since no longitude/latitude related to the final length achieved in the capsule, no fear of modifying the middle length
                    //i.e. this code is valid as it is.
                    float radialangle = j * MathHelper.TwoPi / longitude;
                    // The normal is the unit sphere direction; the same vector scaled by radius
                    // gives the cap position before the half-length shift.
                    float r = (float)Math.Cos(radialangle) * cos;
                    float l = (float)Math.Sin(radialangle) * cos;

                    Vector3 normal = new Vector3(r, sin, l);
                    Vector3 pos = normal * radius;
                    if (up)
                    {
                        // Shifting the whole upper ring by +length/2 keeps its normal unchanged,
                        // so the cylinder wall between rows 5 and 6 gets horizontal normals.
                        pos += Vector3.Up * 0.5f * length;
                    }
                    else
                    {
                        pos += Vector3.Down * 0.5f * length;
                    }
                    AddVertex(pos, normal);
                }
            }

            //near coordinate wise the top of the sphere
            AddVertex(Vector3.Up * radius + Vector3.Up * 0.5f * length, Vector3.Up);

            //indices
            //special for additional middle latitude, near the equator
            for (int i = 0; i < longitude; i++)
            {
                // Bottom pole fan: vertex 0 joined to each pair of neighbours in the first ring,
                // wrapping at longitude.
                AddIndex(0);
                //handle the wrap around case of last vertex to first 
                AddIndex(1 + (i + 1) % longitude);
                AddIndex(1 + i);
            }

            //indices assume at least triangle near each pole in all cases.
            for (int j = 0; j < latitude - 2; j++)
            {
                //each level of latitude has n longitudes.
                for (int i = 0; i < longitude; i++)
                {
                    int nextrow = j + 1;
                    int nextcolumn = (i + 1) % longitude;

                    // Ring j starts at vertex 1 + j*longitude because vertex 0 is the bottom pole;
                    // each quad between ring j and j+1 is split into two triangles.
                    AddIndex(1 + j * longitude + i);
                    AddIndex(1 + j * longitude + nextcolumn);
                    AddIndex(1 + nextrow * longitude + i);

                    AddIndex(1 + j * longitude + nextcolumn);
                    AddIndex(1 + nextrow * longitude + nextcolumn);
                    AddIndex(1 + nextrow * longitude + i);
                }
            }

            // CurrentVertex-1 is the top pole and the last ring runs backward from
            // CurrentVertex-2, so this fan's winding matches the bottom fan.
            for (int i = 0; i < longitude; i++)
            {
                AddIndex(CurrentVertex - 1);
                AddIndex(CurrentVertex - 2 - (i + 1) % longitude);
                AddIndex(CurrentVertex - 2 - i);
            }

            //end of sphere

            InitializePrimitive(graphicsDevice);
        }

    }
}

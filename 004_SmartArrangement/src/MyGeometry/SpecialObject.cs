/*
 * Builds triangle meshes for three simple solids and fills the vertex and face arrays vList and
 * fList inherited from Polyhedron. Each mesh constructor collects vertices in an ArrayList, sets
 * each vertex's Index to its list position, builds Face triangles that point at those vertices,
 * then copies both lists into fixed arrays. Faces find their corners through a ring-by-ring
 * layout, index ring*sectionCount+section, and (section+1) % sectionCount closes each ring. The
 * two grid Cuboid constructors also record the bottom and top rings and then call
 * GetXYSideKeyPoints, which reads that same layout to trace a loop around each upright face.
 * Sphere and the eight-corner Cuboid fill keyPoints instead.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

namespace MyGeometry
{
    /// <summary>
    /// In the int and parameterless constructors the box spans x and y from -1 to 1 and z from -0.5
    /// to 0.5. The byte constructor takes its outline from MyElement.myRect instead.
    /// </summary>
    public class Cuboid : Polyhedron
    {
        /// <summary>
        /// Number of vertical bands between rings; there are numrow + 1 rings of vertices.
        /// </summary>
        public int numrow;
        /// <summary>
        /// Vertices per ring. GetXYSideKeyPoints treats ring indices that are multiples of numsec/4
        /// as corners, and both grid constructors make numsec a multiple of 4.
        /// </summary>
        public int numsec;
        /// <summary>
        /// Filled by GetXYSideKeyPoints with the two closed loops built from rows 0 and 1 of its
        /// edge table.
        /// </summary>
        public List<int> xSideKeyPoints=new List<int>();
        /// <summary>
        /// Filled by GetXYSideKeyPoints with the two closed loops built from rows 2 and 3 of its
        /// edge table.
        /// </summary>
        public List<int> ySideKeyPoints = new List<int>(); 
        /// <summary>
        /// Indices of every vertex on the bottom ring followed by every vertex on the top ring,
        /// 2*numsec entries; cap centres are not included.
        /// </summary>
        public List<int> zSideKeyPoints=new List<int>();

        /// <summary>
        /// Each side of the square gets level segments, and the height gets 3*level bands. Example,
        /// level 1: numrow 3, numsec 4, ring angles -π/4, π/4, 3π/4, 5π/4 give the corners (1,-1),
        /// (1,1), (-1,1), (-1,-1). That makes 4 rings of 4 vertices plus two cap centres, 18
        /// vertices.
        /// </summary>
        public Cuboid( int level)
        {
            ArrayList tempVList = new ArrayList();
            ArrayList tempFList = new ArrayList();       

            numrow = 3 * level;
            numsec = 4 * level;
            double heightPerLevel = 1.0 / numrow;
            double r=1;
            double anglePerLevel = 2 * Math.PI / numsec;

            double xyPlaneZVal = -0.5;
            int idx = 0;
            double rayLength = r;
            // Starting at -π/4 puts section 0 on the corner (1,-1) and sections level, 2*level and
            // 3*level on the other corners, which is where GetXYSideKeyPoints expects them.
            double vTheta = -Math.PI/4;
            for (int z = 0; z < numrow + 1; z++)
            {
                for (int i = 0; i < numsec; i++)
                {
                    double angle = anglePerLevel * i + vTheta;                    
                    double orgTheta = angle;


                    // Fold the angle into [-π/4, π/4] from the nearest axis. partNum counts
                    // eighth-turns, truncated toward zero, even rounds that down to whole
                    // quarter-turns, and angles past π/4 are mirrored. Example: 3π/4 gives partNum
                    // 3 (or 2 after rounding), even 2, folded angle π/4, rayLength √2, the corner
                    // (-1,1). π/2 folds to 0, rayLength 1, the edge midpoint (0,1).
                    int partNum = (int)(angle * 4.0 / Math.PI);
                    int even = (partNum / 2) * 2;
                    angle = angle - even * Math.PI / 4;
                    angle = angle > Math.PI/4 ? Math.PI*0.5 - angle : angle; 
                    rayLength = r / Math.Cos(angle); //distance from origin to cuboid, +-1 on x or y or z axis 

                    // Direction comes from the unfolded angle and length from the folded one, so
                    // each ring vertex lands on |x| = 1 or |y| = 1.
                    double px = rayLength * Math.Cos(orgTheta);
                    double py = rayLength * Math.Sin(orgTheta);

                                             
                    tempVList.Add(new Vertex(px, py, xyPlaneZVal + z * heightPerLevel));
                    idx++;                                      
                }
                ///build zSideVertex
                if (z == 0 || z == numrow )
                {
                    // idx has just passed this ring's last vertex, so idx - numsec is its first
                    // index.
                    int startidx = idx - numsec;                    
                    for (int j = 0; j < numsec; j++)
                    {
                        zSideKeyPoints.Add(startidx++);
                    }              
                }                         
            }
            // Cap centres: the bottom one sits at (numrow+1)*numsec, read below as Count-2, and
            // the top one at Count-1.
            tempVList.Add(new Vertex(0, 0, xyPlaneZVal));
            tempVList.Add(new Vertex(0, 0,  xyPlaneZVal+1));

            for(int i=0;i<tempVList.Count;i++)
            {
                ((Vertex)tempVList[i]).Index = i;
            }

            // Each band cell (z, i) becomes two triangles at face positions 2*(z*numsec+i) and the
            // next one. That position formula depends on the Adds running in this loop order.
            // Triangles are wound counterclockwise seen from outside; at (1,0) the normal is +x.
            // The % numsec joins the last section back to section 0.
            for (int z = 0; z < numrow; z++)
            {
                for (int i = 0; i < numsec; i++)
                {
                    tempFList.Add(new Face());
                    tempFList.Add(new Face());
                    ((Face)tempFList[2 * (z * numsec + i)]).vList[0] = (Vertex)tempVList[z * numsec + i];
                    ((Face)tempFList[2 * (z * numsec + i)]).vList[1] = (Vertex)tempVList[(z + 1) * numsec + (i + 1) % numsec];
                    ((Face)tempFList[2 * (z * numsec + i)]).vList[2] = (Vertex)tempVList[(z + 1) * numsec + i];

                    ((Face)tempFList[2 * (z * numsec + i) + 1]).vList[0] = (Vertex)tempVList[z * numsec + i];
                    ((Face)tempFList[2 * (z * numsec + i) + 1]).vList[1] = (Vertex)tempVList[z * numsec + (i + 1) % numsec];
                    ((Face)tempFList[2 * (z * numsec + i) + 1]).vList[2] = (Vertex)tempVList[(z + 1) * numsec + (i + 1) % numsec];
                }
            }

            // Bottom cap is a fan from each ring-0 edge to the bottom centre, ordered (i+1, i,
            // centre) so its normal points to -z.
            for (int i = 0; i < numsec; i++)
            {
                tempFList.Add(new Face());
                ((Face)tempFList[tempFList.Count - 1]).vList[0] = (Vertex)tempVList[(i + 1) % numsec];
                ((Face)tempFList[tempFList.Count - 1]).vList[1] = (Vertex)tempVList[i];
                ((Face)tempFList[tempFList.Count - 1]).vList[2] = (Vertex)tempVList[tempVList.Count - 2];
            }

            // Top cap fans from the top centre over ring numrow in the opposite order, normal +z.
            // Total faces are 2*numrow*numsec + 2*numsec, 32 for level 1.
            for (int i = 0; i < numsec; i++)
            {
                tempFList.Add(new Face());
                ((Face)tempFList[tempFList.Count - 1]).vList[0] = (Vertex)tempVList[tempVList.Count - 1];
                ((Face)tempFList[tempFList.Count - 1]).vList[1] = (Vertex)tempVList[numrow * numsec + i];
                ((Face)tempFList[tempFList.Count - 1]).vList[2] = (Vertex)tempVList[numrow * numsec + (i + 1) % numsec];
            }


               
           
            vList = new Vertex[tempVList.Count];
            fList = new Face[tempFList.Count];

            for (int i = 0; i < tempVList.Count; i++)
            {
               
                vList[i] = (Vertex)tempVList[i];
            }

            for (int i = 0; i < tempFList.Count; i++)
            {
                fList[i] = (Face)tempFList[i];
            }

            // Runs last because it reads numrow and numsec and returns indices into the rings
            // built above.
            GetXYSideKeyPoints();
        }



        /// <summary>
        /// Chosen only for a byte argument; an int literal picks the int constructor. numrow comes
        /// from MyElement.myRect.level, and every ring copies myRect.points[0..numsec-1] at heights
        /// -0.5 to 0.5. The caps are flat grids, so no centre vertices exist.
        /// </summary>
        public Cuboid(byte level)
        {
            ArrayList tempVList = new ArrayList();
            ArrayList tempFList = new ArrayList();

            numrow = MyElement.myRect.level;
            numsec = 4 * level;
            double heightPerLevel = 1.0 / numrow;
            double xyPlaneZVal = -0.5;
            int idx = 0;
            for (int i = 0; i < numrow + 1; i++)
            {
                for (int j = 0; j < numsec; j++)
                {
                    double px = MyElement.myRect.points[j].x;
                    double py = MyElement.myRect.points[j].y;
                   

                    tempVList.Add(new Vertex(px, py, xyPlaneZVal + i * heightPerLevel));
                    idx++;
                }
                ///build zSideVertex
                if (i == 0 || i == numrow)
                {
                    int startidx = idx - numsec;
                    for (int j = 0; j < numsec; j++)
                    {
                        zSideKeyPoints.Add(startidx++);                        
                    }                 
                }

            }

            //2 side plane
            double stepRectHeight = (2.0*MyElement.myRect.width) / level;
            // Each cap gets an interior grid of (level-1)^2 vertices. Grid row j takes the x,y of
            // ring point k (k = 1..level-1) and shifts y by j steps of 2*myRect.width/level. The
            // bottom grid starts at numsec*(numrow+1) and the top grid (level-1)^2 later, as
            // baseNum assumes below.
            for (int i = 0; i < 2; i++)
            {
                double Zval = i == 0 ? -0.5 : 0.5;
                for (int j = 1; j < level; j++)
                {
                    for (int k = 1; k < level; k++)
                    {
                        double pxval = MyElement.myRect.points[k].x;             
                        double pyval = MyElement.myRect.points[k].y;
                       
                        Vector2d oval = new Vector2d(pxval, pyval + stepRectHeight * j);                        
                        tempVList.Add(new Vertex(oval.x, oval.y, Zval));
                    }
                }
            }
            for (int i = 0; i < tempVList.Count; i++)
            {
                ((Vertex)tempVList[i]).Index = i;
            }


            // Side bands use the same two-triangle layout and face positions as the int
            // constructor.
            for (int i = 0; i < numrow; i++)
            {
                for (int j = 0; j < numsec; j++)
                {
                    tempFList.Add(new Face());
                    tempFList.Add(new Face());
                    ((Face)tempFList[2 * (i * numsec + j)]).vList[0] = (Vertex)tempVList[i * numsec + j];
                    ((Face)tempFList[2 * (i * numsec + j)]).vList[1] = (Vertex)tempVList[(i + 1) * numsec + (j + 1) % numsec];
                    ((Face)tempFList[2 * (i * numsec + j)]).vList[2] = (Vertex)tempVList[(i + 1) * numsec + j];

                    ((Face)tempFList[2 * (i * numsec + j) + 1]).vList[0] = (Vertex)tempVList[i * numsec + j];
                    ((Face)tempFList[2 * (i * numsec + j) + 1]).vList[1] = (Vertex)tempVList[i * numsec + (j + 1) % numsec];
                    ((Face)tempFList[2 * (i * numsec + j) + 1]).vList[2] = (Vertex)tempVList[(i + 1) * numsec + (j + 1) % numsec];
                }
            }

           
            // sideRects is a (level+1)-square table of vertex indices for one cap. Row 0 holds
            // ring sections 0..level and row level holds 3*level down to 2*level. Each middle row
            // i runs from section numsec-i through the grid to section level+i. Example, level 2
            // bottom: {0,1,2}, {7,g,3}, {6,5,4}, with g = 8*(numrow+1) the single interior vertex.
            int[][] sideRects = new int[level + 1][];
            for (int z = 0; z < 2; z++)
            {
                // snum moves ring indices from ring 0 to ring numrow for the top cap.
                int snum = z == 0 ? 0 : numrow * numsec;
                for (int i = 0; i < level + 1; i++)
                {
                    sideRects[i] = new int[level + 1];
                    if (i == 0)
                    {
                        for (int j = 0; j < level + 1; j++)
                        {
                            sideRects[i][j] = j + snum;
                        }
                    }
                    else if (i == level)
                    {
                        int j = 0;
                        for (int k = level * 3; k >= level * 2; k--)
                        {
                            sideRects[i][j] = k + snum;
                            j++;
                        }
                    }
                    else
                    {
                        int num1 = numsec - i;
                        int num2 = level + i;
                        // Skips past the bottom grid when indexing the top one.
                        int bSec = z == 0 ? 0 : (level - 1) * (level - 1);
                        int baseNum = numsec * (numrow + 1) + bSec;
                        sideRects[i][0] = num1 + snum;
                        sideRects[i][level] = num2 + snum;
                        for (int k = 0; k < level - 1; k++)
                        {
                            sideRects[i][k + 1] = baseNum + (i - 1) * (level - 1) + k;
                        }
                    }                   
                }

                // Each cell splits along its v1–v4 diagonal into two triangles, 2*level*level
                // faces per cap. The top cap reverses the bottom cap's winding so the two face
                // opposite ways.
                for (int i = 0; i < level; i++)
                {
                    for (int j = 0; j < level; j++)
                    {
                        int v1 = sideRects[i][j];
                        int v2 = sideRects[i][j + 1];
                        int v3 = sideRects[i + 1][j];
                        int v4 = sideRects[i + 1][j + 1];
                        Face tmpf1 = new Face();
                        Face tmpf2 = new Face();
                        if (z == 1)
                        {
                            tmpf1.vList[0] = (Vertex)tempVList[v1];
                            tmpf1.vList[1] = (Vertex)tempVList[v2];
                            tmpf1.vList[2] = (Vertex)tempVList[v4];

                            tmpf2.vList[0] = (Vertex)tempVList[v1];
                            tmpf2.vList[1] = (Vertex)tempVList[v4];
                            tmpf2.vList[2] = (Vertex)tempVList[v3];
                            
                        }
                        else
                        {
                            tmpf1.vList[0] = (Vertex)tempVList[v1];
                            tmpf1.vList[1] = (Vertex)tempVList[v4];
                            tmpf1.vList[2] = (Vertex)tempVList[v2];

                            tmpf2.vList[0] = (Vertex)tempVList[v1];
                            tmpf2.vList[1] = (Vertex)tempVList[v3];
                            tmpf2.vList[2] = (Vertex)tempVList[v4];
                        }
                        tempFList.Add(tmpf1);
                        tempFList.Add(tmpf2);
                    }
                }                
            }

            vList = new Vertex[tempVList.Count];
            fList = new Face[tempFList.Count];

            for (int i = 0; i < tempVList.Count; i++)
            {

                vList[i] = (Vertex)tempVList[i];
            }

            for (int i = 0; i < tempFList.Count; i++)
            {
                fList[i] = (Face)tempFList[i];
            }
            GetXYSideKeyPoints();
        }        

        /// <summary>
        /// Splits the box outline into 12 edge lists of vertex indices and joins four of them per
        /// upright face into a closed loop with no repeated corner. boundary 0-3 run along ring 0
        /// from section i*numsec/4 to the next corner, and 8-11 do the same on ring numrow. 4-7
        /// climb the corner columns, one index per ring. Example, numsec 8 and numrow 6:
        /// boundary[3] is {6,7,0}, and boundary[4] is {0,8,16,...,48}.
        /// </summary>
        public void GetXYSideKeyPoints()
        {
            List<int>[] boundary = new List<int>[12];

            int subBoundNum = numsec / 4;
            int centerLineNum = numrow + 1;
            for (int i = 0; i < 12; i++)
            {
                boundary[i] = new List<int>();
                if (i < 4 || i > 7)
                {
                    int startidx = i < 4 ? i * subBoundNum : numrow * numsec + (i - 8) * (subBoundNum);
                    for (int j = 0; j <= subBoundNum; j++)
                    {
                        int midx = startidx + j;
                        // The last edge of each ring ends on section 0, so an index that ran past
                        // the ring is pulled back by numsec.
                        if (i == 3 && j == subBoundNum || i == 11 && j == subBoundNum)
                        {
                           
                            midx = midx - numsec;
                        }
                        boundary[i].Add(midx);
                    }
                }
                else
                {
                    int startidx = (i - 4) * subBoundNum;
                    for (int j = 0; j < centerLineNum; j++)
                    {
                        boundary[i].Add(startidx + j * numsec);
                    }
                }
               

                
            }

            // Each row names four edges that meet end to end around one upright face: two ring
            // edges and two corner columns. Rows 0 and 1 start with a bottom edge and rows 2 and 3
            // with a column, which is why the two branches below reverse different lists.
            int[][] xvector = new int[4][] 
                { 
                    new int[] {1,6,9,5},
                    new int[] {3,4,11,7},                   
                    new int[] {5,8,4,0},
                    new int[] {7,10,6,2}                    
                };

            List<int> ksidepts = null;
            // Clearing first makes a repeat call rebuild the lists rather than append;
            // zSideKeyPoints is left alone.
            xSideKeyPoints.Clear();
            ySideKeyPoints.Clear();
            for (int i = 0; i < 4; i++)
            {
                ksidepts = i < 2 ? xSideKeyPoints : ySideKeyPoints;
                int firstPtID = xvector[i][0];
                int secondPtID = xvector[i][1];
                int thirdPtID = xvector[i][2];
                int fourthPtID = xvector[i][3];
                if (i < 2)
                {
                    // Take the first edge whole and the second without its shared first index.
                    // Take the third backwards without its shared last index, and the fourth
                    // backwards without both ends, which the first and third already hold. Each
                    // loop has 2*(numsec/4 + numrow) indices.
                    for (int j = 0; j < boundary[firstPtID].Count; j++)
                    {
                        ksidepts.Add(boundary[firstPtID][j]);
                    }
                    for (int j = 1; j < boundary[secondPtID].Count; j++)
                    {
                        ksidepts.Add(boundary[secondPtID][j]);
                    }

                    for (int j = boundary[thirdPtID].Count-2; j >=0; j--)
                    {
                        ksidepts.Add(boundary[thirdPtID][j]);
                    }

                    for (int j = boundary[fourthPtID].Count - 2; j >0; j--)
                    {
                        ksidepts.Add(boundary[fourthPtID][j]);
                    }
                }
                else        //y side
                {
                    // Same loop, starting up a column. The column is taken whole, and the top edge
                    // backwards without the corner it shares with that column. The second column
                    // goes down without its top, and the bottom edge forward without either end.
                    for (int j = 0; j < boundary[firstPtID].Count; j++)
                    {
                        ksidepts.Add(boundary[firstPtID][j]);
                    }                    
                    for (int j = boundary[secondPtID].Count - 2; j >= 0; j--)
                    {
                        ksidepts.Add(boundary[secondPtID][j]);
                    }

                    for (int j = boundary[thirdPtID].Count - 2; j >=0; j--)
                    {
                        ksidepts.Add(boundary[thirdPtID][j]);
                    }

                    for (int j = 1; j < boundary[fourthPtID].Count-1; j++)
                    {
                        ksidepts.Add(boundary[fourthPtID][j]);
                    }
                   
                   
                }                
            }         
        }

        /// <summary>
        //0----1
        //|    |
        //3----2
        /// </summary>
        public Cuboid()
        {
            // Eight corners with two triangles per face, each wound counterclockwise seen from
            // outside: face 0 has normal +y, faces 8-9 -z, faces 10-11 +z. numrow, numsec and the
            // three side lists stay at 0 and empty.
            vList = new Vertex[8];
            fList = new Face[12];

            double lowerZ = -0.5;
            double upperZ = 0.5;

            
            vList[0] = new Vertex(1 , 1 , lowerZ);
            vList[1] = new Vertex(-1, 1 , lowerZ);
            vList[2] = new Vertex(-1, -1 , lowerZ);
            vList[3] = new Vertex( 1, -1 , lowerZ);

            vList[4] = new Vertex(1 , 1 , upperZ);
            vList[5] = new Vertex(-1, 1 , upperZ);
            vList[6] = new Vertex(-1, -1 , upperZ);
            vList[7] = new Vertex(1 , -1 , upperZ);

            // Index matches array position, and 0 to 7 are added to keyPoints.
            for (int i = 0; i < vList.Count(); i++)
            {
                vList[i].Index = i;
                keyPoints.Add(i);
            }

            //the first square
            fList[0] = new Face();
            fList[0].vList[0] = vList[0];
            fList[0].vList[1] = vList[1];
            fList[0].vList[2] = vList[5];

            fList[1] = new Face();
            fList[1].vList[0] = vList[0];
            fList[1].vList[1] = vList[5];
            fList[1].vList[2] = vList[4];

            //the second square
            fList[2] = new Face();
            fList[2].vList[0] = vList[1];
            fList[2].vList[1] = vList[2];
            fList[2].vList[2] = vList[6];

            fList[3] = new Face();
            fList[3].vList[0] = vList[1];
            fList[3].vList[1] = vList[6];
            fList[3].vList[2] = vList[5];


            //the third square
            fList[4] = new Face();
            fList[4].vList[0] = vList[2];
            fList[4].vList[1] = vList[3];
            fList[4].vList[2] = vList[7];

            fList[5] = new Face();
            fList[5].vList[0] = vList[2];
            fList[5].vList[1] = vList[7];
            fList[5].vList[2] = vList[6];


            //the 4th square
            fList[6] = new Face();
            fList[6].vList[0] = vList[3];
            fList[6].vList[1] = vList[0];
            fList[6].vList[2] = vList[4];

            fList[7] = new Face();
            fList[7].vList[0] = vList[3];
            fList[7].vList[1] = vList[4];
            fList[7].vList[2] = vList[7];


            //the low bottom
            fList[8] = new Face();
            fList[8].vList[0] = vList[3];
            fList[8].vList[1] = vList[1];
            fList[8].vList[2] = vList[0];

            fList[9] = new Face();
            fList[9].vList[0] = vList[3];
            fList[9].vList[1] = vList[2];
            fList[9].vList[2] = vList[1];

            //upper bottom
            fList[10] = new Face();
            fList[10].vList[0] = vList[4];
            fList[10].vList[1] = vList[5];
            fList[10].vList[2] = vList[7];

            fList[11] = new Face();
            fList[11].vList[0] = vList[5];
            fList[11].vList[1] = vList[6];
            fList[11].vList[2] = vList[7];
           
        }     
    }


    /// <summary>
    /// Apex at the origin and a base ring of radius 0.5 at z = 1, with no faces closing the base.
    /// </summary>
    public class Cone : Polyhedron
    {
        public Cone(int level)
        {
            ArrayList tempVList = new ArrayList();
            ArrayList tempFList = new ArrayList();

            int heightNum = 3 * level;
            int circleNum = 4 * level;
            double heightPerLevel = 1.0 / (heightNum);
            double radius = 0.5;
            double thetaPerLevel = 2 * Math.PI / circleNum;
            // Ring 0 repeats the apex circleNum times through the 0 * radius factor, so the lowest
            // band uses the same index formula as the rest. In that band one triangle of each pair
            // has two coincident corners. Example, level 1: 4 apex copies plus 3 rings of 4 give
            // 16 vertices and 24 faces.
            for (int i = 0; i < circleNum; i++)
            {
                tempVList.Add(new Vertex(0 * radius * Math.Cos(i * thetaPerLevel)
                    , 0 * radius * Math.Sin(i * thetaPerLevel), 0.0));
            }
            for (int i = 0; i < heightNum; i++)
            {
                for (int j = 0; j < circleNum; j++)
                {
                    // Ring i+1 has radius (i+1)/heightNum*0.5 at height (i+1)/heightNum, so radius
                    // grows in step with height.
                    tempVList.Add(new Vertex((i + 1.0) / heightNum * radius * Math.Cos(j * thetaPerLevel),
                        (i + 1.0) / heightNum * radius * Math.Sin(j * thetaPerLevel), (i + 1) * heightPerLevel));
                }
            }

            for (int i = 0; i < tempVList.Count; i++)
            {
                ((Vertex)tempVList[i]).Index = i;
            }

            for (int i = 0; i < heightNum; i++)
            {
                for (int j = 0; j < circleNum; j++)
                {
                    tempFList.Add(new Face());
                    tempFList.Add(new Face());
                    ((Face)tempFList[2 * (i * circleNum + j)]).vList[0] = (Vertex)tempVList[i * circleNum + j];
                    ((Face)tempFList[2 * (i * circleNum + j)]).vList[1] = (Vertex)tempVList[(i + 1) * circleNum + (j + 1) % circleNum];
                    ((Face)tempFList[2 * (i * circleNum + j)]).vList[2] = (Vertex)tempVList[(i + 1) * circleNum + j];

                    ((Face)tempFList[2 * (i * circleNum + j) + 1]).vList[0] = (Vertex)tempVList[i * circleNum + j];
                    ((Face)tempFList[2 * (i * circleNum + j) + 1]).vList[1] = (Vertex)tempVList[i * circleNum + (j + 1) % circleNum];
                    ((Face)tempFList[2 * (i * circleNum + j) + 1]).vList[2] = (Vertex)tempVList[(i + 1) * circleNum + (j + 1) % circleNum];
                }
            }


            vList = new Vertex[tempVList.Count];
            fList = new Face[tempFList.Count];

            for (int i = 0; i < tempVList.Count; i++)
            {
                vList[i] = (Vertex)tempVList[i];
            }

            for (int i = 0; i < tempFList.Count; i++)
            {
                fList[i] = (Face)tempFList[i];
            }
        }
    }


    public class Sphere : Polyhedron
    {
        /// <summary>
        /// The constructor's level parameter hides this field, and the constructor never assigns
        /// it.
        /// </summary>
        public int level = 8;
        public double radius = 1.0;
        /// <summary>
        /// Latitude–longitude sphere centred at the origin, with the same 2π/level step in both
        /// directions. Vertex 0 is the south pole, ring i (1 to level/2 - 1) starts at index
        /// (i-1)*level+1, and the north pole comes last. Example, level 8: phiStepNum 4, rings at
        /// phi -π/4, 0, π/4, 26 vertices.
        /// </summary>
        public Sphere(byte level)
        {
            ArrayList tempVlist = new ArrayList();
            ArrayList tempFlist = new ArrayList();

            double thetaStep = 2 * Math.PI / level;     //step on theta axis
            double phiStep = 2 * Math.PI / level;       //step on the phi axis

            
            int phiStepNum = level/2; 
            for (int i = 0; i <= phiStepNum; i++)
            {
                if (i == 0 || i == phiStepNum)      //phi == 0 || phi == pi
                {
                    double px =0.0;
                    double py = 0.0;
                    double pz =i==0? -radius: radius;
                    tempVlist.Add(new Vertex(px, py, pz));
                }
                else
                {
                    
                    // phi counts up from the south pole at -π/2; with an even level the last step
                    // would reach π/2, where the north pole is placed.
                    double phi = -Math.PI/2+ i * phiStep;                                
                    double pxy = radius*Math.Cos(phi);
                    double pz = radius * Math.Sin(phi);
                    for (int j = 0; j < level; j++)
                    {
                        double theta = j*thetaStep;
                        double px = pxy * Math.Cos(theta);
                        double py = pxy * Math.Sin(theta);
                        tempVlist.Add(new Vertex(px,py,pz));
                    }
                }

            }

            for (int i = 0; i < tempVlist.Count; i++)
            {
                ((Vertex)tempVlist[i]).Index = i;
            }

            // Band 0 is a fan from the south pole to ring 1, and band phiStepNum-1 a fan from the
            // last ring to the north pole. Other bands get two triangles per cell between rings i
            // and i+1. Both fans are built separately only when phiStepNum is at least 2, that is,
            // level 4 or more.
            for (int i = 0; i < phiStepNum; i++)
            {
                if (i == 0)
                {
                    int start = 0;
                    for (int j = 0; j < level; j++)
                    {
                        int w = j + 1;
                        int v = (j + 1) % level + 1;
                        Face f = new Face();
                        f.vList[0] = (Vertex)tempVlist[start];
                        f.vList[1] = (Vertex)tempVlist[v];
                        f.vList[2] = (Vertex)tempVlist[w];
                        tempFlist.Add(f);
                    }
                }
                else if(i==phiStepNum-1)
                {
                    int end = tempVlist.Count-1;
                    for(int j=0;j<level;j++)
                    {
                        // baseidx + 1 is the first index of ring i, so w and v are neighbouring
                        // vertices on that ring.
                        int baseidx = (i - 1) * level;
                        int w = j + baseidx + 1;
                        int v = (j + 1) % level + baseidx + 1;
                        Face f = new Face();
                        f.vList[0] = (Vertex)tempVlist[w];
                        f.vList[1] = (Vertex)tempVlist[v];
                        f.vList[2] = (Vertex)tempVlist[end];
                        tempFlist.Add(f);
                    }
                }
                else
                {
                    for (int j = 0; j < level; j++)
                    {
                        int baseidx = (i - 1) * level;
                        int w = baseidx + j + 1;
                        int v = (j + 1) % level + baseidx + 1;
                        // Adding level reaches the same sections on ring i+1.
                        int w2 = w + level;
                        int v2 = v + level;
                        Face f1 = new Face();
                        Face f2 = new Face();
                        f1.vList[0] = (Vertex)tempVlist[w];
                        f1.vList[1] = (Vertex)tempVlist[v2];
                        f1.vList[2] = (Vertex)tempVlist[w2];
                        f2.vList[0] = (Vertex)tempVlist[w];
                        f2.vList[1] = (Vertex)tempVlist[v];
                        f2.vList[2] = (Vertex)tempVlist[v2];


                        tempFlist.Add(f1);
                        tempFlist.Add(f2);

                    }
                }
            }

            // keyPoints gets ring phiStepNum/2. With level 8 that is ring 2 at phi 0, indices 9 to
            // 16; whenever level is a multiple of 4 this ring is the equator.
            int phiCenterLevel = phiStepNum / 2;
            int keyPtsstart = (phiCenterLevel - 1) * level + 1;
            for (int i = 0; i < level; i++)
            {
                keyPoints.Add(i + keyPtsstart);
            }

            vList = new Vertex[tempVlist.Count];
            fList = new Face[tempFlist.Count];

            for (int i = 0; i < tempVlist.Count; i++)
            {
                vList[i] = (Vertex)tempVlist[i];
            }

            for (int i = 0; i < tempFlist.Count; i++)
            {
                fList[i] = (Face)tempFlist[i];
            }
        } 
    }
}

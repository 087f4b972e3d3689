// Stand-in for the Jitter physics engine (v1 API): Jitter.Collision.CollisionSystem and the
// CollisionSystemPersistentSAP this program's callers construct. It is the broad phase of the stand-in
// engine: a sweep along x over the bodies' world bounding boxes that lists the pairs that may touch.
using System.Collections.Generic;
using Jitter.Dynamics;

namespace Jitter.Collision
{
    public abstract class CollisionSystem
    {
        /// <summary>Pairs of bodies whose bounding boxes, grown by margin, overlap; static-static pairs are left out.</summary>
        internal abstract List<KeyValuePair<RigidBody, RigidBody>> FindPairs(IList<RigidBody> bodies, float margin);
    }

    public class CollisionSystemPersistentSAP : CollisionSystem
    {
        internal override List<KeyValuePair<RigidBody, RigidBody>> FindPairs(IList<RigidBody> bodies, float margin)
        {
            var sorted = new List<RigidBody>(bodies);
            sorted.Sort((a, b) => a.BoundsMin.X.CompareTo(b.BoundsMin.X));
            var pairs = new List<KeyValuePair<RigidBody, RigidBody>>();
            for (int i = 0; i < sorted.Count; i++)
            {
                RigidBody a = sorted[i];
                for (int j = i + 1; j < sorted.Count; j++)
                {
                    RigidBody b = sorted[j];
                    if (b.BoundsMin.X > a.BoundsMax.X + margin) break;
                    if (a.IsStatic && b.IsStatic) continue;
                    if (b.BoundsMin.Y > a.BoundsMax.Y + margin || a.BoundsMin.Y > b.BoundsMax.Y + margin) continue;
                    if (b.BoundsMin.Z > a.BoundsMax.Z + margin || a.BoundsMin.Z > b.BoundsMax.Z + margin) continue;
                    pairs.Add(new KeyValuePair<RigidBody, RigidBody>(a, b));
                }
            }
            return pairs;
        }
    }
}

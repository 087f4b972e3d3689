using MyGeometry;
using System.Collections.Generic;

namespace SmartArrangement
{
    public class Contact
    {
        public Vector3d pos; public Vector3d oldpos;
        /// <summary>
        /// The flag is set by Transform and is never cleared in this class.
        /// </summary>
        public bool updated = false;//to guarantee at least one point is updated on each component that it contacts
        public List<MeshComponent> conntectingComponents = null;
        public Contact(Vector3d _pos)
        {
            oldpos = pos = _pos;
        }
        /// <summary>
        /// The two sides are linked together. The Contains check keeps the callback into
        /// component.AddContact from adding the same component twice.
        /// </summary>
        public void AddComponent(MeshComponent component)//add a component which this contact attaches to
        {
            if (conntectingComponents == null) conntectingComponents = new List<MeshComponent>();
            if (!conntectingComponents.Contains(component))
            {
                conntectingComponents.Add(component);
                component.AddContact(this);
            }
        }

        public void UpdatePos()
        {
            oldpos = pos;
        }

        public void RestorePos()
        {
            pos = oldpos;
        }

        public void Transform(Matrix4d Q)
        {
            // Transforming from oldpos rather than pos means repeated calls do not stack;
            // UpdatePos commits the result.
            Vector4d _pos = new Vector4d(oldpos, 1);
            pos = (Q * _pos).XYZ();
            updated = true;
        }
    }
}

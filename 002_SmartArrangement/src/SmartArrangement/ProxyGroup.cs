/*
 * Holds a set of proxies under one GroupStyle, with a treated flag that starts false and a center
 * that starts as a default Vector3d.
 */
using System.Collections.Generic;
using MyGeometry;

namespace SmartArrangement
{
    public class ProxyGroup
    {
        public GroupStyle property = GroupStyle.None;
        public List<Proxy> members = new List<Proxy>();
        public bool treated = false;
        public Vector3d center = new Vector3d();
        public ProxyGroup(GroupStyle prop)
        {
            property = prop;
        }
        public ProxyGroup()
        {
        }
    }
}

using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;


namespace BelneLia.Ethylene.Downstream
{
    public class StreamDrawDictionary : Dictionary<GraphicsPath, EquipmentNodeBase>
    {
        public StreamDrawDictionary() : base()
        {
        }

        /// <summary>
        /// Returns the node of the first path whose filled interior contains the point; null when
        /// no path matches.
        /// </summary>
        public EquipmentNodeBase FindNodeAtPoint(Point point)
        {

            foreach ( GraphicsPath path in Keys )
            {
                if (path.IsVisible(point)) return this[path];
            }
            return null;
        }

        /// <summary>
        /// Linear reverse lookup by reference equality; if several paths map to the same node, only
        /// the first one found is returned.
        /// </summary>
        public GraphicsPath  FindGraphicPathForNode(EquipmentNodeBase node)
        {

            foreach (GraphicsPath path in Keys)
            {
                if (this[path] == node) return path;
            }
            return null;
        }

    }
}

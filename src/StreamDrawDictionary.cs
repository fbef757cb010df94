using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;


namespace BelneLia.Ethylene.Downstream
{
    public class StreamDrawDictionary : Dictionary<GraphicsPath, EquipmentNodeBase>
    {
        // As wide as the select pen that widens the paths, for where widening isn't done (libgdiplus).
        private static readonly Pen HitPen = new Pen(Color.Black, 3f);

        public StreamDrawDictionary() : base()
        {
        }

        /// <summary>
        /// Returns the node of the first path whose filled interior, or outline drawn with the
        /// select pen's width, contains the point; null when no path matches.
        /// </summary>
        public EquipmentNodeBase FindNodeAtPoint(Point point)
        {

            foreach ( GraphicsPath path in Keys )
            {
                if (path.IsVisible(point) || path.IsOutlineVisible(point, HitPen)) return this[path];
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

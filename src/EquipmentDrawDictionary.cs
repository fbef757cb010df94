/*
 * Maps each equipment node to its drawn rectangle. Hit tests scan the nodes in dictionary order
 * and return the first whose rectangle holds the point, or null.
 */
using System.Drawing;
using System.Collections.Generic;


 namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// Summary description for EquipmentDrawDictionary.
    /// </summary>
    public class EquipmentDrawDictionary : Dictionary<EquipmentNodeBase, RectangleF>
    {
        public EquipmentDrawDictionary()
            : base()
        {
        }

        public EquipmentNodeBase FindNodeAtPoint(Point point)
        {
            foreach ( EquipmentNodeBase node in Keys )
            {
                RectangleF bounds = this[node];

                // RectangleF.Contains counts the left and top edges as inside but not the right
                // and bottom edges.
                if (bounds.Contains(point)) return node;
            }
            return null;
        }
    }
}

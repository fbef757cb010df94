using System;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// Wraps a failure in a node's simulation, so the caller can report which node failed. The
    /// message is that of the wrapped exception.
    /// </summary>
    public class SimulationException : Exception
    {
        private readonly EquipmentNodeBase _equipmentNode;

        public SimulationException(Exception innerException, EquipmentNodeBase equipmentNode)
            : base(innerException == null ? null : innerException.Message, innerException)
        {
            _equipmentNode = equipmentNode;
        }

        /// <summary>
        /// The node whose simulation failed.
        /// </summary>
        public EquipmentNodeBase EquipmentNode
        {
            get { return _equipmentNode; }
        }
    }
}

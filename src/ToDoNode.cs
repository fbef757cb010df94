/*
 * A placeholder node with no outlets that stands in for unassigned downstream equipment. Its
 * precheck always reports an error, so a design that still contains one fails checking, and its
 * simulation does nothing.
 */
using System.Windows.Forms;
using BelneLia.Ethylene.Downstream.Properties;
using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Downstream.PropertyEditors;

namespace BelneLia.Ethylene.Downstream
{
    public class ToDoNode : EquipmentNodeBase
    {
        public ToDoNode(FlowsheetModel flowsheetModel)
            : base(flowsheetModel)
        {
            SetNumberStreams(0);
            
            Description = Resources.ToBeReplaced;
            DefaultNamePrefix = Resources.PrefixToBeReplaced;
           
        }

        protected override void InitDatumCollection()
        {
            // define the datums for this node
            Datums = DatumCollection.Create(this, "toDoNode");
        }

        internal override MessageType PreCheck(EquipmentNodeErrorDelegate error)
        {
            error(MessageType.Error, Resources.UnassignedFinalNode, this);
            // CombineErrors keeps the larger level, so the result is never below Error.
            return CombineErrors(MessageType.Error, base.PreCheck(error));
        }

        public override Control CreateControl(EditModes editMode)
        {
            var editor = new ToDoProperties();
            editor.EditMode = BaseProperties.EditorMode.FullDesign;
            editor.SetEquipment(this);
            return editor;
        }

        internal override MessageType Simulate(EquipmentNodeErrorDelegate error)
        {
            return MessageType.None;
        }
    }
}

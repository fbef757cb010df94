using System;


namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// Quench is a specialized Mix that has Steam/H2O injected into the stream
    /// </summary>
    public class QuenchNode : MixingNode
    {
        /// <summary>
        /// Create the Node and set the defaults
        /// </summary>
        /// <param name="flowsheetModel"> Reference to flowsheet </param>
        public QuenchNode(FlowsheetModel flowsheetModel)
            : base(flowsheetModel)
        {
            // Description and the default name prefix come from resources, so the flowsheet shows
            // the localized quench label instead of the generic mixer name.
            this.Description = BelneLia.Ethylene.Downstream.Properties.Resources.QuenchName;
            this.DefaultNamePrefix = BelneLia.Ethylene.Downstream.Properties.Resources.PrefixQuench;

            // Only water is active
            CompositionFraction defFlowComposition = MixStreamCompositionDatum.FullCompositionDatum.CurrentValue;
            // Sets the default mix composition to pure water. The formula match ignores case, so
            // both "H2O" and "h2o" get 1.0 and every other component gets 0.0. Example: with
            // components H2, CH4 and H2O, the result is 0, 0, 1.
            for (int i = 0; i < defFlowComposition.Count; i++)
            {
                if (String.Compare(CompositionDataCollection.Components[i].Formula, "H2O", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                    defFlowComposition[i] = 1.0;
                else
                    defFlowComposition[i] = 0.0;
            }
            // Flow-ratio mode ties the water flow to the node's total flow, so the quench never
            // needs a fixed mass flow to be entered.
            this.MixerType = MixingType.FlowRatio;          // Enable the flow rate, not a set mass flow
            this.MixRatioFlow = 1.0;                        // set a counter current ratio
        }

        /// <summary>
        /// Create the initial object drawing in graphic form
        /// </summary>
        protected override void DrawingInit()
        {
            // One icon shadow is built per concrete node type and then shared. Keying the cache by
            // GetType() keeps a quench from taking the mixer icon, or the reverse.
            EquipmentNodeBase.IconShadow shadow;
            if (!EquipmentNodeBase.ClassIconShadowCache.TryGetValue(this.GetType(), out shadow))
            {
                shadow = new EquipmentNodeBase.IconShadow(BelneLia.Ethylene.Downstream.Properties.Resources.Spray);
                EquipmentNodeBase.ClassIconShadowCache.Add(this.GetType(), shadow);
            }
            this.InitIconShadow(shadow);
        }
    }
}

using System.ComponentModel;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// How a feedstock is described.
    /// </summary>
    public enum CharacterisationType
    {
        /// <summary>Described by a full characterisation (a fraction for each component).</summary>
        Full
    }

    /// <summary>
    /// A composition over every component of the full (SPYRO) characterisation, in composition
    /// order; each entry's ComponentFraction is that component's share.
    /// </summary>
    public class FullCharacterisation
    {
        private readonly BindingList<ComponentEntry> _composition = new BindingList<ComponentEntry>();

        /// <summary>
        /// Starts with every fraction at zero.
        /// </summary>
        public FullCharacterisation()
        {
            foreach (ComponentEntry component in ComponentList.SpyroList.Components)
            {
                _composition.Add(component.Clone(0.0));
            }
        }

        public BindingList<ComponentEntry> Composition
        {
            get { return _composition; }
        }
    }
}

namespace BelneLia.Ethylene.Downstream
{
    using System.ComponentModel;

    /// <summary>
    /// Binding list for mixer feed streams.
    /// </summary>
    public class MixerFeedStreamCollection : BindingList<MixerFeedStream>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MixerFeedStreamCollection"/> class.
        /// </summary>
        public MixerFeedStreamCollection()
            : base()
        {
        }
    }
}

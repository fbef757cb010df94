using System;
using System.Xml;
using System.Xml.XPath;
using BelneLia.Common.Library;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// The base class for all datum;
    /// </summary>
    public abstract class Datum
    {
        #region Initialisation
        // instance members

        private DatumType _typeOfDatum;
        private string _id;
        private string _name;
        private string _description;
        private string _instanceId = Guid.NewGuid().ToString();
        private EquipmentNodeBase _node = null;
        private FlowsheetModel _flowsheetModel;
        private SupportedSolvers _supportSolvers = SupportedSolvers.SolverMask;
        private object _tag = null;

        private DatumEventType _pendingEvents;
        private DatumBehaviour _pendingBehaviours;
        private bool _inUpdate = false;
        private int _updateCount = 0;

        /// <summary>
        /// Base datum object constructor.
        /// </summary>
        /// <param name="id">Id of datum in Parameter Definition Table.</param>
        /// <param name="name">Prompt of datum name</param>
        /// <param name="description">Text description of the datum</param>
        /// <param name="datumType">Indicates wheter this datum is a Datum or a parameter.</param>
        /// <param name="node">Reference to the equipment node this datum belongs to.</param>
        protected Datum(string id, string name, string description,  DatumType datumType, EquipmentNodeBase node)
        {
            this._id = id;
            this._name = name;
            this._description = description;
            this._typeOfDatum = datumType;
            this._node = node;

            if (this._node != null)
            {
                this.FlowsheetModel = this._node.FlowsheetModel;
            }
        }
        #endregion

        #region "Public properties"
        public DatumType TypeOfDatum
        {
            get { return this._typeOfDatum; }
            set { this._typeOfDatum= value; }
        }

        internal string DatumId
        {
            get
            {
                // Takes the text after the last dot, e.g. "a.b.c" gives "c"; an id with no dot is
                // returned whole.
                string[] parts = this.Id.Split('.');
                return parts[parts.Length - 1];
            }
        }

        public virtual string Id
        {
            get
            {
                return this._id;
            }
        }

        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                this._description = value;
            }
        }

        public string InstanceId
        {
            get
            {
                return _instanceId;
            }
        }

        public object Tag
        {
            get
            {
                return this._tag;
            }
            set
            {
                this._tag = value;
            }
        }

        public EquipmentNodeBase Node
        {
            get
            {
                return this._node;
            }
        }

        public FlowsheetModel FlowsheetModel
        {
            get
            {
                return this._flowsheetModel;
            }
            set
            {
                this._flowsheetModel = value;
            }
        }

        public override string ToString()
        {
            return this.Name;
        }

        public virtual string GetFormattedEditText(object key)
        {
            return null;
        }

        protected static DatumState CombineStates(DatumState state1, DatumState state2)
        {
            return (state1 | state2);
        }

        public bool HasCurrentState(DatumState checkState)
        {
            return this.HasState(_flowsheetModel.CurrentKey, checkState);
        }

        public bool HasState(object key, DatumState checkState)
        {
            return this.HasState(this.GetDatumState(key), checkState);
        }

        public bool HasState(DatumState datumState, DatumState checkState)
        {
            // Ok is matched exactly, since testing flags against it would match any state; other
            // states match when all their bits are set.
            if (checkState == DatumState.Ok)
            {
                return (datumState == checkState);
            }
            else
            {
                return ((datumState & checkState) == checkState);
            }
        }

        /// <summary>
        /// Gets the state of the Datum.
        /// </summary>
        public virtual DatumState GetDatumState(object key)
        {
            return DatumState.Ok;
        }

        /// <summary>
        /// Returns true if the data in the model is known for the local Datum.
        /// </summary>
        /// <param name="key">The key to query.</param>
        /// <returns>Returns true if yes, false otherwise.</returns>
        public virtual bool IsKnown(object key)
        {
            return true;
        }

        protected bool InUpdate
        {
            get
            {
                return this._inUpdate;
            }
        }

        protected virtual void OnDatumEvent(Datum sender, DatumChangedEventArgs e)
        {
            // Events pass straight through only when no update batch is open.
            bool doEvent = (this._updateCount == 0);

            if ((object.ReferenceEquals(sender, this)) && ((e.EventType & DatumEventType.BeginUpdate) == DatumEventType.BeginUpdate))
            {
                try
                {
                    // Other event bits sent along with BeginUpdate are kept as pending and
                    // reported when the batch ends.
                    this._pendingEvents = (this._updateCount > 0 ? this._pendingEvents : DatumEventType.None) | (e.EventType & ~DatumEventType.BeginUpdate);

                    if (e.EventType != DatumEventType.BeginUpdate)
                    {
                        this._pendingBehaviours = (this._updateCount > 0 ? this._pendingBehaviours | e.DatumBehaviour : e.DatumBehaviour);
                    }
                    else if (this._updateCount == 0)
                    {
                        this._pendingBehaviours = DatumBehaviour.Unknown;
                    }

                    e.EventType = DatumEventType.BeginUpdate;
                }
                finally
                {
                    this._updateCount++;
                    this._inUpdate = (this._updateCount > 0);
                    // Only the outermost BeginUpdate is forwarded; nested ones only raise the
                    // count.
                    doEvent = (this._updateCount == 1);
                }
            }
            else if (this._inUpdate)
            {
                // Inside a batch, event types and behaviours are combined so the closing event
                // sums up everything that happened.
                this._pendingEvents |= (e.EventType & ~DatumEventType.BeginUpdate);

                if (e.EventType != DatumEventType.BeginUpdate && e.EventType != DatumEventType.EndUpdate)
                {
                    this._pendingBehaviours |= e.DatumBehaviour;
                }
                
                if ((object.ReferenceEquals(sender, this)) && ((e.EventType & DatumEventType.EndUpdate) == DatumEventType.EndUpdate))
                {
                    // An end update shoudn't come from anywhere else so we don't need to add its
                    // behaviour to the pending list.
                    this._updateCount--;
                    if (this._updateCount == 0)
                    {
                        this._inUpdate = false;
                        doEvent = true;
                        // The final EndUpdate is forwarded carrying all combined pending event
                        // types and behaviours instead of its own type.
                        e.EventType = this._pendingEvents;
                        e.DatumBehaviour = this._pendingBehaviours;
                        // Behaviours are not cleared here; the next outermost BeginUpdate
                        // overwrites them.
                        this._pendingEvents = DatumEventType.None; // Clear
                    }
                }
            }

            if (doEvent)
            {
                this.OnDatumChanged(this, e);
            }
        }

        public event DatumChangedHandler DatumChangedCallback;
        protected virtual void OnDatumChanged(Datum sender, DatumChangedEventArgs e)
        {
            if (this.DatumChangedCallback != null)
            {
                this.DatumChangedCallback(sender, e);
            }
        }

        public virtual void BeginUpdate(object key)
        {
            // Only parameter datums carry a behaviour; the others report Unknown.
            BaseParameterDatum bpd = this as BaseParameterDatum;
            this.OnDatumEvent(this, new DatumChangedEventArgs(key, null, DatumEventType.BeginUpdate, (bpd != null ? bpd.Behaviour : DatumBehaviour.Unknown)));
        }

        public virtual void EndUpdate(object key, object newValue)
        {
            BaseParameterDatum bpd = this as BaseParameterDatum;
            this.OnDatumEvent(this, new DatumChangedEventArgs(key, newValue, DatumEventType.EndUpdate, (bpd != null ? bpd.Behaviour : DatumBehaviour.Unknown)));
        }

        public virtual void AddKey(object key)
        {
            BaseParameterDatum bpd = this as BaseParameterDatum;
            this.OnDatumEvent(this, new DatumChangedEventArgs(key, null, DatumEventType.KeyAdded, (bpd != null ? bpd.Behaviour : DatumBehaviour.Unknown)));
        }

        public virtual void DeleteKey(object key)
        {
            BaseParameterDatum bpd = this as BaseParameterDatum;
            this.OnDatumEvent(this, new DatumChangedEventArgs(key, null, DatumEventType.KeyRemoved, (bpd != null ? bpd.Behaviour: DatumBehaviour.Unknown)));
        }

        /// <summary>
        /// Copies the data stored per Key to a new Key.
        /// </summary>
        /// <param name="fromKey">The key to copy from.</param>
        /// <param name="toKey">The key to copy to.</param>
        /// <param name="forceDeepCopy">
        /// If true then the Datum should NOT replace the Key index 
        /// with a reference, but should create a new object to reprent the key.
        /// e.g, DoubleDatum will reference and EquipmentNode 
        /// will make a new copy.
        /// </param>
        public abstract void CopyKeyData(object fromKey, object toKey, bool forceDeepCopy);

        /// <summary>
        /// returns
        /// true if all of the key values are identical within an implementation
        /// defined tolerance.
        /// </summary>
        /// <param name="tolerance"></param>
        /// <returns>true if all the key values are identical within an
        /// implementation defined tolerance up to a speciified maximum, else
        /// false</returns>
        public bool HasIdenticalKeyValues(double tolerance)
        {
            return HasIdenticalKeyValues(tolerance, null);
        }

        /// <summary>
        /// returns
        /// true if all of the key values are identical within an implementation
        /// defined tolerance.
        /// </summary>
        /// <param name="tolerance"></param>
        /// <param name="keys">
        /// null, or keys to search. May contain keys that do not apply
        /// to this datum - they should be ignored.
        /// </param>
        /// <returns>true if all the key values are identical within an
        /// implementation defined tolerance up to a speciified maximum, else
        /// false</returns>
        public abstract bool HasIdenticalKeyValues(double tolerance, KeyCollection keys);

        public abstract void WriteXml(XmlWriter writer);

        public abstract void ReadXml(XPathNavigator reader);
        #endregion

        #region "Support members/methods/properties"
        /// <summary>
        /// Indicates the solvers this datum supports.
        /// </summary>
        public SupportedSolvers SupportedSolvers
        {
            get
            {
                return this._supportSolvers;
            }
            set
            {
                this._supportSolvers = value;
            }
        }
        #endregion

        #region Debugging
        private static HighResolutionTimer _timer = new HighResolutionTimer();
        protected void DebugLog(string caller, params object[] data)
        {
        }
        #endregion
    }

    public class DatumChangedEventArgs : System.EventArgs
    {
        private readonly object _changedKey;
        private object _changedValue;
        private DatumEventType _eventType;
        private DatumBehaviour _behaviour;

        public DatumBehaviour DatumBehaviour
        {
            get { return this._behaviour; }
            set { this._behaviour = value; }
        }
       
        public DatumEventType EventType
        {
            get { return this._eventType; }
            set { this._eventType = value; }
        }

        public object ChangedValue
        {
            get { return this._changedValue; }
            set { this._changedValue = value; }
        }

        public object ChangedKey
        {
            get { return this._changedKey; }
        }

        public DatumChangedEventArgs(object changedKey, object changedValue, DatumEventType eventType, DatumBehaviour datumBehaviour)
        {
            this._changedKey = changedKey;
            this._changedValue = changedValue;
            this._eventType = eventType;
            this._behaviour = datumBehaviour;
        }
    }
}

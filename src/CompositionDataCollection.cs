/*
 * Stores one double per component of a lazily created, process-wide characterisation, and notifies
 * listeners when entries change. Every collection is sized from the shared Components list when it
 * is built, and CheckOk flags any collection whose length no longer matches that list. Writes
 * through the indexer raise a Single change event. BeginUpdate and EndUpdate nest to hold those
 * events back, and the outermost EndUpdate sends one Multiple event if anything changed meanwhile.
 * Subclasses add range checks, fixed XML element names and CloneList overrides that keep their own
 * type, and the scaling datum clones its default list to create new values.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml;

using BelneLia.Common.Library;
using BelneLia.Ethylene.Furnace;
using ComponentModel = System.ComponentModel;
using System.Globalization;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// This class is used for Holding X D data
    /// </summary>
    public class CompositionIndexCollection : List<int>
    {
        /// <summary>
        /// Fills positions 0 to n-1 with their own index, where n is the component count at
        /// construction; for three components the list is 0, 1, 2.
        /// </summary>
        public CompositionIndexCollection() : base(CompositionDataCollection.Components.Count)
        {
            for (int count = 0; count < CompositionDataCollection.Components.Count; count++)
            {
                this.Add(count);
            }
            this.TrimExcess();
        }
    }

    /// <summary>
    /// Event arguments for changes to a composition data list.
    /// </summary>
    public class DataListChangedEventArgs : EventArgs
    {
        private readonly ChangeEventType _changeType;
        private readonly int _changedIndex;
        private readonly double _oldValue;
        private readonly double _newValue;     
     
        public DataListChangedEventArgs(ChangeEventType changeType, int changedIndex, double oldValue, double newValue)
        {
            this._changeType = changeType;
            this._changedIndex = changedIndex;
            this._oldValue = oldValue;
            this._newValue = newValue;
        }

        #region IDataListChangedEventArgs Members

        public ChangeEventType ChangeType
        {
            get
            {
                return this._changeType;
            }
        }

        public int ChangedIndex
        {
            get
            {
                return this._changedIndex;
            }
        }

        public double NewValue
        {
            get
            {
                return this._newValue;
            }
        }

        public double OldValue
        {
            get
            {
                return this._oldValue;
            }
        }

        /// <summary>
        /// Single events carry the index and the old and new values of one write; Multiple events
        /// are raised after held-back writes with the index and both values set to 0, so listeners
        /// must not read those as data.
        /// </summary>
        public enum ChangeEventType
        {
            Single = 0,
            Multiple = 1
        }

        #endregion

    }

    /// <summary>
    /// This class is used for Holding X D data
    /// </summary>
    public class CompositionDataCollection : List<double>
    {
        #region New Composition
        /// <summary>
        /// Created on first access through Characterisation and then shared by every collection in
        /// the process.
        /// </summary>
        private static BelneLia.Ethylene.Common.FullCharacterisation _characterisation;

        public static BelneLia.Ethylene.Common.FullCharacterisation Characterisation
        {
            get
            {
                if (_characterisation == null)
                {
                    _characterisation = new BelneLia.Ethylene.Common.FullCharacterisation();
                }
                return CompositionDataCollection._characterisation; 
            }
        }

        /// <summary>
        /// Every collection's length, and the component names used in XML and error messages, come
        /// from this list, so entry i of a collection refers to Components[i].
        /// </summary>
        public static ComponentModel.BindingList<Common.ComponentEntry> Components
        {
            get
            {
                return CompositionDataCollection.Characterisation.Composition; 
            }
        }

        public static BelneLia.Ethylene.Common.ComponentEntry Component(int index)
        {
            return CompositionDataCollection.Components[index];
        }

        public static string Name(int index)
        {
            return CompositionDataCollection.Component(index).Component;

        }
        #endregion

        /// <summary>
        /// Starts with one entry of 1.0 per component, so a new scaling list means no scaling; most
        /// CloneList overrides clear this and rebuild it to the source's length.
        /// </summary>
        public CompositionDataCollection() : base(CompositionDataCollection.Components.Count)
        {
            for (int count = CompositionDataCollection.Components.Count; count > 0; count--)
            {
                this.Add(1.0);
            }
            this.TrimExcess();
        }

        public event EventHandler<DataListChangedEventArgs> DataListChanged;

        /// <summary>
        /// When events are held back this only records that a change happened; the index and values
        /// are dropped and later replaced by one Multiple event.
        /// </summary>
        public void OnListChanged(DataListChangedEventArgs.ChangeEventType changeType, int index, double oldValue, double newValue)
        {
            if (this._raiseListChangedEvents)
            {
                DataListChangedEventArgs e = new DataListChangedEventArgs(changeType, index, oldValue, newValue);
                if (this.DataListChanged != null)
                {
                    this.DataListChanged(this, e);
                }
            }
            else
            {
                this._pendingChangeEvents = true;
            }
        }

        /// <summary>
        /// Hides rather than overrides the List&lt;double&gt; indexer, so only writes made through
        /// this type or a subclass reference are compared and reported; assigning an equal value
        /// raises nothing.
        /// </summary>
        new public double this[int index]
        {
            get
            {
                return base[index];
            }
            set
            {
                double oldValue = base[index];
                if (oldValue != value)
                {
                    base[index] = value;
                    this.OnListChanged(DataListChangedEventArgs.ChangeEventType.Single, index, oldValue, value);
                }
            }
        }

        /// <summary>
        /// Copies list.Count entries by index, so this collection must be at least as long as the
        /// source; the writes happen inside BeginUpdate and EndUpdate, so listeners get at most one
        /// Multiple event instead of one event per entry.
        /// </summary>
        public void CopyFrom(CompositionDataCollection list)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            try
            {
                this.BeginUpdate();
                for (int i = 0; i < list.Count; i++)
                {
                    this[i] = list[i];
                }
            }
            finally
            {
                this.EndUpdate();
            }

        }

        /// <summary>
        /// Mirror of CopyFrom: the update is opened on the target, so the target's listeners see
        /// one Multiple event, and the target must be at least as long as this collection.
        /// </summary>
        public void CopyTo(CompositionDataCollection list)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            try
            {
                list.BeginUpdate();
                for (int i = 0; i < this.Count; i++)
                {
                    list[i] = this[i];
                }
            }
            finally
            {
                list.EndUpdate();
            }

        }

        //
        // Raising of ListChanged events
        //
        private bool _raiseListChangedEvents = true;
        /// <summary>
        /// Turning events back on while a change is pending raises one Multiple event and clears
        /// the flag; setting the current value again does nothing.
        /// </summary>
        public bool RaiseListChangedEvents
        {
            get
            {
                return this._raiseListChangedEvents;
            }

            set
            {
                if (value != this._raiseListChangedEvents)
                {
                    this._raiseListChangedEvents = value;
                    // These are the ComponentDataColletion defaults, which are Raising of ListChanged events
                    if ((this._raiseListChangedEvents == true) && (this._pendingChangeEvents == true))
                    {
                        this.OnListChanged(DataListChangedEventArgs.ChangeEventType.Multiple, 0, 0, 0);
                        this._pendingChangeEvents = false;
                    }
                }
            }
        }

        private bool _pendingChangeEvents = false;
        /// <summary>
        /// Nesting depth of BeginUpdate calls; events resume only when it returns to zero.
        /// </summary>
        private int _updateCount = 0;

        public void BeginUpdate()
        {
            this.RaiseListChangedEvents = false;
            this._updateCount++;
        }

        public void EndUpdate()
        {
            EndUpdate(false);
        }

        /// <summary>
        /// Inner EndUpdate calls only decrement the count; passing true on the outermost call
        /// discards the pending flag, so no Multiple event is sent for changes made during the
        /// update.
        /// </summary>
        public void EndUpdate(bool clearPendingChangeEvents)
        {
            this._updateCount--;
            if (this._updateCount == 0)
            {
                if (clearPendingChangeEvents == true)
                {
                    this._pendingChangeEvents = false;
                }
                this.RaiseListChangedEvents = true;
            }
        }

        /// <summary>
        /// Writes one attribute per nonzero entry, named after its component, so zero entries are
        /// left out; the loop runs over the component count, not this.Count.
        /// </summary>
        protected void WriteXml(XmlWriter writer, string elementName)
        {
            writer.WriteStartElement(elementName);
            for (int count = 0; count < CompositionDataCollection.Components.Count; count++)
            {
                if (this[count] != 0.0)
                {
                    writer.WriteAttributeString(CompositionDataCollection.Components[count].Component, 
                        XmlConvert.ToString(this[count]));
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the first node named elementName under reader and assigns each component's
        /// attribute value by name through the indexer, so each changed entry raises its own Single
        /// event unless the caller has opened an update.
        /// </summary>
        protected void ReadXml(XPathNavigator reader, string elementName)
        {
            XPathNavigator item = reader.SelectSingleNode(elementName);
            for (int count = 0; count < CompositionDataCollection.Components.Count; count++)
            {
                this[count] = ParameterHelper.XmlAttributeValue(item, BelneLia.Ethylene.Downstream.CompositionDataCollection.Components[count].Component, 0);
            }
        }

        /// <summary>
        /// Only checks that the length equals the current component count; the error delegate is
        /// optional, and the method returns Error or None whether or not the delegate is supplied.
        /// </summary>
        public virtual MessageType CheckOk(EquipmentNodeErrorDelegate error, EquipmentNodeBase parentNode, string compositionType)
        {
            if (Count != CompositionDataCollection.Components.Count)
            {
                if (error != null)
                {
                    error(MessageType.Error, String.Format(CultureInfo.CurrentCulture, Properties.Resources.InvalidNumberOfCompositionItems, compositionType), parentNode);
                }
                return MessageType.Error;
            }
            return MessageType.None;
        }

        /// <summary>
        /// The new instance starts with one entry per component, so it is cleared and refilled with
        /// zeros to this collection's length before copying, and the clone keeps this list's own
        /// length.
        /// </summary>
        public virtual CompositionDataCollection CloneList()
        {
            CompositionDataCollection clone = new CompositionDataCollection();
            clone.Clear();
            for (int count = 0; count < this.Count; count++)
            {
                clone.Add(0.0);
            }
            clone.CopyFrom(this);
            return clone;
        }

        /// <summary>
        /// Uses exact comparison with no tolerance, so values that differ only by rounding, or any
        /// NaN entry, make the lists unequal.
        /// </summary>
        internal bool IsEqualTo(CompositionDataCollection compositionDataList)
        {
            if ((object.ReferenceEquals(compositionDataList, null)) ||
                (this.Count != compositionDataList.Count))
            {
                return false;
            }

            for (int count = 0; count < this.Count; count++)
            {
                if (this[count] != compositionDataList[count])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Plain total of all entries, negatives included; an empty list gives 0.
        /// </summary>
        public double Sum
        {
            get
            {
                double sum = 0;
                for (int count = 0; count < this.Count; count++)
                {
                    sum += this[count];
                }
                return sum;
            }
        }
    }

    /// <summary>
    /// This class is used for Holding Mass Flow
    /// </summary>
    public class MassFlowCollection : CompositionDataCollection
    {
        /// <summary>
        /// Supplies a fixed element name to the protected base method so callers need not pass one.
        /// </summary>
        public new void WriteXml(XmlWriter writer)
        {
            WriteXml(writer, "massFlow");
        }

        public new void ReadXml(XPathNavigator reader)
        {
            ReadXml(reader, "massFlow");
        }

        /// <summary>
        /// Same rebuild as the base CloneList but keeps the MassFlowCollection type for callers
        /// that cast the result.
        /// </summary>
        public override CompositionDataCollection CloneList()
        {
            CompositionDataCollection clone = new MassFlowCollection();
            clone.Clear();
            for (int count = 0; count < this.Count; count++)
            {
                clone.Add(0.0);
            }
            clone.CopyFrom(this);
            return clone;
        }
    }

    /// <summary>
    /// This class is used for Holding Mass Flow
    /// </summary>
    public class CompositionMassFlow : CompositionDataCollection
    {

        /// <summary>
        /// Keeps the length result from the base check and folds in an Error for each negative
        /// entry, reporting every negative component separately rather than stopping at the first.
        /// </summary>
        public override MessageType CheckOk(EquipmentNodeErrorDelegate error, EquipmentNodeBase parentNode, string compositionType)
        {
            MessageType result = base.CheckOk(error, parentNode, compositionType);
            
            for (int count = 0; count < Count; count++)
            {
                if (this[count] < 0)
                {
                    result = EquipmentNodeBase.CombineErrors(result, MessageType.Error);
                    if (error != null)
                    {
                        error(MessageType.Error, String.Format(CultureInfo.CurrentCulture, Properties.Resources.NegativeMassFlow, CompositionDataCollection.Name(count), compositionType), parentNode);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Keeps the CompositionMassFlow type so the negative-flow check still applies to the copy.
        /// </summary>
        public override CompositionDataCollection CloneList()
        {
            CompositionDataCollection clone = new BelneLia.Ethylene.Downstream.CompositionMassFlow();
            clone.Clear();
            for (int count = 0; count < this.Count; count++)
            {
                clone.Add(0.0);
            }
            clone.CopyFrom(this);
            return clone;
        }

    }


    /// <summary>
    /// This class is used for Holding Scaling values
    /// </summary>
    public class CompositionScaling : CompositionDataCollection
    {

        /// <summary>
        /// Same pattern as the mass flow check: zero is allowed, and each negative factor is
        /// reported with its component name and value.
        /// </summary>
        public override MessageType CheckOk(EquipmentNodeErrorDelegate error, EquipmentNodeBase parentNode, string compositionType)
        {
            MessageType result = base.CheckOk(error, parentNode, compositionType);
            for (int count = 0; count < this.Count; count++)
            {
                if (this[count] < 0)
                {
                    result = EquipmentNodeBase.CombineErrors(result, MessageType.Error);
                    if (error != null)
                    {
                        error(MessageType.Error, String.Format(CultureInfo.CurrentCulture, Properties.Resources.InvalidScaling, CompositionDataCollection.Name(count), this[count]), parentNode);
                    }
                }
            }
            return result;
        }

        public new void WriteXml(XmlWriter writer)
        {
            WriteXml(writer, "scaling");
        }

        public new void ReadXml(XPathNavigator reader)
        {
            ReadXml(reader, "scaling");
        }

        public override CompositionDataCollection CloneList()
        {
            // Copies straight into a fresh list without resizing it, so the clone has one entry
            // per current component rather than this list's own length.
            CompositionDataCollection clone = new CompositionScaling();
            clone.CopyFrom(this);
            return clone;
        }
    }

    /// <summary>
    /// This class is used for Holding Composition Scaling Values data
    /// </summary>
    public class CompositionScalingListDatum : DoubleListDatum<CompositionScaling>
    {
        /// <summary>
        /// Takes the prompt and description from the model's datum entry for modelId and fixes the
        /// units to Unity; only a null dataModel is checked here.
        /// </summary>
        public static CompositionScalingListDatum Create(BelneLia.Common.Library.DataModel dataModel, string modelId, DatumBehaviour behaviour, EquipmentNodeBase node, bool userEditable, bool multiValue, CompositionScaling defaultValue)
        {
            if (dataModel == null) { throw new ArgumentNullException("dataModel"); }
            DataModelDatum dmd = dataModel.GetDatum(modelId);
            return new CompositionScalingListDatum(modelId, dmd.Prompt, dmd.Description, behaviour, node, BelneLia.Ethylene.Common.Units.Unity, userEditable, multiValue, defaultValue);
        }

        public CompositionScalingListDatum(string id,
            string name,
            string description,
            DatumBehaviour behaviour,
            EquipmentNodeBase node,
            BelneLia.Ethylene.Common.UnitSet units,
            bool userEditable,
            bool multiValue,
            CompositionScaling defaultValue)
            : base(id, name, description, behaviour, node, units, userEditable, multiValue, defaultValue)
        {
        }

        /// <summary>
        /// Hands out an independent copy of the default so edits to a new value never change the
        /// default; without a default, the new list holds 1.0 for every component.
        /// </summary>
        protected override CompositionScaling GetNew()
        {
            if (this.DefaultValue != null)
            {
                return (this.DefaultValue.CloneList() as CompositionScaling);
            }
            else
            {
                return new CompositionScaling();
            }
        }
    }

    /// <summary>
    /// This class is used for Holding Fractions data
    /// </summary>
    public class CompositionFraction : CompositionDataCollection
    {

        /// <summary>
        /// Accepts values from 0 to 1 inclusive: 1.0 passes, while 1.2 or -0.1 adds an Error and a
        /// message naming the component.
        /// </summary>
        public override MessageType CheckOk(EquipmentNodeErrorDelegate error, EquipmentNodeBase parentNode, string compositionType)
        {
            MessageType result = base.CheckOk(error, parentNode, compositionType);
            for (int count = 0; count < this.Count; count++)
            {
                if (this[count] < 0 || this[count] > 1)
                {
                    result = EquipmentNodeBase.CombineErrors(result, MessageType.Error);
                    if (error != null)
                    {
                        error(MessageType.Error, String.Format(CultureInfo.CurrentCulture, Properties.Resources.InvalidFraction, CompositionDataCollection.Name(count), this[count], compositionType), parentNode);
                    }
                }
            }
            return result;
        }

        public new void WriteXml(XmlWriter writer)
        {
            WriteXml(writer, "fraction");
        }

        public new void ReadXml(XPathNavigator reader)
        {
            ReadXml(reader, "fraction");
        }

        /// <summary>
        /// Keeps the CompositionFraction type so Normalise and the range check remain available on
        /// the copy.
        /// </summary>
        public override CompositionDataCollection CloneList()
        {
            CompositionDataCollection clone = new CompositionFraction();
            clone.Clear();
            for (int count = 0; count < this.Count; count++)
            {
                clone.Add(0.0);
            }
            clone.CopyFrom(this);
            return clone;
        }

        /// <summary>
        /// The sum of this composition should approximately equal one, or whatever value is passed
        /// in the 'sum' parameter.  If the sum is not 'sum' then we need to Normalise the
        /// composition dataset so that its sum is the same as the original composition's sum.
        /// </summary>
        /// <param name="sum"></param>
        public void Normalise(double sum)
        {
            this.BeginUpdate();
            try
            {
                double actualSum = 0.0;
                foreach (double d in this)
                {
                    actualSum += d;
                }

                // With a total of zero or less the multiplier stays 0, so every entry is set to 0
                // instead of dividing by zero.
                double multiplier = 0;
                if (actualSum > 0)
                {
                    multiplier = sum / actualSum;
                }
                // Example: entries 0.2 and 0.3 with sum 1 give multiplier 2 and results 0.4 and
                // 0.6; listeners get one Multiple event at EndUpdate.
                for (int i = 0; i < this.Count; i++)
                {
                    this[i] = this[i] * multiplier;
                }
            }
            finally
            {
                this.EndUpdate();
            }
        }
    }

    /// <summary>
    /// This class is used forHolding Splits
    /// </summary>
    public class SplitCollection : CompositionFraction
    {

        /// <summary>
        /// Splits reuse the fraction range check and Normalise, and differ only in element name and
        /// clone type.
        /// </summary>
        public new void WriteXml(XmlWriter writer)
        {
            WriteXml(writer, "splitValue");
        }

        public new void ReadXml(XPathNavigator reader)
        {
            ReadXml(reader, "splitValue");
        }

        public override CompositionDataCollection CloneList()
        {
            CompositionDataCollection clone = new SplitCollection();
            clone.Clear();
            for (int count = 0; count < this.Count; count++)
            {
                clone.Add(0.0);
            }
            clone.CopyFrom(this);
            return clone;
        }
    }

}

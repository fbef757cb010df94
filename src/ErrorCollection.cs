using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Downstream.Properties;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// One message reported by a check or a simulation, with the node it concerns (or null).
    /// </summary>
    public class ErrorItem
    {
        private readonly MessageType _type;
        private readonly string _message;
        private readonly EquipmentNodeBase _item;

        public ErrorItem(MessageType type, string message, EquipmentNodeBase item)
        {
            _type = type;
            _message = message;
            _item = item;
        }

        public MessageType Type
        {
            get { return _type; }
        }

        public string Message
        {
            get { return _message; }
        }

        /// <summary>
        /// The node the message concerns, or null for a message about the whole flowsheet.
        /// </summary>
        public EquipmentNodeBase Item
        {
            get { return _item; }
        }

        /// <summary>
        /// The text shown in lists and logs: "NAME: message", or the bare message without a node.
        /// </summary>
        public override string ToString()
        {
            return _item == null ? _message : _item.Name + ": " + _message;
        }
    }

    /// <summary>
    /// Collects the messages sent to its <see cref="EquipmentNodeErrorDelegate"/>, in the order
    /// they arrive.
    /// </summary>
    public class ErrorCollection : List<ErrorItem>
    {
        /// <summary>
        /// The most problems listed in a combo box before the "More" entry.
        /// </summary>
        private const int MaximumListedProblems = 20;

        private EquipmentNodeErrorDelegate _delegate;

        /// <summary>
        /// A delegate that adds each message it is given to this collection.
        /// </summary>
        public EquipmentNodeErrorDelegate EquipmentNodeErrorDelegate
        {
            get
            {
                if (_delegate == null)
                {
                    _delegate = new EquipmentNodeErrorDelegate(Report);
                }
                return _delegate;
            }
        }

        protected virtual void Report(MessageType type, string message, EquipmentNodeBase node)
        {
            Add(new ErrorItem(type, message, node));
        }

        /// <summary>
        /// Sends every collected message, in order, to another delegate.
        /// </summary>
        public void Replay(EquipmentNodeErrorDelegate error)
        {
            foreach (ErrorItem item in this)
            {
                error(item.Type, item.Message, item.Item);
            }
        }

        /// <summary>
        /// Fills items (when not null) with the warnings and errors, worst first and at most
        /// MaximumListedProblems of them, followed by Resources.More when there is anything to show
        /// in the status window. Returns a one-line summary of the problems.
        /// </summary>
        public string ProblemMessage(ComboBox.ObjectCollection items)
        {
            // OrderByDescending is stable, so messages of one severity keep their order of arrival.
            List<ErrorItem> problems = this.Where(item => item.Type >= MessageType.Warning).OrderByDescending(item => item.Type).ToList();

            if (items != null)
            {
                items.Clear();
                foreach (ErrorItem item in problems.Take(MaximumListedProblems))
                {
                    items.Add(item);
                }
                if (Count > 0)
                {
                    items.Add(Resources.More);
                }
            }

            if (problems.Count == 0)
            {
                return string.Empty;
            }
            int errors = problems.Count(item => item.Type >= MessageType.Error);
            return string.Format(CultureInfo.CurrentCulture, "{0} error(s), {1} warning(s): {2}", errors, problems.Count - errors, problems[0]);
        }
    }

    /// <summary>
    /// An error collection that drops every message, for runs whose messages nobody reads.
    /// </summary>
    public class NullErrorCollection : ErrorCollection
    {
        protected override void Report(MessageType type, string message, EquipmentNodeBase node)
        {
        }
    }

    /// <summary>
    /// Passes the messages sent to its <see cref="EquipmentNodeErrorDelegate"/> on to a message
    /// log, prefixed with the name of the node they concern.
    /// </summary>
    public class EquipmentNodeErrorDelegateMessageAdaptor
    {
        private readonly IMessage _log;

        public EquipmentNodeErrorDelegateMessageAdaptor(IMessage log)
        {
            _log = log;
        }

        public EquipmentNodeErrorDelegate EquipmentNodeErrorDelegate
        {
            get { return Report; }
        }

        private void Report(MessageType type, string message, EquipmentNodeBase node)
        {
            _log.Log(type, node == null ? message : node.Name + ": " + message);
        }
    }
}

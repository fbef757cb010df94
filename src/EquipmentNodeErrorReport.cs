/*
 * Writes a two-column table of problems and the equipment they concern into a Report. The
 * constructor opens the table and writes its header row. Each ErrorReport call adds one row, and
 * Dispose closes the table, so rows must be added between construction and disposal.
 */
using System;
using BelneLia.Common.Library;
using BelneLia.Ethylene.Downstream.Properties;
using BelneLia.Ethylene.Furnace;


namespace BelneLia.Ethylene.Downstream
{
    public class EquipmentNodeErrorReport : IDisposable
    {
        #region Members
        private Report _report;
        /// <summary>
        /// Makes repeated Dispose calls close the table only once.
        /// </summary>
        private bool _disposed = false;
        #endregion

        #region Constructors
        public EquipmentNodeErrorReport(Report report)
        {
            _report = report;
            Begin();
        }

        ~EquipmentNodeErrorReport()
        {
            this.Dispose(false);
        }
        #endregion
        #region Methods
        private void Begin()
        {
            _report.TableBegin();
            _report.RowBegin();
            _report.Head(Resources.Problem);
            _report.Head(Resources.Equipment);
            _report.RowEnd();
            
        }
        private void End()
        {
            _report.TableEnd();
        }
        public void ErrorReport(MessageType type, String message, EquipmentNodeBase node)
        {
            _report.RowBegin();
            _report.CellBegin();
            // Each listed message type sets a background colour on the message cell. Any other
            // value leaves the cell unstyled.
            switch (type)
            {
                case MessageType.Warning:
                    _report.Style("background-color:LemonChiffon;");
                    break;
                case MessageType.Information:
                    _report.Style("background-color:Salmon;");
                    break;
                case MessageType.Error:
                    _report.Style("background-color:Plum;");
                    break;
                case MessageType.Exception:
                    _report.Style("background-color:Gainsboro;");
                    break;
            }
            _report.Text(message);
            _report.CellEnd();
            // A null node still gets an empty cell, so every row keeps both columns.
            if (node != null)
            {
                _report.Cell(node.Name +": " + node.Description);
            }
            else
            {
                _report.Cell("");
            }
            _report.RowEnd();

        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

         private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Only an explicit Dispose ends the table. The finalizer path leaves it open.
                if (disposing)
                {
                    End();
                    // After this, ErrorReport can no longer write to the report.
                    _report = null; 
                }
            _disposed = true;
            }
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;
using BelneLia.Common.Library;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Downstream.Properties;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// Class used to build up information about the equipment nodes for specific Orion applications.
    /// </summary>
    public static class EquipmentNodeOrionSupport
    {

        /// <summary>
        /// Build a table of flowsheet tags for application use
        /// </summary>
        /// <param name="report">Report being built</param>
        /// <param name="list">Parameter list to search for all elements.</param>
        /// <param name="behaviour">The behaviour type of the datum</param>
        /// <param name="type">type of datum (scalar/vector)</param>
        /// <param name="title">Title of section in report</param>
        /// <param name="description">Description to go under Title</param>
        private static void ConnectionTable(Report report, DatumCollection list, DatumBehaviour behaviour, DatumType type, string title, string description)
        {
            // Nothing of this kind under the list means no section at all, not an empty table with
            // a header.
            if (false == ParameterDatumSupport.DatumsTypePresent(list, type, behaviour) )
                return;

            // Section, table, row and paragraph calls must stay paired as begun; the closing calls
            // below close them in reverse order.
            report.SectionBegin(title);

            if (false == String.IsNullOrEmpty(description))
                report.Para(description);

            // The header row is closed before the datum rows are added, so each row stands on
            // its own.
            report.TableBegin();
            report.RowBegin();
            report.Head(Resources.Unit);
            report.Head(Resources.UnitType);
            report.Head(Resources.Parameter);
            report.Head(Resources.Units);
            report.Head(Resources.Description);
            report.RowEnd();

            // Do something on all elements in 'list'.
            ConnectionTableAddDatums(report, list, behaviour, type);

            report.TableEnd();
            // Empty paragraph puts a gap between this table and the next section.
            report.Para("");
            report.SectionEnd();
        }


        /// <summary>
        /// Recurively add a connect table for the list of Datums provided.
        /// </summary>
        /// <param name="report">Report being built</param>
        /// <param name="datums">Datums collection to be added to report</param>
        /// <param name="behaviour">The behaviour type of the datum</param>
        /// <param name="type">type of datum (scalar/vector)</param>
        private static void ConnectionTableAddDatums(Report report, DatumCollection datums, DatumBehaviour behaviour, DatumType type)
        {
            foreach (Datum datum in datums.DatumList)
            {
                // Collections nest, so a sublist is walked in full with the same filter before the
                // loop moves on to the next entry.
                DatumCollection dc = datum as DatumCollection;      // might be a list of datums
                if (null != dc)
                {
                    ConnectionTableAddDatums(report, dc, behaviour, type);      // build on sublist
                    continue;
                }

                // Anything that is neither a collection nor a parameter datum gives null here, and
                // the behaviour test on the next line then throws.
                BaseParameterDatum bp = datum as BaseParameterDatum;
                // A datum passes when its type and parameter bits are a subset of those in the
                // requested type. For example, a request of ParamMask|TypeMask|Scalar admits any
                // datum whose type and parameter bits all lie within that set.
                if ( bp.Behaviour == behaviour
                    && ((datum.TypeOfDatum & DatumType.TypeMask) | (type & DatumType.TypeMask)) == (type & DatumType.TypeMask)
                    && ((datum.TypeOfDatum & DatumType.ParamMask) | (type & DatumType.ParamMask)) == (type & DatumType.ParamMask) )
                {
                    // Add the element into the table
                    report.RowBegin();
                    report.Cell(bp.Node.Name);
                    // The tag dictionary must already be built; a null or empty tag makes the
                    // capitalising below throw.
                    string tag = EquipmentNodeDataSupport.FindTagForNode(bp.Node);
                    // Only the first character is raised; the rest of the tag is kept as found.
                    report.Cell(tag.Substring(0,1).ToUpper(CultureInfo.CurrentCulture) + tag.Substring(1)); // capitalize tag
                    report.Cell(bp.Name);
                    // Units that are missing or are not a unit set leave the cell blank, so the
                    // row keeps its five columns.
                    if (null == bp.Units || !(bp.Units is UnitSet))
                        report.Cell("");
                    else
                        report.Cell(bp.CurrentUnits.Display.ExternalUnit);  // report current external unit
                    report.Cell(bp.Description );
                    report.RowEnd();
                }
            }
        }


        /// <summary>
        /// Builds a complete document listing the flowsheet connections under the root node and shows it.
        /// </summary>
        /// <param name="root">Root node of tree to search</param>
        /// <param name="bitmap">Optional bitmap object that will be added into the report</param>
        /// <param name="problems">Optional string collection of issues found in review.</param>
        public static void ConnectionReport(EquipmentNodeBase root, Image bitmap, ICollection<string> problems)
        {
            // Builds a whole document and shows it; the overload below only adds content and
            // leaves document begin, end and showing to the caller.
            Report report = new Report();
            report.DocumentBegin(BelneLia.Ethylene.Downstream.Properties.Resources.FlowsheetConnections);
            ConnectionReport(report, root, bitmap, problems);
            report.DocumentEnd();
            report.Show();
        }

        /// <summary>
        /// Make a tabular report for use in Excel on the parameters under the root node provided.
        /// </summary>
        /// <param name="report">Report to add to</param>
        /// <param name="root">Node to start search from</param>
        /// <param name="bitmap">Optional bitmap object that will be added into the report</param>
        /// <param name="problems">Optional string collection of issues found in review.</param>
        public static void ConnectionReport(Report report, EquipmentNodeBase root, Image bitmap, ICollection<string> problems)
        {
            // fill a dictionary with the reverse look up table of Node to tags, for use in building the report
            EquipmentNodeDataSupport.BuildTagDictionary();

            // Datum values gathered here are cleared in the finally block, even if building the
            // report throws.
            DatumCollection datums = ParameterDatumSupport.DatumList(root);
            try
            {
                if (null != bitmap)
                {
                    report.ParaBegin();
                    // Picture height is capped at 200 and width at 300, with 100 added to each. A
                    // 1000 by 800 image gives "300" high and "400" wide; a 50 by 80 image gives
                    // "150" and "180".
                    report.ZoomView( bitmap, (Math.Min(bitmap.Height, 200) + 100).ToString(CultureInfo.InvariantCulture), (Math.Min(bitmap.Width, 300) + 100).ToString(CultureInfo.InvariantCulture), "Flowsheet" );
                    report.ParaEnd();
                }

                // Sections come out in this order: schedulable, calculated input, input
                // compositions, then intermediate and output, with scalars before lists. Any
                // section with no matching datums is left out.
                ConnectionTable(report, datums, DatumBehaviour.Schedulable, 
                    DatumType.ParamMask | DatumType.TypeMask | DatumType.Scalar, "Schedulable values",
                    "These values will appear as schedulable events in Orion and then passed to the plant model.");

                ConnectionTable(report, datums, DatumBehaviour.CalculatedInput, 
                    DatumType.ParamMask | DatumType.TypeMask | DatumType.Scalar, "Calculated input values",
                    "These values are calculated by Orion during simulation and passed to the plant model.");

                ConnectionTable(report, datums, DatumBehaviour.CalculatedInput,
                    DatumType.ParamMask | DatumType.TypeMask | DatumType.List, "Input compositions",
                    "These are compositions provided either as full 128-component distributions or lumped values by Orion and passed to the plant model.");

                ConnectionTable(report, datums, DatumBehaviour.Intermediate,
                    DatumType.ParamMask | DatumType.TypeMask | DatumType.Scalar, "Intermediate value information",
                    "These values are calculated by the furnace and downstream component, and represent information about internal operations " +
                    "and streams. They are passed back to Orion after calculations have finished.");

                ConnectionTable(report, datums, DatumBehaviour.Intermediate,
                    DatumType.ParamMask | DatumType.TypeMask | DatumType.List, "Intermediate composition information",
                    "These values are calculated by the furnace and downstream component, and represent information about internal streams. " +
                    "They are passed back to Orion after calculations have finished.");

                ConnectionTable(report, datums, DatumBehaviour.Output,
                    DatumType.ParamMask | DatumType.TypeMask | DatumType.Scalar, "Output value information",
                    "These values are calculated by the furnace and downstream component, and represent information about overall performance and product streams. "+
                    "They are passed back to Orion after calculations have finished.");

                ConnectionTable(report, datums, DatumBehaviour.Output,
                    DatumType.ParamMask | DatumType.TypeMask | DatumType.List, "Product composition information",
                    "These values are calculated by the furnace and downstream component, and represent information about product stream composition. "+
                    "They are passed back to Orion after calculations have finished.");

                // add problems to end of report.
                if (null != problems && problems.Count > 0)
                {
                    // Problems come last and appear only when the collection is present and
                    // non-empty.
                    report.SectionBegin("Problems with flowsheet");
                    report.BulletBegin();
                    foreach (string problem in problems)
                    {
                        report.Item(problem);
                    }
                    report.BulletEnd();
                    report.SectionEnd();
                }
            }
            finally
            {
                // make none of the datums have an internal value.
                // Do this last, because the report may reference elements in these data elements!!
                datums.ClearAllDatums();
            }
        }
    }
}

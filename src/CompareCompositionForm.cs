/*
 * Shows how closely a reference composition matches other compositions, either fully characterised
 * feedstocks or analyses read from a regression's simulation XML. Display normalises the reference
 * and shows the form, and the Shown event queues LoadData. LoadData gathers and normalises each
 * comparison set, tracks per-component min and max, ranks the sets in MatchList by a range-scaled
 * correlation with the reference, and draws the best matches. BuildClosestPlots and the selection
 * handler share _sort, _selectionLines and _lastSelection, so a component picked in ComponentList
 * is marked at the same x position on every plot.
 */
using BelneLia.Common.Library;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Database;
using BelneLia.ProcessTools.Maths;
using BelneLia.ProcessTools.Plotter;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

namespace BelneLia.Ethylene.Downstream
{
  public partial class CompareCompositionForm : Form
  {
    /// <summary>
    /// Chooses what LoadData compares the reference with; every value except Feedstocks reads the
    /// regression's simulation XML.
    /// </summary>
    public enum CompareTo
    {
      ActualSimulationInputs,
      ActualSimulationOutputs,
      Blends,
      Feedstocks
    };

    /// <summary>
    /// Orders MatchList items by their double Tag, highest first; each item needs a double Tag or
    /// the cast throws.
    /// </summary>
    private class ColSorter : System.Collections.IComparer
    {
      #region IComparer Members

      public int Compare(object x, object y)
      {
        if (x == null)
          return 0;
        if (y == null)
          return 0;
        double xCorr = (double) ((ListViewItem) x).Tag;
        double yCorr = (double) ((ListViewItem) y).Tag;

        // The inverted result gives descending order, e.g. tags 0.9 and 0.5 return -1, so 0.9
        // comes first.
        if (xCorr > yCorr)
          return -1;
        if (xCorr == yCorr)
          return 0;
        return 1;
      }

      #endregion
    }

    private CompareTo _comparison;

    /// <summary>
    /// Lowest and highest fraction over all components and data sets; the dashed selection marker
    /// spans this range so it crosses every plotted curve.
    /// </summary>
    private double _globalMin, _globalMax;

    /// <summary>
    /// Every composition by display key, the reference included; each list is normalised to sum 100
    /// and indexed like CompositionDataCollection.Components.
    /// </summary>
    private readonly Dictionary<string, IList<double>> _data = new Dictionary<string, IList<double>>();

    private string _referenceKey;

    /// <summary>
    /// One marker line per built graph, recreated by BuildClosestPlots and redrawn when a component
    /// is selected.
    /// </summary>
    private List<PlotterLine> _selectionLines = new List<PlotterLine>();

    /// <summary>
    /// Component indices in display order; position j is ComponentList row j+1 and is plotted at x
    /// = j+1.
    /// </summary>
    private readonly List<int> _sort = new List<int>();

    /// <summary>
    /// Per-component minimum and maximum across all data sets, used to scale each component before
    /// correlating.
    /// </summary>
    private readonly List<double> _min = new List<double>();

    private readonly List<double> _max = new List<double>();

    /// <summary>
    /// ComponentList row the markers were last drawn for; 0 means hidden.
    /// </summary>
    private int _lastSelection = -1;

    private PlotSupport _plot;
    private RegressionDataSet _regression;


    public CompareCompositionForm()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Normalise scales the caller's list in place. The wait cursor started here is ended by
    /// LoadData's finally block once the Shown event has queued it.
    /// </summary>
    public static void Display( IWin32Window parent, string name, IList<double> composition, CompareTo comparison, RegressionDataSet regression )
    {
      CompareCompositionForm form = new CompareCompositionForm();

      Normalise( composition );

      form._referenceKey = name;
      form._data.Add( name, composition );
      form._comparison = comparison;
      form._regression = regression;
      form.Show( parent );
      BelneLia.Common.Library.WaitCursor.BeginWait( form );
    }

    public void LoadData()
    {
      try
      {
        IList<double> reference = _data[_referenceKey];

        // Seeding the ranges with the reference keeps it inside them.
        foreach (var item in reference)
        {
          _min.Add( item );
          _max.Add( item );
        }

        StatusLabel.Text = "Downloading comparison data...";
        // DoEvents lets the status text repaint, since loading runs on the UI thread.
        Application.DoEvents();

        if (_comparison == CompareTo.Feedstocks)
        {
          foreach (FeedstockType feedstockType in ECSupport.FeedstockTypeList)
          {
            foreach (SRFeedstock sr in feedstockType.Feedstocks)
            {
              // Only fully characterised feedstocks have a per-component analysis to compare.
              if (sr.CharacterisationType == CharacterisationType.Full)
              {
                List<double> data = new List<double>( CompositionDataCollection.Components.Count );

                for (int i = 0; i < CompositionDataCollection.Components.Count; i++ )
                  data.Add( sr.FullAnalysis.Composition[i].ComponentFraction );

                Normalise( data );

                // The key joins feedstock and type names, so one feedstock name under two types
                // stays distinct.
                _data.Add( sr.Name + " (" + feedstockType.Name + ")", data );
                for (int i = 0; i < CompositionDataCollection.Components.Count; i++ )
                {
                  _min[i] = Math.Min( _min[i], data[i] );
                  _max[i] = Math.Max( _max[i], data[i] );
                }
              }
            }
          }
        }
        else
        {
          var doc = OrionDB.ReadSimulationXml( _regression.DBSeq );

          XPathNodeIterator itSims = doc.Select( "//simulationResult" );

          if (itSims != null)
          {
            while (itSims.MoveNext())
            {
              string feedstockName = itSims.Current.GetAttribute( "feedstockName", "" );

              StatusLabel.Text = String.Format( CultureInfo.CurrentCulture, Ethylene.Downstream.Properties.Resources.ReadingStatus, feedstockName );
              Application.DoEvents();

              int uniqCount = 0;
              List<string> keys = new List<string>();

              XPathNodeIterator it = null;

              switch (_comparison)
              {
                case CompareTo.ActualSimulationInputs:
                  it = itSims.Current.Select( "spyroRun[@result='OK']/inputs/fullAnalysis" );
                  break;
                case CompareTo.ActualSimulationOutputs:
                  it = itSims.Current.Select( "spyroRun[@result='OK']/outputs/fullAnalysis" );
                  break;
                case CompareTo.Blends:
                  // Blends reads only the first successful run of each result; the other modes
                  // take every successful run.
                  it = itSims.Current.Select( "spyroRun[@result='OK'][1]/inputs/fullAnalysis" );
                  break;
              }

              if (it != null)
              {
                while (it.MoveNext())
                {
                  List<double> data = new List<double>( CompositionDataCollection.Components.Count );

                  for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                    data.Add( XmlConvert.ToDouble( it.Current.GetAttribute( CompositionDataCollection.Components[i].Component, "" ) ) );

                  Normalise( data );

                  // Identical compositions within one simulation result are kept once; the
                  // comparison is made after normalising and needs exactly equal values.
                  bool match = false;

                  foreach (string key in keys)
                  {
                    IList<double> existing = _data[key];

                    match = true;
                    for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                    {
                      if (data[i] != existing[i])
                      {
                        match = false;
                        break;
                      }
                    }
                    if (match)
                      break;
                  }

                  if (!match)
                  {
                    uniqCount++;
                    // Suffixes start at the second distinct composition: three distinct analyses
                    // of X give keys X, X (2) and X (3).
                    string key = uniqCount == 1 ? feedstockName : feedstockName + String.Format( CultureInfo.CurrentCulture, " ({0})", uniqCount );
                    _data.Add( key, data );

                    for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                    {
                      _min[i] = Math.Min( _min[i], data[i] );
                      _max[i] = Math.Max( _max[i], data[i] );
                    }

                    keys.Add( key );
                  }
                }
              }
            }
          }
        }

        StatusLabel.Text = Ethylene.Downstream.Properties.Resources.Sorting;
        Application.DoEvents();

        for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
          _sort.Add( i );

        // Bubble sort over positions 1 to Count-2, largest reference fraction first; positions 0
        // and Count-1 never move. With five components, the first and last stay put and the middle
        // three are ordered largest first.
        for (int i = _sort.Count - 2; i >= 1; i--)
        {
          for (int j = 1; j < i; j++)
          {
            if (reference[_sort[j]] < reference[_sort[j+1]])
            {
              int swap = _sort[j];
              _sort[j] = _sort[j+1];
              _sort[j+1] = swap;
            }
          }
        }

        // The blank first row makes row k line up with plot x = k; selecting it hides the marker.
        ComponentList.Items.Add( "" );

        double max = 0;

        foreach (int i in _sort)
        {
          ListViewItem.ListViewSubItemCollection subItems = ComponentList.Items.Add( CompositionDataCollection.Components[i].Component ).SubItems;
          max = reference[i];
          subItems.Add( max.ToString( "F3", CultureInfo.CurrentCulture ) );
        }

        _globalMax = _globalMin = max = _max[0];
        foreach (double d in _min)
          _globalMin = Math.Min( _globalMin, d );
        foreach (double d in _max)
          _globalMax = Math.Max( _globalMax, d );

        StatusLabel.Text = Ethylene.Downstream.Properties.Resources.Plotting;

        Application.DoEvents();

        _plot = new PlotSupport( closestPlot );

        foreach (string key in _data.Keys)
        {
          Correlation corr = new Correlation();
          IList<double> data = _data[key];

          for (int i = 0; i < _sort.Count; i++)
          {
            // Dividing by each component's range keeps large fractions from dominating the
            // correlation; a zero range, where all sets agree, uses 1 to avoid dividing by zero.
            // Pairs are taken by component index, so display order does not matter here.
            double d = _max[i] - _min[i];
            if (d <= 0.0)
              d = 1.0;
            corr.Add( data[i] / d, reference[i] / d );
          }

          double correlationCoefficient = corr.CorrelationCoefficient;

          ListViewItem lvi = MatchList.Items.Add( correlationCoefficient.ToString( "F4", CultureInfo.CurrentCulture ) );
          lvi.SubItems.Add( key );
          if (key != _referenceKey)
          {
            lvi.ForeColor = Color.Blue;
            lvi.Tag = correlationCoefficient;
          }
          else
          {
            lvi.ForeColor = Color.Red;
            // Tag 2.0 puts the reference above every item with a lower tag, so it stays at row 0,
            // which BuildClosestPlots skips.
            lvi.Tag = 2.0;
          }
        }

        // Width -2 sizes each column to fit its header and contents.
        MatchList.Columns[0].Width = -2;
        MatchList.Columns[1].Width = -2;

        MatchList.ListViewItemSorter = new ColSorter();
        MatchList.Sort();

        // 16 matches the NumberPlots default.
        BuildClosestPlots( reference, 16 );

        StatusLabel.Text = Properties.Resources.Finished;
      }
      finally
      {
        WaitCursor.EndWait( this );
      }
    }

    private void BuildClosestPlots( IList<double> reference, int number )
    {
      // Resetting to 0 matches the new markers, which start hidden.
      _lastSelection = 0;
      _selectionLines.Clear();
      _plot.Clear();

      for (int i = 1; i <= number; i++)
      {
        // Row 0 is the reference, so i starts at 1; fewer matches than requested give fewer
        // graphs.
        if (i >= MatchList.Items.Count)
          break;

        string key = MatchList.Items[i].SubItems[1].Text;

        PlotterGraph graph = _plot.NewGraph( i - 1, number, PlotStyle.TitleOnly, key, TitlePos.Centre, AnnotatePos.None, true );
        graph.Axis( PlotAxis.EP_XAXISID1, 0, 0, AxisType.Linear, false, true, Color.Black, null, null, null );
        graph.Axis( PlotAxis.EP_YAXISID1, 0, 0, AxisType.Linear, false, true, Color.Black, null, null, null );

        IList<double> data = _data[key];

        PlotterLine line = graph.NewLine();
        line.LineColourOptions( LineStyle.SolidLine, Color.Red, Color.Empty, SymbolType.NoSymbols, Color.Empty );
        for (int j = 0; j < _sort.Count; j++)
          line.Point( j + 1, reference[_sort[j]] );

        line = graph.NewLine();
        line.LineColourOptions( LineStyle.SolidLine, Color.Blue, Color.Empty, SymbolType.NoSymbols, Color.Empty );
        for (int j = 0; j < _sort.Count; j++)
          line.Point( j + 1, data[_sort[j]] );

        line = graph.NewLine();
        // Placeholder with no line style; ComponentList_SelectedIndexChanged fills and shows it.
        line.LineColourOptions( LineStyle.NoLine, Color.DarkGreen, Color.Empty, SymbolType.NoSymbols, Color.Empty );
        _selectionLines.Add( line );
      }

      _plot.Refresh();
      // Restores the current tab's explanation in the status bar; on first load LoadData then
      // replaces it with its finished text.
      tabControl1_SelectedIndexChanged( null, null );
    }

    /// <summary>
    /// Scales data in place to sum to 100; e.g. [1, 3] sums to 4, factor 25, giving [25, 75]. A sum
    /// of zero or less leaves data unchanged.
    /// </summary>
    private static void Normalise( IList<double> data )
    {
      double sum = 0.0;

      foreach (double d in data)
        sum += d;

      if (sum > 0.0)
      {
        sum = 100.0 / sum;

        for (int i = data.Count-1; i >= 0; i--)
          data[i] *= sum;
      }
    }

    private void CompareCompositionForm_Shown( object sender, EventArgs e )
    {
      // BeginInvoke defers LoadData until after Shown returns, so the form is painted before the
      // blocking load.
      BeginInvoke( new InvokeDelegate( LoadData ) );
    }

    private delegate void InvokeDelegate();

    private void ComponentList_SelectedIndexChanged( object sender, EventArgs e )
    {
      int selection;

      // No selection counts as the blank row 0, which hides the markers.
      if (ComponentList.SelectedIndices.Count == 0)
        selection = 0;
      else
        selection = ComponentList.SelectedIndices[0];

      if (selection != _lastSelection)
      {
        foreach (PlotterLine line in _selectionLines)
        {
          if (selection <= 0)
            line.LineStyle = LineStyle.NoLine;
          else
          {
            line.Clear();
            line.LineStyle = LineStyle.DashLine;
            // A vertical line at x = selection, the plotted position of that ComponentList row.
            line.Point( selection, _globalMin );
            line.Point( selection, _globalMax );
          }
        }
        _lastSelection = selection;

        _plot.Refresh();
      }
    }

    private void tabControl1_SelectedIndexChanged( object sender, EventArgs e )
    {
      if (tabControl1.SelectedTab == tabPage2)
        StatusLabel.Text = Properties.Resources.MatchListExplanation;
      else
        StatusLabel.Text = Properties.Resources.ClosestExplanation;
    }

    private void UpdateButton_Click( object sender, EventArgs e )
    {
      // _plot is null until LoadData reaches plotting, so earlier clicks do nothing.
      if (_plot == null)
        return;
      BuildClosestPlots( _data[_referenceKey], (int) NumberPlots.Value );
    }
  }
}

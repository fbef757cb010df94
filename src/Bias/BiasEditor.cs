using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Downstream.Optimisation;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

namespace BelneLia.Ethylene.Downstream.Bias
{
  /// <summary>
  /// Edits the biases of the furnaces of a model in a grid: for each furnace the bias of its
  /// control function, steam/hydrocarbon ratio, tube metal temperature and coil outlet
  /// temperature. The values are written to the furnaces on OK; the BiasOptimise wizard opened
  /// from here fills the grid with optimised values.
  /// </summary>
  public class BiasEditor : Form
  {
    /// <summary>
    /// A kind of bias: its key in the furnace's <see cref="BiasNodeDictionary"/>, the range the
    /// optimiser may move it over (internal units) and the units it is shown in.
    /// </summary>
    public class BiasFunction
    {
      // Temperature biases are differences: no natural range comes with the furnace, so these
      // full-scale ranges (K) are used.
      private const double TubeMetalTemperatureRange = 100;
      private const double CoilOutletTemperatureRange = 50;

      internal BiasFunction(string function, double range, UnitSet units)
      {
        Function = function;
        Minimum = -range;
        Maximum = range;
        // A unit set with an offset (temperature) would shift a difference, so such biases are
        // shown unconverted (a difference in K is the same in °C) under the set's unit label.
        bool offset = units != null && units.Display.External(0) != 0;
        Units = offset ? null : units;
        UnitLabel = units == null ? string.Empty : units.Display.ExternalUnit;
      }

      public string Function { get; private set; }
      public double Minimum { get; private set; }
      public double Maximum { get; private set; }
      internal UnitSet Units { get; private set; }
      internal string UnitLabel { get; private set; }

      /// <summary>
      /// The biases a furnace has: its control function (when a regression is loaded), the
      /// steam/hydrocarbon ratio, the tube metal temperature and the coil outlet temperature.
      /// </summary>
      internal static List<BiasFunction> For(FurnaceNode furnace)
      {
        List<BiasFunction> functions = new List<BiasFunction>();
        RegressionDataSet regression = furnace.Regression;
        if (regression != null)
          functions.Add(new BiasFunction(regression.ControlFunction.Name, regression.ControlMax - regression.ControlMin, regression.ControlFunction.UnitSet));
        functions.Add(new BiasFunction(BiasNodeDictionary.SteamHydrocarbonKey, furnace.UnderlyingFurnace.Type.MaxSteamHC - furnace.UnderlyingFurnace.Type.MinSteamHC, BelneLia.Ethylene.Common.Units.Unity));
        functions.Add(new BiasFunction(BiasNodeDictionary.TubeMetalTemperatureKey, TubeMetalTemperatureRange, BelneLia.Ethylene.Common.Units.Temperature));
        functions.Add(new BiasFunction("COTemp", CoilOutletTemperatureRange, BelneLia.Ethylene.Common.Units.Temperature));
        // A control function named like one of the fixed biases is listed once.
        for (int i = functions.Count - 1; i > 0; i--)
          if (functions.FindIndex(f => f.Function == functions[i].Function) < i)
            functions.RemoveAt(i);
        return functions;
      }
    }

    /// <summary>
    /// One bias of one furnace, shown in a row of the editor's grid; as an optimiser variable
    /// its value is the furnace's bias itself.
    /// </summary>
    public class BiasParam : ITargetValue
    {
      private readonly DataGridViewRow _row;

      internal BiasParam(BiasNodeDictionary bias, BiasFunction function, DataGridViewRow row)
      {
        Bias = bias;
        Function = function;
        _row = row;
      }

      public BiasNodeDictionary Bias { get; private set; }
      public BiasFunction Function { get; private set; }

      public double GetValue()
      {
        return Bias.ValueOr0(Function.Function);
      }

      public void SetValue(double value)
      {
        Bias[Function.Function] = value;
      }

      public string GetName()
      {
        return Bias.Node.Name + " : " + Function.Function;
      }

      public UnitSet GetUnits()
      {
        return Function.Units;
      }

      /// <summary>
      /// Shows a new value (internal units) in the grid; it reaches the furnace on OK.
      /// </summary>
      public void SetNewCellValue(double value)
      {
        _row.Cells[ValueColumn].Value = Format(Function.Units == null ? value : Function.Units.Display.External(value));
      }

      /// <summary>
      /// The value in the grid, in internal units.
      /// </summary>
      internal double GetCellValue()
      {
        double value = double.Parse(Convert.ToString(_row.Cells[ValueColumn].Value, CultureInfo.CurrentCulture), NumberStyles.Float, CultureInfo.CurrentCulture);
        return Function.Units == null ? value : Function.Units.Display.Internal(value);
      }

      public override string ToString()
      {
        return GetName();
      }
    }

    /// <summary>
    /// A list of biases.
    /// </summary>
    public class BiasParamList : List<BiasParam>
    {
    }

    private const int ValueColumn = 3;

    private FlowsheetModel _model;
    private readonly BiasParamList _biases = new BiasParamList();

    private DataGridView dgvBiases;
    private DataGridViewTextBoxColumn colFurnace;
    private DataGridViewTextBoxColumn colBias;
    private DataGridViewTextBoxColumn colUnits;
    private DataGridViewTextBoxColumn colValue;
    private Panel buttonPanel;
    private Button bOptimise;
    private Button bOK;
    private Button bCancel;

    public BiasEditor()
    {
      InitializeComponent();
    }

    /// <summary>
    /// The model whose furnace biases are edited.
    /// </summary>
    public FlowsheetModel Model
    {
      get { return _model; }
    }

    /// <summary>
    /// The biases, in the order of the grid rows.
    /// </summary>
    public BiasParamList Biases
    {
      get { return _biases; }
    }

    /// <summary>
    /// Fills the grid with the biases of every furnace of the model.
    /// </summary>
    public void SetFlowsheetModel(FlowsheetModel model)
    {
      _model = model;
      _biases.Clear();
      dgvBiases.Rows.Clear();
      foreach (FurnaceNode furnace in model.Root.FurnaceNodes)
      {
        foreach (BiasFunction function in BiasFunction.For(furnace))
        {
          DataGridViewRow row = dgvBiases.Rows[dgvBiases.Rows.Add(furnace.Name, function.Function, function.UnitLabel, null)];
          BiasParam param = new BiasParam(furnace.Bias, function, row);
          param.SetNewCellValue(param.GetValue());
          row.Tag = param;
          _biases.Add(param);
        }
      }
      bOptimise.Enabled = _biases.Count > 0;
    }

    private static string Format(double value)
    {
      return value.ToString("G6", CultureInfo.CurrentCulture);
    }

    private void dgvBiases_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
    {
      double value;
      if (e.ColumnIndex == ValueColumn && !double.TryParse(Convert.ToString(e.FormattedValue, CultureInfo.CurrentCulture), NumberStyles.Float, CultureInfo.CurrentCulture, out value))
      {
        dgvBiases.Rows[e.RowIndex].ErrorText = "Enter a number.";
        e.Cancel = true;
      }
      else
      {
        dgvBiases.Rows[e.RowIndex].ErrorText = string.Empty;
      }
    }

    private void bOptimise_Click(object sender, EventArgs e)
    {
      using (BiasOptimise wizard = new BiasOptimise())
      {
        wizard.SetInfo(this);
        wizard.ShowDialog(this);
      }
    }

    private void BiasEditor_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (DialogResult != DialogResult.OK)
        return;

      // Only changed biases are written; the equations hold the biases, so they are rebuilt.
      bool changed = false;
      foreach (BiasParam param in _biases)
      {
        double value = param.GetCellValue();
        if (value != param.GetValue())
        {
          param.SetValue(value);
          changed = true;
        }
      }
      if (changed)
      {
        _model.ClearEquations();
        _model.IsDirty = _model.IsDesignChanged = true;
      }
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      this.dgvBiases = new System.Windows.Forms.DataGridView();
      this.colFurnace = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.colBias = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.colUnits = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.colValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.buttonPanel = new System.Windows.Forms.Panel();
      this.bOptimise = new System.Windows.Forms.Button();
      this.bOK = new System.Windows.Forms.Button();
      this.bCancel = new System.Windows.Forms.Button();
      ((System.ComponentModel.ISupportInitialize)(this.dgvBiases)).BeginInit();
      this.buttonPanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // dgvBiases
      // 
      this.dgvBiases.AllowUserToAddRows = false;
      this.dgvBiases.AllowUserToDeleteRows = false;
      this.dgvBiases.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
      this.dgvBiases.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { this.colFurnace, this.colBias, this.colUnits, this.colValue });
      this.dgvBiases.Dock = System.Windows.Forms.DockStyle.Fill;
      this.dgvBiases.Name = "dgvBiases";
      this.dgvBiases.RowHeadersVisible = false;
      this.dgvBiases.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.dgvBiases_CellValidating);
      this.colFurnace.HeaderText = "Furnace";
      this.colFurnace.Name = "colFurnace";
      this.colFurnace.ReadOnly = true;
      this.colBias.HeaderText = "Bias";
      this.colBias.Name = "colBias";
      this.colBias.ReadOnly = true;
      this.colUnits.HeaderText = "Units";
      this.colUnits.Name = "colUnits";
      this.colUnits.ReadOnly = true;
      this.colValue.HeaderText = "Value";
      this.colValue.Name = "colValue";
      // 
      // buttonPanel
      // 
      this.buttonPanel.Controls.Add(this.bOptimise);
      this.buttonPanel.Controls.Add(this.bOK);
      this.buttonPanel.Controls.Add(this.bCancel);
      this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.buttonPanel.Name = "buttonPanel";
      this.buttonPanel.Size = new System.Drawing.Size(520, 36);
      // 
      // bOptimise
      // 
      this.bOptimise.Location = new System.Drawing.Point(8, 6);
      this.bOptimise.Name = "bOptimise";
      this.bOptimise.Size = new System.Drawing.Size(90, 23);
      this.bOptimise.Text = "Optimise...";
      this.bOptimise.UseVisualStyleBackColor = true;
      this.bOptimise.Click += new System.EventHandler(this.bOptimise_Click);
      // 
      // bOK
      // 
      this.bOK.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.bOK.Location = new System.Drawing.Point(352, 6);
      this.bOK.Name = "bOK";
      this.bOK.Size = new System.Drawing.Size(75, 23);
      this.bOK.Text = "OK";
      this.bOK.UseVisualStyleBackColor = true;
      // 
      // bCancel
      // 
      this.bCancel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      this.bCancel.CausesValidation = false;
      this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.bCancel.Location = new System.Drawing.Point(433, 6);
      this.bCancel.Name = "bCancel";
      this.bCancel.Size = new System.Drawing.Size(75, 23);
      this.bCancel.Text = "Cancel";
      this.bCancel.UseVisualStyleBackColor = true;
      // 
      // BiasEditor
      // 
      this.AcceptButton = this.bOK;
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.bCancel;
      this.ClientSize = new System.Drawing.Size(520, 400);
      this.Controls.Add(this.dgvBiases);
      this.Controls.Add(this.buttonPanel);
      this.Name = "BiasEditor";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Furnace biases";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BiasEditor_FormClosing);
      ((System.ComponentModel.ISupportInitialize)(this.dgvBiases)).EndInit();
      this.buttonPanel.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    #endregion
  }
}

/*
 * Modal dialog that hosts a ParameterEditorCtrl for one flowsheet model in one edit mode.
 * DisplayModalDialog caches the flowsheet's current key in a static field. It then titles the
 * dialog, sets up the control and shows it modally. When the form closes, ClearKeys puts the
 * cached key back and deletes the keys whose type matches the edit mode, and the control is then
 * cleared. The cached key lives in a static field, so every instance shares it.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
	public class ParameterEditorDlg : Form
	{
		#region Data Members
		private ParameterEditorCtrl parameterEditorCtrl1;
		private Button				bClose;
		/// <summary>
		/// Holds the flowsheet's current key from before the dialog opened. It is written by
		/// DisplayModalDialog and read back by ClearKeys.
		/// </summary>
		private static	object		_currentKey = null;
		#endregion

		#region Constructor
		public ParameterEditorDlg()
		{
			InitializeComponent();
			// The comparison ignores case and uses the invariant culture. The help topic is
			// attached only when the running product is not the named scheduler.
			if (string.Compare(Application.ProductName, "Aspen Olefins Scheduler", true, CultureInfo.InvariantCulture) != 0)
			{
				ECHelpSupport.SetSchedulerHelpTopic(this, "Plant_Parameters_Dialog_Box");
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Restore the cached current key and delete the keys created for the current edit mode
		/// </summary>
		private void ClearKeys()
		{
			FlowsheetModel fm = parameterEditorCtrl1.FlowsheetModel;
			if (fm != null)
			{
				// The key cached at open is restored whatever the edit mode.
				fm.CurrentKey = _currentKey;
				// Only Scenario and EquationSolve delete keys. Any other mode, such as
				// Configuration, only restores the key.
				switch( parameterEditorCtrl1.CurrentEditMode )
				{
					case EditModes.Scenario:
						// Walks from the end so that a deletion does not shift the indices still
						// to visit. For example, with three keys, deleting index 2 leaves indices
						// 1 and 0 where they were.
						for( int i = fm.Keys.Count - 1; i >= 0; i-- )
							if( fm.Keys[i] is ScenarioKey )
								fm.DeleteKey( fm.Keys[i] );
						break;
					case EditModes.EquationSolve:
						for( int i = fm.Keys.Count - 1; i >= 0; i-- )
							if( fm.Keys[i] is EquationKey )
								fm.DeleteKey( fm.Keys[i] );
						break;
				}
	
			}
		}
		#endregion

		#region Event Handlers

		private void bClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// Static method to create a ParameterEditorDlg and to display it modally
		/// </summary>
		/// <param name="parent">The owner window</param>
		/// <param name="flowsheet">The Flowsheet to edit properties of</param>
		/// <param name="editMode">The editing mode - Configuration, Scenario, Equation Solve</param>
		public static void DisplayModalDialog(IWin32Window parent,FlowsheetModel flowsheet,EditModes editMode)
		{
			// Both shorter overloads pass no preselected node, and this one disallows copying
			// solves to design.
			DisplayModalDialog(parent,flowsheet,editMode,null,false);
		}
		public static void DisplayModalDialog(IWin32Window parent,FlowsheetModel flowsheet,EditModes editMode,bool canCopySolvesToDesign)
		{
			DisplayModalDialog(parent,flowsheet,editMode,null,canCopySolvesToDesign);
		}
		public static void DisplayModalDialog(IWin32Window parent,FlowsheetModel flowsheet,EditModes editMode,EquipmentNodeBase preSelect,bool canCopySolvesToDesign)
		{
			// Checked before the key is cached, because the cache reads flowsheet.CurrentKey.
			if(flowsheet == null)
				throw new ArgumentNullException("flowsheet");

			// Cache the current key so that it can be restored when the dialog is closed.
			_currentKey = flowsheet.CurrentKey;

			using(ParameterEditorDlg ped = new ParameterEditorDlg())
			{
				// The title falls back to the Unknown resource when the flowsheet name is null or
				// empty.
				string temp = Properties.Resources.Unknown;
				if(!String.IsNullOrEmpty(flowsheet.Name))
				{
					temp = flowsheet.Name;
				}
				ped.Text = String.Format(CultureInfo.CurrentCulture, Properties.Resources.OlefinsPlantModelMode, temp, editMode.ToString());
				// Initialize runs before the edit mode, the flowsheet and the optional node are
				// assigned.
				ped.parameterEditorCtrl1.Initialize();
				ped.parameterEditorCtrl1.CurrentEditMode = editMode;
				ped.parameterEditorCtrl1.FlowsheetModel = flowsheet;
				if(preSelect != null)
					ped.parameterEditorCtrl1.CurrentNode = preSelect;
				ped.parameterEditorCtrl1.CanCopySolvesToDesign = canCopySolvesToDesign;
			    // Blocks until the dialog closes. FormClosing has then already restored the key,
			    // before the using block disposes the dialog.
			    ped.ShowDialog(parent);
			}

		}
		#endregion

		#region Overrides

		private void ParameterEditorDlg_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Clean up any keys created unnecessarily
			ClearKeys();
			// ClearKeys runs first because it reads the control's flowsheet and edit mode.
			parameterEditorCtrl1.Clear();
		}

		#endregion
        #region Component Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer		components = null;
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( ParameterEditorDlg ) );
            this.bClose = new Button();
            this.parameterEditorCtrl1 = new ParameterEditorCtrl();
            this.SuspendLayout();
            // 
            // bClose
            // 
            resources.ApplyResources( this.bClose, "bClose" );
            this.bClose.Name = "bClose";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler( this.bClose_Click );
            // 
            // parameterEditorCtrl1
            // 
            resources.ApplyResources( this.parameterEditorCtrl1, "parameterEditorCtrl1" );
            this.parameterEditorCtrl1.CurrentEditMode = EditModes.Configuration;
            this.parameterEditorCtrl1.CurrentNode = null;
            this.parameterEditorCtrl1.FlowsheetModel = null;
            this.parameterEditorCtrl1.Name = "parameterEditorCtrl1";
            // 
            // ParameterEditorDlg
            // 
            resources.ApplyResources( this, "$this" );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add( this.parameterEditorCtrl1 );
            this.Controls.Add( this.bClose );
            this.Name = "ParameterEditorDlg";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler( this.ParameterEditorDlg_FormClosing );
            this.ResumeLayout( false );
        }
        #endregion

	}
}

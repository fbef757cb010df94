
namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
	partial class MixerPropertiesCtrl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MixerPropertiesCtrl));
			this.pExternalStream = new System.Windows.Forms.Panel();
			this.tbStreamName = new System.Windows.Forms.TextBox();
			this.lStreamName = new System.Windows.Forms.Label();
			this.pMixStreamSource = new System.Windows.Forms.Panel();
			this.cbMixStreamSource = new System.Windows.Forms.ComboBox();
			this.lMixStreamSource = new System.Windows.Forms.Label();
			this.decDatums = new DatumEditorCtrl();
			this.pExternalStream.SuspendLayout();
			this.pMixStreamSource.SuspendLayout();
			this.SuspendLayout();
			// 
			// pExternalStream
			// 
			resources.ApplyResources(this.pExternalStream, "pExternalStream");
			this.pExternalStream.Controls.Add(this.tbStreamName);
			this.pExternalStream.Controls.Add(this.lStreamName);
			this.pExternalStream.Name = "pExternalStream";
			// 
			// tbStreamName
			// 
			this.tbStreamName.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			resources.ApplyResources(this.tbStreamName, "tbStreamName");
			this.tbStreamName.Name = "tbStreamName";
			this.tbStreamName.Leave += new System.EventHandler(this.tbStreamName_Leave);
			// 
			// lStreamName
			// 
			resources.ApplyResources(this.lStreamName, "lStreamName");
			this.lStreamName.Name = "lStreamName";
			// 
			// pMixStreamSource
			// 
			resources.ApplyResources(this.pMixStreamSource, "pMixStreamSource");
			this.pMixStreamSource.Controls.Add(this.cbMixStreamSource);
			this.pMixStreamSource.Controls.Add(this.lMixStreamSource);
			this.pMixStreamSource.Name = "pMixStreamSource";
			// 
			// cbMixStreamSource
			// 
			this.cbMixStreamSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbMixStreamSource.FormattingEnabled = true;
			resources.ApplyResources(this.cbMixStreamSource, "cbMixStreamSource");
			this.cbMixStreamSource.Name = "cbMixStreamSource";
			this.cbMixStreamSource.SelectionChangeCommitted += new System.EventHandler(this.cbMixStreamSource_SelectionChangeCommitted);
			// 
			// lMixStreamSource
			// 
			resources.ApplyResources(this.lMixStreamSource, "lMixStreamSource");
			this.lMixStreamSource.Name = "lMixStreamSource";
			// 
			// decDatums
			// 
			resources.ApplyResources(this.decDatums, "decDatums");
			this.decDatums.CurrentDisplayMode = DisplayMode.Edit;
			this.decDatums.CurrentEditMode = EditModes.Design;
			this.decDatums.Filter = EditorFilter.All;
			this.decDatums.FlowsheetModel = null;
			this.decDatums.MultiKey = false;
			this.decDatums.Name = "decDatums";
			this.decDatums.PrimaryKey = null;
			this.decDatums.RootCollection = null;
			this.decDatums.SelectedKey = null;
			// 
			// MixerPropertiesCtrl
			// 
			this.Controls.Add(this.pMixStreamSource);
			this.Controls.Add(this.decDatums);
			this.Controls.Add(this.pExternalStream);
			this.Name = "MixerPropertiesCtrl";
			resources.ApplyResources(this, "$this");
			this.Leave += new System.EventHandler(this.MixerProperties_Leave);
			this.pExternalStream.ResumeLayout(false);
			this.pExternalStream.PerformLayout();
			this.pMixStreamSource.ResumeLayout(false);
			this.pMixStreamSource.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.Panel pExternalStream;
		private System.Windows.Forms.Panel pMixStreamSource;
		private System.Windows.Forms.ComboBox cbMixStreamSource;
		private System.Windows.Forms.Label lMixStreamSource;
		private System.Windows.Forms.Label lStreamName;
		private System.Windows.Forms.TextBox tbStreamName;
		private DatumEditorCtrl decDatums;
	}
}

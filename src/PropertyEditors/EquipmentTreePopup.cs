using System;
using System.Windows.Forms;

using BelneLia.Ethylene.Downstream.Properties;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
  /// <summary>
  /// A popup form that presents a tree view representation of a flowsheet.
  /// Used as a dropdown form for a grid cell that refers to an equipment node.
  /// </summary>
  public class EquipmentTreePopup : Form
  {

    #region UnsafeNativeMethods Helper Class

    private static class UnsafeNativeMethods
    {
      [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "PostMessage")]
      internal static extern int PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
    }

    #endregion

    private FlowsheetModel _model;

    /// <summary>
    /// Equipment whose property editor triggered the dropdown.
    /// This node will be marked as initially selected.
    /// </summary>
    private EquipmentNodeBase _selected;

    /// <summary>
    /// Tree node created for _selected while building the tree. It stays null when Selected is null
    /// or is not reached from the root.
    /// </summary>
    private TreeNode _matchTree;
    /// <summary>
    /// Stays true while the tree is built and the initial selection is set. This keeps AfterSelect
    /// from treating that programmatic selection as a user pick, which would raise NodeSelected and
    /// close the popup at once.
    /// </summary>
    private bool _starting = true;

    /// <summary>
    /// Creates a new instance of the class.
    /// </summary>
    public EquipmentTreePopup()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Gets or sets the representation of the flowsheet to be displayed within the popup.
    /// </summary>
    public FlowsheetModel FlowsheetModel
    {
      get { return _model; }
      set { _model = value; }
    }

    /// <summary>
    /// Gets or sets the node to be initially highlighted in the dropdown.
    /// </summary>
    public EquipmentNodeBase Selected
    {
      get { return _selected; }
      set { _selected = value; }
    }

    /// <summary>
    /// Adds a new tree node, containing details of the given <see cref="EquipmentNodeBase"/>, to the given collection.
    /// If the node is a <see cref="FurnaceBankNode"/>, adds the child subordinate equipment to it as well.
    /// If the given node is the same as the <see cref="Selected"/> node, remembers the new tree node as the node to select/highlight.
    /// </summary>
    /// <param name="treeNodes">The collection to which the new tree node will be added.</param>
    /// <param name="equipmentNode">The source equipment for creating a tree node.</param>
    private void AddToTree(TreeNodeCollection treeNodes, EquipmentNodeBase equipmentNode)
    {
      var treeNode = new TreeNode(equipmentNode.Name);
      treeNode.Tag = equipmentNode;
      treeNode.ToolTipText = equipmentNode.Description;

      // see if this node is to be selected
      if (ReferenceEquals(equipmentNode, _selected))
      {
        _matchTree = treeNode;
      }
      treeNodes.Add(treeNode);

      // if node is a furnace bank, show as a sub flowsheet
      FurnaceBankNode bankNode = equipmentNode as FurnaceBankNode;
      // A furnace bank is only expanded into feeds, manifold and furnaces when it is a valid sub
      // flowsheet. Its downstream equipment is added in both cases.
      if (bankNode != null && bankNode.IsValidSubFlowsheet)
      {
        // feed streams
        TreeNode feeds = new TreeNode(Resources.FeedStreams);
        foreach (FeedNodeBase feed in bankNode.FeedNodes)
        {
          AddToTree(feeds.Nodes, feed);
        }
        treeNode.Nodes.Add(feeds);

        // manifold header
        AddToTree(treeNode.Nodes, bankNode.ManifoldNode);

        // furnaces
        TreeNode furnaces = new TreeNode(Resources.Furnaces);
        foreach (FurnaceNode furnace in bankNode.FurnaceNodes)
        {
          AddToTree(furnaces.Nodes, furnace);
        }
        treeNode.Nodes.Add(furnaces);
      }
      // add downstream equipment
      foreach (EquipmentNodeBase item in equipmentNode.Downstream)
      {
        AddToTree(treeNode.Nodes, item);
      }
    }

    /// <summary>
    /// The form is about to become visible. The tree is expanded, and the node
    /// to match <see cref="Selected"/> is selected and highlighted.
    /// </summary>
    private void EquipmentTreePopup_Shown(object sender, System.EventArgs e)
    {
      // Expects FlowsheetModel and its Root to be set before the form is shown. Nodes[0] is then
      // the root equipment.
      AddToTree(treeView1.Nodes, _model.Root);

      treeView1.Nodes[0].ExpandAll();
      if (_matchTree != null)
      {
        treeView1.SelectedNode = _matchTree;
        _matchTree.EnsureVisible();
        _matchTree.Expand();
      }
      // Cleared only after the initial selection, so every later selection is a user pick.
      _starting = false;
    }

    /// <summary>
    /// Records that as the one to be selected by the hosting cell. Raises an event if the selected
    /// node has changed, and starts the process of closing the form.
    /// </summary>
    private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
    {
      if (_starting || treeView1.SelectedNode == null || treeView1.SelectedNode.Tag == null)
      {
        return;
      }
      _selected = treeView1.SelectedNode.Tag as EquipmentNodeBase;

      // raise the event
      if (NodeSelected != null)
      {
        NodeSelected(_selected, new System.EventArgs());
      }
      // to close the form, post the close so that it is processed asynchronously.
      // This will reset the focus to the grid row. Else the focus will go to the dialog and stay there.
      this.BeginInvoke(new MethodInvoker(this.Close));
    }

    /// <summary>
    /// An event that is raised if a user explicitly selects a node on the tree view.
    /// </summary>
    public event System.EventHandler NodeSelected;

    /// <summary>
    /// The form is about to lose focus. Close the form if this occurs.
    /// </summary>
    private void EquipmentTreePopup_Deactivate(object sender, System.EventArgs e)
    {
      this.Close();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EquipmentTreePopup));
      this.treeView1 = new System.Windows.Forms.TreeView();
      this.SuspendLayout();
      // 
      // treeView1
      // 
      resources.ApplyResources(this.treeView1, "treeView1");
      this.treeView1.FullRowSelect = true;
      this.treeView1.HideSelection = false;
      this.treeView1.Name = "treeView1";
      this.treeView1.ShowNodeToolTips = true;
      this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
      // 
      // EquipmentTreePopup
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.treeView1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.Name = "EquipmentTreePopup";
      this.Deactivate += new System.EventHandler(this.EquipmentTreePopup_Deactivate);
      this.Shown += new System.EventHandler(this.EquipmentTreePopup_Shown);
      this.ResumeLayout(false);

    }

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.TreeView treeView1;

  }

}

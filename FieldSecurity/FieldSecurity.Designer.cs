using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FieldSecurity.Helper;
using FieldSecurity.DataClasses;
using Microsoft.Xrm.Sdk;
using Label = System.Windows.Forms.Label;

namespace FieldSecurity
{
    public partial class FieldSecurity
    {
        private IContainer components;
        private PictureBox pictureBox1;
        private Panel panel1;
        private Label label1;
        private Panel panel2;
        private ComboBox roleComboBox;
        private Label SelectRoleLabel;
        private GroupBox GroupBoxFieldSecurity;
        private DataGridView FieldSecurityGridView;
        private CrmConnector _crmConnector;
        /// <summary>
        /// Role name mapped to the configurations last loaded or saved for that role. Created in
        /// the constructor.
        /// </summary>
        private Dictionary<string, List<FieldSecurityConfiguration>> _roleSecurityConfiguration;
        private PictureBox ConnectBox;
        private PictureBox SaveFieldImage;
        private GroupBox GroupBoxEntities;
        private GroupBox GroupBoxFields;
        private DataGridView AttributeGridView;
        private Label label2;
        private Label label4;
        private PictureBox SaveFieldSecurityImage;
        private Label label6;
        private Label label9;
        private PictureBox LoadProfileImage;
        private Label label10;
        private PictureBox RefreshImage;
        private Label label7;
        private PictureBox LoadEntityImage;
        private DataGridView EntitiesGridView;
        private DataGridViewTextBoxColumn EntityDisplayColumn;
        private DataGridViewTextBoxColumn EntityLogicalColumn;
        private PictureBox progressBox;
        private Panel progressPanel;
        private Label ProgressLabel;
        private DataGridViewCheckBoxColumn FieldSecurityColumn;
        private DataGridViewTextBoxColumn AttributeDisplayColumn;
        private DataGridViewTextBoxColumn AttributeLogicalColumn;
        /// <summary>
        /// Holds the loaded field-security state as text, so that saving can tell which checkboxes
        /// changed.
        /// </summary>
        private DataGridViewTextBoxColumn HiddenColumn;
        private DataGridViewTextBoxColumn AttributeLogicalNameColumn;
        private DataGridViewTextBoxColumn AttributeDisplayNameColumn;
        private DataGridViewTextBoxColumn EntityDisplayNameColumn;
        private DataGridViewTextBoxColumn EntityLogicalNameColumn;
        private DataGridViewCheckBoxColumn ReadColumn;
        private DataGridViewCheckBoxColumn UpdateColumn;
        private DataGridViewCheckBoxColumn CreateColumn;
        /// <summary>
        /// ValidForReadHidden, ValidForCreateHidden and ValidForUpdateHidden are unbound and
        /// invisible. They keep the permissions as loaded so edits can be detected on save.
        /// </summary>
        private DataGridViewCheckBoxColumn ValidForReadHidden;
        private DataGridViewCheckBoxColumn ValidForCreateHidden;
        private DataGridViewCheckBoxColumn ValidForUpdateHidden;
        private ContextMenuStrip FieldSecurityContextMenu;
        private ToolStripMenuItem deleteFieldSecurityProfileToolStripMenuItem;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Column order set here fixes the positional cell indexes used in code. EntitiesGridView
        /// routes both click and double-click to one handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FieldSecurity));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle8 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle9 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle10 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle11 = new System.Windows.Forms.DataGridViewCellStyle();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.label4 = new System.Windows.Forms.Label();
            this.ConnectBox = new System.Windows.Forms.PictureBox();
            this.SaveFieldImage = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.SelectRoleLabel = new System.Windows.Forms.Label();
            this.roleComboBox = new System.Windows.Forms.ComboBox();
            this.GroupBoxFieldSecurity = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.DeleteProfileImage = new System.Windows.Forms.PictureBox();
            this.label9 = new System.Windows.Forms.Label();
            this.LoadProfileImage = new System.Windows.Forms.PictureBox();
            this.label10 = new System.Windows.Forms.Label();
            this.RefreshImage = new System.Windows.Forms.PictureBox();
            this.SaveFieldSecurityImage = new System.Windows.Forms.PictureBox();
            this.label6 = new System.Windows.Forms.Label();
            this.FieldSecurityGridView = new System.Windows.Forms.DataGridView();
            this.AttributeLogicalNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.AttributeDisplayNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.EntityDisplayNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.EntityLogicalNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ReadColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.UpdateColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.CreateColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ValidForReadHidden = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ValidForCreateHidden = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ValidForUpdateHidden = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.FieldSecurityContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.deleteFieldSecurityProfileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.GroupBoxEntities = new System.Windows.Forms.GroupBox();
            this.EntitiesGridView = new System.Windows.Forms.DataGridView();
            this.EntityDisplayColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.EntityLogicalColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.GroupBoxFields = new System.Windows.Forms.GroupBox();
            this.AttributeGridView = new System.Windows.Forms.DataGridView();
            this.FieldSecurityColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.AttributeDisplayColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.AttributeLogicalColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.HiddenColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.progressPanel = new System.Windows.Forms.Panel();
            this.ProgressLabel = new System.Windows.Forms.Label();
            this.progressBox = new System.Windows.Forms.PictureBox();
            this.label7 = new System.Windows.Forms.Label();
            this.LoadEntityImage = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ConnectBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SaveFieldImage)).BeginInit();
            this.GroupBoxFieldSecurity.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DeleteProfileImage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.LoadProfileImage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.RefreshImage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SaveFieldSecurityImage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.FieldSecurityGridView)).BeginInit();
            this.FieldSecurityContextMenu.SuspendLayout();
            this.GroupBoxEntities.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.EntitiesGridView)).BeginInit();
            this.GroupBoxFields.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.AttributeGridView)).BeginInit();
            this.progressPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.LoadEntityImage)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(70, 66);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Location = new System.Drawing.Point(-3, -1);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(957, 60);
            this.panel1.TabIndex = 1;
            this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(123, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(443, 25);
            this.label1.TabIndex = 1;
            this.label1.Text = "Field Security Profile Configurator For Security Role";
            this.label1.Click += new System.EventHandler(this.label1_Click);
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.panel2.Controls.Add(this.linkLabel1);
            this.panel2.Controls.Add(this.label4);
            this.panel2.Controls.Add(this.ConnectBox);
            this.panel2.Location = new System.Drawing.Point(0, 60);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(954, 26);
            this.panel2.TabIndex = 2;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(38, 7);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(98, 15);
            this.label4.TabIndex = 9;
            this.label4.Text = "Connect with me";
            // 
            // ConnectBox
            // 
            this.ConnectBox.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ConnectBox.Image = ((System.Drawing.Image)(resources.GetObject("ConnectBox.Image")));
            this.ConnectBox.InitialImage = ((System.Drawing.Image)(resources.GetObject("ConnectBox.InitialImage")));
            this.ConnectBox.Location = new System.Drawing.Point(12, 3);
            this.ConnectBox.Name = "ConnectBox";
            this.ConnectBox.Size = new System.Drawing.Size(20, 21);
            this.ConnectBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.ConnectBox.TabIndex = 5;
            this.ConnectBox.TabStop = false;
            this.ConnectBox.Click += new System.EventHandler(this.ConnectBox_Click);
            // 
            // SaveFieldImage
            // 
            this.SaveFieldImage.Cursor = System.Windows.Forms.Cursors.Hand;
            this.SaveFieldImage.Image = ((System.Drawing.Image)(resources.GetObject("SaveFieldImage.Image")));
            this.SaveFieldImage.InitialImage = ((System.Drawing.Image)(resources.GetObject("SaveFieldImage.InitialImage")));
            this.SaveFieldImage.Location = new System.Drawing.Point(822, 98);
            this.SaveFieldImage.Name = "SaveFieldImage";
            this.SaveFieldImage.Size = new System.Drawing.Size(20, 21);
            this.SaveFieldImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.SaveFieldImage.TabIndex = 6;
            this.SaveFieldImage.TabStop = false;
            this.SaveFieldImage.Click += new System.EventHandler(this.SaveFieldImage_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(841, 102);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(98, 15);
            this.label2.TabIndex = 7;
            this.label2.Text = "Save And Publish";
            // 
            // SelectRoleLabel
            // 
            this.SelectRoleLabel.AutoSize = true;
            this.SelectRoleLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SelectRoleLabel.Location = new System.Drawing.Point(6, 28);
            this.SelectRoleLabel.Name = "SelectRoleLabel";
            this.SelectRoleLabel.Size = new System.Drawing.Size(109, 15);
            this.SelectRoleLabel.TabIndex = 0;
            this.SelectRoleLabel.Text = "Please Select a Role";
            // 
            // roleComboBox
            // 
            this.roleComboBox.Enabled = false;
            this.roleComboBox.FormattingEnabled = true;
            this.roleComboBox.Location = new System.Drawing.Point(121, 25);
            this.roleComboBox.Name = "roleComboBox";
            this.roleComboBox.Size = new System.Drawing.Size(324, 23);
            this.roleComboBox.TabIndex = 1;
            this.roleComboBox.SelectedIndexChanged += new System.EventHandler(this.roleComboBox_SelectedIndexChanged);
            // 
            // GroupBoxFieldSecurity
            // 
            this.GroupBoxFieldSecurity.Controls.Add(this.label3);
            this.GroupBoxFieldSecurity.Controls.Add(this.DeleteProfileImage);
            this.GroupBoxFieldSecurity.Controls.Add(this.label9);
            this.GroupBoxFieldSecurity.Controls.Add(this.LoadProfileImage);
            this.GroupBoxFieldSecurity.Controls.Add(this.label10);
            this.GroupBoxFieldSecurity.Controls.Add(this.RefreshImage);
            this.GroupBoxFieldSecurity.Controls.Add(this.SaveFieldSecurityImage);
            this.GroupBoxFieldSecurity.Controls.Add(this.label6);
            this.GroupBoxFieldSecurity.Controls.Add(this.SelectRoleLabel);
            this.GroupBoxFieldSecurity.Controls.Add(this.roleComboBox);
            this.GroupBoxFieldSecurity.Controls.Add(this.FieldSecurityGridView);
            this.GroupBoxFieldSecurity.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.GroupBoxFieldSecurity.Location = new System.Drawing.Point(12, 383);
            this.GroupBoxFieldSecurity.Name = "GroupBoxFieldSecurity";
            this.GroupBoxFieldSecurity.Size = new System.Drawing.Size(928, 264);
            this.GroupBoxFieldSecurity.TabIndex = 4;
            this.GroupBoxFieldSecurity.TabStop = false;
            this.GroupBoxFieldSecurity.Text = "Configure Field Security";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(828, 29);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(77, 15);
            this.label3.TabIndex = 20;
            this.label3.Text = "Delete Profile";
            // 
            // DeleteProfileImage
            // 
            this.DeleteProfileImage.Image = ((System.Drawing.Image)(resources.GetObject("DeleteProfileImage.Image")));
            this.DeleteProfileImage.Location = new System.Drawing.Point(811, 27);
            this.DeleteProfileImage.Name = "DeleteProfileImage";
            this.DeleteProfileImage.Size = new System.Drawing.Size(16, 16);
            this.DeleteProfileImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.DeleteProfileImage.TabIndex = 19;
            this.DeleteProfileImage.TabStop = false;
            this.DeleteProfileImage.Click += new System.EventHandler(this.DeleteProfileImage_Click);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(548, 26);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(124, 15);
            this.label9.TabIndex = 18;
            this.label9.Text = "Load Role and Profiles";
            // 
            // LoadProfileImage
            // 
            this.LoadProfileImage.Cursor = System.Windows.Forms.Cursors.Hand;
            this.LoadProfileImage.Image = ((System.Drawing.Image)(resources.GetObject("LoadProfileImage.Image")));
            this.LoadProfileImage.InitialImage = ((System.Drawing.Image)(resources.GetObject("LoadProfileImage.InitialImage")));
            this.LoadProfileImage.Location = new System.Drawing.Point(533, 26);
            this.LoadProfileImage.Name = "LoadProfileImage";
            this.LoadProfileImage.Size = new System.Drawing.Size(16, 16);
            this.LoadProfileImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.LoadProfileImage.TabIndex = 17;
            this.LoadProfileImage.TabStop = false;
            this.LoadProfileImage.Click += new System.EventHandler(this.LoadProfileImage_Click);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(691, 27);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(46, 15);
            this.label10.TabIndex = 16;
            this.label10.Text = "Refresh";
            // 
            // RefreshImage
            // 
            this.RefreshImage.Cursor = System.Windows.Forms.Cursors.Hand;
            this.RefreshImage.Image = ((System.Drawing.Image)(resources.GetObject("RefreshImage.Image")));
            this.RefreshImage.Location = new System.Drawing.Point(675, 34);
            this.RefreshImage.Name = "RefreshImage";
            this.RefreshImage.Size = new System.Drawing.Size(16, 16);
            this.RefreshImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.RefreshImage.TabIndex = 15;
            this.RefreshImage.TabStop = false;
            this.RefreshImage.Click += new System.EventHandler(this.RefreshImage_Click);
            // 
            // SaveFieldSecurityImage
            // 
            this.SaveFieldSecurityImage.Cursor = System.Windows.Forms.Cursors.Hand;
            this.SaveFieldSecurityImage.Image = ((System.Drawing.Image)(resources.GetObject("SaveFieldSecurityImage.Image")));
            this.SaveFieldSecurityImage.InitialImage = ((System.Drawing.Image)(resources.GetObject("SaveFieldSecurityImage.InitialImage")));
            this.SaveFieldSecurityImage.Location = new System.Drawing.Point(748, 24);
            this.SaveFieldSecurityImage.Name = "SaveFieldSecurityImage";
            this.SaveFieldSecurityImage.Size = new System.Drawing.Size(20, 21);
            this.SaveFieldSecurityImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.SaveFieldSecurityImage.TabIndex = 10;
            this.SaveFieldSecurityImage.TabStop = false;
            this.SaveFieldSecurityImage.Click += new System.EventHandler(this.SaveFieldSecurityImage_Click);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(770, 27);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(31, 15);
            this.label6.TabIndex = 11;
            this.label6.Text = "Save";
            // 
            // FieldSecurityGridView
            // 
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.White;
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(214)))), ((int)(((byte)(240)))));
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.Color.Black;
            this.FieldSecurityGridView.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.FieldSecurityGridView.BackgroundColor = System.Drawing.Color.White;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle2.BackColor = System.Drawing.Color.White;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(214)))), ((int)(((byte)(240)))));
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.FieldSecurityGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.FieldSecurityGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.FieldSecurityGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.AttributeLogicalNameColumn,
            this.AttributeDisplayNameColumn,
            this.EntityDisplayNameColumn,
            this.EntityLogicalNameColumn,
            this.ReadColumn,
            this.UpdateColumn,
            this.CreateColumn,
            this.ValidForReadHidden,
            this.ValidForCreateHidden,
            this.ValidForUpdateHidden});
            this.FieldSecurityGridView.ContextMenuStrip = this.FieldSecurityContextMenu;
            this.FieldSecurityGridView.Enabled = false;
            this.FieldSecurityGridView.Location = new System.Drawing.Point(6, 64);
            this.FieldSecurityGridView.Name = "FieldSecurityGridView";
            dataGridViewCellStyle3.BackColor = System.Drawing.Color.White;
            dataGridViewCellStyle3.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(214)))), ((int)(((byte)(240)))));
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.Color.Black;
            this.FieldSecurityGridView.RowsDefaultCellStyle = dataGridViewCellStyle3;
            this.FieldSecurityGridView.Size = new System.Drawing.Size(916, 194);
            this.FieldSecurityGridView.TabIndex = 0;
            this.FieldSecurityGridView.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.FieldSecurityGridView_CellMouseDown);
            // 
            // AttributeLogicalNameColumn
            // 
            this.AttributeLogicalNameColumn.DataPropertyName = "AttributeLogicalName";
            this.AttributeLogicalNameColumn.HeaderText = "Name";
            this.AttributeLogicalNameColumn.Name = "AttributeLogicalNameColumn";
            this.AttributeLogicalNameColumn.ReadOnly = true;
            this.AttributeLogicalNameColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.AttributeLogicalNameColumn.Width = 200;
            // 
            // AttributeDisplayNameColumn
            // 
            this.AttributeDisplayNameColumn.DataPropertyName = "AttributeDisplayName";
            this.AttributeDisplayNameColumn.HeaderText = "Display Name";
            this.AttributeDisplayNameColumn.Name = "AttributeDisplayNameColumn";
            this.AttributeDisplayNameColumn.ReadOnly = true;
            this.AttributeDisplayNameColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.AttributeDisplayNameColumn.Width = 200;
            // 
            // EntityDisplayNameColumn
            // 
            this.EntityDisplayNameColumn.DataPropertyName = "EntityDisplayName";
            this.EntityDisplayNameColumn.HeaderText = "Entity";
            this.EntityDisplayNameColumn.Name = "EntityDisplayNameColumn";
            this.EntityDisplayNameColumn.ReadOnly = true;
            this.EntityDisplayNameColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.EntityDisplayNameColumn.Width = 220;
            // 
            // EntityLogicalNameColumn
            // 
            this.EntityLogicalNameColumn.DataPropertyName = "EntityLogicalName";
            this.EntityLogicalNameColumn.HeaderText = "";
            this.EntityLogicalNameColumn.Name = "EntityLogicalNameColumn";
            this.EntityLogicalNameColumn.Visible = false;
            // 
            // ReadColumn
            // 
            this.ReadColumn.DataPropertyName = "ValidForRead";
            this.ReadColumn.HeaderText = "Read";
            this.ReadColumn.Name = "ReadColumn";
            this.ReadColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.ReadColumn.Width = 80;
            // 
            // UpdateColumn
            // 
            this.UpdateColumn.DataPropertyName = "ValidForUpdate";
            this.UpdateColumn.HeaderText = "Update";
            this.UpdateColumn.Name = "UpdateColumn";
            this.UpdateColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.UpdateColumn.Width = 80;
            // 
            // CreateColumn
            // 
            this.CreateColumn.DataPropertyName = "ValidForCreate";
            this.CreateColumn.HeaderText = "Create";
            this.CreateColumn.Name = "CreateColumn";
            this.CreateColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.CreateColumn.Width = 70;
            // 
            // ValidForReadHidden
            // 
            this.ValidForReadHidden.HeaderText = "";
            this.ValidForReadHidden.Name = "ValidForReadHidden";
            this.ValidForReadHidden.Visible = false;
            // 
            // ValidForCreateHidden
            // 
            this.ValidForCreateHidden.HeaderText = "";
            this.ValidForCreateHidden.Name = "ValidForCreateHidden";
            this.ValidForCreateHidden.Visible = false;
            // 
            // ValidForUpdateHidden
            // 
            this.ValidForUpdateHidden.HeaderText = "";
            this.ValidForUpdateHidden.Name = "ValidForUpdateHidden";
            this.ValidForUpdateHidden.Visible = false;
            // 
            // FieldSecurityContextMenu
            // 
            this.FieldSecurityContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.deleteFieldSecurityProfileToolStripMenuItem});
            this.FieldSecurityContextMenu.Name = "FieldSecurityContextMenu";
            this.FieldSecurityContextMenu.Size = new System.Drawing.Size(222, 26);
            this.FieldSecurityContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.FieldSecurityContextMenu_Opening);
            this.FieldSecurityContextMenu.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.FieldSecurityContextMenu_ItemClicked);
            // 
            // deleteFieldSecurityProfileToolStripMenuItem
            // 
            this.deleteFieldSecurityProfileToolStripMenuItem.Name = "deleteFieldSecurityProfileToolStripMenuItem";
            this.deleteFieldSecurityProfileToolStripMenuItem.Size = new System.Drawing.Size(221, 22);
            this.deleteFieldSecurityProfileToolStripMenuItem.Text = "Delete Field Security Profile";
            // 
            // GroupBoxEntities
            // 
            this.GroupBoxEntities.Controls.Add(this.EntitiesGridView);
            this.GroupBoxEntities.Location = new System.Drawing.Point(12, 120);
            this.GroupBoxEntities.Name = "GroupBoxEntities";
            this.GroupBoxEntities.Size = new System.Drawing.Size(357, 244);
            this.GroupBoxEntities.TabIndex = 5;
            this.GroupBoxEntities.TabStop = false;
            this.GroupBoxEntities.Text = "Entities";
            // 
            // EntitiesGridView
            // 
            dataGridViewCellStyle4.BackColor = System.Drawing.Color.White;
            dataGridViewCellStyle4.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle4.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(214)))), ((int)(((byte)(240)))));
            dataGridViewCellStyle4.SelectionForeColor = System.Drawing.Color.Black;
            this.EntitiesGridView.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle4;
            this.EntitiesGridView.BackgroundColor = System.Drawing.Color.White;
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle5.BackColor = System.Drawing.Color.White;
            dataGridViewCellStyle5.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle5.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle5.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(214)))), ((int)(((byte)(240)))));
            dataGridViewCellStyle5.SelectionForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.EntitiesGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle5;
            this.EntitiesGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.EntitiesGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.EntityDisplayColumn,
            this.EntityLogicalColumn});
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle6.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle6.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle6.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle6.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(214)))), ((int)(((byte)(240)))));
            dataGridViewCellStyle6.SelectionForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle6.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.EntitiesGridView.DefaultCellStyle = dataGridViewCellStyle6;
            this.EntitiesGridView.Enabled = false;
            this.EntitiesGridView.Location = new System.Drawing.Point(6, 22);
            this.EntitiesGridView.Name = "EntitiesGridView";
            dataGridViewCellStyle7.BackColor = System.Drawing.Color.White;
            dataGridViewCellStyle7.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle7.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(214)))), ((int)(((byte)(240)))));
            dataGridViewCellStyle7.SelectionForeColor = System.Drawing.Color.Black;
            this.EntitiesGridView.RowsDefaultCellStyle = dataGridViewCellStyle7;
            this.EntitiesGridView.Size = new System.Drawing.Size(342, 216);
            this.EntitiesGridView.TabIndex = 0;
            this.EntitiesGridView.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.EntitiesGridView_CellClick);
            this.EntitiesGridView.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.EntitiesGridView_CellClick);
            // 
            // EntityDisplayColumn
            // 
            this.EntityDisplayColumn.DataPropertyName = "EntityDisplayName";
            dataGridViewCellStyle8.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle8.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle8.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(214)))), ((int)(((byte)(240)))));
            dataGridViewCellStyle8.SelectionForeColor = System.Drawing.Color.Black;
            this.EntityDisplayColumn.DefaultCellStyle = dataGridViewCellStyle8;
            this.EntityDisplayColumn.FillWeight = 200F;
            this.EntityDisplayColumn.Frozen = true;
            this.EntityDisplayColumn.HeaderText = "Display Name";
            this.EntityDisplayColumn.Name = "EntityDisplayColumn";
            this.EntityDisplayColumn.ReadOnly = true;
            this.EntityDisplayColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.EntityDisplayColumn.Width = 300;
            // 
            // EntityLogicalColumn
            // 
            this.EntityLogicalColumn.DataPropertyName = "EntityLogicalName";
            this.EntityLogicalColumn.Frozen = true;
            this.EntityLogicalColumn.HeaderText = "";
            this.EntityLogicalColumn.Name = "EntityLogicalColumn";
            this.EntityLogicalColumn.ReadOnly = true;
            this.EntityLogicalColumn.Visible = false;
            this.EntityLogicalColumn.Width = 5;
            // 
            // GroupBoxFields
            // 
            this.GroupBoxFields.Controls.Add(this.AttributeGridView);
            this.GroupBoxFields.Location = new System.Drawing.Point(410, 120);
            this.GroupBoxFields.Name = "GroupBoxFields";
            this.GroupBoxFields.Size = new System.Drawing.Size(530, 245);
            this.GroupBoxFields.TabIndex = 6;
            this.GroupBoxFields.TabStop = false;
            this.GroupBoxFields.Text = "Enable/ Disable Field Security for Fields";
            // 
            // AttributeGridView
            // 
            dataGridViewCellStyle9.BackColor = System.Drawing.Color.White;
            dataGridViewCellStyle9.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle9.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(214)))), ((int)(((byte)(240)))));
            dataGridViewCellStyle9.SelectionForeColor = System.Drawing.Color.Black;
            this.AttributeGridView.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle9;
            this.AttributeGridView.BackgroundColor = System.Drawing.Color.White;
            dataGridViewCellStyle10.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle10.BackColor = System.Drawing.Color.White;
            dataGridViewCellStyle10.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle10.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle10.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(214)))), ((int)(((byte)(240)))));
            dataGridViewCellStyle10.SelectionForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle10.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.AttributeGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle10;
            this.AttributeGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.AttributeGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.FieldSecurityColumn,
            this.AttributeDisplayColumn,
            this.AttributeLogicalColumn,
            this.HiddenColumn});
            this.AttributeGridView.Enabled = false;
            this.AttributeGridView.Location = new System.Drawing.Point(10, 21);
            this.AttributeGridView.Name = "AttributeGridView";
            dataGridViewCellStyle11.BackColor = System.Drawing.Color.White;
            dataGridViewCellStyle11.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle11.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(214)))), ((int)(((byte)(240)))));
            dataGridViewCellStyle11.SelectionForeColor = System.Drawing.Color.Black;
            this.AttributeGridView.RowsDefaultCellStyle = dataGridViewCellStyle11;
            this.AttributeGridView.Size = new System.Drawing.Size(510, 217);
            this.AttributeGridView.TabIndex = 1;
            // 
            // FieldSecurityColumn
            // 
            this.FieldSecurityColumn.DataPropertyName = "IsFieldSecurityEnabled";
            this.FieldSecurityColumn.Frozen = true;
            this.FieldSecurityColumn.HeaderText = "";
            this.FieldSecurityColumn.Name = "FieldSecurityColumn";
            this.FieldSecurityColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.FieldSecurityColumn.Width = 40;
            // 
            // AttributeDisplayColumn
            // 
            this.AttributeDisplayColumn.DataPropertyName = "AttributeDisplayName";
            this.AttributeDisplayColumn.FillWeight = 200F;
            this.AttributeDisplayColumn.Frozen = true;
            this.AttributeDisplayColumn.HeaderText = "Display Name";
            this.AttributeDisplayColumn.Name = "AttributeDisplayColumn";
            this.AttributeDisplayColumn.ReadOnly = true;
            this.AttributeDisplayColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.AttributeDisplayColumn.Width = 250;
            // 
            // AttributeLogicalColumn
            // 
            this.AttributeLogicalColumn.DataPropertyName = "AttributeLogicalName";
            this.AttributeLogicalColumn.Frozen = true;
            this.AttributeLogicalColumn.HeaderText = "Schema Name";
            this.AttributeLogicalColumn.Name = "AttributeLogicalColumn";
            this.AttributeLogicalColumn.ReadOnly = true;
            this.AttributeLogicalColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.AttributeLogicalColumn.Width = 200;
            // 
            // HiddenColumn
            // 
            this.HiddenColumn.HeaderText = "Column1";
            this.HiddenColumn.Name = "HiddenColumn";
            this.HiddenColumn.Visible = false;
            // 
            // progressPanel
            // 
            this.progressPanel.BackColor = System.Drawing.Color.White;
            this.progressPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.progressPanel.Controls.Add(this.ProgressLabel);
            this.progressPanel.Controls.Add(this.progressBox);
            this.progressPanel.Location = new System.Drawing.Point(288, 310);
            this.progressPanel.Name = "progressPanel";
            this.progressPanel.Size = new System.Drawing.Size(390, 71);
            this.progressPanel.TabIndex = 2;
            this.progressPanel.Visible = false;
            // 
            // ProgressLabel
            // 
            this.ProgressLabel.AutoSize = true;
            this.ProgressLabel.Location = new System.Drawing.Point(50, 29);
            this.ProgressLabel.Name = "ProgressLabel";
            this.ProgressLabel.Size = new System.Drawing.Size(100, 15);
            this.ProgressLabel.TabIndex = 1;
            this.ProgressLabel.Text = "Loading Entities...";
            // 
            // progressBox
            // 
            this.progressBox.Image = ((System.Drawing.Image)(resources.GetObject("progressBox.Image")));
            this.progressBox.Location = new System.Drawing.Point(12, 21);
            this.progressBox.Name = "progressBox";
            this.progressBox.Size = new System.Drawing.Size(32, 32);
            this.progressBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.progressBox.TabIndex = 15;
            this.progressBox.TabStop = false;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(742, 101);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(74, 15);
            this.label7.TabIndex = 14;
            this.label7.Text = "Load Entities";
            this.label7.Click += new System.EventHandler(this.label7_Click);
            // 
            // LoadEntityImage
            // 
            this.LoadEntityImage.Cursor = System.Windows.Forms.Cursors.Hand;
            this.LoadEntityImage.Image = ((System.Drawing.Image)(resources.GetObject("LoadEntityImage.Image")));
            this.LoadEntityImage.InitialImage = ((System.Drawing.Image)(resources.GetObject("LoadEntityImage.InitialImage")));
            this.LoadEntityImage.Location = new System.Drawing.Point(727, 101);
            this.LoadEntityImage.Name = "LoadEntityImage";
            this.LoadEntityImage.Size = new System.Drawing.Size(16, 16);
            this.LoadEntityImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.LoadEntityImage.TabIndex = 13;
            this.LoadEntityImage.TabStop = false;
            this.LoadEntityImage.Click += new System.EventHandler(this.LoadEntityImage_Click);
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkLabel1.Location = new System.Drawing.Point(738, 4);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(212, 15);
            this.linkLabel1.TabIndex = 10;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Please donate if this tool really helps!";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // FieldSecurity
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(955, 678);
            this.Controls.Add(this.progressPanel);
            this.Controls.Add(this.GroupBoxEntities);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.LoadEntityImage);
            this.Controls.Add(this.SaveFieldImage);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.GroupBoxFieldSecurity);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.GroupBoxFields);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FieldSecurity";
            this.Text = "Configure Field Security for Security Role - Developed by Sam Carter (sam.carter@" +
                "mail.example)"; 
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ConnectBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SaveFieldImage)).EndInit();
            this.GroupBoxFieldSecurity.ResumeLayout(false);
            this.GroupBoxFieldSecurity.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DeleteProfileImage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.LoadProfileImage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.RefreshImage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SaveFieldSecurityImage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.FieldSecurityGridView)).EndInit();
            this.FieldSecurityContextMenu.ResumeLayout(false);
            this.GroupBoxEntities.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.EntitiesGridView)).EndInit();
            this.GroupBoxFields.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.AttributeGridView)).EndInit();
            this.progressPanel.ResumeLayout(false);
            this.progressPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.LoadEntityImage)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private PictureBox DeleteProfileImage;
        private Label label3;
        private LinkLabel linkLabel1;
    }
}

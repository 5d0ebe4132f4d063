/*
 * Main form logic. It switches field-level security on or off for a chosen entity's attributes,
 * and it edits each security role's read, create and update permissions on secured fields. In the
 * upper grids, the attribute checkboxes are compared with a hidden copy of their loaded state,
 * changes are sent through CrmHelper, and the entity is published. The lower grid lists every
 * secured field across all entities. Choosing a role overlays that role's stored permissions and
 * records them in _roleSecurityConfiguration, then copies the flags into hidden columns so a save
 * can tell created entries from updated ones. Most server calls pair BeginInvoke with an immediate
 * EndInvoke, so each handler waits for the result on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Xrm.Sdk;
using FieldSecurity.Helper;
using FieldSecurity.DataClasses;

namespace FieldSecurity
{
    public partial class FieldSecurity : Form
    {
        #region Delegates

        /// <summary>
        /// Each delegate matches the signature of a CrmHelper method or of
        /// LoadEntities/LoadAttributes, so the call can be started with BeginInvoke and collected
        /// with EndInvoke, which also rethrows any exception the call raised.
        /// </summary>
        public delegate void CreateFieldSecurityProfileDelegate(IOrganizationService service, FieldSecurityConfiguration fieldSecurity);
        public delegate void DeleteFieldSecurityProfileDelegate(IOrganizationService service, FieldSecurityConfiguration fieldSecurity);
        public delegate void DeleteFieldSecurityProfileForRoleDelegate(string roleName, IOrganizationService service);
        public delegate List<FieldSecurityConfiguration> LoadFieldSecurityProfileDelegate(IOrganizationService service, string roleName);
        public delegate List<Role> LoadSecurityRoleDelegate(IOrganizationService service);
        public delegate void PublishEntityDelegate(string entityLogicalName, IOrganizationService service);
        public delegate List<CrmAttribute> RetrieveAttributeDelegate(CrmEntity crmEntity);
        public delegate List<CrmEntity> RetrieveEntityDelegate();
        public delegate void SetFieldSecuritySettingsDelegate(IOrganizationService service, string roleName);
        public delegate void UpdateAttributeFieldSecurityDelegate(CrmAttribute attr, bool isFieldSecurityEnabled, IOrganizationService service);
        public delegate void UpdateFieldSecurityProfileDelegate(IOrganizationService service, FieldSecurityConfiguration fieldSecurity);

        #endregion

        #region Contructor

        public FieldSecurity()
        {
            // InitializeComponent must run first because the grid settings below use the
            // designer-created controls.
            InitializeComponent();
            _crmConnector = new CrmConnector(this);
            this._crmConnector.LoadConnector();
            // With AutoGenerateColumns off, a bound list shows only the designer columns, matched
            // by DataPropertyName. Otherwise each public property would add a column and shift the
            // positional indexes such as Cells[3] used below.
            AttributeGridView.AutoGenerateColumns = EntitiesGridView.AutoGenerateColumns = FieldSecurityGridView.AutoGenerateColumns = false;
            // Keyed by role name; holds the configurations last read from CRM for that role, which
            // GetFieldSecurtyProfilesChanges treats as the records that already exist.
            this._roleSecurityConfiguration = new Dictionary<string, List<FieldSecurityConfiguration>>();
        }       

        #endregion

        #region Private Methods

        private void LoadEntityImage_Click(object sender, EventArgs e)
        {
            // Service is null until the connector has a connection, so the handlers that talk to
            // CRM check it first.
            if (this._crmConnector.Service == null)
            {
                MessageBox.Show("Please connect to CRM instance.", "Error!");
                return;
            }

            // Both grids are cleared because the attribute list belonged to an entity from the
            // previous load.
            ResetGrids(EntitiesGridView, AttributeGridView);
            ShowProgress("Loading Entities...");
            RetrieveEntityDelegate loadEntityDelegate = new RetrieveEntityDelegate(LoadEntities);
            // EndInvoke blocks until the retrieval finishes, so the list can be bound right here
            // on the UI thread.
            IAsyncResult result = loadEntityDelegate.BeginInvoke(null, null);
            List<CrmEntity> entityCollection = loadEntityDelegate.EndInvoke(result);
            EntitiesGridView.DataSource = entityCollection;
            // An empty result leaves the grid disabled, so no row can be clicked to load
            // attributes.
            EntitiesGridView.Enabled = entityCollection.Count > 0;
            HideProgress();
        }

        /// <summary>
        /// Run through RetrieveEntityDelegate; it reads the connector's Service at the moment it
        /// executes.
        /// </summary>
        public List<CrmEntity> LoadEntities()
        {
            return CrmHelper.GetCrmEntities(this._crmConnector.Service);
        }

        public List<CrmAttribute> LoadAttributes(CrmEntity crmEntity)
        {
            return CrmHelper.GetEntityAttributes(crmEntity, this._crmConnector.Service);
        }

        private void EntitiesGridView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // RowIndex is -1 for the column header, which has no bound item. This handler is
            // attached to both CellClick and CellDoubleClick.
            if (e.RowIndex < 0)
                return;

            DataGridViewRow selectedRow = (sender as DataGridView).Rows[e.RowIndex];
            // DataBoundItem is the CrmEntity from the list bound in LoadEntityImage_Click.
            CrmEntity selectedEntity = (CrmEntity)selectedRow.DataBoundItem;
            ShowProgress(string.Format("Loading Attributes for : {0}", selectedEntity.EntityDisplayName));
            RetrieveAttributeDelegate loadAttributeDelegate = new RetrieveAttributeDelegate(LoadAttributes);
            IAsyncResult result = loadAttributeDelegate.BeginInvoke(selectedEntity, null, null);
            List<CrmAttribute> attributeCollection = loadAttributeDelegate.EndInvoke(result);
            AttributeGridView.DataSource = attributeCollection;
            AttributeGridView.Enabled = attributeCollection.Count > 0;
            // Must follow the DataSource assignment: the hidden column has no DataPropertyName, so
            // each rebind leaves it empty until this fills it.
            LoadTextInHiddenColumn();
            HideProgress();
        }

        /// <summary>
        /// Paired with HideProgress; the panel and wait cursor stay until that is called.
        /// </summary>
        private void ShowProgress(string progressText)
        {

            Cursor = Cursors.WaitCursor;
            progressPanel.Visible = true;
            ProgressLabel.Text = progressText;
        }

        private void HideProgress()
        {
            Cursor = Cursors.Default;
            this.progressPanel.Visible = false;
        }

        private void ResetGrids(params DataGridView[] dataGridViews)
        {
            foreach (DataGridView view in dataGridViews)
            {
                view.DataSource = null;
            }
        }        
        

        private void SaveFieldImage_Click(object sender, EventArgs e)
        {
            if (this._crmConnector.Service == null)
            {
                MessageBox.Show("Please connect to a CRM instance.","Error!");
                return;
            }

            List<CrmAttribute> addFieldSecurityCollection = new List<CrmAttribute>();
            List<CrmAttribute> removeFieldSecurityCollection = new List<CrmAttribute>();

            // Each row is sorted by comparing its checkbox with the loaded state:
            // unticked-to-ticked goes to the add list, ticked-to-unticked to the remove list,
            // unchanged to neither. Example: a field loaded as False and now ticked gets one
            // enable call.
            for (int i = 0; i < AttributeGridView.Rows.Count; i++)
            {
                DataGridViewRow row = AttributeGridView.Rows[i];
                // Cells[3] is HiddenColumn, which holds IsFieldSecurityEnabled as the text "True"
                // or "False" written by LoadTextInHiddenColumn; bool.Parse turns it back.
                bool isFieldSecurityOriginallyEnabled = bool.Parse(row.Cells[3].Value.ToString());
                bool isFieldSecurityEnabled = false;

                // While a checkbox is still being edited its new state exists only in
                // EditedFormattedValue. Value changes once the edit is committed, so reading Value
                // alone would miss the last click.
                if (row.Cells[0].IsInEditMode)
                    isFieldSecurityEnabled = (bool)row.Cells[0].EditedFormattedValue;
                else
                    isFieldSecurityEnabled = (bool)row.Cells[0].Value;

                if (isFieldSecurityEnabled && !isFieldSecurityOriginallyEnabled)
                    addFieldSecurityCollection.Add((CrmAttribute)row.DataBoundItem);
                else if (!isFieldSecurityEnabled)
                {
                    if (isFieldSecurityOriginallyEnabled)
                        removeFieldSecurityCollection.Add((CrmAttribute)row.DataBoundItem);
                }
            } 
            UpdateAttributeFieldSecurityDelegate updateFieldSecurityDelegate = new UpdateAttributeFieldSecurityDelegate(CrmHelper.UpdateFieldSecurity);

            // One server call per attribute, run in sequence. The grid and its hidden column are
            // not refreshed here; clicking the entity again reloads both.
            foreach (CrmAttribute attr in addFieldSecurityCollection)
            {
                ShowProgress(string.Format("Enabling Field Security for attribute : {0}", attr.AttributeDisplayName));
                IAsyncResult result = updateFieldSecurityDelegate.BeginInvoke(attr, true, this._crmConnector.Service, null, null);
                updateFieldSecurityDelegate.EndInvoke(result);
                HideProgress();
            }

            foreach (CrmAttribute attr in removeFieldSecurityCollection)
            {
                ShowProgress(string.Format("Disabling Field Security for attribute : {0}", attr.AttributeDisplayName));
                IAsyncResult result = updateFieldSecurityDelegate.BeginInvoke(attr, false, this._crmConnector.Service, null, null);
                updateFieldSecurityDelegate.EndInvoke(result);
                HideProgress();
            }
            // Publish runs whether or not any attribute changed.
            Publish();
        }
        
        /// <summary>
        /// Stores each row's loaded IsFieldSecurityEnabled in column 3 as text, giving
        /// SaveFieldImage_Click the state to compare against.
        /// </summary>
        private void LoadTextInHiddenColumn()
        {
            for (int i = 0; i < AttributeGridView.Rows.Count; i++)
            {
                DataGridViewCell cell = AttributeGridView.Rows[i].Cells[3];
                CrmAttribute attr = (CrmAttribute)AttributeGridView.Rows[i].DataBoundItem;
                cell.Value = attr.IsFieldSecurityEnabled.ToString();
            }
        }

        #endregion

        private void Publish()
        {
            if (this._crmConnector.Service == null)
            {
                MessageBox.Show("Please connect to a CRM instance.", "Error!");
                return;
            }

            PublishEntityDelegate publishEntityDelegate = new PublishEntityDelegate(CrmHelper.PublishEntity);

            // The entity to publish is taken from the first bound attribute; with no list or an
            // empty one nothing is published.
            List<CrmAttribute> attributeCollection = AttributeGridView.DataSource as List<CrmAttribute>;
            if (attributeCollection != null && attributeCollection.Count > 0)
            {
                CrmAttribute attr = attributeCollection.First();
                ShowProgress(string.Format("Publishing changes for : {0}", attr.EntityLogicalName));
                IAsyncResult result = publishEntityDelegate.BeginInvoke(attr.EntityLogicalName, this._crmConnector.Service, null, null);
                publishEntityDelegate.EndInvoke(result);
                HideProgress();
            }
        }

        private void LoadProfileImage_Click(object sender, EventArgs e)
        {
            if (this._crmConnector.Service == null)
            {
                MessageBox.Show("Please connect to a CRM instance.", "Error!");
                return;
            }
            // Roles are reloaded first, which clears the role selection. The grid below is then
            // rebuilt with no role applied until the user picks one.
            this.LoadSecurityRoles();            
            List<FieldSecurityConfiguration> fieldSecurityConfigCollection = new List<FieldSecurityConfiguration>();

            ShowProgress("Loading Field Security Attributes...");            
            RetrieveEntityDelegate loadEntityDelegate = new RetrieveEntityDelegate(LoadEntities);
            IAsyncResult result = loadEntityDelegate.BeginInvoke(null, null);
            List<CrmEntity> entityCollection = loadEntityDelegate.EndInvoke(result);            
            RetrieveAttributeDelegate loadAttributeDelegate = new RetrieveAttributeDelegate(LoadAttributes);
            // One attribute request per entity, in sequence, and only attributes with field
            // security enabled become rows. Example: 200 entities mean 201 retrievals before the
            // grid is filled.
            foreach (CrmEntity entity in entityCollection)
            {
                result = loadAttributeDelegate.BeginInvoke(entity, null, null);
                List<CrmAttribute> attributeCollection = loadAttributeDelegate.EndInvoke(result);
                foreach (CrmAttribute attr in attributeCollection)
                {
                    if (attr.IsFieldSecurityEnabled)
                    {
                        // Permission flags are not set here; a role's values are applied in
                        // roleComboBox_SelectedIndexChanged.
                        var config = new FieldSecurityConfiguration()
                        {
                            AttributeDisplayName = attr.AttributeDisplayName,
                            AttributeLogicalName = attr.AttributeLogicalName,
                            EntityDisplayName = entity.EntityDisplayName,
                            EntityLogicalName = entity.EntityLogicalName
                        };
                        fieldSecurityConfigCollection.Add(config);
                    }
                }
            }
            // Clearing first forces a full rebind, and an empty list leaves the grid disabled.
            FieldSecurityGridView.DataSource = null;
            FieldSecurityGridView.Enabled = fieldSecurityConfigCollection.Count > 0;
            FieldSecurityGridView.DataSource = fieldSecurityConfigCollection;
            // Copies the just-bound flags into the hidden snapshot columns; without it
            // GetFieldSecurtyProfilesChanges would cast empty hidden cells to bool.
            SetHiddenColumnsForfieldSecurityGridView();
            HideProgress();
        }  

        private void LoadSecurityRoles()
        {
            ShowProgress("Loading security Roles...");
            
            // The handler is detached during rebinding because assigning DataSource and clearing
            // SelectedItem change the selected index and would otherwise load a profile mid-setup.
            this.roleComboBox.SelectedIndexChanged -= new EventHandler(roleComboBox_SelectedIndexChanged);
            this.roleComboBox.DataSource = null;

            LoadSecurityRoleDelegate loadSecurityRoleDelegate = new LoadSecurityRoleDelegate(CrmHelper.GetRoles);
            IAsyncResult result = loadSecurityRoleDelegate.BeginInvoke(this._crmConnector.Service, null, null);

            List<Role> roleCollection = loadSecurityRoleDelegate.EndInvoke(result);

            this.roleComboBox.ValueMember = "RoleId";
            this.roleComboBox.DisplayMember = "RoleName";
            this.roleComboBox.DataSource = roleCollection;
            // Leaves no role chosen, so the user's first pick is what triggers loading.
            this.roleComboBox.SelectedItem = null;
            this.roleComboBox.SelectedIndexChanged += new EventHandler(roleComboBox_SelectedIndexChanged);

            HideProgress();

            // The combo stays disabled when CRM returns no roles.
            this.roleComboBox.Enabled = roleCollection.Count > 0;
        }

        private void roleComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedItem is null after LoadSecurityRoles clears it, and nothing loads then. The
            // combo is enabled only after LoadProfileImage_Click has bound the grid list that this
            // handler casts and edits.
            if (this.roleComboBox.SelectedItem != null)
            {
                Role role = (Role)(sender as ComboBox).SelectedItem;
                ShowProgress(string.Format("Loading security profile for role : {0}", role.RoleName));
                LoadFieldSecurityProfileDelegate loadFieldProfileDelegate = new LoadFieldSecurityProfileDelegate(CrmHelper.GetConfigurations);
                IAsyncResult result = loadFieldProfileDelegate.BeginInvoke(this._crmConnector.Service, role.RoleName, null, null);
                // The role's stored field permissions, matched to grid rows by entity and
                // attribute logical name.
                List<FieldSecurityConfiguration> fSecurityCollection = loadFieldProfileDelegate.EndInvoke(result);

                if (fSecurityCollection.Count > 0)
                {
                    List<FieldSecurityConfiguration> fieldCollection = (List<FieldSecurityConfiguration>)this.FieldSecurityGridView.DataSource;

                    // Every row is cleared first, so rows this role has no stored permission for do
                    // not keep the flags of the previously chosen role.
                    foreach (FieldSecurityConfiguration fieldSecurity in fieldCollection)
                    {
                        fieldSecurity.ValidForUpdate = fieldSecurity.ValidForCreate = fieldSecurity.ValidForRead = false;
                    }

                    // Matched rows take the stored flags, and stored entries with no row are
                    // skipped. SingleOrDefault throws if two rows share both names. Example: an
                    // entry for contact.birthdate with only Read true sets exactly that on its
                    // row.
                    foreach (FieldSecurityConfiguration fieldSecurity in fSecurityCollection)
                    {
                        var rowData = (from s in fieldCollection
                                       where s.EntityLogicalName == fieldSecurity.EntityLogicalName &&
                                       s.AttributeLogicalName == fieldSecurity.AttributeLogicalName
                                       select s).SingleOrDefault();
                        if (rowData != null)
                        {
                            rowData.ValidForCreate = fieldSecurity.ValidForCreate;
                            rowData.ValidForUpdate = fieldSecurity.ValidForUpdate;
                            rowData.ValidForRead = fieldSecurity.ValidForRead;
                        }
                    }
                    // Rebind the columns                                        
                    FieldSecurityGridView.DataSource = null;
                    // Rebinding after the null shows the changed flags, and the hidden columns are
                    // then refilled so the snapshot equals the role's stored state.
                    this.FieldSecurityGridView.DataSource = fieldCollection;
                    SetHiddenColumnsForfieldSecurityGridView();
                }
                else
                {                    
                    // The role has no stored entries, so every row ends with all three flags
                    // false.
                    List<FieldSecurityConfiguration> fieldCollection = (List<FieldSecurityConfiguration>)this.FieldSecurityGridView.DataSource;

                    foreach (FieldSecurityConfiguration fieldSecurity in fieldCollection)
                    {
                        fieldSecurity.ValidForUpdate = fieldSecurity.ValidForCreate = fieldSecurity.ValidForRead = false;                            
                    }
                    // Rebind the columns                        
                    this.FieldSecurityGridView.DataSource = null;
                    this.FieldSecurityGridView.DataSource = fieldCollection;
                    SetHiddenColumnsForfieldSecurityGridView();
                }

                // Updating the dictionary to keep track of changes
                if (this._roleSecurityConfiguration.ContainsKey(role.RoleName))
                {
                    // Kept as the role's existing records. On save, a changed row whose names
                    // appear here is sent as an update and any other row as a create; an empty
                    // list makes every change a create.
                    this._roleSecurityConfiguration[role.RoleName] = fSecurityCollection;
                }
                else
                {
                    this._roleSecurityConfiguration.Add(role.RoleName, fSecurityCollection);
                }
                HideProgress();

            }
        }

        /// <summary>
        /// Must run after every rebind, since the unbound hidden columns are emptied by it. The
        /// copied flags are the baseline that GetFieldSecurtyProfilesChanges compares against.
        /// </summary>
        private void SetHiddenColumnsForfieldSecurityGridView()
        {
            foreach (DataGridViewRow row in FieldSecurityGridView.Rows)
            {
                row.Cells["ValidForReadHidden"].Value = row.Cells["ReadColumn"].Value;
                row.Cells["ValidForCreateHidden"].Value = row.Cells["CreateColumn"].Value;
                row.Cells["ValidForUpdateHidden"].Value = row.Cells["UpdateColumn"].Value;                
            }
        }

        private void SaveFieldSecurityImage_Click(object sender, EventArgs e)
        {
            if (this._crmConnector.Service == null)
            {
                MessageBox.Show("Please connect to a CRM instance.", "Error!");
                return;
            }

            if (this.roleComboBox.SelectedItem == null)
            {
                MessageBox.Show("Please select a role.", "Error!");
                return;
            }

            string roleName = ((Role)this.roleComboBox.SelectedItem).RoleName;            
            // Changes are collected before any server call, against the snapshot from the last
            // bind.
            var fsecDictionary = GetFieldSecurtyProfilesChanges();

            SetFieldSecuritySettingsDelegate setSetSecuritySettingsDelegate = new SetFieldSecuritySettingsDelegate(CrmHelper.ConfigureProfileForRole);
            CreateFieldSecurityProfileDelegate createProfileDelegate = new CreateFieldSecurityProfileDelegate(CrmHelper.AddFieldSecurityProfile);
            UpdateFieldSecurityProfileDelegate updatedProfileDelegate = new UpdateFieldSecurityProfileDelegate(CrmHelper.UpdateFieldSecurityProfile);

            ShowProgress("Configuring settings for field security profile...");
            // ConfigureProfileForRole runs once for the role, before any per-field create or
            // update.
            IAsyncResult result = setSetSecuritySettingsDelegate.BeginInvoke(this._crmConnector.Service, roleName, null, null);
            setSetSecuritySettingsDelegate.EndInvoke(result);
            HideProgress();

            // Only the Added and Modified lists are sent, one server call per entry, in sequence.
            List<FieldSecurityConfiguration> addedCollection = fsecDictionary["Added"];

            foreach (FieldSecurityConfiguration field in addedCollection)
            {
                // Inside the loops ShowProgress only changes the label; the panel stays until
                // HideProgress after both loops.
                ShowProgress(string.Format("Queuing profile creation for Attribute: {0}", field.AttributeDisplayName));
                result = createProfileDelegate.BeginInvoke(this._crmConnector.Service, field, null, null);
                createProfileDelegate.EndInvoke(result);    
            }

            List<FieldSecurityConfiguration> modifiedCollection = fsecDictionary["Modified"];

            foreach (FieldSecurityConfiguration field in modifiedCollection)
            {
                ShowProgress(string.Format("Queuing profile update for Attribute: {0}", field.AttributeDisplayName));
                result = updatedProfileDelegate.BeginInvoke(this._crmConnector.Service, field, null, null);
                updatedProfileDelegate.EndInvoke(result);                
            }
            // Rebinding refreshes the snapshot and rereads the role's records, so a field just
            // created counts as existing on the next save and an unchanged grid sends nothing.
            BindFieldSecurityGridView((List<FieldSecurityConfiguration>)this.FieldSecurityGridView.DataSource, roleName);
            HideProgress();
            MessageBox.Show(string.Format("Field Security configuration created successfully for security role : {0}. Please click on the refresh button to reload data on the form.{1}To view the status of Field Security Configuration, view the 'Field Security Audit' under 'Settings' section in CRM.", roleName,Environment.NewLine),"Success!");                
        }

        private Dictionary<string, List<FieldSecurityConfiguration>> GetFieldSecurtyProfilesChanges()
        {
            string roleName = ((Role)this.roleComboBox.SelectedItem).RoleName;
            // Throws KeyNotFoundException unless the selected role has an entry;
            // roleComboBox_SelectedIndexChanged adds one whenever a role is chosen.
            List<FieldSecurityConfiguration> originalConfigurationCollection = this._roleSecurityConfiguration[roleName];            
            Dictionary<string, List<FieldSecurityConfiguration>> dictionary = new Dictionary<string, List<FieldSecurityConfiguration>>();            
            List<FieldSecurityConfiguration> modifiedCollection = new List<FieldSecurityConfiguration>();
            List<FieldSecurityConfiguration> addedCollection = new List<FieldSecurityConfiguration>();
            List<FieldSecurityConfiguration> deletedCollection = new List<FieldSecurityConfiguration>();

            for (int i = 0; i < this.FieldSecurityGridView.Rows.Count; i++)
            {
                // Cells are read by column name here, so column order does not matter; the hidden
                // columns hold the flags as of the last bind.
                string attrLogicalName = (string)this.FieldSecurityGridView.Rows[i].Cells["AttributeLogicalNameColumn"].Value;
                string entityLogicalName = (string)this.FieldSecurityGridView.Rows[i].Cells["EntityLogicalNameColumn"].Value;
                string attrDisplayName = (string)this.FieldSecurityGridView.Rows[i].Cells["AttributeDisplayNameColumn"].Value;
                string entityDisplayName = (string)this.FieldSecurityGridView.Rows[i].Cells["EntityDisplayNameColumn"].Value;
                bool validForReadHidden = (bool)this.FieldSecurityGridView.Rows[i].Cells["ValidForReadHidden"].Value;
                bool validForCreateHidden = (bool)this.FieldSecurityGridView.Rows[i].Cells["ValidForCreateHidden"].Value;
                bool validForUpdateHidden = (bool)this.FieldSecurityGridView.Rows[i].Cells["ValidForUpdateHidden"].Value;
                // An unfinished checkbox edit is read from EditedFormattedValue, as in
                // SaveFieldImage_Click.
                bool validForRead = this.FieldSecurityGridView.Rows[i].Cells["ReadColumn"].IsInEditMode ?
                    (bool)this.FieldSecurityGridView.Rows[i].Cells["ReadColumn"].EditedFormattedValue :
                    (bool)this.FieldSecurityGridView.Rows[i].Cells["ReadColumn"].Value;

                bool validForCreate = this.FieldSecurityGridView.Rows[i].Cells["CreateColumn"].IsInEditMode ?
                (bool)this.FieldSecurityGridView.Rows[i].Cells["CreateColumn"].EditedFormattedValue :
                (bool)this.FieldSecurityGridView.Rows[i].Cells["CreateColumn"].Value;

                bool validForUpdate = this.FieldSecurityGridView.Rows[i].Cells["UpdateColumn"].IsInEditMode ?
                (bool)this.FieldSecurityGridView.Rows[i].Cells["UpdateColumn"].EditedFormattedValue :
                (bool)this.FieldSecurityGridView.Rows[i].Cells["UpdateColumn"].Value;

                // A row counts as changed when any of its three flags differs from the snapshot;
                // ticking and unticking the same box leaves it out.
                if (validForCreate != validForCreateHidden ||
                    validForRead != validForReadHidden ||
                    validForUpdate != validForUpdateHidden)
                {
                    // Existence comes from the role's fetched records, not the flags. Example: the
                    // role has a record for account.revenue with Read; ticking Update yields a
                    // Modified entry with Read and Update true and Create false. A field without a
                    // record that gets Read ticked becomes Added.
                    if (originalConfigurationCollection.Any(s => s.AttributeLogicalName == attrLogicalName && s.EntityLogicalName == entityLogicalName))
                    {
                         modifiedCollection.Add(new FieldSecurityConfiguration()
                        {
                            AttributeLogicalName = attrLogicalName,
                            EntityLogicalName = entityLogicalName,
                            EntityDisplayName = entityDisplayName,
                            AttributeDisplayName = attrDisplayName,
                            SecurityRole = roleName,
                            ValidForCreate = validForCreate,
                            ValidForRead = validForRead,
                            ValidForUpdate = validForUpdate

                        });                        
                    }
                    else
                    {
                        addedCollection.Add(new FieldSecurityConfiguration()
                        {
                            AttributeDisplayName = attrDisplayName,
                            AttributeLogicalName = attrLogicalName,
                            EntityDisplayName = entityDisplayName,
                            EntityLogicalName = entityLogicalName,
                            SecurityRole = roleName,
                            ValidForCreate = validForCreate,
                            ValidForRead = validForRead,
                            ValidForUpdate = validForUpdate
                        });                        
                    }                    
                    
                }
            }
            // SaveFieldSecurityImage_Click reads the lists by these key names.
            dictionary.Add("Added", addedCollection);
            dictionary.Add("Modified", modifiedCollection);
            dictionary.Add("Deleted", deletedCollection);
            return dictionary;
        }

        private void RefreshImage_Click(object sender, EventArgs e)
        {
            if (this._crmConnector.Service == null)
            {
                MessageBox.Show("Please connect to a CRM instance.", "Error!");
                return;
            }
            // Same as Load Role and Profiles: roles and grid are rebuilt from CRM, the selection
            // is cleared, and unsaved ticks are dropped.
            this.LoadProfileImage_Click(sender, e);
        }

        private void FieldSecurityContextMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Acts on the current cell's row, which FieldSecurityGridView_CellMouseDown moves to
            // the right-clicked cell. Nothing happens without a current cell or a selected role.
            DataGridViewCell cell = this.FieldSecurityGridView.CurrentCell;            

            if (cell != null && roleComboBox.SelectedItem != null)
            {
                DataGridViewRow row = cell.OwningRow;

                // Cells[0] and Cells[3] are the attribute and entity logical-name columns by their
                // designer order; reordering the columns changes what is read.
                string attrLogicalName = (string)row.Cells[0].Value;
                string entityLogicalName = (string)row.Cells[3].Value;
                List<FieldSecurityConfiguration> fieldCollection = (List<FieldSecurityConfiguration>)this.FieldSecurityGridView.DataSource;
                // Single throws unless exactly one bound item matches the pair.
                FieldSecurityConfiguration fieldSecurity = fieldCollection.Single(s => s.AttributeLogicalName == attrLogicalName && s.EntityLogicalName == entityLogicalName);
                // The bound item is cleared and given the role before the delete call, so the
                // rebind below shows the row without permissions.
                fieldSecurity.ValidForCreate = fieldSecurity.ValidForRead = fieldSecurity.ValidForUpdate = false;
                fieldSecurity.SecurityRole = ((Role)roleComboBox.SelectedItem).RoleName;

                DeleteFieldSecurityProfileDelegate deleteFieldSecurityDelegate = new DeleteFieldSecurityProfileDelegate(CrmHelper.DeletedFieldSecurityProfile);
                ShowProgress(string.Format("Queuing delete of profile for Attribute: {0}", fieldSecurity.AttributeDisplayName));
                IAsyncResult result = deleteFieldSecurityDelegate.BeginInvoke(this._crmConnector.Service, fieldSecurity, null, null);
                deleteFieldSecurityDelegate.EndInvoke(result);
                HideProgress();
                
                // Refreshes the snapshot and rereads the role's records, so the deleted field no
                // longer counts as existing.
                BindFieldSecurityGridView(fieldCollection, ((Role)roleComboBox.SelectedItem).RoleName);
            }
        }

        private void FieldSecurityGridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // A right-click does not move the current cell by itself, and the context menu acts
            // on the current cell.
            if (e.Button == MouseButtons.Right && e.RowIndex >= 0 && e.ColumnIndex >= 0)
                this.FieldSecurityGridView.CurrentCell = this.FieldSecurityGridView.Rows[e.RowIndex].Cells[e.ColumnIndex];
        }

        /// <summary>
        /// Rebinds the grid and refreshes the hidden snapshot. The role's configurations are then
        /// read again from CRM, so only fields that have a record count as existing on save.
        /// </summary>
        private void BindFieldSecurityGridView(List<FieldSecurityConfiguration> fieldCollection, string selectedRole)
        {
            // Resetting to null first makes the grid reread the list even when the same instance
            // is already bound.
            FieldSecurityGridView.DataSource = null;
            FieldSecurityGridView.DataSource = fieldCollection;
            SetHiddenColumnsForfieldSecurityGridView();
            // Called directly rather than through a delegate; replaces or adds the entry for
            // selectedRole.
            this._roleSecurityConfiguration[selectedRole] = CrmHelper.GetConfigurations(this._crmConnector.Service, selectedRole);
        }

        private void DeleteProfileImage_Click(object sender, EventArgs e)
        {
            if (this._crmConnector.Service == null)
            {
                MessageBox.Show("Please connect to CRM instance.", "Error!");
                return;
            }

            if (this.roleComboBox.SelectedItem == null)
            {
                MessageBox.Show("Please select a role.", "Required!");
                return;
            }

            Role role = (Role)this.roleComboBox.SelectedItem;
            ShowProgress(string.Format("Deleting field security profile for role : {0}", role.RoleName));
            DeleteFieldSecurityProfileForRoleDelegate deleteFieldSecurityDelegate = new DeleteFieldSecurityProfileForRoleDelegate(CrmHelper.DeleteFieldSecurityProfileForRole);
            IAsyncResult result = deleteFieldSecurityDelegate.BeginInvoke(role.RoleName, this._crmConnector.Service, null, null);
            deleteFieldSecurityDelegate.EndInvoke(result);
            HideProgress();            
            MessageBox.Show(string.Format("Field Security profile for role : {0} deleted successfully. Data would be reloaded. ", role.RoleName), "Success!");
            // After the message everything is reloaded, which also clears the role selection.
            this.LoadProfileImage_Click(sender, e);
        }
    }
}

/*
 * Drives the program's FieldSecurity form through reflection on its private fields and protected
 * On... methods, so a test acts as its user would. The constructor and each Raise run their action
 * inside CloseDialogs, which closes every modal dialog opened meanwhile and appends its text to
 * Messages in order. Service reaches the form's own CrmConnector, which Records, Members and
 * Configure use to read or write data directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using FieldSecurity.DataClasses;
using FieldSecurity.Helper;

namespace Security.Tests
{
    /// <summary>
    /// Drives the program's main window as its user does, on a new stand-in organization. Every
    /// dialog that opens meanwhile is closed at once and its message kept in Messages.
    /// </summary>
    internal sealed class MainWindow : IDisposable
    {
        #region Constructor

        internal MainWindow()
        {
            FieldSecurity.FieldSecurity form = null;
            // The form is assigned inside the lambda because CloseDialogs takes an Action, so
            // dialogs its constructor opens get closed instead of blocking.
            this.Messages = CloseDialogs(() => form = new FieldSecurity.FieldSecurity());
            this.Form = form;
            this.Form.Show();
            // Handles queued window messages, so the form's startup handlers have run before a
            // test goes on.
            Application.DoEvents();
        }

        #endregion

        #region Properties

        internal FieldSecurity.FieldSecurity Form { get; private set; }

        internal List<string> Messages { get; private set; }

        internal IOrganizationService Service
        {
            get { return this.Get<CrmConnector>("_crmConnector").Service; }
        }

        #endregion

        #region Implementation

        internal T Get<T>(string fieldName)
        {
            // Only non-public instance fields of FieldSecurity are found; an unknown name makes
            // GetField return null and this throw NullReferenceException.
            return (T)typeof(FieldSecurity.FieldSecurity).GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this.Form);
        }

        /// <summary>
        /// Clicks a picture box, the program's buttons.
        /// </summary>
        internal void Click(string pictureBoxName)
        {
            this.Raise(this.Get<Control>(pictureBoxName), "OnClick", EventArgs.Empty);
        }

        internal void ClickCell(string gridName, int rowIndex)
        {
            // The column index is always 0, so handlers see only the row.
            this.Raise(this.Get<DataGridView>(gridName), "OnCellClick", new DataGridViewCellEventArgs(0, rowIndex));
        }

        /// <summary>
        /// Raises a control's event through its protected On... method, as a user's action does.
        /// </summary>
        internal void Raise(object control, string methodName, EventArgs e)
        {
            // Matching on e's runtime type picks the overload, for example
            // OnCellClick(DataGridViewCellEventArgs).
            MethodInfo method = control.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null);
            // Exceptions from the handler arrive wrapped in TargetInvocationException.
            this.Messages.AddRange(CloseDialogs(() => method.Invoke(control, new object[] { e })));
        }

        internal List<object> Column(string gridName, string columnName)
        {
            return this.Get<DataGridView>(gridName).Rows.Cast<DataGridViewRow>().Select(r => r.Cells[columnName].Value).ToList();
        }

        internal void ChooseRole(string roleName)
        {
            ComboBox roles = this.Get<ComboBox>("roleComboBox");
            // Single throws unless exactly one role has that name; setting SelectedItem runs the
            // box's selection handlers.
            roles.SelectedItem = roles.Items.Cast<Role>().Single(r => r.RoleName == roleName);
        }

        /// <summary>
        /// Gives a role its profile and companion team and saves one field's configuration, through
        /// the program's own CrmHelper.
        /// </summary>
        internal void Configure(string roleName, string entityLogicalName, string attributeLogicalName, bool validForRead)
        {
            CrmHelper.ConfigureProfileForRole(this.Service, roleName);
            CrmHelper.AddFieldSecurityProfile(this.Service, new FieldSecurityConfiguration
            {
                AttributeDisplayName = attributeLogicalName,
                AttributeLogicalName = attributeLogicalName,
                EntityDisplayName = entityLogicalName,
                EntityLogicalName = entityLogicalName,
                SecurityRole = roleName,
                ValidForRead = validForRead
            });
        }

        public void Dispose()
        {
            this.Form.Dispose();
        }

        internal static List<Entity> Records(IOrganizationService service, string entityName)
        {
            return service.RetrieveMultiple(new QueryExpression(entityName) { ColumnSet = new ColumnSet(true) }).Entities.ToList();
        }

        /// <summary>
        /// The ids of the members of the team with that name.
        /// </summary>
        internal static List<Guid> Members(IOrganizationService service, string teamName)
        {
            // Throws unless exactly one team has that name.
            Guid teamId = Records(service, "team").Single(t => t.GetAttributeValue<string>("name") == teamName).Id;
            // Sorting the ids makes the result independent of the order records are returned in.
            return Records(service, "teammembership").Where(m => m.GetAttributeValue<Guid>("teamid") == teamId)
                .Select(m => m.GetAttributeValue<Guid>("systemuserid")).OrderBy(id => id).ToList();
        }

        private static List<string> CloseDialogs(Action action)
        {
            List<string> messages = new List<string>();
            // A Windows Forms timer ticks on the UI thread while any message loop runs, including
            // a modal dialog's loop inside action; disposing it stops the polling.
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    // ToList takes a copy, since closing a dialog changes OpenForms during the
                    // loop.
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        // Mono's message box keeps its text in this field.
                        FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                        // Other dialogs give their title instead.
                        messages.Add(text != null ? (string)text.GetValue(dialog) : dialog.Text);
                        dialog.Close();
                    }
                };
                timer.Start();
                action();
            }
            return messages;
        }

        #endregion
    }
}

/*
 * Tests that drive the main window through its named controls and event handlers, then check grid
 * columns, the role combo box and the records held by the window's organization service. Each test
 * builds its own window in a using block, so no grid, selection or record carries over between
 * tests. Most tests first load roles and profiles, then pick a role, because the field grid's tick
 * boxes reflect the chosen role's saved records. Row indexes 0 and 1 in the field grid are
 * creditlimit and birthdate, in the order the profile-loading test asserts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Xrm.Sdk;
using FieldSecurity.DataClasses;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The main window's buttons, grids and context menu on the stand-in organization.
    /// </summary>
    public class MainWindowTests
    {
        /// <summary>
        /// Loading entities fills the grid with Account then Contact and enables the grid.
        /// </summary>
        [Fact]
        public void LoadEntitiesFillsTheEntityGrid()
        {
            using (MainWindow window = new MainWindow())
            {
                window.Click("LoadEntityImage");
                // Column yields cell values in row order, so this also fixes the order of the
                // entities.
                Assert.Equal(new object[] { "Account", "Contact" }, window.Column("EntitiesGridView", "EntityDisplayColumn"));
                Assert.True(window.Get<DataGridView>("EntitiesGridView").Enabled);
            }
        }

        [Fact]
        public void ClickingAnEntityListsItsSecurableAttributesTickedWhereSecured()
        {
            using (MainWindow window = new MainWindow())
            {
                window.Click("LoadEntityImage");
                // Row 0 is Account, so the attribute grid fills with Account's securable
                // attributes.
                window.ClickCell("EntitiesGridView", 0);
                Assert.Equal(new object[] { "Annual Revenue", "Credit Limit", "Main Phone" }, window.Column("AttributeGridView", "AttributeDisplayColumn"));
                // Only Credit Limit starts secured, the same field that appears as creditlimit in
                // the secured-field grid.
                Assert.Equal(new object[] { false, true, false }, window.Column("AttributeGridView", "FieldSecurityColumn"));
            }
        }

        [Fact]
        public void SaveAndPublishTurnsFieldSecurityOnAndOff()
        {
            using (MainWindow window = new MainWindow())
            {
                window.Click("LoadEntityImage");
                window.ClickCell("EntitiesGridView", 0);
                DataGridView attributes = window.Get<DataGridView>("AttributeGridView");
                // Annual Revenue is switched on and Credit Limit off before saving and publishing.
                attributes.Rows[0].Cells["FieldSecurityColumn"].Value = true;
                attributes.Rows[1].Cells["FieldSecurityColumn"].Value = false;
                window.Click("SaveFieldImage");

                // The attribute grid shows published metadata only.
                window.ClickCell("EntitiesGridView", 0);
                // The starting false, true, false with both edits applied gives true, false,
                // false, so reading it back proves both changes were published.
                Assert.Equal(new object[] { true, false, false }, window.Column("AttributeGridView", "FieldSecurityColumn"));
            }
        }

        [Fact]
        public void LoadRoleAndProfilesListsRolesAndEverySecuredField()
        {
            using (MainWindow window = new MainWindow())
            {
                window.Click("LoadProfileImage");
                ComboBox roles = window.Get<ComboBox>("roleComboBox");
                // The combo box holds Role objects, listed alphabetically by name.
                Assert.Equal(new[] { "Sales Manager", "Salesperson", "System Administrator" }, roles.Items.Cast<Role>().Select(r => r.RoleName));
                // No role is chosen after loading, so the permission tick boxes start cleared.
                Assert.Null(roles.SelectedItem);
                // Row 0 is creditlimit and row 1 is birthdate, the indexes the later tests rely
                // on.
                Assert.Equal(new object[] { "creditlimit", "birthdate" }, window.Column("FieldSecurityGridView", "AttributeLogicalNameColumn"));
            }
        }

        [Fact]
        public void ChoosingARoleShowsItsSavedChoices()
        {
            using (MainWindow window = new MainWindow())
            {
                // The final argument is the read choice, giving Salesperson a saved read on
                // birthdate before anything is loaded.
                window.Configure("Salesperson", "contact", "birthdate", true);
                window.Click("LoadProfileImage");
                window.ChooseRole("Salesperson");
                // The saved tick shows only on row 1, birthdate.
                Assert.Equal(new object[] { false, true }, window.Column("FieldSecurityGridView", "ReadColumn"));
                window.ChooseRole("Sales Manager");
                // Sales Manager has no records, so both rows are cleared rather than keeping the
                // Salesperson tick.
                Assert.Equal(new object[] { false, false }, window.Column("FieldSecurityGridView", "ReadColumn"));
                // A role with choices of its own on other fields does not keep the last role's.
                window.Configure("System Administrator", "account", "creditlimit", true);
                window.ChooseRole("Salesperson");
                window.ChooseRole("System Administrator");
                // Read on creditlimit comes from the new record, and birthdate is cleared even
                // though the grid last showed the Salesperson tick there.
                Assert.Equal(new object[] { true, false }, window.Column("FieldSecurityGridView", "ReadColumn"));
            }
        }

        [Fact]
        public void SaveCreatesAddedRowsAndUpdatesModifiedOnes()
        {
            using (MainWindow window = new MainWindow())
            {
                window.Configure("Salesperson", "contact", "birthdate", true);
                window.Click("LoadProfileImage");
                window.ChooseRole("Salesperson");
                DataGridView fields = window.Get<DataGridView>("FieldSecurityGridView");
                // Row 0, creditlimit, has no record for this role, so it counts as added; row 1,
                // birthdate, has one from the setup, so it counts as modified.
                fields.Rows[0].Cells["ReadColumn"].Value = true;
                fields.Rows[1].Cells["UpdateColumn"].Value = true;
                window.Click("SaveFieldSecurityImage");

                // Only the start of the last message is checked, so text after it may vary.
                Assert.StartsWith("Field Security configuration created successfully for security role : Salesperson.", window.Messages.Last());
                List<Entity> configurations = MainWindow.Records(window.Service, "fs_fieldsecurityconfiguration");
                // Two records result, the new creditlimit one and the updated birthdate one, not a
                // duplicate for birthdate.
                Assert.Equal(2, configurations.Count);
                Entity birthdate = configurations.Single(c => (string)c["fs_attributelogicalname"] == "birthdate");
                // The birthdate record keeps read from the setup, gains update and still has
                // create off.
                Assert.True((bool)birthdate["fs_validforread"] && (bool)birthdate["fs_validforupdate"] && !(bool)birthdate["fs_validforcreate"]);
                // The plug-ins keep the profile's field permissions in step.
                List<Entity> permissions = MainWindow.Records(window.Service, "fieldpermission");
                // Each permission row carries the expected option value for the right that was
                // ticked: read on creditlimit, update on birthdate.
                Assert.Equal(4, permissions.Single(p => (string)p["attributelogicalname"] == "creditlimit").GetAttributeValue<OptionSetValue>("canread").Value);
                Assert.Equal(4, permissions.Single(p => (string)p["attributelogicalname"] == "birthdate").GetAttributeValue<OptionSetValue>("canupdate").Value);
            }
        }

        [Fact]
        public void SaveGivesTheRoleItsProfileAndTeamOnceAndSendsOnlyChangedRows()
        {
            using (MainWindow window = new MainWindow())
            {
                // Without a setup call the role has no records, so the first save must create its
                // profile, team and team link.
                window.Click("LoadProfileImage");
                window.ChooseRole("Salesperson");
                DataGridView fields = window.Get<DataGridView>("FieldSecurityGridView");
                fields.Rows[0].Cells["ReadColumn"].Value = true;
                window.Click("SaveFieldSecurityImage");
                // A tick taken back leaves the row as its snapshot.
                fields.Rows[1].Cells["ReadColumn"].Value = true;
                // Ticking and then clearing returns row 1 to its loaded state, so the second save
                // sends nothing for it.
                fields.Rows[1].Cells["ReadColumn"].Value = false;
                window.Click("SaveFieldSecurityImage");

                // Two saves still leave one configuration and one profile.
                Assert.Single(MainWindow.Records(window.Service, "fs_fieldsecurityconfiguration"));
                Entity profile = Assert.Single(MainWindow.Records(window.Service, "fieldsecurityprofile"));
                Assert.Equal("Field Security Profile for Salesperson", profile["name"]);
                // Other teams may exist, so exactly one team with this name is required.
                Entity team = Assert.Single(MainWindow.Records(window.Service, "team"), t => (string)t["name"] == "Team for Salesperson");
                Entity teamProfile = Assert.Single(MainWindow.Records(window.Service, "teamprofiles"));
                // The team-profile link joins the role's team to its profile.
                Assert.Equal(new object[] { team.Id, profile.Id }, new object[] { teamProfile["teamid"], teamProfile["fieldsecurityprofileid"] });
                // The role's enabled users: Alice, not the disabled Carol.
                Assert.Equal(new[] { Users.Alice }, MainWindow.Members(window.Service, "Team for Salesperson"));

                // A field without a record is created, even after an earlier save.
                fields.Rows[1].Cells["ReadColumn"].Value = true;
                window.Click("SaveFieldSecurityImage");
                // Birthdate now has a record with read on, created alongside the existing
                // creditlimit one.
                Assert.True((bool)Assert.Single(MainWindow.Records(window.Service, "fs_fieldsecurityconfiguration"), c => (string)c["fs_attributelogicalname"] == "birthdate")["fs_validforread"]);
            }
        }

        [Fact]
        public void RefreshReloadsWithNoRoleChosen()
        {
            using (MainWindow window = new MainWindow())
            {
                window.Configure("Salesperson", "contact", "birthdate", true);
                window.Click("LoadProfileImage");
                window.ChooseRole("Salesperson");
                // Refresh reloads with no role chosen, so the saved birthdate tick no longer
                // shows.
                window.Click("RefreshImage");
                Assert.Null(window.Get<ComboBox>("roleComboBox").SelectedItem);
                Assert.Equal(new object[] { false, false }, window.Column("FieldSecurityGridView", "ReadColumn"));
            }
        }

        [Fact]
        public void ContextMenuDeletesTheRightClickedFieldOfTheChosenRole()
        {
            using (MainWindow window = new MainWindow())
            {
                window.Configure("Salesperson", "account", "creditlimit", true);
                window.Configure("Salesperson", "contact", "birthdate", true);
                window.Click("LoadProfileImage");
                window.ChooseRole("Salesperson");
                // OnCellMouseDown is raised with column 1, row 1 and the right button, making
                // birthdate the right-clicked field.
                window.Raise(window.Get<DataGridView>("FieldSecurityGridView"), "OnCellMouseDown",
                    new DataGridViewCellMouseEventArgs(1, 1, 5, 5, new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0)));
                ContextMenuStrip menu = window.Get<ContextMenuStrip>("FieldSecurityContextMenu");
                // The first menu item is clicked, the delete action.
                window.Raise(menu, "OnItemClicked", new ToolStripItemClickedEventArgs(menu.Items[0]));

                // Only birthdate's configuration goes; creditlimit's remains.
                Assert.Equal("creditlimit", Assert.Single(MainWindow.Records(window.Service, "fs_fieldsecurityconfiguration"))["fs_attributelogicalname"]);
                // Its field permission is removed with it.
                Assert.Equal("creditlimit", Assert.Single(MainWindow.Records(window.Service, "fieldpermission"))["attributelogicalname"]);
                // The grid is reloaded: creditlimit stays ticked and birthdate is cleared.
                Assert.Equal(new object[] { true, false }, window.Column("FieldSecurityGridView", "ReadColumn"));
            }
        }

        [Fact]
        public void DeleteProfileDeletesTheRolesConfigurationsAndProfile()
        {
            using (MainWindow window = new MainWindow())
            {
                window.Configure("Salesperson", "contact", "birthdate", true);
                window.Configure("Sales Manager", "contact", "birthdate", true);
                window.Click("LoadProfileImage");
                window.ChooseRole("Salesperson");
                // Both roles have a birthdate record, so the result shows whether only the chosen
                // role's is deleted.
                window.Click("DeleteProfileImage");

                // The Sales Manager configuration survives.
                Assert.Equal("Sales Manager", Assert.Single(MainWindow.Records(window.Service, "fs_fieldsecurityconfiguration"))["fs_securityrolename"]);
                // Only the Salesperson profile is removed.
                Assert.Equal("Field Security Profile for Sales Manager", Assert.Single(MainWindow.Records(window.Service, "fieldsecurityprofile"))["name"]);
                // The surviving profile keeps its single field permission.
                Assert.Single(MainWindow.Records(window.Service, "fieldpermission"));
                // The role selection is cleared after the delete.
                Assert.Null(window.Get<ComboBox>("roleComboBox").SelectedItem);
            }
        }
    }

    /// <summary>
    /// Users of the stand-in's data file.
    /// </summary>
    internal static class Users
    {
        /// <summary>
        /// The one enabled user expected in the Salesperson team; the disabled user is left out of
        /// that membership.
        /// </summary>
        internal static readonly Guid Alice = new Guid("30000000-0000-0000-0000-000000000002");
        internal static readonly Guid Bob = new Guid("30000000-0000-0000-0000-000000000003");
    }
}

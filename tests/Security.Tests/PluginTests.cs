/*
 * Runs the field security plug-ins through a live organization connection and checks the records
 * they leave behind. Each test sets up with CrmHelper, sends ordinary service calls such as
 * Create, Associate or Execute, then reads records back through MainWindow.Records and
 * MainWindow.Members. The field permission tests start from ConfigureCreditLimit, which sets up
 * the profile for a role and adds one credit limit field to it. The companion team tests configure
 * the Sales Manager profile, then grant or remove the role or a team membership. Audits reads the
 * audit records that show how a plug-in run ended.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Tooling.Connector;
using FieldSecurity.DataClasses;
using FieldSecurity.Helper;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The seven plug-ins, run by the stand-in organization on the messages they are registered on.
    /// </summary>
    public class PluginTests
    {
        #region Fields

        /// <summary>
        /// Role granted and removed in the companion team tests; the assertions expect its holders
        /// in the team named Team for Sales Manager.
        /// </summary>
        private static readonly EntityReference SalesManager = new EntityReference("role", new Guid("20000000-0000-0000-0000-000000000003"));
        /// <summary>
        /// Team whose role grants and membership changes must carry over to the companion team; the
        /// role tests expect Bob to be one of its members.
        /// </summary>
        private static readonly Guid SalesTeam = new Guid("40000000-0000-0000-0000-000000000001");
        /// <summary>
        /// xUnit builds a new instance for each test, so each test opens its own client from the
        /// CRM connection string in the configuration file.
        /// </summary>
        private readonly CrmServiceClient _service = new CrmServiceClient(ConfigurationManager.ConnectionStrings["CRM"].ConnectionString);

        #endregion

        #region Tests

        [Fact]
        public void PostCreateAddsTheFieldPermissionToTheRolesProfile()
        {
            this.ConfigureCreditLimit();
            Entity permission = Assert.Single(MainWindow.Records(this._service, "fieldpermission"));
            // The permission must point at the only field security profile, which is the one
            // ConfigureCreditLimit set up.
            Assert.Equal(MainWindow.Records(this._service, "fieldsecurityprofile").Single().Id, permission.GetAttributeValue<EntityReference>("fieldsecurityprofileid").Id);
            // ConfigureCreditLimit sets read and update and leaves create unset, so the values for
            // read, create and update are 4, 0, 4.
            Assert.Equal(new[] { 4, 0, 4 }, new[] { "canread", "cancreate", "canupdate" }.Select(a => permission.GetAttributeValue<OptionSetValue>(a).Value));
        }

        [Fact]
        public void PostUpdateChangesTheFieldPermission()
        {
            FieldSecurityConfiguration field = this.ConfigureCreditLimit();
            field.ValidForRead = false;
            field.ValidForCreate = true;
            CrmHelper.UpdateFieldSecurityProfile(this._service, field);
            // Assert.Single shows that the update rewrote the existing permission instead of
            // adding a second one.
            Entity permission = Assert.Single(MainWindow.Records(this._service, "fieldpermission"));
            // Read is now off and create on, so the expected values turn from 4, 0, 4 to 0, 4, 4.
            Assert.Equal(new[] { 0, 4, 4 }, new[] { "canread", "cancreate", "canupdate" }.Select(a => permission.GetAttributeValue<OptionSetValue>(a).Value));
        }

        [Fact]
        public void PostDeleteRemovesTheFieldPermission()
        {
            FieldSecurityConfiguration field = this.ConfigureCreditLimit();
            CrmHelper.DeletedFieldSecurityProfile(this._service, field);
            Assert.Empty(MainWindow.Records(this._service, "fieldpermission"));
        }

        [Fact]
        public void AssociateRoleAddsTheUserOrTheTeamsMembersToTheCompanionTeam()
        {
            CrmHelper.ConfigureProfileForRole(this._service, "Sales Manager");
            // Alice gets the role directly, so she alone joins the companion team.
            this._service.Associate("systemuser", Users.Alice, new Relationship("systemuserroles_association"), new EntityReferenceCollection { SalesManager });
            Assert.Equal(new[] { Users.Alice }, MainWindow.Members(this._service, "Team for Sales Manager"));
            // Giving the role to the Sales Team adds its members, so Bob joins after Alice;
            // Assert.Equal also checks this order.
            this._service.Associate("team", SalesTeam, new Relationship("teamroles_association"), new EntityReferenceCollection { SalesManager });
            Assert.Equal(new[] { Users.Alice, Users.Bob }, MainWindow.Members(this._service, "Team for Sales Manager"));
        }

        [Fact]
        public void DisAssociateRoleRemovesTheUserUnlessATeamStillGivesTheRole()
        {
            CrmHelper.ConfigureProfileForRole(this._service, "Sales Manager");
            EntityReferenceCollection role = new EntityReferenceCollection { SalesManager };
            Relationship userRoles = new Relationship("systemuserroles_association");
            this._service.Associate("systemuser", Users.Alice, userRoles, role);
            this._service.Associate("systemuser", Users.Bob, userRoles, role);
            // Both users lose their direct grant, but only Alice has no other source for the role.
            this._service.Disassociate("systemuser", Users.Alice, userRoles, role);
            this._service.Disassociate("systemuser", Users.Bob, userRoles, role);
            // Bob still holds the role through the Sales Team.
            Assert.Equal(new[] { Users.Bob }, MainWindow.Members(this._service, "Team for Sales Manager"));
        }

        [Fact]
        public void AssociateDissociateMembersToTeamKeepsTheCompanionTeamInStep()
        {
            CrmHelper.ConfigureProfileForRole(this._service, "Sales Manager");
            Relationship membership = new Relationship("teammembership_association");
            // Membership is added from the team side and removed from the user side, so both
            // directions of the relationship reach the plug-ins.
            this._service.Associate("team", SalesTeam, membership, new EntityReferenceCollection { new EntityReference("systemuser", Users.Alice) });
            Assert.Equal(new[] { Users.Alice }, MainWindow.Members(this._service, "Team for Sales Manager"));
            this._service.Disassociate("systemuser", Users.Alice, membership, new EntityReferenceCollection { new EntityReference("team", SalesTeam) });
            Assert.Empty(MainWindow.Members(this._service, "Team for Sales Manager"));
        }

        [Fact]
        public void PostAddRemoveTeamMembersKeepsTheCompanionTeamInStep()
        {
            CrmHelper.ConfigureProfileForRole(this._service, "Sales Manager");
            // The same membership change as the Associate test, sent here as team member requests
            // instead.
            this._service.Execute(new AddMembersTeamRequest { TeamId = SalesTeam, MemberIds = new[] { Users.Alice } });
            Assert.Equal(new[] { Users.Alice }, MainWindow.Members(this._service, "Team for Sales Manager"));
            this._service.Execute(new RemoveMembersTeamRequest { TeamId = SalesTeam, MemberIds = new[] { Users.Alice } });
            Assert.Empty(MainWindow.Members(this._service, "Team for Sales Manager"));
        }

        [Fact]
        public void EveryEnabledUserOfARoleJoinsItsCompanionTeamPastTheFirstFifty()
        {
            // Sixty users is more than a page of fifty, so the count shows that role holders past
            // the first page are added too.
            for (int i = 0; i < 60; i++)
            {
                Entity user = new Entity("systemuser");
                user["isdisabled"] = false;
                Entity userRole = new Entity("systemuserroles");
                userRole["systemuserid"] = this._service.Create(user);
                userRole["roleid"] = SalesManager.Id;
                this._service.Create(userRole);
            }
            // The profile is configured after the users already hold the role, so they must be
            // picked up at configuration time; the count expects exactly the 60 users made here.
            CrmHelper.ConfigureProfileForRole(this._service, "Sales Manager");
            Assert.Equal(60, MainWindow.Members(this._service, "Team for Sales Manager").Count);
        }

        [Fact]
        public void ARoleWithoutProfileOrCompanionTeamIsSkipped()
        {
            this._service.Execute(new AddMembersTeamRequest { TeamId = SalesTeam, MemberIds = new[] { Users.Alice } });
            // The profile is created by name only, without ConfigureProfileForRole, so the role
            // has no companion team.
            Entity profile = new Entity("fieldsecurityprofile");
            profile["name"] = "Field Security Profile for Sales Manager";
            this._service.Create(profile);
            this._service.Associate("systemuser", Users.Alice, new Relationship("systemuserroles_association"), new EntityReferenceCollection { SalesManager });
            // Alice must stay in the Sales Team only; the teamid values are boxed Guids, so the
            // expected value is an object array.
            Assert.Equal(new object[] { SalesTeam }, MainWindow.Records(this._service, "teammembership").Where(m => (Guid)m["systemuserid"] == Users.Alice).Select(m => m["teamid"]));
            // No audit may carry the status 2 that the failure test looks for.
            Assert.DoesNotContain(Audits(this._service), a => a.GetAttributeValue<OptionSetValue>("fs_operationstatus").Value == 2);
        }

        [Fact]
        public void AFailureInsideAPluginIsAuditedAndReachesTheCaller()
        {
            FieldSecurityConfiguration field = this.ConfigureCreditLimit();
            // The profile already holds a field permission for this field.
            Assert.Throws<FaultException<OrganizationServiceFault>>(() => CrmHelper.AddFieldSecurityProfile(this._service, field));
            Entity failure = Assert.Single(Audits(this._service), a => a.GetAttributeValue<OptionSetValue>("fs_operationstatus").Value == 2);
            Assert.Contains("already exists", failure.GetAttributeValue<string>("fs_errormessage"));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Configures the Salesperson profile, then adds the credit limit field with read and
        /// update allowed, and returns the field so a test can change or delete it.
        /// </summary>
        private FieldSecurityConfiguration ConfigureCreditLimit()
        {
            FieldSecurityConfiguration field = new FieldSecurityConfiguration
            {
                AttributeDisplayName = "Credit Limit",
                AttributeLogicalName = "creditlimit",
                EntityDisplayName = "Account",
                EntityLogicalName = "account",
                SecurityRole = "Salesperson",
                ValidForRead = true,
                ValidForUpdate = true
            };
            CrmHelper.ConfigureProfileForRole(this._service, field.SecurityRole);
            CrmHelper.AddFieldSecurityProfile(this._service, field);
            return field;
        }

        /// <summary>
        /// Lists every fs_fieldsecurityaudit record through the same MainWindow.Records call the
        /// tests use.
        /// </summary>
        private static List<Entity> Audits(IOrganizationService service)
        {
            return MainWindow.Records(service, "fs_fieldsecurityaudit");
        }

        #endregion
    }
}

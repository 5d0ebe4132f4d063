// Example: does what a CRM user does to set the plug-ins going, on the stand-in organization of
// stubs/, and prints what came of each step.
using System;
using System.Linq;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Xrm.Tooling.Connector;
using FieldSecurity.DataClasses;
using FieldSecurity.Helper;

namespace Plugins.Example
{
    /// <summary>
    /// Configures field security for the role Salesperson with the program's own CrmHelper, then
    /// changes who holds the role; after each step it prints the field permissions of the role's
    /// profile, the members of its companion team and the audit records written.
    /// </summary>
    internal static class Program
    {
        #region Fields

        /// <summary>
        /// ConfigureProfileForRole looks roles up by this exact name, and Print builds the profile
        /// and team names it filters on from it.
        /// </summary>
        private const string RoleName = "Salesperson";
        /// <summary>
        /// Fixed record ids; Associate, Disassociate and the team requests below pass them through
        /// as given, without looking the records up first.
        /// </summary>
        private static readonly EntityReference Salesperson = new EntityReference("role", new Guid("20000000-0000-0000-0000-000000000002"));
        private static readonly EntityReference Sam = new EntityReference("systemuser", new Guid("30000000-0000-0000-0000-000000000001"));
        private static readonly EntityReference SalesTeam = new EntityReference("team", new Guid("40000000-0000-0000-0000-000000000001"));
        /// <summary>
        /// How many audit records earlier Print calls have already shown, so that each call lists
        /// only those written since.
        /// </summary>
        private static int _auditsShown;

        #endregion

        #region Implementation

        /// <summary>
        /// Each step is followed by Print, so the output shows what that step alone changed; the
        /// steps depend on one another, as the configuration record is updated and deleted only
        /// after it is created.
        /// </summary>
        private static void Main()
        {
            // This project's CrmServiceClient needs only a Url key to load a fresh organization
            // from Organization.xml; without one the client stays not ready.
            CrmServiceClient service = new CrmServiceClient("AuthType=AD;Url=http://localhost/FieldSecurity");

            // Runs first so that the profile and the team exist, and the role's current users are
            // in the team, before any configuration record is written.
            CrmHelper.ConfigureProfileForRole(service, RoleName);
            Print(service, "Salesperson given its field security profile and companion team");
            FieldSecurityConfiguration field = new FieldSecurityConfiguration
            {
                AttributeDisplayName = "Credit Limit",
                AttributeLogicalName = "creditlimit",
                EntityDisplayName = "Account",
                EntityLogicalName = "account",
                SecurityRole = RoleName,
                ValidForRead = true
            };
            // Creating the record runs any plug-in steps registered for Create of
            // fs_fieldsecurityconfiguration, so their effects show in the next Print.
            CrmHelper.AddFieldSecurityProfile(service, field);
            Print(service, "Configuration created: Salesperson may read Account.Credit Limit");
            // The same object still identifies the record by role, entity and attribute;
            // UpdateFieldSecurityProfile rewrites all three flags of each match, so read stays
            // true and create stays false.
            field.ValidForUpdate = true;
            CrmHelper.UpdateFieldSecurityProfile(service, field);
            Print(service, "Configuration updated: Salesperson may read and update Account.Credit Limit");
            // Deletes every configuration record that matches the role, entity and attribute.
            CrmHelper.DeletedFieldSecurityProfile(service, field);
            Print(service, "Configuration deleted");

            // One single-role collection serves both calls, so the Disassociate removes exactly
            // the link that the Associate made.
            EntityReferenceCollection role = new EntityReferenceCollection { Salesperson };
            service.Associate(Sam.LogicalName, Sam.Id, new Relationship("systemuserroles_association"), role);
            Print(service, "Sam Admin given the role Salesperson");
            service.Disassociate(Sam.LogicalName, Sam.Id, new Relationship("systemuserroles_association"), role);
            Print(service, "The role Salesperson taken from Sam Admin");
            // Gives the role to a team rather than to a user, through teamroles_association.
            service.Associate(SalesTeam.LogicalName, SalesTeam.Id, new Relationship("teamroles_association"), role);
            Print(service, "Sales Team given the role Salesperson");

            // Membership changes here through two routes: AddMembers and RemoveMembers, then
            // Associate and Disassociate on teammembership_association; both write the same
            // intersect records but run the steps of different messages.
            service.Execute(new AddMembersTeamRequest { TeamId = SalesTeam.Id, MemberIds = new[] { Sam.Id } });
            Print(service, "Sam Admin added to Sales Team (AddMembers)");
            service.Execute(new RemoveMembersTeamRequest { TeamId = SalesTeam.Id, MemberIds = new[] { Sam.Id } });
            Print(service, "Sam Admin removed from Sales Team (RemoveMembers)");
            EntityReferenceCollection sam = new EntityReferenceCollection { Sam };
            service.Associate(SalesTeam.LogicalName, SalesTeam.Id, new Relationship("teammembership_association"), sam);
            Print(service, "Sam Admin associated with Sales Team (teammembership_association)");
            service.Disassociate(SalesTeam.LogicalName, SalesTeam.Id, new Relationship("teammembership_association"), sam);
            Print(service, "Sam Admin disassociated from Sales Team (teammembership_association)");
        }

        /// <summary>
        /// Prints the step name, the field permissions of the role's profile, the members of its
        /// companion team, and only the audit records written since the previous call.
        /// </summary>
        private static void Print(IOrganizationService service, string step)
        {
            Console.WriteLine("== " + step);

            QueryExpression permissions = new QueryExpression("fieldpermission") { ColumnSet = new ColumnSet(true) };
            // Keeps the permissions whose profile has this name, which has to equal the name
            // ConfigureProfileForRole formats from PluginResource.FieldSecurityProfileName, or
            // nothing prints.
            permissions.AddLink("fieldsecurityprofile", "fieldsecurityprofileid", "fieldsecurityprofileid")
                .LinkCriteria.AddCondition("name", ConditionOperator.Equal, "Field Security Profile for " + RoleName);
            foreach (Entity permission in service.RetrieveMultiple(permissions).Entities)
            {
                Console.WriteLine("   field permission: {0}.{1}: read {2}, create {3}, update {4}", permission["entityname"], permission["attributelogicalname"],
                    IsAllowed(permission, "canread"), IsAllowed(permission, "cancreate"), IsAllowed(permission, "canupdate"));
            }

            QueryExpression members = new QueryExpression("systemuser") { ColumnSet = new ColumnSet("fullname") };
            // Two joins, from user to teammembership and from teammembership to team, keep the
            // users of the team named after the role.
            members.AddLink("teammembership", "systemuserid", "systemuserid").AddLink("team", "teamid", "teamid")
                .LinkCriteria.AddCondition("name", ConditionOperator.Equal, "Team for " + RoleName);
            Console.WriteLine("   companion team members: {0}", string.Join(", ", service.RetrieveMultiple(members).Entities.Select(u => u["fullname"])));

            Entity[] audits = service.RetrieveMultiple(new QueryExpression("fs_fieldsecurityaudit") { ColumnSet = new ColumnSet(true) }).Entities.ToArray();
            // The query has no order, so this relies on audits coming back in the order they were
            // written and on none being removed since the last call.
            foreach (Entity audit in audits.Skip(_auditsShown))
            {
                // Option value 1 prints as success; any other value prints as failure with the
                // stored error message.
                bool succeeded = audit.GetAttributeValue<OptionSetValue>("fs_operationstatus").Value == 1;
                Console.WriteLine("   audit: {0}: {1}", audit["fs_name"], succeeded ? "success" : "failure, " + audit["fs_errormessage"]);
            }
            _auditsShown = audits.Length;
        }

        private static string IsAllowed(Entity permission, string attributeName)
        {
            // Only option value 4 prints as yes; the attribute must be present, because a missing
            // one gives null and Value then throws.
            return permission.GetAttributeValue<OptionSetValue>(attributeName).Value == 4 ? "yes" : "no";
        }

        #endregion
    }
}

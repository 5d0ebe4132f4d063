using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Plugins
{
    /// <summary>
    /// This plugin will add or remove a member from team based on a team id
    /// </summary>
    public class PostAddRemoveTeamMembers : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            IOrganizationServiceFactory objFactory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            IPluginExecutionContext context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var service = objFactory.CreateOrganizationService(context.UserId);
            // CRM names these messages AddMembers and RemoveMembers, so case is ignored here as in
            // the checks further down.
            if (!context.MessageName.Equals("addmembers", StringComparison.OrdinalIgnoreCase) && !context.MessageName.Equals("removemembers", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            try
            {
                if (context.InputParameters.ContainsKey("TeamId") && context.InputParameters.ContainsKey("MemberIds"))
                {
                    Guid teamId = (Guid)context.InputParameters["TeamId"];
                    // MemberIds is cast directly, so any other type throws, and the catch below
                    // audits and rethrows it.
                    Guid[] userIds = (Guid[])context.InputParameters["MemberIds"];
                    var team = service.Retrieve("team", teamId, new ColumnSet("name"));
                    // Teams whose name contains this marker are skipped, so adding or removing
                    // members on a companion team does not trigger this work again. A team with no
                    // name would throw here.
                    if (team.GetAttributeValue<string>("name").Contains("FieldSecurityConfigurator"))
                    {
                        return;
                    }
                    //Get all roles attached in team
                    var roles = PluginHelper.GetRolesForTeam(teamId, service);
                    // This runs for each role whose profile and companion team both exist.
                    foreach (var role in roles.Entities)
                    {
                        //Get security profile attached with roles
                        Guid securityProfileId = PluginHelper.GetFieldSecurityProfile(string.Format(PluginResource.FieldSecurityProfileName, role.GetAttributeValue<string>("name")), service);
                        if (securityProfileId != Guid.Empty)
                        {
                            //Add the user to teams which is having a security profile
                            //Because pulling security permits the user to acquire role permissions
                            Guid roleTeamId = PluginHelper.GetTeam(string.Format(PluginResource.TeamName, role.GetAttributeValue<string>("name")), service);
                            if (roleTeamId != Guid.Empty)
                            {
                                if (context.MessageName.Equals("addmembers", StringComparison.OrdinalIgnoreCase))
                                {
                                    AddMembersTeamRequest request = new AddMembersTeamRequest()
                                    {
                                        MemberIds = userIds,
                                        TeamId = roleTeamId
                                    };
                                    service.Execute(request);
                                }
                                else if (context.MessageName.Equals("removemembers", StringComparison.OrdinalIgnoreCase))
                                {
                                    //Remove user only in case if the user is not having the role
                                    //Like,
                                    //1. User is having Role A is in a Team A, which has Field Security Profile attached with it
                                    //2. User is having Role B is in a Team B, which has Field Security Profile attached with it also
                                    //Secnario is user B has role A but not having Role B. User is only removed from team A but not from Team B
                                    List<Guid> users = new List<Guid>();
                                    foreach (var user in userIds)
                                    {
                                        // When members are removed, each user is rechecked; anyone
                                        // who still holds the role another way stays on the
                                        // companion team.
                                        if (!PluginHelper.CheckIfUserIsHavingRole(user, role.Id, service))
                                        {
                                            users.Add(user);
                                        }
                                    }
                                    if (users.Count > 0)
                                    {
                                        RemoveMembersTeamRequest request = new RemoveMembersTeamRequest()
                                        {
                                            MemberIds = users.ToArray(),
                                            TeamId = roleTeamId
                                        };
                                        service.Execute(request);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are audited and rethrown, so the membership change fails with them.
                var message = ex.InnerException == null ? ex.Message : ex.InnerException.Message;
                PluginHelper.CreateFieldSecurityAuditEntity("Operation end for Field Security Plugin : Adding/ Removing members to team", message, service);
                throw;
            }
        }
    }
}

/*
 * Runs on the Disassociate message and undoes the team membership that role association grants,
 * for the same two configured role relationships. For each role in RelatedEntities it resolves the
 * role name, formats the team name and looks the team up. It then removes either the target user
 * or the target team's members from that team with RemoveMembersTeamRequest. Before removal, each
 * user is passed with the removed role's id to PluginHelper.CheckIfUserIsHavingRole, and users for
 * whom it returns true stay on the team. Audit records mark the start once and the end once per
 * role; a failing role is audited with its message and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using System.ServiceModel;

namespace Plugins
{
    /// <summary>
    /// Update teams on Disassociate of role to user/team
    /// </summary>
    public class DisAssociateRole : IPlugin
    {
        /// <summary>
        /// Main entry point for he business logic that the plug-in is to execute.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        public void Execute(IServiceProvider serviceProvider)
        {
            IOrganizationServiceFactory fac = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            IPluginExecutionContext pluginExecContext = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            // Team removals and audit records run under the identity of the user in the execution
            // context.
            IOrganizationService organizationService = fac.CreateOrganizationService(pluginExecContext.UserId);            
            EntityReferenceCollection relatedEntities = null;
            // Check if the associating message is fired.
            if (pluginExecContext.MessageName.Equals("Disassociate"))
            {
                if (pluginExecContext.InputParameters.ContainsKey("Relationship"))
                {
                    Relationship entityRelationship = (Relationship)pluginExecContext.InputParameters["Relationship"];
                    // Any other relationship returns before anything is audited or changed.
                    if (!entityRelationship.SchemaName.Equals(PluginResource.UserRoleRelationshipName) && !entityRelationship.SchemaName.Equals(PluginResource.TeamRoleRelationshipName))
                    {
                        return;
                    }
                    // Written once, ahead of the Target and RelatedEntities checks, so a missing
                    // or empty RelatedEntities leaves a start entry with no end entry.
                    PluginHelper.CreateFieldSecurityAuditEntity("Operation start for Field Security Plugin : Disassociate roles to user/ teams", string.Empty, organizationService);
                    if (pluginExecContext.InputParameters.ContainsKey("Target") && pluginExecContext.InputParameters["Target"] is EntityReference)
                    {
                        EntityReference entityTarget = (EntityReference)pluginExecContext.InputParameters["Target"];
                        if (pluginExecContext.InputParameters.ContainsKey("RelatedEntities") && pluginExecContext.InputParameters["RelatedEntities"] is EntityReferenceCollection)                                                                                        
                        {
                            relatedEntities = pluginExecContext.InputParameters["RelatedEntities"] as EntityReferenceCollection;
                            foreach (var role in relatedEntities)
                            {
                                string teamName = string.Empty;
                                try
                                {
                                    // Processing for each role for Update/ Adding/ deleting/ creating teams
                                    var roleName = PluginHelper.GetRoleName(role.Id, organizationService);
                                    // Built exactly as in the association plugin, so both plugins
                                    // address the same team for a given role name.
                                    teamName = String.Format(PluginResource.TeamName, roleName);                                    
                                    // Get Team for the role
                                    Guid teamId = PluginHelper.GetTeam(teamName, organizationService);                                    
                                    // If Team is available, process further
                                    if (teamId != Guid.Empty)
                                    {
                                        // Removing user from teams if Target is user 
                                        if (entityTarget.LogicalName.Equals("systemuser"))
                                        {                                                                                        
                                            // Do not remove user if he is having other roles
                                            if (!PluginHelper.CheckIfUserIsHavingRole(entityTarget.Id, role.Id, organizationService))
                                            {
                                                // Reached only when the check returns false for this
                                                // user and role; the request removes just the target
                                                // user.
                                                RemoveMembersTeamRequest teamRequest = new RemoveMembersTeamRequest { TeamId = teamId, MemberIds = new[] { entityTarget.Id } };
                                                organizationService.Execute(teamRequest);
                                                PluginHelper.CreateFieldSecurityAuditEntity(String.Format("Removing user with Id : {0} from team : {1}", entityTarget.Id, teamName), string.Empty, organizationService);
                                            }
                                            
                                        }
                                            // Removing user(s) from teams if Target is team
                                        else if (entityTarget.LogicalName.Equals("team"))
                                        {
                                            // The members of the target team are checked one by
                                            // one, since one member may keep the role's team while
                                            // another leaves it.
                                            Guid[] usersOfTeam = PluginHelper.GetMembersOfTeam(entityTarget.Id, organizationService);                                                                                        
                                            if (usersOfTeam != null)
                                            {                                                
                                                // Collects only the members to remove; the check is
                                                // called once per member.
                                                List<Guid> UserGuidsToDeleteFromTeam = new List<Guid>();
                                                foreach (Guid userId in usersOfTeam)
                                                {
                                                    // Do not remove user if he is having other roles
                                                    if (!PluginHelper.CheckIfUserIsHavingRole(userId, role.Id, organizationService))
                                                    {
                                                        UserGuidsToDeleteFromTeam.Add(userId);
                                                    }
                                                }
                                                // Skips the service call and the audit entry when
                                                // every member is kept. For example, a team of three
                                                // where all pass the check sends nothing, while one
                                                // kept member gives a request with two ids.
                                                if (UserGuidsToDeleteFromTeam.Count > 0)
                                                {
                                                    RemoveMembersTeamRequest teamRequest = new RemoveMembersTeamRequest { TeamId = teamId, MemberIds = UserGuidsToDeleteFromTeam.ToArray() };
                                                    organizationService.Execute(teamRequest);
                                                    // Lists only the removed ids, comma-separated, not
                                                    // the whole team.
                                                    PluginHelper.CreateFieldSecurityAuditEntity(String.Format("Removing user(s) with Id : {0} from team : {1}", String.Join(",",UserGuidsToDeleteFromTeam), teamName), string.Empty, organizationService);
                                                }
                                            }                                            
                                        }
                                    }                                    
                                    // Each role is wrapped in its own try, so a failure on a role
                                    // is audited before it is rethrown.
                                    PluginHelper.CreateFieldSecurityAuditEntity("Operation end for Field Security Plugin : Disassociate roles to user/ teams", string.Empty, organizationService);
                                }
                                catch (FaultException<OrganizationServiceFault> ex)
                                {
                                    // Failures are audited and rethrown, so the caller learns that
                                    // users may still be on the role's team.
                                    var message = ex.InnerException == null ? ex.Message : ex.InnerException.Message;
                                    // The end entry carries the error text as its second argument,
                                    // where successful roles pass string.Empty.
                                    PluginHelper.CreateFieldSecurityAuditEntity("Operation end for Field Security Plugin : Disassociate roles to user/ teams", message, organizationService);
                                    throw;
                                }
                                catch (Exception ex)
                                {
                                    // Same handling as the fault branch: the inner message is
                                    // preferred, then throw; rethrows with the original stack
                                    // trace.
                                    var message = ex.InnerException == null ? ex.Message : ex.InnerException.Message;
                                    PluginHelper.CreateFieldSecurityAuditEntity("Operation end for Field Security Plugin : Disassociate roles to user/ teams", message, organizationService);
                                    throw;
                                }
                            }

                        }
                    }
                }
            }
        }
    }
}

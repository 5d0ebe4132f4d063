/*
 * Runs on the Associate message and, for associations on either of two configured role
 * relationships, puts users onto a team whose name is built from each associated role's name. For
 * every role in RelatedEntities it resolves the role name, formats a team name from it and looks
 * that team up. It then adds either the target user or all members of the target team to that team
 * through AddMembersTeamRequest. Audit records are written through
 * PluginHelper.CreateFieldSecurityAuditEntity: one start entry per message, then one end entry per
 * role, which carries the error text when a role fails. Any exception is rethrown after auditing,
 * so later roles in the loop are not reached.
 */
using System;
using System.Linq;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using System.ServiceModel;

namespace Plugins
{
    /// <summary>
    /// Add new users to teams for Field Profile configuration
    /// </summary>
    public class AssociateRole : IPlugin
    {
        /// <summary>
        /// Main entry point for he business logic that the plug-in is to execute.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        public void Execute(IServiceProvider serviceProvider)
        {
            IOrganizationServiceFactory fac = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            IPluginExecutionContext pluginExecContext = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            // The service acts as the user in the execution context, so team changes and audit
            // records are made with that user's privileges.
            IOrganizationService organizationService = fac.CreateOrganizationService(pluginExecContext.UserId);            
            EntityReferenceCollection relatedEntities = null;
            // Check if the associating message is fired.
            if (pluginExecContext.MessageName.Equals("Associate"))
            {
                if (pluginExecContext.InputParameters.ContainsKey("Relationship"))
                {
                    Relationship entityRelationship = (Relationship)pluginExecContext.InputParameters["Relationship"];
                    // Associations on any other relationship return here before any audit record
                    // is written, so the plugin does nothing for them.
                    if (!entityRelationship.SchemaName.Equals(PluginResource.UserRoleRelationshipName) && !entityRelationship.SchemaName.Equals(PluginResource.TeamRoleRelationshipName))
                    {
                        return;
                    }
                    // Written once per message, before Target and RelatedEntities are checked; if
                    // either is missing or RelatedEntities is empty, no end entry follows.
                    PluginHelper.CreateFieldSecurityAuditEntity("Operation start for Field Security Plugin : Associate roles to user/ teams", string.Empty, organizationService);
                    if (pluginExecContext.InputParameters.ContainsKey("Target") && pluginExecContext.InputParameters["Target"] is EntityReference)
                    {
                        EntityReference entityTarget = (EntityReference)pluginExecContext.InputParameters["Target"];
                        if (pluginExecContext.InputParameters.ContainsKey("RelatedEntities") && pluginExecContext.InputParameters["RelatedEntities"] is EntityReferenceCollection)                                                                                        
                        {
                            relatedEntities = pluginExecContext.InputParameters["RelatedEntities"] as EntityReferenceCollection;
                            string teamName = string.Empty;
                            // Roles are handled in collection order; once one role throws, the
                            // loop stops and later roles get no team change and no end entry.
                            foreach (var role in relatedEntities)
                            {
                                try
                                {
                                    // Processing for each role for Update/ Adding/ deleting/ creating teams
                                    var roleName = PluginHelper.GetRoleName(role.Id, organizationService);
                                    // The role name is the only format argument, so roles that
                                    // share a name map to the same team.
                                    teamName = String.Format(PluginResource.TeamName, roleName);
                                    // Get Team for the role
                                    Guid teamId = PluginHelper.GetTeam(teamName, organizationService);
                                    // Guid.Empty from GetTeam is treated as no matching team: the
                                    // role is skipped without a membership change, but its end
                                    // entry is still written.
                                    if (teamId != Guid.Empty)
                                    {
                                        // Adding user to teams if Target is user 
                                        if (entityTarget.LogicalName.Equals("systemuser"))
                                        {
                                            // Adding User to Team for Target user 
                                            AddMembersTeamRequest teamRequest = new AddMembersTeamRequest { TeamId = teamId, MemberIds = new[] { entityTarget.Id } };
                                            // A single-member request; MemberIds holds only the
                                            // target user's id.
                                            organizationService.Execute(teamRequest);
                                            PluginHelper.CreateFieldSecurityAuditEntity(String.Format("Adding user with Id : {0} to team : {1}", entityTarget.Id,teamName) , string.Empty, organizationService);
                                        }
                                            // Adding user(s) to teams if Target is team
                                        else if (entityTarget.LogicalName.Equals("team"))
                                        {
                                            // For a team target, the target team's members are
                                            // copied into the role's team, not the target team
                                            // itself; a null result skips both the add and its
                                            // audit entry.
                                            Guid[] usersOfTeam = PluginHelper.GetMembersOfTeam(entityTarget.Id, organizationService);
                                            if (usersOfTeam != null)
                                            {
                                                AddMembersTeamRequest teamRequest = new AddMembersTeamRequest { TeamId = teamId, MemberIds = usersOfTeam };
                                                organizationService.Execute(teamRequest);
                                                // String.Join lists the ids comma-separated, so
                                                // members a and b give "Adding user(s) with Id : a,b
                                                // to team : " followed by the team name.
                                                PluginHelper.CreateFieldSecurityAuditEntity(String.Format("Adding user(s) with Id : {0} to team : {1}", String.Join(",", usersOfTeam), teamName), string.Empty, organizationService);
                                            }
                                        }
                                    }

                                    // Each role gets its own end entry; failures are audited and
                                    // rethrown, so the association fails with them.
                                    PluginHelper.CreateFieldSecurityAuditEntity("Operation end for Field Security Plugin : Associate roles to user/ teams", string.Empty, organizationService);
                                }
                                catch (FaultException<OrganizationServiceFault> ex)
                                {
                                    // The inner exception's message is preferred when present, so
                                    // the audit shows the underlying cause rather than the
                                    // wrapper's text.
                                    var message = ex.InnerException == null ? ex.Message : ex.InnerException.Message;
                                    PluginHelper.CreateFieldSecurityAuditEntity("Operation end for Field Security Plugin : Associate roles to user/ teams", message, organizationService);
                                    // throw; keeps the original stack trace. The first catch takes
                                    // service faults and the second takes everything else, and
                                    // both handle them the same way.
                                    throw;
                                }
                                catch (Exception ex)
                                {
                                    var message = ex.InnerException == null ? ex.Message : ex.InnerException.Message;
                                    PluginHelper.CreateFieldSecurityAuditEntity("Operation end for Field Security Plugin : Associate roles to user/ teams", message, organizationService);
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

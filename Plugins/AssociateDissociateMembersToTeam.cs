using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace Plugins
{

    /// <summary>
    /// This plugin will create an audit entity
    /// </summary>
    public class AssociateDissociateMembersToTeam : IPlugin
    {
        /// <summary>
        /// The service runs as the calling user, so every lookup and team change uses that user's
        /// privileges.
        /// </summary>
        public void Execute(IServiceProvider serviceProvider)
        {
            IOrganizationServiceFactory objFactory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            IPluginExecutionContext context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var service = objFactory.CreateOrganizationService(context.UserId);
            EntityReferenceCollection relatedEntities = null;
            EntityReference target = null;
            try
            {
                if (context.InputParameters.ContainsKey("Relationship"))
                {
                    var relation = (Relationship)context.InputParameters["Relationship"];
                    // Only the team-membership relationship is handled; any other relationship
                    // exits before an audit record is written.
                    if (!relation.SchemaName.Equals(PluginResource.TeamMemberRelationshipName))
                    {
                        return;
                    }
                    PluginHelper.CreateFieldSecurityAuditEntity("Operation start for Field Security Plugin : Associating/ Disassociating members from team", string.Empty, service);
                    // If the parameters are not in the expected shapes, only the start audit
                    // record is written.
                    if (context.InputParameters.ContainsKey("Target") && context.InputParameters["Target"] is EntityReference
                        && context.InputParameters.ContainsKey("RelatedEntities") && context.InputParameters["RelatedEntities"] is EntityReferenceCollection)
                    {
                        target = (EntityReference)context.InputParameters["Target"];
                        relatedEntities = (EntityReferenceCollection)context.InputParameters["RelatedEntities"];

                        // The relationship can be fired from either side, so either a team or a
                        // user may be the target.
                        if (target.LogicalName.Equals("team"))
                        {
                            HandleScenarioWhenTargetIsTeam(target, relatedEntities, service, context);
                        }
                        else if (target.LogicalName.Equals("systemuser"))
                        {
                            HandleScenarioWhenTargetIsUser(target, relatedEntities, service, context);
                        }
                        PluginHelper.CreateFieldSecurityAuditEntity("Operation End for Field Security Plugin : Associating/ Disassociating members from team", string.Empty, service);
                    }
                }
            }
            catch (FaultException<OrganizationServiceFault> ex)
            {
                // Errors are recorded as a failure audit entry and rethrown, so the triggering
                // operation fails with them.
                string errorMesaage = ex.InnerException == null ? ex.Message : ex.InnerException.Message;
                // If the service fault came from a failed audit write, this second write can also
                // throw, and that exception leaves the plugin.
                PluginHelper.CreateFieldSecurityAuditEntity("Operation End for Field Security Plugin : Associating/ Disassociating members from team", errorMesaage, service);
                throw;
            }
            catch (Exception ex)
            {
                string errorMesaage = ex.InnerException == null ? ex.Message : ex.InnerException.Message;
                PluginHelper.CreateFieldSecurityAuditEntity("Operation End for Field Security Plugin : Associating/ Disassociating members from team", errorMesaage, service);
                throw;
            }
        }


        /// <summary>
        /// This method will execute when plugin registered message is associate and the primary entity is team
        /// We have to add a user to all the teams which includes a role in its content
        /// </summary>
        /// <param name="target"></param>
        /// <param name="relatedEntities"></param>
        /// <param name="orgService"></param>
        /// <param name="pluginContext"></param>
        private void HandleScenarioWhenTargetIsTeam(EntityReference target, EntityReferenceCollection relatedEntities, IOrganizationService orgService, IPluginExecutionContext pluginContext)
        {
            //Get all roles attached in team
            var roles = PluginHelper.GetRolesForTeam(target.Id, orgService);
            // Each role on the team maps to a profile and a companion team through the name
            // formats; if either is missing, that role is skipped.
            if (roles.Entities.Count > 0)
            {
                foreach (var role in roles.Entities)
                {
                    //Get security profile of corresponding role
                    Guid securityProfileId = PluginHelper.GetFieldSecurityProfile(string.Format(PluginResource.FieldSecurityProfileName, role.GetAttributeValue<string>("name")), orgService);
                    if (securityProfileId != Guid.Empty)
                    {
                        //Add User to team corresponding to role create in consumer solution
                        if (pluginContext.MessageName.Equals("Associate", StringComparison.OrdinalIgnoreCase))
                        {
                            string teamName = string.Format(PluginResource.TeamName, role.GetAttributeValue<string>("name"));
                            // All related users are added in one request, and nothing checks
                            // whether they are already members.
                            PluginHelper.AddUserToTeam(teamName, relatedEntities.Select(r => r.Id).ToArray(), orgService);
                        }
                        else if (pluginContext.MessageName.Equals("Disassociate", StringComparison.OrdinalIgnoreCase))
                        {
                            Guid teamId = PluginHelper.GetTeam(string.Format(PluginResource.TeamName, role.GetAttributeValue<string>("name")), orgService);
                            if (teamId != Guid.Empty)
                            {
                                List<Guid> userIds = new List<Guid>();
                                foreach (var user in relatedEntities)
                                {
                                    //If the role is associated with user via team than leave the user associated with team.
                                    if (!PluginHelper.CheckIfUserIsHavingRole(user.Id, role.Id, orgService))
                                    {
                                        //Else remove the user from team
                                        userIds.Add(user.Id);
                                    }
                                }
                                // This skips the request when every user still holds the role.
                                if (userIds.Count > 0)
                                {
                                    RemoveMembersTeamRequest request = new RemoveMembersTeamRequest()
                                    {
                                        TeamId = teamId,
                                        MemberIds = userIds.ToArray()
                                    };
                                    orgService.Execute(request);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method will execute when message is associate and primary entity is user
        /// we have to add user to all teams which includes a role in its content
        /// </summary>
        /// <param name="target"></param>
        /// <param name="relatedEntities"></param>
        /// <param name="orgService"></param>
        /// <param name="pluginContext"></param>
        private void HandleScenarioWhenTargetIsUser(EntityReference target, EntityReferenceCollection relatedEntities, IOrganizationService orgService, IPluginExecutionContext pluginContext)
        {
            // With a user as the target, each related team is handled as a team target with that
            // one user as its member.
            foreach (var team in relatedEntities)
            {
                EntityReferenceCollection users = new EntityReferenceCollection();
                users.Add(target);
                HandleScenarioWhenTargetIsTeam(team, users, orgService, pluginContext);
            }
        }
    }
}

/*
 * Wraps the Dynamics CRM organization service queries and requests that the team-membership
 * plugins need. Callers read a team's roles with GetRolesForTeam, turn each role name into a field
 * security profile name and a companion team name, check that both exist, and then add or remove
 * members on the companion team. CheckIfUserIsHavingRole decides whether a user leaving a team
 * should stay on a companion team. CreateFieldSecurityAuditEntity writes the start, end and
 * failure records around that work. Every method sends its queries through the service it is
 * given, so they run as that service's user.
 */
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Plugins
{
    /// <summary>
    /// Holds only static methods and no state, so calls can be made in any order and share nothing
    /// but the service passed in.
    /// </summary>
    internal class PluginHelper
    {
        #region Implementation

        /// <summary>
        /// This method is used to get the field security profile based on profile name
        /// </summary>
        /// <param name="profileName"></param>
        /// <param name="service"></param>
        /// <returns></returns>
        internal static Guid GetFieldSecurityProfile(string profileName, IOrganizationService service)
        {
            // Guid.Empty is the "not found" result; callers test for it and skip any role whose
            // profile does not exist.
            Guid fieldSecurityProfileId = Guid.Empty;
            QueryExpression query = new QueryExpression("fieldsecurityprofile");
            query.Criteria.AddCondition(new ConditionExpression("name", ConditionOperator.Equal, profileName));
            // No column set is requested, because only the record's Id is read below.
            EntityCollection entity = service.RetrieveMultiple(query);
            // If several profiles share the name, the first one returned is used.
            if (entity.Entities.Count > 0)
                fieldSecurityProfileId = entity.Entities[0].Id;
            return fieldSecurityProfileId;
        }

        /// <summary>
        /// This method is used to create audit record for the plugin
        /// </summary>
        /// <param name="operationName"></param>
        /// <param name="errorMessage"></param>
        /// <param name="service"></param>
        internal static void CreateFieldSecurityAuditEntity(string operationName, string errorMessage, IOrganizationService service)
        {
            // One audit record is created per call; it is not updated later, so a run leaves
            // separate start, end and error records.
            Entity fieldSecurityAudit = new Entity("fs_fieldsecurityaudit");
            fieldSecurityAudit.Attributes.Add("fs_name", operationName);
            // Status 1 is stored when errorMessage is null or empty, and 2 otherwise. The plugins
            // pass string.Empty for their start and end markers, so those get 1, while a caught
            // exception's message gets 2.
            fieldSecurityAudit.Attributes.Add("fs_operationstatus",
                                        string.IsNullOrEmpty(errorMessage) ? new OptionSetValue(1) :
                                         new OptionSetValue(2));
            // The message is stored even when empty, so success records carry an empty error
            // field.
            fieldSecurityAudit.Attributes.Add("fs_errormessage", errorMessage);
            service.Create(fieldSecurityAudit);
        }

        /// <summary>
        /// This method is used to get the field permission entity based on the field security profile, entity name and attribute logical name
        /// </summary>
        /// <param name="attrName"></param>
        /// <param name="entityName"></param>
        /// <param name="fieldSecurityProfileId"></param>
        /// <param name="service"></param>
        /// <returns></returns>
        internal static Entity GetFieldPermissionEntity(string attrName, string entityName, Guid fieldSecurityProfileId, IOrganizationService service)
        {
            // The three conditions below sit in one criteria block, so a permission matches only
            // when attribute, entity and profile all agree.
            QueryExpression query = new QueryExpression("fieldpermission");
            query.Criteria.AddCondition(new ConditionExpression("attributelogicalname", ConditionOperator.Equal, attrName));
            query.Criteria.AddCondition(new ConditionExpression("entityname", ConditionOperator.Equal, entityName));
            query.Criteria.AddCondition(new ConditionExpression("fieldsecurityprofileid", ConditionOperator.Equal, fieldSecurityProfileId));
            // Only the three permission flags are fetched; other fieldpermission columns are
            // absent from the returned entity.
            query.ColumnSet.AddColumns(new string[] { "canread", "canupdate", "cancreate" });
            EntityCollection entity = service.RetrieveMultiple(query);
            // The first match is returned, or null when the profile has no permission row for that
            // field, so callers must check for null.
            if (entity.Entities.Count > 0)
                return entity.Entities[0];
            return null;
        }

        /// <summary>
        /// This method is used to get users associated with a role
        /// </summary>
        /// <param name="roleId"></param>
        /// <param name="service"></param>
        /// <returns></returns>
        internal static Guid[] GetUsersInRole(Guid roleId, IOrganizationService service)
        {
            // The count of 50 is the page size; the pages are read in turn below, so a role with
            // more enabled users returns all of them.
            string fetchFormat = string.Format(@"<fetch mapping='logical' count='50' version='1.0'>
                                  <entity name='systemuser'>
                                    <attribute name='fullname' />
                                    <filter>
                                        <condition attribute='isdisabled' operator='eq' value='false' />
                                    </filter>
                                    <link-entity name='systemuserroles' from='systemuserid' to='systemuserid'>
                                      <link-entity name='role' from='roleid' to='roleid'>
                                        <filter type='or'>
                                          <condition attribute='roleid' operator='eq' value='{0}' />
                                        </filter>
                                      </link-entity>
                                    </link-entity>
                                  </entity>
                                </fetch>", roleId);
            // Ids from every page are gathered here before being returned as a single array.
            List<Guid> userIds = new List<Guid>();
            EntityCollection users;
            int page = 1;
            do
            {
                // The fetch text is parsed again on each pass so that only the page attribute
                // changes and the rest of the query stays the same.
                XElement pagedFetch = XElement.Parse(fetchFormat);
                // The page number is written and then incremented. For example, a role with 120
                // enabled users reads page 1 (50 rows), page 2 (50 rows) and page 3 (20 rows), and
                // MoreRecords is false after the third.
                pagedFetch.SetAttributeValue("page", page++);
                FetchExpression fetch = new FetchExpression(pagedFetch.ToString());
                // Only enabled users linked to the role through systemuserroles are counted; users
                // who hold the role only through a team are not returned here.
                users = service.RetrieveMultiple(fetch);
                foreach (var user in users.Entities)
                {
                    userIds.Add(user.GetAttributeValue<Guid>("systemuserid"));
                }
            }
            while (users.MoreRecords);
            return userIds.ToArray();
        }

        /// <summary>
        /// This method is used to get team id by using a team name
        /// </summary>
        /// <param name="teamName"></param>
        /// <param name="service"></param>
        /// <returns></returns>
        internal static Guid GetTeam(string teamName, IOrganizationService service)
        {
            // Guid.Empty means no team has that exact name; AddUserToTeam and the plugins treat it
            // as "do nothing".
            Guid teamId = Guid.Empty;
            QueryExpression query = new QueryExpression("team");
            query.Criteria.AddCondition(new ConditionExpression("name", ConditionOperator.Equal, teamName));
            EntityCollection entity = service.RetrieveMultiple(query);
            // Team names are matched exactly, and if more than one team shares the name, only the
            // first returned is used.
            if (entity.Entities.Count > 0)
            {
                teamId = entity.Entities[0].GetAttributeValue<Guid>("teamid");
            }
            return teamId;
        }

        /// <summary>
        /// This method is used to get role name by using a role id
        /// </summary>
        /// <param name="roleId"></param>
        /// <param name="service"></param>
        /// <returns></returns>
        internal static string GetRoleName(Guid roleId, IOrganizationService service)
        {
            // Searched by id with RetrieveMultiple rather than Retrieve, so an unknown id gives
            // null instead of an exception.
            QueryExpression query = new QueryExpression("role");
            query.Criteria.AddCondition("roleid", ConditionOperator.Equal, roleId);
            query.ColumnSet.AddColumn("name");
            EntityCollection entity = service.RetrieveMultiple(query);
            if (entity.Entities.Count > 0)
            {
                // The name is read through the indexer, so a role returned without a name would
                // throw here rather than return null.
                return (string)entity.Entities[0].Attributes["name"];
            }
            return null;
        }

        /// <summary>
        /// This method is used to get all roles associated with a team
        /// </summary>
        /// <param name="teamId"></param>
        /// <param name="service"></param>
        /// <returns></returns>
        internal static EntityCollection GetRolesForTeam(Guid teamId, IOrganizationService service)
        {
            // Reached through the teamroles intersect, this returns the distinct roles assigned to
            // the team, sorted by name. Only roleid and name are read; callers format the name
            // into a profile name and a team name.
            string fetchFormat = string.Format(@"<fetch version='1.0' output-format='xml-platform' mapping='logical' distinct='true'>
                                  <entity name='role'>
                                    <attribute name='roleid' />
                                    <attribute name='name' />
                                    <order attribute='name' descending='false' />
                                    <link-entity name='teamroles' from='roleid' to='roleid' visible='false' intersect='true'>
                                      <link-entity name='team' from='teamid' to='teamid' alias='ab'>
                                        <filter type='and'>
                                          <condition attribute='teamid' operator='eq' value='{0}' />
                                        </filter>
                                      </link-entity>
                                    </link-entity>
                                  </entity>
                                </fetch>", teamId);
            FetchExpression fetch = new FetchExpression(fetchFormat);
            // A team with no roles yields an empty collection, not null, so callers can loop over
            // it without a check.
            return service.RetrieveMultiple(fetch);
        }

        /// <summary>
        /// This method is used to check if a user is having role or not
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="roleId"></param>
        /// <param name="service"></param>
        /// <returns></returns>
        internal static bool CheckIfUserIsHavingRole(Guid userId, Guid roleId, IOrganizationService service)
        {
            // First check: the role is assigned to the user directly through systemuserroles.
            string fetchFormat = string.Format(@"<fetch version='1.0' output-format='xml-platform' mapping='logical' distinct='true'>
                                  <entity name='systemuser'>
                                    <attribute name='systemuserid' />
                                    <filter type='and'>
                                          <condition attribute='systemuserid' operator='eq' value='{0}' />
                                    </filter>
                                    <order attribute='fullname' descending='false' />
                                    <link-entity name='systemuserroles' from='systemuserid' to='systemuserid' visible='false' intersect='true'>
                                      <link-entity name='role' from='roleid' to='roleid' alias='af'>
                                        <filter type='and'>
                                          <condition attribute='roleid' operator='eq' value='{1}' />
                                        </filter>
                                      </link-entity>
                                    </link-entity>
                                  </entity>
                                </fetch>", userId, roleId);
            FetchExpression fetch = new FetchExpression(fetchFormat);
            EntityCollection entity = service.RetrieveMultiple(fetch);
            // A direct assignment is enough, so the team-based query is skipped.
            if (entity.Entities.Count > 0)
                return true;
            else
            {
                // Second check: the role reaches the user through any team they belong to,
                // following role, teamroles, team, teammembership and then systemuser. The plugins
                // use this during removal: a user who still holds the role by either path is kept
                // on the role's companion team.
                string fetchFormat2 = string.Format(@"<fetch version='1.0' output-format='xml-platform' mapping='logical' distinct='true'>
                                                  <entity name='role'>
                                                    <attribute name='name' />
                                                    <filter type='and'>
                                                      <condition attribute='roleid' operator='eq' value='{0}' />
                                                    </filter>
                                                    <link-entity name='teamroles' from='roleid' to='roleid' visible='false' intersect='true'>
                                                      <link-entity name='team' from='teamid' to='teamid' alias='aa'>
                                                        <link-entity name='teammembership' from='teamid' to='teamid' visible='false' intersect='true'>
                                                          <link-entity name='systemuser' from='systemuserid' to='systemuserid' alias='ab'>
                                                            <filter type='and'>
                                                              <condition attribute='systemuserid' operator='eq' value='{1}' />
                                                            </filter>
                                                          </link-entity>
                                                        </link-entity>
                                                      </link-entity>
                                                    </link-entity>
                                                  </entity>
                                                </fetch>", roleId, userId);
                FetchExpression fetch2 = new FetchExpression(fetchFormat2);
                entity = service.RetrieveMultiple(fetch2);
                // True if any team the user belongs to carries the role; false means the user
                // holds the role by neither path.
                return entity.Entities.Count > 0;
            }
        }

        /// <summary>
        /// This method is used to get all members of a team
        /// </summary>
        /// <param name="teamId"></param>
        /// <param name="service"></param>
        /// <returns></returns>
        internal static Guid[] GetMembersOfTeam(Guid teamId, IOrganizationService service)
        {
            // Only enabled users are returned, so disabled members of the team are left out of the
            // result.
            string fetchFormat = string.Format(@"<fetch version='1.0' output-format='xml-platform' mapping='logical' distinct='true'>
                                  <entity name='systemuser'>
                                    <attribute name='systemuserid' />
                                    <filter type='and'>
                                          <condition attribute='isdisabled' operator='eq' value='0' />
                                    </filter>
                                    <order attribute='fullname' descending='false' />
                                    <link-entity name='teammembership' from='systemuserid' to='systemuserid' visible='false' intersect='true'>
                                      <link-entity name='team' from='teamid' to='teamid' alias='ac'>
                                        <filter type='and'>
                                          <condition attribute='teamid' operator='eq' value='{0}' />
                                        </filter>
                                      </link-entity>
                                    </link-entity>
                                  </entity>
                                </fetch>", teamId);
            // This query is not paged, so the result holds a single page of rows.
            FetchExpression fetch = new FetchExpression(fetchFormat);
            EntityCollection entity = service.RetrieveMultiple(fetch);
            // An empty team returns null rather than an empty array, unlike GetUsersInRole, so
            // callers must check for null.
            if (entity.Entities.Count > 0)
            {
                return entity.Entities.Select(e => e.GetAttributeValue<Guid>("systemuserid")).ToArray();
            }
            return null;
        }

        /// <summary>
        /// This method is used to add user to a team
        /// </summary>
        /// <param name="teamName"></param>
        /// <param name="userIds"></param>
        /// <param name="service"></param>
        internal static void AddUserToTeam(string teamName, Guid[] userIds, IOrganizationService service)
        {
            // The team is found by name, so the name built from the role has to match an existing
            // team exactly.
            Guid teamId = GetTeam(teamName, service);
            // When no team has that name the call does nothing and raises no error, so an
            // Associate on a role without a companion team passes quietly.
            if (teamId != Guid.Empty)
            {
                AddMembersTeamRequest request = new AddMembersTeamRequest
                {
                    TeamId = teamId,
                    MemberIds = userIds
                };
                // All given user ids are added in one request, so if that request fails, the
                // exception reaches the calling plugin's catch block, which audits it and
                // rethrows.
                service.Execute(request);
            }
        }
        #endregion
    }
}

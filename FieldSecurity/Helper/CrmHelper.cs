using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using FieldSecurity.DataClasses;
using Plugins;

namespace FieldSecurity.Helper
{
    /// <summary>
    /// The CRM operations behind the main form's buttons. Profiles and companion teams are found
    /// and named as the plug-ins find and name them, through PluginHelper and PluginResource.
    /// </summary>
    public static class CrmHelper
    {
        #region Implementation

        /// <summary>
        /// This method is used to get the entities of the organization that have a display name
        /// </summary>
        /// <param name="service"></param>
        /// <returns></returns>
        public static List<CrmEntity> GetCrmEntities(IOrganizationService service)
        {
            RetrieveAllEntitiesRequest request = new RetrieveAllEntitiesRequest { EntityFilters = EntityFilters.Entity };
            RetrieveAllEntitiesResponse response = (RetrieveAllEntitiesResponse)service.Execute(request);
            return response.EntityMetadata
                .Where(e => e.DisplayName.UserLocalizedLabel != null)
                .Select(e => new CrmEntity { EntityDisplayName = e.DisplayName.UserLocalizedLabel.Label, EntityLogicalName = e.LogicalName })
                .OrderBy(e => e.EntityDisplayName)
                .ToList();
        }

        /// <summary>
        /// This method is used to get the attributes of an entity that can be secured and have a display name
        /// </summary>
        /// <param name="crmEntity"></param>
        /// <param name="service"></param>
        /// <returns></returns>
        public static List<CrmAttribute> GetEntityAttributes(CrmEntity crmEntity, IOrganizationService service)
        {
            RetrieveEntityRequest request = new RetrieveEntityRequest { EntityFilters = EntityFilters.Attributes, LogicalName = crmEntity.EntityLogicalName };
            RetrieveEntityResponse response = (RetrieveEntityResponse)service.Execute(request);
            return response.EntityMetadata.Attributes
                .Where(a => (a.CanBeSecuredForRead == true || a.CanBeSecuredForCreate == true || a.CanBeSecuredForUpdate == true) && a.DisplayName.UserLocalizedLabel != null)
                .Select(a => new CrmAttribute
                {
                    AttributeDisplayName = a.DisplayName.UserLocalizedLabel.Label,
                    AttributeLogicalName = a.LogicalName,
                    EntityLogicalName = crmEntity.EntityLogicalName,
                    IsFieldSecurityEnabled = a.IsSecured == true
                })
                .OrderBy(a => a.AttributeDisplayName)
                .ToList();
        }

        /// <summary>
        /// This method is used to turn field security of an attribute on or off; it shows once the entity is published
        /// </summary>
        /// <param name="attr"></param>
        /// <param name="isFieldSecurityEnabled"></param>
        /// <param name="service"></param>
        public static void UpdateFieldSecurity(CrmAttribute attr, bool isFieldSecurityEnabled, IOrganizationService service)
        {
            RetrieveAttributeRequest request = new RetrieveAttributeRequest
            {
                EntityLogicalName = attr.EntityLogicalName,
                LogicalName = attr.AttributeLogicalName,
                RetrieveAsIfPublished = true
            };
            AttributeMetadata attributeMetadata = ((RetrieveAttributeResponse)service.Execute(request)).AttributeMetadata;
            attributeMetadata.IsSecured = isFieldSecurityEnabled;
            service.Execute(new UpdateAttributeRequest { EntityName = attr.EntityLogicalName, Attribute = attributeMetadata });
        }

        /// <summary>
        /// This method is used to publish the customizations of an entity
        /// </summary>
        /// <param name="entityLogicalName"></param>
        /// <param name="service"></param>
        public static void PublishEntity(string entityLogicalName, IOrganizationService service)
        {
            PublishXmlRequest request = new PublishXmlRequest
            {
                ParameterXml = string.Format("<importexportxml><entities><entity>{0}</entity></entities></importexportxml>", entityLogicalName)
            };
            service.Execute(request);
        }

        /// <summary>
        /// This method is used to get the security roles; CRM keeps a copy of each role per business unit, so only roles without a parent role are taken
        /// </summary>
        /// <param name="service"></param>
        /// <returns></returns>
        public static List<Role> GetRoles(IOrganizationService service)
        {
            QueryExpression query = new QueryExpression("role") { ColumnSet = new ColumnSet("roleid", "name") };
            query.Criteria.AddCondition("parentroleid", ConditionOperator.Null);
            query.AddOrder("name", OrderType.Ascending);
            return service.RetrieveMultiple(query).Entities
                .Select(e => new Role { RoleId = e.Id, RoleName = e.GetAttributeValue<string>("name") })
                .ToList();
        }

        /// <summary>
        /// This method is used to get the field security configurations saved for a role
        /// </summary>
        /// <param name="service"></param>
        /// <param name="roleName"></param>
        /// <returns></returns>
        public static List<FieldSecurityConfiguration> GetConfigurations(IOrganizationService service, string roleName)
        {
            return GetConfigurationRecords(service, roleName)
                .Select(e => new FieldSecurityConfiguration
                {
                    AttributeDisplayName = e.GetAttributeValue<string>("fs_attributedisplayname"),
                    AttributeLogicalName = e.GetAttributeValue<string>("fs_attributelogicalname"),
                    EntityDisplayName = e.GetAttributeValue<string>("fs_entitydisplayname"),
                    EntityLogicalName = e.GetAttributeValue<string>("fs_entitylogicalname"),
                    SecurityRole = e.GetAttributeValue<string>("fs_securityrolename"),
                    ValidForRead = e.GetAttributeValue<bool>("fs_validforread"),
                    ValidForCreate = e.GetAttributeValue<bool>("fs_validforcreate"),
                    ValidForUpdate = e.GetAttributeValue<bool>("fs_validforupdate")
                })
                .ToList();
        }

        /// <summary>
        /// This method is used to give a role its field security profile and companion team, creating whichever is missing,
        /// and to add the role's enabled users to the team
        /// </summary>
        /// <param name="service"></param>
        /// <param name="roleName"></param>
        public static void ConfigureProfileForRole(IOrganizationService service, string roleName)
        {
            string profileName = string.Format(PluginResource.FieldSecurityProfileName, roleName);
            string teamName = string.Format(PluginResource.TeamName, roleName);

            Guid profileId = PluginHelper.GetFieldSecurityProfile(profileName, service);
            bool isNewProfile = profileId == Guid.Empty;
            if (isNewProfile)
            {
                Entity profile = new Entity("fieldsecurityprofile");
                profile["name"] = profileName;
                profileId = service.Create(profile);
            }

            Guid teamId = PluginHelper.GetTeam(teamName, service);
            if (teamId == Guid.Empty)
            {
                QueryExpression rootBusinessUnitQuery = new QueryExpression("businessunit");
                rootBusinessUnitQuery.Criteria.AddCondition("parentbusinessunitid", ConditionOperator.Null);
                Entity team = new Entity("team");
                team["name"] = teamName;
                team["businessunitid"] = service.RetrieveMultiple(rootBusinessUnitQuery).Entities[0].ToEntityReference();
                teamId = service.Create(team);
            }

            // The team's members get the field permissions of the profiles associated with it.
            if (isNewProfile)
                service.Associate("team", teamId, new Relationship("teamprofiles_association"), new EntityReferenceCollection { new EntityReference("fieldsecurityprofile", profileId) });

            // Each business unit's copy of the role carries the same name.
            QueryExpression roleQuery = new QueryExpression("role");
            roleQuery.Criteria.AddCondition("name", ConditionOperator.Equal, roleName);
            Guid[] userIds = service.RetrieveMultiple(roleQuery).Entities.SelectMany(r => PluginHelper.GetUsersInRole(r.Id, service)).Distinct().ToArray();
            if (userIds.Length > 0)
                PluginHelper.AddUserToTeam(teamName, userIds, service);
        }

        /// <summary>
        /// This method is used to create the configuration record of a field for a role
        /// </summary>
        /// <param name="service"></param>
        /// <param name="field"></param>
        public static void AddFieldSecurityProfile(IOrganizationService service, FieldSecurityConfiguration field)
        {
            Entity configuration = new Entity("fs_fieldsecurityconfiguration");
            configuration["fs_entitylogicalname"] = field.EntityLogicalName;
            configuration["fs_attributelogicalname"] = field.AttributeLogicalName;
            configuration["fs_entitydisplayname"] = field.EntityDisplayName;
            configuration["fs_attributedisplayname"] = field.AttributeDisplayName;
            configuration["fs_securityrolename"] = field.SecurityRole;
            configuration["fs_validforread"] = field.ValidForRead;
            configuration["fs_validforcreate"] = field.ValidForCreate;
            configuration["fs_validforupdate"] = field.ValidForUpdate;
            service.Create(configuration);
        }

        /// <summary>
        /// This method is used to update the read, create and update flags of a field's configuration record for a role
        /// </summary>
        /// <param name="service"></param>
        /// <param name="field"></param>
        public static void UpdateFieldSecurityProfile(IOrganizationService service, FieldSecurityConfiguration field)
        {
            foreach (Entity record in GetConfigurationRecords(service, field))
            {
                Entity configuration = new Entity(record.LogicalName, record.Id);
                configuration["fs_validforread"] = field.ValidForRead;
                configuration["fs_validforcreate"] = field.ValidForCreate;
                configuration["fs_validforupdate"] = field.ValidForUpdate;
                service.Update(configuration);
            }
        }

        /// <summary>
        /// This method is used to delete a field's configuration record for a role
        /// </summary>
        /// <param name="service"></param>
        /// <param name="field"></param>
        public static void DeletedFieldSecurityProfile(IOrganizationService service, FieldSecurityConfiguration field)
        {
            foreach (Entity record in GetConfigurationRecords(service, field))
            {
                service.Delete(record.LogicalName, record.Id);
            }
        }

        /// <summary>
        /// This method is used to delete all configuration records of a role, and then the role's field security profile
        /// </summary>
        /// <param name="roleName"></param>
        /// <param name="service"></param>
        public static void DeleteFieldSecurityProfileForRole(string roleName, IOrganizationService service)
        {
            foreach (Entity record in GetConfigurationRecords(service, roleName))
            {
                service.Delete(record.LogicalName, record.Id);
            }
            Guid profileId = PluginHelper.GetFieldSecurityProfile(string.Format(PluginResource.FieldSecurityProfileName, roleName), service);
            if (profileId != Guid.Empty)
                service.Delete("fieldsecurityprofile", profileId);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// This method is used to get the configuration records of a role
        /// </summary>
        private static List<Entity> GetConfigurationRecords(IOrganizationService service, string roleName)
        {
            QueryExpression query = new QueryExpression("fs_fieldsecurityconfiguration") { ColumnSet = new ColumnSet(true) };
            query.Criteria.AddCondition("fs_securityrolename", ConditionOperator.Equal, roleName);
            return service.RetrieveMultiple(query).Entities.ToList();
        }

        /// <summary>
        /// This method is used to get a role's configuration records for one field
        /// </summary>
        private static List<Entity> GetConfigurationRecords(IOrganizationService service, FieldSecurityConfiguration field)
        {
            return GetConfigurationRecords(service, field.SecurityRole)
                .Where(e => e.GetAttributeValue<string>("fs_entitylogicalname") == field.EntityLogicalName && e.GetAttributeValue<string>("fs_attributelogicalname") == field.AttributeLogicalName)
                .ToList();
        }

        #endregion
    }
}

/*
 * Runs when a field security configuration record is updated and rewrites the read, update and
 * create settings of its fieldpermission. The entity, attribute and role, and the starting flag
 * values, come from the PreImage pre-entity image. Flags present in Target override them, because
 * Target holds only the changed columns. It finds the profile from the role name, fetches the
 * permission with PluginHelper.GetFieldPermissionEntity, sets all three option values and updates
 * it, then audits the success, or audits the error before rethrowing it.
 */
using System;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using System.ServiceModel;

namespace Plugins
{
    /// <summary>
    /// Plugin represents updating Field Permission(s) for selected configuration
    /// </summary>
    public class FieldSecurityConfigurationPostUpdate : IPlugin
    {
        /// <summary>
        /// Main entry point for he business logic that the plug-in is to execute.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        public void Execute(IServiceProvider serviceProvider)
        {
            IOrganizationServiceFactory fac = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            IPluginExecutionContext pluginExecContext = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));            
            IOrganizationService organizationService = fac.CreateOrganizationService(pluginExecContext.UserId);
            if (pluginExecContext.InputParameters.ContainsKey("Target") && pluginExecContext.InputParameters["Target"] != null)
            {
                // An image named PreImage must be registered and hold all eight fs_ fields read
                // below, or these lines throw before the try and nothing is audited.
                Entity preImageEntity = pluginExecContext.PreEntityImages["PreImage"];
                // Target is checked only for presence, then cast to Entity.
                Entity Target = (Entity)pluginExecContext.InputParameters["Target"];
                var attributeName = (string)preImageEntity.Attributes["fs_attributelogicalname"];
                var entitylogicalname = (string)preImageEntity.Attributes["fs_entitylogicalname"];
                var attributeDisplayName = (string)preImageEntity.Attributes["fs_attributedisplayname"];
                var entityDisplayName = (string)preImageEntity.Attributes["fs_entitydisplayname"];
                var securityRoleName = (string)preImageEntity.Attributes["fs_securityrolename"];
                bool canRead = (bool)preImageEntity.Attributes["fs_validforread"];
                bool CanUpdate = (bool)preImageEntity.Attributes["fs_validforupdate"];
                bool CanCreate = (bool)preImageEntity.Attributes["fs_validforcreate"];
                String fieldSecurityProfileName = String.Format(PluginResource.FieldSecurityProfileName, securityRoleName);
                Guid fieldSecurityProfileId;

                try
                {
                    // The lookup uses the pre-image's role, entity and attribute, so the
                    // permission found matches the record as it was before this update; changing
                    // those fields in the update does not move the permission.
                    fieldSecurityProfileId = PluginHelper.GetFieldSecurityProfile(fieldSecurityProfileName, organizationService);

                    // Check if profile exists
                    if (fieldSecurityProfileId != Guid.Empty)
                    {
                        // Get the field permission entity
                        Entity fieldPermission = PluginHelper.GetFieldPermissionEntity(attributeName, entitylogicalname, fieldSecurityProfileId, organizationService);
                        // If the profile or the permission is missing, the plugin ends with no
                        // change and no audit entry.
                        if (fieldPermission != null)
                        {
                            // If field configuration is updated, update the values accordingly 
                            if (Target.Attributes.ContainsKey("fs_validforcreate"))
                            {
                                // Example: the pre-image has read true, update true and create
                                // false, and Target carries only fs_validforcreate true; the
                                // permission then gets 4 for all three options.
                                CanCreate = (bool)Target.Attributes["fs_validforcreate"];
                            }
                            if (Target.Attributes.ContainsKey("fs_validforupdate"))
                            {
                                CanUpdate = (bool)Target.Attributes["fs_validforupdate"];
                            }
                            if (Target.Attributes.ContainsKey("fs_validforread"))
                            {
                                canRead = (bool)Target.Attributes["fs_validforread"];
                            }
                            // All three options are written, not only the changed one, with the
                            // same mapping as on creation: 4 when true, 0 when false.
                            fieldPermission.Attributes["cancreate"] = CanCreate == true ? new OptionSetValue(4) : new OptionSetValue(0);
                            fieldPermission.Attributes["canupdate"] = CanUpdate == true ? new OptionSetValue(4) : new OptionSetValue(0);
                            fieldPermission.Attributes["canread"] = canRead == true ? new OptionSetValue(4) : new OptionSetValue(0);
                            // Sends the fetched entity back with its new values; its id comes from
                            // the lookup.
                            organizationService.Update(fieldPermission);                        
                            PluginHelper.CreateFieldSecurityAuditEntity(String.Format("Updating Field Security Profile for Role : {0}, Entity : {1},  Attribute : {2}", securityRoleName, entityDisplayName, attributeDisplayName) , string.Empty, organizationService);
                        }
                    }
                }
                catch (FaultException<OrganizationServiceFault> ex)
                {
                    // The inner message is preferred when present. The exception is audited and
                    // rethrown, so the caller learns that the permission keeps its old values.
                    var message = ex.InnerException == null ? ex.Message : ex.InnerException.Message;
                    PluginHelper.CreateFieldSecurityAuditEntity(String.Format("Updating Field Security Profile for Role : {0}, Entity : {1},  Attribute : {2}", securityRoleName, entityDisplayName, attributeDisplayName), message, organizationService);
                    throw;
                }
                catch (Exception ex)
                {
                    // Same handling as the fault branch: the error is audited with the inner
                    // message if there is one, then rethrown.
                    var message = ex.InnerException == null ? ex.Message : ex.InnerException.Message;
                    PluginHelper.CreateFieldSecurityAuditEntity(String.Format("Updating Field Security Profile for Role : {0}, Entity : {1},  Attribute : {2}", securityRoleName, entityDisplayName, attributeDisplayName), message, organizationService);
                    throw;
                }
            }
        }
    }
}

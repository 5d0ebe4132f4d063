/*
 * Runs on deletion of a field security configuration record and removes the fieldpermission that
 * its creation produced. Delete's Target carries only a reference, so the names and the role are
 * read from the PreImage pre-entity image. It formats the profile name, finds the profile, then
 * asks PluginHelper.GetFieldPermissionEntity for the permission on that attribute, entity and
 * profile. A permission that is found is deleted and audited; errors are audited and rethrown.
 */
using System;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System.ServiceModel;

namespace Plugins
{
    /// <summary>
    /// Plugin registered on Delete of Field Security Entity
    /// </summary>
    public class FieldSecurityConfigurationPostDelete : IPlugin
    {
        /// <summary>
        /// Main entry point for he business logic that the plug-in is to execute.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        public void Execute(IServiceProvider serviceProvider)
        {
            IOrganizationServiceFactory fac = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            IPluginExecutionContext pluginExecContext = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            ITracingService tracingService = (ITracingService)serviceProvider.GetService(typeof(ITracingService));
            IOrganizationService organizationService = fac.CreateOrganizationService(pluginExecContext.UserId);
            // Without an image registered as PreImage the plugin does nothing, not even write an
            // audit entry.
            if (pluginExecContext.PreEntityImages.ContainsKey("PreImage"))
            {
                Entity preImageEntity = pluginExecContext.PreEntityImages["PreImage"];
                // Only the five text fields are read, since the flags play no part in deletion;
                // each must exist in the image, or the indexer throws before the try.
                var attributeName = (string)preImageEntity.Attributes["fs_attributelogicalname"];
                var entityLogicalName = (string)preImageEntity.Attributes["fs_entitylogicalname"];
                var attributeDisplayName = (string)preImageEntity.Attributes["fs_attributedisplayname"];
                var entityDisplayName = (string)preImageEntity.Attributes["fs_entitydisplayname"];
                var securityRoleName = (string)preImageEntity.Attributes["fs_securityrolename"];
                String fieldSecurityProfileName = String.Format(PluginResource.FieldSecurityProfileName, securityRoleName);

                Guid fieldSecurityProfileId;

                try
                {
                    // Guid.Empty skips the deletion with no audit entry.
                    fieldSecurityProfileId = PluginHelper.GetFieldSecurityProfile(fieldSecurityProfileName, organizationService);

                    // Check if profile exists
                    if (fieldSecurityProfileId != Guid.Empty)
                    {
                        Entity fieldPermission = PluginHelper.GetFieldPermissionEntity(attributeName, entityLogicalName, fieldSecurityProfileId, organizationService);
                        // A null result means no matching permission exists, and nothing is
                        // deleted or audited.
                        if (fieldPermission != null)
                        {
                            // Deletes by the returned entity's own logical name and id.
                            organizationService.Delete(fieldPermission.LogicalName, fieldPermission.Id);
                            PluginHelper.CreateFieldSecurityAuditEntity(String.Format("Deleting Field Security Profile for Role : {0}, Entity : {1},  Attribute : {2}", securityRoleName, entityDisplayName, attributeDisplayName), string.Empty, organizationService);
                        }
                    }
                }
                catch (FaultException<OrganizationServiceFault> ex)
                {
                    // Failures are audited and rethrown, so the caller learns that the permission
                    // remains.
                    var message = ex.InnerException == null ? ex.Message : ex.InnerException.Message;
                    PluginHelper.CreateFieldSecurityAuditEntity(String.Format("Deleting Field Security Profile for Role : {0}, Entity : {1},  Attribute : {2}", securityRoleName, entityDisplayName, attributeDisplayName), message, organizationService);
                    throw;
                }
                catch (Exception ex)
                {
                    // Same handling as the fault branch: the inner message is preferred, then the
                    // exception is rethrown unchanged.
                    var message = ex.InnerException == null ? ex.Message : ex.InnerException.Message;
                    PluginHelper.CreateFieldSecurityAuditEntity(String.Format("Deleting Field Security Profile for Role : {0}, Entity : {1},  Attribute : {2}", securityRoleName, entityDisplayName, attributeDisplayName), message, organizationService);
                    throw;
                }
            }
        }
    }
}

/*
 * Runs when a field security configuration record is created and adds a matching fieldpermission
 * row to an existing field security profile. It reads the entity and attribute logical names, the
 * display names, the role name and three read, update and create flags from the created record. It
 * formats the profile name from the role name and looks the profile up through
 * PluginHelper.GetFieldSecurityProfile. When a profile is found, it creates the permission linked
 * to that profile and writes an audit record; failures are audited with their message and
 * rethrown.
 */
using System;
using Microsoft.Xrm.Sdk;
using System.ServiceModel;

namespace Plugins
{
    /// <summary>
    /// Plugin registered on Field Configuration Entity Create
    /// </summary>
    public class FieldSecurityConfigurationPostCreate : IPlugin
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
            if (pluginExecContext.InputParameters.ContainsKey("Target") && pluginExecContext.InputParameters["Target"] is Entity)
            {
                // Despite its name, this holds the record being created, taken from Target. Its
                // attributes are read with the indexer and cast, so each of the eight fs_ fields
                // must be present and of the cast type, or the read throws before the try and no
                // audit entry is made.
                Entity preImageEntity = (Entity)pluginExecContext.InputParameters["Target"];
                var entityLogicalName = (string)preImageEntity.Attributes["fs_entitylogicalname"];
                var attributeName = (string)preImageEntity.Attributes["fs_attributelogicalname"];
                var attributeDisplayName = (string)preImageEntity.Attributes["fs_attributedisplayname"];
                var entityDisplayName = (string)preImageEntity.Attributes["fs_entitydisplayname"];
                var securityRoleName = (string)preImageEntity.Attributes["fs_securityrolename"];
                bool CanRead = (bool)preImageEntity.Attributes["fs_validforread"];
                bool CanUpdate = (bool)preImageEntity.Attributes["fs_validforupdate"];
                bool CanCreate = (bool)preImageEntity.Attributes["fs_validforcreate"];                
                // The role name is the only format argument, and the delete and update plugins
                // build the profile name the same way, so all three find the same profile for a
                // role.
                String fieldSecurityProfileName = String.Format(PluginResource.FieldSecurityProfileName , securityRoleName);
                Guid fieldSecurityProfileId;

                try
                {
                    // Guid.Empty means no profile was found; then nothing is created and no audit
                    // entry is written.
                    fieldSecurityProfileId = PluginHelper.GetFieldSecurityProfile(fieldSecurityProfileName, organizationService);
                   
                    // Check if profile exists
                    if (fieldSecurityProfileId != Guid.Empty)
                    {
                        // Add new field permission entity
                        Entity fieldPermission = new Entity("fieldpermission");
                        fieldPermission.Attributes.Add("attributelogicalname", attributeName);
                        fieldPermission.Attributes.Add("entityname", entityLogicalName);
                        // Each flag maps to option value 4 when true and 0 when false; the update
                        // plugin uses the same mapping.
                        fieldPermission.Attributes.Add("canread", CanRead == true ? new OptionSetValue(4) : new OptionSetValue(0));
                        fieldPermission.Attributes.Add("canupdate", CanUpdate == true ? new OptionSetValue(4) : new OptionSetValue(0));
                        fieldPermission.Attributes.Add("cancreate", CanCreate == true ? new OptionSetValue(4) : new OptionSetValue(0));                        
                        // Links the new permission to the profile that was found, which is what
                        // the delete and update plugins later search by.
                        fieldPermission.Attributes.Add("fieldsecurityprofileid", new EntityReference("fieldsecurityprofile", fieldSecurityProfileId));
                        organizationService.Create(fieldPermission);
                        // Written only after Create returns without throwing.
                        PluginHelper.CreateFieldSecurityAuditEntity(String.Format("Creating Field Security profile for Role : {0}, Entity : {1},  Attribute : {2}", securityRoleName, entityDisplayName, attributeDisplayName), string.Empty, organizationService);
                    }
                }
                catch (FaultException<OrganizationServiceFault> ex)
                {
                    // Failures are audited and rethrown, so the caller learns that the permission
                    // was not saved.
                    var message = ex.InnerException == null ? ex.Message : ex.InnerException.Message;
                    PluginHelper.CreateFieldSecurityAuditEntity(String.Format("Creating Field Security profile for Role : {0}, Entity : {1},  Attribute : {2}", securityRoleName, entityDisplayName, attributeDisplayName), message, organizationService);
                    throw;
                }
                catch (Exception ex)
                {
                    // Same handling as the fault branch: the inner message is preferred and throw;
                    // keeps the stack trace.
                    var message = ex.InnerException == null ? ex.Message : ex.InnerException.Message;
                    PluginHelper.CreateFieldSecurityAuditEntity(String.Format("Creating Field Security profile for role : {0}, Entity : {1},  Attribute : {2}", securityRoleName, entityDisplayName, attributeDisplayName), message, organizationService);
                    throw;
                }
            }
        }
    }
}

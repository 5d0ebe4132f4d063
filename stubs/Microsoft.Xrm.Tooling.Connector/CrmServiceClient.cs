// Stand-in for CrmServiceClient of Microsoft.Xrm.Tooling.Connector, which the package registry does
// not serve. It holds only the members this project calls, and hands every call to an in-memory
// organization (Organization.cs) loaded from Organization.xml beside the program.
using System;
using System.Data.Common;
using System.IO;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace Microsoft.Xrm.Tooling.Connector
{
    /// <summary>
    /// Connects to the stand-in organization with a CRM connection string.
    /// </summary>
    public class CrmServiceClient : IOrganizationService
    {
        #region Fields

        private readonly IOrganizationService _organization;

        #endregion

        #region Constructor

        /// <summary>
        /// Loads a new organization from Organization.xml when the connection string names a Url;
        /// otherwise the client stays not ready and LastCrmError tells why.
        /// </summary>
        /// <param name="crmConnectionString"></param>
        public CrmServiceClient(string crmConnectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = crmConnectionString };
            if (!builder.ContainsKey("Url"))
            {
                this.LastCrmError = "The connection string names no Url of a CRM organization.";
                return;
            }
            this._organization = new Organization(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Organization.xml"));
            this.IsReady = true;
        }

        #endregion

        #region Properties

        public bool IsReady { get; private set; }

        public string LastCrmError { get; private set; }

        #endregion

        #region IOrganizationService

        public Guid Create(Entity entity)
        {
            return this._organization.Create(entity);
        }

        public Entity Retrieve(string entityName, Guid id, ColumnSet columnSet)
        {
            return this._organization.Retrieve(entityName, id, columnSet);
        }

        public void Update(Entity entity)
        {
            this._organization.Update(entity);
        }

        public void Delete(string entityName, Guid id)
        {
            this._organization.Delete(entityName, id);
        }

        public OrganizationResponse Execute(OrganizationRequest request)
        {
            return this._organization.Execute(request);
        }

        public void Associate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            this._organization.Associate(entityName, entityId, relationship, relatedEntities);
        }

        public void Disassociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            this._organization.Disassociate(entityName, entityId, relationship, relatedEntities);
        }

        public EntityCollection RetrieveMultiple(QueryBase query)
        {
            return this._organization.RetrieveMultiple(query);
        }

        #endregion
    }
}

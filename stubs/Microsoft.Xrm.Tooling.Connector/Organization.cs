// Stand-in for a Dynamics CRM organization (its server and its plug-in host), which can't be had
// here. It keeps records, metadata, relationships and registered plug-in steps in memory, loaded
// from Organization.xml, and does the work of the calls this project makes on that data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;

namespace Microsoft.Xrm.Tooling.Connector
{
    /// <summary>
    /// An in-memory organization: records, queries, metadata, relationships and plug-in steps.
    /// </summary>
    internal class Organization : IOrganizationService
    {
        #region Fields

        private readonly List<Entity> _records = new List<Entity>();
        private readonly XElement _metadata;
        private readonly XElement _relationships;
        private readonly XElement _steps;
        private readonly Guid _callerId;

        #endregion

        #region Constructor

        /// <summary>
        /// Loads the organization from its data file. Each element under records is a record of
        /// the entity it is named after; see ParseValue for how its attribute values are typed.
        /// </summary>
        /// <param name="dataFile"></param>
        internal Organization(string dataFile)
        {
            XElement organization = XElement.Load(dataFile);
            this._callerId = Guid.Parse((string)organization.Attribute("caller"));
            this._metadata = organization.Element("metadata");
            this._relationships = organization.Element("relationships");
            this._steps = organization.Element("steps");
            foreach (XElement element in organization.Element("records").Elements())
            {
                Entity record = new Entity(element.Name.LocalName);
                foreach (XAttribute attribute in element.Attributes())
                {
                    record[attribute.Name.LocalName] = ParseValue(attribute.Value);
                }
                record.Id = record.GetAttributeValue<Guid>(record.LogicalName + "id");
                this.Insert(record);
            }
        }

        #endregion

        #region Records

        public Guid Create(Entity entity)
        {
            // As in CRM, a profile holds one field permission per field.
            if (entity.LogicalName == "fieldpermission" && this._records.Any(r => r.LogicalName == entity.LogicalName &&
                new[] { "fieldsecurityprofileid", "entityname", "attributelogicalname" }.All(a => AreEqual(GetValue(r, a), GetValue(entity, a)))))
                throw Fault("A field permission for {0}.{1} already exists in this profile.", entity["entityname"], entity["attributelogicalname"]);
            Entity record = new Entity(entity.LogicalName, entity.Id);
            record.Attributes.AddRange(entity.Attributes);
            Guid id = this.Insert(record);
            // Steps run only after the record is stored, so an exception from one leaves the
            // record in place, unlike CRM, which rolls back a synchronous step's transaction; the
            // context also carries no OutputParameters id, which CRM sets after Create.
            this.RunSteps("Create", entity.LogicalName, new ParameterCollection { { "Target", entity } }, null);
            return id;
        }

        public Entity Retrieve(string entityName, Guid id, ColumnSet columnSet)
        {
            return Project(this.Find(entityName, id), columnSet);
        }

        public void Update(Entity entity)
        {
            Entity record = this.Find(entity.LogicalName, entity.Id);
            Entity preImage = Project(record, new ColumnSet(true));
            foreach (KeyValuePair<string, object> attribute in entity.Attributes)
            {
                record[attribute.Key] = attribute.Value;
            }
            this.RunSteps("Update", entity.LogicalName, new ParameterCollection { { "Target", entity } }, preImage);
        }

        public void Delete(string entityName, Guid id)
        {
            Entity record = this.Find(entityName, id);
            // Only the record itself is removed; intersect records that name it stay, unlike CRM,
            // which removes a deleted record's many-to-many links.
            this._records.Remove(record);
            this.RunSteps("Delete", entityName, new ParameterCollection { { "Target", new EntityReference(entityName, id) } }, record);
        }

        /// <summary>
        /// Gives a record its id, when it has none, and its primary id attribute, as CRM does.
        /// </summary>
        private Guid Insert(Entity record)
        {
            if (record.Id == Guid.Empty)
                record.Id = Guid.NewGuid();
            record[record.LogicalName + "id"] = record.Id;
            this._records.Add(record);
            return record.Id;
        }

        private Entity Find(string entityName, Guid id)
        {
            Entity record = this._records.FirstOrDefault(r => r.LogicalName == entityName && r.Id == id);
            if (record == null)
                throw Fault("{0} With Id = {1} Does Not Exist", entityName, id);
            return record;
        }

        /// <summary>
        /// Copies a record with the asked columns; the primary id always comes back, as in CRM.
        /// </summary>
        private static Entity Project(Entity record, ColumnSet columnSet)
        {
            Entity entity = new Entity(record.LogicalName, record.Id);
            foreach (KeyValuePair<string, object> attribute in record.Attributes)
            {
                if (columnSet.AllColumns || columnSet.Columns.Contains(attribute.Key) || attribute.Key == record.LogicalName + "id")
                    entity[attribute.Key] = attribute.Value;
            }
            return entity;
        }

        /// <summary>
        /// "entity:guid" is an EntityReference, a Guid a Guid, "true" or "false" a boolean, and any
        /// other value a string.
        /// </summary>
        private static object ParseValue(string value)
        {
            Guid id;
            bool flag;
            string[] parts = value.Split(':');
            if (parts.Length == 2 && Guid.TryParse(parts[1], out id))
                return new EntityReference(parts[0], id);
            if (Guid.TryParse(value, out id))
                return id;
            if (bool.TryParse(value, out flag))
                return flag;
            return value;
        }

        #endregion

        #region Queries

        public EntityCollection RetrieveMultiple(QueryBase query)
        {
            FetchExpression fetch = query as FetchExpression;
            QueryExpression expression = fetch != null ? ParseFetch(fetch.Query) : (QueryExpression)query;
            // Every link is treated as an inner join whatever its JoinOperator, and linked columns
            // never come back as aliased values, unlike in CRM.
            IEnumerable<Entity> rows = this._records.Where(r => r.LogicalName == expression.EntityName && this.IsMatch(r, expression.Criteria, expression.LinkEntities));
            // OrderBy is stable, so sorting by the last order first leaves the first order leading.
            foreach (OrderExpression order in expression.Orders.Reverse())
            {
                Func<Entity, string> key = r => Convert.ToString(Simplify(GetValue(r, order.AttributeName)), CultureInfo.InvariantCulture);
                // Sorts on the invariant text of each value, so numbers and dates order as text,
                // unlike CRM, which orders by the typed value.
                rows = order.OrderType == OrderType.Descending ? rows.OrderByDescending(key, StringComparer.OrdinalIgnoreCase) : rows.OrderBy(key, StringComparer.OrdinalIgnoreCase);
            }
            List<Entity> matches = rows.ToList();
            // A Count of zero returns every match on one page, unlike CRM, which caps a page at
            // 5000 records.
            int pageSize = expression.PageInfo.Count > 0 ? expression.PageInfo.Count : matches.Count;
            int skipped = (Math.Max(expression.PageInfo.PageNumber, 1) - 1) * pageSize;
            return new EntityCollection(matches.Skip(skipped).Take(pageSize).Select(r => Project(r, expression.ColumnSet)).ToList())
                { EntityName = expression.EntityName, MoreRecords = matches.Count > skipped + pageSize };
        }

        /// <summary>
        /// A record matches when its filter holds and, for each link, some linked record joins it
        /// and matches the link's own filter and links. Each record comes back once, so the
        /// result is always distinct.
        /// </summary>
        private bool IsMatch(Entity record, FilterExpression filter, IEnumerable<LinkEntity> links)
        {
            return IsMatch(record, filter) &&
                links.All(link => this._records.Any(linked => linked.LogicalName == link.LinkToEntityName &&
                    AreEqual(GetValue(record, link.LinkFromAttributeName), GetValue(linked, link.LinkToAttributeName)) &&
                    this.IsMatch(linked, link.LinkCriteria, link.LinkEntities)));
        }

        private static bool IsMatch(Entity record, FilterExpression filter)
        {
            List<bool> results = filter.Conditions.Select(c => IsMatch(record, c)).Concat(filter.Filters.Select(f => IsMatch(record, f))).ToList();
            if (filter.FilterOperator == LogicalOperator.Or && results.Count > 0)
                return results.Contains(true);
            return !results.Contains(false);
        }

        private static bool IsMatch(Entity record, ConditionExpression condition)
        {
            object value = GetValue(record, condition.AttributeName);
            switch (condition.Operator)
            {
                case ConditionOperator.Null:
                    return value == null;
                case ConditionOperator.NotNull:
                    return value != null;
                case ConditionOperator.Equal:
                    return condition.Values.Any(v => AreEqual(value, v));
                // Only Null, NotNull and Equal are handled; the many other operators that CRM
                // accepts fault here.
                default:
                    throw Fault("The condition operator {0} is not supported.", condition.Operator);
            }
        }

        private static object GetValue(Entity record, string attributeName)
        {
            return record.Contains(attributeName) ? record[attributeName] : null;
        }

        private static object Simplify(object value)
        {
            if (value is EntityReference)
                return ((EntityReference)value).Id;
            if (value is OptionSetValue)
                return ((OptionSetValue)value).Value;
            return value;
        }

        /// <summary>
        /// Compares as CRM does: strings without case, a Guid with an EntityReference's id, a
        /// boolean with true, false, 1 or 0, and an OptionSetValue by its value.
        /// </summary>
        private static bool AreEqual(object recordValue, object value)
        {
            recordValue = Simplify(recordValue);
            value = Simplify(value);
            if (recordValue == null || value == null)
                return false;
            string text = value as string;
            if (text == null)
                return recordValue.Equals(value);
            if (recordValue is bool)
                return (bool)recordValue == (text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase));
            Guid id;
            if (recordValue is Guid)
                return Guid.TryParse(text, out id) && id == (Guid)recordValue;
            return string.Equals(Convert.ToString(recordValue, CultureInfo.InvariantCulture), text, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads FetchXml into a QueryExpression: attributes, order, count and page (the page size
        /// and the page asked for, as in CRM), and filters and link-entities at any depth.
        /// </summary>
        private static QueryExpression ParseFetch(string fetchXml)
        {
            XElement fetch = XElement.Parse(fetchXml);
            XElement entity = fetch.Element("entity");
            QueryExpression query = new QueryExpression((string)entity.Attribute("name"));
            query.PageInfo = new PagingInfo { Count = (int?)fetch.Attribute("count") ?? 0, PageNumber = (int?)fetch.Attribute("page") ?? 1 };
            string[] columns = entity.Elements("attribute").Select(a => (string)a.Attribute("name")).ToArray();
            query.ColumnSet = columns.Length > 0 ? new ColumnSet(columns) : new ColumnSet(true);
            foreach (XElement order in entity.Elements("order"))
            {
                query.AddOrder((string)order.Attribute("attribute"), ((bool?)order.Attribute("descending") ?? false) ? OrderType.Descending : OrderType.Ascending);
            }
            ParseFetchNode(entity, query.Criteria, query.LinkEntities);
            return query;
        }

        private static void ParseFetchNode(XElement node, FilterExpression criteria, DataCollection<LinkEntity> links)
        {
            foreach (XElement filter in node.Elements("filter"))
            {
                criteria.AddFilter(ParseFetchFilter(filter));
            }
            foreach (XElement link in node.Elements("link-entity"))
            {
                // In FetchXml, "from" names the linked entity's attribute and "to" the parent's.
                LinkEntity linkEntity = new LinkEntity((string)node.Attribute("name"), (string)link.Attribute("name"), (string)link.Attribute("to"), (string)link.Attribute("from"), JoinOperator.Inner);
                ParseFetchNode(link, linkEntity.LinkCriteria, linkEntity.LinkEntities);
                links.Add(linkEntity);
            }
        }

        private static FilterExpression ParseFetchFilter(XElement filter)
        {
            FilterExpression expression = new FilterExpression((string)filter.Attribute("type") == "or" ? LogicalOperator.Or : LogicalOperator.And);
            foreach (XElement condition in filter.Elements("condition"))
            {
                string attributeName = (string)condition.Attribute("attribute");
                string operatorName = (string)condition.Attribute("operator");
                if (operatorName == "eq")
                    expression.AddCondition(attributeName, ConditionOperator.Equal, (string)condition.Attribute("value"));
                else if (operatorName == "null")
                    expression.AddCondition(attributeName, ConditionOperator.Null);
                else if (operatorName == "not-null")
                    expression.AddCondition(attributeName, ConditionOperator.NotNull);
                else
                    throw Fault("The condition operator {0} is not supported.", operatorName);
            }
            foreach (XElement nested in filter.Elements("filter"))
            {
                expression.AddFilter(ParseFetchFilter(nested));
            }
            return expression;
        }

        #endregion

        #region Relationships

        public void Associate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            this.Link(relationship.SchemaName, entityName, entityId, relatedEntities, true);
            this.RunSteps("Associate", entityName, RelationshipParameters(entityName, entityId, relationship, relatedEntities), null);
        }

        public void Disassociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            this.Link(relationship.SchemaName, entityName, entityId, relatedEntities, false);
            this.RunSteps("Disassociate", entityName, RelationshipParameters(entityName, entityId, relationship, relatedEntities), null);
        }

        private static ParameterCollection RelationshipParameters(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            return new ParameterCollection { { "Target", new EntityReference(entityName, entityId) }, { "Relationship", relationship }, { "RelatedEntities", relatedEntities } };
        }

        /// <summary>
        /// Adds or removes the intersect records of a relationship. An intersect record holds the
        /// primary ids of both sides, named "entityid" after each entity.
        /// </summary>
        private void Link(string relationshipName, string entityName, Guid entityId, EntityReferenceCollection relatedEntities, bool associate)
        {
            XElement relationship = this._relationships.Elements("relationship").FirstOrDefault(r => (string)r.Attribute("name") == relationshipName);
            if (relationship == null)
                throw Fault("The relationship {0} does not exist.", relationshipName);
            string intersectEntityName = (string)relationship.Attribute("intersect");
            foreach (EntityReference related in relatedEntities)
            {
                List<Entity> links = this._records.Where(r => r.LogicalName == intersectEntityName &&
                    AreEqual(GetValue(r, entityName + "id"), entityId) && AreEqual(GetValue(r, related.LogicalName + "id"), related.Id)).ToList();
                // Associating a pair that is already linked is skipped silently, and neither side
                // is checked to exist, whereas CRM faults in both cases.
                if (!associate)
                    links.ForEach(r => this._records.Remove(r));
                else if (links.Count == 0)
                {
                    Entity link = new Entity(intersectEntityName);
                    link[entityName + "id"] = entityId;
                    link[related.LogicalName + "id"] = related.Id;
                    this.Insert(link);
                }
            }
        }

        private static EntityReferenceCollection Users(Guid[] userIds)
        {
            return new EntityReferenceCollection(userIds.Select(id => new EntityReference("systemuser", id)).ToList());
        }

        #endregion

        #region Messages

        public OrganizationResponse Execute(OrganizationRequest request)
        {
            if (request is AddMembersTeamRequest)
            {
                AddMembersTeamRequest addMembers = (AddMembersTeamRequest)request;
                this.Link("teammembership_association", "team", addMembers.TeamId, Users(addMembers.MemberIds), true);
                this.RunSteps("AddMembers", "team", request.Parameters, null);
                return new AddMembersTeamResponse();
            }
            if (request is RemoveMembersTeamRequest)
            {
                RemoveMembersTeamRequest removeMembers = (RemoveMembersTeamRequest)request;
                this.Link("teammembership_association", "team", removeMembers.TeamId, Users(removeMembers.MemberIds), false);
                this.RunSteps("RemoveMembers", "team", request.Parameters, null);
                return new RemoveMembersTeamResponse();
            }
            if (request is RetrieveAllEntitiesRequest)
            {
                RetrieveAllEntitiesRequest retrieveAll = (RetrieveAllEntitiesRequest)request;
                RetrieveAllEntitiesResponse response = new RetrieveAllEntitiesResponse();
                response.Results["EntityMetadata"] = this._metadata.Elements("entity")
                    .Select(e => ToEntityMetadata(e, (retrieveAll.EntityFilters & EntityFilters.Attributes) != 0, retrieveAll.RetrieveAsIfPublished)).ToArray();
                return response;
            }
            if (request is RetrieveEntityRequest)
            {
                RetrieveEntityRequest retrieveEntity = (RetrieveEntityRequest)request;
                RetrieveEntityResponse response = new RetrieveEntityResponse();
                response.Results["EntityMetadata"] = ToEntityMetadata(this.FindEntity(retrieveEntity.LogicalName), (retrieveEntity.EntityFilters & EntityFilters.Attributes) != 0, retrieveEntity.RetrieveAsIfPublished);
                return response;
            }
            if (request is RetrieveAttributeRequest)
            {
                RetrieveAttributeRequest retrieveAttribute = (RetrieveAttributeRequest)request;
                RetrieveAttributeResponse response = new RetrieveAttributeResponse();
                response.Results["AttributeMetadata"] = ToAttributeMetadata(this.FindAttribute(retrieveAttribute.EntityLogicalName, retrieveAttribute.LogicalName), retrieveAttribute.RetrieveAsIfPublished);
                return response;
            }
            if (request is UpdateAttributeRequest)
            {
                UpdateAttributeRequest updateAttribute = (UpdateAttributeRequest)request;
                // The change waits in "draft" until the entity is published.
                this.FindAttribute(updateAttribute.EntityName, updateAttribute.Attribute.LogicalName).SetAttributeValue("draft", updateAttribute.Attribute.IsSecured == true);
                return new UpdateAttributeResponse();
            }
            if (request is PublishXmlRequest)
            {
                foreach (XElement entityName in XElement.Parse(((PublishXmlRequest)request).ParameterXml).Descendants("entity"))
                {
                    foreach (XElement attribute in this.FindEntity(entityName.Value).Elements("attribute").Where(a => a.Attribute("draft") != null))
                    {
                        attribute.SetAttributeValue("secured", attribute.Attribute("draft").Value);
                        attribute.SetAttributeValue("draft", null);
                    }
                }
                return new PublishXmlResponse();
            }
            throw Fault("The request {0} is not supported.", request.RequestName);
        }

        #endregion

        #region Metadata

        private XElement FindEntity(string entityName)
        {
            XElement entity = this._metadata.Elements("entity").FirstOrDefault(e => (string)e.Attribute("name") == entityName);
            if (entity == null)
                throw Fault("Could not find an entity with name {0}.", entityName);
            return entity;
        }

        private XElement FindAttribute(string entityName, string attributeName)
        {
            XElement attribute = this.FindEntity(entityName).Elements("attribute").FirstOrDefault(a => (string)a.Attribute("name") == attributeName);
            if (attribute == null)
                throw Fault("Could not find an attribute with name {0} on entity {1}.", attributeName, entityName);
            return attribute;
        }

        private static EntityMetadata ToEntityMetadata(XElement entity, bool withAttributes, bool asIfPublished)
        {
            EntityMetadata metadata = new EntityMetadata { LogicalName = (string)entity.Attribute("name"), DisplayName = ToLabel(entity) };
            if (withAttributes)
                SetProperty(metadata, "Attributes", entity.Elements("attribute").Select(a => ToAttributeMetadata(a, asIfPublished)).ToArray());
            return metadata;
        }

        /// <summary>
        /// An attribute marked securable can be secured for read, create and update alike.
        /// </summary>
        private static AttributeMetadata ToAttributeMetadata(XElement attribute, bool asIfPublished)
        {
            XAttribute secured = asIfPublished ? attribute.Attribute("draft") ?? attribute.Attribute("secured") : attribute.Attribute("secured");
            // This is always a base AttributeMetadata, whereas CRM returns the typed subclass,
            // such as StringAttributeMetadata, for each attribute.
            AttributeMetadata metadata = new AttributeMetadata { LogicalName = (string)attribute.Attribute("name"), DisplayName = ToLabel(attribute), IsSecured = (bool?)secured ?? false };
            bool securable = (bool?)attribute.Attribute("securable") ?? false;
            foreach (string propertyName in new[] { "CanBeSecuredForRead", "CanBeSecuredForCreate", "CanBeSecuredForUpdate" })
            {
                SetProperty(metadata, propertyName, securable);
            }
            return metadata;
        }

        private static Label ToLabel(XElement element)
        {
            string displayName = (string)element.Attribute("displayname");
            if (displayName == null)
                return new Label();
            LocalizedLabel label = new LocalizedLabel(displayName, 1033);
            return new Label(label, new[] { label });
        }

        /// <summary>
        /// Sets metadata properties that the SDK lets only the server set.
        /// </summary>
        private static void SetProperty(object metadata, string propertyName, object value)
        {
            metadata.GetType().GetProperty(propertyName).SetValue(metadata, value);
        }

        #endregion

        #region Plug-in steps

        /// <summary>
        /// Runs, after the core operation, each registered step of the message whose entity
        /// matches (a step without an entity runs for all), with the context CRM gives it.
        /// </summary>
        private void RunSteps(string messageName, string entityName, ParameterCollection inputParameters, Entity preImage)
        {
            foreach (XElement step in this._steps.Elements("step").Where(s => (string)s.Attribute("message") == messageName && ((string)s.Attribute("entity") ?? entityName) == entityName).ToList())
            {
                // Every step runs synchronously at stage 40, with Depth left at its default and no
                // post-images, unlike CRM, which counts Depth up through nested calls and stops
                // them at a limit.
                RemoteExecutionContext context = new RemoteExecutionContext { MessageName = messageName, PrimaryEntityName = entityName, UserId = this._callerId, InitiatingUserId = this._callerId, Stage = 40 };
                context.InputParameters.AddRange(inputParameters);
                if (preImage != null && step.Attribute("image") != null)
                    context.PreEntityImages.Add((string)step.Attribute("image"), preImage);
                IPlugin plugin = (IPlugin)Activator.CreateInstance(Type.GetType((string)step.Attribute("plugin"), true));
                plugin.Execute(new PluginServices(this, context));
            }
        }

        private static FaultException<OrganizationServiceFault> Fault(string format, params object[] args)
        {
            string message = string.Format(format, args);
            // The fault carries only a message; its ErrorCode stays zero, unlike the specific
            // codes that CRM sets.
            return new FaultException<OrganizationServiceFault>(new OrganizationServiceFault { Message = message }, new FaultReason(message));
        }

        #endregion
    }
}

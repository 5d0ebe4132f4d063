namespace FieldSecurity.DataClasses
{
    /// <summary>
    /// An entity of the organization, as the entity grid shows it.
    /// </summary>
    public class CrmEntity
    {
        #region Properties

        public string EntityDisplayName { get; set; }

        public string EntityLogicalName { get; set; }

        #endregion
    }
}

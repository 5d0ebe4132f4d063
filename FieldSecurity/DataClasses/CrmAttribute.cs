namespace FieldSecurity.DataClasses
{
    /// <summary>
    /// An attribute that can be secured, as the attribute grid shows it.
    /// </summary>
    public class CrmAttribute
    {
        #region Properties

        public string AttributeDisplayName { get; set; }

        public string AttributeLogicalName { get; set; }

        public string EntityLogicalName { get; set; }

        public bool IsFieldSecurityEnabled { get; set; }

        #endregion
    }
}

namespace FieldSecurity.DataClasses
{
    /// <summary>
    /// What a security role may do with a secured field: a row of the field security grid, and
    /// an fs_fieldsecurityconfiguration record.
    /// </summary>
    public class FieldSecurityConfiguration
    {
        #region Properties

        public string AttributeDisplayName { get; set; }

        public string AttributeLogicalName { get; set; }

        public string EntityDisplayName { get; set; }

        public string EntityLogicalName { get; set; }

        public string SecurityRole { get; set; }

        public bool ValidForRead { get; set; }

        public bool ValidForCreate { get; set; }

        public bool ValidForUpdate { get; set; }

        #endregion
    }
}

using System;

namespace FieldSecurity.DataClasses
{
    /// <summary>
    /// A security role, as the role list shows it.
    /// </summary>
    public class Role
    {
        #region Properties

        public Guid RoleId { get; set; }

        public string RoleName { get; set; }

        #endregion
    }
}

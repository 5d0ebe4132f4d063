using System.Configuration;
using System.Windows.Forms;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Tooling.Connector;

namespace FieldSecurity.Helper
{
    /// <summary>
    /// Connects the main form to the CRM organization named by the connection string "CRM" of the
    /// program's configuration file.
    /// </summary>
    public class CrmConnector
    {
        #region Fields

        private readonly Form _owner;

        #endregion

        #region Constructor

        public CrmConnector(Form owner)
        {
            this._owner = owner;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The connected organization service, or null while not connected.
        /// </summary>
        public IOrganizationService Service { get; private set; }

        #endregion

        #region Implementation

        /// <summary>
        /// This method is used to connect to CRM. When the connection string is missing or the
        /// client is not ready, the user is told why and Service stays null.
        /// </summary>
        public void LoadConnector()
        {
            ConnectionStringSettings connectionString = ConfigurationManager.ConnectionStrings["CRM"];
            if (connectionString == null || string.IsNullOrEmpty(connectionString.ConnectionString))
            {
                MessageBox.Show(this._owner, "The connection string 'CRM' is missing from the configuration file.", "Error!");
                return;
            }

            CrmServiceClient client = new CrmServiceClient(connectionString.ConnectionString);
            if (client.IsReady)
                this.Service = client;
            else
                MessageBox.Show(this._owner, string.Format("Unable to connect to CRM: {0}", client.LastCrmError), "Error!");
        }

        #endregion
    }
}

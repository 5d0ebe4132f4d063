// Stand-in for the services that the CRM plug-in host hands a plug-in: its execution context, an
// organization service factory whose services are the same stand-in organization, and tracing.
using System;
using Microsoft.Xrm.Sdk;

namespace Microsoft.Xrm.Tooling.Connector
{
    /// <summary>
    /// The IServiceProvider that a plug-in's Execute receives from the stand-in organization.
    /// </summary>
    internal class PluginServices : IServiceProvider, IOrganizationServiceFactory, ITracingService
    {
        #region Fields

        private readonly IOrganizationService _organization;
        private readonly IPluginExecutionContext _context;

        #endregion

        #region Constructor

        internal PluginServices(IOrganizationService organization, IPluginExecutionContext context)
        {
            this._organization = organization;
            this._context = context;
        }

        #endregion

        #region Services

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(IPluginExecutionContext) ? this._context : (object)this;
        }

        public IOrganizationService CreateOrganizationService(Guid? userId)
        {
            return this._organization;
        }

        public void Trace(string format, params object[] args)
        {
            System.Diagnostics.Trace.WriteLine(string.Format(format, args));
        }

        #endregion
    }
}

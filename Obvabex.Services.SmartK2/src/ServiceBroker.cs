/*
 * A K2 service broker whose two overrides hand their work to a DataConnector built on this broker.
 * DescribeSchema reads the configuration, describes the schema and sets up the service, in that
 * order, and marks the package successful or not. GetConfigSection only sets up the configuration.
 * In both methods an exception becomes an error message on the ServicePackage instead of
 * propagating, and the base result is still returned.
 */
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using Obvabex.Services.SmartK2.Data;

namespace Obvabex.Services.SmartK2
{
    /// <summary>
    /// Service broker entry point that K2 loads; failures are reported through ServicePackage messages.
    /// </summary>
    class ServiceBroker : ServiceAssemblyBase
    {
        public ServiceBroker()
        {
        }

        #region Service broker implementation

        public override string DescribeSchema()
        {
            try
            {
                using (DataConnector dc = new DataConnector(this))
                {
                    dc.GetConfiguration();
                    dc.DescribeSchema();
                    dc.SetupService();
                }
                // Reached only when all three DataConnector steps completed without throwing.
                ServicePackage.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error);
                ServicePackage.IsSuccessful = false;
            }
            return base.DescribeSchema();
        }

        public override string GetConfigSection()
        {
            try
            {
                using (DataConnector dc = new DataConnector(this))
                {
                    dc.SetupConfiguration();
                }
            }
            catch (Exception ex)
            {
                ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error);
            }
            return base.GetConfigSection();
        }

        #endregion
    }
}

/*
 * Connects this service assembly to the SmartObject host. Schema description and configuration
 * setup are handed to a DataConnector created per call and disposed afterward. Any exception
 * becomes an error message on ServicePackage instead of propagating. Extend only reports that it
 * is unsupported, and the transaction overrides complete enlistments without work of their own.
 */
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System;
using Obvabex.Services.DocuSignAPI.Data;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using System.Transactions;

namespace Obvabex.Services.DocuSignAPI
{
    class ServiceBroker : ServiceAssemblyBase
    {
        public ServiceBroker()
        {
            ///  Assembly/service constructor.
        }

        #region Service broker implementation

        public override string DescribeSchema()
        {
            try
            {
                using (DataConnector dc = new DataConnector(this))
                {
                    // Steps run in this order, and a throw in any one skips the rest and marks the
                    // package unsuccessful.
                    dc.GetConfiguration();
                    dc.DescribeSchema();
                    dc.SetupService();
                }
                ServicePackage.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error);
                ServicePackage.IsSuccessful = false;
            }
            // The base result is returned on success and on failure alike, so callers learn of
            // errors through ServicePackage messages and IsSuccessful.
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
                // Unlike DescribeSchema, a failure here only adds a message and leaves
                // IsSuccessful untouched.
                ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error);
            }
            return base.GetConfigSection();
        }

        public override void Extend()
        {
            try
            {
                // Throwing and catching at once sends the message through the same error path as
                // the other overrides.
                throw new NotImplementedException("Service Object \"Extend()\" is not implemented.");
            }
            catch (Exception ex)
            {
                ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error);
                ServicePackage.IsSuccessful = false;
            }
        }

        #endregion

        #region Overrides of ServiceAssemblyBase

        public override void Commit(Enlistment enlistment)
        {
            // Done tells the transaction manager this participant has finished; the null check
            // skips calls made without an enlistment.
            if (enlistment != null)
                enlistment.Done();
        }

        public override void InDoubt(Enlistment enlistment)
        {
            if (enlistment != null)
                enlistment.Done();
        }

        public override void Prepare(PreparingEnlistment preparingEnlistment)
        {
            base.Prepare(preparingEnlistment);
        }

        public override void Rollback(Enlistment enlistment)
        {
            if (enlistment != null)
                enlistment.Done();
        }

        #endregion
    }
}

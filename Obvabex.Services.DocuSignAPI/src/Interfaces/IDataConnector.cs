/*
 * Declares four setup steps, plus disposal, for a data connector.
 */
using System;

namespace Obvabex.Services.DocuSignAPI.Interfaces
{
    interface IDataConnector  : IDisposable
    {
        void GetConfiguration();
        void SetupConfiguration();
        void SetupService();
        void DescribeSchema();
    }
}

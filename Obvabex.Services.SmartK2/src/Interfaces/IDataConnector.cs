using System;

//Add reference to ServiceSDK.dll and use the following namespaces
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace Obvabex.Services.SmartK2.Interfaces
{
    interface IDataConnector : IDisposable
    {

        // When designing your connector, opening the connection should be done in a method named Open().  The connection
        // properties should be set in a method named GetConfiguration(). For caching of the connection, you should save
        // the connection string to the ServicePackage.ServiceState property.        
        void GetConfiguration();

        // The method used to setup configuration properties.
        void SetupConfiguration();

        // This is where you should place all your add service object methods.
        void SetupService();

        // The method to load service object and Service Object method definitions. DescribeSchema should return the
        // name of the services that it creates.
        void DescribeSchema();
    }
}
